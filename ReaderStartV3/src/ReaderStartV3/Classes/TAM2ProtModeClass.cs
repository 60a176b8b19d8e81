/*
 * Defines the sixteen TAM2 protection-mode codes 0 to 15 as fixed instances with display keys.
 * They cover Plaintext, CBC, CMAC, CBC_CMAC, the codes 4 to 7 named RFU, and the codes 8 to 15
 * named Manufacturer. Only Plaintext and CBC are placed in TAM2ProtModes, so a list bound to it
 * offers just those two. The other fourteen instances stay reachable through their static
 * properties. Equality and hashing use the enum value only.
 */
using ReaderStartV3.Properties;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    internal class TAM2ProtModeClass : PropertyChangedBase
    {
        /// <summary>
        /// Each member's explicit number is its code from 0 to 15, and the same number becomes the
        /// hash.
        /// </summary>
        internal enum TAM2ProtModeEnum
        {
            Plaintext = 0,
            CBC = 1,
            CMAC = 2,
            CBC_CMAC = 3,
            RFU_4 = 4,
            RFU_5 = 5,
            RFU_6 = 6,
            RFU_7 = 7,
            Manufacturer_8 = 8,
            Manufacturer_9 = 9,
            Manufacturer_10 = 10,
            Manufacturer_11 = 11,
            Manufacturer_12 = 12,
            Manufacturer_13 = 13,
            Manufacturer_14 = 14,
            Manufacturer_15 = 15
        };

        public static TAM2ProtModeClass TAM2ProtModePlaintext { get; } = new(TAM2ProtModeEnum.Plaintext);

        public static TAM2ProtModeClass TAM2ProtModeCBC { get; } = new(TAM2ProtModeEnum.CBC);

        public static TAM2ProtModeClass TAM2ProtModeCMAC { get; } = new(TAM2ProtModeEnum.CMAC);

        public static TAM2ProtModeClass TAM2ProtModeCBC_CMAC { get; } = new(TAM2ProtModeEnum.CBC_CMAC);

        public static TAM2ProtModeClass TAM2RFU_4 { get; } = new(TAM2ProtModeEnum.RFU_4);

        public static TAM2ProtModeClass TAM2RFU_5 { get; } = new(TAM2ProtModeEnum.RFU_5);

        public static TAM2ProtModeClass TAM2RFU_6 { get; } = new(TAM2ProtModeEnum.RFU_6);

        public static TAM2ProtModeClass TAM2RFU_7 { get; } = new(TAM2ProtModeEnum.RFU_7);

        public static TAM2ProtModeClass TAM2Manufacturer_8 { get; } = new(TAM2ProtModeEnum.Manufacturer_8);

        public static TAM2ProtModeClass TAM2Manufacturer_9 { get; } = new(TAM2ProtModeEnum.Manufacturer_9);

        public static TAM2ProtModeClass TAM2Manufacturer_10 { get; } = new(TAM2ProtModeEnum.Manufacturer_10);

        public static TAM2ProtModeClass TAM2Manufacturer_11 { get; } = new(TAM2ProtModeEnum.Manufacturer_11);

        public static TAM2ProtModeClass TAM2Manufacturer_12 { get; } = new(TAM2ProtModeEnum.Manufacturer_12);

        public static TAM2ProtModeClass TAM2Manufacturer_13 { get; } = new(TAM2ProtModeEnum.Manufacturer_13);

        public static TAM2ProtModeClass TAM2Manufacturer_14 { get; } = new(TAM2ProtModeEnum.Manufacturer_14);

        public static TAM2ProtModeClass TAM2Manufacturer_15 { get; } = new(TAM2ProtModeEnum.Manufacturer_15);

        /// <summary>
        /// The capacity of 2 matches the two entries. Making another mode selectable from this list
        /// means adding its instance here.
        /// </summary>
        public static List<TAM2ProtModeClass> TAM2ProtModes { get; } = new(2) { TAM2ProtModePlaintext, TAM2ProtModeCBC };

        public string Key { get; }

        public TAM2ProtModeEnum Value { get; }

        private TAM2ProtModeClass(TAM2ProtModeEnum tam2ProtMode)
        {
            // No culture is passed, so GetString uses the current UI culture rather than
            // Resources.Culture. A missing entry falls back to the member name, for example
            // "Manufacturer_12".
            Key = Resources.ResourceManager.GetString(tam2ProtMode.ToString()) ?? $"{tam2ProtMode}";
            Value = tam2ProtMode;
        }

        #region Comparing

        protected bool Equals(TAM2ProtModeClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance, even with the same Value.
            return obj.GetType() == GetType() && Equals((TAM2ProtModeClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the mode's code, for example 3 for CBC_CMAC.
            return (int)Value;
        }

        public static bool operator ==(TAM2ProtModeClass left, TAM2ProtModeClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TAM2ProtModeClass left, TAM2ProtModeClass right)
        {
            return !Equals(left, right);
        }

        #endregion Comparing
    }
}
