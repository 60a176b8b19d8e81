/*
 * Backs the expert-settings tab, which edits an RFID reader's antenna port multiplex sequence, its
 * per-port exposure and cutoff times, and its communication standard, profile and channel choices.
 * The partial class is exported through MEF as a TabViewModelClass, and Caliburn.Micro bindings
 * read and write its properties. Most setters go through Set and, when the value really changes,
 * raise change notices for dependent properties such as the enable flags, the channel labels and
 * CanGetConfiguration and CanSetConfiguration. The eight multiplex slots form an ordered chain:
 * turning one slot off turns off every later slot, and a slot can be edited only while the one
 * before it is on. Choosing a non-null parameter set starts ChangeActiveParemeterSet on a
 * background task and holds IsBusy true until that task ends.
 */
namespace ReaderStartV3.ViewModels
{
    #region Using Directives

    using global::Caliburn.Micro;
    using Glow;
    using static Glow.State;
    using MahApps.Metro.IconPacks;
    using ReaderStartV3.Caliburn;
    using ReaderStartV3.Classes;
    using ReaderStartV3.Globals;
    using ReaderStartV3.ViewModels;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Data;

    #endregion

    #region TabExpertSettings1ViewModel Class

    [Export(typeof(TabViewModelClass))]
    public partial class TabExpertSettings1ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Fields

        /// <summary>
        /// Event aggregator held for the tab's lifetime; the class implements
        /// IHandle&lt;CaliburnMessageClass&gt;, so it can receive those messages once it is
        /// subscribed.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private bool _isBusy;

        #region UI
        /// <summary>
        /// Per-port rows shown in the UI; the Ports setter keeps PortPropertyChanged attached to
        /// the rows of whichever collection is current.
        /// </summary>
        private BindableCollection<TabExpertSettings1PortClass> _ports;
        private EnumPowerUnit _powerUnit;
        private EnumRadiationUnit _radiationUnit;

        /// <summary>
        /// Selected parameter set; a change to a non-null value starts ChangeActiveParemeterSet in
        /// the background.
        /// </summary>
        private ParameterSetClass _currentParameterSet;

        // Antenna port settings field
        private AntennaPortClass _portMultiplex0;
        private AntennaPortClass _portMultiplex1;
        private AntennaPortClass _portMultiplex2;
        private AntennaPortClass _portMultiplex3;
        private AntennaPortClass _portMultiplex4;
        private AntennaPortClass _portMultiplex5;
        private AntennaPortClass _portMultiplex6;
        private AntennaPortClass _portMultiplex7;

        /// <summary>
        /// Exposure times for multiplex slots 0 to 7, kept as plain ushort; the matching nullable
        /// properties store null as 0.
        /// </summary>
        private ushort _portMultiplexExposureTime0;
        private ushort _portMultiplexExposureTime1;
        private ushort _portMultiplexExposureTime2;
        private ushort _portMultiplexExposureTime3;
        private ushort _portMultiplexExposureTime4;
        private ushort _portMultiplexExposureTime5;
        private ushort _portMultiplexExposureTime6;
        private ushort _portMultiplexExposureTime7;

        /// <summary>
        /// Cutoff times for ports 1 to 4, exposed unchanged through CutoffTimePort1 to
        /// CutoffTimePort4.
        /// </summary>
        private ushort _cutoffTimePort1;
        private ushort _cutoffTimePort2;
        private ushort _cutoffTimePort3;
        private ushort _cutoffTimePort4;

        // Communication Standard and frequency

        private BindableCollection<CommunicationStandardClass> _communicationStandards;
        private CommunicationStandardClass _communicationStandard;

        private BindableCollection<CommunicationProfileClass> _communicationProfiles;
        private CommunicationProfileClass _communicationProfile;

        /// <summary>
        /// Tri-state choices for the four ETSI channel boxes; the same four boxes serve both ETSI
        /// and ETSIUB, and only their labels change.
        /// </summary>
        private bool? _etsiChannel4Selected;
        private bool? _etsiChannel7Selected;
        private bool? _etsiChannel10Selected;
        private bool? _etsiChannel13Selected;

