/*
 * Holds the bindable settings of one GPIO output: its function, an antenna port range, a pulse
 * switch-off time, an invert flag and optional configuration IDs that are fixed at construction.
 * The constructor seeds every setting from the nested Default values by writing backing fields
 * directly, so no change notifications fire while the object is built. Setters go through
 * Caliburn.Micro's Set, which raises PropertyChanged only when the value differs. Changing
 * Function also re-notifies the two Enable flags computed from it. Instances compare equal by
 * Number alone.
 */
using System.Diagnostics;
using Caliburn.Micro;
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;
using RRU4DotNet;

// ReSharper disable InconsistentNaming

namespace ReaderStartV3.Classes
{
    [DebuggerDisplay("{" + nameof(Description) + "}")]
    public class GPIOOutputClass : PropertyChangedBase
    {
        #region Private fields

        private int                                 _number;
        private string                              _description;
        private bool                                _logicalOutputInvert;
        private BindableCollection<OutputFunctionClass> _functions;
        private OutputFunctionClass                     _function;
        private BindableCollection<AntennaPortClass> _firstAntennaPorts;
        private AntennaPortClass                     _firstAntennaPort;
        private BindableCollection<AntennaPortClass> _lastAntennaPorts;
        private AntennaPortClass                     _lastAntennaPort;
        private ushort                               _timeToSwitchOff;
        /// <summary>
        /// The constructor never assigns this field, so SignalHigh reads null until something sets
        /// it.
        /// </summary>
        private bool? _signalHigh;

        #endregion

        #region Default member

        // ReSharper disable ExplicitCallerInfoArgument
        // ReSharper disable MemberHidesStaticFromOuterClass
        // ReSharper disable PossibleNullReferenceException
        internal static class Default
        {
            public const ushort TimeToSwitchOff = 2000;

            /// <summary>
            /// Each collection here is a single static instance, and the constructor hands the same
            /// reference to every output. Adding or removing items in one output's default list
            /// therefore changes it for every output that still holds that default.
            /// </summary>
            public static readonly BindableCollection<AntennaPortClass> FirstAntennaPorts = new BindableCollection<AntennaPortClass>(AntennaPortClass.AntennaPorts1To4);
            public static readonly BindableCollection<AntennaPortClass> LastAntennaPorts = new BindableCollection<AntennaPortClass>(AntennaPortClass.AntennaPorts1To4);
            public static readonly AntennaPortClass                     FirstAntennaPort = AntennaPortClass.AntennaPort1;
            public static readonly AntennaPortClass                     LastAntennaPort = AntennaPortClass.AntennaPort4;

            public static readonly BindableCollection<OutputFunctionClass> Functions = new BindableCollection<OutputFunctionClass>(OutputFunctionClass.OutputFunctions);
            public static readonly OutputFunctionClass         Function  = OutputFunctionClass.OutputFunctionOff;
        }
        // ReSharper restore MemberHidesStaticFromOuterClass
        // ReSharper restore PossibleNullReferenceException
        // ReSharper restore ExplicitCallerInfoArgument

        #endregion

        #region Public properties

        public int Number
        {
            get => _number;
            set => Set(ref _number, value);
        }

        /// <summary>
        /// Defaults to the Resources.Output text followed by Number + 1, so output number 0 is
        /// shown with the number 1.
        /// </summary>
        public string Description
        {
            
            get => _description;
            set => Set(ref _description, value);
        }

        public bool LogicalOutputInvert
        {
            get => _logicalOutputInvert;
            set => Set(ref _logicalOutputInvert, value);
        }
        
        public BindableCollection<OutputFunctionClass> Functions
        {
            get => _functions;
            set => Set(ref _functions, value);
        }
        
        public OutputFunctionClass Function
        {
            get => _function;
            set
            {
                // Set returns true only when the value actually changed, and only then are the
                // dependent Enable flags re-announced. Their getters read _function, so without
                // this a binding would keep showing stale values.
                if(Set(ref _function, value))
                {
                    NotifyOfPropertyChange(nameof(EnableTimeToSwitchOff));
                    NotifyOfPropertyChange(nameof(EnableAntennaPortSelection));
                }
            }
        }

        public BindableCollection<AntennaPortClass> FirstAntennaPorts
        {
            get => _firstAntennaPorts;
            set => Set(ref _firstAntennaPorts, value);
        }

        public AntennaPortClass FirstAntennaPort
        {
            get => _firstAntennaPort;
            set => Set(ref _firstAntennaPort, value);
        }

