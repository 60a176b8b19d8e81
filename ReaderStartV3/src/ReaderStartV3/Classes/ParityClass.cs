/*
 * Wraps the five EnumParity values in static instances with a display text from the resources,
 * listed in Parities in a fixed order. The private constructor keeps the set closed, and Equals,
 * ==, != and GetHashCode all depend only on Value. The class is marked serializable.
 */
using System;
using System.Collections.Generic;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class ParityClass
    {
        #region Constructors

        private ParityClass(EnumParity parity)
        {
            // There is no fallback here, so if the resources lack the member name, Key is null.
            Key = Properties.Resources.ResourceManager.GetString(parity.ToString(), Properties.Resources.Culture);
            Value = parity;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumParity Value { get; }

        #endregion Properties

        #region Methods

        private bool Equals(ParityClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            // Requires exactly the same type before the cast, so the private Equals never sees a
            // foreign or null object.
            return obj.GetType() == GetType() && Equals((ParityClass)obj);
        }

        public override int GetHashCode()
        {
            return (byte)Value;
        }

        public static bool operator ==(ParityClass left, ParityClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ParityClass left, ParityClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Static

        public static ParityClass ParityNone { get; } = new ParityClass(EnumParity.ParityNone);

        public static ParityClass ParityOdd { get; } = new ParityClass(EnumParity.ParityOdd);

        public static ParityClass ParityEven { get; } = new ParityClass(EnumParity.ParityEven);

        public static ParityClass ParityMark { get; } = new ParityClass(EnumParity.ParityMark);

        public static ParityClass ParitySpace { get; } = new ParityClass(EnumParity.ParitySpace);

        /// <summary>
        /// Must follow the five instances, as static property initializers run in textual order.
        /// </summary>
        public static List<ParityClass> Parities { get; } = new List<ParityClass>(5) { ParityNone, ParityOdd, ParityEven, ParityMark, ParitySpace };

        #endregion Static
    }
}
