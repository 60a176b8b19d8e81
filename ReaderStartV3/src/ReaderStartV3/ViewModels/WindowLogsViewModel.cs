/*
 * Reads and writes a reader's log settings, downloads its log archive and clears its old logs, all
 * through RRU4ConfiguratorTask. Each public action sets IsBusy, awaits a private task and then
 * clears IsBusy. The private task builds an XML request where one is needed, calls the
 * configurator, and checks the result in a fixed order: reader error code, then timeout, then
 * result flag, then reply data. Every outcome sets that operation's GlowState and Status, and
 * publishes the same text as a StatusDataClass. Activation reads the settings first, and
 * GSMAvailable from that read decides whether a later write includes the GSM block.
 */
using Caliburn.Micro;
using static Glow.State;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using static ReaderFunctionsClass.ReaderFunctions;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// With the NonShared policy, MEF creates a new instance for each import, so every opened
    /// dialog starts with its own properties and glow states.
    /// </summary>
    [Export(typeof(WindowLogsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class WindowLogsViewModel : DialogViewModel
    {
        /// <summary>
        /// Receives every Status message as a StatusDataClass, tagged Info, Warning or Error by
        /// outcome.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Supplies only the serial number used to build the suggested file name for the log
        /// download.
        /// </summary>
        private readonly IGlobalReader _globalReader;


        /// <summary>
        /// True while a reader call is in progress. It is set and cleared around each awaited task
        /// by the public actions and by activation.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }

        /// <summary>
        /// Holds the last outcome text, prefixed with the operation name. The identical string is
        /// then published on the event aggregator.
        /// </summary>
        private string _status;
        public string Status { get => _status; set => Set(ref _status, value); }

        private bool _logEnable;
        /// <summary>
        /// Clearing this flag also clears GSMLogEnable. Set returns true only on an actual change,
        /// so assigning false when it is already false leaves GSMLogEnable untouched.
        /// </summary>
        public bool LogEnable
        {
            get => _logEnable;
            set
            {
                if (Set(ref _logEnable, value))
                {
                    if(_logEnable == false)
                    {
                        GSMLogEnable = false;
                    }
                }
            }
        }

        /// <summary>
        /// True when the last read reply contained a Network/gsm0 node. SetLogEnableTask uses it to
        /// decide whether to write the gsm0 block.
        /// </summary>
        private bool _gsmAvailable;
        public bool GSMAvailable { get => _gsmAvailable; set => Set(ref _gsmAvailable, value); }

        /// <summary>
        /// Written as gsm0/Log/Enable only when GSMAvailable is true, otherwise it is not sent.
        /// </summary>
        private bool _gsmLogEnable;
        public bool GSMLogEnable { get => _gsmLogEnable; set => Set(ref _gsmLogEnable, value); }

        #region Glow States

        /// <summary>
        /// One state per operation. It is OK on success and Error on any failure, and None only
        /// when the user cancels the save dialog in GetLogs.
        /// </summary>
        private GlowState _getLogEnableGlowState;
        public GlowState GetLogEnableGlowState
        {
            get => _getLogEnableGlowState;
            set => Set(ref _getLogEnableGlowState, value);
        }
        private GlowState _setLogEnableGlowState;
        public GlowState SetLogEnableGlowState
        {
            get => _setLogEnableGlowState;
            set => Set(ref _setLogEnableGlowState, value);
        }
        private GlowState _getLogsGlowState;
        public GlowState GetLogsGlowState
        {
            get => _getLogsGlowState;
            set => Set(ref _getLogsGlowState, value);
        }
        private GlowState _clearOldLogsGlowState;
        public GlowState ClearOldLogsGlowState
        {
            get => _clearOldLogsGlowState;
            set => Set(ref _clearOldLogsGlowState, value);
        }

        #endregion


        #region CTOR

        /// <summary>
        /// MEF calls this private constructor and supplies both dependencies.
        /// </summary>
        [ImportingConstructor]
        private WindowLogsViewModel(IEventAggregator eventAggregator, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            _globalReader = globalReader;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Closes the dialog without contacting the reader.
        /// </summary>
        public void Cancel()
        {
            TryClose();
        }

        #region GetLogEnable

        /// <summary>
        /// async void lets the view call this as an action. The awaitable work lives in
        /// GetLogEnableTask so that activation and SetLogEnable can await it too.
        /// </summary>
        public async void GetLogEnable()
        {
            IsBusy = true;
            await GetLogEnableTask();
            IsBusy = false;
        }
        /// <summary>
        /// Sends a GetConfig request that names the wanted nodes as empty elements, Log/Enable and
        /// the whole Network element, then parses the XML reply into the three flag properties.
        /// </summary>
        private async Task GetLogEnableTask()
        {
            byte[] cfgBytes;


            using (MemoryStream stream = new MemoryStream())
            {
                // Uses the same App.XmlWriterSettingsReader settings as SetLogEnableTask, so both
                // requests are serialized alike.
                using (XmlWriter xmlWriter = XmlWriter.Create(stream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();

                    await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);

                    await xmlWriter.WriteStartElementAsync(null, "Log", null);
                    await xmlWriter.WriteStartElementAsync(null, "Enable", null);
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteStartElementAsync(null, "Network", null);
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndDocumentAsync();
                    // Flushing pushes any buffered output into the stream before its bytes are
                    // copied out by ToArray.
                    await xmlWriter.FlushAsync();
                }
                await stream.FlushAsync();
                cfgBytes = stream.ToArray();
            }

            // ConfigureAwait(false) means the rest of this method may resume outside the caller's
            // synchronization context. PublishOnCurrentThreadAsync then publishes on whichever
            // thread that is.
            AppResultClass r = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetConfig, cfgBytes).ConfigureAwait(false);


            // The first failing check chooses the message. A reply with a success code but Timeout
            // set reports Timeout even if its flag is OK.
            if (r.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultFlag == tResultFlag.OK)
                    {
                        // A null or empty reply is reported as NoData without attempting to parse.
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            // A malformed XML reply throws inside this try, so it ends as an Error
                            // state with the exception message.
                            try
                            {
                                XmlDocument xDoc = new XmlDocument();
                                using (MemoryStream stream = new MemoryStream(r.ResultData))
                                {
                                    xDoc.Load(stream);
                                }
                                // A missing Log or Enable node, or text other than "True"/"False",
                                // leaves logEnable false, so an absent setting reads as disabled rather
                                // than raising an error.
                                bool.TryParse(xDoc.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Log")?.SelectSingleNode("Enable")?.InnerText, out var logEnable);
                                LogEnable = logEnable;

                                // Only the presence of the gsm0 node counts here, not its content.
                                // An empty gsm0 element still makes GSM available.
                                GSMAvailable = xDoc.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode("gsm0") != null;

                                // Same TryParse rule as the general flag: a missing gsm0, Log or
                                // Enable node leaves gsmLogEnable false.
                                bool.TryParse(xDoc.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode("gsm0")?.SelectSingleNode("Log")?.SelectSingleNode("Enable")?.InnerText, out var gsmLogEnable);
                                // The order matters. If LogEnable just changed to false, its
                                // setter cleared GSMLogEnable, and this line then restores the
                                // reply's value, so the reader's setting wins.
                                GSMLogEnable = gsmLogEnable;
                                GetLogEnableGlowState = GlowState.OK;
                                Status = "RRU4Configurator(GetConfig): " + TranslateResultFlag.Translate(r.ResultFlag);
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Info));
                            }
                            catch (Exception ex)
                            {
                                GetLogEnableGlowState = GlowState.Error;
                                Status = "RRU4Configurator(GetConfig): " + ex.Message;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            GetLogEnableGlowState = GlowState.Error;
                            Status = "RRU4Configurator(GetConfig): " + Resources.NoData;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        // Non-OK flag: any reply bytes are decoded as ASCII and appended after ":
                        // ". For an empty reply the conditional yields null and the concatenation
                        // adds nothing, leaving just the prefix and the translated flag.
                        string resultDataS = null;
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            resultDataS = Encoding.ASCII.GetString(r.ResultData);
                        }
                        GetLogEnableGlowState = GlowState.Error;
                        Status = "RRU4Configurator(GetConfig): " + TranslateResultFlag.Translate(r.ResultFlag) + (resultDataS != null ? ": " + resultDataS : null);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                    }
                }
                else
                {
                    // The timeout is reported as an error regardless of the result flag or any
                    // reply data.
                    GetLogEnableGlowState = GlowState.Error;
                    Status = "RRU4Configurator(GetConfig): " + Resources.Timeout;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                }
            }
            else
            {
                // The reader error code is translated into the message, and the rest of the result
                // is not examined.
                GetLogEnableGlowState = GlowState.Error;
                Status = "RRU4Configurator(GetConfig): " + TranslateReaderErrorCode.Translate(r.ReaderErrorCode);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
            }
        }

        #endregion

        #region SetLogEnable

        /// <summary>
        /// Writes the settings and then reads them back, in sequence. The read runs even when the
        /// write failed, and it overwrites the three flag properties with whatever the reader
        /// returns.
        /// </summary>
        public async void SetLogEnable()
        {
            IsBusy = true;
            await SetLogEnableTask();
            await GetLogEnableTask();
            IsBusy = false;
        }
        /// <summary>
        /// Builds a SetConfig request from the backing fields as they are now and reports the
        /// outcome. Nothing from the reply is stored except error text.
        /// </summary>
        private async Task SetLogEnableTask()
        {
            byte[] cfgBytes;


            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();

                    await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
                    
                    
                    await xmlWriter.WriteStartElementAsync(null, "Log", null);
                    // bool.ToString yields "True" or "False", which the read path's bool.TryParse
                    // accepts, so written values round-trip.
                    await xmlWriter.WriteElementStringAsync(null, "Enable", null, _logEnable.ToString());
                    await xmlWriter.WriteEndElementAsync();

                    // When the last read found no gsm0 node, the request has no Network element at
                    // all.
                    if(_gsmAvailable)
                    {
                        await xmlWriter.WriteStartElementAsync(null, "Network", null);
                        await xmlWriter.WriteStartElementAsync(null, "gsm0", null);
                        await xmlWriter.WriteStartElementAsync(null, "Log", null);
                        await xmlWriter.WriteElementStringAsync(null, "Enable", null, _gsmLogEnable.ToString());
                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.WriteEndElementAsync();
                    }

                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndDocumentAsync();
                    await xmlWriter.FlushAsync();
                }
                await stream.FlushAsync();
                cfgBytes = stream.ToArray();
            }

            // As in GetLogEnableTask, the code after this await may run off the caller's context.
            AppResultClass r = await RRU4ConfiguratorTask(EnumRRU4Configurator.SetConfig, cfgBytes).ConfigureAwait(false);


            if (r.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultFlag == tResultFlag.OK)
                    {
                        // On success the reply data is not examined.
                        SetLogEnableGlowState = GlowState.OK;
                        Status = "RRU4Configurator(SetConfig): " + TranslateResultFlag.Translate(r.ResultFlag);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Info));
                    }
                    else
                    {
                        string resultDataS = null;
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            resultDataS = Encoding.ASCII.GetString(r.ResultData);
                        }
                        SetLogEnableGlowState = GlowState.Error;
                        Status = "RRU4Configurator(SetConfig): " + TranslateResultFlag.Translate(r.ResultFlag) + (resultDataS != null ? ": " + resultDataS : null);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                    }
                }
                else
                {
                    SetLogEnableGlowState = GlowState.Error;
                    Status = "RRU4Configurator(SetConfig): " + Resources.Timeout;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                }
            }
            else
            {
                SetLogEnableGlowState = GlowState.Error;
                Status = "RRU4Configurator(SetConfig): " + TranslateReaderErrorCode.Translate(r.ReaderErrorCode);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
            }
        }

        #endregion

        #region GetLogs

        /// <summary>
        /// Same busy wrapper as the other actions. The awaited task may block on the save dialog
        /// until the user answers it.
        /// </summary>
        public async void GetLogs()
        {
            IsBusy = true;
            await GetLogsTask();
            IsBusy = false;
        }
        /// <summary>
        /// Requests the log archive with no payload and offers to save the returned bytes as a .tar
        /// file. Unlike the other calls, this await has no ConfigureAwait(false), so the file
        /// dialog below runs on the caller's context.
        /// </summary>
        private async Task GetLogsTask()
        {
            AppResultClass r = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetLogs);


            if (r.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultFlag == tResultFlag.OK)
                    {
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            // The suggested name is the serial number, or "Reader" when it is null
                            // or whitespace, plus "_Log". For example, serial "A1" gives "A1_Log".
                            string fileName = (string.IsNullOrWhiteSpace(_globalReader.SerialNumber) ? "Reader" : _globalReader.SerialNumber) + "_Log";
                            fileName = System.IO.Extensions.ReplaceInvalidChars(fileName);

                            // The filter offers only the TAR type, matching the archive the reader
                            // returns.
                            SaveFileDialog dlg = new SaveFileDialog
                            {
                                FileName = fileName,
                                Filter = "TAR|*.tar"
                            };

                            // Show save file dialog box
                            bool? result = dlg.ShowDialog(Application.Current.MainWindow);

                            // GetValueOrDefault maps both null and false to false, so closing the
                            // dialog counts the same as Cancel.
                            if (result.GetValueOrDefault())
                            {
                                // WriteAllBytes signals failure by returning an exception. The
                                // catch also captures anything it throws, so both paths end in the
                                // single null check below.
                                Exception et;
                                try
                                {
                                    et = FileHandling.WriteAllBytes(dlg.FileName, r.ResultData);
                                }
                                catch (Exception e)
                                {
                                    et = e;
                                }
                                if (et == null)
                                {
                                    GetLogsGlowState = GlowState.OK;
                                    Status = "RRU4Configurator: GetLogs: " + TranslateResultFlag.Translate(r.ResultFlag);
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Info));
                                }
                                else
                                {
                                    GetLogsGlowState = GlowState.Error;
                                    Status = "RRU4Configurator: GetLogs: " + et.Message;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                // Cancelling is not a failure: the state goes back to None and the
                                // message is a Warning.
                                GetLogsGlowState = GlowState.None;
                                Status = "RRU4Configurator: GetLogs: " + Resources.CanceledByUser;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Warning));
                            }
                        }
                        else
                        {
                            // When the reply is empty, no dialog is shown and nothing is written.
                            GetLogsGlowState = GlowState.Error;
                            Status = "RRU4Configurator: GetLogs: " + Resources.NoData;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        string resultDataS = null;
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            resultDataS = Encoding.ASCII.GetString(r.ResultData);
                        }
                        GetLogsGlowState = GlowState.Error;
                        Status = "RRU4Configurator: GetLogs: " + TranslateResultFlag.Translate(r.ResultFlag) + (resultDataS != null ? ": " + resultDataS : null);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                    }
                }
                else
                {
                    GetLogsGlowState = GlowState.Error;
                    Status = "RRU4Configurator: GetLogs: " + Resources.Timeout;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                }
            }
            else
            {
                GetLogsGlowState = GlowState.Error;
                Status = "RRU4Configurator: GetLogs: " + TranslateReaderErrorCode.Translate(r.ReaderErrorCode);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
            }
        }

        #endregion

        #region ClearOldLogs

        public async void ClearOldLogs()
        {
            IsBusy = true;
            await ClearOldLogsTask();
            IsBusy = false;
        }
        /// <summary>
        /// Asks the reader to clear old logs, with no payload. Only the result is reported, and the
        /// reply data is used solely as error text.
        /// </summary>
        private async Task ClearOldLogsTask()
        {
            AppResultClass r = await RRU4ConfiguratorTask(EnumRRU4Configurator.ClearOldLogs).ConfigureAwait(false);


            if (r.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!r.Timeout)
                {
                    if (r.ResultFlag == tResultFlag.OK)
                    {
                        // Success changes only the ClearOldLogs state and message. The log
                        // settings are not re-read.
                        ClearOldLogsGlowState = GlowState.OK;
                        Status = "RRU4Configurator: ClearOldLogs: " + TranslateResultFlag.Translate(r.ResultFlag);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Info));
                    }
                    else
                    {
                        string resultDataS = null;
                        if (r.ResultData != null && r.ResultData.Length > 0)
                        {
                            resultDataS = Encoding.ASCII.GetString(r.ResultData);
                        }
                        ClearOldLogsGlowState = GlowState.Error;
                        Status = "RRU4Configurator: ClearOldLogs: " + TranslateResultFlag.Translate(r.ResultFlag) + (resultDataS != null ? ": " + resultDataS : null);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                    }
                }
                else
                {
                    ClearOldLogsGlowState = GlowState.Error;
                    Status = "RRU4Configurator: ClearOldLogs: " + Resources.Timeout;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
                }
            }
            else
            {
                ClearOldLogsGlowState = GlowState.Error;
                Status = "RRU4Configurator: ClearOldLogs: " + TranslateReaderErrorCode.Translate(r.ReaderErrorCode);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Status, EnumMessageType.Error));
            }
        }

        #endregion

        #endregion

        #region OnActivateAsync

        /// <summary>
        /// Each activation reloads the settings, so GSMAvailable and the flags reflect the reader
        /// before any SetLogEnable call.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            IsBusy = true;
            await GetLogEnableTask();
            IsBusy = false;
        }

        #endregion
    }
}