        public BindableCollection<AntennaPortClass> LastAntennaPorts
        {
            get => _lastAntennaPorts;
            set => Set(ref _lastAntennaPorts, value);
        }

        public AntennaPortClass LastAntennaPort
        {
            get => _lastAntennaPort;
            set => Set(ref _lastAntennaPort, value);
        }

        /// <summary>
        /// Nullable for binding but stored as ushort: assigning null stores 0, so the getter never
        /// returns null. The default is 2000.
        /// </summary>
        public ushort? TimeToSwitchOff
        {
            get => _timeToSwitchOff; 
            set => Set(ref _timeToSwitchOff, value ?? 0);
        }

        public bool EnableTimeToSwitchOff
        {
            get
            {
                // Only the two pulsed functions use a switch-off time. A null Function falls
                // through to default and yields false.
                switch (_function?.Value)
                {
                    case EnumOutputFunction.SetOutputPulsed_low:
                    case EnumOutputFunction.SetOutputPulsed_high:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool EnableAntennaPortSelection
        {
            get
            {
                // True for the four set-output functions, steady or pulsed. Any other function, or
                // a null Function, yields false.
                switch (_function?.Value)
                {
                    case EnumOutputFunction.SetOutput_low:
                    case EnumOutputFunction.SetOutput_high:
                    case EnumOutputFunction.SetOutputPulsed_low:
                    case EnumOutputFunction.SetOutputPulsed_high:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// These IDs are read-only and are set once by the constructor. Any ID that is not passed
        /// stays null.
        /// </summary>
        public tConfigId? ConfigIDLogicalOutputInvert { get; }
        public tConfigId? ConfigIDFunction { get; }
        public tConfigId? ConfigIDFirstAntennaPort { get; }
        public tConfigId? ConfigIDLastAntennaPort { get; }
        public tConfigId? ConfigIDTimeToSwitchOff { get; }
        public bool? SignalHigh
        {
            get => _signalHigh;
            set => Set(ref _signalHigh, value);
        }

        #endregion

        #region Constructor

        public GPIOOutputClass(int                          number,
                               tConfigId?                   configIDLogicalOutputInvert = null,
                               tConfigId?                   configIDFunction            = null,
                               tConfigId?                   configIDFirstAntennaPort    = null,
                               tConfigId?                   configIDLastAntennaPort     = null,
                               tConfigId?                   configIDTimeToSwitchOff     = null)
        {
            _number             = number;
            _description        = $"{Resources.Output} {_number + 1}";
            _functions            = Default.Functions;
            _function           = Default.Function;
            _firstAntennaPorts   = Default.FirstAntennaPorts;
            _firstAntennaPort   = Default.FirstAntennaPort;
            _lastAntennaPort    = Default.LastAntennaPort;
            _lastAntennaPorts   = Default.LastAntennaPorts;
            _timeToSwitchOff    = Default.TimeToSwitchOff;
            ConfigIDLogicalOutputInvert = configIDLogicalOutputInvert;
            ConfigIDFunction            = configIDFunction;
            ConfigIDFirstAntennaPort    = configIDFirstAntennaPort;
            ConfigIDLastAntennaPort     = configIDLastAntennaPort;
            ConfigIDTimeToSwitchOff     = configIDTimeToSwitchOff;
        }

        #endregion

        #region Overriden object methods

        /// <summary>
        /// Equality looks only at Number, so two outputs with the same number but different
        /// settings are equal. GetHashCode also uses only Number, which keeps both consistent for
        /// dictionaries and sets.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return obj is GPIOOutputClass gpioOutputClass &&
                   _number == gpioOutputClass._number; 
        }

        public override int GetHashCode()
        {
            // unchecked lets the addition wrap instead of throwing in a checked build. For
            // example, Number 2 gives 87157685, while Number int.MaxValue wraps to a negative
            // hash.
            unchecked
            {
                return  87157683 + _number.GetHashCode();
            }
        }

        #endregion

        #region Operators

        public static bool operator ==(GPIOOutputClass? class1, GPIOOutputClass? class2)
        {
            // The static object.Equals returns true for two nulls and false when only one operand
            // is null; otherwise it calls the override above, so == never throws on null operands.
            return Equals(class1, class2);
        }
        public static bool operator !=(GPIOOutputClass? class1, GPIOOutputClass? class2)
        {
            return !(class1 == class2);
        }

        #endregion
    }
}
