/*
 * Lets the user inspect and change the KRAI antennas attached to a reader's ports.
 * PortAndKRAIAntennas holds one "all ports" entry plus one entry per port. Activation, a
 * license-key change or a factory-defaults load probes every port the reader has and records the
 * antenna found there. Selecting an entry reads that antenna's supported settings in the
 * background. Each public action method is guarded by a matching Can property under the
 * Caliburn.Micro convention, and it calls a private task. That task maps the port to reader config
 * IDs, talks to the reader, publishes a status line and sets the action's own glow state. A
 * successful write saves the active parameter set and is read back.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static ReaderFunctionsClass.ReaderFunctions;
using static ReaderStartV3.Classes.AntennaPortClass;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported through MEF as a TabViewModelClass, so the shell picks it up with the other tabs.
    /// It subscribes to the event aggregator for CaliburnMessageClass notifications, which are
    /// handled in HandleAsync.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabKRAIViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Private Classes
        /// <summary>
        /// Pairs one antenna port with the KRAI antenna detected on it. KRAIAntenna is null while
        /// nothing is known: before probing, after a failed probe or initialisation, on a collapsed
        /// port, or after a disconnect. Visibility controls whether the port is offered in the
        /// selector.
        /// </summary>
        internal class PortAndKRAIAntennaClass : PropertyChangedBase
        {
            #region Private Properties
            /// <summary>
            /// Starts Collapsed so that ports are hidden until UpdateAllPortAndKRAIAntennasTask
            /// confirms the reader has them. The constructor overrides this for the "all ports"
            /// entry.
            /// </summary>
            private Visibility _visibility = Visibility.Collapsed;
            #endregion

            #region Public Properties
            /// <summary>
            /// Fixed at construction; the Can properties and every task read AntennaPort.Value and
            /// AntennaPort.Port from it.
            /// </summary>
            public AntennaPortClass AntennaPort { get; }

            /// <summary>
            /// Replaced as a whole object after a probe or initialisation. The property tasks then
            /// change its Polarization, Direction, LED and cable-loss members in place.
            /// </summary>
            private KRAIAntennaClass _kraiAntenna = null;
            public KRAIAntennaClass KRAIAntenna
            {
                get { return _kraiAntenna; }
                set { _ = Set(ref _kraiAntenna, value); }
            }

            /// <summary>
            /// Property-changed notification lets the selector hide or show the entry live when the
            /// reader's port count changes or the reader disconnects.
            /// </summary>
            public Visibility Visibility
            {
                get { return _visibility; }
                set
                {
                    // Writes to the "all ports" entry are ignored. Combined with the constructor,
                    // this keeps that entry Visible for its whole lifetime, including through the
                    // disconnect handler's collapse of every entry.
                    if (AntennaPort.Value != EnumAntennaPort.AntennaPortAll)
                    {
                        _ = Set(ref _visibility, value);
                    }
                }
            }
            #endregion

            #region Public Constructors
            /// <summary>
            /// The antenna port object is shared, not copied, so AntennaPort refers to the same
            /// static AntennaPortClass instance used elsewhere.
            /// </summary>
            public PortAndKRAIAntennaClass(AntennaPortClass antennaPort)
            {
                AntennaPort = antennaPort;

                // The "all ports" entry must stay selectable even before any probing, because it
                // is the only target for a port initialisation that covers every port.
                if (AntennaPort.Value == EnumAntennaPort.AntennaPortAll)
                {
                    _visibility = Visibility.Visible;
                }
            }
            #endregion
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Used both to receive messages (subscribed in the constructor) and to publish
        /// StatusDataClass lines after every reader call.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Backing field for IsBusy. Every public action raises it for the duration of its reader
        /// calls.
        /// </summary>
        private bool _isBusy = false;

        /// <summary>
        /// Reader config IDs for each LED's function, indexed as [AntennaPort.Port - 1][LED index].
        /// For example, port 3 and LED index 1 select [2][1], which is KRAI3LED2Function. There are
        /// four rows of four entries. Ports therefore run 1 to 4 and an antenna's LEDConfig list
        /// must hold at most four entries, or the lookups in the LED config tasks go out of range.
        /// </summary>
        private readonly RRU4DotNet.tConfigId[][] _configIDsKRAILEDFunction =
        [
            [
                RRU4DotNet.tConfigId.KRAILED1Function,
                RRU4DotNet.tConfigId.KRAILED2Function,
                RRU4DotNet.tConfigId.KRAILED3Function,
                RRU4DotNet.tConfigId.KRAILED4Function,
            ],
            [
                RRU4DotNet.tConfigId.KRAI2LED1Function,
                RRU4DotNet.tConfigId.KRAI2LED2Function,
                RRU4DotNet.tConfigId.KRAI2LED3Function,
                RRU4DotNet.tConfigId.KRAI2LED4Function,
            ],
            [
                RRU4DotNet.tConfigId.KRAI3LED1Function,
                RRU4DotNet.tConfigId.KRAI3LED2Function,
                RRU4DotNet.tConfigId.KRAI3LED3Function,
                RRU4DotNet.tConfigId.KRAI3LED4Function,
            ],
            [
                RRU4DotNet.tConfigId.KRAI4LED1Function,
                RRU4DotNet.tConfigId.KRAI4LED2Function,
                RRU4DotNet.tConfigId.KRAI4LED3Function,
                RRU4DotNet.tConfigId.KRAI4LED4Function,
            ]
        ];

        /// <summary>
        /// Same layout as _configIDsKRAILEDFunction, but holding each LED's switch-off time
        /// parameter. The LED config tasks always read and write the function ID and the time ID
        /// for the same [port - 1][LED] cell together.
        /// </summary>
        private readonly RRU4DotNet.tConfigId[][] _configIDsKRAILEDTimeToSwitchOff =
        [
            [
                RRU4DotNet.tConfigId.KRAILED1TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAILED2TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAILED3TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAILED4TimeToSwitchOff,
            ],
            [
                RRU4DotNet.tConfigId.KRAI2LED1TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI2LED2TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI2LED3TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI2LED4TimeToSwitchOff,
            ],
            [
                RRU4DotNet.tConfigId.KRAI3LED1TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI3LED2TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI3LED3TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI3LED4TimeToSwitchOff,
            ],
            [
                RRU4DotNet.tConfigId.KRAI4LED1TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI4LED2TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI4LED3TimeToSwitchOff,
                RRU4DotNet.tConfigId.KRAI4LED4TimeToSwitchOff,
            ]
        ];

        /// <summary>
        /// One antenna property parameter per port, indexed by AntennaPort.Port - 1. The
        /// polarization, 3-way direction and 4-way direction tasks all read and write this same
        /// parameter and differ only in how they interpret its bits.
        /// </summary>
        private readonly RRU4DotNet.tConfigId[] _configIDsKRAIAntennaProperty =
        [
            RRU4DotNet.tConfigId.KRAI1AntennaProperty,
            RRU4DotNet.tConfigId.KRAI2AntennaProperty,
            RRU4DotNet.tConfigId.KRAI3AntennaProperty,
            RRU4DotNet.tConfigId.KRAI4AntennaProperty
        ];

        /// <summary>
        /// One jumper cable loss parameter per port, indexed by AntennaPort.Port - 1. The stored
        /// raw value is four times the loss shown to the user.
        /// </summary>
        private readonly RRU4DotNet.tConfigId[] _configIDsKRAIJumpercableCableLoss =
        [
            RRU4DotNet.tConfigId.KRAI1jumpercableCableLoss,
            RRU4DotNet.tConfigId.KRAI2jumpercableCableLoss,
            RRU4DotNet.tConfigId.KRAI3jumpercableCableLoss,
            RRU4DotNet.tConfigId.KRAI4jumpercableCableLoss
        ];

        /// <summary>
        /// Currently selected entry from PortAndKRAIAntennas, or null when nothing is selected.
        /// Every action method and Can property reads this field directly.
        /// </summary>
        private PortAndKRAIAntennaClass _portAndKRAIAntenna = null;

        /// <summary>
        /// Backing list of the LEDs whose function is protocol access, rebuilt on every LED config
        /// read. It is set to null on disconnect.
        /// </summary>
        private List<LEDClass> _protocolAccessLEDs = null;

        /// <summary>
        /// LED targeted by SetLEDOn and SetLEDOff. Each LED config read resets it to the first
        /// protocol-access LED, or to null if there is none.
        /// </summary>
        private LEDClass _protocolAccessLED = null;

        /// <summary>
        /// Switch-off time sent to the reader when an LED is turned on. Turning an LED off always
        /// sends zero instead of this value.
        /// </summary>
        private ushort _timeToSwitchOff = 0;

        /// <summary>
        /// Each button has its own glow-state field, so a failure on one action does not disturb
        /// the indicator of another. Each starts at None until its action first runs.
        /// </summary>
        private GlowState _initializePortGlowState = GlowState.None;

        private GlowState _getPortInfoGlowState = GlowState.None;

        private GlowState _getKRAIAntennaPolarizationGlowState = GlowState.None;

        private GlowState _setKRAIAntennaPolarizationGlowState = GlowState.None;

        private GlowState _getKRAIAntennaLEDConfigGlowState = GlowState.None;

        private GlowState _setKRAIAntennaLEDConfigGlowState = GlowState.None;

        private GlowState _getKRAIAntenna3WayDirectionGlowState = GlowState.None;

        private GlowState _setKRAIAntenna3WayDirectionGlowState = GlowState.None;

        private GlowState _getKRAIAntenna4WayDirectionGlowState = GlowState.None;

        private GlowState _setKRAIAntenna4WayDirectionGlowState = GlowState.None;

        private GlowState _setLEDOnGlowState = GlowState.None;

        private GlowState _setLEDOffGlowState = GlowState.None;

        private GlowState _getJumperCableAttenuationGlowState = GlowState.None;

        private GlowState _setJumperCableAttenuationGlowState = GlowState.None;

        /// <summary>
        /// Glow state for the protocol-access LED list. No code in this class assigns it after
        /// initialisation.
        /// </summary>
        private GlowState _protocolAccessLEDsGlowState = GlowState.None;
        #endregion

        #region Public Properties
        /// <summary>
        /// The tab is visible when either the development flag or the OEM option enables it. The
        /// setter lets other code hide or show it later.
        /// </summary>
        public sealed override bool ShowTab { get; set; } = GlobalDevelopment.DevelopmentTrue || OEMClass.ShowTabKRAI;

        /// <summary>
        /// The tab caption is a fixed literal and is not localised, unlike Abbreviation, which
        /// comes from resources.
        /// </summary>
        public override string DisplayName
        {
            get { return "©KRAI"; }
        }

        public override string Abbreviation
        {
            get { return Resources.AbbreviationKRAI; }
        }

        public override bool IsBusy
        {
            get { return _isBusy; }
            set { _ = Set(ref _isBusy, value); }
        }

        /// <summary>
        /// Shared reader connection state. This class reads only IsConnected and
        /// NumberOfAntennaPorts from it.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        /// <summary>
        /// Entry order matters: index 0 is "all ports" and indices 1 to 4 are ports 1 to 4.
        /// UpdateAllPortAndKRAIAntennasTask uses port numbers directly as indices into this list.
        /// </summary>
        public List<PortAndKRAIAntennaClass> PortAndKRAIAntennas { get; } = new List<PortAndKRAIAntennaClass>(5)
        {
            new PortAndKRAIAntennaClass(AntennaPortClass.AntennaPortAll),
            new PortAndKRAIAntennaClass(AntennaPortClass.AntennaPort1),
            new PortAndKRAIAntennaClass(AntennaPortClass.AntennaPort2),
            new PortAndKRAIAntennaClass(AntennaPortClass.AntennaPort3),
            new PortAndKRAIAntennaClass(AntennaPortClass.AntennaPort4)
        };

        /// <summary>
        /// Changing the selection starts a background read of the newly selected antenna's
        /// properties and re-evaluates every action guard. Setting the same value again does
        /// nothing, because Set reports no change.
        /// </summary>
        public PortAndKRAIAntennaClass PortAndKRAIAntenna
        {
            get { return _portAndKRAIAntenna; }
            set
            {
                // Set returns false when the value is unchanged, so a reselection of the current
                // entry neither queries the reader nor raises notifications. OnActivateAsync
                // relies on this by clearing the selection first.
                if (Set(ref _portAndKRAIAntenna, value))
                {
                    // Get KRAI Antenna
                    PortAndKRAIAntennaClass selected = _portAndKRAIAntenna;
                    // The selection is copied into a local so that the background task works on
                    // the entry chosen now, even if the user picks another before it runs. A null
                    // selection or a disconnected reader skips the query but still refreshes the
                    // guards below.
                    if (GlobalReader.IsConnected && (selected != null))
                    {
                        // Runs without awaiting, so the setter returns immediately. The finally
                        // block clears IsBusy even when the property read throws.
                        _ = Task.Run(async () =>
                        {
                            IsBusy = true;
                            try
                            {
                                await GetKRAIAntennaPropertiesTask(selected);
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        });
                    }

                    // Every Can guard depends on the selected entry, so each one is re-raised
                    // here; otherwise the bound buttons would keep the enabled state of the
                    // previous selection.
                    NotifyOfPropertyChange(() => CanInitializePort);
                    NotifyOfPropertyChange(() => CanGetPortInfo);
                    NotifyOfPropertyChange(() => CanGetKRAIAntennaPolarization);
                    NotifyOfPropertyChange(() => CanSetKRAIAntennaPolarization);
                    NotifyOfPropertyChange(() => CanGetKRAIAntennaLEDConfig);
                    NotifyOfPropertyChange(() => CanSetKRAIAntennaLEDConfig);
                    NotifyOfPropertyChange(() => CanGetKRAIAntenna3WayDirection);
                    NotifyOfPropertyChange(() => CanSetKRAIAntenna3WayDirection);
                    NotifyOfPropertyChange(() => CanGetKRAIAntenna4WayDirection);
                    NotifyOfPropertyChange(() => CanSetKRAIAntenna4WayDirection);
                    NotifyOfPropertyChange(() => CanSetLEDOn);
                    NotifyOfPropertyChange(() => CanSetLEDOff);
                    NotifyOfPropertyChange(() => CanGetJumperCableAttenuation);
                    NotifyOfPropertyChange(() => CanSetJumperCableAttenuation);
                }
            }
        }

        /// <summary>
        /// The LED on and off guards also depend on this LED, so they are re-raised whenever it
        /// changes.
        /// </summary>
        public LEDClass ProtocolAccessLED
        {
            get { return _protocolAccessLED; }
            set
            {
                if (Set(ref _protocolAccessLED, value))
                {
                    NotifyOfPropertyChange(() => CanSetLEDOn);
                    NotifyOfPropertyChange(() => CanSetLEDOff);
                }
            }
        }

        /// <summary>
        /// Item source for choosing the protocol-access LED. It is replaced as a whole list rather
        /// than changed in place.
        /// </summary>
        public List<LEDClass> ProtocolAccessLEDs
        {
            get { return _protocolAccessLEDs; }
            set { _ = Set(ref _protocolAccessLEDs, value); }
        }

        /// <summary>
        /// Nullable wrapper over a plain ushort so that an empty input box can bind to it. Null is
        /// stored as 0, so the getter never returns null.
        /// </summary>
        public ushort? TimeToSwitchOff
        {
            get { return _timeToSwitchOff; }
            set { _ = Set(ref _timeToSwitchOff, value ?? default(ushort)); }
        }

        /// <summary>
        /// Initialisation is the only action allowed on the "all ports" entry, and it does not need
        /// a detected antenna. It only requires some selection.
        /// </summary>
        public bool CanInitializePort
        {
            get { return (_portAndKRAIAntenna != null); }
        }

        public bool CanGetPortInfo
        {
            // With no selection, the first comparison is null != AntennaPortAll, which is true,
            // but the second is null != null, which is false. The result is therefore false. A
            // selected port with no detected antenna is also false. Most guards below share this
            // exact condition.
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanGetKRAIAntennaPolarization
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetKRAIAntennaPolarization
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanGetKRAIAntennaLEDConfig
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetKRAIAntennaLEDConfig
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanGetKRAIAntenna3WayDirection
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetKRAIAntenna3WayDirection
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanGetKRAIAntenna4WayDirection
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetKRAIAntenna4WayDirection
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetLEDOn
        {
            // Same condition as the other guards, plus a chosen protocol-access LED, because
            // SetLEDOnOffTask needs its index.
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null) && (_protocolAccessLED != null); }
        }

        public bool CanSetLEDOff
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null) && (_protocolAccessLED != null); }
        }

        public bool CanGetJumperCableAttenuation
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        public bool CanSetJumperCableAttenuation
        {
            get { return (_portAndKRAIAntenna?.AntennaPort.Value != EnumAntennaPort.AntennaPortAll) && (_portAndKRAIAntenna?.KRAIAntenna != null); }
        }

        /// <summary>
        /// Each glow-state property notifies the view so that the matching button shows the OK or
        /// Error result of its last run.
        /// </summary>
        public GlowState InitializePortGlowState
        {
            get { return _initializePortGlowState; }
            set { _ = Set(ref _initializePortGlowState, value); }
        }

        public GlowState GetPortInfoGlowState
        {
            get { return _getPortInfoGlowState; }
            set { _ = Set(ref _getPortInfoGlowState, value); }
        }

        public GlowState GetKRAIAntennaPolarizationGlowState
        {
            get { return _getKRAIAntennaPolarizationGlowState; }
            set { _ = Set(ref _getKRAIAntennaPolarizationGlowState, value); }
        }

        public GlowState SetKRAIAntennaPolarizationGlowState
        {
            get { return _setKRAIAntennaPolarizationGlowState; }
            set { _ = Set(ref _setKRAIAntennaPolarizationGlowState, value); }
        }

        public GlowState GetKRAIAntennaLEDConfigGlowState
        {
            get { return _getKRAIAntennaLEDConfigGlowState; }
            set { _ = Set(ref _getKRAIAntennaLEDConfigGlowState, value); }
        }

        public GlowState SetKRAIAntennaLEDConfigGlowState
        {
            get { return _setKRAIAntennaLEDConfigGlowState; }
            set { _ = Set(ref _setKRAIAntennaLEDConfigGlowState, value); }
        }

        public GlowState GetKRAIAntenna3WayDirectionGlowState
        {
            get { return _getKRAIAntenna3WayDirectionGlowState; }
            set { _ = Set(ref _getKRAIAntenna3WayDirectionGlowState, value); }
        }

        public GlowState SetKRAIAntenna3WayDirectionGlowState
        {
            get { return _setKRAIAntenna3WayDirectionGlowState; }
            set { _ = Set(ref _setKRAIAntenna3WayDirectionGlowState, value); }
        }

        public GlowState GetKRAIAntenna4WayDirectionGlowState
        {
            get { return _getKRAIAntenna4WayDirectionGlowState; }
            set { _ = Set(ref _getKRAIAntenna4WayDirectionGlowState, value); }
        }

        public GlowState SetKRAIAntenna4WayDirectionGlowState
        {
            get { return _setKRAIAntenna4WayDirectionGlowState; }
            set { _ = Set(ref _setKRAIAntenna4WayDirectionGlowState, value); }
        }

        public GlowState SetLEDOnGlowState
        {
            get { return _setLEDOnGlowState; }
            set { _ = Set(ref _setLEDOnGlowState, value); }
        }

        public GlowState SetLEDOffGlowState
        {
            get { return _setLEDOffGlowState; }
            set { _ = Set(ref _setLEDOffGlowState, value); }
        }

        public GlowState GetJumperCableAttenuationGlowState
        {
            get { return _getJumperCableAttenuationGlowState; }
            set { _ = Set(ref _getJumperCableAttenuationGlowState, value); }
        }

        public GlowState SetJumperCableAttenuationGlowState
        {
            get { return _setJumperCableAttenuationGlowState; }
            set { _ = Set(ref _setJumperCableAttenuationGlowState, value); }
        }

        public GlowState ProtocolAccessLEDsGlowState
        {
            get { return _protocolAccessLEDsGlowState; }
            set { _ = Set(ref _protocolAccessLEDsGlowState, value); }
        }
        #endregion

        #region Public Constructors
        /// <summary>
        /// MEF supplies both arguments when it creates the exported instance.
        /// </summary>
        [ImportingConstructor]
        public TabKRAIViewModel(IEventAggregator eventAggregator,
                                IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // SubscribeOnUIThread makes HandleAsync run on the UI thread, where it assigns bound
            // properties.
            _eventAggregator.SubscribeOnUIThread(this);

            GlobalReader = globalReader;
        }
        #endregion

        #region Overrides Functions
        /// <summary>
        /// Re-probes every port whenever the tab is shown, then restores the previous selection so
        /// its properties are read again.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            if (GlobalReader.IsConnected)
            {
                // Remembers which port was selected before the refresh and falls back to "all
                // ports" when nothing was selected.
                EnumAntennaPort port = _portAndKRAIAntenna?.AntennaPort.Value ?? EnumAntennaPort.AntennaPortAll;

                IsBusy = true;

                // Get KRAI Antenna
                PortAndKRAIAntenna = null;
                // The selection is cleared before probing, so that reassigning the same entry
                // below counts as a change. For example, with port 2 selected: the selection
                // becomes null, the ports are probed, then the port 2 entry is set again. Set
                // reports a change, which triggers the property read and the guard refresh.
                await UpdateAllPortAndKRAIAntennasTask();

                IsBusy = false;

                // FirstOrDefault finds the entry for the remembered port. That entry's KRAIAntenna
                // now holds the freshly probed antenna, or null if none was found.
                PortAndKRAIAntenna = PortAndKRAIAntennas.FirstOrDefault(c => c.AntennaPort.Value == port);
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Action for the Initialize button. On success, the selected antenna's properties are read
        /// again. For "all ports", the property read returns at once because it ignores that entry.
        /// </summary>
        public async void InitializePort()
        {
            IsBusy = true;
            // ConfigureAwait(false) lets the rest of the method, including the IsBusy reset,
            // continue on any thread rather than returning to the UI context. The other action
            // methods below do the same.
            bool ok = await InitializePortTask(_portAndKRAIAntenna).ConfigureAwait(false);
            if (ok)
            {
                await GetKRAIAntennaPropertiesTask(_portAndKRAIAntenna).ConfigureAwait(false);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Rereads every supported property of the selected antenna, but does not re-probe the
        /// antenna's identity.
        /// </summary>
        public async void GetPortInfo()
        {
            IsBusy = true;
            await GetKRAIAntennaPropertiesTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void GetKRAIAntennaPolarization()
        {
            IsBusy = true;
            await GetKRAIAntennaPolarizationTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        /// <summary>
        /// Each Set action writes the edited value and then reads the parameter back. The view
        /// therefore shows what the reader actually holds, even when the write failed.
        /// </summary>
        public async void SetKRAIAntennaPolarization()
        {
            IsBusy = true;
            await SetKRAIAntennaPolarizationTask(_portAndKRAIAntenna).ConfigureAwait(false);
            await GetKRAIAntennaPolarizationTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void GetKRAIAntennaLEDConfig()
        {
            IsBusy = true;
            await GetKRAIAntennaLEDConfigTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void SetKRAIAntennaLEDConfig()
        {
            IsBusy = true;
            await SetKRAIAntennaLEDConfigTask(_portAndKRAIAntenna).ConfigureAwait(false);
            await GetKRAIAntennaLEDConfigTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void GetKRAIAntenna3WayDirection()
        {
            IsBusy = true;
            await GetKRAIAntenna3WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void SetKRAIAntenna3WayDirection()
        {
            IsBusy = true;
            await SetKRAIAntenna3WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            await GetKRAIAntenna3WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void GetKRAIAntenna4WayDirection()
        {
            IsBusy = true;
            await GetKRAIAntenna4WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void SetKRAIAntenna4WayDirection()
        {
            IsBusy = true;
            await SetKRAIAntenna4WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            await GetKRAIAntenna4WayDirectionTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        /// <summary>
        /// Turns the chosen protocol-access LED on for TimeToSwitchOff. SetLEDOff sends a time of
        /// zero for the same LED.
        /// </summary>
        public async void SetLEDOn()
        {
            IsBusy = true;
            await SetLEDOnOffTask(_portAndKRAIAntenna, true).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void SetLEDOff()
        {
            IsBusy = true;
            await SetLEDOnOffTask(_portAndKRAIAntenna, false).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void GetJumperCableAttenuation()
        {
            IsBusy = true;
            await GetKRAIAntennaJumperCableLossTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        public async void SetJumperCableAttenuation()
        {
            IsBusy = true;
            await SetKRAIAntennaJumperCableLossTask(_portAndKRAIAntenna).ConfigureAwait(false);
            await GetKRAIAntennaJumperCableLossTask(_portAndKRAIAntenna).ConfigureAwait(false);
            IsBusy = false;
        }

        /// <summary>
        /// Copies one LED's function and switch-off time to every other LED of the selected
        /// antenna. The change is local only; nothing reaches the reader until
        /// SetKRAIAntennaLEDConfig runs.
        /// </summary>
        public void ApplyLEDConfigToAll(byte ledNumber)
        {
            // Does nothing when there is no selection, no antenna, or no LED list. ledNumber must
            // be below the LED count, or the source lookup fails.
            if (_portAndKRAIAntenna?.KRAIAntenna?.LEDConfig != null)
            {
                for (int i = 0; i < _portAndKRAIAntenna.KRAIAntenna.LEDConfig.Count; i++)
                {
                    // The source LED is skipped. For example, with ledNumber 2 and four LEDs,
                    // indices 0, 1 and 3 receive LED 2's function and time.
                    if (i != ledNumber)
                    {
                        _portAndKRAIAntenna.KRAIAntenna.LEDConfig[i].Function = _portAndKRAIAntenna.KRAIAntenna.LEDConfig[ledNumber].Function;
                        _portAndKRAIAntenna.KRAIAntenna.LEDConfig[i].TimeToSwitchOff = _portAndKRAIAntenna.KRAIAntenna.LEDConfig[ledNumber].TimeToSwitchOff;
                    }
                }
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Returns true only when the reader accepts the initialisation. With a null argument it
        /// returns false and publishes nothing. For "all ports", every port is re-probed
        /// afterwards, whether the initialisation succeeded or failed.
        /// </summary>
        private async Task<bool> InitializePortTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            bool result = false;

            if (portAndKRAIAntenna != null)
            {
                // The port number is sent as a byte. The "all ports" entry passes its own Port
                // value, which lets one call cover every port.
                ResultClass<RRU4DotNetEventHandler.StructKRAIInitializePort> taskResult = await KRAIInitializePortTask((byte)portAndKRAIAntenna.AntennaPort.Port);
                // A reader response is checked at three levels: the call-level error code, then
                // the timeout flag, then the device's result flag. Only RRU_SUCCESS, no timeout
                // and RF_OK count as success. Every reader call in this class uses this same
                // nesting, and each failure level publishes a different Error status text.
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            // A single port is probed again after initialisation, so a newly
                            // attached or replaced antenna is picked up. The "all ports" case is
                            // handled by the full refresh below instead.
                            if (portAndKRAIAntenna.AntennaPort.Value != EnumAntennaPort.AntennaPortAll)
                            {
                                portAndKRAIAntenna.KRAIAntenna = await GetKRAIAntennaTask(portAndKRAIAntenna.AntennaPort.Value);
                            }

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIInitializePort({portAndKRAIAntenna.AntennaPort.Port}): {Resources.Successful}", EnumMessageType.Info));

                            InitializePortGlowState = GlowState.OK;
                            result = true;
                        }
                        else
                        {
                            // Each failure branch clears the antenna, which disables every guard
                            // except Initialize for this port.
                            portAndKRAIAntenna.KRAIAntenna = null;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIInitializePort({portAndKRAIAntenna.AntennaPort.Port}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            InitializePortGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        portAndKRAIAntenna.KRAIAntenna = null;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIInitializePort({portAndKRAIAntenna.AntennaPort.Port}): {Resources.Timeout}", EnumMessageType.Error));
                        InitializePortGlowState = GlowState.Error;
                    }
                }
                else
                {
                    portAndKRAIAntenna.KRAIAntenna = null;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIInitializePort({portAndKRAIAntenna.AntennaPort.Port}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    InitializePortGlowState = GlowState.Error;
                }
            }

            // Runs even when initialisation failed or the argument was null. The null-conditional
            // chain yields null in the null case, so only an actual "all ports" entry triggers the
            // refresh.
            if (portAndKRAIAntenna?.AntennaPort?.Value == EnumAntennaPort.AntennaPortAll)
            {
                await UpdateAllPortAndKRAIAntennasTask();
            }

            return result;
        }

        /// <summary>
        /// Probes one port for a KRAI antenna. It returns null for "all ports" and for any reader
        /// error, timeout or non-OK flag. Only success publishes a status line; failures are silent
        /// here.
        /// </summary>
        private async Task<KRAIAntennaClass> GetKRAIAntennaTask(EnumAntennaPort antennaPort)
        {
            KRAIAntennaClass kraiAntenna = null;

            if (antennaPort != EnumAntennaPort.AntennaPortAll)
            {
                // The enum value itself is cast to the port byte. Elsewhere the code sends
                // AntennaPort.Port, so this relies on the enum's numeric value being the port
                // number.
                ResultClass<RRU4DotNetEventHandler.StructKRAIGetPortInfo> taskResult = await KRAIGetPortInfoTask((byte)antennaPort);
                if ((taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS) && !taskResult.Timeout && (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK))
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIGetPortInfo({antennaPort}): {Resources.Successful}", EnumMessageType.Info));
                    // The antenna object is built only from the reported ID and count. Its
                    // capability flags, such as LEDable, Polarizationable and Cascadable, come
                    // from KRAIAntennaClass itself and are used by GetKRAIAntennaPropertiesTask.
                    kraiAntenna = new KRAIAntennaClass(taskResult.ResultData.AntennaID, taskResult.ResultData.AntennaCount);
                }
            }

            return kraiAntenna;
        }

        /// <summary>
        /// Shows and probes each port the reader reports, and hides and clears the rest. For
        /// example, with a 2-port reader, entries 1 and 2 are made visible and probed, and entries
        /// 3 and 4 are collapsed with their antennas set to null. With 4 ports, the second loop
        /// does not run.
        /// </summary>
        private async Task UpdateAllPortAndKRAIAntennasTask()
        {
            // The loop counter is used both as the port enum value and as the list index, so
            // AntennaPort1 must equal 1. NumberOfAntennaPorts must not exceed 4, the last list
            // index.
            for (byte i = (byte)EnumAntennaPort.AntennaPort1; i <= GlobalReader.NumberOfAntennaPorts; i++)
            {
                // Visibility is set before the awaited probe, so the port appears in the selector
                // immediately while its antenna is still being queried.
                PortAndKRAIAntennas[i].Visibility = Visibility.Visible;

                PortAndKRAIAntennas[i].KRAIAntenna = await GetKRAIAntennaTask(PortAndKRAIAntennas[i].AntennaPort.Value);
            }

            // Starts just past the reader's last port and stops at the end of the list, covering
            // only ports the reader does not have.
            for (byte i = (byte)(GlobalReader.NumberOfAntennaPorts + 1); i < PortAndKRAIAntennas.Count; i++)
            {
                PortAndKRAIAntennas[i].Visibility = Visibility.Collapsed;
                PortAndKRAIAntennas[i].KRAIAntenna = null;
            }
        }

        /// <summary>
        /// Reads only the properties the detected antenna supports, one after another, in the order
        /// LED config, polarization, 3-way direction, 4-way direction, then jumper cable loss.
        /// Nothing happens for "all ports" or when no antenna was detected.
        /// </summary>
        private async Task GetKRAIAntennaPropertiesTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            // The "all ports" check keeps the later Port - 1 lookups away from that entry, since
            // the config ID tables exist only for ports 1 to 4.
            if ((portAndKRAIAntenna?.KRAIAntenna != null) && (portAndKRAIAntenna.AntennaPort.Value != EnumAntennaPort.AntennaPortAll))
            {
                if (portAndKRAIAntenna.KRAIAntenna.LEDable)
                {
                    await GetKRAIAntennaLEDConfigTask(portAndKRAIAntenna);
                }

                if (portAndKRAIAntenna.KRAIAntenna.Polarizationable)
                {
                    await GetKRAIAntennaPolarizationTask(portAndKRAIAntenna);
                }

                if (portAndKRAIAntenna.KRAIAntenna.Directionable3Way)
                {
                    await GetKRAIAntenna3WayDirectionTask(portAndKRAIAntenna);
                }

                if (portAndKRAIAntenna.KRAIAntenna.Directionable4Way)
                {
                    await GetKRAIAntenna4WayDirectionTask(portAndKRAIAntenna);
                }

                if (portAndKRAIAntenna.KRAIAntenna.Cascadable)
                {
                    await GetKRAIAntennaJumperCableLossTask(portAndKRAIAntenna);
                }

                // Set to OK once the sequence finishes, whatever the individual reads returned.
                // Each read records its own outcome in its own glow state.
                GetPortInfoGlowState = GlowState.OK;
            }
        }

        /// <summary>
        /// Reads the port's antenna property parameter and decodes it as polarization flags into
        /// the antenna's Polarization object. It requires that object to exist.
        /// </summary>
        private async Task GetKRAIAntennaPolarizationTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Polarization != null)
            {
                // The flags start false and are assigned back below even when the read fails. A
                // failed read therefore leaves all four polarization options unticked rather than
                // keeping stale values.
                bool rhcp = false;
                bool lhcp = false;
                bool hp = false;
                bool vp = false;

                // Port 1 maps to index 0 and port 4 to index 3.
                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult = await GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            // The raw parameter value is cast straight to the flags enum. Each
                            // HasFlag test then extracts one bit, so any combination of the four
                            // can be reported.
                            KRAIAntennaClass.EnumKRAIPolarization antennaProperty = (KRAIAntennaClass.EnumKRAIPolarization)taskResult.ResultData.Value;

                            rhcp = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIPolarization.RightHandCircular);
                            lhcp = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIPolarization.LeftHandCircular);
                            hp = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIPolarization.Horizontal);
                            vp = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIPolarization.Vertical);

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));

                            GetKRAIAntennaPolarizationGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            GetKRAIAntennaPolarizationGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));

                        GetKRAIAntennaPolarizationGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    GetKRAIAntennaPolarizationGlowState = GlowState.Error;
                }

                // These assignments run after the whole result check, so the Polarization object
                // always receives either the decoded flags or all false.
                portAndKRAIAntenna.KRAIAntenna.Polarization.RHCP = rhcp;
                portAndKRAIAntenna.KRAIAntenna.Polarization.LHCP = lhcp;
                portAndKRAIAntenna.KRAIAntenna.Polarization.HP = hp;
                portAndKRAIAntenna.KRAIAntenna.Polarization.VP = vp;
            }
        }

        /// <summary>
        /// Packs the four polarization checkboxes into one bit mask and writes it to the port's
        /// antenna property parameter. On success, the parameter set is saved.
        /// </summary>
        private async Task SetKRAIAntennaPolarizationTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Polarization != null)
            {
                // Bit layout: RHCP is 1, LHCP 2, HP 4 and VP 8. For example, RHCP together with VP
                // gives 1 | 8 = 9. With nothing ticked, 0 is sent.
                uint value = 0x00000000;
                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                if (portAndKRAIAntenna.KRAIAntenna.Polarization.RHCP)
                {
                    value |= 0x00000001;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Polarization.LHCP)
                {
                    value |= 0x00000002;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Polarization.HP)
                {
                    value |= 0x00000004;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Polarization.VP)
                {
                    value |= 0x00000008;
                }

                // The mask is written to the same config ID that the 3-way and 4-way direction
                // tasks use for this port.
                ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult = await SetParameterByConfigIDTask(configID, value);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}", EnumMessageType.Info));

                            SetKRAIAntennaPolarizationGlowState = GlowState.OK;

                            // Saving happens only after an RF_OK write. The save's own outcome is
                            // reported as a status line and does not change this glow state.
                            await SaveActiveParameterSetTask();
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            SetKRAIAntennaPolarizationGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));

                        SetKRAIAntennaPolarizationGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    SetKRAIAntennaPolarizationGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Reads each LED's function and switch-off time for the antenna and rebuilds the LEDConfig
        /// entries. It also collects the LEDs set to protocol access, which can be switched on or
        /// off by hand. A failed read of either value marks the whole operation as an error but
        /// does not stop the loop.
        /// </summary>
        private async Task GetKRAIAntennaLEDConfigTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            // Starts true and is only ever cleared, so one failed read among all the LEDs turns
            // the glow state to Error.
            bool ok = true;
            List<LEDClass> protocolAccessLEDs = new List<LEDClass>();


            if (portAndKRAIAntenna?.KRAIAntenna?.LEDConfig != null)
            {
                for (int i = 0; i < portAndKRAIAntenna.KRAIAntenna.LEDConfig.Count; i++)
                {
                    // Row by port, column by LED index. For example, port 1, LED index 3 reads
                    // KRAILED4Function.
                    tConfigId configID = _configIDsKRAILEDFunction[portAndKRAIAntenna.AntennaPort.Port - 1][i];

                    // A fresh config object per LED means a failed read leaves that LED with the
                    // defaults of a new KRAIAntennaLEDConfigClass, not with its previous values.
                    KRAIAntennaLEDConfigClass kraiLEDConfig = new KRAIAntennaLEDConfigClass();
                    ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult = await GetParameterByConfigIDTask(configID);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                            {
                                // Matches the raw value against the known functions by their byte
                                // value. An unrecognised value yields a null Function, which
                                // SetKRAIAntennaLEDConfigTask later skips when writing.
                                kraiLEDConfig.Function = KRAIAntennaLEDFunctionClass.KRAILEDFunctions.FirstOrDefault(c => (byte)c.Value == (byte)taskResult.ResultData.Value);

                                // This compares against the protocol-access function object from
                                // the same KRAILEDFunctions lookup. Only LEDs with that function
                                // can be targeted by SetLEDOn and SetLEDOff.
                                if (kraiLEDConfig.Function == KRAIAntennaLEDFunctionClass.KRAILEDFunctionProtocolAccess)
                                {
                                    // The display name is 1-based ("LED 1" for index 0). The
                                    // zero-based index i is what SetLEDOnOffTask later sends to
                                    // the reader.
                                    protocolAccessLEDs.Add(new LEDClass($"{Resources.LED} {i+1}", i, false));
                                }

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }

                    // The switch-off time is read even if the function read failed, so one bad
                    // parameter does not hide the other.
                    configID = _configIDsKRAILEDTimeToSwitchOff[portAndKRAIAntenna.AntennaPort.Port - 1][i];
                    taskResult = await GetParameterByConfigIDTask(configID);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                            {
                                // Values above the ushort range are clamped rather than wrapped.
                                // For example, a raw 70000 becomes 65535 instead of 4464.
                                kraiLEDConfig.TimeToSwitchOff = (ushort)Math.Min(taskResult.ResultData.Value, ushort.MaxValue);

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }

                    // The new entry replaces the old one at the same index. This relies on
                    // LEDConfig already having one slot per LED.
                    portAndKRAIAntenna.KRAIAntenna.LEDConfig[i] = kraiLEDConfig;
                }
            }

            // Replaced even when the antenna has no LED config; in that case the list is empty,
            // ProtocolAccessLED becomes null and the LED on and off buttons are disabled.
            ProtocolAccessLEDs = protocolAccessLEDs;
            ProtocolAccessLED = ProtocolAccessLEDs.FirstOrDefault();
            
            // With no LED config to read, ok stays true and the glow state shows OK.
            GetKRAIAntennaLEDConfigGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        /// <summary>
        /// Writes every LED's function and switch-off time from the local LEDConfig to the reader.
        /// It saves the parameter set only when every write succeeded.
        /// </summary>
        private async Task SetKRAIAntennaLEDConfigTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.LEDConfig != null)
            {
                bool ok = true;

                for (int i = 0; i < portAndKRAIAntenna.KRAIAntenna.LEDConfig.Count; i++)
                {
                    tConfigId configID = _configIDsKRAILEDFunction[portAndKRAIAntenna.AntennaPort.Port - 1][i];
                    // A null Function, for example from an unrecognised value in an earlier read,
                    // skips the function write for that LED but not its time write.
                    EnumKRAILEDFunction? value = portAndKRAIAntenna.KRAIAntenna.LEDConfig[i].Function?.Value;
                    // The function value is cast to a byte for the write, mirroring the byte
                    // comparison used when it was read.
                    if (value != null)
                    {
                        ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult = await SetParameterByConfigIDTask(configID, (byte)value);
                        if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                        {
                            if (!taskResult.Timeout)
                            {
                                if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }

                    configID = _configIDsKRAILEDTimeToSwitchOff[portAndKRAIAntenna.AntennaPort.Port - 1][i];
                    // A null time is replaced by the default config's switch-off time, so the time
                    // parameter is written for every LED.
                    ushort newValue = portAndKRAIAntenna.KRAIAntenna.LEDConfig[i].TimeToSwitchOff ?? KRAIAntennaLEDConfigClass.Default.TimeToSwitchOff;
                    ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> timeTaskResult = await SetParameterByConfigIDTask(configID, newValue);
                    if (timeTaskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                    {
                        if (!timeTaskResult.Timeout)
                        {
                            if (timeTaskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {newValue}): {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {newValue}): {Helper.TranslateResultFlag.Translate(timeTaskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {newValue}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {newValue}): {Helper.TranslateReaderErrorCode.Translate(timeTaskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }

                // Unlike the single-parameter set tasks, this one saves only after all writes have
                // succeeded, so a partial LED configuration is never saved here.
                SetKRAIAntennaLEDConfigGlowState = ok ? GlowState.OK : GlowState.Error;

                if (ok)
                {
                    await SaveActiveParameterSetTask();
                }
            }
        }

        /// <summary>
        /// Reads the port's shared antenna property parameter and decodes it as left, center and
        /// right flags into Direction3Way.
        /// </summary>
        private async Task GetKRAIAntenna3WayDirectionTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Direction3Way != null)
            {
                bool left = false;
                bool center = false;
                bool right = false;

                // Same config ID as polarization. Which decoding applies depends on which of
                // Polarization, Direction3Way or Direction4Way the antenna provides.
                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult = await GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            KRAIAntennaClass.EnumKRAIDirection3Way antennaProperty = (KRAIAntennaClass.EnumKRAIDirection3Way)taskResult.ResultData.Value;

                            left = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection3Way.Left);
                            center = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection3Way.Center);
                            right = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection3Way.Right);

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));

                            GetKRAIAntenna3WayDirectionGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            GetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));

                        GetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    GetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                }

                // As with polarization, a failed read writes all false, clearing the displayed
                // directions.
                portAndKRAIAntenna.KRAIAntenna.Direction3Way.Left = left;
                portAndKRAIAntenna.KRAIAntenna.Direction3Way.Center = center;
                portAndKRAIAntenna.KRAIAntenna.Direction3Way.Right = right;
            }
        }

        /// <summary>
        /// Packs left, center and right into a bit mask and writes it to the shared antenna
        /// property parameter. On success, the parameter set is saved.
        /// </summary>
        private async Task SetKRAIAntenna3WayDirectionTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Direction3Way != null)
            {
                // Bit layout: Left is 1, Center 2 and Right 4. For example, Left and Right give 5.
                uint value = 0x00000000;
                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                if (portAndKRAIAntenna.KRAIAntenna.Direction3Way.Left)
                {
                    value |= 0x00000001;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Direction3Way.Center)
                {
                    value |= 0x00000002;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Direction3Way.Right)
                {
                    value |= 0x00000004;
                }

                ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult = await SetParameterByConfigIDTask(configID, value);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}", EnumMessageType.Info));

                            SetKRAIAntenna3WayDirectionGlowState = GlowState.OK;

                            await SaveActiveParameterSetTask();
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            SetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));

                        SetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    SetKRAIAntenna3WayDirectionGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Reads the port's shared antenna property parameter and decodes it as four direction
        /// flags into Direction4Way.
        /// </summary>
        private async Task GetKRAIAntenna4WayDirectionTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Direction4Way != null)
            {
                bool direction1 = false;
                bool direction2 = false;
                bool direction3 = false;
                bool direction4 = false;

                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult = await GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            // The raw value is cast to the 4-way flags enum; each direction is
                            // then tested as its own bit.
                            KRAIAntennaClass.EnumKRAIDirection4Way antennaProperty = (KRAIAntennaClass.EnumKRAIDirection4Way)taskResult.ResultData.Value;

                            direction1 = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection4Way.Direction1);
                            direction2 = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection4Way.Direction2);
                            direction3 = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection4Way.Direction3);
                            direction4 = antennaProperty.HasFlag(KRAIAntennaClass.EnumKRAIDirection4Way.Direction4);

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));

                            GetKRAIAntenna4WayDirectionGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            GetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));

                        GetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    GetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                }

                // Written back even after a failure, in which case all four directions become
                // false.
                portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction1 = direction1;
                portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction2 = direction2;
                portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction3 = direction3;
                portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction4 = direction4;
            }
        }

        /// <summary>
        /// Packs the four direction checkboxes into a bit mask and writes it to the shared antenna
        /// property parameter, saving on success.
        /// </summary>
        private async Task SetKRAIAntenna4WayDirectionTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna?.Direction4Way != null)
            {
                // Bit layout: Direction1 is 1, Direction2 2, Direction3 4 and Direction4 8. For
                // example, directions 2 and 3 give 6.
                uint value = 0x00000000;
                tConfigId configID = _configIDsKRAIAntennaProperty[portAndKRAIAntenna.AntennaPort.Port - 1];
                if (portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction1)
                {
                    value |= 0x00000001;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction2)
                {
                    value |= 0x00000002;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction3)
                {
                    value |= 0x00000004;
                }
                if (portAndKRAIAntenna.KRAIAntenna.Direction4Way.Direction4)
                {
                    value |= 0x00000008;
                }

                ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult = await SetParameterByConfigIDTask(configID, value);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}", EnumMessageType.Info));

                            SetKRAIAntenna4WayDirectionGlowState = GlowState.OK;

                            await SaveActiveParameterSetTask();
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            SetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));

                        SetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    SetKRAIAntenna4WayDirectionGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Reads the port's jumper cable loss in quarter steps and stores it on the antenna. It
        /// only requires a detected antenna, not a capability object.
        /// </summary>
        private async Task GetKRAIAntennaJumperCableLossTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna != null)
            {
                // Stays 0 when the read fails, so a failure shows zero loss.
                double jumperCableLoss = 0d;

                tConfigId configID = _configIDsKRAIJumpercableCableLoss[portAndKRAIAntenna.AntennaPort.Port - 1];
                ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult = await GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            // The raw value is capped at 255 and divided by 4. For example, a raw
                            // 10 gives 2.5, and a raw 300 is capped to 255, giving 63.75.
                            jumperCableLoss = Math.Min(taskResult.ResultData.Value, 0xFF) / 4d;

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}", EnumMessageType.Info));

                            GetJumperCableAttenuationGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            GetJumperCableAttenuationGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));

                        GetJumperCableAttenuationGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    GetJumperCableAttenuationGlowState = GlowState.Error;
                }

                // Assigned after every outcome, replacing any value the user had typed.
                portAndKRAIAntenna.KRAIAntenna.JumperCableLoss = jumperCableLoss;
            }
        }

        /// <summary>
        /// Converts the entered loss back to the raw quarter-step value, writes it and saves on
        /// success.
        /// </summary>
        private async Task SetKRAIAntennaJumperCableLossTask(PortAndKRAIAntennaClass portAndKRAIAntenna)
        {
            if (portAndKRAIAntenna?.KRAIAntenna != null)
            {
                tConfigId configID = _configIDsKRAIJumpercableCableLoss[portAndKRAIAntenna.AntennaPort.Port - 1];
                // The loss is nullable, so null yields 0. Multiplying by 4 and casting truncates
                // toward zero: 2.5 becomes 10, while 2.6 becomes 10.4, which is sent as 10 and
                // reads back as 2.5.
                uint value = (uint)(4 * portAndKRAIAntenna.KRAIAntenna.JumperCableLoss ?? 0d);

                ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult = await SetParameterByConfigIDTask(configID, value);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}", EnumMessageType.Info));

                            SetJumperCableAttenuationGlowState = GlowState.OK;

                            await SaveActiveParameterSetTask();
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            SetJumperCableAttenuationGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));

                        SetJumperCableAttenuationGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    SetJumperCableAttenuationGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Asks the reader to save its active parameter set and reports the result only as a status
        /// line. The calling set task has already set its glow state.
        /// </summary>
        private async Task SaveActiveParameterSetTask()
        {
            // Fully qualified because this private method has the same name. An unqualified call
            // would resolve to this method and recurse.
            ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet> taskResult = await ReaderFunctionsClass.ReaderFunctions.SaveActiveParameterSetTask();
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Switches the chosen protocol-access LED of the given port on for _timeToSwitchOff, or
        /// off by sending zero. The result lights the glow state of whichever button was pressed.
        /// </summary>
        private async Task SetLEDOnOffTask(PortAndKRAIAntennaClass portAndKRAIAntenna, bool on)
        {
            if ((portAndKRAIAntenna != null) && (_protocolAccessLED != null))
            {
                GlowState glowState;
                // Off is expressed as a switch-off time of 0. For example, with TimeToSwitchOff at
                // 500, on sends 500 and off sends 0.
                ushort time = on ? _timeToSwitchOff : (ushort)0;
                // The LED byte is the zero-based index stored when the protocol-access list was
                // built.
                ResultClass<RRU4DotNetEventHandler.StructKRAISetLED> taskResult = await KRAISetLEDTask((byte)portAndKRAIAntenna.AntennaPort.Port, (byte)_protocolAccessLED.Value, time);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RF_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAISetLED({portAndKRAIAntenna.AntennaPort.Port}, {(byte)_protocolAccessLED.Value}, {time}): {Resources.Successful}", EnumMessageType.Info));

                            glowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAISetLED({portAndKRAIAntenna.AntennaPort.Port}, {(byte)_protocolAccessLED.Value}, {time}): {Helper.TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));

                            glowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAISetLED({portAndKRAIAntenna.AntennaPort.Port}, {(byte)_protocolAccessLED.Value}, {time}): {Resources.Timeout}", EnumMessageType.Error));

                        glowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAISetLED({portAndKRAIAntenna.AntennaPort.Port}, {(byte)_protocolAccessLED.Value}, {time}): {Helper.TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));

                    glowState = GlowState.Error;
                }

                // The pressed button glows.
                if (on)
                {
                    SetLEDOnGlowState = glowState;
                }
                else
                {
                    SetLEDOffGlowState = glowState;
                }
            }
        }
        #endregion

        #region Caliburn.Micro Functions
        /// <summary>
        /// Runs on the UI thread because of SubscribeOnUIThread. Message types not listed below are
        /// ignored.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                // Both cases can change which ports or antennas the reader reports, so the port
                // list is re-probed.
                case ReaderStartV3.Caliburn.EnumMessageType.LicenseKeyChanged:
                case ReaderStartV3.Caliburn.EnumMessageType.LoadFactoryDefaults:
                    // Only the visible tab refreshes now. An inactive tab refreshes in
                    // OnActivateAsync when it is next shown.
                    if (IsActive)
                    {
                        IsBusy = true;

                        await UpdateAllPortAndKRAIAntennasTask();

                        IsBusy = false;
                    }
                    break;

                // Clears everything that came from the reader, so no action stays enabled for an
                // antenna that is no longer reachable.
                case ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                    PortAndKRAIAntenna = null;
                    // The collapse does not affect the "all ports" entry, whose Visibility setter
                    // ignores writes, so that entry stays selectable after a disconnect.
                    PortAndKRAIAntennas.Apply(c =>
                    {
                        c.Visibility = Visibility.Collapsed;
                        c.KRAIAntenna = null;
                    });
                    // Null rather than an empty list. ProtocolAccessLED is not reset here, but
                    // CanSetLEDOn and CanSetLEDOff are already false because the selection is
                    // null.
                    ProtocolAccessLEDs = null;
                    break;
            }
        }
        #endregion
    }
}
