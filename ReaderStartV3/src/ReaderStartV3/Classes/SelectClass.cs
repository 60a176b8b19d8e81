using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Sel field of the Gen2 Query command: which tags take part in the inventory. The enum value
    /// is the 2-bit code sent to the reader (00 and 01 both mean all tags). Equality uses only Value.
    /// </summary>
    public class SelectClass
    {
        public enum EnumSelect
        {
            SelAll0 = 0,
            SelAll1 = 1,
            SelNotSL = 2,
            SelSL = 3
        }

        public SelectClass(EnumSelect value, string key)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public EnumSelect Value { get; }

        public static SelectClass SelAll0 { get; } = new SelectClass(EnumSelect.SelAll0, $"{Resources.All} (00)");
        public static SelectClass SelAll1 { get; } = new SelectClass(EnumSelect.SelAll1, $"{Resources.All} (01)");
        public static SelectClass SelNotSL { get; } = new SelectClass(EnumSelect.SelNotSL, "~SL (10)");
        public static SelectClass SelSL { get; } = new SelectClass(EnumSelect.SelSL, "SL (11)");

        /// <summary>
        /// Must stay below the instances: static initializers run in order.
        /// </summary>
        public static List<SelectClass> Selects { get; } = new List<SelectClass>(4) { SelAll0, SelAll1, SelNotSL, SelSL };

        private bool Equals(SelectClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((SelectClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(SelectClass left, SelectClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SelectClass left, SelectClass right)
        {
            return !Equals(left, right);
        }
    }
}
