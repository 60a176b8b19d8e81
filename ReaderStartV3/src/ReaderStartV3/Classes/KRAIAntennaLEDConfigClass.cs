/*
 * Holds the LED settings of one antenna, its function and a switch-off time, as a Caliburn.Micro
 * property-changed object. Changing Function also announces TimeToSwitchOffIsEnabled, which is
 * true only for the On and RFOn functions. Equality compares both settings.
 */
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Configuration der LED einer Antenne
    /// </summary>
    public class KRAIAntennaLEDConfigClass : global::Caliburn.Micro.PropertyChangedBase
    {
        /// <summary>
        /// These are the values the constructor applies, and TimeToSwitchOff falls back to them
        /// when it is set to null.
        /// </summary>
        public static class Default
        {
            public const ushort TimeToSwitchOff = 2000;
            public static readonly KRAIAntennaLEDFunctionClass Function = KRAIAntennaLEDFunctionClass.KRAILEDFunctionOff;
        }

        private KRAIAntennaLEDFunctionClass _function;
        public KRAIAntennaLEDFunctionClass Function
        {
            get => _function;
            set
            {   
                // Set raises PropertyChanged and returns true only when the value differs, judged
                // by the function class's Value-based Equals, so the dependent flag is announced
                // again only on a real change.
                if ( Set(ref _function, value))
                {
                    NotifyOfPropertyChange(nameof(TimeToSwitchOffIsEnabled));
                }
            }
        }
            

        private ushort _timeToSwitchOff;
        /// <summary>
        /// The property is nullable but the value is stored as a plain ushort: assigning null
        /// stores 2000, so the getter never returns null.
        /// </summary>
        public ushort? TimeToSwitchOff
        {
            get => _timeToSwitchOff;
            set => Set(ref _timeToSwitchOff, value ?? Default.TimeToSwitchOff);
        }

        public bool TimeToSwitchOffIsEnabled
        {
            get
            {
                // A null function gives a null switch value, which falls to default and returns
                // false.
                switch (_function?.Value)
                {
                    case EnumKRAILEDFunction.On:
                    case EnumKRAILEDFunction.RFOn:
                        return true;

                    default:
                        return false;
                }
            }
        }

        public KRAIAntennaLEDConfigClass()
        {
            // Both values are assigned through the properties, so change notifications fire.
            // _function starts null, so setting Off counts as a change and also announces the
            // enabled flag.
            TimeToSwitchOff = Default.TimeToSwitchOff;
            Function = Default.Function;
        }

        #region Equals, HashCode, ==, !=

        /// <summary>
        /// The function and TimeToSwitchOff are compared. GetHashCode uses only the function,
        /// which stays consistent with this.
        /// </summary>
        private bool Equals(KRAIAntennaLEDConfigClass other)
        {
            return Equals(_function, other._function) && _timeToSwitchOff == other._timeToSwitchOff;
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

            return obj.GetType() == GetType() && Equals((KRAIAntennaLEDConfigClass) obj);
        }

        public override int GetHashCode()
        {
            return _function?.GetHashCode() ?? 0;
        }

        public static bool operator ==(KRAIAntennaLEDConfigClass left, KRAIAntennaLEDConfigClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(KRAIAntennaLEDConfigClass left, KRAIAntennaLEDConfigClass right)
        {
            return !Equals(left, right);
        }

        #endregion Equals, HashCode, ==, !=
    }
}
