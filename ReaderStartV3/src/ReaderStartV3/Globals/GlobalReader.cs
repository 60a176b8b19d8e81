/*
 * Keeps one shared model of the connected reader's hardware, license and profile state, exposed as
 * change-notifying properties. RefreshINIDataTask queries the reader in a fixed order: a
 * configuration INI through custom command 16161, the license key, a second INI through custom
 * command 16167, and then the profile list. The license key may override the port count and adds
 * standards and features, and the second INI can only narrow what came before; the results are
 * assigned to the properties at the end, and then a FeatureCheck message is published. Setting
 * IsConnected to false publishes ReaderDisconnected and resets most of this state. A
 * LicenseKeyChangedInternal message triggers a refresh followed by a LicenseKeyChanged message,
 * while GetExtendedResultFlag and SetExtendedResultFlag wrap single reader calls into a success
 * flag plus a message text.
 */
using Caliburn.Micro;
using RRU4DotNet;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static ReaderFunctionsClass.ReaderFunctions;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using EnumMessageType = ReaderStartV3.Caliburn.EnumMessageType;
using ConfigId = RRU4DotNet.tConfigId;

namespace ReaderStartV3.Globals
{
    /// <summary>
    /// PropertyChangedBase supplies Set, which stores a value and returns true only when it differs
    /// from the old one, so the setters below fire side effects only on real changes. IHandle lets
    /// the aggregator deliver CaliburnMessageClass messages to HandleAsync.
    /// </summary>
    internal class GlobalReader : PropertyChangedBase, IGlobalReader, IHandle<CaliburnMessageClass>
    {
        #region ------------------------ member variable declarations ------------------------

        #region ugly

