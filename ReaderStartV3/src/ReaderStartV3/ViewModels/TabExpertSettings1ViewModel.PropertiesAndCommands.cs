/*
 * Holds the bindable state of an expert-settings tab. A nested per-port class keeps power, gain
 * and cable-loss values twice: as UI doubles in dB or dBm, and as integers at four times that
 * value. The outer view model holds selection lists, command guards and reader-message handling.
 * Port setters that change a power input call CalculatePortPower and raise change notices for hint
 * strings and visibilities, which are recomputed on every read rather than stored. The outer
 * PowerUnit and RadiationUnit are pushed into each non-null port, and PortPropertyChanged turns
 * port changes into a fresh CanSetConfiguration check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using RRU4DotNet;
using ReaderStartV3.Classes;
using ReaderStartV3.Properties;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using ReaderStartV3.Helper;
using System.Windows;
using static Glow.State;
using RRU4DotNetEventHandlerClass;
using ReaderStartV3.Caliburn;
using ReaderFunctionsClass;
using ReaderStartV3.Globals;
using ReaderStartV3.OEM;

namespace ReaderStartV3.ViewModels
{
    public partial class TabExpertSettings1ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        public sealed partial class TabExpertSettings1PortClass : PropertyChangedBase
        {
            /// <summary>
            /// Lower bound in internal units, used both as minimum port power and minimum ERP: 24 /
            /// 4 = 6 dBm.
            /// </summary>
            const int _minERPPowerInternal = 24;

            bool _portSelected;
            /// <summary>
            /// Each ...Internal field holds four times its UI counterpart, cut to an integer, so
            /// one internal step is 0.25 dB.
            /// </summary>
            int _portPowerInternal;
            int _erpPowerInternal;
            double _erpPowerUI;
            GlowState _portGlowState;
            KRAIAntennaClass _kraiAntenna;
            uint _kraiJumperCableAttenuationInternal;
            int _antennaGainInternal;
            double _antennaGainUI;
            bool _portPowerInRange;
            int _cableLossInternal;
            double _cableLossUI;
            AntennaTypeClass _antennaType;
            /// <summary>
            /// A null limit means no limit of that kind: the ERP clamp is skipped, the matching
            /// hint is null and its visibility collapses.
            /// </summary>
            int? _maxPortPowerInternal;
            int? _maxERPPowerInternal;
            int? _maxEndOfCablePowerInternal;
            /// <summary>
            /// Limit before any antenna MaxInput is applied; the AntennaType setter caps against it
            /// or restores it.
            /// </summary>
            int? _maxEndOfCablePowerInternalBackUp;
            EnumPowerUnit _powerUnit;
            EnumRadiationUnit _radiationUnit;
            string _portPowerAsString;
            /// <summary>
            /// Until set, this holds default(Visibility), which in WPF is Visible.
            /// </summary>
            Visibility _kraiCascadableWarningVisibility;

            /// <summary>
            /// Starts in range and with the custom antenna type, so the first AntennaType change
            /// has an old gain to carry over.
            /// </summary>
            public TabExpertSettings1PortClass(byte portNumber)
            {
                _portPowerInRange = true;
                _antennaType = AntennaTypeClass.AntennaTypeCustomAntenna;
                PortNumber = portNumber;
            }

            public bool PortSelected
            {
                get { return _portSelected; }
                set
                {
                    // Set returns true only when the value changes, so recalculation and notices
                    // run once per real change; ERPPowerAsString is re-raised because it returns
                    // null for an unselected port.
                    if (Set(ref _portSelected, value))
                    {
                        CalculatePortPower();
                        NotifyOfPropertyChange(nameof(ERPPowerAsString));
                    }
                }
            }

            public double ERPPowerUI
            {
                get { return _erpPowerUI; }
                set
                {
                    if (Set(ref _erpPowerUI, value))
                    {
                        // Clamps into range. Entering 5.0 gives 20, below 24, so the UI value
                        // becomes 6.0 and the internal value 24. With a maximum of 120, entering
                        // 31.0 gives 124 and is cut back to 30.0 and 120. The corrected value is
                        // written into the field directly after Set.
                        _erpPowerInternal = (int)(4d * value);
                        // Comparison with a null int? is false, so a missing maximum leaves the
                        // upper bound open.
                        if (_erpPowerInternal < MinERPPowerInternal)
                        {
                            _erpPowerUI = MinERPPowerInternal / 4d;
                            _erpPowerInternal = MinERPPowerInternal;
                        }
                        else if (_erpPowerInternal > _maxERPPowerInternal)
                        {
                            _erpPowerUI = (double)_maxERPPowerInternal / 4d;
                            _erpPowerInternal = (int)_maxERPPowerInternal;
                        }
                        CalculatePortPower();
                        NotifyOfPropertyChange(nameof(ERPPowerAsString));
                    }
                }
            }

            public GlowState PortGlowState
            {
                get { return _portGlowState; }
                set { Set(ref _portGlowState, value); }
            }

            public KRAIAntennaClass KRAIAntenna
            {
                get { return _kraiAntenna; }
                set
                {
                    if (Set(ref _kraiAntenna, value))
                    {
                        // The null-conditional makes the whole test false when no antenna is
                        // assigned, so a null antenna keeps the current gain.
                        if (_kraiAntenna?.AntennaGainInternal != null)
                        {
                            // Going through AntennaGainUI also updates the internal gain; the
                            // recalculation below still runs if the gain did not change.
                            AntennaGainUI = _kraiAntenna.AntennaGainInternal / 4d;
                        }
                        CalculatePortPower();
                        NotifyOfPropertyChange(nameof(KRAIVisibility));
                        NotifyOfPropertyChange(nameof(NonKRAIVisibility));
                    }
                }
            }

            public uint KRAIJumperCableAttenuationInternal
            {
                get { return _kraiJumperCableAttenuationInternal; }
                set
                {
                    if (Set(ref _kraiJumperCableAttenuationInternal, value))
                    {
                        CalculatePortPower();
                    }
                }
            }

            public double? AntennaGainUI
            {
                get { return _antennaGainUI; }
                set
                {
                    // A null from the binding is stored as 0.
                    if (Set(ref _antennaGainUI, value.GetValueOrDefault()))
                    {
                        // The cast truncates toward zero: 2.1 dBi gives 8.4 and is stored as 8;
                        // -1.3 gives -5.
                        _antennaGainInternal = (int)(4d * _antennaGainUI);
                        CalculatePortPower();
                    }
                }
            }

            public bool PortPowerInRange
            {
                get { return _portPowerInRange; }
                set { Set(ref _portPowerInRange, value); }
            }

            public double? CableLossUI
            {
                get { return _cableLossUI; }
                set
                {
                    if (Set(ref _cableLossUI, value.GetValueOrDefault()))
                    {
                        // Same truncating conversion as the gain: a loss of 1.9 dB gives 7.6 and
                        // is stored as 7.
                        _cableLossInternal = (int)(4d * _cableLossUI);
                        CalculatePortPower();
                    }
                }
            }

            public AntennaTypeClass AntennaType
            {
                get { return _antennaType; }
                set
                {
                    // The previous type is kept so a custom antenna can inherit its gain.
                    AntennaTypeClass antennaTypeOld = _antennaType;
                    if (Set(ref _antennaType, value))
                    {
                        if (_antennaType.IsCustomAntenna)
                        {
                            // This writes into the new type object itself, not into a copy.
                            _antennaType.Gain = antennaTypeOld.Gain;
                        }
                        if (_antennaType.MaxInput.HasValue)
                        {
                            if (_maxEndOfCablePowerInternalBackUp.HasValue)
                            {
                                // Caps the end-of-cable limit at the lower of antenna and backup:
                                // MaxInput 30 dBm gives 120, and a backup of 116 leaves 116. This
                                // path rounds while the branch below truncates.
                                _maxEndOfCablePowerInternal = Math.Min((int)Math.Round(4d * _antennaType.MaxInput.Value), (int)_maxEndOfCablePowerInternalBackUp);
                            }
                            else
                            {
                                _maxEndOfCablePowerInternal = (int)(4d * _antennaType.MaxInput.Value);
                            }
                        }
                        else
                        {
                            // Without an antenna MaxInput the backup comes back unchanged,
                            // possibly null; the field is written directly, so the
                            // MaxEndOfCablePowerInternal setter's notices are not raised here.
                            _maxEndOfCablePowerInternal = _maxEndOfCablePowerInternalBackUp;
                        }
                        // The gain is set last and the port power recalculated once the new end
                        // of cable limit is in place, also when the gain stays the same.
                        AntennaGainUI = _antennaType.Gain;
                        CalculatePortPower();
                    }
                }
            }

            /// <summary>
            /// Returns the same constant as MinERPPowerInternal.
            /// </summary>
            public int MinPortPowerInternal
            {
                get { return _minERPPowerInternal; }
            }

            public int? MaxPortPowerInternal
            {
                get { return _maxPortPowerInternal; }
                set
                {
                    // Only when the limit changes does the port power get recalculated and the
                    // limits panel and hint visibility refreshed.
                    if (Set(ref _maxPortPowerInternal, value))
                    {
                        CalculatePortPower();
                        NotifyOfPropertyChange(nameof(PowerLimitsVisibility));
                        NotifyOfPropertyChange(nameof(MaxPortPowerHintVisibility));
                    }
                }
            }

            public int MinERPPowerInternal
            {
                get { return _minERPPowerInternal; }
            }

            public int? MaxERPPowerInternal
            {
                get { return _maxERPPowerInternal; }
                set
                {
                    // The current ERP value is not re-clamped here; the clamp in ERPPowerUI
                    // applies on its next assignment.
                    if (Set(ref _maxERPPowerInternal, value))
                    {
                        NotifyOfPropertyChange(nameof(MaxERPPowerHintVisibility));
                        NotifyOfPropertyChange(nameof(PowerLimitsVisibility));
                    }
                }
            }

            public int? MaxEndOfCablePowerInternal
            {
                get { return _maxEndOfCablePowerInternal; }
                set
                {
                    // Only assignments through this setter raise the hint visibility notices.
                    if (Set(ref _maxEndOfCablePowerInternal, value))
                    {
                        NotifyOfPropertyChange(nameof(MaxEndOfCablePowerHintVisibility));
                        NotifyOfPropertyChange(nameof(PowerLimitsVisibility));
                    }
                }
            }

            public int? MaxEndOfCablePowerInternalBackUp
            {
                get { return _maxEndOfCablePowerInternalBackUp; }
                // Baseline limit that the AntennaType setter uses as a cap or restores when the
                // antenna has no MaxInput.
                set { Set(ref _maxEndOfCablePowerInternalBackUp, value); }
            }

            public byte PortNumber { get; }

            public Visibility PowerLimitsVisibility
            {
                get
                {
                    // The panel collapses only when none of the three limits is set; any one of
                    // them makes it visible.
                    if (!_maxERPPowerInternal.HasValue && !_maxEndOfCablePowerInternal.HasValue && !_maxPortPowerInternal.HasValue)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public string PortPowerAsString
            {
                get { return _portPowerAsString; }
                set { Set(ref _portPowerAsString, value); }
            }

            public string MinPortPowerHint
            {
                get
                {
                    // Internal 24 becomes 6 dBm before any unit conversion.
                    double power = MinPortPowerInternal / 4d;

                    if (_powerUnit == EnumPowerUnit.W)
                    {                        
                        // dBm to milliwatts is 10^(dBm/10), and 0.001 turns that into watts: 30
                        // dBm gives 1000 mW, shown as "1.00 W".
                        power = Math.Pow(10, power / 10) * 0.001; // convert dBm to W
                    }
                    return string.Format("{0:0.00} {1}", power, _powerUnit);
                }
            }

            public string MaxPortPowerHint
            {
                get
                {
                    string value = null;
                    if (_maxPortPowerInternal.HasValue)
                    {
                        // Returns null when no maximum is set, which the paired visibility
                        // property hides.
                        double? power = _maxPortPowerInternal / 4d;
                        if (_powerUnit == EnumPowerUnit.W)
                        {
                            power = Math.Pow(10, power.Value / 10) * 0.001; // convert dBm to W
                        }
                        value = string.Format("{0:0.00} {1}", power, _powerUnit);
                    }
                    return value;
                }
            }

            public Visibility MaxPortPowerHintVisibility
            {
                get
                {
                    if (!_maxPortPowerInternal.HasValue)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public string MaxEndOfCablePowerHint
            {
                get
                {
                    string value = null;
                    if (_maxEndOfCablePowerInternal.HasValue)
                    {
                        // Internal 116 gives 29 dBm, or about 0.79 W when watts are selected.
                        double power = (double)_maxEndOfCablePowerInternal / 4d;
                        if (_powerUnit == EnumPowerUnit.W)
                        {
                            power = Math.Pow(10, power / 10) * 0.001; // convert dBm to W
                        }
                        value = string.Format("{0:0.00} {1}", power, _powerUnit);
                    }
                    return value;
                }
            }

            public Visibility MaxEndOfCablePowerHintVisibility
            {
                get
                {
                    if (!_maxEndOfCablePowerInternal.HasValue)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public string ERPPowerAsString
            {
                get
                {
                    string value = null;
                    // An unselected port shows no ERP text at all.
                    if (_portSelected)
                    {
                        double power = _erpPowerUI;
                        if (_radiationUnit == EnumRadiationUnit.EIRP)
                        {
                            // EIRP is shown as ERP plus 2.25 dB, the same 9 internal steps the
                            // hints add: 30 dBm ERP shows 32.25 dBm, about 1.68 W.
                            power = _erpPowerUI + 2.25;
                        }
                        if (_powerUnit == EnumPowerUnit.W)
                        {
                            power = Math.Pow(10, power / 10) * 0.001; // convert dBm to W
                        }
                        value = string.Format("{0:0.00} {1}", power, _powerUnit);
                    }
                    return value;
                }
            }

            public string MinERPPowerHint
            {
                get
                {
                    // Adds 9 internal steps (2.25 dB) for EIRP, so the minimum reads 24 + 9 = 33,
                    // or 8.25 dBm.
                    int minERPPowerInternal = MinERPPowerInternal + (_radiationUnit == EnumRadiationUnit.EIRP ? 9 : 0);
                    double power = minERPPowerInternal / 4d;

                    if (_powerUnit == EnumPowerUnit.W)
                    {
                        power = Math.Pow(10, power / 10) * 0.001; // convert dBm to W
                    }
                    return string.Format("{0:0.00} {1}", power, _powerUnit);
                }
            }

            public string MaxERPPowerHint
            {
                get
                {
                    string value = null;
                    if (_maxERPPowerInternal.HasValue)
                    {
                        // Same EIRP offset on the maximum: 120 becomes 129, shown as 32.25 dBm.
                        int maxERPPowerInternal = (int)_maxERPPowerInternal + (_radiationUnit == EnumRadiationUnit.EIRP ? 9 : 0);
                        double power = maxERPPowerInternal / 4d;
                        if(_powerUnit == EnumPowerUnit.W)
                        {
                            power = Math.Pow(10, power / 10) * 0.001; // convert dBm to W
                        }
                        value = string.Format("{0:0.00} {1}", power, _powerUnit);
                    }
                    return value;
                }
            }


            public Visibility MaxERPPowerHintVisibility
            {
                get
                {
                    if (!_maxERPPowerInternal.HasValue)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public EnumPowerUnit PowerUnit
            {
                get { return _powerUnit; }
                set
                {
                    // A unit change recalculates the port power and re-raises every string that
                    // depends on the unit.
                    if (Set(ref _powerUnit, value))
                    {
                        CalculatePortPower();
                        NotifyOfPropertyChange(nameof(MinPortPowerHint));
                        NotifyOfPropertyChange(nameof(MaxPortPowerHint));
                        NotifyOfPropertyChange(nameof(MaxEndOfCablePowerHint));
                        NotifyOfPropertyChange(nameof(MaxERPPowerHint));
                        NotifyOfPropertyChange(nameof(MinERPPowerHint));
                        NotifyOfPropertyChange(nameof(ERPPowerAsString));
                    } 
                }
            }

            public EnumRadiationUnit RadiationUnit
            {
                get { return _radiationUnit; }
                set
                {
                    // The radiation unit only changes how ERP values are shown, so only the
                    // display strings are re-raised, with no recalculation.
                    if (Set(ref _radiationUnit, value))
                    {
                        NotifyOfPropertyChange(nameof(MaxERPPowerHint));
                        NotifyOfPropertyChange(nameof(MinERPPowerHint));
                        NotifyOfPropertyChange(nameof(ERPPowerAsString));
                    }
                }
            }
            public Visibility KRAICascadableWarningVisibility
            {
                get { return _kraiCascadableWarningVisibility; }
                set { Set(ref _kraiCascadableWarningVisibility, value); }
            }
            public Visibility NonKRAIVisibility
            {
                get
                {
                    // NonKRAIVisibility and KRAIVisibility are exact opposites, decided only by
                    // whether a KRAI antenna is assigned.
                    if (_kraiAntenna != null)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }

            public Visibility KRAIVisibility
            {
                get
                {
                    if (_kraiAntenna == null)
                    {
                        return Visibility.Collapsed;
                    }
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Nullable so a channel can be left undetermined as well as selected or cleared.
        /// </summary>
        public Nullable<bool> VietnamChannel5Selected { get { return _vietnamChannel5Selected; } set { Set(ref _vietnamChannel5Selected, value); } }
        public Nullable<bool> VietnamChannel6Selected { get { return _vietnamChannel6Selected; } set { Set(ref _vietnamChannel6Selected, value); } }

        public BindableCollection<InitialQClass> InitialQs
        {
            get { return _initialQs; }
            set { Set(ref _initialQs, value); }
        }
        public InitialQClass InitialQ
        {
            get { return _initialQ; }
            // Each protocol selection below is required by CanSetConfiguration, so changing any of
            // them re-evaluates the guard.
            set { if (Set(ref _initialQ, value)) NotifyOfPropertyChange(nameof(CanSetConfiguration)); }
        }
        public BindableCollection<SelectClass> Sels
        {
            get { return _sels; }
            set { Set(ref _sels, value); }
        }
        public SelectClass Sel
        {
            get { return _sel; }
            set { if (Set(ref _sel, value)) NotifyOfPropertyChange(nameof(CanSetConfiguration)); }
        }
        public BindableCollection<SessionClass> Sessions
        {
            get { return _sessions; }
            set { Set(ref _sessions, value); }
        }
        public SessionClass Session
        {
            get { return _session; }
            set { if (Set(ref _session, value)) NotifyOfPropertyChange(nameof(CanSetConfiguration)); }
        }
        public BindableCollection<TargetClass> Targets
        {
            get { return _targets; }
            set { Set(ref _targets, value); }
        }
        public TargetClass Target
        {
            get { return _target; }
            set { if (Set(ref _target, value)) NotifyOfPropertyChange(nameof(CanSetConfiguration)); }
        }
        public bool ShowETSIChannels
        {
            get { return _showETSIChannels; }
            set { Set(ref _showETSIChannels, value); }
        }
        public bool ShowETSIUBChannels
        {
            get { return _showETSIUBChannels; }
            set { Set(ref _showETSIUBChannels, value); }
        }
        public bool ShowVietnamChannels
        {
            get { return _showVietnamChannels; }
            set { Set(ref _showVietnamChannels, value); }
        }

        /// <summary>
        /// Glow states show the result of the last parameter set, read and write operations.
        /// </summary>
        public GlowState CurrentParameterSetGlowState
        {
            get { return _currentParameterSetGlowState; }
            set { Set(ref _currentParameterSetGlowState, value); }
        }
        public GlowState GetConfigurationGlowState
        {
            get { return _getConfigurationGlowState; }
            set { Set(ref _getConfigurationGlowState, value); }
        }
        public GlowState SetConfigurationGlowState
        {
            get { return _setConfigurationGlowState; }
            set { Set(ref _setConfigurationGlowState, value); }
        }

        #region GetConfiguration
        public bool CanGetConfiguration
        {
            get
            {
                // Reading needs a chosen parameter set and no operation in progress.
                return _currentParameterSet != null && !_isBusy;
            }
        }

        /// <summary>
        /// async void so the framework can bind it as an action; IsBusy stays raised for the whole
        /// read.
        /// </summary>
        public async void GetConfiguration()
        {
            IsBusy = true;
            await GetConfigurationTask();
            IsBusy = false;
        }
        #endregion GetConfiguration
        #region SetConfiguration
        public bool CanSetConfiguration
        {
            get
            {
                // A null port list counts as valid, null entries are skipped, and only selected
                // ports must have their power in range; all eight multiplex slots, the standard,
                // the profile and every protocol selection must be chosen.
                return _currentParameterSet != null
                    && !_isBusy 
                    && (_ports?.Where(c => c != null).All(c => !c.PortSelected || c.PortPowerInRange) ?? true)
                    && _portMultiplex0 != null
                    && _portMultiplex1 != null
                    && _portMultiplex2 != null
                    && _portMultiplex3 != null
                    && _portMultiplex4 != null
                    && _portMultiplex5 != null
                    && _portMultiplex6 != null
                    && _portMultiplex7 != null
                    && _communicationStandard != null
                    && _communicationProfile != null
                    && _initialQ != null
                    && _sel != null
                    && _session != null
                    && _target != null;
            }
        }

        public async void SetConfiguration()
        {
            IsBusy = true;
            // The configuration is read back right after writing, so the tab shows what the reader
            // holds rather than what was sent.
            await SetConfigurationTask();
            await GetConfigurationTask();
            IsBusy = false;
        }
        #endregion SetConfiguration

        #region PowerUnits
        public EnumPowerUnit PowerUnit
        {
            get { return _powerUnit; }
            set
            {
                if (Set(ref _powerUnit, value))
                {
                    // The null-conditional skips the whole chain when no ports exist; Apply
                    // assigns the unit to each remaining port, which in turn refreshes its
                    // strings.
                    Ports?.Where(c => c != null).Apply(c => c.PowerUnit = _powerUnit);
                }
            }
        }

        public EnumRadiationUnit RadiationUnit
        {
            get { return _radiationUnit; }
            set
            {
                if (Set(ref _radiationUnit, value))
                {
                    // Radiation unit is mirrored into each non-null port in the same way.
                    Ports?.Where(c => c != null).Apply(c => c.RadiationUnit = _radiationUnit);
                }
            }
        }

        public static Array PowerUnits
        {
            // Returns every defined enum value, as a new array on each read, for the unit choices.
            get { return Enum.GetValues(typeof(EnumPowerUnit)); }
        }

        public static Array RadiationUnits
        {
            get { return Enum.GetValues(typeof(EnumRadiationUnit)); }
        }
        #endregion PowerUnits

        /// <summary>
        /// The tab caption is the localized expert-settings text with " 1" appended.
        /// </summary>
        public override string DisplayName { get; set; } = Resources.ExpertSettings + " 1";
        public override string Abbreviation { get; set; } = Resources.AbbreviationExpertSettings1;

        /// <summary>
        /// Created by the composition container, which supplies the three dependencies.
        /// </summary>
        [ImportingConstructor]
        public TabExpertSettings1ViewModel(IEventAggregator eventAggregator, IGlobalReader globalReader, OEMSettings oemSettings)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there; since this happens at
            // construction, messages can arrive while the tab is inactive.
            _eventAggregator.SubscribeOnUIThread(this);
            GlobalReader = globalReader;
            OEMSettings = oemSettings;
        }

        void PortPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two port properties feed CanSetConfiguration, so other port changes are
            // ignored.
            if(e.PropertyName == nameof(TabExpertSettings1PortClass.PortSelected) || e.PropertyName == nameof(TabExpertSettings1PortClass.PortPowerInRange))
            {
                NotifyOfPropertyChange(nameof(CanSetConfiguration));
            }
        }

        async Task ChangeActiveParemeterSet()
        {
            // Cleared on any failure, which triggers reading the active set back from the reader.
            bool ok = true;

            // SetActiveParameterSet
            if (_currentParameterSet != null)
            {
                // Nothing is sent when no parameter set is chosen; ok then stays true and no
                // read-back happens.
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet> taskResultSetActiveParameterSet = await ReaderFunctions.SetActiveParameterSetTask(_currentParameterSet.Value);
                if (taskResultSetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ReaderErrorCodeOk)
                {
                    // A timeout is treated as a failure even though the error code is OK.
                    if (taskResultSetActiveParameterSet.Timeout)
                    {
                        ok = false;
                        CurrentParameterSetGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetActiveParameterSet({_currentParameterSet.Value}): {Resources.Timeout}", Classes.EnumMessageType.Error));
                    }
                    else
                    {
                        switch (taskResultSetActiveParameterSet.ResultData.ResultFlag)
                        {
                            case tResultFlag.ResultFlagOk:
                                {
                                    CurrentParameterSetGlowState = GlowState.OK;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetActiveParameterSet({_currentParameterSet.Value}): {Resources.Successful}", Classes.EnumMessageType.Info));
                                    // After a successful switch the new set's configuration is
                                    // loaded.
                                    await GetConfigurationTask();
                                    break;
                                }
                            default:
                                // Any result flag other than OK counts as a failure and is
                                // reported with its translated text.
                                ok = false;
                                CurrentParameterSetGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetActiveParameterSet({_currentParameterSet.Value}): {TranslateResultFlag.Translate(taskResultSetActiveParameterSet.ResultData.ResultFlag)}", Classes.EnumMessageType.Error));
                                break;
                        }
                    }
                }
                else
                {
                    // A reader error code other than OK is reported with its translated text.
                    ok = false;
                    CurrentParameterSetGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetActiveParameterSet({_currentParameterSet.Value}): {TranslateReaderErrorCode.Translate(taskResultSetActiveParameterSet.ReaderErrorCode)}", Classes.EnumMessageType.Error));
                }
            }
                
            // GetActiveParameterSet
            if (!ok)
            {
                // After a failure the reader is asked which set is really active, so the selection
                // matches the device again.
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet> taskResultGetActiveParameterSet = await ReaderFunctions.GetActiveParameterSetTask();
                if (taskResultGetActiveParameterSet?.ReaderErrorCode == tReaderErrorCode.ReaderErrorCodeOk)
                {
                    if (!taskResultGetActiveParameterSet.Timeout)
                    {
                        // Picks the matching entry from the eight known sets; no match gives null,
                        // and a timeout or error keeps the current selection.
                        CurrentParameterSet = ParameterSetClass.ParameterSets0To7.FirstOrDefault(c => c.Value == taskResultGetActiveParameterSet.ResultData.ParameterSet);
                    }
                }
            }
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Configuration is only read when a reader is connected, after the base activation has
            // finished.
            if (GlobalReader.IsConnected)
            {
                IsBusy = true;
                await GetConfigurationTask();
                IsBusy = false;
            }
        }

        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case Caliburn.EnumMessageType.LicenseKeyChanged:
                case Caliburn.EnumMessageType.LoadFactoryDefaults:
                    // Both messages can change what the reader reports, so the configuration is
                    // reloaded, but only while this tab is active.
                    if (IsActive)
                    {
                        IsBusy = true;
                        await GetConfigurationTask();
                        IsBusy = false;
                    }
                    break;
                case Caliburn.EnumMessageType.ReaderDisconnected:
                    // Drops the port list when the reader goes away.
                    Ports = null;
                    break;
            }
        }
    }
}
