/*
 * Wraps each LED output function enum value together with a display Key taken from the localized
 * resources. Sixteen static instances cover the functions, and LEDOutputFunctions lists them in
 * order as the choices LEDClass offers and switches on. The constructor also accepts values that
 * are not defined in the enum and gives them a fallback label instead of rejecting them. Equality
 * and hashing go by the enum value alone, so two instances of the same function compare equal.
 */
using System;
using System.Collections.Generic;

using ReaderStartV3.Enums;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class LEDOutputFunctionClass
    {
        #region Static Values

        public static LEDOutputFunctionClass LEDOutputFunctionOff { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.Off);

        public static LEDOutputFunctionClass LEDOutputFunctionOn { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.On);

        public static LEDOutputFunctionClass LEDOutputFunctionFrequency1Hz { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.Frequency1Hz);

        public static LEDOutputFunctionClass LEDOutputFunctionFrequency2Hz { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.Frequency2Hz);

        public static LEDOutputFunctionClass LEDOutputFunctionFrequency4Hz { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.Frequency4Hz);

        public static LEDOutputFunctionClass LEDOutputFunctionFrequency8Hz { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.Frequency8Hz);

        public static LEDOutputFunctionClass LEDOutputFunctionRFOn { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.RFOn);

        public static LEDOutputFunctionClass LEDOutputFunctionAntennaError { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.AntennaError);

        public static LEDOutputFunctionClass LEDOutputFunctionTagFound { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.TagFound);

        public static LEDOutputFunctionClass LEDOutputFunctionTagOperationSuccess { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.TagOperationSuccess);

        public static LEDOutputFunctionClass LEDOutputFunctionProtocolAccess { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.ProtocolAccess);

        public static LEDOutputFunctionClass LEDOutputFunctionKRAIStatus { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.KRAIStatus);

        public static LEDOutputFunctionClass LEDOutputFunctionWiFiStatus { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.WiFiStatus);

        public static LEDOutputFunctionClass LEDOutputFunctionGSMStatus { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.GSMStatus);

        public static LEDOutputFunctionClass LEDOutputFunctionBluetoothStatus { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.BluetoothStatus);

        public static LEDOutputFunctionClass LEDOutputFunctionEthernetLinkStatus { get; } = new LEDOutputFunctionClass(EnumLEDOutputFunction.EthernetLinkStatus);

        /// <summary>
        /// Holds all sixteen static instances in enum declaration order; the capacity matches the
        /// count.
        /// </summary>
        public static List<LEDOutputFunctionClass> LEDOutputFunctions { get; } = new List<LEDOutputFunctionClass>(16)
        {
            LEDOutputFunctionOff,
            LEDOutputFunctionOn,
            LEDOutputFunctionFrequency1Hz,
            LEDOutputFunctionFrequency2Hz,
            LEDOutputFunctionFrequency4Hz,
            LEDOutputFunctionFrequency8Hz,
            LEDOutputFunctionRFOn,
            LEDOutputFunctionAntennaError,
            LEDOutputFunctionTagFound,
            LEDOutputFunctionTagOperationSuccess,
            LEDOutputFunctionProtocolAccess,
            LEDOutputFunctionKRAIStatus,
            LEDOutputFunctionWiFiStatus,
            LEDOutputFunctionGSMStatus,
            LEDOutputFunctionBluetoothStatus,
            LEDOutputFunctionEthernetLinkStatus
        };

        #endregion

        #region Properties

        public String Key { get; }

        public EnumLEDOutputFunction Value { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// For a defined value the resource entry named after the enum member becomes the Key. An
        /// undefined value gets the Unknown resource text followed by its number in parentheses,
        /// because ToString on an undefined enum value yields the number; for example, 99 gives
        /// Unknown text plus "(99)".
        /// </summary>
        internal LEDOutputFunctionClass(EnumLEDOutputFunction ledOutputFunction)
        {
            if (Enum.IsDefined(typeof(EnumLEDOutputFunction), ledOutputFunction))
            {
                // GetString returns null when no resource has that name, and the coalesce then
                // falls back to the bare enum name.
                Key = Resources.ResourceManager.GetString(ledOutputFunction.ToString(), Resources.Culture) ?? ledOutputFunction.ToString();
                Value = ledOutputFunction;
            }
            else
            {
                Key = $"{Resources.Unknown} ({ledOutputFunction})";
                // Value keeps the raw number even though it is undefined, so Equals and
                // GetHashCode still work on it.
                Value = ledOutputFunction;
            }
        }

        #endregion

        #region Equalables

        /// <summary>
        /// No null check is done here; the public Equals screens out null before calling this.
        /// </summary>
        protected Boolean Equals(LEDOutputFunctionClass other) => Value == other.Value;

        public override Boolean Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;

            // The exact runtime type must match before values are compared.
            return obj.GetType() == GetType() && Equals((LEDOutputFunctionClass)obj);
        }

        /// <summary>
        /// The hash is the enum's integer value, which is consistent with comparing Value.
        /// </summary>
        public override Int32 GetHashCode() => (Int32)Value;

        /// <summary>
        /// Resolves to the static Object.Equals, which returns true for two nulls and false for one
        /// null.
        /// </summary>
        public static Boolean operator ==(LEDOutputFunctionClass left, LEDOutputFunctionClass right) => Equals(left, right);

        public static Boolean operator !=(LEDOutputFunctionClass left, LEDOutputFunctionClass right) => !Equals(left, right);

        #endregion
    }
}