        /// <summary>
        /// Serves two purposes: it publishes the connection, feature and license messages, and
        /// through the constructor's subscription it delivers messages to HandleAsync.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        private bool _connected;
        public bool IsConnected {
            get => _connected;
            set {
                // The block runs only when the value actually changes, so assigning the same
                // connection state twice publishes nothing and resets nothing.
                if (Set(ref _connected, value))
                {
                    if (_connected)
                    {
                        // The returned task is discarded, so the setter does not wait for
                        // subscribers to finish handling ReaderConnected.
                        _ = _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(EnumMessageType.ReaderConnected));
                    }
                    else
                    {
                        // Handlers start on this thread before the reset below, so any code they
                        // run before their first await still sees the old reader data.
                        _ = _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(EnumMessageType.ReaderDisconnected));

                        // Clears the identity and capability data of the disconnected reader so no
                        // stale values stay bound. Collections are replaced with new empty
                        // instances instead of being cleared in place, so each raises one property
                        // change.
                        NumberOfAntennaPorts = 0;
                        NumberOfInputs = 0;
                        Inputs = [];
                        NumberOfOutputs = 0;
                        Outputs = [];
                        SJCPresent = false;
                        AICPresent = false;
                        TMNPresent = false;
                        PortPowerLimit = null;
                        // The four VersionClass properties are get-only, so they are cleared in
                        // place on the same instances rather than replaced.
                        FirmwareVersion.Clear();
                        KRAIFirmwareVersion.Clear();
                        LinuxVersion.Clear();
                        RRU4ConfiguratorVersion.Clear();

                        AntennaPorts = [];
                        LinuxModuleConfigurations = [];
                        CommunicationProfiles = [];

                        TypeNumber = null;
                        TypeDescription = null;
                        SerialNumber = null;
                        IdentityNumber = 0;

                        // The field is already false here, so Set returns false and this block is
                        // not entered a second time, and no second ReaderDisconnected message is
                        // published.
                        IsConnected = false;
                        IsSecureConnected = false;
                        SecureConnectedUsername = null;

                        HasLinuxModule = false;
                        HasKRAI = false;
                        HasGen3HighEndLED = false;
                        HasGen3BasicLED = false;
                        HasGen4LED = false;
                        // Assigning through the property also raises the change for Gen3Visibility
                        // whenever the generation was not already Unknown.
                        ReaderGeneration = EnumReaderGeneration.Unknown;
                        AllowLinuxUpdate = false;

                        AllowedFeatures = [];
                    }
                }
            }
        }

        private bool _secureConnected;
        public bool IsSecureConnected
        {
            get => _secureConnected;
            set => Set(ref _secureConnected, value);
        }

        private string? _secureConnectedUsername;
        public string? SecureConnectedUsername
        {
            get => _secureConnectedUsername;
            set => Set(ref _secureConnectedUsername, value);
        }

        /// <summary>
        /// Port count from the last refresh. It can differ from AntennaPorts.Count, because the
        /// license key may raise the count without adding entries to that list.
        /// </summary>
        private int _numberOfAntennaPorts;
        public int NumberOfAntennaPorts
        {
            get => _numberOfAntennaPorts;
            set => Set(ref _numberOfAntennaPorts, value);
        }

        /// <summary>
        /// Holds the count as read, which defaults to 4 when absent. Inputs is trimmed to this
        /// count but never holds more than eight entries, so a value of 10 here still leaves eight
        /// inputs.
        /// </summary>
        private int _numberOfInputs;
        public int NumberOfInputs
        {
            get => _numberOfInputs;
            set => Set(ref _numberOfInputs, value);
        }

        /// <summary>
        /// At most eight GPIOInputClass entries, one for each input index 0 to 7, as built in
        /// RefreshINIDataTask.
        /// </summary>
        private BindableCollection<GPIOInputClass> _inputs = [];
        public BindableCollection<GPIOInputClass> Inputs
        {
            get => _inputs;
            set => Set(ref _inputs, value);
        }

        private int _numberOfOutputs;
        public int NumberOfOutputs
        {
            get => _numberOfOutputs;
            set => Set(ref _numberOfOutputs, value);
        }

        private BindableCollection<GPIOOutputClass> _outputs = [];
        public BindableCollection<GPIOOutputClass> Outputs
        {
            get => _outputs;
            set => Set(ref _outputs, value);
        }

        /// <summary>
        /// True when either the external or the internal SJC key in the RFTuning section is above
        /// zero.
        /// </summary>
        private bool _sjcPresent;
        public bool SJCPresent
        {
            get => _sjcPresent;
            set => Set(ref _sjcPresent, value);
        }

        private bool _aicPresent;
        public bool AICPresent
        {
            get => _aicPresent;
            set => Set(ref _aicPresent, value);
        }

        private bool _tmnPresent;
        public bool TMNPresent
        {
            get => _tmnPresent;
            set => Set(ref _tmnPresent, value);
        }

        /// <summary>
        /// Type codes from the Mobile, WLAN, GNSS, HSM, USB and MPI sections are stored as read.
        /// They are zero when the section or key is absent or the INI could not be read, and the
        /// disconnect reset leaves them unchanged.
        /// </summary>
        private int _mobileType;
        public int MobileType
        {
            get => _mobileType;
            set => Set(ref _mobileType, value);
        }

        private int _wlanType;
        public int WLANType
        {
            get => _wlanType;
            set => Set(ref _wlanType, value);
        }

        private int _gnssType;
        public int GNSSType
        {
            get => _gnssType;
            set => Set(ref _gnssType, value);
        }

        private int _hsmType;
        public int HSMType
        {
            get => _hsmType;
            set => Set(ref _hsmType, value);
        }

        private int _numberOfLEDs;
        public int NumberOfLEDs
        {
            get => _numberOfLEDs;
            set => Set(ref _numberOfLEDs, value);
        }

        private int _usbType;
        public int USBType
        {
            get => _usbType;
            set => Set(ref _usbType, value);
        }

        private int _mpiType;
        public int MPIType
        {
            get => _mpiType;
            set => Set(ref _mpiType, value);
        }

        /// <summary>
        /// For each Tx section (Tx40k, Tx80k and so on), holds the MaxPortPower of the list entry
        /// whose number equals NumberOfListEntries. The value is zero when either key is missing.
        /// </summary>
        private int _tx40MaxPortPower;
        public int Tx40MaxPortPower
        {
            get => _tx40MaxPortPower;
            set => Set(ref _tx40MaxPortPower, value);
        }

        private int _tx80MaxPortPower;
        public int Tx80MaxPortPower
        {
            get => _tx80MaxPortPower;
            set => Set(ref _tx80MaxPortPower, value);
        }

        private int _tx160MaxPortPower;
        public int Tx160MaxPortPower
        {
            get => _tx160MaxPortPower;
            set => Set(ref _tx160MaxPortPower, value);
        }

        private int _tx50MaxPortPower;
        public int Tx50MaxPortPower
        {
            get => _tx50MaxPortPower;
            set => Set(ref _tx50MaxPortPower, value);
        }

        private int _tx66MaxPortPower;
        public int Tx66MaxPortPower
        {
            get => _tx66MaxPortPower;
            set => Set(ref _tx66MaxPortPower, value);
        }

        private int _tx133MaxPortPower;
        public int Tx133MaxPortPower
        {
            get => _tx133MaxPortPower;
            set => Set(ref _tx133MaxPortPower, value);
        }

        /// <summary>
        /// True when EmbeddedComputerPresent in the global section of the configuration INI is
        /// above zero.
        /// </summary>
        private bool _embeddedComputerPresent;
        public bool EmbeddedComputerPresent
        {
            get => _embeddedComputerPresent;
            set => Set(ref _embeddedComputerPresent, value);
        }

        private int _identityNumber;
        public int IdentityNumber
        {
            get => _identityNumber;
            set => Set(ref _identityNumber, value);
        }

        /// <summary>
        /// Null when the license key carries no PortPowerLimit or could not be read. The second INI
        /// can only lower an existing value and never supplies one.
        /// </summary>
        private int? _portPowerLimit;
        public int? PortPowerLimit
        {
            get => _portPowerLimit;
            set => Set(ref _portPowerLimit, value);
        }

        /// <summary>
        /// Taken from ReaderSerialNumber in the global section, and null when the configuration INI
        /// was not read.
        /// </summary>
        private string? _serialNumber;
        public string? SerialNumber
        {
            get => _serialNumber;
            set => Set(ref _serialNumber, value);
        }

        private string? _typeNumber;
        public string? TypeNumber
        {
            get => _typeNumber;
            set => Set(ref _typeNumber, value);
        }

        private string? _typeNumberClean;
        public string? TypeNumberClean
        {
            get => _typeNumberClean;
            set => Set(ref _typeNumberClean, value);
        }

        private string? _typeDescription;
        public string? TypeDescription
        {
            get => _typeDescription;
            set => Set(ref _typeDescription, value);
        }

        private bool _hasLinuxModule;
        public bool HasLinuxModule
        {
            get => _hasLinuxModule;
            set => Set(ref _hasLinuxModule, value);
        }

        private BindableCollection<LinuxConfigurationClass> _linuxModuleConfigurations = [];
        public BindableCollection<LinuxConfigurationClass> LinuxModuleConfigurations
        {
            get => _linuxModuleConfigurations;
            set => Set(ref _linuxModuleConfigurations, value);
        }

        private bool _hasKRAI;
        public bool HasKRAI
        {
            get => _hasKRAI;
            set => Set(ref _hasKRAI, value);
        }

        private bool _hasGen3HighEndLED;
        public bool HasGen3HighEndLED
        {
            get => _hasGen3HighEndLED;
            set => Set(ref _hasGen3HighEndLED, value);
        }

        private bool _hasGen3BasicLED;
        public bool HasGen3BasicLED
        {
            get => _hasGen3BasicLED;
            set => Set(ref _hasGen3BasicLED, value);
        }

        private bool _hasGen4LED;
        public bool HasGen4LED
        {
            get => _hasGen4LED;
            set => Set(ref _hasGen4LED, value);
        }

        private EnumReaderGeneration _readerGeneration;
        public EnumReaderGeneration ReaderGeneration
        {
            get => _readerGeneration;
            set
            {
                // Gen3Visibility has no field of its own, so it needs its own notification here or
                // bindings would not re-read it after a generation change.
                if (Set(ref _readerGeneration, value))
                {
                    NotifyOfPropertyChange(nameof(Gen3Visibility));
                }
            }
        }

        /// <summary>
        /// Visible only for Gen3; every other generation, Unknown included, collapses.
        /// </summary>
        public Visibility Gen3Visibility => _readerGeneration == EnumReaderGeneration.Gen3 ? Visibility.Visible : Visibility.Collapsed;

        private bool _allowLinuxUpdate;
        public bool AllowLinuxUpdate
        {
            get => _allowLinuxUpdate;
            set => Set(ref _allowLinuxUpdate, value);
        }

        /// <summary>
        /// One AntennaPortClass per port, numbered from 1. Each per-port value is null when its
        /// AntennaPortN section lacks the key.
        /// </summary>
        private BindableCollection<AntennaPortClass> _antennaPorts = [];
        public BindableCollection<AntennaPortClass> AntennaPorts
        {
            get => _antennaPorts;
            set => Set(ref _antennaPorts, value);
        }

        /// <summary>
        /// Filled from the reader's profile list and sorted by profile number.
        /// </summary>
        private BindableCollection<CommunicationProfileClass> _communicationProfiles = [];
        public BindableCollection<CommunicationProfileClass> CommunicationProfiles
        {
            get => _communicationProfiles;
            set => Set(ref _communicationProfiles, value);
        }

        /// <summary>
        /// The standards granted by the license key, minus those the second INI disables. The list
        /// is empty when the license key cannot be read.
        /// </summary>
        private BindableCollection<CommunicationStandardClass> _communicationStandards = [];
        public BindableCollection<CommunicationStandardClass> CommunicationStandards
        {
            get => _communicationStandards;
            set => Set(ref _communicationStandards, value);
        }

        /// <summary>
        /// The catalog features enabled in the license key, minus those the second INI sets to 0.
        /// </summary>
        private BindableCollection<AllowedFeatureClass> _allowedFeatures = [];
        public BindableCollection<AllowedFeatureClass> AllowedFeatures
        {
            get => _allowedFeatures;
            set => Set(ref _allowedFeatures, value);
        }

        /// <summary>
        /// Created once in the constructor and passed there to InitializeResultHandler and
        /// SetReaderInstance.
        /// </summary>
        public CRRU4 Reader { get; }

        /// <summary>
        /// Get-only instances, so bindings keep the same objects across disconnects.
        /// FirmwareVersion is also compared with each standard's minimum firmware in
        /// RefreshINIDataTask.
        /// </summary>
        public VersionClass FirmwareVersion { get; } = new VersionClass();
        public VersionClass KRAIFirmwareVersion { get; } = new VersionClass();
        public VersionClass LinuxVersion { get; } = new VersionClass();
        public VersionClass RRU4ConfiguratorVersion { get; } = new VersionClass();

        public BindableCollection<(string, string, string)> Apps { get; } = [];

        /// <summary>
        /// Counts constructions across the process; together with the check in the constructor, it
        /// limits the class to a single instance.
        /// </summary>
        private static int _constructorCounter;

        public GlobalReader(IEventAggregator eventAggregator)
        {
            // The counter is incremented before the check, so the second and every later
            // construction throws NotSupportedException. As a result there is only one aggregator
            // subscription and one CRRU4 per process.
            if (++_constructorCounter > 1)
            {
                throw new NotSupportedException();
            }

            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread means the aggregator invokes HandleAsync on the UI
            // thread.
            _eventAggregator.SubscribeOnUIThread(this);

            Reader = new CRRU4();

            // The result handler and the reader instance are registered before the constructor
            // returns, so any command may be sent right after construction.
            InitializeResultHandler(Reader);
            SetReaderInstance(Reader);
        }
        #endregion

        #endregion

        /// <summary>
        /// Laden der Daten aus der INI-Datei.
        /// </summary>
        public async Task RefreshINIDataTask()
        {
            // Every value is first collected in locals with defaults and copied to the properties
            // only at the end. This way bindings never see a mix of old and half-read data while
            // the reader calls are awaited.
            string? serialNumber = null;

            bool embeddedComputerPresent = false;
            int identityNumber = 0;
            int numberOfAntennaPorts = 0;
            // Four inputs and four outputs are assumed when the configuration INI or its GPIO keys
            // are missing.
            int numberOfInputs = 4;
            int numberOfOutputs = 4;
            bool sjcPresent = false;
            bool aicPresent = false;
            bool tmnPresent = false;
            int mobileType = 0;
            int wlanType = 0;
            int gnssType = 0;
            int hsmType = 0;
            int numberOfLEDs = 0;
            int usbType = 0;
            int mpiType = 0;

            // Filled from the configuration INI and used later only to decide whether the ETSI and
            // Singapore variants are offered.
            var frequencyRanges = new List<FrequencyRangeClass>();

            int tx40MaxPortPower = 0;
            int tx80MaxPortPower = 0;
            int tx160MaxPortPower = 0;
            int tx50MaxPortPower = 0;
            int tx66MaxPortPower = 0;
            int tx133MaxPortPower = 0;
            int? portPowerLimit = null;

            // Eight inputs, each paired with the state and control config IDs of GPIO0 to GPIO7.
            // The list is trimmed to numberOfInputs further down.
            var inputs = new BindableCollection<GPIOInputClass>
            {
                new(0, ConfigId.GPIO0_STATE, ConfigId.GPIO0_CNTL),
                new(1, ConfigId.GPIO1_STATE, ConfigId.GPIO1_CNTL),
                new(2, ConfigId.GPIO2_STATE, ConfigId.GPIO2_CNTL),
                new(3, ConfigId.GPIO3_STATE, ConfigId.GPIO3_CNTL),
                new(4, ConfigId.GPIO4_STATE, ConfigId.GPIO4_CNTL),
                new(5, ConfigId.GPIO5_STATE, ConfigId.GPIO5_CNTL),
                new(6, ConfigId.GPIO6_STATE, ConfigId.GPIO6_CNTL),
                new(7, ConfigId.GPIO7_STATE, ConfigId.GPIO7_CNTL)
            };

            // Outputs 0 to 7 use GPIO8 to GPIO15. The three LED tags are computed as base tag plus
            // index. For example, output 3 uses TAG_IDLE_LED + 3, so those tags must stay
            // consecutive in ConfigId.
            var outputs = new BindableCollection<GPIOOutputClass>
            {
                new(0, ConfigId.GPIO8_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK, ConfigId.TAG_REQ_TBUSYLED_LINK, ConfigId.TAG_IDLE_LED, ConfigId.GPIO8_STATE),
                new(1, ConfigId.GPIO9_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 1, ConfigId.TAG_REQ_TBUSYLED_LINK + 1, ConfigId.TAG_IDLE_LED + 1, ConfigId.GPIO9_STATE),
                new(2, ConfigId.GPIO10_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 2, ConfigId.TAG_REQ_TBUSYLED_LINK + 2, ConfigId.TAG_IDLE_LED + 2, ConfigId.GPIO10_STATE),
                new(3, ConfigId.GPIO11_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 3, ConfigId.TAG_REQ_TBUSYLED_LINK + 3, ConfigId.TAG_IDLE_LED + 3, ConfigId.GPIO11_STATE),
                new(4, ConfigId.GPIO12_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 4, ConfigId.TAG_REQ_TBUSYLED_LINK + 4, ConfigId.TAG_IDLE_LED + 4, ConfigId.GPIO12_STATE),
                new(5, ConfigId.GPIO13_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 5, ConfigId.TAG_REQ_TBUSYLED_LINK + 5, ConfigId.TAG_IDLE_LED + 5, ConfigId.GPIO13_STATE),
                new(6, ConfigId.GPIO14_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 6, ConfigId.TAG_REQ_TBUSYLED_LINK + 6, ConfigId.TAG_IDLE_LED + 6, ConfigId.GPIO14_STATE),
                new(7, ConfigId.GPIO15_CNTL, ConfigId.TAG_REQ_TBUSYLED_NOLINK + 7, ConfigId.TAG_REQ_TBUSYLED_LINK + 7, ConfigId.TAG_IDLE_LED + 7, ConfigId.GPIO15_STATE)
            };

            // Start empty and stay empty when the matching reader call fails.
            BindableCollection<AntennaPortClass> antennaPorts = [];
            BindableCollection<CommunicationProfileClass> communicationProfiles = [];
            BindableCollection<CommunicationStandardClass> communicationStandards = [];
            BindableCollection<AllowedFeatureClass> allowedFeatures = [];

            // Hole den INI-Dateiinhalt von der Firmware.
            ResultClass<StructReaderCustomCommand>? resultReaderCustomCommand = await ReaderCustomCommandTask(16161).ConfigureAwait(false);

            // A null result, a reader error or a timeout skips the whole configuration block and
            // leaves the defaults above in place.
            if (resultReaderCustomCommand is not null && resultReaderCustomCommand.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS && !resultReaderCustomCommand.Timeout)
            {
                var iniFileRaw = resultReaderCustomCommand.ResultData.Data;

                if (iniFileRaw is not null && iniFileRaw.Length > 0)
                {
                    // The using declaration disposes the parser at the end of this block.
                    using var iniParser = new INIParser(iniFileRaw);

                    // The type number is read and discarded; it sets no property here.
                    _ = iniParser.ReadString("global", "ReaderTypeNumber");

                    serialNumber = iniParser.ReadString("global", "ReaderSerialNumber");
                    // A missing key counts as zero, so the flag is true only for a value above
                    // zero.
                    embeddedComputerPresent = (iniParser.ReadInteger("global", "EmbeddedComputerPresent") ?? 0) > 0;

                    // The ?? fallback keeps the default when the key is absent; for example, a
                    // missing IdentityNumber leaves 0.
                    identityNumber = iniParser.ReadInteger("IdentityNumber", "IdentityNumber") ?? identityNumber;

                    numberOfAntennaPorts = iniParser.ReadInteger("AntennaPorts", "NumberOfAntennaPorts") ?? numberOfAntennaPorts;

                    numberOfInputs = iniParser.ReadInteger("GPIO", "NumberOfGPIs") ?? numberOfInputs;
                    numberOfOutputs = iniParser.ReadInteger("GPIO", "NumberOfGPOs") ?? numberOfOutputs;

                    // Comparing a null int? with > yields false, so a missing key counts as not
                    // present. Either key being above zero is enough.
                    sjcPresent = (iniParser.ReadInteger("RFTuning", "SJCPresent") > 0) || (iniParser.ReadInteger("RFTuning", "SJCInternalPresent") > 0);
                    aicPresent = (iniParser.ReadInteger("RFTuning", "AICPresent") ?? 0) > 0;
                    tmnPresent = (iniParser.ReadInteger("RFTuning", "TMNPresent") ?? 0) > 0;

                    int? numberOfFrequencyRanges = iniParser.ReadInteger("FrequencySupport", "NumberOfFrequencyRanges");
                    // When NumberOfFrequencyRanges is missing, the comparison with null is false
                    // and no range is read. For a count of 2, the loop reads Range1StartFrequency,
                    // Range1StopFrequency, Range2StartFrequency and Range2StopFrequency.
                    for (int i = 1; i <= numberOfFrequencyRanges; i++)
                    {
                        int? start = iniParser.ReadInteger("FrequencySupport", string.Format("Range{0}StartFrequency", i));
                        // A range is added only when both its start and its stop are present. A
                        // half-defined range is skipped without shifting the numbering of later
                        // ranges.
                        if (start is not null)
                        {
                            int? stop = iniParser.ReadInteger("FrequencySupport", string.Format("Range{0}StopFrequency", i));
                            if (stop is not null)
                            {
                                frequencyRanges.Add(new FrequencyRangeClass(start.Value, stop.Value));
                            }
                        }
                    }

                    // Tx40k
                    int? tx40NumberOfListEntries = iniParser.ReadInteger("Tx40k", "NumberOfListEntries");
                    if (tx40NumberOfListEntries is not null)
                    {
                        // Only the last entry is read: with NumberOfListEntries = 3 the key is
                        // Entry3MaxPortPower. A missing entry gives 0, and the other Tx sections
                        // below follow the same pattern.
                        tx40MaxPortPower = iniParser.ReadInteger("Tx40k", string.Format("Entry{0}MaxPortPower", tx40NumberOfListEntries.Value)) ?? 0;
                    }

                    // Tx80k
                    int? tx80NumberOfListEntries = iniParser.ReadInteger("Tx80k", "NumberOfListEntries");
                    if (tx80NumberOfListEntries is not null)
                    {
                        tx80MaxPortPower = iniParser.ReadInteger("Tx80k", string.Format("Entry{0}MaxPortPower", tx80NumberOfListEntries.Value)) ?? 0;
                    }

                    // Tx160k
                    int? tx160NumberOfListEntries = iniParser.ReadInteger("Tx160k", "NumberOfListEntries");
                    if (tx160NumberOfListEntries is not null)
                    {
                        tx160MaxPortPower = iniParser.ReadInteger("Tx160k", string.Format("Entry{0}MaxPortPower", tx160NumberOfListEntries.Value)) ?? 0;
                    }

                    // Tx50k
                    int? tx50NumberOfListEntries = iniParser.ReadInteger("Tx50k", "NumberOfListEntries");
                    if (tx50NumberOfListEntries is not null)
                    {
                        tx50MaxPortPower = iniParser.ReadInteger("Tx50k", string.Format("Entry{0}MaxPortPower", tx50NumberOfListEntries.Value)) ?? 0;
                    }

                    // Tx66k
                    int? tx66NumberOfListEntries = iniParser.ReadInteger("Tx66k", "NumberOfListEntries");
                    if (tx66NumberOfListEntries is not null)
                    {
                        tx66MaxPortPower = iniParser.ReadInteger("Tx66k", string.Format("Entry{0}MaxPortPower", tx66NumberOfListEntries.Value)) ?? 0;
                    }

                    // Tx133k
                    int? tx133NumberOfListEntries = iniParser.ReadInteger("Tx133k", "NumberOfListEntries");
                    if (tx133NumberOfListEntries is not null)
                    {
                        tx133MaxPortPower = iniParser.ReadInteger("Tx133k", string.Format("Entry{0}MaxPortPower", tx133NumberOfListEntries.Value)) ?? 0;
                    }

                    // Runs from 1 to the configuration port count, and each port reads its own
                    // section; port 2, for example, reads AntennaPort2.
                    for (int i = 1; i <= numberOfAntennaPorts; i++)
                    {
                        int? kraiId = iniParser.ReadInteger(string.Format("AntennaPort{0}", i), "KRAIId");
                        int? maxPortPower = iniParser.ReadInteger(string.Format("AntennaPort{0}", i), "MaxPortPower");
                        int? cableLoss = iniParser.ReadInteger(string.Format("AntennaPort{0}", i), "CableLoss");
                        int? antennaGain = iniParser.ReadInteger(string.Format("AntennaPort{0}", i), "AntennaGain");

                        antennaPorts.Add(new AntennaPortClass(i)
                        {
                            KRAIID = kraiId,
                            MaxPortPower = maxPortPower,
                            CableLoss = cableLoss,
                            AntennaGain = antennaGain
                        });
                    }

                    // Each type keeps its default of 0 when its section or key is absent.
                    mobileType = iniParser.ReadInteger("Mobile", "Type") ?? mobileType;
                    wlanType = iniParser.ReadInteger("WLAN", "Type") ?? wlanType;
                    gnssType = iniParser.ReadInteger("GNSS", "Type") ?? gnssType;
                    hsmType = iniParser.ReadInteger("HSM", "Type") ?? hsmType;
                    numberOfLEDs = iniParser.ReadInteger("LED", "NumberOfLEDs") ?? numberOfLEDs;
                    usbType = iniParser.ReadInteger("USB", "Type") ?? usbType;
                    mpiType = iniParser.ReadInteger("MPI", "Type") ?? mpiType;
                }
            }

            // Prüfung vom LicenseKey => überschreibt entsprechende Werte vom Reader
            ResultClass<StructGetLicenseKey>? resultLicenseKeyTask = await GetLicenseKeyTask().ConfigureAwait(false);

            // Without a readable license key, no standards or features are added, the power limit
            // stays null and the configuration port count is kept.
            if (resultLicenseKeyTask is not null && resultLicenseKeyTask.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS && !resultLicenseKeyTask.Timeout)
            {
                string? licenseKey = resultLicenseKeyTask.ResultData.LicenseKey;
                using var iniParser = new INIParser(licenseKey);

                // The license value replaces the configuration count when present.
                numberOfAntennaPorts = iniParser.ReadInteger("AntennaPorts", "NumberOfAntennaPorts") ?? numberOfAntennaPorts;

                // Drops ports beyond the new count; for example, 4 configured ports and a license
                // count of 2 keep ports 1 and 2. A larger license count adds no entries, because
                // the list is only trimmed.
                antennaPorts.RemoveRange([.. antennaPorts.Skip(numberOfAntennaPorts)]);

                // Assigned unconditionally, so a missing key leaves the limit null.
                portPowerLimit = iniParser.ReadInteger("AntennaPorts", "PortPowerLimit");

                // Each standard is added when its key in the communication standards section is
                // above zero. Some keys add two standards, such as a low and a high variant.
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringAustralia) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardAustralia);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringBrazil) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardBrazil);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringChina) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardChina);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringEN302208) ?? 0) > 0)
                {
                    // ETSI and its UB variant are added only if a frequency range from the
                    // configuration INI covers them. Without that INI, neither is offered even
                    // when licensed.
                    if (frequencyRanges.Any(c => c.IsInRange(CommunicationStandardClass.CommunicationStandardETSI)))
                    {
                        communicationStandards.Add(CommunicationStandardClass.CommunicationStandardETSI);
                    }

                    if (frequencyRanges.Any(c => c.IsInRange(CommunicationStandardClass.CommunicationStandardETSIUB)))
                    {
                        communicationStandards.Add(CommunicationStandardClass.CommunicationStandardETSIUB);
                    }
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringFCC) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardFCC);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSpecial) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardSpecial);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringGuatemala) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardGuatemalaLow);
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardGuatemalaHigh);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringIndonesia) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardIndonesia);
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardIndonesiaLowPower);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringJapan) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardJapan);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringMalaysia) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardMalaysia);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringPeru) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardPeru);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSingapore) ?? 0) > 0)
                {
                    // Same rule as for ETSI: each Singapore variant needs a covering frequency
                    // range from the configuration INI.
                    if (frequencyRanges.Any(c => c.IsInRange(CommunicationStandardClass.CommunicationStandardSingaporeHigh)))
                    {
                        communicationStandards.Add(CommunicationStandardClass.CommunicationStandardSingaporeHigh);
                    }

                    if (frequencyRanges.Any(c => c.IsInRange(CommunicationStandardClass.CommunicationStandardSingaporeLow)))
                    {
                        communicationStandards.Add(CommunicationStandardClass.CommunicationStandardSingaporeLow);
                    }
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSouthKorea) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardSouthKorea);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringThailand) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardThailand);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringVietnam) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardVietnam);
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardVietnamTolling);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringPhilippines) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardPhilippines);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringElSalvador) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardElSalvador);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringParaguay) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardParaguay);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringHongKong) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardHongKong);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSouthAfrica) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardSouthAfrica);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringMorocco) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardMoroccoLowPower);
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardMoroccoHighPower);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringIndia) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardIndia);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringArgentina) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardArgentina);
                }
                if ((iniParser.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringColombia) ?? 0) > 0)
                {
                    communicationStandards.Add(CommunicationStandardClass.CommunicationStandardColombia);
                }

                // Flags each standard whose minimum firmware is above FirmwareVersion. The
                // comparison uses whatever FirmwareVersion holds at the moment this runs.
                communicationStandards.Apply(c => c.FirmwareWarning = FirmwareVersion < c.MinFirmwareVersion);

                // Takes every catalog entry in AllowedFeatureClass.AllowedFeatures whose Section
                // and Key value in the license is above zero. Missing keys count as zero, so
                // unlisted features are not allowed.
                foreach (var allowedFeature in AllowedFeatureClass.AllowedFeatures.Where(availableAllowedFeature =>
                {
                    int? check = iniParser.ReadInteger(availableAllowedFeature.Section, availableAllowedFeature.Key);
                    return (check ?? 0) > 0;
                }))
                {
                    allowedFeatures.Add(allowedFeature);
                }
            }

            // Alles was aus der globalen.ini geladen worden ist, überschreibt alles was aus den anderen änderbaren INI-Dateien geladen worden ist,
            // sofern die globale.ini geändert wurde.
            // Hole den INI-Dateiinhalt von der Firmware.
            resultReaderCustomCommand = await ReaderCustomCommandTask(16167).ConfigureAwait(false);

            // The second INI can only narrow what was gathered before: it lowers the port count
            // and power limit and removes standards and features, but never adds any.
            if (resultReaderCustomCommand is not null && resultReaderCustomCommand.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS && !resultReaderCustomCommand.Timeout)
            {
                var iniFileRaw = resultReaderCustomCommand.ResultData.Data;

                // Accepted only when the first byte is 0 and at least one more byte follows. That
                // leading byte is stripped before parsing.
                if (iniFileRaw is not null && iniFileRaw.Length > 0 && iniFileRaw[0] == 0 && iniFileRaw.Length > 1)
                {
                    using var iniParserCustomCommand = new INIParser([.. iniFileRaw.Skip(1)]);

                    int? numberOfAntennaPortsCustomCommand = iniParserCustomCommand.ReadInteger("AntennaPorts", "NumberOfAntennaPorts");
                    if (numberOfAntennaPortsCustomCommand is not null)
                    {
                        // Only a smaller count applies; for example, a license count of 4 and a
                        // custom count of 2 give 2, while a custom 6 leaves 4.
                        if (numberOfAntennaPortsCustomCommand.Value < numberOfAntennaPorts)
                        {
                            numberOfAntennaPorts = numberOfAntennaPortsCustomCommand.Value;
                            antennaPorts.RemoveRange([.. antennaPorts.Skip(numberOfAntennaPorts)]);
                        }
                    }

                    int? portPowerLimitCustomCommand = iniParserCustomCommand.ReadInteger("AntennaPorts", "PortPowerLimit");
                    if (portPowerLimitCustomCommand is not null)
                    {
                        // Comparing with a null portPowerLimit yields false, so this only lowers
                        // an existing limit: 30 and 27 give 27, while 33 keeps 30.
                        if (portPowerLimitCustomCommand.Value < portPowerLimit)
                        {
                            portPowerLimit = portPowerLimitCustomCommand.Value;
                        }
                    }

                    // The StringStar value is the default for every standard key below, and it
                    // defaults to 1 itself. A standard is removed when its own key, or the
                    // StringStar default when that key is missing, equals 0. With StringStar = 0
                    // and only the FCC key set to 1, every standard except FCC is removed.
                    int australia = iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringStar) ?? 1;
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringAustralia) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardAustralia);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringBrazil) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardBrazil);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringChina) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardChina);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringEN302208) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardETSI);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringFCC) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardFCC);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSpecial) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardSpecial);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringGuatemala) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardGuatemalaLow);
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardGuatemalaHigh);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringIndonesia) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardIndonesia);
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardIndonesiaLowPower);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringJapan) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardJapan);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringMalaysia) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardMalaysia);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringPeru) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardPeru);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSingapore) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardSingaporeHigh);
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardSingaporeLow);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSouthKorea) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardSouthKorea);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringThailand) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardThailand);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringVietnam) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardVietnam);
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardVietnamTolling);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringPhilippines) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardPhilippines);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringElSalvador) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardElSalvador);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringParaguay) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardParaguay);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringHongKong) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardHongKong);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringSouthAfrica) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardSouthAfrica);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringMorocco) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardMoroccoLowPower);
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardMoroccoHighPower);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringIndia) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardIndia);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringArgentina) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardArgentina);
                    }
                    if ((iniParserCustomCommand.ReadInteger(CommunicationStandardClass.StringCommunicationStandards, CommunicationStandardClass.StringColombia) ?? australia) == 0)
                    {
                        _ = communicationStandards.Remove(CommunicationStandardClass.CommunicationStandardColombia);
                    }

                    // Unlike the standards, features have no StringStar default: a feature is
                    // removed only when its key is present and equals 0.
                    foreach (var allowedFeature in AllowedFeatureClass.AllowedFeatures.Where(availableAllowedFeature =>
                    {
                        int? check = iniParserCustomCommand.ReadInteger(availableAllowedFeature.Section, availableAllowedFeature.Key);
                        return check is not null && check.Value == 0;
                    }))
                    {
                        _ = allowedFeatures.Remove(allowedFeature);
                    }
                }
            }

            // Runs whether or not the earlier reads succeeded; a failed call leaves the profile
            // list empty.
            ResultClass<StructGetProfileList>? resultGetProfileList = await GetProfileListTask().ConfigureAwait(false);

            if (resultGetProfileList is not null && resultGetProfileList.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS && !resultGetProfileList.Timeout)
            {
                var profileList = resultGetProfileList.ResultData.ProfileList;

                // Sorted by profile number, and each entry is built with true as the third
                // constructor argument.
                communicationProfiles.AddRange
                (
                    profileList
                        .OrderBy(c => c.ubProfile)
                        .Select(c => new CommunicationProfileClass(c.ubProfile, c.sDescription, true))
                );
            }

            // Trims the eight prepared entries to the reported count; for example, 2 inputs keep
            // indices 0 and 1, and a count of eight or more leaves all eight.
            if (numberOfInputs < inputs.Count)
            {
                inputs.RemoveRange([.. inputs.Skip(numberOfInputs)]);
            }

            if (numberOfOutputs < outputs.Count)
            {
                outputs.RemoveRange([.. outputs.Skip(numberOfOutputs)]);
            }

            // All properties are assigned together after every reader call has finished. The
            // collections are replaced rather than updated, so each raises a single change
            // notification.
            NumberOfAntennaPorts = numberOfAntennaPorts;
            SerialNumber = serialNumber;
            EmbeddedComputerPresent = embeddedComputerPresent;
            IdentityNumber = identityNumber;

            NumberOfInputs = numberOfInputs;
            NumberOfOutputs = numberOfOutputs;
            Inputs = inputs;
            Outputs = outputs;
            SJCPresent = sjcPresent;
            AICPresent = aicPresent;
            TMNPresent = tmnPresent;
            MobileType = mobileType;
            WLANType = wlanType;
            GNSSType = gnssType;
            HSMType = hsmType;
            NumberOfLEDs = numberOfLEDs;
            USBType = usbType;
            MPIType = mpiType;

            Tx40MaxPortPower = tx40MaxPortPower;
            Tx80MaxPortPower = tx80MaxPortPower;
            Tx160MaxPortPower = tx160MaxPortPower;
            Tx50MaxPortPower = tx50MaxPortPower;
            Tx66MaxPortPower = tx66MaxPortPower;
            Tx133MaxPortPower = tx133MaxPortPower;
            PortPowerLimit = portPowerLimit;

            AntennaPorts = antennaPorts;
            CommunicationProfiles = communicationProfiles;
            CommunicationStandards = communicationStandards;
            AllowedFeatures = allowedFeatures;

            // Published only after every property holds its new value, so FeatureCheck handlers
            // read the refreshed data.
            await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(EnumMessageType.FeatureCheck)).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a success flag, the extended flag and a message. The success flag is true only
        /// for a success code without a timeout, and the extended flag stays EXTFLAG_NONE
        /// otherwise.
        /// </summary>
        public async Task<(bool, tExtendedResultFlagMask, string)> GetExtendedResultFlag()
        {
            var ok = false;
            tExtendedResultFlagMask extendedResultFlag = tExtendedResultFlagMask.EXTFLAG_NONE;
            string result;

            var resultTask = await GetExtendedResultFlagTask().ConfigureAwait(false);
            // The message names the method and reports success, a timeout or the translated reader
            // error code.
            if (resultTask.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS)
            {
                if (!resultTask.Timeout)
                {
                    ok = true;
                    extendedResultFlag = resultTask.ResultData.ExtendedResultFlag;
                    result = $"{nameof(GetExtendedResultFlag)}: {Resources.Successful}";
                }
                else
                {
                    result = $"{nameof(GetExtendedResultFlag)}: {Resources.Timeout}";
                }
            }
            else
            {
                result = $"{nameof(GetExtendedResultFlag)}: {TranslateReaderErrorCode.Translate(resultTask.ReaderErrorCode)}";
            }

            return (ok, extendedResultFlag, result);
        }

        /// <summary>
        /// Success requires three checks in order: a success error code, no timeout, and then a
        /// result flag equal to RRU4ERR_OK. Each failure gives its own message, which includes the
        /// mask that was passed in.
        /// </summary>
        public async Task<(bool, string)> SetExtendedResultFlag(tExtendedResultFlagMask extendedResultFlagMask)
        {
            bool ok = false;
            string result;

            var resultTask = await SetExtendedResultFlagTask(extendedResultFlagMask).ConfigureAwait(false);
            if (resultTask.ReaderErrorCode == tReaderErrorCode.RRU4ERR_SUCCESS)
            {
                if (!resultTask.Timeout)
                {
                    if (resultTask.ResultData.ResultFlag == tResultFlag.RRU4ERR_OK)
                    {
                        ok = true;
                        result = $"{nameof(SetExtendedResultFlag)}({extendedResultFlagMask}): {Resources.Successful}";
                    }
                    else
                    {
                        result = $"{nameof(SetExtendedResultFlag)}({extendedResultFlagMask}): {TranslateResultFlag.Translate(resultTask.ResultData.ResultFlag)}";
                    }
                }
                else
                {
                    result = $"{nameof(SetExtendedResultFlag)}({extendedResultFlagMask}): {Resources.Timeout}";
                }
            }
            else
            {
                result = $"{nameof(SetExtendedResultFlag)}({extendedResultFlagMask}): {TranslateReaderErrorCode.Translate(resultTask.ReaderErrorCode)}";
            }

            return (ok, result);
        }

        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            // Only LicenseKeyChangedInternal is handled; all other message types are ignored.
            if (caliburnMessage.MessageType == EnumMessageType.LicenseKeyChangedInternal)
            {
                // Refreshes first, so subscribers of the following LicenseKeyChanged message see
                // data computed with the new license key. The token reaches only the publish call,
                // not the refresh.
                await RefreshINIDataTask().ConfigureAwait(false);
                await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(EnumMessageType.LicenseKeyChanged), cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
