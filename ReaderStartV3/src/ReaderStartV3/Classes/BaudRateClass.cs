/*
 * Defines a closed set of baud-rate options, each pairing an EnumBaudRates value with a display
 * string read from resources, and exposes them as static instances plus an ordered list for
 * selection. Equality, hashing and the == and != operators all depend only on Value, so a copy
 * made by deserialization, which is a separate object, still compares equal to the matching static
 * instance.
 */
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Fixed set of selectable baud rates; the private constructor limits instances to those below.
    /// </summary>
    [Serializable()]
    public class BaudRateClass
    {
        private BaudRateClass(EnumBaudRates value)
        {
            // The display text is looked up in resources under the enum member name, so renaming
            // an enum member also needs a matching resource entry, or the lookup returns null.
            Key = Resources.ResourceManager.GetString(value.ToString(), Resources.Culture);
            Value = value;
        }

        public static BaudRateClass BaudRate300Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate300Bps);
        public static BaudRateClass BaudRate600Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate600Bps);
        public static BaudRateClass BaudRate1200Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate1200Bps);
        public static BaudRateClass BaudRate2400Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate2400Bps);
        public static BaudRateClass BaudRate4800Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate4800Bps);
        public static BaudRateClass BaudRate9600Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate9600Bps);
        public static BaudRateClass BaudRate14400Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate14400Bps);
        public static BaudRateClass BaudRate19200Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate19200Bps);
        public static BaudRateClass BaudRate38400Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate38400Bps);
        public static BaudRateClass BaudRate57600Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate57600Bps);
        public static BaudRateClass BaudRate115200Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate115200Bps);
        /// <summary>
        /// Static initializers run in textual order, so these twelve properties must stay declared
        /// above BaudRates; if they were moved below it, the list would be filled with nulls.
        /// </summary>
        public static BaudRateClass BaudRate230400Bps { get; } = new BaudRateClass(EnumBaudRates.BaudRate230400Bps);

        /// <summary>
        /// Kept in ascending order for display.
        /// </summary>
        public static List<BaudRateClass> BaudRates { get; } = new List<BaudRateClass>
        {
            BaudRate300Bps,
            BaudRate600Bps,
            BaudRate1200Bps,
            BaudRate2400Bps,
            BaudRate4800Bps,
            BaudRate9600Bps,
            BaudRate14400Bps,
            BaudRate19200Bps,
            BaudRate38400Bps,
            BaudRate57600Bps,
            BaudRate115200Bps,
            BaudRate230400Bps,
        };

        public string Key { get; }
        public EnumBaudRates Value { get; }

        /// <summary>
        /// Assumes other is not null; the public override checks for null before calling it.
        /// </summary>
        private bool Equals(BaudRateClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Checks the exact runtime type before comparing Value, so an object of any other type
            // returns false instead of throwing on the cast.
            return obj.GetType() == GetType() && Equals((BaudRateClass)obj);
        }

        public override int GetHashCode()
        {
            // Uses the underlying enum number, consistent with equality by Value.
            return (int)Value;
        }

        public static bool operator ==(BaudRateClass left, BaudRateClass right)
        {
            // Calls the static object.Equals, which returns true when both sides are null, false
            // when only one is, and otherwise the override above; this way a null check such as x
            // == null does not recurse into this operator.
            return Equals(left, right);
        }

        public static bool operator !=(BaudRateClass left, BaudRateClass right)
        {
            return !Equals(left, right);
        }
    }
}
