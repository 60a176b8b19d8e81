/*
 * Represents the selectable output functions as eleven static instances, each pairing an
 * EnumOutputFunction value with a display text; OutputFunctions lists them in a fixed order. A
 * public constructor also lets callers build instances with their own Key. Equality and hashing
 * look only at Value, so such an instance equals the static one with the same Value whatever its
 * Key.
 */
using System;
using System.Collections.Generic;
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;
using ReaderStartV3.Views;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Instances can be serialized, and the debugger displays each one by its Value.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{Value}")]
    public class OutputFunctionClass
    {
        #region Constructors

        /// <summary>
        /// Key is taken as given, including null; no resource lookup happens here.
        /// </summary>
        public OutputFunctionClass(string key, EnumOutputFunction value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Chains to the public constructor with the localized text for the member name, or with
        /// the name itself, e.g. "Frequency2Hz", when no resource entry exists. This runs once per
        /// static instance during type initialization.
        /// </summary>
        private OutputFunctionClass(EnumOutputFunction value) : this(Resources.ResourceManager.GetString(value.ToString(), Resources.Culture) ?? value.ToString(), value) { }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumOutputFunction Value { get; }

        #endregion Properties

        #region Methods

        private bool Equals(OutputFunctionClass other)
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
            // An exact type match is required, so an object of a derived type never equals an
            // instance of this class.
            return obj.GetType() == GetType() && Equals((OutputFunctionClass)obj);
        }

        public override int GetHashCode()
        {
            // The byte cast gives the same hash for equal Values, which is all that Equals needs.
            return (byte)Value;
        }

        public static bool operator ==(OutputFunctionClass left, OutputFunctionClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(OutputFunctionClass left, OutputFunctionClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Static

        public static OutputFunctionClass OutputFunctionOff { get; } = new OutputFunctionClass(EnumOutputFunction.Off);

        public static OutputFunctionClass OutputFunctionOn { get; } = new OutputFunctionClass(EnumOutputFunction.On);

        public static OutputFunctionClass OutputFunctionFrequency1Hz { get; } = new OutputFunctionClass(EnumOutputFunction.Frequency1Hz);

        public static OutputFunctionClass OutputFunctionFrequency2Hz { get; } = new OutputFunctionClass(EnumOutputFunction.Frequency2Hz);

        public static OutputFunctionClass OutputFunctionFrequency4Hz { get; } = new OutputFunctionClass(EnumOutputFunction.Frequency4Hz);

        public static OutputFunctionClass OutputFunctionFrequency8Hz { get; } = new OutputFunctionClass(EnumOutputFunction.Frequency8Hz);

        public static OutputFunctionClass OutputFunctionRFOn { get; } = new OutputFunctionClass(EnumOutputFunction.RFOn);

        public static OutputFunctionClass OutputFunctionAntennaError { get; } = new OutputFunctionClass(EnumOutputFunction.AntennaError);

        public static OutputFunctionClass OutputFunctionTagFound { get; } = new OutputFunctionClass(EnumOutputFunction.TagFound);

        public static OutputFunctionClass OutputFunctionTagOperationSuccess { get; } = new OutputFunctionClass(EnumOutputFunction.TagOperationSuccess);

        public static OutputFunctionClass OutputFunctionProtocolAccess { get; } = new OutputFunctionClass(EnumOutputFunction.ProtocolAccess);

        /// <summary>
        /// Holds the eleven instances above and must stay below them, since static initializers run
        /// in textual order. The capacity of 11 matches the entries.
        /// </summary>
        public static List<OutputFunctionClass> OutputFunctions { get; } = new List<OutputFunctionClass>(11) { OutputFunctionOff, OutputFunctionOn, OutputFunctionFrequency1Hz, OutputFunctionFrequency2Hz, OutputFunctionFrequency4Hz, OutputFunctionFrequency8Hz, OutputFunctionRFOn, OutputFunctionAntennaError, OutputFunctionTagFound, OutputFunctionTagOperationSuccess, OutputFunctionProtocolAccess };

        #endregion Static
    }
}
