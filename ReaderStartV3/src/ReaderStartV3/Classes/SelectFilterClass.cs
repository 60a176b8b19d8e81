using System;
using System.Collections.Generic;
using System.Linq;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// The reader's select filter slots 0 to 31 (the connection tab counts the same 32 slots).
    /// Equality uses only Value.
    /// </summary>
    public class SelectFilterClass
    {
        public enum EnumSelectFilter
        {
            SelectFilter0, SelectFilter1, SelectFilter2, SelectFilter3, SelectFilter4, SelectFilter5, SelectFilter6, SelectFilter7,
            SelectFilter8, SelectFilter9, SelectFilter10, SelectFilter11, SelectFilter12, SelectFilter13, SelectFilter14, SelectFilter15,
            SelectFilter16, SelectFilter17, SelectFilter18, SelectFilter19, SelectFilter20, SelectFilter21, SelectFilter22, SelectFilter23,
            SelectFilter24, SelectFilter25, SelectFilter26, SelectFilter27, SelectFilter28, SelectFilter29, SelectFilter30, SelectFilter31
        }

        /// <summary>
        /// One entry per slot, in slot order. Must stay above SelectFilter0, which is taken from it.
        /// </summary>
        public static List<SelectFilterClass> SelectFilters { get; } = Enum.GetValues<EnumSelectFilter>().Select(value => new SelectFilterClass(value)).ToList();

        public static SelectFilterClass SelectFilter0 { get; } = SelectFilters[0];

        public string Key { get; }
        public EnumSelectFilter Value { get; }

        /// <summary>
        /// The key is the slot number, for example SelectFilter12 becomes "12".
        /// </summary>
        private SelectFilterClass(EnumSelectFilter value)
        {
            Key = ((byte)value).ToString(Resources.Culture);
            Value = value;
        }

        private bool Equals(SelectFilterClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((SelectFilterClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(SelectFilterClass left, SelectFilterClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SelectFilterClass left, SelectFilterClass right)
        {
            return !Equals(left, right);
        }
    }
}
