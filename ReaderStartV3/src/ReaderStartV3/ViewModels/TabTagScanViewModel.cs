/*
 * Provides the tag-scan tab, which lists the tags the reader currently sees and then repeatedly
 * reads one chosen tag, plotting its RSSI and phase over time. RefreshTags (also run when the tab
 * activates while connected) fills Tags and preselects the first entry, which enables Start. Start
 * runs TagScanTask until the shared TagScanCancel flag is set by Stop, by deactivation or by a
 * ReaderDisconnected message. The busy and cancel flags drive the Can* guards, so refresh, start
 * and stop stay mutually exclusive. Before scanning, the reader's extended result flags are
 * widened to include phase and RSSI, and afterwards they are put back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using static Glow.State;
using ReaderFunctionsClass;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using WPFCustomControlLibrary;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported to MEF under the base tab type, so it is discovered alongside the other tabs rather
    /// than by its own type.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal class TabTagScanViewModel : TabViewModelClass, IHandle<Caliburn.CaliburnMessageClass>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ApplicationSettings _applicationSettings;
        public IGlobalReader GlobalReader { get; }

        private bool _isBusy;
        /// <summary>
        /// Currently selected tag; scanning cannot start while this is null.
        /// </summary>
        private TagClass _tag;
        private ushort _sleep;
        /// <summary>
        /// Upper bound on points kept in each chart series; older points are dropped from the
        /// front.
        /// </summary>
        private ushort _numberOfDataPoints = 100;
        private int _tagPhaseAngle;
        private bool _tagScanIsBusy;
        /// <summary>
        /// Polled by the scan loop; setting it only asks the loop to stop after its current read
        /// finishes.
        /// </summary>
        private bool _tagScanCancel;
        private GlowState _refreshTagsGlowState;
        private GlowState _startGlowState;
        private GlowState _stopGlowState;

        public override string DisplayName => "TagScan";
        public override string Abbreviation => Resources.AbbreviationTagScan;
        public override bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        public BindableCollection<TagClass> Tags { get; } = new BindableCollection<TagClass>();
        /// <summary>
        /// Changing the selection re-evaluates CanStart, since a null tag disables Start.
        /// </summary>
        public TagClass Tag
        {
            get => _tag;
            set
            {
                if (Set(ref _tag, value))
                {
                    NotifyOfPropertyChange(nameof(CanStart));
                }
            }
        }
        public ushort Sleep { get => _sleep; set => Set(ref _sleep, value); }
        public ushort NumberOfDataPoints { get => _numberOfDataPoints; set => Set(ref _numberOfDataPoints, value); }
        public BindableCollection<ChartDataPoint> TagScanValuesRSSI { get; } = new BindableCollection<ChartDataPoint>();
        public BindableCollection<ChartDataPoint> TagScanValuesPhase { get; } = new BindableCollection<ChartDataPoint>();
        /// <summary>
        /// Seed returned for an empty series so the first plotted point gets X = 0 + 1 = 1.
        /// </summary>
        private readonly ChartDataPoint _defaultChartDataPoint = new ChartDataPoint(0, 0);

        public int TagPhaseAngle { get => _tagPhaseAngle; set => Set(ref _tagPhaseAngle, value); }

        /// <summary>
        /// Any change re-evaluates all three guards, because refresh and start require no scan
        /// while stop requires one.
        /// </summary>
        public bool TagScanIsBusy
        {
            get => _tagScanIsBusy;
            set
            {
                if (Set(ref _tagScanIsBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanRefreshTags));
                    NotifyOfPropertyChange(nameof(CanStart));
                    NotifyOfPropertyChange(nameof(CanStop));
                }
            }
        }

        /// <summary>
        /// Setting this to true disables Stop, so a second stop request cannot be issued while the
        /// loop winds down.
        /// </summary>
        public bool TagScanCancel
        {
            get => _tagScanCancel;
            set
            {
                if (Set(ref _tagScanCancel, value))
                {
                    NotifyOfPropertyChange(nameof(CanStop));
                }
            }
        }

        public bool CanRefreshTags
        {
            get => !_tagScanIsBusy;
        }

        /// <summary>
        /// Async void so it can be bound as a UI action; IsBusy covers the whole refresh.
        /// </summary>
        public async void RefreshTags()
        {
            IsBusy = true;
            await RefreshTagsTask();
            IsBusy = false;
        }

        public bool CanStart
        {
            get => !_tagScanIsBusy && Tag != null;
        }

        /// <summary>
        /// TagScanIsBusy stays true until TagScanTask returns, which is what Cancel polls for.
        /// </summary>
        public async void Start()
        {
            if (Tag != null)
            {
                TagScanIsBusy = true;
                // Cleared here because a previous Stop left it true, which would otherwise end the
                // new loop at once.
                TagScanCancel = false;
                StartGlowState = GlowState.OK;
                await TagScanTask(Tag);
                TagScanIsBusy = false;
            }
        }

        public bool CanStop
        {
            get => _tagScanIsBusy && !_tagScanCancel;
        }

        public void Stop()
        {
            TagScanCancel = true;
            StopGlowState = GlowState.OK;
        }

        public GlowState RefreshTagsGlowState { get => _refreshTagsGlowState; set => Set(ref _refreshTagsGlowState, value); }
        public GlowState StartGlowState { get => _startGlowState; set => Set(ref _startGlowState, value); }
        public GlowState StopGlowState { get => _stopGlowState; set => Set(ref _stopGlowState, value); }

        [ImportingConstructor]
        public TabTagScanViewModel(IEventAggregator eventAggregator, ApplicationSettings applicationSettings, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, so it can safely touch the
            // bound flags.
            _eventAggregator.SubscribeOnUIThread(this);
            _applicationSettings = applicationSettings;
            GlobalReader = globalReader;
        }

        private async Task RefreshTagsTask()
        {
            // Suppresses per-item change events during the rebuild; the list is cleared even when
            // the read fails, leaving it empty.
            Tags.IsNotifying = false;
            Tags.Clear();

            var taskResult = await ReaderFunctions.SyncGetEPCsTask();
            if (taskResult.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.eResultFlag_NoError)
                    {
                        // One TagClass per returned EPC entry, keeping the port each was seen on.
                        Tags.AddRange(taskResult.ResultData.EPCList.Select(c => new TagClass(c.pEPC, c.ubPort)));
                        RefreshTagsGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncGetEPCs: " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.eResultFlag_NotSupportedByReader)
                        {
                            // An unsupported command is broadcast on the aggregator; this class's
                            // own handler reacts only to ReaderDisconnected, so others must act on
                            // it.
                            await _eventAggregator.PublishOnBackgroundThreadAsync(new Caliburn.CaliburnMessageClass(Caliburn.EnumMessageType.NoCommunicationStandard, null));
                        }

                        // Only "no transponder found" can be shown as a warning, and only when the
                        // setting allows it; the status message is still published as an error.
                        RefreshTagsGlowState = taskResult.ResultData.ResultFlag == tResultFlag.eResultFlag_NoTransponderFound && _applicationSettings.ShowNoTagAsWarning ? GlowState.Warning : GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncGetEPCs: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }

                }
                else
                {
                    RefreshTagsGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncGetEPCs: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                RefreshTagsGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncGetEPCs: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            // One reset notification replaces the suppressed per-item events; Tag then becomes the
            // first entry, or null when nothing was found, which disables Start.
            Tags.IsNotifying = true;
            Tags.Refresh();
            Tag = Tags.FirstOrDefault();
        }

        private async Task TagScanTask(TagClass tag)
        {
            // Both bits are required; HasFlag with this combined mask is true only when phase and
            // RSSI are both already enabled.
            var targetExtendedResultFlag = (tExtendedResultFlagMask.eExtendedResultFlagMask_PhaseInformationMask | tExtendedResultFlagMask.eExtendedResultFlagMask_RSSIMask);
            // Any failure while reading or widening the flags leaves this false, and the scan loop
            // is skipped entirely.
            bool ok = true;

            TagScanValuesRSSI.Clear();
            TagScanValuesPhase.Clear();

            var taskResultGetExtendedResultFlag = await ReaderFunctions.GetExtendedResultFlagTask();
            if (taskResultGetExtendedResultFlag.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK)
            {
                if (!taskResultGetExtendedResultFlag.Timeout)
                {
                    // If one bit or neither is missing, the current flags are OR-ed with both, so
                    // bits the reader already had are kept.
                    if (!taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag.HasFlag(targetExtendedResultFlag))
                    {
                        var taskResultSetExtendedResultFlag = await ReaderFunctions.SetExtendedResultFlagTask(taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag | targetExtendedResultFlag);
                        if (taskResultSetExtendedResultFlag.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK)
                        {
                            if (!taskResultSetExtendedResultFlag.Timeout)
                            {
                                if (taskResultSetExtendedResultFlag.ResultData.ResultFlag == tResultFlag.eResultFlag_NoError)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag | targetExtendedResultFlag}): {Resources.Successful}", EnumMessageType.Info));
                                }
                                else
                                {
                                    ok = false;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag | targetExtendedResultFlag}): {TranslateResultFlag.Translate(taskResultSetExtendedResultFlag.ResultData.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag | targetExtendedResultFlag}): {Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag | targetExtendedResultFlag}): {TranslateReaderErrorCode.Translate(taskResultSetExtendedResultFlag.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetExtendedResultFlag: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                ok = false;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetExtendedResultFlag: " + TranslateReaderErrorCode.Translate(taskResultGetExtendedResultFlag.ReaderErrorCode), EnumMessageType.Error));
            }

            if (ok)
            {
                // The cancel flag is checked once per iteration, so a stop request takes effect
                // after the in-flight read and optional delay.
                while (!_tagScanCancel)
                {
                    // Notifications stay off while a point is added and old ones trimmed, so the
                    // chart redraws once per iteration.
                    TagScanValuesRSSI.IsNotifying = false;
                    TagScanValuesPhase.IsNotifying = false;

                    var lastRSSIValue = TagScanValuesRSSI.DefaultIfEmpty(_defaultChartDataPoint).Last();
                    var lastPhaseValue = TagScanValuesPhase.DefaultIfEmpty(_defaultChartDataPoint).Last();

                    bool valueAdded = false;
                    // Reads from the EPC memory bank of the selected tag, addressed by its EPC;
                    // the per-tag RSSI and phase come back with the result.
                    var taskResult = await ReaderFunctions.SyncReadDataSpecificTask(tag.EPC, 0, tTagMemoryBank.eTagMemoryBank_EPC, 0, 1);
                    if (taskResult != null && taskResult.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK && !taskResult.Timeout)
                    {
                        var resultData = taskResult.ResultData;
                        if (resultData.ResultFlag == tResultFlag.eResultFlag_NoError)
                        {
                            var epcList = resultData.EPCList;
                            // Counts as a hit only when exactly one entry comes back and that
                            // entry has no tag error.
                            if (epcList != null && epcList.Length == 1 && taskResult.ResultData.EPCList[0].enTagErrorCode == tTagErrorCode.eTagErrorCode_NoError)
                            {
                                TagScanValuesRSSI.Add(new ChartDataPoint(lastRSSIValue.X + 1, (double)taskResult.ResultData.EPCList[0].ubRSSI));
                                // Traced example: uwTagPhase 450 gives cos(π/2 + π/2) × 90 = −90,
                                // and 0 gives cos(π/2) × 90 = 0, so the plotted value lies between
                                // −90 and 90.
                                TagScanValuesPhase.Add(new ChartDataPoint(lastPhaseValue.X + 1, Math.Cos(Math.PI / 2 + taskResult.ResultData.EPCList[0].uwTagPhase * Math.PI / 900) * 90));
                                // Integer division truncates toward zero; for example, 450 gives
                                // −90 and 7 gives −1.
                                TagPhaseAngle = taskResult.ResultData.EPCList[0].uwTagPhase / -5;
                                valueAdded = true;
                            }
                        }
                    }
                    // A failed read still appends fixed values to both series, so the X axis keeps
                    // advancing one step per attempt.
                    if (!valueAdded)
                    {
                        TagScanValuesRSSI.Add(new ChartDataPoint(lastRSSIValue.X + 1, 30));
                        TagScanValuesPhase.Add(new ChartDataPoint(lastPhaseValue.X + 1, -90));
                    }

                    // Both series gain exactly one point per iteration and so stay the same
                    // length; lowering NumberOfDataPoints mid-scan trims several at once, and 0
                    // empties them so X restarts at 1.
                    while (TagScanValuesRSSI.Count > _numberOfDataPoints)
                    {
                        TagScanValuesRSSI.RemoveAt(0);
                        TagScanValuesPhase.RemoveAt(0);
                    }

                    TagScanValuesRSSI.IsNotifying = true;
                    TagScanValuesRSSI.Refresh();
                    TagScanValuesPhase.IsNotifying = true;
                    TagScanValuesPhase.Refresh();

                    // The delay is skipped once cancelled so the loop exits promptly; Sleep 0
                    // means reads run back to back.
                    if (!_tagScanCancel && _sleep > 0)
                    {
                        await Task.Delay(_sleep);
                    }
                }
            }

            // Restores the flags captured before the scan only if they had lacked the target bits;
            // this runs after a cancelled scan and also after a failed widening attempt.
            if (taskResultGetExtendedResultFlag != null && taskResultGetExtendedResultFlag.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK && !taskResultGetExtendedResultFlag.Timeout && !taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag.HasFlag(targetExtendedResultFlag))
            {
                // Writes back the value read at the start, undoing the bits added before the scan.
                var taskResultSetExtendedResultFlag = await ReaderFunctions.SetExtendedResultFlagTask(taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag);
                if (taskResultSetExtendedResultFlag.ReaderErrorCode == tReaderErrorCode.eReaderErrorCode_OK)
                {
                    if (!taskResultSetExtendedResultFlag.Timeout)
                    {
                        if (taskResultSetExtendedResultFlag.ResultData.ResultFlag == tResultFlag.eResultFlag_NoError)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag}): {Resources.Successful}", EnumMessageType.Info));
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag}): {TranslateResultFlag.Translate(taskResultSetExtendedResultFlag.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetExtendedResultFlag({taskResultGetExtendedResultFlag.ResultData.ExtendedResultFlag}): {TranslateReaderErrorCode.Translate(taskResultSetExtendedResultFlag.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// Tags are only fetched automatically when a reader is connected; otherwise the list keeps
        /// its previous contents.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            if (GlobalReader.IsConnected)
            {
                IsBusy = true;
                await RefreshTagsTask();
                IsBusy = false;
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Waits for a running scan to finish before the tab is deactivated, so its restore
            // step completes first.
            await Cancel();
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Requests a stop and polls every 100 ms until Start clears TagScanIsBusy, so callers
        /// resume only after TagScanTask has fully returned.
        /// </summary>
        async private Task Cancel()
        {
            if (_tagScanIsBusy)
            {
                TagScanCancel = true;
                while (_tagScanIsBusy) { await Task.Delay(100); }
            }
        }

        /// <summary>
        /// A disconnect stops any running scan; all other message types are ignored.
        /// </summary>
        public async Task HandleAsync(Caliburn.CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case Caliburn.EnumMessageType.ReaderDisconnected:
                    await Cancel();
                    break;
            }
        }
    }
}
