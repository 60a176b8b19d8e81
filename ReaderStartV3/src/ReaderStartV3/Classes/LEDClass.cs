/*
 * Describes the reader's LEDs as bindable configuration entries. The twelve static instances LED1
 * to LED12 each carry a zero-based index and the five tConfigId keys for their color, function,
 * first and last antenna port and switch-off time, and the three lists group those shared
 * instances by hardware generation. Setters raise change notifications for the UI, and derived
 * properties such as Brush, ToolTip and the two Enable flags are re-notified whenever their inputs
 * change. Backup snapshots the current values and HasConfigChanged compares against that snapshot,
 * so Backup must run after a configuration is loaded for the comparison to mean anything. Equality
 * depends only on Value.
 */
using System;
using System.Collections.Generic;
using static System.Environment;

using Caliburn.Micro;

using ReaderStartV3.Enums;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;

using RRU4DotNet;

using MediaColor = System.Windows.Media.Color;
using MediaSolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Besides the notifying configuration state, implements IKeyValue so an LED can be listed and
    /// compared by Key and Value.
    /// </summary>
    public class LEDClass : PropertyChangedBase, IKeyValue
    {
        #region Fields

        /// <summary>
        /// Backing store for Color; Brush is built from it on every read.
        /// </summary>
        private MediaColor _color;
        private LEDOutputFunctionClass _ledOutputFunction;
        private AntennaPortClass _firstAntennaPort;
        /// <summary>
        /// Backup fields for the ports keep only the enum value, so HasConfigChanged compares
        /// values and not object references; they are null when no port was selected at backup
        /// time.
        /// </summary>
        private AntennaPortClass.EnumAntennaPort? _firstAntennaPortBackup;
        private AntennaPortClass _lastAntennaPort;
        private AntennaPortClass.EnumAntennaPort? _lastAntennaPortBackup;
        /// <summary>
        /// Stored non-nullable; the nullable TimeToSwitchOff setter turns null into 0 before it
        /// gets here.
        /// </summary>
        private ushort _timeToSwitchOff;
        private ushort _timeToSwitchOffBackup;
        private bool _liveColor;
        private bool _isSelected;

        #endregion

        #region Properties

        /// <summary>
        /// For the static LEDs this is the LED resource text followed by the one-based number, so
        /// index 0 shows as LED 1.
        /// </summary>
        public String Key { get; }

        /// <summary>
        /// Zero-based index; it is the only input to Equals and GetHashCode.
        /// </summary>
        public Int32 Value { get; }

        /// <summary>
        /// The five ConfigID properties are set only by the private constructor, so entries made
        /// with the public constructor keep the default enum value in all of them.
        /// </summary>
        public tConfigId ConfigIDColor { get; }

        public tConfigId ConfigIDFunction { get; }

        public tConfigId ConfigIDFirstAntennaPort { get; }

        public tConfigId ConfigIDLastAntennaPort { get; }

        public tConfigId ConfigIDTimeToSwitchOff { get; }

        /// <summary>
        /// Set only through the public constructor; the static LEDs always have false.
        /// </summary>
        public Boolean Faulty { get; }

        #region Configuration

        /// <summary>
        /// Written by Backup for Color or for a full backup, and compared against _color by
        /// HasConfigChanged.
        /// </summary>
        public MediaColor ColorBackup { get; set; }

        public MediaColor Color
        {
            get => _color;

            set
            {
                // Set returns true only when the value actually changed, and Brush has no setter
                // of its own, so it must be announced here or bound views keep the old brush.
                if (Set(ref _color, value))
                {
                    NotifyOfPropertyChange(nameof(Brush));
                }
            }
        }

        /// <summary>
        /// A new brush is created on each read; nothing is cached.
        /// </summary>
        public MediaSolidColorBrush Brush => new MediaSolidColorBrush(_color);

        /// <summary>
        /// Builds a multi-line summary whose length depends on the function. For example, TagFound
        /// with a switch-off time of 500 returns the function key, the first port key, the last
        /// port key and "500 ms" on four lines. A null port adds only an empty line, because
        /// String.Concat treats null as empty.
        /// </summary>
        public String ToolTip
        {
            get
            {
                // With no function selected the switch value is null, no case matches, and default
                // returns null.
                switch (_ledOutputFunction?.Value)
                {
                    case EnumLEDOutputFunction.Off:
                    case EnumLEDOutputFunction.On:
                    case EnumLEDOutputFunction.Frequency1Hz:
                    case EnumLEDOutputFunction.Frequency2Hz:
                    case EnumLEDOutputFunction.Frequency4Hz:
                    case EnumLEDOutputFunction.Frequency8Hz:
                    case EnumLEDOutputFunction.ProtocolAccess:
                    case EnumLEDOutputFunction.KRAIStatus:
                    case EnumLEDOutputFunction.WiFiStatus:
                    case EnumLEDOutputFunction.GSMStatus:
                    case EnumLEDOutputFunction.BluetoothStatus:
                    case EnumLEDOutputFunction.EthernetLinkStatus:
                        // Reaching any case means the value was not null, so _ledOutputFunction
                        // can be read without a null check.
                        return _ledOutputFunction.Key;

                    // These two functions use an antenna range, matching EnableAntennaSelection.
                    case EnumLEDOutputFunction.RFOn:
                    case EnumLEDOutputFunction.AntennaError:
                        return String.Concat(
                            _ledOutputFunction.Key, NewLine,
                            _firstAntennaPort?.Key, NewLine,
                            _lastAntennaPort?.Key);

                    // These two functions also have a switch-off time, matching
                    // EnableTimeToSwitchOff.
                    case EnumLEDOutputFunction.TagFound:
                    case EnumLEDOutputFunction.TagOperationSuccess:
                        return String.Concat(
                            _ledOutputFunction.Key, NewLine,
                            _firstAntennaPort?.Key, NewLine,
                            _lastAntennaPort?.Key, NewLine,
                            $"{ _timeToSwitchOff} ms");

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Updated by Backup and checked by HasConfigChanged; LEDOutputFunctionLiveBackup is not
        /// touched by either method.
        /// </summary>
        public EnumLEDOutputFunction? LEDOutputFunctionBackup { get; set; }

        public EnumLEDOutputFunction? LEDOutputFunctionLiveBackup { get; set; }

        public LEDOutputFunctionClass LEDOutputFunction
        {
            get => _ledOutputFunction;

            set
            {
                // Both Enable flags and ToolTip are computed from the function, so all three are
                // re-announced after a real change.
                if (Set(ref _ledOutputFunction, value))
                {
                    NotifyOfPropertyChange(nameof(EnableTimeToSwitchOff));
                    NotifyOfPropertyChange(nameof(EnableAntennaSelection));

                    NotifyOfPropertyChange(nameof(ToolTip));
                }
            }
        }

        /// <summary>
        /// This list and the two port lists are option sources filled from outside; nothing here
        /// checks that the selected item belongs to them.
        /// </summary>
        public List<LEDOutputFunctionClass> LEDOutputFunctions { get; set; }

        public AntennaPortClass FirstAntennaPort
        {
            get => _firstAntennaPort;

            set
            {
                if (Set(ref _firstAntennaPort, value))
                {
                    NotifyOfPropertyChange(nameof(ToolTip));
                }
            }
        }

        public List<AntennaPortClass> FirstAntennaPorts { get; set; }

        public AntennaPortClass LastAntennaPort
        {
            get => _lastAntennaPort;

            set
            {
                if (Set(ref _lastAntennaPort, value))
                {
                    NotifyOfPropertyChange(nameof(ToolTip));
                }
            }
        }

        public List<AntennaPortClass> LastAntennaPorts { get; set; }

        /// <summary>
        /// Exposed as nullable for binding but the getter never returns null; a cleared input reads
        /// back as 0.
        /// </summary>
        public UInt16? TimeToSwitchOff
        {
            get => _timeToSwitchOff;

            set
            {
                // The comparison happens after coalescing, so setting null while the value is
                // already 0 raises no notification.
                if (Set(ref _timeToSwitchOff, value ?? 0))
                {
                    NotifyOfPropertyChange(nameof(ToolTip));
                }
            }
        }

        public Boolean EnableTimeToSwitchOff
        {
            get
            {
                // Null when no function is selected, which makes both comparisons false.
                EnumLEDOutputFunction? state = _ledOutputFunction?.Value;

                return state == EnumLEDOutputFunction.TagFound ||
                       state == EnumLEDOutputFunction.TagOperationSuccess;
            }
        }

        public Boolean EnableAntennaSelection
        {
            get
            {
                EnumLEDOutputFunction? state = _ledOutputFunction?.Value;

                return state == EnumLEDOutputFunction.RFOn ||
                       state == EnumLEDOutputFunction.AntennaError ||
                       state == EnumLEDOutputFunction.TagFound ||
                       state == EnumLEDOutputFunction.TagOperationSuccess;
            }
        }
        #endregion

        /// <summary>
        /// LiveColor and IsSelected are plain notifying flags and are not part of Backup or
        /// HasConfigChanged.
        /// </summary>
        public Boolean LiveColor
        {
            get => _liveColor;

            set => Set(ref _liveColor, value);
        }

        public Boolean IsSelected
        {
            get => _isSelected;

            set => Set(ref _isSelected, value);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Used only for the static LED1 to LED12 instances, which take their config keys from
        /// these arguments.
        /// </summary>
        private LEDClass(Int32 led,
            tConfigId configIDColor,
            tConfigId configIDFunction,
            tConfigId configIDFirstAntennaPort,
            tConfigId configIDLastAntennaPort,
            tConfigId configIDTimeToSwitchOff)
        {
            // Adds 1 so the display number is one-based while Value stays zero-based.
            Key = $"{Resources.LED} {led + 1}";
            Value = led;

            ConfigIDColor = configIDColor;
            ConfigIDFunction = configIDFunction;
            ConfigIDFirstAntennaPort = configIDFirstAntennaPort;
            ConfigIDLastAntennaPort = configIDLastAntennaPort;
            ConfigIDTimeToSwitchOff = configIDTimeToSwitchOff;
        }

        /// <summary>
        /// Builds a plain key/value entry without config keys, optionally marked as faulty.
        /// </summary>
        public LEDClass(String key, Int32 value, Boolean faulty = false)
        {
            Key = key;
            Value = value;
            Faulty = faulty;
        }

        #endregion

        #region public Methods

        /// <summary>
        /// A property name snapshots only that field, and null snapshots all five. Any other name
        /// matches no case and changes nothing.
        /// </summary>
        public void Backup(String property = null)
        {
            switch (property)
            {
                case nameof(Color):
                    ColorBackup = _color;
                    break;

                case nameof(LEDOutputFunction):
                    // Stores the enum value, so swapping in another LEDOutputFunctionClass with
                    // the same value does not later count as a change.
                    LEDOutputFunctionBackup = _ledOutputFunction?.Value;
                    break;

                case nameof(FirstAntennaPort):
                    _firstAntennaPortBackup = _firstAntennaPort?.Value;
                    break;

                case nameof(LastAntennaPort):
                    _lastAntennaPortBackup = _lastAntennaPort?.Value;
                    break;

                case nameof(TimeToSwitchOff):
                    _timeToSwitchOffBackup = _timeToSwitchOff;
                    break;

                case null:
                    ColorBackup = _color;
                    LEDOutputFunctionBackup = _ledOutputFunction?.Value;
                    _firstAntennaPortBackup = _firstAntennaPort?.Value;
                    _lastAntennaPortBackup = _lastAntennaPort?.Value;
                    _timeToSwitchOffBackup = _timeToSwitchOff;
                    break;
            }
        }

        /// <summary>
        /// Uses the same property names as Backup. An unknown name returns false. Before any Backup
        /// the snapshot fields hold their defaults (null, 0 or the default color), so the result
        /// compares against those defaults.
        /// </summary>
        public Boolean HasConfigChanged(String property = null)
        {
            Boolean hasConfigChanged = false;

            switch (property)
            {
                case nameof(Color):
                    hasConfigChanged = hasConfigChanged || ColorBackup != _color;
                    break;

                case nameof(LEDOutputFunction):
                    hasConfigChanged = hasConfigChanged || LEDOutputFunctionBackup != _ledOutputFunction?.Value;
                    break;

                case nameof(FirstAntennaPort):
                    hasConfigChanged = hasConfigChanged || _firstAntennaPortBackup != _firstAntennaPort?.Value;
                    break;

                case nameof(LastAntennaPort):
                    hasConfigChanged = hasConfigChanged || _lastAntennaPortBackup != _lastAntennaPort?.Value;
                    break;

                case nameof(TimeToSwitchOff):
                    hasConfigChanged = hasConfigChanged || _timeToSwitchOffBackup != _timeToSwitchOff;
                    break;

                // For a full check the first difference makes the result true, and the
                // short-circuit skips the remaining comparisons.
                case null:
                    hasConfigChanged = hasConfigChanged || ColorBackup != _color;
                    hasConfigChanged = hasConfigChanged || LEDOutputFunctionBackup != _ledOutputFunction?.Value;
                    hasConfigChanged = hasConfigChanged || _firstAntennaPortBackup != _firstAntennaPort?.Value;
                    hasConfigChanged = hasConfigChanged || _lastAntennaPortBackup != _lastAntennaPort?.Value;
                    hasConfigChanged = hasConfigChanged || _timeToSwitchOffBackup != _timeToSwitchOff;
                    break;
            }

            return hasConfigChanged;
        }

        #endregion

        #region Equalables

        /// <summary>
        /// A null other gives a null right-hand side, which never equals an int, so the result is
        /// false.
        /// </summary>
        private Boolean Equals(IKeyValue other) => Value == other?.Value;

        public override Boolean Equals(Object obj)
        {
            // The exact runtime type must match, so an instance of a derived type never equals an
            // LEDClass.
            return obj != null && (ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((LEDClass)obj));
        }

        /// <summary>
        /// The hash equals Value, which matches Equals because only Value is compared.
        /// </summary>
        public override Int32 GetHashCode() => Value;

        /// <summary>
        /// Resolves to the static Object.Equals, which returns true for two nulls and false for one
        /// null before calling the override.
        /// </summary>
        public static Boolean operator ==(LEDClass left, LEDClass right) => Equals(left, right);

        public static Boolean operator !=(LEDClass left, LEDClass right) => !Equals(left, right);

        #endregion

        #region Static Values

        #region Hardware Information Gen3

        /// <summary>
        /// Each static LEDn uses index n-1 and the GPIO(n-1) config keys, so LED1 is index 0 with
        /// the GPIO0 keys and LED12 is index 11 with the GPIO11 keys.
        /// </summary>
        public static LEDClass LED1 { get; } = new LEDClass(
            0,
            tConfigId.CONFIGID_GPIO0_LED_COLOR,
            tConfigId.CONFIGID_GPIO0_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO0_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO0_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO0_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED2 { get; } = new LEDClass(
            1,
            tConfigId.CONFIGID_GPIO1_LED_COLOR,
            tConfigId.CONFIGID_GPIO1_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO1_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO1_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO1_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED3 { get; } = new LEDClass(
            2,
            tConfigId.CONFIGID_GPIO2_LED_COLOR,
            tConfigId.CONFIGID_GPIO2_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO2_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO2_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO2_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED4 { get; } = new LEDClass(
            3,
            tConfigId.CONFIGID_GPIO3_LED_COLOR,
            tConfigId.CONFIGID_GPIO3_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO3_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO3_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO3_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED5 { get; } = new LEDClass(
            4,
            tConfigId.CONFIGID_GPIO4_LED_COLOR,
            tConfigId.CONFIGID_GPIO4_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO4_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO4_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO4_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED6 { get; } = new LEDClass(
            5,
            tConfigId.CONFIGID_GPIO5_LED_COLOR,
            tConfigId.CONFIGID_GPIO5_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO5_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO5_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO5_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED7 { get; } = new LEDClass(
            6,
            tConfigId.CONFIGID_GPIO6_LED_COLOR,
            tConfigId.CONFIGID_GPIO6_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO6_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO6_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO6_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED8 { get; } = new LEDClass(
            7,
            tConfigId.CONFIGID_GPIO7_LED_COLOR,
            tConfigId.CONFIGID_GPIO7_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO7_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO7_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO7_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED9 { get; } = new LEDClass(
            8,
            tConfigId.CONFIGID_GPIO8_LED_COLOR,
            tConfigId.CONFIGID_GPIO8_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO8_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO8_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO8_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED10 { get; } = new LEDClass(
            9,
            tConfigId.CONFIGID_GPIO9_LED_COLOR,
            tConfigId.CONFIGID_GPIO9_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO9_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO9_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO9_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED11 { get; } = new LEDClass(
            10,
            tConfigId.CONFIGID_GPIO10_LED_COLOR,
            tConfigId.CONFIGID_GPIO10_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO10_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO10_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO10_LED_TIME_TO_SWITCH_OFF);

        public static LEDClass LED12 { get; } = new LEDClass(
            11,
            tConfigId.CONFIGID_GPIO11_LED_COLOR,
            tConfigId.CONFIGID_GPIO11_LED_FUNCTION,
            tConfigId.CONFIGID_GPIO11_LED_FIRST_PORT,
            tConfigId.CONFIGID_GPIO11_LED_LAST_PORT,
            tConfigId.CONFIGID_GPIO11_LED_TIME_TO_SWITCH_OFF);

        #endregion

        /// <summary>
        /// The generation lists hold the same shared instances, so a color or backup set through
        /// one list shows up in every list containing that LED.
        /// </summary>
        public static List<LEDClass> Gen3BasicLEDs { get; } = new List<LEDClass>(4)
        {
            LED1, LED2, LED3, LED4
        };

        public static List<LEDClass> Gen3HighEndLEDs { get; } = new List<LEDClass>(8)
        {
            LED5, LED6, LED7, LED8, LED9, LED10, LED11, LED12
        };

        /// <summary>
        /// Gen4 reuses LED1 to LED7, which overlap both Gen3 lists.
        /// </summary>
        public static List<LEDClass> Gen4LEDs { get; } = new List<LEDClass>(7)
        {
            LED1, LED2, LED3, LED4, LED5, LED6, LED7
        };
        #endregion
    }
}
