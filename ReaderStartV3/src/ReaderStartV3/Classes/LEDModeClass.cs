/*
 * Offers the five LED modes as fixed key/value items for selection lists. The private constructor
 * makes the static instances the only ones in existence, and LEDModes lists them in display order.
 * Equality and hashing depend only on the enum value.
 */
using System;
using System.Collections.Generic;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    public class LEDModeClass
    {
        #region Static Values

        public static LEDModeClass LEDModeAuto { get; } = new LEDModeClass(EnumLEDMode.LEDModeAuto);

        public static LEDModeClass LEDModeOff { get; } = new LEDModeClass(EnumLEDMode.LEDModeOff);

        public static LEDModeClass LEDModeGreen { get; } = new LEDModeClass(EnumLEDMode.LEDModeGreen);

        public static LEDModeClass LEDModeRed { get; } = new LEDModeClass(EnumLEDMode.LEDModeRed);

        public static LEDModeClass LEDModeOrange { get; } = new LEDModeClass(EnumLEDMode.LEDModeOrange);

        public static List<LEDModeClass> LEDModes { get; } = new List<LEDModeClass>(5)
        {
            LEDModeAuto,
            LEDModeOff,
            LEDModeGreen,
            LEDModeRed,
            LEDModeOrange
        };

        #endregion

        #region Properties

        public String Key { get; }

        public EnumLEDMode Value { get; }

        #endregion
        
        #region Constructor

        private LEDModeClass(EnumLEDMode ledMode)
        {
            // Removes the "LEDMode" prefix from the enum name, so LEDModeGreen displays as Green.
            Key = ledMode.ToString().Replace("LEDMode", String.Empty);
            Value = ledMode;
        }

        #endregion

        #region Equalables

        /// <summary>
        /// A null other gives a null right-hand side, so the result is false.
        /// </summary>
        private Boolean Equals(LEDModeClass other) => Value == other?.Value;

        public override Boolean Equals(Object obj)
        {
            // The exact runtime type must match, and only then is the value compared.
            return obj != null && (ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((LEDModeClass)obj));
        }

        /// <summary>
        /// The hash is the enum value cast to a byte, so equal values always give equal hashes.
        /// </summary>
        public override Int32 GetHashCode() => (Byte)Value;

        /// <summary>
        /// Resolves to the static Object.Equals, which handles null on either side.
        /// </summary>
        public static Boolean operator ==(LEDModeClass left, LEDModeClass right) => Equals(left, right);

        public static Boolean operator !=(LEDModeClass left, LEDModeClass right) => !Equals(left, right);

        #endregion
    }
}