        /// <summary>
        /// Tri-state choices for the Vietnam tolling channel boxes, shown only while that standard
        /// is selected.
        /// </summary>
        private bool? _vietnamChannel1Selected;
        private bool? _vietnamChannel2Selected;
        private bool? _vietnamChannel3Selected;
        private bool? _vietnamChannel4Selected;
        private bool? _vietnamChannel5Selected;
        private bool? _vietnamChannel6Selected;

        private BindableCollection<InitialQClass> _initialQs;
        private InitialQClass _initialQ;

        private BindableCollection<SelectClass> _sels;

        private SelectClass _sel;

        private BindableCollection<SessionClass> _sessions;

        private SessionClass _session;

        private BindableCollection<TargetClass> _targets;

        private TargetClass _target;

        /// <summary>
        /// Visibility flags for the channel groups; the CommunicationStandard setter sets the ETSI
        /// and Vietnam ones.
        /// </summary>
        private bool _showETSIChannels;
        private bool _showETSIUBChannels;
        private bool _showVietnamChannels;

        #endregion UI

        /// <summary>
        /// Glow state values, from the Glow library, for the parameter-set, get and set
        /// configuration controls.
        /// </summary>
        private GlowState _currentParameterSetGlowState;
        private GlowState _getConfigurationGlowState;
        private GlowState _setConfigurationGlowState;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Get-only, so it can be assigned only during construction; MoreThanOneAntenna reads its
        /// port count.
        /// </summary>
        public IGlobalReader GlobalReader { get; }
        public OEM.OEMSettings OEMSettings { get; }

