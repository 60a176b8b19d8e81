/*
 * Shows uptime and status details of a connected reader and its optional Linux module, and can
 * save them to an XML file. Turning ShowDetails on, or calling RefreshDetails, runs three queries
 * through ReaderFunctions one after another: firmware uptime, Linux uptime and Linux status text.
 * Each query writes its own text property and GlowState, so the view can mark every item as good
 * or failed. SaveDetails builds a report from GlobalReader, the uptime values last fetched, and
 * fresh Linux status and interface-status replies from the reader. IsBusy is raised around
 * refreshes and saves, and the event aggregator carries error status messages and is subscribed
 * only while the dialog is active.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// NonShared gives each opening of the dialog its own instance, so state such as Details is not
    /// shared between openings.
    /// </summary>
    [Export(typeof(WindowReaderInformationViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowReaderInformationViewModel:DialogViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;

        /// <summary>
        /// Supplies the serial number, type number, firmware versions and the HasLinuxModule flag
        /// used by the queries and the saved report.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        /// <summary>
        /// Toggling this drives loading: true starts a refresh and false clears Details.
        /// </summary>
        private bool _showDetails;
        public bool ShowDetails
        {
            get => _showDetails;
            set
            {
                // Set returns true only when the value changes, so setting the same value again
                // does not start a second refresh.
                if (Set(ref _showDetails, value))
                {
                    if (_showDetails)
                    {
                        // Runs off the UI thread, so the bound setters raise their notifications
                        // from a worker thread. Exceptions thrown inside this task are published
                        // as status errors.
                        Task.Run(async () =>
                            {
                                IsBusy = true;
                                try
                                {
                                    await RefreshDetailsTask();
                                }
                                catch (Exception e)
                                {
                                    // A query that throws marks the whole refresh as failed here,
                                    // since RefreshDetailsTask never gets to set the state.
                                    RefreshDetailsGlowState = GlowState.Error;
                                    await _eventAggregator.PublishOnUIThreadAsync(new StatusDataClass(e.Message, EnumMessageType.Error));
                                }
                                finally
                                {
                                    IsBusy = false;
                                }
                            }
                        );
                    }
                    else Details = null;
                }
            }
        }

        /// <summary>
        /// Holds days.hours:minutes:seconds on success, or a timeout or translated error text when
        /// the query failed.
        /// </summary>
        private string _readerUptime;
        public string ReaderUptime
        {
            get => _readerUptime;
            set => Set(ref _readerUptime, value);
        }

        private string _linuxUptime;
        public string LinuxUptime
        {
            get => _linuxUptime;
            set => Set(ref _linuxUptime, value);
        }

        private string _details;
        public string Details
        {
            get => _details;
            set => Set(ref _details, value);
        }

        /// <summary>
        /// Each GlowState pairs with one displayed item and is set to OK or Error by the method
        /// that fills that item.
        /// </summary>
        private GlowState _readerUptimeGlowState;
        public GlowState ReaderUptimeGlowState
        {
            get => _readerUptimeGlowState;
            set => Set(ref _readerUptimeGlowState, value);
        }

        private GlowState _linuxUptimeGlowState;
        public GlowState LinuxUptimeGlowState
        {
            get => _linuxUptimeGlowState;
            set => Set(ref _linuxUptimeGlowState, value);
        }

        private GlowState _linuxStatusGlowState;
        public GlowState LinuxStatusGlowState
        {
            get => _linuxStatusGlowState;
            set => Set(ref _linuxStatusGlowState, value);
        }

        private GlowState _refreshDetailsGlowState;
        public GlowState RefreshDetailsGlowState
        {
            get => _refreshDetailsGlowState;
            set => Set(ref _refreshDetailsGlowState, value);
        }

        private GlowState _saveDetailsGlowState;
        public GlowState SaveDetailsGlowState
        {
            get => _saveDetailsGlowState;
            set => Set(ref _saveDetailsGlowState, value);
        }

        /// <summary>
        /// Private constructor marked for MEF import, so instances come only from composition.
        /// </summary>
        [ImportingConstructor]
        private WindowReaderInformationViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            GlobalReader = globalReader;
        }

        /// <summary>
        /// Runs the same refresh as the ShowDetails path, awaited on the calling context, with
        /// IsBusy set around it.
        /// </summary>
        public async void RefreshDetails()
        {
            IsBusy = true;
            await RefreshDetailsTask();
            IsBusy = false;
        }

        private async Task RefreshDetailsTask()
        {
            // The non-short-circuit & makes all three queries run and update their fields even
            // when an earlier one fails. The awaits run left to right, so the queries run in
            // sequence, and ok is true only if all three succeed.
            bool ok = await GetFirmwareUptimeTask() & await GetLinuxUptimeTask() & await GetLinuxInformationTask();
            RefreshDetailsGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        public async void SaveDetails()
        {
            // Builds "Details", or "Details_" plus the serial number when one is set, then passes
            // it through ReplaceInvalidChars with '_' before offering it as the default file name.
            string filename = $@"{"Details" + (string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? null : $@"_{GlobalReader.SerialNumber}")}".ReplaceInvalidChars('_', false);
            SaveFileDialog saveFileDialog = new SaveFileDialog()
                {FileName = filename, Filter = $@"{"XML"}|*.xml"};
            // ShowDialog returns a nullable bool; only an explicit confirm saves, while cancel or
            // null does nothing.
            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                IsBusy = true;

                try
                {
                    // App.XmlWriterSettingsUser sets the output format; the root element opened
                    // next is closed at the end of this block.
                    using (XmlWriter xmlWriter = XmlWriter.Create(saveFileDialog.FileName, App.XmlWriterSettingsUser))
                    {
                        await xmlWriter.WriteStartElementAsync(null, "RRU4Status", null);
                        await xmlWriter.WriteElementStringAsync(null, "FirmwareVersion", null, GlobalReader.FirmwareVersion.MajorMinorPatchHashAsString);
                        // Linux-only entries are written only when the reader reports a Linux
                        // module, so the set of elements varies by device.
                        if (GlobalReader.HasLinuxModule)
                            await xmlWriter.WriteElementStringAsync(null, "LinuxFirmwareVersion", null, GlobalReader.LinuxVersion.MajorMinorPatchHashAsString);
                        await xmlWriter.WriteElementStringAsync(null, "SerialNumber", null, GlobalReader.SerialNumber);
                        await xmlWriter.WriteElementStringAsync(null, "TypeNumber", null, GlobalReader.TypeNumber);
                        // Reads the backing fields, so these hold whatever the last refresh left,
                        // and may be null if no refresh has run yet.
                        await xmlWriter.WriteElementStringAsync(null, "ReaderUptime", null, _readerUptime);
                        if (GlobalReader.HasLinuxModule)
                            await xmlWriter.WriteElementStringAsync(null, "LinuxUptime", null, _linuxUptime);

                        if (GlobalReader.HasLinuxModule)
                        {
                            // Fetches the Linux status again rather than reusing Details. The
                            // reply is embedded only when the call reports no error, no timeout
                            // and an OK flag.
                            var x = await ReaderFunctionsClass.ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetLinuxStatus);
                            if (x != null && x.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR && !x.Timeout && x.ResultFlag == tResultFlag.RRU4_OK)
                            {
                                if (x.ResultData != null && x.ResultData.Length > 0)
                                {
                                    using (MemoryStream memoryStream = new MemoryStream(x.ResultData))
                                    {
                                        using (XmlReader xmlReader = XmlReader.Create(new StreamReader(memoryStream)))
                                        {
                                            // The reply bytes are parsed as XML and copied node by
                                            // node under the root; a reply that is not well-formed
                                            // XML throws and lands in the catch below.
                                            await xmlWriter.WriteNodeAsync(xmlReader, false);
                                        }
                                    }
                                }
                            }
                        }

                        // The interface-status request is sent only for a Linux module whose
                        // LinuxVersion reports GreaterEqual_3_0_2.
                        if (GlobalReader?.HasLinuxModule == true && GlobalReader.LinuxVersion != null && GlobalReader.LinuxVersion.GreaterEqual_3_0_2)
                        {
                            byte[] bytesGetStatus;
                            using (MemoryStream memoryStream = new MemoryStream())
                            {
                                using (XmlWriter xmlWriterGetStatus = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                                {
                                    // The request body is a small RRU4Configuration/Network
                                    // document naming eth0, wlan0, hci0 and gsm0. Only wlan0
                                    // carries a Status="true" attribute; the others are written
                                    // with a null value.
                                    await xmlWriterGetStatus.WriteStartElementAsync(null, "RRU4Configuration", null);

                                    await xmlWriterGetStatus.WriteStartElementAsync(null, "Network", null);
                                    await xmlWriterGetStatus.WriteElementStringAsync(null, "eth0", null, null);
                                    //<wlan0 Status="true" />
                                    await xmlWriterGetStatus.WriteStartElementAsync(null, "wlan0", null);
                                    await xmlWriterGetStatus.WriteAttributeStringAsync(null, "Status", null, "true");
                                    await xmlWriterGetStatus.WriteEndElementAsync();
                                    await xmlWriterGetStatus.WriteElementStringAsync(null, "hci0", null, null);
                                    await xmlWriterGetStatus.WriteElementStringAsync(null, "gsm0", null, null);
                                    await xmlWriterGetStatus.WriteEndElementAsync(); // Network

                                    await xmlWriterGetStatus.WriteEndElementAsync(); // RRU4Configuration
                                    await xmlWriterGetStatus.WriteEndDocumentAsync();
                                    await xmlWriterGetStatus.FlushAsync();
                                }
                                await memoryStream.FlushAsync();
                                // ToArray runs after the writer's using block has flushed and
                                // closed it, so the buffer holds the complete request document.
                                bytesGetStatus = memoryStream.ToArray();
                            }
                            // The serialized request is sent as the GetInterfaceStatus payload,
                            // and its reply is merged into the file the same way as the Linux
                            // status.
                            ReaderFunctionsClass.ReaderFunctions.AppResultClass x = await ReaderFunctionsClass.ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, bytesGetStatus);
                            if (x != null && x.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR && !x.Timeout && x.ResultFlag == tResultFlag.RRU4_OK)
                            {
                                if (x.ResultData != null && x.ResultData.Length > 0)
                                {
                                    using (MemoryStream memoryStream = new MemoryStream(x.ResultData))
                                    {
                                        using (XmlReader xmlReader = XmlReader.Create(new StreamReader(memoryStream)))
                                        {
                                            await xmlWriter.WriteNodeAsync(xmlReader, false);
                                        }
                                    }
                                }
                            }
                        }

                        await xmlWriter.WriteEndElementAsync(); // Firmware status
                        await xmlWriter.FlushAsync();
                    }
                    // Reached only if every write and the disposal of the writer succeeded.
                    SaveDetailsGlowState = GlowState.OK;
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    // Shows the exception text in an error message box and waits for it to close
                    // before marking the save as failed.
                    WindowMessageBoxViewModel dialog = new WindowMessageBoxViewModel(e);
                    await _dialogManager.ShowDialogAsync(dialog);
                    SaveDetailsGlowState = GlowState.Error;
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public void CloseDialog()
        {
            TryClose();
        }

        /// <summary>
        /// Tries the seconds-based uptime first and falls back to the milliseconds-based call only
        /// when that reply's ResultFlag is not OK. A reader error or timeout on the first call
        /// fails at once, with no fallback.
        /// </summary>
        private async Task<bool> GetFirmwareUptimeTask()
        {
            bool ok = true;
            ReaderFunctionsClass.ReaderFunctions.ResultClass<RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.StructGetUptimeInSeconds> taskResultGetUptimeInSeconds = await ReaderFunctionsClass.ReaderFunctions.GetUptimeInSecondsTask();

            if (taskResultGetUptimeInSeconds.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR)
            {
                if (!taskResultGetUptimeInSeconds.Timeout)
                {
                    if (taskResultGetUptimeInSeconds.ResultData.ResultFlag == tResultFlag.RRU4_OK)
                    {
                        // Example: 90061 seconds is 1 day, 1 hour, 1 minute and 1 second, shown as
                        // "01.01:01:01".
                        ReaderUptime = string.Format(@"{0:dd\.hh\:mm\:ss}", TimeSpan.FromSeconds(taskResultGetUptimeInSeconds.ResultData.Seconds));
                        ReaderUptimeGlowState = GlowState.OK;
                    }
                    else
                    {
                        // On this fallback path the ResultFlag of taskResultGetUptimeInMilliseconds is not checked.
                        ReaderFunctionsClass.ReaderFunctions.ResultClass<RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.StructGetUptimeInMilliseconds> taskResultGetUptimeInMilliseconds = await ReaderFunctionsClass.ReaderFunctions.GetUptimeInMillisecondsTask();
                        if (taskResultGetUptimeInMilliseconds.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR)
                        {
                            if (!taskResultGetUptimeInMilliseconds.Timeout)
                            {
#pragma warning disable 618
                                ReaderUptime = string.Format(@"{0:dd\.hh\:mm\:ss}", TimeSpan.FromMilliseconds(taskResultGetUptimeInMilliseconds.ResultData.MilliSeconds));
#pragma warning restore 618
                                ReaderUptimeGlowState = GlowState.OK;
                            }
                            else
                            {
                                ReaderUptime = Resources.Timeout;
                                ReaderUptimeGlowState = GlowState.Error;
                                ok = false;
                            }
                        }
                        else
                        {
                            ReaderUptime = TranslateReaderErrorCode.Translate(taskResultGetUptimeInMilliseconds.ReaderErrorCode);
                            ReaderUptimeGlowState = GlowState.Error;
                            ok = false;
                        }
                    }
                }
                else
                {
                    ReaderUptime = Resources.Timeout;
                    ReaderUptimeGlowState = GlowState.Error;
                    ok = false;
                }
            }
            else
            {
                ReaderUptime = TranslateReaderErrorCode.Translate(taskResultGetUptimeInSeconds.ReaderErrorCode);
                ReaderUptimeGlowState = GlowState.Error;
                ok = false;
            }

            // Returns false when any branch above hit a timeout or error; ReaderUptime then
            // carries the reason.
            return ok;
        }

        private async Task<bool> GetLinuxUptimeTask()
        {
            bool ok = true;
            
            // Without a Linux module nothing is queried and the item is marked failed, so on such
            // readers the overall refresh state is always Error.
            if (GlobalReader.HasLinuxModule)
            {
                ReaderFunctionsClass.ReaderFunctions.AppResultClass x = await ReaderFunctionsClass.ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetUptime);

                if (x.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR)
                {
                    if (!x.Timeout)
                    {
                        if (x.ResultFlag == tResultFlag.RRU4_OK)
                        {
                            // The reply needs at least four bytes. They form a little-endian count
                            // of seconds, and any further bytes are ignored.
                            if (x.ResultData?.Length > 3)
                            {
                                // Example: bytes 0x10, 0x0E, 0x00, 0x00 give 0x0E10 = 3600
                                // seconds, shown as "00.01:00:00".
                                LinuxUptime = string.Format(@"{0:dd\.hh\:mm\:ss}", TimeSpan.FromSeconds(x.ResultData[0] + (x.ResultData[1] << 8) + (x.ResultData[2] << 16) + (x.ResultData[3] << 24)));
                                LinuxUptimeGlowState = GlowState.OK;
                            }
                            else
                            {
                                LinuxUptime = Resources.NoData;
                                LinuxUptimeGlowState = GlowState.Error;
                                ok = false;
                            }
                        }
                        else
                        {
                            // A non-OK result flag is shown as its translated text.
                            LinuxUptime = TranslateResultFlag.Translate(x.ResultFlag);
                            LinuxUptimeGlowState = GlowState.Error;
                            ok = false;
                        }
                    }
                    else
                    {
                        LinuxUptime = Resources.Timeout;
                        LinuxUptimeGlowState = GlowState.Error;
                        ok = false;
                    }
                }
                else
                {
                    LinuxUptime = TranslateReaderErrorCode.Translate(x.ReaderErrorCode);
                    LinuxUptimeGlowState = GlowState.Error;
                    ok = false;
                }
            }
            else
            {
                LinuxUptime = Resources.NoLinuxModuleFound;
                LinuxUptimeGlowState = GlowState.Error;
                ok = false;
            }

            return ok;
        }

        private async Task<bool> GetLinuxInformationTask()
        {
            bool ok = true;

            if (GlobalReader.HasLinuxModule)
            {
                ReaderFunctionsClass.ReaderFunctions.AppResultClass x = await ReaderFunctionsClass.ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetLinuxStatus);

                if (x.ReaderErrorCode == tReaderErrorCode.RRU4_NO_ERROR)
                {
                    if (!x.Timeout)
                    {
                        if (x.ResultFlag == tResultFlag.RRU4_OK)
                        {
                            // A null or empty reply counts as failure and shows the no-data text.
                            if (x.ResultData?.Length > 0)
                            {
                                try
                                {
                                    using (MemoryStream memoryStream = new MemoryStream(x.ResultData))
                                    {
                                        using (StreamReader streamReader = new StreamReader(memoryStream, Encoding.UTF8))
                                        {
                                            // The reply is decoded as UTF-8 text and shown as is,
                                            // whereas SaveDetails parses the same reply as XML.
                                            Details = await streamReader.ReadToEndAsync();
                                            LinuxStatusGlowState = GlowState.OK;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A decoding failure puts the exception message into Details
                                    // in place of the status text.
                                    Details = e.Message;
                                    LinuxStatusGlowState = GlowState.Error;
                                    ok = false;
                                }
                            }
                            else
                            {
                                Details = Resources.NoData;
                                LinuxStatusGlowState = GlowState.Error;
                                ok = false;
                            }
                        }
                        else
                        {
                            Details = TranslateResultFlag.Translate(x.ResultFlag);
                            LinuxStatusGlowState = GlowState.Error;
                            ok = false;
                        }
                    }
                    else
                    {
                        Details = Resources.Timeout;
                        LinuxStatusGlowState = GlowState.Error;
                        ok = false;
                    }
                }
                else
                {
                    Details = TranslateReaderErrorCode.Translate(x.ReaderErrorCode);
                    LinuxStatusGlowState = GlowState.Error;
                    ok = false;
                }
            }
            else
            {
                Details = Resources.NoLinuxModuleFound;
                LinuxStatusGlowState = GlowState.Error;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Clipboard.SetText can throw while another process holds the clipboard. This method
        /// therefore tries up to ten times, pausing 100 ms after each failure, for roughly one
        /// second in all.
        /// </summary>
        public async Task CopyToClipboard(string text)
        {
            bool done = false;
            string error = null;

            // Null text is copied as an empty string.
            if (text == null)
                text = string.Empty;

            for (int i = 0; i < 10 && !done; i++)
            {
                try
                {
                    Clipboard.SetText(text);
                    done = true;
                }
                catch (Exception e)
                {
                    error = e.Message;
                    await Task.Delay(100);
                }
            }

            // Only the last failure message is published, and only when all ten attempts failed.
            if (error != null && !done)
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(error, EnumMessageType.Error));
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The subscription is tied to activation and removed in OnDeactivateAsync, so the
            // dialog receives events only while it is active.
            _eventAggregator.SubscribeOnUIThread(this);
            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _eventAggregator.Unsubscribe(this);
            return Task.CompletedTask;
        }
    }
}
