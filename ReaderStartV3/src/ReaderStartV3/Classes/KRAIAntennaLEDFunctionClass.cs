/*
 * Provides a fixed set of LED function choices, with one shared instance per listed
 * EnumKRAILEDFunction member. Each instance pairs the enum value with a display text taken from
 * the resources. The instances are exposed one by one and together in KRAILEDFunctions. Equality
 * and hashing rely on the enum value alone, so Key plays no part in comparisons.
 */
using System.Collections.Generic;
using ReaderStartV3.Enums;


namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Funktion der LED an einer Antenne
    /// </summary>
    public class KRAIAntennaLEDFunctionClass
    {
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionOff { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.Off);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionOn { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.On);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionRFOn { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.RFOn);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionAntennaError { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.AntennaError);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionTagFound { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.TagFound);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionTagOperationSuccess { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.TagOperationSuccess);
        public static KRAIAntennaLEDFunctionClass KRAILEDFunctionProtocolAccess { get; } = new KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction.ProtocolAccess);

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the seven
        /// instances or it would contain nulls. Its order is the declaration order.
        /// </summary>
        public static List<KRAIAntennaLEDFunctionClass> KRAILEDFunctions { get; } = new List<KRAIAntennaLEDFunctionClass>
        {
            KRAILEDFunctionOff,
            KRAILEDFunctionOn,
            KRAILEDFunctionRFOn,
            KRAILEDFunctionAntennaError,
            KRAILEDFunctionTagFound,
            KRAILEDFunctionTagOperationSuccess,
            KRAILEDFunctionProtocolAccess
        };

        private KRAIAntennaLEDFunctionClass(EnumKRAILEDFunction kraiLEDFunction)
        {
            // An undefined enum value gets the localized Unknown text followed by its number in
            // brackets.
            if (!System.Enum.IsDefined(typeof(EnumKRAILEDFunction), kraiLEDFunction))
            {
                Key = $"{Properties.Resources.Unknown} ({kraiLEDFunction})";
            }
            else
            {
                // Looks up a resource named after the enum member in the resources' Culture, so
                // Off looks up "Off". When no such resource exists, the member name itself becomes
                // the text.
                Key = ReaderStartV3.Properties.Resources.ResourceManager.GetString(kraiLEDFunction.ToString(), ReaderStartV3.Properties.Resources.Culture) ?? kraiLEDFunction.ToString();
            }
            Value = kraiLEDFunction;
        }

        /// <summary>
        /// Key is writable while Value is not, so the display text can be replaced without changing
        /// what the instance equals.
        /// </summary>
        public string Key { get; set; }
        public EnumKRAILEDFunction Value { get; }

        #region Equals, HashCode, ==, !=

        private bool Equals(KRAIAntennaLEDFunctionClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((KRAIAntennaLEDFunctionClass) obj);
        }

        public override int GetHashCode()
        {
            // The enum's underlying number serves as the hash, which matches Equals comparing
            // Value only.
            return (int) Value;
        }

        public static bool operator ==(KRAIAntennaLEDFunctionClass left, KRAIAntennaLEDFunctionClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(KRAIAntennaLEDFunctionClass left, KRAIAntennaLEDFunctionClass right)
        {
            return !Equals(left, right);
        }

        #endregion Equals, HashCode, ==, !=
    }
}