        /// <summary>
        /// Overrides the base busy flag so that every real change also re-raises
        /// CanGetConfiguration and CanSetConfiguration, which Caliburn.Micro uses as guards for the
        /// GetConfiguration and SetConfiguration actions.
        /// </summary>
        public override bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                // Set returns false when the value is unchanged, so the guards are only
                // re-evaluated on a real transition.
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(() => CanGetConfiguration);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Selecting a set switches the reader to it without blocking the UI thread; the guard
        /// notices are raised even when the new value is null.
        /// </summary>
        public ParameterSetClass CurrentParameterSet
        {
            get
            {
                return _currentParameterSet;
            }
            set
            {
                if (Set(ref _currentParameterSet, value))
                {
                    // Setting null clears the selection without starting a switch.
                    if (_currentParameterSet != null)
                    {
                        // The task is discarded and nothing awaits it, so the setter returns
                        // before the switch ends, and IsBusy is changed from a thread-pool thread.
                        _ = Task.Run(async () =>
                        {
                            // Busy is raised inside the task rather than before it, so it turns on
                            // only once the task starts; the finally block clears it even if
                            // ChangeActiveParemeterSet throws.
                            IsBusy = true;
                            try
                            {
                                await ChangeActiveParemeterSet();
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        });
                    }
                    NotifyOfPropertyChange(() => CanGetConfiguration);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Replacing the collection moves the PortPropertyChanged handler from the old rows to the
        /// new ones; only rows present when the collection is assigned are hooked here, not rows
        /// added to it later.
        /// </summary>
        public BindableCollection<TabExpertSettings1PortClass> Ports
        {
            get
            {
                return _ports;
            }
            set
            {
                // The old reference is captured before Set overwrites the field, because it is
                // needed to detach the handler afterwards.
                var oldValue = _ports;
                if (Set(ref _ports, value))
                {
                    // Detaching from the old rows stops them from still driving this view model
                    // after they have left the UI.
                    if (oldValue != null)
                    {
                        foreach (var port in oldValue)
                        {
                            if (port != null)
                            {
                                port.PropertyChanged -= PortPropertyChanged;
                            }
                        }
                    }
                    // Null rows are skipped in both loops, so a collection that holds nulls does
                    // not throw here.
                    if (_ports != null)
                    {
                        foreach (var port in _ports)
                        {
                            if (port != null)
                            {
                                // Removing before adding keeps a row that appears twice, or that
                                // was in the old collection too, at exactly one subscription, so
                                // one change never fires the handler twice.
                                port.PropertyChanged -= PortPropertyChanged;
                                port.PropertyChanged += PortPropertyChanged;
                            }
                        }
                    }
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Copies the given port's ERPPowerUI to every selected port, so one edit applies to the
        /// whole selection; the given port gets its own value back if it is selected too.
        /// </summary>
        public void SyncERP(TabExpertSettings1PortClass port)
        {
            if (_ports == null)
            {
                return;
            }
            // Apply is Caliburn.Micro's extension that runs the action on each item; rows that are
            // null or not selected keep their value. Example: with ports A and C selected and B
            // not, a value of 20 on A ends up on A and C, while B keeps its own.
            _ports
            .Where(c => c != null && c.PortSelected)
            .Apply(c =>
            {
                c.ERPPowerUI = port.ERPPowerUI;
            });
        }

        /// <summary>
        /// Worked out on each read from GlobalReader.NumberOfAntennaPorts, with no change notice,
        /// so a binding only sees a new count when it reads the property again.
        /// </summary>
        public bool MoreThanOneAntenna
        {
            get
            {
                return GlobalReader.NumberOfAntennaPorts > 1;
            }
        }

        /// <summary>
        /// Each read builds a new CollectionViewSource over AntennaTypeClass.AntennaTypes, so two
        /// reads return separate views that do not share the current item or sort.
        /// </summary>
        public ICollectionView AntennaTypesView
        {
            get
            {
                // Groups antenna types by their AntennaTypeRange property, so a bound list shows
                // one header per range.
                var groupDescription = new PropertyGroupDescription("AntennaTypeRange");

                var cvs = new CollectionViewSource
                {
                    Source = AntennaTypeClass.AntennaTypes,
                    GroupDescriptions = { groupDescription }
                };
                return cvs.View;
            }
        }

        /// <summary>
        /// Slot 0 starts the multiplex chain. Clearing it to null resets its exposure time to 0,
        /// and setting it to AntennaPortOff turns slot 1 off, which then goes on down the chain.
        /// </summary>
        public AntennaPortClass PortMultiplex0
        {
            get
            {
                return _portMultiplex0;
            }
            set
            {
                if (Set(ref _portMultiplex0, value))
                {
                    // Only null resets the exposure time; an AntennaPortOff value keeps its stored
                    // time but disables its editor through PortMultiplexExposureTimeEnabled0.
                    if (_portMultiplex0 == null)
                    {
                        PortMultiplexExposureTime0 = 0;
                    }
                    else if (_portMultiplex0.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        // This assignment calls the next slot's setter, which repeats the same
                        // step. Example: setting slot 2 to off sets 3, then 4, up to 7, to off;
                        // the chain stops early at the first slot where Set finds the value
                        // unchanged.
                        PortMultiplex1 = AntennaPortClass.AntennaPortOff;
                    }
                    // Slot 1's enable flag depends on slot 0, so it is re-raised here along with
                    // slot 0's own exposure flag and the set guard.
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled0);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled1);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Same rules as slot 0, one step along: null clears exposure time 1, and off forces slot 2
        /// off; slots 1 to 6 each follow this pattern.
        /// </summary>
        public AntennaPortClass PortMultiplex1
        {
            get
            {
                return _portMultiplex1;
            }
            set
            {
                if (Set(ref _portMultiplex1, value))
                {
                    if (_portMultiplex1 == null)
                    {
                        PortMultiplexExposureTime1 = 0;
                    }
                    else if (_portMultiplex1.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex2 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled1);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled1);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled2);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        public AntennaPortClass PortMultiplex2
        {
            get
            {
                return _portMultiplex2;
            }
            set
            {
                if (Set(ref _portMultiplex2, value))
                {
                    if (_portMultiplex2 == null)
                    {
                        PortMultiplexExposureTime2 = 0;
                    }
                    else if (_portMultiplex2.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex3 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled2);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled2);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled3);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        public AntennaPortClass PortMultiplex3
        {
            get
            {
                return _portMultiplex3;
            }
            set
            {
                if (Set(ref _portMultiplex3, value))
                {
                    if (_portMultiplex3 == null)
                    {
                        PortMultiplexExposureTime3 = 0;
                    }
                    else if (_portMultiplex3.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex4 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled3);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled3);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled4);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        public AntennaPortClass PortMultiplex4
        {
            get
            {
                return _portMultiplex4;
            }
            set
            {
                if (Set(ref _portMultiplex4, value))
                {
                    if (_portMultiplex4 == null)
                    {
                        PortMultiplexExposureTime4 = 0;
                    }
                    else if (_portMultiplex4.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex5 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled4);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled4);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled5);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        public AntennaPortClass PortMultiplex5
        {
            get
            {
                return _portMultiplex5;
            }
            set
            {
                if (Set(ref _portMultiplex5, value))
                {
                    if (_portMultiplex5 == null)
                    {
                        PortMultiplexExposureTime5 = 0;
                    }
                    else if (_portMultiplex5.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex6 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled5);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled5);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled6);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        public AntennaPortClass PortMultiplex6
        {
            get
            {
                return _portMultiplex6;
            }
            set
            {
                if (Set(ref _portMultiplex6, value))
                {
                    if (_portMultiplex6 == null)
                    {
                        PortMultiplexExposureTime6 = 0;
                    }
                    else if (_portMultiplex6.Value == AntennaPortClass.EnumAntennaPort.AntennaPortOff)
                    {
                        PortMultiplex7 = AntennaPortClass.AntennaPortOff;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled6);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled6);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled7);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Last slot: it has no successor, so setting it to off cascades nowhere; null still resets
        /// exposure time 7.
        /// </summary>
        public AntennaPortClass PortMultiplex7
        {
            get
            {
                return _portMultiplex7;
            }
            set
            {
                if (Set(ref _portMultiplex7, value))
                {
                    if (_portMultiplex7 == null)
                    {
                        PortMultiplexExposureTime7 = 0;
                    }
                    NotifyOfPropertyChange(() => PortMultiplexExposureTimeEnabled7);
                    NotifyOfPropertyChange(() => PortMultiplexEnabled7);
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Slot n is editable only while slot n-1 holds a value that is not AntennaPortOff, so the
        /// UI fills the sequence in order; this flag reads slot 0 and gates slot 1. Slot 0 has no
        /// such flag.
        /// </summary>
        public bool PortMultiplexEnabled1
        {
            get
            {
                var portMultiplex = _portMultiplex0;
                // The field is read once into a local so the null check and the Value check see
                // the same object.
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled2
        {
            get
            {
                var portMultiplex = _portMultiplex1;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled3
        {
            get
            {
                var portMultiplex = _portMultiplex2;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled4
        {
            get
            {
                var portMultiplex = _portMultiplex3;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled5
        {
            get
            {
                var portMultiplex = _portMultiplex4;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled6
        {
            get
            {
                var portMultiplex = _portMultiplex5;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexEnabled7
        {
            get
            {
                var portMultiplex = _portMultiplex6;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        /// <summary>
        /// Exposure time n is editable only while slot n itself holds a port other than
        /// AntennaPortOff; null and off both give false.
        /// </summary>
        public bool PortMultiplexExposureTimeEnabled0
        {
            get
            {
                var portMultiplex = _portMultiplex0;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled1
        {
            get
            {
                var portMultiplex = _portMultiplex1;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled2
        {
            get
            {
                var portMultiplex = _portMultiplex2;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled3
        {
            get
            {
                var portMultiplex = _portMultiplex3;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled4
        {
            get
            {
                var portMultiplex = _portMultiplex4;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled5
        {
            get
            {
                var portMultiplex = _portMultiplex5;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled6
        {
            get
            {
                var portMultiplex = _portMultiplex6;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        public bool PortMultiplexExposureTimeEnabled7
        {
            get
            {
                var portMultiplex = _portMultiplex7;
                return (portMultiplex != null) && (portMultiplex.Value != AntennaPortClass.EnumAntennaPort.AntennaPortOff);
            }
        }

        /// <summary>
        /// Exposed as nullable so a cleared input box can bind to it; the setter stores null as 0,
        /// so the getter never returns null.
        /// </summary>
        public ushort? PortMultiplexExposureTime0
        {
            get
            {
                return _portMultiplexExposureTime0;
            }
            set
            {
                // Set's result is discarded because no other property depends on the exposure
                // times.
                _ = Set(ref _portMultiplexExposureTime0, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime1
        {
            get
            {
                return _portMultiplexExposureTime1;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime1, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime2
        {
            get
            {
                return _portMultiplexExposureTime2;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime2, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime3
        {
            get
            {
                return _portMultiplexExposureTime3;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime3, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime4
        {
            get
            {
                return _portMultiplexExposureTime4;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime4, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime5
        {
            get
            {
                return _portMultiplexExposureTime5;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime5, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime6
        {
            get
            {
                return _portMultiplexExposureTime6;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime6, value ?? 0);
            }
        }

        public ushort? PortMultiplexExposureTime7
        {
            get
            {
                return _portMultiplexExposureTime7;
            }
            set
            {
                _ = Set(ref _portMultiplexExposureTime7, value ?? 0);
            }
        }

        /// <summary>
        /// Cutoff times are plain pass-through values with change notices and no checks or
        /// dependent properties.
        /// </summary>
        public ushort CutoffTimePort1
        {
            get
            {
                return _cutoffTimePort1;
            }
            set
            {
                _ = Set(ref _cutoffTimePort1, value);
            }
        }

        public ushort CutoffTimePort2
        {
            get
            {
                return _cutoffTimePort2;
            }
            set
            {
                _ = Set(ref _cutoffTimePort2, value);
            }
        }

        public ushort CutoffTimePort3
        {
            get
            {
                return _cutoffTimePort3;
            }
            set
            {
                _ = Set(ref _cutoffTimePort3, value);
            }
        }

        public ushort CutoffTimePort4
        {
            get
            {
                return _cutoffTimePort4;
            }
            set
            {
                _ = Set(ref _cutoffTimePort4, value);
            }
        }

        public BindableCollection<CommunicationStandardClass> CommunicationStandards
        {
            get
            {
                return _communicationStandards;
            }
            set
            {
                _ = Set(ref _communicationStandards, value);
            }
        }

        /// <summary>
        /// Changing the standard decides which channel group is visible and changes the labels of
        /// the shared ETSI boxes.
        /// </summary>
        public CommunicationStandardClass CommunicationStandard
        {
            get
            {
                return _communicationStandard;
            }
            set
            {
                if (Set(ref _communicationStandard, value))
                {
                    // The null-conditional compare gives false for a null standard, so clearing
                    // the standard hides the ETSI group; ETSI and ETSIUB both show it.
                    ShowETSIChannels = (_communicationStandard?.Value == CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSI ||
                                        _communicationStandard?.Value == CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSIUB);
                    // Only the Vietnam tolling standard shows the Vietnam group; any other
                    // standard, or null, hides it.
                    ShowVietnamChannels = (_communicationStandard != null &&
                                          _communicationStandard.Value == CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardVietnamTolling);
                    // The label getters below switch on the standard, so they have to be re-raised
                    // here or the boxes would keep the previous standard's text.
                    NotifyOfPropertyChange(() => CanSetConfiguration);

                    // notify UI about changed contents
                    NotifyOfPropertyChange(() => ETSIChannel4Content);
                    NotifyOfPropertyChange(() => ETSIChannel7Content);
                    NotifyOfPropertyChange(() => ETSIChannel10Content);
                    NotifyOfPropertyChange(() => ETSIChannel13Content);
                }
            }
        }

        public BindableCollection<CommunicationProfileClass> CommunicationProfiles
        {
            get
            {
                return _communicationProfiles;
            }
            set
            {
                _ = Set(ref _communicationProfiles, value);
            }
        }

        public CommunicationProfileClass CommunicationProfile
        {
            get
            {
                return _communicationProfile;
            }
            set
            {
                if (Set(ref _communicationProfile, value))
                {
                    NotifyOfPropertyChange(() => CanSetConfiguration);
                }
            }
        }

        /// <summary>
        /// Label for the first ETSI box: "865700 kHz (4)" under ETSI, "916300 kHz (3)" under
        /// ETSIUB, and null for any other standard or none; the next three labels follow the same
        /// pattern.
        /// </summary>
        public string ETSIChannel4Content
        {
            get
            {
                return _communicationStandard?.Value switch
                {
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSI => "865700 kHz (4)",
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSIUB => "916300 kHz (3)",
                    _ => null,
                };
            }
        }

        public string ETSIChannel7Content
        {
            get
            {
                return _communicationStandard?.Value switch
                {
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSI => "866300 kHz (7)",
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSIUB => "917500 kHz (6)",
                    _ => null,
                };
            }
        }

        public string ETSIChannel10Content
        {
            get
            {
                return _communicationStandard?.Value switch
                {
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSI => "866900 kHz (10)",
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSIUB => "918700 kHz (9)",
                    _ => null,
                };
            }
        }

        public string ETSIChannel13Content
        {
            get
            {
                return _communicationStandard?.Value switch
                {
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSI => "867500 kHz (13)",
                    CommunicationStandardClass.EnumCommunicationStandard.CommunicationStandardETSIUB => "919900 kHz (12)",
                    _ => null,
                };
            }
        }

        /// <summary>
        /// Tri-state channel choices that only store the value; nothing else depends on them, so no
        /// further notices are raised.
        /// </summary>
        public bool? ETSIChannel4Selected
        {
            get
            {
                return _etsiChannel4Selected;
            }
            set
            {
                _ = Set(ref _etsiChannel4Selected, value);
            }
        }

        public bool? ETSIChannel7Selected
        {
            get
            {
                return _etsiChannel7Selected;
            }
            set
            {
                _ = Set(ref _etsiChannel7Selected, value);
            }
        }

        public bool? ETSIChannel10Selected
        {
            get
            {
                return _etsiChannel10Selected;
            }
            set
            {
                _ = Set(ref _etsiChannel10Selected, value);
            }
        }

        public bool? ETSIChannel13Selected
        {
            get
            {
                return _etsiChannel13Selected;
            }
            set
            {
                _ = Set(ref _etsiChannel13Selected, value);
            }
        }

        /// <summary>
        /// Fixed channel values for the Vietnam tolling group, from 920.25 to 922.75 in steps of
        /// 0.5; each is a constant, so no change notice is ever needed.
        /// </summary>
        public float VietnamChannel1
        {
            get
            {
                return 920.25f;
            }
        }

        public float VietnamChannel2
        {
            get
            {
                return 920.75f;
            }
        }

        public float VietnamChannel3
        {
            get
            {
                return 921.25f;
            }
        }

        public float VietnamChannel4
        {
            get
            {
                return 921.75f;
            }
        }

        public float VietnamChannel5
        {
            get
            {
                return 922.25f;
            }
        }

        public float VietnamChannel6
        {
            get
            {
                return 922.75f;
            }
        }

        /// <summary>
        /// Tri-state selection for the Vietnam channel box of the same number; the setter only
        /// stores and notifies.
        /// </summary>
        public bool? VietnamChannel1Selected
        {
            get
            {
                return _vietnamChannel1Selected;
            }
            set
            {
                _ = Set(ref _vietnamChannel1Selected, value);
            }
        }

        public bool? VietnamChannel2Selected
        {
            get
            {
                return _vietnamChannel2Selected;
            }
            set
            {
                _ = Set(ref _vietnamChannel2Selected, value);
            }
        }

        public bool? VietnamChannel3Selected
        {
            get
            {
                return _vietnamChannel3Selected;
            }
            set
            {
                _ = Set(ref _vietnamChannel3Selected, value);
            }
        }

        public bool? VietnamChannel4Selected
        {
            get
            {
                return _vietnamChannel4Selected;
            }
            set
            {
                _ = Set(ref _vietnamChannel4Selected, value);
            }
        }
        #endregion Properties

    }
    #endregion TabExpertSettings1ViewModel Class
}
