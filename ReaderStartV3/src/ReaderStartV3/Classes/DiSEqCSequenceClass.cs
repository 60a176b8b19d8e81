/*
 * A bindable model for one step of a sequence, which can be On, Off, Tx or Rx. The step kind in
 * SequenceItem decides which of the Tx and Rx visibility properties show. The hex text in
 * TxAsString is turned into the Tx byte array through ReaderHelper.HexToByteList. RxTrigger and
 * ComPort together decide ComPortHasError. Members marked XmlIgnore hold runtime or derived state.
 * When an XML copy is loaded, the text is read back through the TxAsString setter, which rebuilds
 * Tx.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Caliburn.Micro;
using ReaderHelperClass;

namespace ReaderStartV3.Classes
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
    [SuppressMessage("ReSharper", "CommentTypo")]
    [SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global")]
    public class DiSEqCSequenceClass : PropertyChangedBase
    {
        #region Public properties

        public EnumSequenceItem SequenceItem
        {
            get => _sequenceItem;
            set
            {
                // Set returns true only when the value actually changed, so both derived
                // visibilities are notified only then.
                if (Set(ref _sequenceItem, value))
                {
                    NotifyOfPropertyChange(nameof(TxVisibility));
                    NotifyOfPropertyChange(nameof(RxVisibility));
                }
            }
        }

        /// <summary>
        /// Visible only for Tx steps. It is derived from the step kind, so it is not saved.
        /// </summary>
        [XmlIgnore]
        public Visibility TxVisibility => _sequenceItem != EnumSequenceItem.Tx ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The text is saved under the element name Tx while the byte array is not saved, so
        /// loading a copy runs this setter.
        /// </summary>
        [XmlElement("Tx")]
        public string TxAsString
        {
            get => _txAsString;
            set
            {
                if (Set(ref _txAsString, value) || Tx == null)
                {
                    // Blank text is flagged as an error and leaves Tx with its previous bytes.
                    TxAsStringHasError = string.IsNullOrWhiteSpace(_txAsString);

                    if (!_txAsStringHasError)
                    {
                        // Tx is rebuilt on a change of text, or when it has not been built yet,
                        // so the default "E200" is converted when first set.
                        Tx = ReaderHelper.HexToByteList(_txAsString).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Starts as true and is cleared only once the setter has run with non-blank text.
        /// </summary>
        [XmlIgnore]
        public bool TxAsStringHasError
        {
            get => _txAsStringHasError;
            set => Set(ref _txAsStringHasError, value);
        }

        [XmlIgnore]
        public Visibility RxVisibility => _sequenceItem != EnumSequenceItem.Rx ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// The field is a plain byte with a default of 2, so the getter never returns null even
        /// though the type is nullable.
        /// </summary>
        public byte? RxLength
        {
            get => _rxLength;
            // A null from the UI is stored as 0, not as null.
            set => Set(ref _rxLength, value.GetValueOrDefault());
        }

        /// <summary>
        /// Received data is runtime only and is not saved with the step.
        /// </summary>
        [XmlIgnore]
        public string Rx
        {
            get => _rx;
            set => Set(ref _rx, value);
        }

        /// <summary>
        /// Follows RxTrigger only, whatever the step kind is.
        /// </summary>
        [XmlIgnore]
        public Visibility RxTriggerVisibility => !_rxTrigger ? Visibility.Collapsed : Visibility.Visible;
        public bool RxTrigger
        {
            get => _rxTrigger;
            set
            {
                if (Set(ref _rxTrigger, value))
                {
                    // The port error depends on whether a trigger is on, so both update together.
                    NotifyOfPropertyChange(nameof(ComPortHasError));
                    NotifyOfPropertyChange(nameof(RxTriggerVisibility));
                }
            }
        }

        public string RxTriggerCondition
        {
            get => _rxTriggerCondition;
            set => Set(ref _rxTriggerCondition, value);
        }

        /// <summary>
        /// Runtime count that is reset to 0 whenever a copy is loaded, because it is never saved.
        /// </summary>
        [XmlIgnore]
        public int ErrorCounter
        {
            get => _errorCounter;
            set => Set(ref _errorCounter, value);
        }
        public bool StopAfterTrigger
        {
            get => _stopAfterTrigger;
            set => Set(ref _stopAfterTrigger, value);
        }

        public string ComPort
        {
            get => _comPort;
            set
            {
                if (Set(ref _comPort, value))
                {
                    NotifyOfPropertyChange(nameof(ComPortHasError));
                }
            }
        }

        /// <summary>
        /// Queries the system port names on each read. For example, with the trigger on and a port
        /// name that is not among them, it is true. With an empty port name or with the trigger
        /// off, it is false.
        /// </summary>
        [XmlIgnore]
        public bool ComPortHasError => _rxTrigger && !string.IsNullOrWhiteSpace(_comPort) && !SerialPort.GetPortNames().Contains(_comPort);

        /// <summary>
        /// Defaults to 100. A null from the UI is stored as 0.
        /// </summary>
        public int? Break
        {
            get => _break;
            // A null from the UI is stored as 0.
            set => Set(ref _break, value.GetValueOrDefault());
        }

        public string Comment
        {
            get => _comment;
            set => Set(ref _comment, value);
        }

        /// <summary>
        /// Null until TxAsString has been set once with non-blank text, because the initializer for
        /// the text does not run the setter.
        /// </summary>
        [XmlIgnore]
        public byte[] Tx { get; set; }

        /// <summary>
        /// Display order for the step choice; differs from the enum declaration order.
        /// </summary>
        public static List<EnumSequenceItem> SequenceItems { get; } = new List<EnumSequenceItem>(4)
        {
            EnumSequenceItem.On,
            EnumSequenceItem.Tx,
            EnumSequenceItem.Rx,
            EnumSequenceItem.Off
        };

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        [XmlIgnore]
        public bool Step
        {
            get => _step;
            set => Set(ref _step, value);
        }

        #endregion

        /// <summary>
        /// The declaration order differs from the display order in SequenceItems. The list, not the
        /// enum, sets what the user sees.
        /// </summary>
        public enum EnumSequenceItem
        {
            On,
            Off,
            Tx,
            Rx
        }

        private EnumSequenceItem _sequenceItem;
        private string _rx;
        private bool _rxTrigger;
        private int _errorCounter;
        private bool _stopAfterTrigger;
        private string _txAsString = "E200";
        /// <summary>
        /// Starts as true even though the default text is valid, until the setter runs.
        /// </summary>
        private bool _txAsStringHasError = true;
        private byte _rxLength = 2;
        private string _rxTriggerCondition = string.Empty;
        private string _comPort = string.Empty;
        private int _break = 100;
        private string _comment = string.Empty;
        /// <summary>
        /// New steps start enabled.
        /// </summary>
        private bool _isEnabled = true;
        private bool _step;
    }
}
