/*
 * Offers a fixed set of four MPI mode choices, each with a localized label and an enum value,
 * listed in MPIModes for selection. Equality and hashing use only the enum value, so any two
 * instances of the same mode compare equal.
 */
using System;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class MPIModeClass
    {
        public string Key { get; }

        public EnumMPIMode Value { get; }

        private MPIModeClass(EnumMPIMode mpiMode)
        {
            // Looks up a resource named after the enum member in the current resource culture, and
            // a missing resource falls back to the member name itself, such as "RS485".
            Key = Properties.Resources.ResourceManager.GetString(mpiMode.ToString(),
                       Properties.Resources.Culture) ?? mpiMode.ToString();
            Value = mpiMode;
        }

        bool Equals(MPIModeClass other)
        {
            return Value == other?.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((MPIModeClass)obj);
        }

        public override int GetHashCode()
        {
            return (int) Value;
        }

        public static bool operator ==(MPIModeClass left, MPIModeClass right)
        {
            // The static object.Equals handles nulls: two nulls are equal and one null is not;
            // otherwise the overridden Equals compares Value.
            return Equals(left, right);
        }

        public static bool operator !=(MPIModeClass left, MPIModeClass right)
        {
            return !Equals(left, right);
        }

        public static MPIModeClass MPIModeRS232 { get; } = new MPIModeClass(EnumMPIMode.RS232);

        public static MPIModeClass MPIModeRS485 { get; } = new MPIModeClass(EnumMPIMode.RS485);

        public static MPIModeClass MPIModeRS232KBRP { get; } = new MPIModeClass(EnumMPIMode.RS232KBRP);

        public static MPIModeClass MPIModeRS485KBRP { get; } = new MPIModeClass(EnumMPIMode.RS485KBRP);

        public static System.Collections.Generic.List<MPIModeClass> MPIModes { get; } =
            new System.Collections.Generic.List<MPIModeClass>
            {
                MPIModeRS232,
                MPIModeRS485,
                MPIModeRS232KBRP,
                MPIModeRS485KBRP
            };
    }
}
