/*
 * View model for a dialog that shows the computer's clock beside a connected reader's clock and
 * lets the user copy the computer time to the reader, type in a date and time, or read and write
 * the reader's time zone. A 500 ms timer refreshes the computer clock while the dialog is active.
 * Each public action raises IsBusy, awaits one or more private tasks and then clears IsBusy.
 * Readers with a Linux module are reached through the RRU4Configurator call with binary or XML
 * payloads, and other readers through the direct ReaderFunctions time calls. Every outcome writes
 * a Status text and sets the GlowState of the matching action to OK or Error.
 */
using System;
using System.Buffers.Binary;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Data;
using System.Xml;
using static Glow.State;
using Helper;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// MEF export with NonShared creation, so each import gets its own instance, timer and state.
    /// </summary>
    [Export(typeof(WindowDateTimeSettingsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowDateTimeSettingsViewModel : DialogViewModel
    {
        /// <summary>
        /// Set by the public actions for the length of their awaited work and cleared only when
        /// that work completes.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// ReaderDate and ReaderTime stay null until the first successful read; SetAdjustedDateTime
        /// adds the date part of one to the time of day of the other.
        /// </summary>
        private DateTime? _readerDate;
        private TimeSpan? _readerTime;
        private string _status;
        /// <summary>
        /// Built once in the constructor over TimeZoneClass.TimeZones and grouped by the items'
        /// Area property.
        /// </summary>
        private readonly CollectionViewSource _timeZonesCollectionViewSource;
        /// <summary>
        /// _timeZone is the selected list entry and _timeZoneValue its string; each setter writes
        /// the other field directly so the two setters never call each other.
        /// </summary>
        private TimeZoneClass _timeZone;
        private string _timeZoneValue;
        private GlowState _setComputerDateTimeGlowState;
        private GlowState _getReaderDateTimeGlowState;
        private GlowState _setAdjustedDateTimeGlowState;
        private GlowState _getTimeZoneGlowState;
        private GlowState _setTimeZoneGlowState;

        public IGlobalReader GlobalReader { get; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        public DateTime? ReaderDate
        {
            get { return _readerDate; }
            // CanSetAdjustedDateTime depends on both reader values, so a real change must also
            // notify the guard's binding.
            set { if (Set(ref _readerDate, value)) NotifyOfPropertyChange(nameof(CanSetAdjustedDateTime)); }
        }

        public TimeSpan? ReaderTime
        {
            get { return _readerTime; }
            set { if (Set(ref _readerTime, value)) NotifyOfPropertyChange(nameof(CanSetAdjustedDateTime)); }
        }

        private DateTime _systemDate;
        public DateTime SystemDate
        {
            get { return _systemDate; }
            set { Set(ref _systemDate, value); }
        }

        private TimeSpan _systemTime;
        public TimeSpan SystemTime
        {
            get { return _systemTime; }
            set { Set(ref _systemTime, value); }
        }

        public ICollectionView TimeZonesView
        {
            get { return _timeZonesCollectionViewSource.View; }
        }

        public TimeZoneClass TimeZone
        {
            get { return _timeZone; }
            set
            {
                if (Set(ref _timeZone, value))
                {
                    // Writes the field rather than TimeZoneValue, because that setter would set
                    // _timeZone back to null; a null selection gives a null value.
                    _timeZoneValue = _timeZone?.Value;
                    NotifyOfPropertyChange(nameof(TimeZoneValue));
                };
            }
        }

        public string TimeZoneValue
        {
            get { return _timeZoneValue; }
            // A value set from outside the list, such as one read from the reader, may match no
            // entry, so the selection is cleared rather than left pointing at an unrelated entry.
            set { if (Set(ref _timeZoneValue, value)) { _timeZone = null; NotifyOfPropertyChange(nameof(TimeZone)); } }
        }

        public string Status
        {
            get { return _status; }
            set { Set(ref _status, value); }
        }

        // GlowStates for feedback

        public GlowState SetComputerDateTimeGlowState
        {
            get { return _setComputerDateTimeGlowState; }
            set { Set(ref _setComputerDateTimeGlowState, value); }
        }

        public GlowState GetReaderDateTimeGlowState
        {
            get { return _getReaderDateTimeGlowState; }
            set { Set(ref _getReaderDateTimeGlowState, value); }
        }

        public GlowState SetAdjustedDateTimeGlowState
        {
            get { return _setAdjustedDateTimeGlowState; }
            set { Set(ref _setAdjustedDateTimeGlowState, value); }
        }

        public GlowState GetTimeZoneGlowState
        {
            get { return _getTimeZoneGlowState; }
            set { Set(ref _getTimeZoneGlowState, value); }
        }

        public GlowState SetTimeZoneGlowState
        {
            get { return _setTimeZoneGlowState; }
            set { Set(ref _setTimeZoneGlowState, value); }
        }

        public async void SetComputerDateTime()
        {
            IsBusy = true;
            // The current local time is converted to UTC and then to seconds since 1970, the form
            // SetTimeTask sends to the reader.
            var time = DateTime.Now.ToUniversalTime().GetTimeInSecondsSince1970();
            await SetTimeTask(time, true);

            // Reads the reader back so the shown reader clock reflects what it stored; on the
            // Linux path a successful set has already read it once inside SetTimeTask.
            await GetReaderDateTimeTask();
            IsBusy = false;
        }

        public async void GetReaderDateTime()
        {
            IsBusy = true;
            await GetReaderDateTimeTask();
            IsBusy = false;
        }

        public bool CanSetAdjustedDateTime
        {
            // Needs both parts and a date from the start of 1970 to the end of 2037; the start of
            // the day after the upper bound is 2145916800 seconds, below Int32.MaxValue
            // 2147483647, so the count passed to SetTimeTask stays positive. Only the date is
            // checked here, not the time of day.
            get { return _readerDate.HasValue && _readerTime.HasValue && _readerDate >= new DateTime(1970, 1, 1) && _readerDate <= new DateTime(2037, 12, 31); }
        }

        public async void SetAdjustedDateTime()
        {
            IsBusy = true;

            // Example: a ReaderDate at midnight plus a ReaderTime of 14:30:00 gives 14:30 that
            // day, treated as local time; in a UTC+1 zone ToUniversalTime makes it 13:30 UTC
            // before the seconds are counted.
            var dateTime = (_readerDate.Value.Date + _readerTime.Value);
            var time = dateTime.ToUniversalTime().GetTimeInSecondsSince1970();
            await SetTimeTask(time, false);

            await GetReaderDateTimeTask();
            IsBusy = false;
        }

        public async void GetTimeZone()
        {
            IsBusy = true;
            await GetTimeZoneTask();
            IsBusy = false;
        }

        public async void SetTimeZone()
        {
            IsBusy = true;
            await SetTimeZoneTask();
            // The reader is read back after every set attempt, so the field shows what it holds
            // rather than what was sent.
            await GetTimeZoneTask();
            IsBusy = false;
        }

        /// <summary>
        /// Created with the instance and reused across activations; Elapsed is attached and
        /// detached by the activation handlers.
        /// </summary>
        private readonly System.Timers.Timer _systemDateTimeTimer = new System.Timers.Timer();

        [ImportingConstructor]
        public WindowDateTimeSettingsViewModel(IGlobalReader globalReader)
        {
            GlobalReader = globalReader;

            _timeZonesCollectionViewSource = new CollectionViewSource() { Source = TimeZoneClass.TimeZones };
            TimeZonesView.GroupDescriptions.Add(new PropertyGroupDescription(propertyName: "Area"));
        }

        /// <summary>
        /// Both properties come from one DateTime.Now sample, so date and time agree even when the
        /// timer fires at midnight.
        /// </summary>
        private void OnSystemDateTimeTimerElapsed(object sender, ElapsedEventArgs args)
        {
            var dateTime = DateTime.Now;
            SystemDate = dateTime;
            SystemTime = dateTime.TimeOfDay;
        }

        private async Task GetReaderDateTimeTask()
        {
            // On failure time is 0 and is not used; only the glow state and status change.
            var (result, time, statusText) = await GetTimeTask();
            if (result)
            {
                // The seconds since 1970 are turned into a DateTime and shown in local time, the
                // reverse of the UTC conversion done before sending in SetComputerDateTime and
                // SetAdjustedDateTime.
                var dateTimeLocal = HelperClass.GetDateTimeSince1970(time).ToLocalTime();
                ReaderDate = dateTimeLocal.Date;
                ReaderTime = dateTimeLocal.TimeOfDay;

                GetReaderDateTimeGlowState = GlowState.OK;
            }
            else
            {
                GetReaderDateTimeGlowState = GlowState.Error;
            }
            // Status is written on both branches, so the text from GetTimeTask always replaces the
            // previous one.
            Status = statusText;
        }

        /// <summary>
        /// Returns a tuple instead of setting properties, so GetReaderDateTimeTask alone decides
        /// what is shown. Checks run in order: error code, timeout, result flag, then data length;
        /// the first one that fails supplies the status text.
        /// </summary>
        private async Task<(bool result, uint time, string statusText)> GetTimeTask()
        {
            uint time = 0;
            bool result;
            string statusText;
            if (GlobalReader.HasLinuxModule)
            {
                // No payload is sent; the reply's ResultData carries the time as raw bytes.
                var appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetTime, null);
                if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
                {
                    if (appResult.Timeout == false)
                    {
                        if (appResult.ResultFlag == tResultFlag.RRU_SUCCESS)
                        {
                            // At least four bytes are needed for the UInt32; a null array makes
                            // the comparison false and reports NoData.
                            if (appResult.ResultData?.Length > 3)
                            {
                                // Only the first four bytes are read, little-endian: bytes 10 00
                                // 00 00 give 16.
                                time = BinaryPrimitives.ReadUInt32LittleEndian(appResult.ResultData);

                                statusText = $"RRU4Configurator: GetTime: {Resources.Successful}";
                                result = true;
                            }
                            else
                            {
                                statusText = $"RRU4Configurator: GetTime: {Resources.NoData}";
                                result = false;
                            }
                        }
                        else
                        {
                            statusText = $"RRU4Configurator: GetTime: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                            result = false;
                        }
                    }
                    else
                    {
                        statusText = $"RRU4Configurator: GetTime: {Resources.Timeout}";
                        result = false;
                    }
                }
                else
                {
                    statusText = $"RRU4Configurator: GetTime: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                    result = false;
                }
            }
            else
            {
                // Direct reader call; this path has no result flag check and takes the seconds
                // from ResultData.Seconds.
                var readerResult = await ReaderFunctions.GetTimeTask();

                if (readerResult.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
                {
                    if (readerResult.Timeout == false)
                    {
                        time = readerResult.ResultData.Seconds;
                        statusText = $"GetTime: {Resources.Successful}";
                        result = true;
                    }
                    else
                    {
                        statusText = $"GetTime: {Resources.Timeout}";
                        result = false;
                    }
                }
                else
                {
                    statusText = $"GetTime: {TranslateReaderErrorCode.Translate(readerResult.ReaderErrorCode)}";
                    result = false;
                }
            }

            // time stays 0 on every failing branch; callers must check result first.
            return (result, time, statusText);
        }

        /// <summary>
        /// Sends an XML request holding an empty TimeZone element inside RRU4Configuration, asks
        /// for the configuration, and parses the reply for the same path.
        /// </summary>
        private async Task GetTimeZoneTask()
        {
            string timeZoneValue = null;
            byte[] xmlBytes;
            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();

                    await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);

                    await xmlWriter.WriteStartElementAsync(null, "TimeZone", null);
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndDocumentAsync();

                    await xmlWriter.FlushAsync();
                }

                await memoryStream.FlushAsync();
                // The bytes are copied out after the writer has been flushed and disposed, so the
                // whole document is in the array.
                xmlBytes = memoryStream.ToArray();
            }

            // Uses the configurator with no HasLinuxModule check here; on activation this task is
            // run only when the reader has that module.
            var appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, xmlBytes);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RRU_SUCCESS)
                    {
                        // A null or empty reply counts as NoData and never reaches the parser.
                        if (appResult.ResultData?.Length > 0)
                        {
                            try
                            {
                                // With a null XmlResolver the parser does not fetch external
                                // resources named in the reply.
                                var xmlDocument = new XmlDocument { XmlResolver = null };
                                using (var memoryStream = new MemoryStream(appResult.ResultData))
                                {
                                    xmlDocument.Load(memoryStream);

                                    // A reply without that element yields null, still reported as
                                    // success.
                                    timeZoneValue = xmlDocument.SelectSingleNode("RRU4Configuration/TimeZone")?.InnerText;
                                }
                                
                                Status = $"RRU4Configurator: GetTimeZone: {Resources.Successful}";
                                GetTimeZoneGlowState = GlowState.OK;
                            }
                            catch (Exception exception)
                            {
                                // A parse failure shows the exception message and leaves
                                // timeZoneValue null.
                                Status = $"RRU4Configurator: GetTimeZone: { exception.Message }";
                                GetTimeZoneGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            Status = $"RRU4Configurator: GetTimeZone: {Resources.NoData}";
                            GetTimeZoneGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: GetTimeZone: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        GetTimeZoneGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: GetTimeZone: {Resources.Timeout}";
                    GetTimeZoneGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: GetTimeZone: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                GetTimeZoneGlowState = GlowState.Error;
            }

            // Runs after every branch, so any failure sets TimeZoneValue to null, and any change
            // of value also clears the list selection.
            TimeZoneValue = timeZoneValue;
        }

        /// <summary>
        /// Sends the current _timeZoneValue, from either a list selection or a value read earlier,
        /// as the TimeZone element's text using the same XML frame as GetTimeZoneTask.
        /// </summary>
        private async Task SetTimeZoneTask()
        {
            byte[] xmlBytes;
            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();

                    await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);

                    await xmlWriter.WriteElementStringAsync(null, "TimeZone", null, _timeZoneValue);

                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndDocumentAsync();

                    await xmlWriter.FlushAsync();
                }

                await memoryStream.FlushAsync();
                xmlBytes = memoryStream.ToArray();
            }

            // No read-back happens here; SetTimeZone runs GetTimeZoneTask afterwards.
            var appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, xmlBytes);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RRU_SUCCESS)
                    {
                        Status = $"RRU4Configurator: SetTimeZone: {Resources.Successful}";
                        SetTimeZoneGlowState = GlowState.OK;
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetTimeZone: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        SetTimeZoneGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetTimeZone: {Resources.Timeout}";
                    SetTimeZoneGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: SetTimeZone: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                SetTimeZoneGlowState = GlowState.Error;
            }
        }


        /// <summary>
        /// time is seconds since 1970 in UTC; systemTime only chooses which glow state reports the
        /// outcome, true for the computer-time action and false for the adjusted one.
        /// </summary>
        private async Task SetTimeTask(int time, bool systemTime)
        {
            if (GlobalReader.HasLinuxModule)
            {
                // The int is packed into four little-endian bytes, the same layout GetTimeTask
                // reads: 16 becomes 10 00 00 00.
                var buffer = new byte[4];
                BinaryPrimitives.WriteInt32LittleEndian(buffer, time);

                var appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetTime, buffer);
                if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
                {
                    if (appResult.Timeout == false)
                    {
                        if (appResult.ResultFlag == tResultFlag.RRU_SUCCESS)
                        {
                            Status = $"RRU4Configurator: SetTime: {Resources.Successful}";
                            if (systemTime)
                            {
                                SetComputerDateTimeGlowState = GlowState.OK;
                            }
                            else
                            {
                                SetAdjustedDateTimeGlowState = GlowState.OK;
                            }
                            
                            // A successful set reads back here, and the public callers read back
                            // once more after this task returns.
                            await GetReaderDateTimeTask();
                        }
                        else
                        {
                            Status = $"RRU4Configurator: SetTime: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                            if (systemTime)
                            {
                                SetComputerDateTimeGlowState = GlowState.Error;
                            }
                            else
                            {
                                SetAdjustedDateTimeGlowState = GlowState.Error;
                            }
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetTime: {Resources.Timeout}";
                        if (systemTime)
                        {
                            SetComputerDateTimeGlowState = GlowState.Error;
                        }
                        else
                        {
                            SetAdjustedDateTimeGlowState = GlowState.Error;
                        }
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetTime: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                    if (systemTime)
                    {
                        SetComputerDateTimeGlowState = GlowState.Error;
                    }
                    else
                    {
                        SetAdjustedDateTimeGlowState = GlowState.Error;
                    }
                }
            }
            else
            {
                // The direct call carries its own result flag in ResultData, checked after the
                // error code and the timeout.
                var result = await ReaderFunctions.SetTimeTask(time);

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ERR_SUCCESS)
                {
                    if (result.Timeout == false)
                    {
                        if (result.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
                        {
                            Status = $"SetTime: {Resources.Successful}";
                            if (systemTime)
                            {
                                SetComputerDateTimeGlowState = GlowState.OK;
                            }
                            else
                            {
                                SetAdjustedDateTimeGlowState = GlowState.OK;
                            }
                        }
                        else
                        {
                            Status = $"SetTime: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}";
                            if (systemTime)
                            {
                                SetComputerDateTimeGlowState = GlowState.Error;
                            }
                            else
                            {
                                SetAdjustedDateTimeGlowState = GlowState.Error;
                            }
                        }
                    }
                    else
                    {
                        Status = $"SetTime: {Resources.Timeout}";
                        if (systemTime)
                        {
                            SetComputerDateTimeGlowState = GlowState.Error;
                        }
                        else
                        {
                            SetAdjustedDateTimeGlowState = GlowState.Error;
                        }
                    }
                }
                else
                {
                    Status = $"SetTime: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                    if (systemTime)
                    {
                        SetComputerDateTimeGlowState = GlowState.Error;
                    }
                    else
                    {
                        SetAdjustedDateTimeGlowState = GlowState.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer before closing so the computer clock is no longer refreshed; the timer
        /// is otherwise left to the deactivation handler, which only detaches the Elapsed handler.
        /// </summary>
        public void CloseDialog()
        {
            _systemDateTimeTimer.Stop();
            TryClose();
        }

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            // At 500 ms the shown computer clock lags real time by at most about half a second.
            _systemDateTimeTimer.Interval = 500;
            // Attached on each activation and detached in OnDeactivateAsync, so repeated activate
            // and deactivate cycles keep one subscription.
            _systemDateTimeTimer.Elapsed += OnSystemDateTimeTimerElapsed;
            _systemDateTimeTimer.Start();

            // Reader values are read only while connected; otherwise the reader fields stay as
            // they are and the computer clock keeps running.
            if (GlobalReader.IsConnected == true)
            {
                IsBusy = true;

                await GetReaderDateTimeTask();

                // Time zone access goes through the configurator, so it is read only for readers
                // with a Linux module.
                if (GlobalReader.HasLinuxModule == true)
                {
                    await GetTimeZoneTask();
                }

                IsBusy = false;
            }
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Detaching the handler stops property updates even though the timer itself keeps
            // running until CloseDialog stops it.
            _systemDateTimeTimer.Elapsed -= OnSystemDateTimeTimerElapsed;

            return base.OnDeactivateAsync(close, cancellationToken);
        }
    }
}
