using System;
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Target of a Gen2 Select command: the inventoried flag of session S0 to S3, or the SL flag.
    /// The enum value is the 3-bit Target code sent to the reader. Equality uses only Value.
    /// </summary>
    public class SelectTargetClass
    {
        public enum EnumSelectTarget
        {
            SelectTargetS0 = 0,
            SelectTargetS1 = 1,
            SelectTargetS2 = 2,
            SelectTargetS3 = 3,
            SelectTargetSL = 4
        }

        public static SelectTargetClass SelectTargetS0 { get; } = new SelectTargetClass(EnumSelectTarget.SelectTargetS0);
        public static SelectTargetClass SelectTargetS1 { get; } = new SelectTargetClass(EnumSelectTarget.SelectTargetS1);
        public static SelectTargetClass SelectTargetS2 { get; } = new SelectTargetClass(EnumSelectTarget.SelectTargetS2);
        public static SelectTargetClass SelectTargetS3 { get; } = new SelectTargetClass(EnumSelectTarget.SelectTargetS3);
        public static SelectTargetClass SelectTargetSL { get; } = new SelectTargetClass(EnumSelectTarget.SelectTargetSL);

        /// <summary>
        /// Must stay below the instances: static initializers run in order.
        /// </summary>
        public static List<SelectTargetClass> SelectTargets { get; } = new List<SelectTargetClass>(5)
        {
            SelectTargetS0,
            SelectTargetS1,
            SelectTargetS2,
            SelectTargetS3,
            SelectTargetSL
        };

        public string Key { get; }
        public EnumSelectTarget Value { get; }

        private SelectTargetClass(EnumSelectTarget value)
        {
            // Strips the prefix from the enum name, e.g. SelectTargetSL gives "SL".
            Key = value.ToString().Replace("SelectTarget", String.Empty);
            Value = value;
        }

        private bool Equals(SelectTargetClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((SelectTargetClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(SelectTargetClass left, SelectTargetClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SelectTargetClass left, SelectTargetClass right)
        {
            return !Equals(left, right);
        }
    }
}
