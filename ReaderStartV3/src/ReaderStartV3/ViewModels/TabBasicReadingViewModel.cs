/*
 * Runs the basic tag-reading tab. It starts one of four reading loops on the shared reader and
 * merges each batch of reported EPC entries into the bound tag collection. It also exposes the
 * settings, counters and split views the page binds to. During a run the reader's result handlers
 * are replaced by local lambdas that push entry arrays into a concurrent queue and release a
 * semaphore. The awaiting loop drains that queue, updates tags under _readTagsLock and, when
 * asked, appends CSV lines to a log file. Each loop raises the extended result flags first and
 * afterwards restores them and the default handlers, so those calls stay paired around a run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using static Glow.State;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Converter;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported as a TabViewModelClass for the MEF container. It also handles CaliburnMessageClass
    /// messages, which the constructor subscribes on the UI thread.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal class TabBasicReadingViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Selects how ApplyReadTagsViewFilter spreads tags over the secondary views. The first two
        /// modes split by antenna property on three-way or four-way directionable antennas. The
        /// third mode splits by port number 1 to 3.
        /// </summary>
        public enum EnumSplitView
        {
            AntennaProperty3Way,
            AntennaProperty4Way,
            AntennaPort123,
        }

        /// <summary>
        /// Encodings offered in the show-data-as list. Choosing one only replaces
        /// CellTemplateSelector here.
        /// </summary>
        public enum EnumCoding
        {
            UTF8,
            ISO17367,
        }

        /// <summary>
        /// Used both to publish status texts and, in the constructor, to subscribe this instance
        /// for CaliburnMessageClass messages.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private readonly MahApps.Metro.Controls.Dialogs.IDialogCoordinator _dialogCoordinator;
        /// <summary>
        /// One entry per combination of port-and-property byte, EPC and PC T bit. All five view
        /// sources read this same collection, and every change to it goes through _readTagsLock.
        /// </summary>
        private readonly BindableCollection<TagWithDataClass2> _tags = new BindableCollection<TagWithDataClass2>();
        private bool _isBusy;
        /// <summary>
        /// The reader's extended result mask as read before a run. SetOldExtendedResultFlagMask
        /// writes it back after the run, but only if the run changed it.
        /// </summary>
        private tExtendedResultFlagMask _oldExtendedResultFlagMask;
        /// <summary>
        /// The flags a run needs; rebuilt by SetNewExtendedResultFlagMask on every start.
        /// </summary>
        private tExtendedResultFlagMask _newExtendedResultFlagMask;
        /// <summary>
        /// Source of the main grid view. TagGrouping adds its group description to this view only.
        /// </summary>
        private readonly CollectionViewSource _readTagsCollectionViewSource;
        /// <summary>
        /// The four sources below wrap the same _tags. Each gets its own filter from
        /// ApplyReadTagsViewFilter, so one tag can appear in the main view and in one split view at
        /// once.
        /// </summary>
        private readonly CollectionViewSource _readTagsCollectionViewSourceProperty1;
        private readonly CollectionViewSource _readTagsCollectionViewSourceProperty2;
        private readonly CollectionViewSource _readTagsCollectionViewSourceProperty3;
        private readonly CollectionViewSource _readTagsCollectionViewSourceProperty4;
        /// <summary>
        /// Async mutual exclusion for _tags. It is taken with WaitAsync because holders await
        /// inside the protected section. A count of 1 allows a single holder at a time.
        /// </summary>
        private readonly SemaphoreSlim _readTagsLock = new SemaphoreSlim(1);
        private TagWithDataClass2 _selectedTag;
        private bool _tagGrouping;
        private bool _showGroupDetails = true;
        private bool _isSplitViewChecked ;
        private KeyValuePair<string, EnumSplitView> _splitViewSelectedItem;
        private bool _isShowDataAsChecked;
        private KeyValuePair<string, EnumCoding> _showDataAsSelectedItem;
        private DataTemplateSelector _cellTemplateSelector = new TabBasicReadingCellTemplateSelector();
        private bool _readAsynchronous;
        private bool _listenForEvent;
        private bool _readSynchronous = true;
        private bool _readDataChecked;
        private bool _memoryBankCheckedReadExactly;
        /// <summary>
        /// Word address parsed as hex from MemoryAddressReadAsString. It is passed with _wordCount
        /// to the read-data commands and stamped on each TagDataClass built from the reply.
        /// </summary>
        private uint _memoryAddressRead;
        private string _memoryAddressReadAsString = "0";
        /// <summary>
        /// Starts at 255, the largest value a byte holds.
        /// </summary>
        private byte _wordCount = 255;
        /// <summary>
        /// Its Value is cast to the reader's memory bank type for read-data commands. Its Key is
        /// stored on tags as DataMemoryBank.
        /// </summary>
        private MemoryBankClass _memoryBank = MemoryBankClass.MemoryBankTID;
        private bool _breakAfterReadingChecked;
        /// <summary>
        /// Milliseconds the synchronous loop waits between chained commands when
        /// _breakAfterReadingChecked is set.
        /// </summary>
        private int _breakAfterReadingFor;
        private bool _bulkReadingChecked;
        /// <summary>
        /// Count passed to SyncBulkGetEPCs when bulk reading is chosen.
        /// </summary>
        private ushort _bulkReadingFor;
        private bool _taskRunning;
        private bool _taskCancelled;
        /// <summary>
        /// One-shot timer polling the reader's tag rate during asynchronous runs. Only a fully
        /// successful poll restarts it.
        /// </summary>
        private readonly System.Timers.Timer _tagRateTimer = new System.Timers.Timer();
        /// <summary>
        /// In synchronous mode this is computed locally as a moving average. In asynchronous modes
        /// it is polled from the reader.
        /// </summary>
        private double _tagRate;
        private double _maxTagRate;
        private int _numberOfUniqueTags;
        private bool _saveToFile;
        private bool _isRemoveRedTagsChecked;
        private bool _isRemoveRedTagsAfterSecondsChecked;
        /// <summary>
        /// Interpreted either as seconds since LastRead or as a count of non-read cycles, depending
        /// on _isRemoveRedTagsAfterSecondsChecked.
        /// </summary>
        private ushort _removeRedTagsAfterValue;
        /// <summary>
        /// One slot per antenna port, indexed by port minus one. A null slot means the port is
        /// beyond NumberOfAntennaPorts or its info query failed. Tags on a null-slot port get no
        /// property text, and the property split filters drop them.
        /// </summary>
        private readonly KRAIAntennaClass[] _kraiAntennas = new KRAIAntennaClass[4];
        private bool _expertSettingsIsExpanded;
        private bool _transmitSelectIfNoFilterIsOn;
        private bool _transmitGetEPCsPreSelect;
        private bool _selfJammerCancelation;
        private bool _automaticIsolationControl;
        private bool _tunableMatchingNetwork;
        private bool _rxBypassEnable;
        private bool _rxPreampEnable;
        private bool _uiEnabled = true;
        /// <summary>
        /// Glow feedback for the three buttons. Set to OK or Error after each action.
        /// </summary>
        private GlowState _startReadingGlowState;
        private GlowState _stopReadingGlowState;
        private GlowState _clearGlowState;

        /// <summary>
        /// Pairs of display text and split mode. SplitViewItemsSource lists them in this order, so
        /// the three-way property split is the default selection.
        /// </summary>
        public static KeyValuePair<string, EnumSplitView> SplitViewLCR { get; } =
            new KeyValuePair<string, EnumSplitView>(Resources.AntennaPropertyLCR, EnumSplitView.AntennaProperty3Way);

        public static KeyValuePair<string, EnumSplitView> SplitViewProperty1234 { get; } =
            new KeyValuePair<string, EnumSplitView>(Resources.AntennaProperty1234, EnumSplitView.AntennaProperty4Way);

        public static KeyValuePair<string, EnumSplitView> SplitViewPort123 { get; } =
            new KeyValuePair<string, EnumSplitView>(Resources.AntennaPort123, EnumSplitView.AntennaPort123);

        public List<KeyValuePair<string, EnumSplitView>> SplitViewItemsSource { get; } =
            new List<KeyValuePair<string, EnumSplitView>>
            {
                SplitViewLCR,
                SplitViewProperty1234,
                SplitViewPort123,
            };

        /// <summary>
        /// Display names paired with encodings. The first entry, UTF-8, is picked by the
        /// constructor as the initial selection.
        /// </summary>
        public List<KeyValuePair<string, EnumCoding>> ShowDataAsItemsSource { get; } =
            new List<KeyValuePair<string, EnumCoding>>
            {
                new KeyValuePair<string, EnumCoding>("UTF-8", EnumCoding.UTF8),
                new KeyValuePair<string, EnumCoding>("ISO 17367", EnumCoding.ISO17367),
            };

        /// <summary>
        /// Receives its services through MEF. It keeps the reader facade and settings as read-only
        /// properties for bindings and the loops.
        /// </summary>
        [ImportingConstructor]
        public TabBasicReadingViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, MahApps.Metro.Controls.Dialogs.IDialogCoordinator dialogCoordinator, IGlobalReader globalReader, ApplicationSettings applicationSettings)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, where _tags and bound
            // properties may be changed.
            _eventAggregator.SubscribeOnUIThread(this);
            _dialogManager = dialogManager;
            _dialogCoordinator = dialogCoordinator;
            GlobalReader = globalReader;
            ApplicationSettings = applicationSettings;
            // A 2000 ms interval with AutoReset off. TagRateTimerOnElapsed re-arms the timer
            // itself, so a failed query ends polling instead of overlapping calls.
            _tagRateTimer.Interval = 2000;
            _tagRateTimer.AutoReset = false;

            // Five separate CollectionViewSource objects over one collection. Each creates its own
            // view, so filters and grouping on one do not affect the others.
            _readTagsCollectionViewSource = new CollectionViewSource { Source = _tags };
            _readTagsCollectionViewSourceProperty1 = new CollectionViewSource { Source = _tags };
            _readTagsCollectionViewSourceProperty2 = new CollectionViewSource { Source = _tags };
            _readTagsCollectionViewSourceProperty3 = new CollectionViewSource { Source = _tags };
            _readTagsCollectionViewSourceProperty4 = new CollectionViewSource { Source = _tags };

            // Selects the first entries: the three-way property split and UTF-8.
            _splitViewSelectedItem = SplitViewItemsSource.FirstOrDefault();
            _showDataAsSelectedItem = ShowDataAsItemsSource.FirstOrDefault();
        }

        public IGlobalReader GlobalReader { get; }

        public ApplicationSettings ApplicationSettings { get; }

        public override string DisplayName => Resources.BasicReading;

        public override string Abbreviation => Resources.AbbreviationBasicReading;

        /// <summary>
        /// Overrides the tab base class flag and raises change notification through Set.
        /// </summary>
        public override bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Runs on a pool thread when the one-shot timer elapses. It asks the reader for its
        /// current tag rate. If the result is non-null, the error code is success, there is no
        /// timeout and the result flag is success, it stores the rate and re-arms the timer. Any
        /// other outcome leaves the timer stopped until the next asynchronous run starts it again.
        /// </summary>
        private async void TagRateTimerOnElapsed(object sender, ElapsedEventArgs __)
        {
            var taskResult = await ReaderFunctionsClass.ReaderFunctions.ASyncGetTagRateTask();
            if (taskResult != null)
            {
                if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                        {
                            TagRate = taskResult.ResultData.TagRate;
                            _tagRateTimer.Start();
                        }
                    }
                }
            }
        }
        #region CollectionView

        /// <summary>
        /// Each property exposes the view of its own source. The split views bind to the four
        /// numbered ones.
        /// </summary>
        public ICollectionView ReadTagsView => _readTagsCollectionViewSource.View;
        public ICollectionView ReadTagsViewProperty1 => _readTagsCollectionViewSourceProperty1.View;
        public ICollectionView ReadTagsViewProperty2 => _readTagsCollectionViewSourceProperty2.View;
        public ICollectionView ReadTagsViewProperty3 => _readTagsCollectionViewSourceProperty3.View;
        public ICollectionView ReadTagsViewProperty4 => _readTagsCollectionViewSourceProperty4.View;

        #endregion

        #region PublicProperty

        /// <summary>
        /// Setting the selection also re-raises CanRemoveEntry, so the remove button follows
        /// whether a tag is selected.
        /// </summary>
        public TagWithDataClass2 SelectedTag
        {
            get => _selectedTag;
            set
            {
                _selectedTag = value;
                NotifyOfPropertyChange(() => SelectedTag);
                NotifyOfPropertyChange(() => CanRemoveEntry);
            }
        }

        #region GeneralParameters

        /// <summary>
        /// Works as a radio-button pair with ReadAsynchronous. When Set reports a change, the
        /// opposite value is written straight into the other field and announced by name, so the
        /// two setters never call each other.
        /// </summary>
        public bool ReadSynchronous
        {
            get => _readSynchronous;
            set
            {
                if (Set(ref _readSynchronous, value))
                    Set(ref _readAsynchronous, !_readSynchronous, "ReadAsynchronous");
            }
        }

        /// <summary>
        /// Mirror of ReadSynchronous. StartReading reads only _readSynchronous to choose the loop.
        /// </summary>
        public bool ReadAsynchronous
        {
            get => _readAsynchronous;
            set
            {
                if (Set(ref _readAsynchronous, value))
                    Set(ref _readSynchronous, !_readAsynchronous, "ReadSynchronous");
            }
        }

        /// <summary>
        /// When true, StartReading runs a listening loop that sends no command and only consumes
        /// results the reader reports.
        /// </summary>
        public bool ListenForEvent
        {
            get => _listenForEvent;
            set => Set(ref _listenForEvent, value);
        }

        /// <summary>
        /// When Set reports a change, a fresh selector instance is assigned. Because it is a new
        /// object, Set on CellTemplateSelector sees a change and the grid rebinds its cell
        /// templates.
        /// </summary>
        public bool ReadDataChecked
        {
            get => _readDataChecked;
            set
            {
                if (Set(ref _readDataChecked, value))
                    CellTemplateSelector = new TabBasicReadingCellTemplateSelector();
            }
        }

        #endregion

        #region ReadParameters

        public bool MemoryBankCheckedReadExactly
        {
            get => _memoryBankCheckedReadExactly;
            set => Set(ref _memoryBankCheckedReadExactly, value);
        }

        /// <summary>
        /// The text is parsed as hex with the invariant culture. For example, "1A" gives address 26
        /// and "FF" gives 255. If parsing fails, TryParse leaves _memoryAddressRead at 0 and the
        /// stored text becomes "0".
        /// </summary>
        public string MemoryAddressReadAsString
        {
            get => _memoryAddressReadAsString;
            set
            {
                if (Set(ref _memoryAddressReadAsString, value))
                    if (!uint.TryParse(_memoryAddressReadAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture,
                        out _memoryAddressRead))
                        _memoryAddressReadAsString = _memoryAddressRead.ToString("X");
            }
        }

        /// <summary>
        /// Nullable so an empty numeric box can bind to it. A null value stores 0.
        /// </summary>
        public byte? WordCount
        {
            get => _wordCount;
            set => Set(ref _wordCount, value ?? 0);
        }

        #endregion

        #region ReadTagsViewParameters

        /// <summary>
        /// On a change, visibility and row height are re-raised because both derive from this flag.
        /// The filters are reapplied, which clears them when the split is turned off.
        /// </summary>
        public bool IsSplitViewChecked
        {
            get => _isSplitViewChecked;
            set
            {
                if (Set(ref _isSplitViewChecked, value))
                {
                    NotifyOfPropertyChange(()=>SplitViewVisibility);
                    NotifyOfPropertyChange(()=>SplitViewRowHeight);
                    ApplyReadTagsViewFilter();
                }
            }
        }

        /// <summary>
        /// Changing the split mode rebuilds the filters of all four split views at once.
        /// </summary>
        public KeyValuePair<string, EnumSplitView> SplitViewSelectedItem
        {
            get => _splitViewSelectedItem;
            set
            {
                if (Set(ref _splitViewSelectedItem, value))
                {
                    ApplyReadTagsViewFilter();
                }
            }
        }

        /// <summary>
        /// Always visible in the designer, so the split layout can be edited there.
        /// </summary>
        public Visibility SplitViewVisibility => IsInDesignModeCheck.IsInDesignModeStatic || _isSplitViewChecked ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Returns a zero row height while the split is off but keeps the stored height in
        /// ApplicationSettings, so turning the split back on restores the last size. The setter
        /// writes the setting even while the row is collapsed.
        /// </summary>
        public GridLength SplitViewRowHeight
        {
            get => _isSplitViewChecked ? ApplicationSettings.BRSplitViewHeight : new GridLength(0);
            set => ApplicationSettings.BRSplitViewHeight = value;
        }

        /// <summary>
        /// Like ReadDataChecked, a change swaps in a new template selector so the cells are
        /// rebuilt.
        /// </summary>
        public bool IsShowDataAsChecked
        {
            get => _isShowDataAsChecked;
            set
            {
                if (Set(ref _isShowDataAsChecked, value))
                    CellTemplateSelector = new TabBasicReadingCellTemplateSelector();
            }
        }

        /// <summary>
        /// Picking another encoding also forces new cell templates through a fresh selector.
        /// </summary>
        public KeyValuePair<string, EnumCoding> ShowDataAsSelectedItem
        {
            get => _showDataAsSelectedItem;
            set
            {
                if (Set(ref _showDataAsSelectedItem, value))
                    CellTemplateSelector = new TabBasicReadingCellTemplateSelector();
            }
        }

        /// <summary>
        /// Only this class replaces the selector; each replacement is a new instance so bindings
        /// see a changed value.
        /// </summary>
        public DataTemplateSelector CellTemplateSelector
        {
            get => _cellTemplateSelector;
            private set => Set(ref _cellTemplateSelector, value);
        }

        #endregion

        #region ReadDataParameters

        /// <summary>
        /// Read by the loops when they build read-data commands and when they tag stored data with
        /// its bank.
        /// </summary>
        public MemoryBankClass MemoryBank
        {
            get => _memoryBank;
            set => Set(ref _memoryBank, value);
        }

        #endregion

        #region BulkAnBreakReadingParameters

        /// <summary>
        /// Enables the pause between chained synchronous commands.
        /// </summary>
        public bool BreakAfterReadingChecked
        {
            get => _breakAfterReadingChecked;
            set => Set(ref _breakAfterReadingChecked, value);
        }

        /// <summary>
        /// Pause length in milliseconds. Null from an empty box becomes 0, which means
        /// Task.Delay(0).
        /// </summary>
        public int? BreakAfterReadingFor
        {
            get => _breakAfterReadingFor;
            set => Set(ref _breakAfterReadingFor, value ?? 0);
        }

        /// <summary>
        /// In synchronous mode without data reading, selects SyncBulkGetEPCs instead of
        /// SyncGetEPCs.
        /// </summary>
        public bool BulkReadingChecked
        {
            get => _bulkReadingChecked;
            set => Set(ref _bulkReadingChecked, value);
        }

        /// <summary>
        /// Count for the bulk command. Null becomes 0.
        /// </summary>
        public ushort? BulkReadingFor
        {
            get => _bulkReadingFor;
            set => Set(ref _bulkReadingFor, value ?? 0);
        }

        #endregion

        #region TaskRunning

        /// <summary>
        /// Turned off for the whole run by StartReading and back on after the loop returns.
        /// </summary>
        public bool UIEnabled
        {
            get => _uiEnabled;
            set => Set(ref _uiEnabled, value);
        }

        /// <summary>
        /// When Set reports a change, the Caliburn guards CanStartReading and CanStopReading are
        /// recomputed, because both derive from this field.
        /// </summary>
        public bool TaskRunning
        {
            get => _taskRunning;
            set
            {
                if (Set(ref _taskRunning, value))
                {
                    NotifyOfPropertyChange(() => CanStartReading);
                    NotifyOfPropertyChange(() => CanStopReading);
                }
            }
        }

        /// <summary>
        /// Setting it true ends a run, since every reading loop tests it at the top of each pass.
        /// CanStopReading turns false at the same time, so stop cannot be pressed twice.
        /// StartReading resets it to false.
        /// </summary>
        public bool TaskCancelled
        {
            get => _taskCancelled;
            set
            {
                if (Set(ref _taskCancelled, value))
                    NotifyOfPropertyChange(() => CanStopReading);
            }
        }

        #endregion

        #region StatusBarText

        /// <summary>
        /// Tags per second, shown in the status bar. Clear resets it to 0.
        /// </summary>
        public double TagRate
        {
            get => _tagRate;
            set => Set(ref _tagRate, value);
        }

        /// <summary>
        /// Raised only by the synchronous loop when TagRate exceeds it. Clear resets it to 0.
        /// </summary>
        public double MaxTagRate
        {
            get => _maxTagRate;
            set => Set(ref _maxTagRate, value);
        }

        #endregion

        /// <summary>
        /// The loops check it for every processed entry. A failed append turns it off.
        /// </summary>
        public bool SaveToFile
        {
            get => _saveToFile;
            set => Set(ref _saveToFile, value);
        }

        /// <summary>
        /// Groups only the main view by EPCAsFormattedString, so entries for one EPC seen on
        /// different ports fall under one header. DeferRefresh makes adding or clearing the
        /// description cost a single refresh.
        /// </summary>
        public bool TagGrouping
        {
            get => _tagGrouping;
            set
            {
                if (Set(ref _tagGrouping, value))
                    using (ReadTagsView.DeferRefresh())
                    {
                        if (_tagGrouping)
                        {
                            ReadTagsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(TagClass.EPCAsFormattedString)));
                        }
                        else
                        {
                            ReadTagsView.GroupDescriptions.Clear();
                        }
                    }
            }
        }

        /// <summary>
        /// Hiding the details clears the selection, which also disables the remove action through
        /// SelectedTag.
        /// </summary>
        public bool ShowGroupDetails
        {
            get =>_showGroupDetails;
            set
            {
                if(Set(ref _showGroupDetails, value))
                    if (!_showGroupDetails)
                        SelectedTag = null;
            }
        }

        /// <summary>
        /// Set by the loops after each batch and reset by Clear.
        /// </summary>
        public int NumberOfUniqueTags
        {
            get => _numberOfUniqueTags;
            set => Set(ref _numberOfUniqueTags, value);
        }

        #region ExpertSettings

        /// <summary>
        /// Expanding the section reads the expert values back from the reader. The task is not
        /// awaited, so the setter returns at once and the checkboxes update when the replies
        /// arrive.
        /// </summary>
        public bool ExpertSettingsIsExpanded
        {
            get => _expertSettingsIsExpanded;
            set
            {
                if (Set(ref _expertSettingsIsExpanded, value) && _expertSettingsIsExpanded)
                {
                    RefreshExpertSettingsTask();
                }
            }
        }

        /// <summary>
        /// The expert flags below only hold the value. SetParameterByConfigID writes them to the
        /// reader, and RefreshExpertSettingsTask and the failure path there set them from the
        /// reader.
        /// </summary>
        public bool TransmitSelectIfNoFilterIsOn
        {
            get => _transmitSelectIfNoFilterIsOn;
            set => Set(ref _transmitSelectIfNoFilterIsOn, value);
        }

        public bool TransmitGetEPCsPreSelect
        {
            get => _transmitGetEPCsPreSelect;
            set => Set(ref _transmitGetEPCsPreSelect, value);
        }

        public bool SelfJammerCancelation
        {
            get => _selfJammerCancelation;
            set => Set(ref _selfJammerCancelation, value);
        }

        public bool AutomaticIsolationControl
        {
            get => _automaticIsolationControl;
            set => Set(ref _automaticIsolationControl, value);
        }

        public bool TunableMatchingNetwork
        {
            get => _tunableMatchingNetwork;
            set => Set(ref _tunableMatchingNetwork, value);
        }

        public bool RxBypassEnable
        {
            get => _rxBypassEnable;
            set => Set(ref _rxBypassEnable, value);
        }

        public bool RxPreampEnable
        {
            get => _rxPreampEnable;
            set => Set(ref _rxPreampEnable, value);
        }

        #endregion

        /// <summary>
        /// Glow feedback for the start button, set to OK when a run starts.
        /// </summary>
        public GlowState StartReadingGlowState
        {
            get => _startReadingGlowState;
            set => Set(ref _startReadingGlowState, value);
        }

        /// <summary>
        /// Glow for the stop button. StopReadingTask sets it to OK or Error depending on the
        /// outcome.
        /// </summary>
        public GlowState StopReadingGlowState
        {
            get => _stopReadingGlowState;
            set => Set(ref _stopReadingGlowState, value);
        }

        /// <summary>
        /// Glow for the clear button, set to OK once the tags and counters are reset.
        /// </summary>
        public GlowState ClearGlowState
        {
            get => _clearGlowState;
            set => Set(ref _clearGlowState, value);
        }

        #endregion

        #region CanMethodStuff

        /// <summary>
        /// Caliburn guards for the StartReading, StopReading and RemoveEntry actions. Stop is
        /// allowed only while a run is active and not yet cancelled.
        /// </summary>
        public bool CanStartReading => !_taskRunning;
        public bool CanStopReading => _taskRunning && !_taskCancelled;
        public bool CanRemoveEntry => _selectedTag != null;

        #endregion


        #region FILTER

        /// <summary>
        /// When checked, the synchronous loops drop tags that were not read in the current cycle,
        /// using the rule picked by the next flag.
        /// </summary>
        public bool IsRemoveRedTagsChecked
        {
            get => _isRemoveRedTagsChecked;
            set => Set(ref _isRemoveRedTagsChecked, value);
        }

        /// <summary>
        /// Chooses the age rule, in seconds since LastRead, instead of the count rule on NonReads.
        /// </summary>
        public bool IsRemoveRedTagsAfterSecondsChecked
        {
            get => _isRemoveRedTagsAfterSecondsChecked;
            set => Set(ref _isRemoveRedTagsAfterSecondsChecked, value);
        }

        /// <summary>
        /// Nullable for an empty box. Null stores 0, so a tag missed once already qualifies under
        /// the count rule.
        /// </summary>
        public ushort? RemoveRedTagsAfterValue
        {
            get => _removeRedTagsAfterValue;
            set => Set(ref _removeRedTagsAfterValue, value ?? 0);
        }

        #endregion

        #region PublicMethods

        /// <summary>
        /// Bound to the start button. It is async void because Caliburn invokes it as an action.
        /// The two flags pick the loop: for example, asynchronous with listening on runs
        /// ASyncGetEPCsWaitForEventTask. TaskRunning is cleared only after the loop returns, and
        /// OnDeactivateAsync polls for exactly that.
        /// </summary>
        public async void StartReading()
        {
            UIEnabled = false;
            TaskRunning = true;
            // Clears the flag left by the previous run. Otherwise the loop's while condition would
            // end the new run at once.
            TaskCancelled = false;
            StartReadingGlowState = GlowState.OK;
            if (_readSynchronous)
            {
                if (_listenForEvent)
                    await SyncGetEPCsWaitForEventTask();
                else
                    await SyncGetEPCsTask();
            }
            else
            {
                if (_listenForEvent)
                    await ASyncGetEPCsWaitForEventTask();
                else
                    await ASyncGetEPCsTask();
            }

            // Reached only after the chosen loop has restored handlers and flags, so a new start
            // cannot overlap that cleanup.
            TaskRunning = false;
            UIEnabled = true;
        }


        /// <summary>
        /// Fire-and-forget wrapper so the Caliburn action returns immediately.
        /// </summary>
        public void StopReading()
        {
            _ = StopReadingTask();
        }

        /// <summary>
        /// Synchronous and listening modes are stopped only by setting TaskCancelled, which their
        /// loops see within about 50 ms. The plain asynchronous mode instead sends the stop command
        /// to the reader. Its loop then ends when the reader's STOP flag or an error arrives
        /// through processSync. Each failing stage (result flag, timeout or reader error code) is
        /// reported and marks the stop glow as Error.
        /// </summary>
        private async Task StopReadingTask()
        {
            if (_readSynchronous || _listenForEvent)
            {
                TaskCancelled = true;
                StopReadingGlowState = GlowState.OK;
            }
            else
            {
                var r = await ReaderFunctionsClass.ReaderFunctions.ASyncStopCommandTask();
                if (r.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!r.Timeout)
                    {
                        if (r.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass($"{nameof(GlobalReader.Reader.ASyncStopCommand)}: {Resources.Successful}",
                                    EnumMessageType.Info));
                            StopReadingGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(
                                    $"{nameof(GlobalReader.Reader.ASyncStopCommand)}: {r.ResultData.ResultFlag.Translate()}",
                                    EnumMessageType.Error));
                            StopReadingGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass($"{nameof(GlobalReader.Reader.ASyncStopCommand)}: {Resources.Timeout}",
                                EnumMessageType.Error));
                        StopReadingGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(GlobalReader.Reader.ASyncStopCommand)}: {r.ReaderErrorCode.Translate()}",
                        EnumMessageType.Error));
                    StopReadingGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for the clear button.
        /// </summary>
        public void Clear()
        {
            _ = ClearTask();
        }

        /// <summary>
        /// Empties _tags under the lock so it cannot interleave with a loop's batch. The counters
        /// are reset afterwards outside the lock. A running loop keeps adding tags from later
        /// batches.
        /// </summary>
        private async Task ClearTask()
        {
            try
            {
                await _readTagsLock.WaitAsync();
                _tags.Clear();
            }
            finally
            {
                _readTagsLock.Release();
            }
            TagRate = 0;
            MaxTagRate = 0;
            NumberOfUniqueTags = 0;
            ClearGlowState = GlowState.OK;
        }

        /// <summary>
        /// Opens the log file the loops append to. It is named LogTagRead.csv, or for example
        /// LogTagRead_1234.csv for serial number 1234, after ReplaceInvalidChars swaps disallowed
        /// characters for '_'. The folder is PathToLogFile, or the application root when that is
        /// null. ExecuteFile returns an exception rather than throwing, and a non-null one goes to
        /// the status bar and a dialog.
        /// </summary>
        public async void OpenFile()
        {
            var fileName = $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv".ReplaceInvalidChars('_');
            var completeFileName = Path.Combine(ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!, fileName);
            var e = FileHandling.ExecuteFile(completeFileName);
            if (e != null)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(e.Message, EnumMessageType.Error));
                WindowMessageBoxViewModel viewModel = new WindowMessageBoxViewModel(e);
                await _dialogManager.ShowDialogAsync(viewModel);
            }
        }

        /// <summary>
        /// Builds the same log path as OpenFile and deletes that file. Errors come back as a
        /// returned exception and are shown the same way.
        /// </summary>
        public async void DeleteFile()
        {
            var fileName = $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv".ReplaceInvalidChars('_');
            var completeFileName = Path.Combine(ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!, fileName);
            var e = FileHandling.DeleteFile(completeFileName);
            if (e != null)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(e.Message, EnumMessageType.Error));
                WindowMessageBoxViewModel viewModel = new WindowMessageBoxViewModel(e);
                await _dialogManager.ShowDialogAsync(viewModel);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for the remove button.
        /// </summary>
        public void RemoveEntry()
        {
            _ = RemoveEntryTask();
        }

        /// <summary>
        /// The selection is checked again inside the lock. The tag is removed by reference, and
        /// clearing SelectedTag also disables the button again.
        /// </summary>
        private async Task RemoveEntryTask()
        {
            try
            {
                await _readTagsLock.WaitAsync();
                if (_selectedTag != null)
                {
                    _tags.Remove(_selectedTag);
                    SelectedTag = null;
                }
            }
            finally
            {
                _readTagsLock.Release();
            }
        }
        #endregion

        #region PrivateTask

        /// <summary>
        /// Runs repeated synchronous reads. Each reader result goes through processTags, which
        /// times the command, updates the rate, queues the entries and then issues the next command
        /// itself, so the command chain drives itself. This method's loop only drains the queue and
        /// merges each batch into _tags as one cycle. TaskCancelled ends the run, whether set by
        /// the user, a failed command or a bad result flag. Afterwards the queue is discarded and
        /// the mask and default handlers are restored.
        /// </summary>
        async Task SyncGetEPCsTask()
        {
            // Shared by the first command and every chained one. callReaderCommand writes these
            // and also returns them.
            var readerErrorCode = tReaderErrorCode.RRU_SUCCESS;
            string info = string.Empty;
            // Not started before the first command, so the first result sees 0 ms and skips the
            // rate update. processTags restarts it before each later command.
            var stopwatch = new Stopwatch();
            // Filled on the reader's callback and consumed by the loop below. The semaphore wakes
            // the loop when a batch arrives.
            var tagList = new ConcurrentQueue<tEPCListEntry[]>();
            // Starts at 0. Each Release in processTags adds one count for the loop to take.
            var semaphoreSlim = new SemaphoreSlim(0);
            // Chooses the command from the current flags on every call. With ReadDataChecked it
            // reads the bank either exactly or to the end of the bank; otherwise it runs a bulk or
            // plain EPC inventory. Each command runs on a pool thread through Task.Run, and tags
            // arrive through the result handlers installed below.
            var callReaderCommand = new Func<Task<(tReaderErrorCode readerErrorCode, string info)>>(async () =>
            {
                if (_readDataChecked)
                {
                    if (_memoryBankCheckedReadExactly)
                    {
                        readerErrorCode = await Task.Run(() => GlobalReader.Reader.SyncReadDataAny(0, (tTagMemoryBank)_memoryBank!.Value, _memoryAddressRead, _wordCount));
                        info = $"{nameof(GlobalReader.Reader.SyncReadDataAny)}: {readerErrorCode.Translate()}";
                    }
                    else
                    {
                        readerErrorCode = await Task.Run(() => GlobalReader.Reader.SyncReadDataUntilEndOfBankAny(0, (tTagMemoryBank)_memoryBank!.Value, _memoryAddressRead, _wordCount));
                        info = $"{nameof(GlobalReader.Reader.SyncReadDataUntilEndOfBankAny)}: {readerErrorCode.Translate()}";
                    }
                }
                else
                {
                    if (_bulkReadingChecked)
                    {
                        readerErrorCode = await Task.Run(() => GlobalReader.Reader.SyncBulkGetEPCs(_bulkReadingFor));
                        info = $"{nameof(GlobalReader.Reader.SyncBulkGetEPCs)}: {readerErrorCode.Translate()}";
                    }
                    else
                    {
                        readerErrorCode = await Task.Run(() => GlobalReader.Reader.SyncGetEPCs());
                        info = $"{nameof(GlobalReader.Reader.SyncGetEPCs)}: {readerErrorCode.Translate()}";
                    }
                }

                return (readerErrorCode, info);
            });
            // Handles every result of the synchronous commands. Success and
            // memory-bank-out-of-range both count as usable results. A transmit error also tells
            // the application that communication is lost, and any other flag just ends the run.
            // Built as an Action over an async lambda, it is fire-and-forget: the reader callback
            // regains control at the first incomplete await.
            var processTags = new Action<string, tResultFlag, tEPCListEntry[]>(async (function, resultFlag, epcList) =>
            {
                // Stops timing as soon as the result arrives, so the elapsed time covers issue to
                // result only.
                stopwatch.Stop();
                if (resultFlag == tResultFlag.RESULT_SUCCESS ||
                    resultFlag == tResultFlag.RESULT_TAGS_MEMORYBANK_OUTOFRANGE)
                {
                    if (stopwatch.ElapsedMilliseconds > 0)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass(
                                $"{function}: {Resources.TagsFound}: {epcList.Length} ({Resources.ExecutionTime}: {stopwatch.ElapsedMilliseconds} ms)",
                                EnumMessageType.Info));
                        // The first measurement sets the rate directly: 20 tags in 100 ms gives
                        // 200 per second. After that it becomes a running average weighted 49 to
                        // 1. With 200 stored and a new sample of 250, that gives (200*49 + 250)/50
                        // = 201.
                        if (_tagRate < 1d)
                            TagRate = epcList.Length * 1000d / stopwatch.ElapsedMilliseconds;
                        else
                            TagRate = (_tagRate * 49d +
                                       epcList.Length * 1000d / stopwatch.ElapsedMilliseconds) / 50d;
                        // MaxTagRate only rises; it falls back to 0 only through Clear.
                        if (_tagRate > _maxTagRate)
                            MaxTagRate = TagRate;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass($"{function}: {Resources.TagsFound}: {epcList.Length}",
                                EnumMessageType.Info));
                    }

                    // Queued before the next command is issued, so batches reach the loop in the
                    // order the reader reported them.
                    tagList.Enqueue(epcList);
                    // Null-conditional because the method nulls this captured local after
                    // disposing it. A callback that runs later sees null and skips the release.
                    semaphoreSlim?.Release();
                    // Chains the next command unless the run was stopped. With a break of, for
                    // example, 500 ms, each cycle waits that long before the stopwatch restarts,
                    // so the pause is not counted in the rate.
                    if (!_taskCancelled)
                    {
                        if (_breakAfterReadingChecked)
                            await Task.Delay(_breakAfterReadingFor);
                        stopwatch.Restart();
                        (readerErrorCode, info) = await callReaderCommand.Invoke();
                        // A rejected chained command ends the run, and the stopwatch is reset so
                        // no stale time remains.
                        if (readerErrorCode != tReaderErrorCode.RRU_SUCCESS)
                        {
                            stopwatch.Stop();
                            stopwatch.Reset();
                            TaskCancelled = true;
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(info, EnumMessageType.Error));
                        }
                    }
                }
                else if (resultFlag == tResultFlag.RESULT_TRANSMIT_ERROR)
                {
                    // Published on a background thread so other parts of the application can react
                    // to the lost link. The run is cancelled afterwards.
                    await _eventAggregator.PublishOnBackgroundThreadAsync(
                        new CaliburnMessageClass(ReaderStartV3.Caliburn.EnumMessageType.NoCommunicationStandard));
                    TaskCancelled = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"{function}: {resultFlag.Translate()}", EnumMessageType.Error));
                }
                else
                {
                    TaskCancelled = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"{function}: {resultFlag.Translate()}", EnumMessageType.Error));
                }
            });

            // All four synchronous result handlers are replaced for the run, so every command
            // variant feeds processTags. The dummy parameters are ignored. After the loop the
            // handlers are set back to the application-wide ones.
            GlobalReader.Reader.SetResultHandlerSyncReadDataUntilEndOfBankAny(
                (dummy0, resultFlag, dummy1, epcList) =>
                {
                    processTags($"{nameof(GlobalReader.Reader.SyncReadDataUntilEndOfBankAny)}", resultFlag, epcList);
                });
            GlobalReader.Reader.SetResultHandlerSyncReadDataAny(
                (dummy0, resultFlag, dummy1, epcList) =>
                {
                    processTags($"{nameof(GlobalReader.Reader.SyncReadDataAny)}", resultFlag, epcList);
                });
            GlobalReader.Reader.SetResultHandlerSyncBulkGetEPCs(
                (dummy0, resultFlag, dummy1, epcList) =>
                {
                    processTags($"{nameof(GlobalReader.Reader.SyncBulkGetEPCs)}", resultFlag, epcList);
                });
            GlobalReader.Reader.SetResultHandlerSyncGetEPCs(
                (dummy0, resultFlag, dummy1, epcList) =>
                {
                    processTags($"{nameof(GlobalReader.Reader.SyncGetEPCs)}", resultFlag, epcList);
                });
            // Set before the first command so that results already carry the frequency, phase and
            // other fields the added flags name.
            await SetNewExtendedResultFlagMask();

            (readerErrorCode, info) = await callReaderCommand.Invoke();
            // If the first command is rejected, no result will ever arrive, so the loop below is
            // skipped by cancelling at once.
            if (readerErrorCode != tReaderErrorCode.RRU_SUCCESS)
            {
                TaskCancelled = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Error));
            }

            // Each pass takes at most one batch. When the queue is empty the loop waits up to 50
            // ms on the semaphore, so a cancel is noticed within about that time even if no
            // results arrive.
            while (!_taskCancelled)
            {
                var tagsAvailable = !tagList.IsEmpty;
                if (!tagsAvailable)
                    tagsAvailable = await semaphoreSlim.WaitAsync(50);

                // Only a dequeued batch starts a cycle, so a timed-out wait leaves all counters
                // unchanged.
                if (tagsAvailable && tagList.TryDequeue(out var epcListEntries))
                {
                    try
                    {
                        // Start of a cycle: every tag and every data payload is marked unread and
                        // its cycle count increased. Anything not seen in this batch is treated as
                        // missed when the cycle is closed below.
                        await _readTagsLock.WaitAsync();
                        _tags.Apply(c =>
                        {
                            c.ReadThisCycle = false;
                            c.IncrementCycles();
                            c.Data2.Apply(d =>
                            {
                                d.Metadata.ReadThisCycle = false;
                                d.Metadata.IncrementCycles();
                            });
                        });
                    }
                    finally
                    {
                        _readTagsLock.Release();
                    }

                    foreach (var epcListEntry in epcListEntries)
                    {

                        // The low nibble of ubPort is the port and the high nibble the antenna.
                        // For example, 0x23 gives port 3 and antenna 2, so the property text is
                        // taken from _kraiAntennas[2]. Port 0, antenna 0 or a port above 4 leaves
                        // the text null.
                        int port = epcListEntry.ubPort % 16;
                        int antenna = epcListEntry.ubPort / 16;
                        string? antennaPropertyAsString = null;
                        if (port > 0 && antenna > 0 && port <= _kraiAntennas.Length)
                            antennaPropertyAsString = _kraiAntennas[port - 1]?.GetAntennaProperty(antenna);
                        // The lock is taken per entry, not per batch, so Clear, RemoveEntry or
                        // saving can run between two entries of one batch.
                        try
                        {
                            await _readTagsLock.WaitAsync();
                            // Bit 0x100 of the first PC word is kept as PC_T and is part of the
                            // identity. The same EPC on the same port byte with the other bit
                            // value becomes a separate entry.
                            var pC_T = (epcListEntry.rguwPC[0] & 0x100) > 0;
                            var tagInList = _tags.FirstOrDefault(c =>
                                c.PortAndProperty == epcListEntry.ubPort && c.EPC.Compare(epcListEntry.pEPC) && c.PC_T == pC_T);
                            // A new entry gets one cycle, which matches the increment the existing
                            // entries received at the start of this cycle.
                            if (tagInList == null)
                            {
                                tagInList = new TagWithDataClass2(epcListEntry.pEPC, epcListEntry.ubPort,
                                    antennaPropertyAsString, pC_T);
                                tagInList.IncrementCycles();
                                _tags.Add(tagInList);
                            }

                            // Only the first sighting in a batch updates signal data and counts.
                            // Later sightings in the same batch only set MultipleTag, so Reads
                            // grows at most once per cycle.
                            if (!tagInList.ReadThisCycle)
                            {
                                tagInList.ReadThisCycle = true;
                                tagInList.MultipleTag = false;
                                tagInList.ColorValue = TagClass.MaxColorValue;
                                tagInList.LastRead = DateTime.Now;
                                tagInList.RSSI = epcListEntry.ubRSSI;
                                tagInList.RSSIDBM = epcListEntry.swRSSIdBmValue;
                                // Raw values are scaled here: frequency 866300 becomes 866.3 and
                                // phase 1234 becomes 123.4.
                                tagInList.Frequency = epcListEntry.udwFrequency / 1000.0;
                                tagInList.TagPhase = epcListEntry.uwTagPhase / 10.0;
                                ExtractPC(epcListEntry.rguwPC, tagInList);
                                tagInList.IncrementReads();
                                tagInList.ClearNonReads();
                            }
                            else
                            {
                                tagInList.MultipleTag = true;
                            }

                            // Data holds only the latest payload, as words starting at
                            // _memoryAddressRead. Notifications are paused while it is cleared and
                            // refilled, and the single Refresh afterwards redraws it once.
                            if (_readDataChecked)
                            {
                                tagInList.DataMemoryBank = _memoryBank.Key;
                                tagInList.Data.IsNotifying = false;
                                tagInList.Data.Clear();
                                if (epcListEntry.enTagErrorCode == tTagErrorCode.TAG_NO_ERROR)
                                {
                                    if (epcListEntry.rguwData != null)
                                    {
                                        tagInList.Data.AddRange(
                                            epcListEntry.rguwData.Select(c => new TagDataClass(_memoryAddressRead, c)));


                                        // Data2 keys payloads by their words as four-digit hex
                                        // joined without separators: words 0x1234 and 0x00AB give
                                        // "123400AB". A new payload gets its own entry with its
                                        // own metadata, starting at one cycle.
                                        var dataAsString = string.Join(null, epcListEntry.rguwData.Select(c => c.ToString("X4")));
                                        var tagData = tagInList.Data2.FirstOrDefault(c => c.DataAsString == dataAsString);
                                        if (tagData == null)
                                        {
                                            tagData = new TagDataClass2(new TagClass(tagInList.EPC)
                                            {
                                                Cycles = 1
                                            }, epcListEntry.rguwData, _memoryBank.Key);
                                            tagInList.Data2.Add(tagData);
                                        }

                                        // As with the tag itself, only the first sighting of a
                                        // payload in a cycle copies the signal values and counts a
                                        // read.
                                        if (!tagData.Metadata.ReadThisCycle)
                                        {
                                            tagData.Metadata.ReadThisCycle = true;

                                            tagData.Metadata.ColorValue = tagInList.ColorValue;
                                            tagData.Metadata.LastRead = tagInList.LastRead;
                                            tagData.Metadata.RSSI = tagInList.RSSI;
                                            tagData.Metadata.RSSIDBM = tagInList.RSSIDBM;
                                            tagData.Metadata.Frequency = tagInList.Frequency;
                                            tagData.Metadata.TagPhase = tagInList.TagPhase;
                                            tagData.Metadata.PC = tagInList.PC;
                                            tagData.Metadata.XPCW1 = tagInList.XPCW1;
                                            tagData.Metadata.XPCW2 = tagInList.XPCW2;
                                            tagData.Metadata.IncrementReads();
                                            tagData.Metadata.ClearNonReads();
                                        }
                                    }
                                }
                                else
                                {
                                    // On a tag error, Data stays empty for this read and Data2 is
                                    // left untouched.
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass($"{tagInList.EPCAsFormattedString}: {epcListEntry.enTagErrorCode.Translate()}", EnumMessageType.Error));
                                }

                                tagInList.Data.IsNotifying = true;
                                tagInList.Data.Refresh();
                            }

                            // One CSV line per processed entry, including repeat sightings in a
                            // batch. Fields are separated by ';'. Null PC words print as empty
                            // fields, times use the round-trip "O" format, and with data reading
                            // the bank and data string are appended.
                            if (_saveToFile)
                            {
                                var fileName =
                                    $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv"
                                        .ReplaceInvalidChars('_');
                                var completeFileName = Path.Combine(
                                    ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!,
                                    fileName);
                                string textToAppend;
                                if (_readDataChecked)
                                {
                                    textToAppend =
                                        $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency};{tagInList.DataMemoryBank};{tagInList.DataAsString}{Environment.NewLine}";
                                }
                                else
                                {
                                    textToAppend =
                                        $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency}{Environment.NewLine}";
                                }

                                // AppendText returns the exception instead of throwing. A failure
                                // switches SaveToFile off so later entries do not retry, and
                                // reports it in the status bar and a message box.
                                var exception = FileHandling.AppendText(completeFileName, textToAppend);
                                if (exception != null)
                                {
                                    SaveToFile = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                                    _dialogCoordinator.ShowMessageAsync(this, Resources.Error, exception.Message);
                                }
                            }
                        }
                        finally
                        {
                            _readTagsLock.Release();
                        }
                    }

                    // Closes the cycle: tags and payloads not read in this batch fade one color
                    // step and count one non-read.
                    try
                    {
                        await _readTagsLock.WaitAsync();
                        _tags.Where(c => !c.ReadThisCycle).Apply(c =>
                        {
                            c.DecrementColorValue();
                            c.IncrementNonReads();
                        });
                        _tags.Apply(c =>
                        {
                            c.Data2.Where(d => !d.Metadata.ReadThisCycle).Apply(d =>
                            {
                                d.Metadata.DecrementColorValue();
                                d.Metadata.IncrementNonReads();
                            });
                        });
                        // With the seconds option, an unread tag is removed once more than that
                        // many seconds have passed since LastRead; for example, a value of 5
                        // removes a tag last read 6 s ago. Otherwise it is removed once NonReads
                        // exceeds the value; for example, a value of 3 removes it at a NonReads of
                        // 4.
                        if (_isRemoveRedTagsChecked)
                        {
                            List<TagWithDataClass2> itemsToRemove;
                            if (_isRemoveRedTagsAfterSecondsChecked)
                            {
                                var now = DateTime.Now;
                                itemsToRemove = _tags.Where(c =>
                                    !c.ReadThisCycle &&
                                    now - c.LastRead > TimeSpan.FromSeconds(_removeRedTagsAfterValue))
                                    .ToList();
                            }
                            else
                            {
                                itemsToRemove = _tags.Where(c => !c.ReadThisCycle &&
                                                                 c.NonReads > _removeRedTagsAfterValue).ToList();
                            }

                            if (itemsToRemove.Count > 0)
                            {
                                _tags.RemoveRange(itemsToRemove);
                            }
                        }

                        // Counts entries that are distinct under TagClass.EPCComparer. The result
                        // can be lower than _tags.Count, since entries differing only in port byte
                        // or PC T bit may compare equal.
                        NumberOfUniqueTags = _tags.Distinct(TagClass.EPCComparer).Count();

                    }
                    finally
                    {
                        _readTagsLock.Release();
                    }
                }
            }

            // Results that arrived after the cancel are discarded so that nothing from this run
            // remains queued.
            while (!tagList.IsEmpty)
                tagList.TryDequeue(out _);

            // Restores the mask and default handlers only after the loop, so callbacks during the
            // run still reached processTags.
            await SetOldExtendedResultFlagMask();
            GlobalReader.Reader.SetResultHandlerSyncReadDataUntilEndOfBankAny(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncReadDataUntilEndOfBankAny);
            GlobalReader.Reader.SetResultHandlerSyncReadDataAny(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncReadDataAny);
            GlobalReader.Reader.SetResultHandlerSyncBulkGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncGetEPCs);
            GlobalReader.Reader.SetResultHandlerSyncGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncGetEPCs);
            // Disposed once the original handlers are back. Nulling the captured local lets a late
            // processTags call skip its Release.
            semaphoreSlim.Dispose();
            semaphoreSlim = null;
        }

        /// <summary>
        /// Runs one asynchronous inventory or read-data command that keeps reporting until stopped.
        /// Status callbacks go to processSync, and coming, going and data-changing reports go to
        /// processAsync, which only queues them. The loop starts only after the first heartbeat
        /// arrives within CommandTimeout. It then drains the queue until TaskCancelled is set by a
        /// STOP flag, an error flag or the user.
        /// </summary>
        async Task ASyncGetEPCsTask()
        {
            var semaphoreSlimSync = new SemaphoreSlim(0);
            var semaphoreSlimAsync = new SemaphoreSlim(0);
            await SetNewExtendedResultFlagMask();
            try
            {
                await _readTagsLock.WaitAsync();
                // The reader supplies read counts in this mode, so the locally kept Cycles and
                // Reads are cleared. Every tag and payload starts dimmed until a COMING event
                // lights it.
                _tags.Apply(c =>
                {
                    c.Cycles = null;
                    c.Reads = null;
                    c.ColorValue = TagClass.MinColorValue;
                    c.Data2.Apply(d => { d.Metadata.ColorValue = TagClass.MinColorValue; });
                });
            }
            finally
            {
                _readTagsLock.Release();
            }

            // Each item pairs the event kind with the entries it applies to, so the loop can
            // process every batch under its own flag.
            var totalTagList = new ConcurrentQueue<(tComingGoingFlag, tEPCListEntry[])>();
            // Runs on the reader callback. Any flag other than success or memory-bank-out-of-range
            // is reported and cancels the run, and a transmit error also broadcasts lost
            // communication. A STOP flag cancels regardless of the result flag. A HEARTBEAT
            // releases the semaphore the method waits on after sending the command.
            var processSync = new Action<string, tResultFlag, tStartStopHeartbeatFlag>((method, resultFlag, startStopHeartbeatFlag) =>
            {
                if (resultFlag == tResultFlag.RESULT_SUCCESS ||
                    resultFlag == tResultFlag.RESULT_TAGS_MEMORYBANK_OUTOFRANGE)
                {
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{method}: {resultFlag.Translate()}: {startStopHeartbeatFlag.Translate()}",
                        EnumMessageType.Info));
                }
                else
                {
                    if (resultFlag == tResultFlag.RESULT_TRANSMIT_ERROR)
                        _eventAggregator.PublishOnBackgroundThreadAsync(
                            new CaliburnMessageClass(ReaderStartV3.Caliburn.EnumMessageType.NoCommunicationStandard));
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"{method}: {resultFlag.Translate()}: {startStopHeartbeatFlag.Translate()}",
                        EnumMessageType.Error));
                    TaskCancelled = true;
                }

                if (startStopHeartbeatFlag == tStartStopHeartbeatFlag.STOP)
                {
                    TaskCancelled = true;

                }
                else if (startStopHeartbeatFlag == tStartStopHeartbeatFlag.HEARTBEAT)
                {
                    semaphoreSlimSync.Release();
                }
            });
            // Only queues the event and wakes the loop, keeping the reader callback short.
            var processAsync = new Action<tComingGoingFlag, tEPCListEntry[]>((comingGoingFlag, epcList) =>
            {
                totalTagList.Enqueue((comingGoingFlag, epcList));
                semaphoreSlimAsync.Release();
            });
            // The three asynchronous handler pairs are replaced so that every command variant
            // feeds processSync and processAsync. They are restored after the run.
            GlobalReader.Reader.SetResultHandlerASyncReadDataUntilEndOfBankAny(
                (dummy0, resultFlag, startStopHeartbeatFlag) =>
                {
                    processSync($"{nameof(GlobalReader.Reader.ASyncReadDataUntilEndOfBankAny)}", resultFlag, startStopHeartbeatFlag);
                },
                (dummy0, comingGoingFlag, dummy1, epcList) =>
                {
                    processAsync(comingGoingFlag, epcList);
                });
            GlobalReader.Reader.SetResultHandlerASyncReadDataAny(
                (dummy0, resultFlag, startStopHeartbeatFlag) =>
                {
                    processSync($"{nameof(GlobalReader.Reader.ASyncReadDataAny)}", resultFlag, startStopHeartbeatFlag);
                },
                (dummy0, comingGoingFlag, dummy1, epcList) =>
                {
                    processAsync(comingGoingFlag, epcList);
                });
            GlobalReader.Reader.SetResultHandlerASyncGetEPCs(
                (dummy0, resultFlag, startStopHeartbeatFlag) =>
                {
                    processSync($"{nameof(GlobalReader.Reader.ASyncGetEPCs)}", resultFlag, startStopHeartbeatFlag);
                },
                (dummy0, comingGoingFlag, dummy1, epcList) =>
                {
                    processAsync(comingGoingFlag, epcList);
                });

            // Mirrors the synchronous choice, except that there is no bulk variant here. The
            // reader's return code only decides whether to wait for the first heartbeat.
            tReaderErrorCode readerErrorCode;
            string info;
            if (_readDataChecked)
            {
                if (_memoryBankCheckedReadExactly)
                {
                    readerErrorCode =
                        await Task.Run(() => GlobalReader.Reader.ASyncReadDataAny(0, (tTagMemoryBank)_memoryBank!.Value,
                            _memoryAddressRead, _wordCount));
                    info = $"{nameof(GlobalReader.Reader.ASyncReadDataAny)}: {readerErrorCode.Translate()}";
                }
                else
                {
                    readerErrorCode = await Task.Run(() => GlobalReader.Reader.ASyncReadDataUntilEndOfBankAny(0,
                        (tTagMemoryBank)_memoryBank!.Value, _memoryAddressRead, _wordCount));
                    info =
                        $"{nameof(GlobalReader.Reader.ASyncReadDataUntilEndOfBankAny)}: {readerErrorCode.Translate()}";
                }
            }
            else
            {
                readerErrorCode = await Task.Run(() => GlobalReader.Reader.ASyncGetEPCs());
                info = $"{nameof(GlobalReader.Reader.ASyncGetEPCs)}: {readerErrorCode.Translate()}";
            }

            if (readerErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                // Waits at most CommandTimeout ms for the first heartbeat. If none arrives, the
                // run is cancelled and reported as a timeout, and the loop never starts.
                if (await semaphoreSlimSync.WaitAsync(TimeSpan.FromMilliseconds(ApplicationSettings.CommandTimeout)))
                {
                    // Removing the handler before adding it keeps exactly one subscription even if
                    // an earlier run left one attached.
                    _tagRateTimer.Elapsed -= TagRateTimerOnElapsed;
                    _tagRateTimer.Elapsed += TagRateTimerOnElapsed;
                    _tagRateTimer.Start();

                    // Unlike the synchronous loop, nothing here counts cycles or removes tags;
                    // color and Reads change only on reader events.
                    while (!_taskCancelled)
                    {
                        // Waits up to 50 ms for a new batch but still proceeds if items remain
                        // queued, so a cancel is seen within about that time.
                        if (await semaphoreSlimAsync.WaitAsync(50) || !totalTagList.IsEmpty)
                        {
                            if (totalTagList.TryDequeue(out var tagList))
                            {
                                foreach (var tag in tagList.Item2)
                                {
                                    // Same port and antenna split as in the synchronous loop: for
                                    // example, 0x23 gives port 3 and antenna 2.
                                    var port = tag.ubPort % 16;
                                    var antenna = tag.ubPort / 16;
                                    string? antennaPropertyAsString = null;
                                    if (port > 0 && antenna > 0 && port <= _kraiAntennas.Length)
                                        antennaPropertyAsString = _kraiAntennas[port - 1]?.GetAntennaProperty(antenna);
                                    try
                                    {
                                        await _readTagsLock.WaitAsync();
                                        var pC_T = (tag.rguwPC[0] & 0x100) > 0;
                                        var tagInList = _tags.FirstOrDefault(c =>
                                            c.PortAndProperty == tag.ubPort && c.EPC.Compare(tag.pEPC) && c.PC_T == pC_T);
                                        if (tagInList == null)
                                        {
                                            // New entries get no cycle increment here, since
                                            // counts come from the reader's GOING report.
                                            tagInList = new TagWithDataClass2(tag.pEPC, tag.ubPort, antennaPropertyAsString, pC_T);
                                            _tags.Add(tagInList);
                                        }

                                        // GOING dims the entry and its payloads and stores the
                                        // reader's read count. COMING lights the entry, refreshes
                                        // signal data and clears Reads until the tag leaves.
                                        // DATACHANGING refreshes signal data but keeps Reads and
                                        // the payloads.
                                        switch (tagList.Item1)
                                        {
                                            case tComingGoingFlag.GOING:
                                                tagInList.ColorValue = TagClass.MinColorValue;
                                                tagInList.Reads = tag.uwReadCount;
                                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                                    new StatusDataClass(
                                                        $"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.Going}",
                                                        EnumMessageType.Info));
                                                tagInList.Data2.Apply(c => { c.Metadata.ColorValue = TagClass.MinColorValue; });
                                                break;
                                            case tComingGoingFlag.COMING:
                                                tagInList.ColorValue = TagClass.MaxColorValue;
                                                tagInList.LastRead = DateTime.Now;
                                                tagInList.Reads = null;
                                                tagInList.RSSI = tag.ubRSSI;
                                                tagInList.RSSIDBM = tag.swRSSIdBmValue;
                                                tagInList.Frequency = tag.udwFrequency / 1000.0;
                                                tagInList.TagPhase = tag.uwTagPhase / 10.0;
                                                ExtractPC(tag.rguwPC, tagInList);
                                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                                    new StatusDataClass(
                                                        $"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.Coming}",
                                                        EnumMessageType.Info));
                                                // Only COMING replaces read data. Payload metadata
                                                // is lit and copied without the per-cycle
                                                // bookkeeping used in synchronous mode.
                                                if (_readDataChecked)
                                                {
                                                    tagInList.DataMemoryBank = _memoryBank.Key;
                                                    tagInList.Data.IsNotifying = false;
                                                    tagInList.Data.Clear();
                                                    if (tag.enTagErrorCode == tTagErrorCode.TAG_NO_ERROR)
                                                    {
                                                        if (tag.rguwData != null)
                                                        {
                                                            var dataAsString = string.Join(null, tag.rguwData.Select(c => c.ToString("X4")));
                                                            var tagData = tagInList.Data2.FirstOrDefault(c => c.DataAsString == dataAsString);
                                                            if (tagData == null)
                                                            {
                                                                tagData = new TagDataClass2(new TagClass(tagInList.EPC)
                                                                {
                                                                    Cycles = 1
                                                                }, tag.rguwData, _memoryBank.Key);
                                                                tagInList.Data2.Add(tagData);
                                                            }

                                                            tagData.Metadata.ColorValue = TagClass.MaxColorValue;
                                                            tagData.Metadata.LastRead = tagInList.LastRead;
                                                            tagData.Metadata.RSSI = tagInList.RSSI;
                                                            tagData.Metadata.RSSIDBM = tagInList.RSSIDBM;
                                                            tagData.Metadata.Frequency = tagInList.Frequency;
                                                            tagData.Metadata.TagPhase = tagInList.TagPhase;
                                                            tagInList.Data.AddRange(
                                                                tag.rguwData.Select(c => new TagDataClass(_memoryAddressRead, c)));

                                                        }
                                                    }
                                                    else
                                                    {
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                                            new StatusDataClass(
                                                                $"{tagInList.EPCAsFormattedString}: {tag.enTagErrorCode.Translate()}", EnumMessageType.Error));
                                                    }

                                                    tagInList.Data.IsNotifying = true;
                                                    tagInList.Data.Refresh();
                                                }
                                                break;
                                            case tComingGoingFlag.DATACHANGING:
                                                tagInList.ColorValue = TagClass.MaxColorValue;
                                                tagInList.LastRead = DateTime.Now;
                                                tagInList.RSSI = tag.ubRSSI;
                                                tagInList.RSSIDBM = tag.swRSSIdBmValue;
                                                tagInList.Frequency = tag.udwFrequency / 1000.0;
                                                tagInList.TagPhase = tag.uwTagPhase / 10.0;
                                                ExtractPC(tag.rguwPC, tagInList);
                                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                                    new StatusDataClass(
                                                        $"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.DataChanging}",
                                                        EnumMessageType.Info));
                                                break;
                                        }

                                        // Adds the event as the enum's text plus the reader's read
                                        // count. The count is empty while the tag is present,
                                        // because COMING clears it.
                                        if (_saveToFile)
                                        {
                                            var fileName =
                                                $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv"
                                                    .ReplaceInvalidChars('_');
                                            var completeFileName = Path.Combine(
                                                ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!,
                                                fileName);
                                            string textToAppend;
                                            if (_readDataChecked)
                                            {
                                                textToAppend =
                                                    $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency};{tagInList.DataMemoryBank};{tagInList.DataAsString};{tagList.Item1};{tagInList.Reads}{Environment.NewLine}";
                                            }
                                            else
                                            {
                                                textToAppend =
                                                    $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency};{tagList.Item1};{tagInList.Reads}{Environment.NewLine}";
                                            }

                                            var exception = FileHandling.AppendText(completeFileName, textToAppend);
                                            if (exception != null)
                                            {
                                                SaveToFile = false;
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                                                _dialogCoordinator.ShowMessageAsync(this, Resources.Error, exception.Message);
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        _readTagsLock.Release();
                                    }
                                }

                                // Recounted once per batch, after all of its entries are merged.
                                try
                                {
                                    await _readTagsLock.WaitAsync();
                                    NumberOfUniqueTags = _tags.Distinct(TagClass.EPCComparer).Count();

                                }
                                finally
                                {
                                    _readTagsLock.Release();
                                }
                            }
                        }
                    }

                    // The timer and its subscription are dropped only on the path that started
                    // them.
                    _tagRateTimer.Stop();
                    _tagRateTimer.Elapsed -= TagRateTimerOnElapsed;

                }
                else
                {
                    // No heartbeat within the timeout: the command is treated as failed, even
                    // though the reader accepted it.
                    TaskCancelled = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{info}: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                TaskCancelled = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{info}: {readerErrorCode.Translate()}", EnumMessageType.Error));
            }

            // Runs on every path, including timeout and rejection, so the mask and handlers always
            // return to their defaults.
            await SetOldExtendedResultFlagMask();
            GlobalReader.Reader.SetResultHandlerASyncReadDataUntilEndOfBankAny(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncReadDataUntilEndOfBankAnySync, RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncReadDataUntilEndOfBankAnyASync);
            GlobalReader.Reader.SetResultHandlerASyncReadDataAny(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncReadDataAnySync, RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncReadDataAnyASync);
            GlobalReader.Reader.SetResultHandlerASyncGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncGetEPCsSync, RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncGetEPCsASync);
            semaphoreSlimSync.Dispose();
            semaphoreSlimAsync.Dispose();
        }

        /// <summary>
        /// Sends no command. It listens for plain and bulk synchronous inventory results and merges
        /// each into _tags as one cycle, like SyncGetEPCsTask but without data reading or rate
        /// measurement. Failed result flags are reported but do not end it. It ends only when
        /// TaskCancelled is set or the reader disconnects.
        /// </summary>
        async Task SyncGetEPCsWaitForEventTask()
        {
            var semaphoreSlim = new SemaphoreSlim(0);
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.WaitingForSyncGetEPCsEvent, EnumMessageType.Info));
            var tagList = new ConcurrentQueue<tEPCListEntry[]>();
            // Only usable results are queued and signalled. Other flags produce just a status
            // message.
            GlobalReader.Reader.SetResultHandlerSyncGetEPCs((dummy0, resultFlag, dummy1, epcList) =>
            {
                if (resultFlag == tResultFlag.RESULT_SUCCESS ||
                    resultFlag == tResultFlag.RESULT_TAGS_MEMORYBANK_OUTOFRANGE)
                {
                    tagList.Enqueue(epcList);
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(GlobalReader.Reader.SyncGetEPCs)}: {resultFlag.Translate()}", EnumMessageType.Info));
                    semaphoreSlim.Release();
                }
                else
                {
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(GlobalReader.Reader.SyncGetEPCs)}: {resultFlag.Translate()}",
                        EnumMessageType.Error));
                }
            });
            GlobalReader.Reader.SetResultHandlerSyncBulkGetEPCs((dummy0, resultFlag, dummy1, epcList) =>
            {
                if (resultFlag == tResultFlag.RESULT_SUCCESS ||
                    resultFlag == tResultFlag.RESULT_TAGS_MEMORYBANK_OUTOFRANGE)
                {
                    tagList.Enqueue(epcList);
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(GlobalReader.Reader.SyncBulkGetEPCs)}: {resultFlag.Translate()}", EnumMessageType.Info));
                    semaphoreSlim.Release();
                }
                else
                {
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"{nameof(GlobalReader.Reader.SyncBulkGetEPCs)}: {resultFlag.Translate()}", EnumMessageType.Error));
                }
            });
            await SetNewExtendedResultFlagMask();
            // GlobalReader.IsConnected is also checked, because without a command of its own this
            // loop would otherwise wait forever after a disconnect.
            while (!_taskCancelled && GlobalReader.IsConnected)
            {
                var tagsAvailable = !tagList.IsEmpty;
                if (!tagsAvailable)
                    tagsAvailable = await semaphoreSlim.WaitAsync(50);

                // The cycle reset runs before the dequeue, so a semaphore count left over from an
                // already drained batch still counts as a cycle with no sightings.
                if (tagsAvailable)
                {
                    try
                    {
                        await _readTagsLock.WaitAsync();
                        _tags.Apply(c =>
                        {
                            c.ReadThisCycle = false;
                            c.IncrementCycles();
                        });
                    }
                    finally
                    {
                        _readTagsLock.Release();
                    }

                    if (tagList.TryDequeue(out var epcListEntries))
                    {
                        foreach (var epcListEntry in epcListEntries)
                        {

                            var port = epcListEntry.ubPort % 16;
                            var antenna = epcListEntry.ubPort / 16;
                            string? antennaPropertyAsString = null;
                            if (port > 0 && antenna > 0 && port <= _kraiAntennas.Length)
                                antennaPropertyAsString = _kraiAntennas[port - 1]?.GetAntennaProperty(antenna);
                            try
                            {
                                await _readTagsLock.WaitAsync();
                                var pC_T = (epcListEntry.rguwPC[0] & 0x100) > 0;
                                var tagInList = _tags.FirstOrDefault(c =>
                                    c.PortAndProperty == epcListEntry.ubPort && c.EPC.Compare(epcListEntry.pEPC) && c.PC_T == pC_T);
                                if (tagInList == null)
                                {
                                    tagInList = new TagWithDataClass2(epcListEntry.pEPC, epcListEntry.ubPort,
                                        antennaPropertyAsString, pC_T);
                                    tagInList.IncrementCycles();
                                    _tags.Add(tagInList);
                                }

                                if (!tagInList.ReadThisCycle)
                                {
                                    tagInList.ReadThisCycle = true;
                                    tagInList.MultipleTag = false;
                                    tagInList.ColorValue = TagClass.MaxColorValue;
                                    tagInList.LastRead = DateTime.Now;
                                    tagInList.RSSI = epcListEntry.ubRSSI;
                                    tagInList.RSSIDBM = epcListEntry.swRSSIdBmValue;
                                    tagInList.Frequency = epcListEntry.udwFrequency / 1000.0;
                                    tagInList.TagPhase = epcListEntry.uwTagPhase / 10.0;
                                    ExtractPC(epcListEntry.rguwPC, tagInList);
                                    tagInList.IncrementReads();
                                    tagInList.ClearNonReads();
                                }
                                else
                                {
                                    tagInList.MultipleTag = true;
                                }

                                if (_saveToFile)
                                {
                                    var fileName =
                                        $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv"
                                            .ReplaceInvalidChars('_');
                                    var completeFileName = Path.Combine(
                                        ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!,
                                        fileName);
                                    // The same columns as the synchronous log, without the data
                                    // fields.
                                    var textToAppend =
                                        $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency}{Environment.NewLine}";
                                    var exception = FileHandling.AppendText(completeFileName, textToAppend);
                                    if (exception != null)
                                    {
                                        SaveToFile = false;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                                        _dialogCoordinator.ShowMessageAsync(this, Resources.Error, exception.Message);
                                    }
                                }
                            }
                            finally
                            {
                                _readTagsLock.Release();
                            }
                        }

                        // Same end-of-cycle rule as SyncGetEPCsTask, applied to tags only, since
                        // no payloads are read here.
                        try
                        {
                            await _readTagsLock.WaitAsync();
                            _tags.Where(c => !c.ReadThisCycle).Apply(c =>
                            {
                                c.DecrementColorValue();
                                c.IncrementNonReads();
                            });
                            if (_isRemoveRedTagsChecked)
                            {
                                List<TagWithDataClass2> itemsToRemove;
                                if (_isRemoveRedTagsAfterSecondsChecked)
                                {
                                    var now = DateTime.Now;
                                    itemsToRemove = _tags.Where(c =>
                                        !c.ReadThisCycle && now - c.LastRead > TimeSpan.FromSeconds(_removeRedTagsAfterValue))
                                        .ToList();
                                }
                                else
                                {
                                    itemsToRemove = _tags.Where(c => !c.ReadThisCycle &&
                                                                     c.NonReads > _removeRedTagsAfterValue).ToList();
                                }

                                if (itemsToRemove.Any())
                                {
                                    _tags.RemoveRange(itemsToRemove);
                                }
                            }

                            NumberOfUniqueTags = _tags.Distinct(TagClass.EPCComparer).Count();
                        }
                        finally
                        {
                            _readTagsLock.Release();
                        }
                    }
                }
            }

            // Only the two inventory handlers were replaced, so only those two are restored.
            await SetOldExtendedResultFlagMask();

            GlobalReader.Reader.SetResultHandlerSyncGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncGetEPCs);
            GlobalReader.Reader.SetResultHandlerSyncBulkGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerSyncGetEPCs);
            semaphoreSlim.Dispose();
        }

        /// <summary>
        /// Listens for asynchronous inventory reports without sending a command. Coming, going and
        /// data-changing events are merged like in ASyncGetEPCsTask, but without read data. Status
        /// callbacks are only reported, so a STOP from the reader does not end the loop; only
        /// TaskCancelled or a disconnect does. The tag rate timer runs for the whole wait.
        /// </summary>
        async Task ASyncGetEPCsWaitForEventTask()
        {
            var semaphoreSlim = new SemaphoreSlim(0);
            await SetNewExtendedResultFlagMask();
            try
            {
                await _readTagsLock.WaitAsync();
                _tags.Apply(c =>
                {
                    // Counts come from the reader's GOING reports, so the local ones are cleared
                    // and every entry starts dimmed.
                    c.Cycles = null;
                    c.Reads = null;
                    c.ColorValue = TagClass.MinColorValue;
                });
            }
            finally
            {
                _readTagsLock.Release();
            }

            _tagRateTimer.Elapsed -= TagRateTimerOnElapsed;
            _tagRateTimer.Elapsed += TagRateTimerOnElapsed;
            _tagRateTimer.Start();
            var tagList = new ConcurrentQueue<(tComingGoingFlag, tEPCListEntry[])>();
            // The status half only posts a message. The report half queues the event and wakes the
            // loop.
            GlobalReader.Reader.SetResultHandlerASyncGetEPCs((dummy0, resultFlag, startStopHeartbeatFlag) =>
                {
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(GlobalReader.Reader.ASyncGetEPCs)}: {resultFlag.Translate()}: {startStopHeartbeatFlag.Translate()}",
                        EnumMessageType.Info));
                },
                (dummy0, comingGoingFlag, dummy1, epcList) =>
                {
                    tagList.Enqueue((comingGoingFlag, epcList));
                    semaphoreSlim.Release();
                });
            while (!_taskCancelled && GlobalReader.IsConnected)
            {
                var tagsAvailable = !tagList.IsEmpty;
                if (!tagsAvailable)
                    tagsAvailable = await semaphoreSlim.WaitAsync(50);

                if (tagsAvailable && tagList.TryDequeue(out var epcList))
                {
                    foreach (var epcListEntry in epcList.Item2)
                    {
                        var port = epcListEntry.ubPort % 16;
                        var antenna = epcListEntry.ubPort / 16;
                        string? antennaPropertyAsString = null;
                        if (port > 0 && antenna > 0 && port <= _kraiAntennas.Length)
                            antennaPropertyAsString = _kraiAntennas[port - 1]?.GetAntennaProperty(antenna);
                        try
                        {
                            await _readTagsLock.WaitAsync();
                            var pC_T = (epcListEntry.rguwPC[0] & 0x100) > 0;
                            var tagInList = _tags.FirstOrDefault(
                                c => c.PortAndProperty == epcListEntry.ubPort && c.EPC.Compare(epcListEntry.pEPC) && c.PC_T == pC_T);
                            if (tagInList == null)
                            {
                                tagInList = new TagWithDataClass2(epcListEntry.pEPC, epcListEntry.ubPort,
                                    antennaPropertyAsString, pC_T);
                                _tags.Add(tagInList);
                            }

                            switch (epcList.Item1)
                            {
                                case tComingGoingFlag.GOING:
                                    tagInList.ColorValue = TagClass.MinColorValue;
                                    tagInList.Reads = epcListEntry.uwReadCount;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.Going}",
                                        EnumMessageType.Info));
                                    break;
                                case tComingGoingFlag.COMING:
                                    tagInList.ColorValue = TagClass.MaxColorValue;
                                    tagInList.LastRead = DateTime.Now;
                                    tagInList.Reads = null;
                                    tagInList.RSSI = epcListEntry.ubRSSI;
                                    tagInList.RSSIDBM = epcListEntry.swRSSIdBmValue;
                                    tagInList.Frequency = epcListEntry.udwFrequency / 1000.0;
                                    tagInList.TagPhase = epcListEntry.uwTagPhase / 10.0;
                                    ExtractPC(epcListEntry.rguwPC, tagInList);

                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.Coming}",
                                        EnumMessageType.Info));
                                    break;
                                case tComingGoingFlag.DATACHANGING:
                                    tagInList.ColorValue = TagClass.MaxColorValue;
                                    tagInList.LastRead = DateTime.Now;
                                    tagInList.RSSI = epcListEntry.ubRSSI;
                                    tagInList.RSSIDBM = epcListEntry.swRSSIdBmValue;
                                    tagInList.Frequency = epcListEntry.udwFrequency / 1000.0;
                                    tagInList.TagPhase = epcListEntry.uwTagPhase / 10.0;
                                    ExtractPC(epcListEntry.rguwPC, tagInList);
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                        $"{Resources.Tag} {tagInList.EPCAsFormattedString}: {Resources.DataChanging}",
                                        EnumMessageType.Info));
                                    break;
                            }

                            if (_saveToFile)
                            {
                                var fileName =
                                    $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv"
                                        .ReplaceInvalidChars('_');
                                var completeFileName = Path.Combine(
                                    ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root!,
                                    fileName);
                                // Written as lowercase words here, whereas ASyncGetEPCsTask writes
                                // the enum's own text.
                                var comingGoing = epcList.Item1 == tComingGoingFlag.GOING
                                    ? "going"
                                    : epcList.Item1 == tComingGoingFlag.COMING ? "coming" : "datachanging";
                                var textToAppend =
                                    $"{tagInList.EPCBitCount};{tagInList.EPCAsString};{tagInList.PC:X4};{tagInList.XPCW1:X4};{tagInList.XPCW2:X4};{tagInList.Port};{tagInList.PropertyAsString};{tagInList.RSSI};{tagInList.RSSIDBMDouble:0.0};{tagInList.FirstRead:O};{tagInList.LastRead:O};{tagInList.TagPhase};{tagInList.Frequency};{comingGoing};{tagInList.Reads}{Environment.NewLine}";
                                var exception = FileHandling.AppendText(completeFileName, textToAppend);
                                if (exception != null)
                                {
                                    SaveToFile = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                                    _dialogCoordinator.ShowMessageAsync(this, Resources.Error, exception.Message);
                                }
                            }
                        }
                        finally
                        {
                            _readTagsLock.Release();
                        }
                    }

                    try
                    {
                        await _readTagsLock.WaitAsync();
                        NumberOfUniqueTags = _tags.Distinct(TagClass.EPCComparer).Count();
                    }
                    finally
                    {
                        _readTagsLock.Release();
                    }
                }
            }

            // The timer was started at the top without conditions, so it is stopped here on every
            // exit.
            _tagRateTimer.Elapsed -= TagRateTimerOnElapsed;
            _tagRateTimer.Stop();
            await SetOldExtendedResultFlagMask();
            GlobalReader.Reader.SetResultHandlerASyncGetEPCs(RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncGetEPCsSync, RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.ResultHandlerASyncGetEPCsASync);
            semaphoreSlim.Dispose();
        }
        #endregion

        #region SpecialConfigID

        /// <summary>
        /// Takes a raw config ID and writes the matching expert property, which already holds the
        /// new value, as 1 or 0. On success the active parameter set is saved on the reader. On
        /// failure the reader's actual value is read back into the property, so the checkbox shows
        /// what the reader has. With ConfigureAwait(false), the later property sets may run on a
        /// pool thread.
        /// </summary>
        public async void SetParameterByConfigID(uint configIDAsUInt)
        {
            var configID = (tConfigId)configIDAsUInt;
            switch (configID)
            {
                // This ID carries TransmitGetEPCsPreSelect.
                case tConfigId.CONFIG_SELFINTERFERENCECANCELLATIONENABLEINIT:
                    {
                        var (ok, info) = await SetParameterByConfigIDTask(configID,
                            _transmitGetEPCsPreSelect ? 1u : 0).ConfigureAwait(false);
                        if (ok)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Info)).ConfigureAwait(false);
                            var (ok2, info2) = await SaveActiveParameterSetTask().ConfigureAwait(false);
                            if (ok2)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Error)).ConfigureAwait(false);
                            var (ok3, value, info3) = await GetParameterByConfigIDTask(configID).ConfigureAwait(false);
                            if (ok3)
                            {
                                TransmitGetEPCsPreSelect = value != 0;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info3, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info3, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                    }
                    break;
                // This ID carries SelfJammerCancelation.
                case tConfigId.CONFIG_SELFJAMMERCANCELLATIONENABLE:
                    {
                        var (ok, info) = await SetParameterByConfigIDTask(configID, _selfJammerCancelation ? 1u : 0).ConfigureAwait(false);
                        if (ok)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Info)).ConfigureAwait(false);
                            var (ok2, info2) = await SaveActiveParameterSetTask().ConfigureAwait(false);
                            if (ok2)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Error)).ConfigureAwait(false);
                            var (ok3, value, info3) = await GetParameterByConfigIDTask(configID).ConfigureAwait(false);
                            if (ok3)
                            {
                                SelfJammerCancelation = value != 0;
                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                    new StatusDataClass(info3, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                    new StatusDataClass(info3, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                    }
                    break;
                // This ID carries TransmitSelectIfNoFilterIsOn.
                case tConfigId.CONFIG_SELECTTRANSMITIF_NOFILTER_ON:
                    {
                        var (ok, info) = await SetParameterByConfigIDTask(configID,
                            _transmitSelectIfNoFilterIsOn ? 1u : 0).ConfigureAwait(false);
                        if (ok)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Info)).ConfigureAwait(false);
                            var (ok2, info2) = await SaveActiveParameterSetTask().ConfigureAwait(false);
                            if (ok2)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info2, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, EnumMessageType.Error)).ConfigureAwait(false);
                            var (ok3, value, info3) = await GetParameterByConfigIDTask(configID).ConfigureAwait(false);
                            if (ok3)
                            {
                                TransmitSelectIfNoFilterIsOn = value != 0;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info3, EnumMessageType.Info)).ConfigureAwait(false);
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info3, EnumMessageType.Error)).ConfigureAwait(false);
                            }
                        }
                    }
                    break;
                default:
                    // Unknown IDs are shown in hex with at least four digits; for example, 18
                    // appears as 0x0012.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Unknown}: 0x{configIDAsUInt:X4}",
                        EnumMessageType.Error)).ConfigureAwait(false);
                    break;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Flattens the reader reply into ok, value and a status text. Value stays 0 unless the
        /// error code, the timeout check and the result flag all pass. Each failing stage names
        /// itself in the text.
        /// </summary>
        private static async Task<(bool ok, uint value, string info)> GetParameterByConfigIDTask(tConfigId configID)
        {
            var ok = false;
            uint value = 0;
            string info;
            var r = await ReaderFunctionsClass.ReaderFunctions.GetParameterByConfigIDTask(configID).ConfigureAwait(false);
            if (r.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                    {
                        ok = true;
                        value = r.ResultData.Value;
                        info = $"GetParameterByConfigID({configID}): {Resources.Successful}";
                    }
                    else
                    {
                        info = $"GetParameterByConfigID({configID}): {r.ResultData.ResultFlag.Translate()}";
                    }
                }
                else
                {
                    info = $"GetParameterByConfigID({configID}): {Resources.Timeout}";
                }
            }
            else
            {
                info = $"GetParameterByConfigID({configID}): {r.ReaderErrorCode.Translate()}";
            }

            return (ok, value, info);
        }

        /// <summary>
        /// Same staging as GetParameterByConfigIDTask. The text includes the ID and the written
        /// value, for example "SetParameterByConfigID(id, 1)".
        /// </summary>
        private static async Task<(bool ok, string info)> SetParameterByConfigIDTask(tConfigId configID, uint configIDValue)
        {
            var ok = false;
            string info;
            var r = await ReaderFunctionsClass.ReaderFunctions.SetParameterByConfigIDTask(configID, configIDValue).ConfigureAwait(false);
            if (r.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                    {
                        ok = true;
                        info = $"SetParameterByConfigID({configID}, {configIDValue}): {Resources.Successful}";
                    }
                    else
                    {
                        info = $"SetParameterByConfigID({configID}, {configIDValue}): {r.ResultData.ResultFlag.Translate()}";
                    }
                }
                else
                {
                    info = $"SetParameterByConfigID({configID}, {configIDValue}): {Resources.Timeout}";
                }
            }
            else
            {
                info = $"SetParameterByConfigID({configID}, {configIDValue}): {r.ReaderErrorCode.Translate()}";
            }

            return (ok, info);
        }

        /// <summary>
        /// Persists the active parameter set on the reader. It reports through the same three-stage
        /// check as the other config helpers.
        /// </summary>
        private static async Task<(bool ok, string info)> SaveActiveParameterSetTask()
        {
            var ok = false;
            string info;
            var r = await ReaderFunctionsClass.ReaderFunctions.SaveActiveParameterSetTask().ConfigureAwait(false);
            if (r.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                    {
                        ok = true;
                        info = $"SaveActiveParameterSet: {Resources.Successful}";
                    }
                    else
                    {
                        info = $"SaveActiveParameterSet: {r.ResultData.ResultFlag.Translate()}";
                    }
                }
                else
                {
                    info = $"SaveActiveParameterSet: {Resources.Timeout}";
                }
            }
            else
            {
                info = $"SaveActiveParameterSet: {r.ReaderErrorCode.Translate()}";
            }

            return (ok, info);
        }

        /// <summary>
        /// Copies up to three protocol-control words onto the tag. Words that are not indicated or
        /// not present stay null, so values from an earlier read are cleared. For example, {0x3200,
        /// 0x8001, 0x0005} sets all three words, while {0x3000} sets only PC because bit 0x200 is
        /// clear. An empty array sets all three to null.
        /// </summary>
        private static void ExtractPC(ushort[] rguwPC, TagClass tagInList)
        {
            ushort? pC = null;
            ushort? xpcW1 = null;
            ushort? xpcW2 = null;
            if (rguwPC.Length >= 1)
            {
                pC = rguwPC[0];
                if ((pC & 0x200) > 0) //EPC Extended
                {
                    if (rguwPC.Length >= 2)
                    {
                        xpcW1 = rguwPC[1];
                        if ((xpcW1 & 0x8000) > 0 && rguwPC.Length >= 3) //XPC2 Present
                        {
                            xpcW2 = rguwPC[2];
                        }
                    }
                }
            }

            tagInList.PC = pC;
            tagInList.XPCW1 = xpcW1;
            tagInList.XPCW2 = xpcW2;
        }

        /// <summary>
        /// Reads the expert values one after another and sets the checkboxes through their
        /// properties, which does not write back to the reader. The self jammer value is queried
        /// only when GlobalReader.SJCPresent is true; otherwise it is forced off.
        /// </summary>
        private async Task RefreshExpertSettingsTask()
        {
            var (b, v, c) = await GetParameterByConfigIDTask(tConfigId.CONFIG_SELECTTRANSMITIF_NOFILTER_ON);
            if (b)
            {
                TransmitSelectIfNoFilterIsOn = v != 0;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c, EnumMessageType.Info));
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c, EnumMessageType.Error));
            }

            var (b1, v1, c1) = await GetParameterByConfigIDTask(tConfigId.CONFIG_SELFINTERFERENCECANCELLATIONENABLEINIT);
            if (b1)
            {
                TransmitGetEPCsPreSelect = v1 != 0;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c1, EnumMessageType.Info));
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c1, EnumMessageType.Error));
            }

            if (GlobalReader.SJCPresent)
            {
                var (b2, v2, c2) = await GetParameterByConfigIDTask(tConfigId.CONFIG_SELFJAMMERCANCELLATIONENABLE);
                if (b2)
                {
                    SelfJammerCancelation = v2 != 0;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c2, EnumMessageType.Info));
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(c2, EnumMessageType.Error));
                }
            }
            else
            {
                SelfJammerCancelation = false;
            }
        }

        /// <summary>
        /// Queries port info for ports 1 to 4 in turn. A slot is filled only when the port index is
        /// below NumberOfAntennaPorts and the reply fully succeeds; otherwise it becomes null. For
        /// example, with two ports, slots 2 and 3 are null even if their queries answered.
        /// </summary>
        private async Task RefreshAntennasTask()
        {
            for (int port = 0; port < _kraiAntennas.Length; port++)
            {
                var r = await ReaderFunctionsClass.ReaderFunctions.KRAIGetPortInfoTask((byte)(port + 1));
                if (port < GlobalReader.NumberOfAntennaPorts && r != null && r.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS && !r.Timeout &&
                    r.ResultData.ResultFlag == tResultFlag.RESULT_SUCCESS)
                {
                    _kraiAntennas[port] = new KRAIAntennaClass(r.ResultData.AntennaID, r.ResultData.AntennaCount);
                }
                else
                {
                    _kraiAntennas[port] = null;
                }
            }
        }


        /// <summary>
        /// Reads the reader's current mask into _oldExtendedResultFlagMask. If that mask lacks any
        /// of the five flags, it writes the union of both. HasFlag is true only when every bit of
        /// the new mask is already set, so a mask holding four of the five still triggers the
        /// write. Each run pairs this with SetOldExtendedResultFlagMask, which relies on both
        /// fields.
        /// </summary>
        async Task SetNewExtendedResultFlagMask()
        {
            _newExtendedResultFlagMask = tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_ADDITIONAL_HEARTBEAT;
            _newExtendedResultFlagMask |= tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_CONFIDENCE_TAGPHASE;
            _newExtendedResultFlagMask |= tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_FREQUENCY;
            _newExtendedResultFlagMask |= tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_SINGULATION_INFO;
            _newExtendedResultFlagMask |= tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_USER_MEM_INFO;
            var (ok, value, info) = await GlobalReader.GetExtendedResultFlag();
            _oldExtendedResultFlagMask = value;
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, ok ? EnumMessageType.Info : EnumMessageType.Error));
            if (_oldExtendedResultFlagMask.HasFlag(_newExtendedResultFlagMask) == false)
            {
                (ok, info) = await GlobalReader.SetExtendedResultFlag(_oldExtendedResultFlagMask |
                                                                              _newExtendedResultFlagMask);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, ok ? EnumMessageType.Info : EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Writes the old mask back only when the HasFlag test shows SetNewExtendedResultFlagMask
        /// changed it.
        /// </summary>
        async Task SetOldExtendedResultFlagMask()
        {
            if (_oldExtendedResultFlagMask.HasFlag(_newExtendedResultFlagMask) == false)
            {
                var (ok, info) = await GlobalReader.SetExtendedResultFlag(_oldExtendedResultFlagMask);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, ok ? EnumMessageType.Info : EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Exports the current tags to a CSV file the user chooses. Each line holds the bit count,
        /// EPC, port-and-property byte, Reads and Cycles, followed by the bank and data of each
        /// Data2 payload. The lock is held while writing and through the result dialog, and is
        /// released only after that dialog closes.
        /// </summary>
        public async void SaveResultToFile()
        {
            var fileName = $"LogTagRead{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv".ReplaceInvalidChars('_');
            var saveFileDialog = new SaveFileDialog
            {
                FileName = fileName,
                Filter = "CSV|*.csv"
            };
            // ShowDialog returns null or false when the dialog is cancelled; only an explicit true
            // leads to writing.
            var result = saveFileDialog.ShowDialog(Application.Current.MainWindow);
            if (result.HasValue && result.Value)
            {
                try
                {
                    await _readTagsLock.WaitAsync();
                    using (var file = File.CreateText(saveFileDialog.FileName))
                    {
                        foreach (var tagAll in _tags)
                        {
                            // Each data pair follows Cycles with its own separator, as memory bank
                            // and data joined by ';'.
                            await file.WriteLineAsync(
                                $"{tagAll.EPCBitCount};{tagAll.EPCAsString};{tagAll.PortAndProperty};{tagAll.Reads};{tagAll.Cycles}{string.Concat(tagAll.Data2.Select(c=>";" + c.DataMemoryBank + ";" + c.DataAsString))}");

                        }
                    }

                    var viewModel = new WindowMessageBoxViewModel(Resources.SavingDone, null, MahApps.Metro.IconPacks.PackIconMaterialKind.ContentSave,
                        MessageBoxButton.OK);
                    await _dialogManager.ShowDialogAsync(viewModel);
                }
                catch (Exception ex)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));
                    var viewModel = new WindowMessageBoxViewModel(ex);
                    await _dialogManager.ShowDialogAsync(viewModel);
                }
                finally
                {
                    _readTagsLock.Release();
                }
            }
        }

        private void ReadTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Nested DeferRefresh blocks hold back all four views until every filter is assigned, so
        /// each view refreshes once on exit. When the split is off, or the mode is unknown, all
        /// filters are cleared and the split views show every tag.
        /// </summary>
        private void ApplyReadTagsViewFilter()
        {
            using (ReadTagsViewProperty1.DeferRefresh())
            {
                using (ReadTagsViewProperty2.DeferRefresh())
                {
                    using (ReadTagsViewProperty3.DeferRefresh())
                    {
                        using (ReadTagsViewProperty4.DeferRefresh())
                        {
                            if (_isSplitViewChecked)
                            {
                                switch (_splitViewSelectedItem.Value)
                                {
                                    case EnumSplitView.AntennaProperty3Way:
                                        {

                                            // 1 << (Property - 1) equals 1, 2, 4 or 8 for Property
                                            // 1 to 4, so each view takes exactly one property
                                            // value. For Property 0 the shift count is -1, which
                                            // C# masks to 31, so no view matches it. Only tags on
                                            // ports whose antenna is three-way directionable pass.
                                            ReadTagsViewProperty1.Filter = c =>
                                            {
                                                // The check guards both bounds, matching ports 1
                                                // to 4.
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable3Way == true)
                                                            return 1 << (tag.Property - 1) == 1;
                                                return false;
                                            };
                                            ReadTagsViewProperty2.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable3Way == true)
                                                            return 1 << (tag.Property - 1) == 2;
                                                return false;
                                            };
                                            ReadTagsViewProperty3.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable3Way == true)
                                                            return 1 << (tag.Property - 1) == 4;
                                                return false;
                                            };
                                        }
                                        break;
                                    // Same scheme as the three-way case, with a fourth view for
                                    // property 4, limited to four-way directionable antennas.
                                    case EnumSplitView.AntennaProperty4Way:
                                        {

                                            ReadTagsViewProperty1.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable4Way == true)
                                                            return 1 << (tag.Property - 1) == 1;
                                                return false;
                                            };
                                            ReadTagsViewProperty2.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable4Way == true)
                                                            return 1 << (tag.Property - 1) == 2;
                                                return false;
                                            };
                                            ReadTagsViewProperty3.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable4Way == true)
                                                            return 1 << (tag.Property - 1) == 4;
                                                return false;
                                            };
                                            ReadTagsViewProperty4.Filter = c =>
                                            {
                                                if (c is TagClass tag)
                                                    if (tag.Port > 0 && tag.Port <= _kraiAntennas.Length)
                                                        if (_kraiAntennas[tag.Port - 1]?.Directionable4Way == true)
                                                            return 1 << (tag.Property - 1) == 8;
                                                return false;
                                            };
                                        }
                                        break;
                                    // Splits by port number alone, without consulting the antenna
                                    // slots.
                                    case EnumSplitView.AntennaPort123:
                                        {

                                            ReadTagsViewProperty1.Filter = c => c is TagClass tag && tag.Port == 1;
                                            ReadTagsViewProperty2.Filter = c => c is TagClass tag && tag.Port == 2;
                                            ReadTagsViewProperty3.Filter = c => c is TagClass tag && tag.Port == 3;
                                        }
                                        break;
                                    default:
                                        ReadTagsViewProperty1.Filter = null;
                                        ReadTagsViewProperty2.Filter = null;
                                        ReadTagsViewProperty3.Filter = null;
                                        ReadTagsViewProperty4.Filter = null;
                                        break;

                                }
                            }
                            else
                            {
                                ReadTagsViewProperty1.Filter = null;
                                ReadTagsViewProperty2.Filter = null;
                                ReadTagsViewProperty3.Filter = null;
                                ReadTagsViewProperty4.Filter = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread because of the subscription in the constructor. License and
        /// factory-default messages reread the antenna info and, if the section is expanded, the
        /// expert settings, but only while this tab is active. A disconnect clears the tags under
        /// the lock and turns the split off, and that setter also clears the filters.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case ReaderStartV3.Caliburn.EnumMessageType.LicenseKeyChanged:
                case ReaderStartV3.Caliburn.EnumMessageType.LoadFactoryDefaults:
                    if (IsActive)
                    {
                        await RefreshAntennasTask();
                        if (_expertSettingsIsExpanded)
                        {
                            await RefreshExpertSettingsTask();
                        }
                    }
                    break;
                case ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                    try
                    {
                        await _readTagsLock.WaitAsync();
                        _tags.Clear();
                    }
                    finally
                    {
                        _readTagsLock.Release();
                    }
                    IsSplitViewChecked = false;
                    break;
            }
        }
        #endregion

        #region Override

        /// <summary>
        /// Rereads antenna info on every activation while connected, so the split filters and
        /// property texts match the current reader. The expert settings are reread only if their
        /// section is open.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken).ConfigureAwait(false);
            if (GlobalReader.IsConnected)
            {
                await RefreshAntennasTask().ConfigureAwait(false);
                if (_expertSettingsIsExpanded)
                {
                    await RefreshExpertSettingsTask().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// A running read is cancelled first. In the plain asynchronous mode, the reader is also
        /// sent the stop command. Deactivation then polls every 100 ms until StartReading clears
        /// TaskRunning, so handlers and the result mask are restored before the tab goes away. If
        /// the run was already cancelled, it only waits.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (_taskRunning)
            {
                if (!_taskCancelled)
                {
                    TaskCancelled = true;
                    await StopReadingTask();
                }
                while (_taskRunning)
                {
                    await Task.Delay(100);
                }
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }
        #endregion
    }
}
