/*
 * Backs the tabbed access manager screen. Choosing a tab index loads that tab's records through
 * the ...Task helpers into bindable list properties. The currently selected record of each kind
 * drives Caliburn.Micro Can-guards that enable or disable the edit and delete actions. Tag user
 * groups are shown through an ICollectionView that a name search filters. The log tab's date range
 * is filled in on its first visit, and a UTC toggle converts the shown timestamps in place. The
 * version read from the device decides which settings the About tab queries, and a database
 * restore reloads the stored settings afterwards.
 */
using Caliburn.Micro;
using MahApps.Metro.IconPacks;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    [Export(typeof(AppAccessManagerViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, global::Caliburn.Micro.IHandle<CaliburnMessageClass>
    {

        private global::Caliburn.Micro.IEventAggregator _eventAggregator;
        private Interfaces.IDialogManager _dialogManager;
        private Globals.ApplicationSettings _applicationSettings;
        /// <summary>
        /// Holds the value shown on the About tab; it stays null until GetSQLiteVersionTask or its
        /// callers set SQLiteVersion.
        /// </summary>
        private string? _sqliteVersion = null;
        /// <summary>
        /// DateTime.MinValue marks "not read yet"; ShowTimeInUTC converts whatever value is stored
        /// here.
        /// </summary>
        private DateTime _sqliteDateTime = DateTime.MinValue;
        private bool _showTimeInUTC = false;
        /// <summary>
        /// Starts at -1 so that selecting tab 0 counts as a change in Set and triggers
        /// SelectedIndexChanged.
        /// </summary>
        private int _selectedIndex = -1;
        private int _schemaVersion;
        /// <summary>
        /// The log range fields keep DateTime.MinValue until the log tab is first opened, and
        /// SelectedIndexChanged tests for that value to decide whether to seed defaults.
        /// </summary>
        private DateTime _logFromDate = DateTime.MinValue;
        private DateTime _logToDate = DateTime.MinValue;
        private TimeSpan _logFromTime = TimeSpan.Zero;
        private TimeSpan _logToTime = TimeSpan.Zero;
        /// <summary>
        /// Nullable, so the log switch can be left undetermined until a value has been read.
        /// </summary>
        private bool? _logEnabled = null;
        private uint _logDelay;
        private LogDelayModeClass _logDelayMode = LogDelayModeClass.LogDelayModeAfterTime;
        private uint _heartbeat;
        private TagUserGroupClass? _tagUserGroup = null;
        private UserGroupClass? _userGroup = null;
        private OutputClass? _output = null;
        private ReadPointUserGroupOutputClass? _readPointUserGroupOutput = null;
        private InputClass? _input = null;
        private ReadPointInputClass? _readPointInput = null;
        private ReadPointClass? _readPoint = null;
        private ReadPointAntennaClass? _readPointAntenna = null;
        private List<TagUserGroupClass>? _tagUserGroups = null;
        private List<UserGroupClass>? _userGroups = null;
        private List<OutputClass>? _outputs = null;
        private List<ReadPointUserGroupOutputClass>? _readPointUserGroupOutputs = null;
        private List<InputClass>? _inputs = null;
        private List<ReadPointInputClass>? _readPointInputs = null;
        private List<ReadPointClass>? _readPoints = null;
        private List<ReadPointAntennaClass>? _readPointAntennas = null;
        private List<LogClass>? _logs = null;
        private List<GPIOCardClass>? _gpioCardsInput = null;
        private List<GPIOCardClass>? _gpioCardsOutput = null;
        private Glow.State.GlowState _backupDBGlowState;
        private Glow.State.GlowState _restoreDBGlowState;
        private Glow.State.GlowState _addTagUserGroupGlowState;
        private Glow.State.GlowState _deleteTagUserGroupGlowState;
        private Glow.State.GlowState _refreshTagUserGroupGlowState;
        private Glow.State.GlowState _editTagUserGroupGlowState;
        private Glow.State.GlowState _importTagUserGroupFromCSVGlowState;
        private Glow.State.GlowState _importTagUserGroupFromXMLGlowState;
        private Glow.State.GlowState _exportTagUserGroupToCSVGlowState;
        private Glow.State.GlowState _exportTagUserGroupToXMLGlowState;
        private Glow.State.GlowState _addUserGroupGlowState;
        private Glow.State.GlowState _deleteUserGroupGlowState;
        private Glow.State.GlowState _refreshUserGroupGlowState;
        private Glow.State.GlowState _editUserGroupGlowState;
        private Glow.State.GlowState _addOutputGlowState;
        private Glow.State.GlowState _deleteOutputGlowState;
        private Glow.State.GlowState _refreshOutputGlowState;
        private Glow.State.GlowState _editOutputGlowState;
        private Glow.State.GlowState _addReadPointUserGroupOutputGlowState;
        private Glow.State.GlowState _deleteReadPointUserGroupOutputGlowState;
        private Glow.State.GlowState _refreshReadPointUserGroupOutputGlowState;
        private Glow.State.GlowState _editReadPointUserGroupOutputGlowState;
        private Glow.State.GlowState _addInputGlowState;
        private Glow.State.GlowState _deleteInputGlowState;
        private Glow.State.GlowState _refreshInputGlowState;
        private Glow.State.GlowState _editInputGlowState;
        private Glow.State.GlowState _addReadPointInputGlowState;
        private Glow.State.GlowState _deleteReadPointInputGlowState;
        private Glow.State.GlowState _refreshReadPointInputGlowState;
        private Glow.State.GlowState _editReadPointInputGlowState;
        private Glow.State.GlowState _addReadPointGlowState;
        private Glow.State.GlowState _deleteReadPointGlowState;
        private Glow.State.GlowState _refreshReadPointGlowState;
        private Glow.State.GlowState _editReadPointGlowState;
        private Glow.State.GlowState _addReadPointAntennaGlowState;
        private Glow.State.GlowState _deleteReadPointAntennaGlowState;
        private Glow.State.GlowState _refreshReadPointAntennaGlowState;
        private Glow.State.GlowState _editReadPointAntennaGlowState;
        private Glow.State.GlowState _getLogByDateTimeGlowState;
        private Glow.State.GlowState _deleteLogByDateTimeGlowState;
        private Glow.State.GlowState _logSaveToCSVGlowState;
        private Glow.State.GlowState _logSaveToXMLGlowState;
        private Glow.State.GlowState _getLogEnabledGlowState;
        private Glow.State.GlowState _setLogEnabledGlowState;
        private Glow.State.GlowState _getLogDelayGlowState;
        private Glow.State.GlowState _setLogDelayGlowState;
        private Glow.State.GlowState _getLogDelayModeGlowState;
        private Glow.State.GlowState _setLogDelayModeGlowState;
        private Glow.State.GlowState _getHeartbeatGlowState;
        private Glow.State.GlowState _setHeartbeatGlowState;

        /// <summary>
        /// Read by the filter delegates each time they run, so they always match against the
        /// current search text and not a copy taken when the filter was set.
        /// </summary>
        private string? _searchForName = null;
        private ICollectionView? _tagUserGroupsView = null;

        /// <summary>
        /// MEF builds the view model through this constructor, and because of NonShared each import
        /// gets its own instance and therefore its own cached lists and selections.
        /// </summary>
        [ImportingConstructor]
        public AppAccessManagerViewModel(global::Caliburn.Micro.IEventAggregator eventAggregator, Interfaces.IDialogManager dialogManager, Globals.ApplicationSettings applicationSettings, Globals.IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _applicationSettings = applicationSettings;
            GlobalReader = globalReader;
            // AppVersion is get-only, so this single instance is kept and later filled in place by
            // GetAppVersionTask through AppVersion.Set.
            AppVersion = new();
        }

        public Globals.IGlobalReader GlobalReader { get; }
        public string? SQLiteVersion
        {
            get => _sqliteVersion;
            set => Set(ref _sqliteVersion, value);
        }
        public DateTime SQLiteDateTime
        {
            get => _sqliteDateTime;
            set => Set(ref _sqliteDateTime, value);
        }
        public bool ShowTimeInUTC
        {
            get => _showTimeInUTC;
            set
            {
                // The conversions only run when Set reports a real change, so assigning the same
                // value again leaves every timestamp as it is.
                if (Set(ref _showTimeInUTC, value))
                {
                    // Goes through the SQLiteDateTime property so bindings are notified.
                    // ToUniversalTime and ToLocalTime depend on DateTime.Kind: a value that is
                    // already of the target kind comes back unchanged.
                    SQLiteDateTime = _showTimeInUTC ? _sqliteDateTime.ToUniversalTime() : _sqliteDateTime.ToLocalTime();
                    // Changes each LogClass in place through Caliburn's Apply extension. The Logs
                    // list is not replaced, so no PropertyChanged fires for Logs itself.
                    _logs?.Apply(c =>
                    {
                        c.DateTime = _showTimeInUTC ? c.DateTime.ToUniversalTime() : c.DateTime.ToLocalTime();
                    });
                }
            }
        }
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (Set(ref _selectedIndex, value))
                {
                    // The returned Task is not awaited, so the setter returns at the first await
                    // inside SelectedIndexChanged and loading carries on in the background while
                    // IsBusy is true.
                    SelectedIndexChanged(_selectedIndex);
                }
            }
        }
        private async Task SelectedIndexChanged(int newSelectedIndex)
        {
            // Nothing is loaded unless IsAlive is true, and in that case IsBusy is never set
            // either.
            if (IsAlive == true)
            {
                IsBusy = true;

                // The case numbers are tab positions: 0 About, 1 user groups, 2 read points, 3
                // antennas, 4 inputs, 5 read point inputs, 6 outputs, 7 read point user group
                // outputs, 8 tag user groups, 9 log.
                switch (newSelectedIndex)
                {
                    case 0: // About
                        await GetSQLiteVersionTask();
                        // Each group of settings is only requested when the AppVersion flag that
                        // guards it is set, so an older app is never asked for a setting its flag
                        // excludes.
                        if (AppVersion.GreaterEqual_1_4_0)
                        {
                            await GetSQLiteDateTimeTask();
                            await GetLogEnabledTask();
                        }
                        if (AppVersion.GreaterEqual_1_7_0)
                        {
                            await GetLogDelayTask();
                            await GetLogDelayModeTask();
                        }
                        if (AppVersion.GreaterEqual_1_8_0)
                        {
                            await GetHeartbeatTask();
                        }
                        if (AppVersion.Greater_1_8_0)
                        {
                            await GetHardwareKeyTask();
                            await GetLicenseKeyTask();
                        }
                        break;
                    case 1: // UserGroup
                        UserGroups = await RefreshUserGroupsTask();
                        break;
                    case 2: // Read point
                        ReadPoints = await RefreshReadPointsTask();
                        break;
                    case 3: // Read point antenna
                        ReadPointAntennas = await RefreshReadPointAntennaTask();
                        break;
                    case 4: // Input
                        Inputs = await RefreshInputsTask();
                        break;
                    case 5: // Read point input
                        ReadPointInputs = await RefreshReadPointInputTask();
                        break;
                    case 6: // Output
                        Outputs = await RefreshOutputsTask();
                        break;
                    // The three parent lists are loaded first, and in this order, because
                    // RefreshReadPointUserGroupOutputTask takes them as arguments.
                    case 7: // Read point user group output
                        ReadPoints = await RefreshReadPointsTask();
                        UserGroups = await RefreshUserGroupsTask();
                        Outputs = await RefreshOutputsTask();
                        ReadPointUserGroupOutputs = await RefreshReadPointUserGroupOutputTask(ReadPoints, UserGroups, Outputs);
                        break;
                    // User groups come first because RefreshTagUserGroupsTask takes them as its
                    // argument.
                    case 8: // Tag user group
                        UserGroups = await RefreshUserGroupsTask();
                        TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);
                        break;
                    case 9: // Log
                        ///////////////////////
                        // From date + time: //
                        ///////////////////////
                        if (_logFromDate == DateTime.MinValue)
                        {
                            // The start becomes midnight of the previous day. Together with the
                            // end set below, this covers yesterday and today, 48 hours in all.
                            LogFromDate = (DateTime.Now.Date - TimeSpan.FromDays(1));
                            LogFromTime = TimeSpan.Zero;
                        }

                        /////////////////////
                        // To date + time: //
                        /////////////////////
                        if (_logToDate == DateTime.MinValue)
                        {
                            // Midnight at the start of tomorrow, so every entry logged so far
                            // today falls inside the range.
                            LogToDate = (DateTime.Now.Date + TimeSpan.FromDays(1));
                            LogToTime = TimeSpan.Zero;
                        }
                        break;
                }

                IsBusy = false;
            }
        }

        public string? SearchForName
        {
            get => _searchForName;
            set
            {
                // Set returns true only on a real change. A null view means no tag user group list
                // has been loaded yet, and in that case the text is only stored; the TagUserGroups
                // setter applies it later.
                if (Set(ref _searchForName, value) && TagUserGroupsView != null)
                {
                    if (_searchForName?.Length > 0)
                    {
                        // Matches case-insensitively by lower-casing both sides. With the search
                        // "ab", the name "Lab" matches and "xyz" does not. Items whose Name is
                        // null never match, because the chain yields null and the comparison with
                        // true fails.
                        TagUserGroupsView.Filter = delegate (object c) { return (c as TagUserGroupClass)?.Name?.ToLower()?.Contains(_searchForName.ToLower()) == true; };
                        return;
                    }
                    // An empty or null search removes the filter, so every item shows again.
                    TagUserGroupsView.Filter = null;
                }
            }
        }
        public ICollectionView? TagUserGroupsView
        {
            get => _tagUserGroupsView;
            set => Set(ref _tagUserGroupsView, value);
        }

        public List<TagUserGroupClass>? TagUserGroups
        {
            get => _tagUserGroups;
            set
            {
                if (Set(ref _tagUserGroups, value))
                {
                    // GetDefaultView hands back a new view for each new list instance, and that
                    // view carries no filter. Because of this, the search filter has to be applied
                    // again below after every reload.
                    TagUserGroupsView = _tagUserGroups == null ? null : CollectionViewSource.GetDefaultView(_tagUserGroups);
                    if (TagUserGroupsView != null)
                    {
                        // The same filter as in SearchForName, applied to the new view, so a
                        // reload keeps the active search.
                        if (_searchForName?.Length > 0)
                        {
                            TagUserGroupsView.Filter = delegate (object c) { return (c as TagUserGroupClass)?.Name?.ToLower()?.Contains(_searchForName.ToLower()) == true; };
                            return;
                        }
                        TagUserGroupsView.Filter = null;
                        return;
                    }
                }
            }
        }

        public List<UserGroupClass>? UserGroups
        {
            get => _userGroups;
            set => Set(ref _userGroups, value);
        }
        public List<OutputClass>? Outputs
        {
            get => _outputs;
            set => Set(ref _outputs, value);
        }
        public List<ReadPointUserGroupOutputClass>? ReadPointUserGroupOutputs
        {
            get => _readPointUserGroupOutputs;
            set => Set(ref _readPointUserGroupOutputs, value);
        }
        public List<InputClass>? Inputs
        {
            get => _inputs;
            set => Set(ref _inputs, value);
        }
        public List<ReadPointInputClass>? ReadPointInputs
        {
            get => _readPointInputs;
            set => Set(ref _readPointInputs, value);
        }
        public List<ReadPointClass>? ReadPoints
        {
            get => _readPoints;
            set => Set(ref _readPoints, value);
        }
        public List<ReadPointAntennaClass>? ReadPointAntennas
        {
            get => _readPointAntennas;
            set => Set(ref _readPointAntennas, value);
        }
        public TagUserGroupClass? TagUserGroup
        {
            get => _tagUserGroup;
            set
            {
                // Raising the change for both guards lets Caliburn re-evaluate whether the edit
                // and delete actions are enabled each time the selection changes.
                if (Set(ref _tagUserGroup, value))
                {
                    NotifyOfPropertyChange(() => CanEditTagUserGroup);
                    NotifyOfPropertyChange(() => CanDeleteTagUserGroup);
                }
            }
        }
        /// <summary>
        /// By Caliburn's naming convention this guards DeleteTagUserGroup, which relies on it when
        /// it dereferences _tagUserGroup with the null-forgiving operator.
        /// </summary>
        public bool CanDeleteTagUserGroup
        {
            get => _tagUserGroup is not null;
        }
        public UserGroupClass? UserGroup
        {
            get => _userGroup;
            set
            {
                if (Set(ref _userGroup, value))
                {
                    NotifyOfPropertyChange(() => CanEditUserGroup);
                    NotifyOfPropertyChange(() => CanDeleteUserGroup);
                }
            }
        }

        public OutputClass? Output
        {
            get => _output;
            set
            {
                if (Set(ref _output, value))
                {
                    NotifyOfPropertyChange(() => CanEditOutput);
                    NotifyOfPropertyChange(() => CanDeleteOutput);
                }
            }
        }

        public ReadPointUserGroupOutputClass? ReadPointUserGroupOutput
        {
            get => _readPointUserGroupOutput;
            set
            {
                if (Set(ref _readPointUserGroupOutput, value))
                {
                    NotifyOfPropertyChange(() => CanEditReadPointUserGroupOutput);
                    NotifyOfPropertyChange(() => CanDeleteReadPointUserGroupOutput);
                }
            }
        }

        public InputClass? Input
        {
            get => _input;
            set
            {
                if (Set(ref _input, value))
                {
                    NotifyOfPropertyChange(() => CanEditInput);
                    NotifyOfPropertyChange(() => CanDeleteInput);
                }
            }
        }
        public ReadPointInputClass? ReadPointInput
        {
            get => _readPointInput;
            set
            {
                if (Set(ref _readPointInput, value))
                {
                    NotifyOfPropertyChange(() => CanEditReadPointInput);
                    NotifyOfPropertyChange(() => CanDeleteReadPointInput);
                }
            }
        }

        public ReadPointClass? ReadPoint
        {
            get => _readPoint;
            set
            {
                if (Set(ref _readPoint, value))
                {
                    NotifyOfPropertyChange(() => CanEditReadPoint);
                    NotifyOfPropertyChange(() => CanDeleteReadPoint);
                }
            }
        }

        public ReadPointAntennaClass? ReadPointAntenna
        {
            get => _readPointAntenna;
            set
            {
                if (Set(ref _readPointAntenna, value))
                {
                    NotifyOfPropertyChange(() => CanEditReadPointAntenna);
                    NotifyOfPropertyChange(() => CanDeleteReadPointAntenna);
                }
            }
        }

        public List<GPIOCardClass>? GPIOCardsInput
        {
            get => _gpioCardsInput;
            set => Set(ref _gpioCardsInput, value);
        }
        public List<GPIOCardClass>? GPIOCardsOutput
        {
            get => _gpioCardsOutput;
            set => Set(ref _gpioCardsOutput, value);
        }
        public List<LogClass>? Logs
        {
            get => _logs;
            set => Set(ref _logs, value);
        }
        /// <summary>
        /// The backing field is not nullable, so a cleared date picker is replaced with a fixed
        /// fallback date. Either log action guard is re-evaluated after any part of the range
        /// changes.
        /// </summary>
        public DateTime? LogFromDate
        {
            get => _logFromDate;
            set
            {
                if (Set(ref _logFromDate, value ?? new DateTime(1970, 1, 1)))
                {
                    NotifyOfPropertyChange(() => CanGetLogByDateTime);
                    NotifyOfPropertyChange(() => CanDeleteLogByDateTime);
                }
            }
        }
        public DateTime? LogToDate
        {
            get => _logToDate;
            set
            {
                if (Set(ref _logToDate, value ?? new DateTime(1970, 1, 1)))
                {
                    NotifyOfPropertyChange(() => CanGetLogByDateTime);
                    NotifyOfPropertyChange(() => CanDeleteLogByDateTime);
                }
            }
        }
        /// <summary>
        /// A cleared time field becomes midnight (TimeSpan.Zero).
        /// </summary>
        public TimeSpan? LogFromTime
        {
            get => _logFromTime;
            set
            {
                if (Set(ref _logFromTime, value ?? TimeSpan.Zero))
                {
                    NotifyOfPropertyChange(() => CanGetLogByDateTime);
                    NotifyOfPropertyChange(() => CanDeleteLogByDateTime);
                }
            }
        }
        public TimeSpan? LogToTime
        {
            get => _logToTime;
            set
            {
                if (Set(ref _logToTime, value ?? TimeSpan.Zero))
                {
                    NotifyOfPropertyChange(() => CanGetLogByDateTime);
                    NotifyOfPropertyChange(() => CanDeleteLogByDateTime);
                }
            }
        }
        public bool? LogEnabled
        {
            get => _logEnabled;
            set
            {
                if (Set(ref _logEnabled, value))
                {
                    NotifyOfPropertyChange(() => CanSetLogEnabled);
                }
            }
        }
        /// <summary>
        /// Exposed as nullable for binding, but it is stored as a plain uint: null becomes 0, as it
        /// does for Heartbeat.
        /// </summary>
        public uint? LogDelay
        {
            get => _logDelay;
            set => Set(ref _logDelay, value ?? 0);
        }
        public LogDelayModeClass LogDelayMode
        {
            get => _logDelayMode;
            set => Set(ref _logDelayMode, value);
        }
        public uint? Heartbeat
        {
            get => _heartbeat;
            set => Set(ref _heartbeat, value ?? 0);
        }
        ////////////////////
        // Database stuff //
        ////////////////////
        public int SchemaVersion
        {
            get => _schemaVersion;
            set
            {
                // The two Visibility properties are derived from this field, so the view only
                // updates them when they are raised here.
                if (Set(ref _schemaVersion, value))
                {
                    NotifyOfPropertyChange(() => SchemaVersion1Visibility);
                    NotifyOfPropertyChange(() => SchemaVersion4Visibility);
                }
            }
        }
        public VersionClass AppVersion { get; }
        /// <summary>
        /// Collapsed below 1. SchemaVersion 0 hides both groups, 3 shows only this one, and 4 or
        /// higher shows both.
        /// </summary>
        public Visibility SchemaVersion1Visibility
        {
            get
            {
                if (_schemaVersion < 1)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public Visibility SchemaVersion4Visibility
        {
            get
            {
                if (_schemaVersion < 4)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts every part at zero and the hash at null, so a failed or short reply still calls
        /// AppVersion.Set, with zeros.
        /// </summary>
        private async Task GetAppVersionTask()
        {
            ushort major = 0;
            ushort minor = 0;
            ushort patch = 0;
            uint build = 0;
            string? hash = null;

            var result = await AccessManagerTask(EnumAccessManager.GetVersion);
            // The reply is only used when it exists, the reader reports success, there was no
            // timeout and the result flag is success.
            if (result != null && result.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_Success && !result.Timeout && result.ResultFlag == RRU4DotNet.tResultFlag.RRFC_Success)
            {
                // At least 10 bytes are needed to hold three little-endian UInt16 values (bytes
                // 0-5) and one UInt32 (bytes 6-9). For example, a reply of exactly 10 bytes gives
                // all four numbers and an empty hash.
                if (result.ResultData?.Length > 9)
                {
                    Span<byte> span = result.ResultData.AsSpan();
                    major = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(0));
                    minor = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(2));
                    patch = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(4));
                    build = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(6));
                    // Every byte from offset 10 onward is read as ASCII, and trailing NUL padding
                    // is trimmed.
                    hash = Encoding.ASCII.GetString(span.Slice(10).ToArray()).TrimEnd('\0');
                }
            }
            AppVersion.Set(major, minor, patch, build, hash);
        }

        /// <summary>
        /// Caliburn action bound to the backup button. The file filter is built from Name, and
        /// nothing happens unless the user confirms the dialog.
        /// </summary>
        public async void BackupDB()
        {
            SaveFileDialog saveFileDialog = new()
            {
                Filter = $"{Name} DB|*.db"
            };
            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                IsBusy = true;
                await BackupDBTask(saveFileDialog.FileName);
                IsBusy = false;
            }
        }

        /// <summary>
        /// The settings below are read again after the restore so the screen shows the values from
        /// the restored database and not the ones cached before it.
        /// </summary>
        public async void RestoreDB()
        {
            OpenFileDialog openFileDialog = new()
            {
                Filter = $"{Name} DB|*.db"
            };
            if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                IsBusy = true;
                await RestoreDBTask(openFileDialog.FileName);
                await GetLicenseKeyTask();
                await GetLogEnabledTask();
                await GetLogDelayModeTask();
                await GetLogDelayTask();
                await GetHeartbeatTask();
                IsBusy = false;
            }
        }

        public async void AddTagUserGroup()
        {
            // A blank record. The same instance is passed to the dialog and then to
            // AddTagUserGroupTask, so whatever the dialog writes into it is what gets added.
            TagUserGroupClass tagUserGroup = new(-1, null, null, null, null);
            IsBusy = true;
            // The user group list is refreshed before the dialog opens, so the dialog offers
            // current groups.
            UserGroups = await RefreshUserGroupsTask();
            // IsBusy is cleared before the dialog opens so the busy indicator is not shown while
            // the user edits.
            IsBusy = false;
            WindowAccessManagerAddEditTagUserGroupViewModel dialog = new(tagUserGroup, UserGroups, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(dialog))
            {
                IsBusy = true;
                await AddTagUserGroupTask(tagUserGroup);
                // Both lists are reloaded in dependency order, so the tag list is rebuilt against
                // the same user groups it refers to.
                UserGroups = await RefreshUserGroupsTask();
                TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);
                IsBusy = false;
            }
        }

        public async void DeleteTagUserGroup()
        {
            IsBusy = true;
            UserGroups = await RefreshUserGroupsTask();
            IsBusy = false;
            // CanDeleteTagUserGroup keeps this action disabled while no tag user group is
            // selected, which is what the null-forgiving operator depends on.
            WindowAccessManagerAddEditTagUserGroupViewModel dialog = new(_tagUserGroup!, UserGroups, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(dialog))
            {
                IsBusy = true;
                await DeleteTagUserGroupTask(_tagUserGroup!);
                UserGroups = await RefreshUserGroupsTask();
                TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Same reload order as after add and delete: user groups first, then the tag user groups
        /// that take them as an argument.
        /// </summary>
        public async void RefreshTagUserGroup()
        {
            IsBusy = true;
            UserGroups = await RefreshUserGroupsTask();
            TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);
            IsBusy = false;
        }

        /// <summary>
        /// Guards the edit action, and is raised together with CanDeleteTagUserGroup from the
        /// TagUserGroup setter.
        /// </summary>
        public bool CanEditTagUserGroup
        {
            get => _tagUserGroup is not null;
        }
    }
}
