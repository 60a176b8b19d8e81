/*
 * Runs a firmware update of a reader's Linux module from a dialog: the user picks a .upd or .tar
 * file, Update runs DoUpdate, and Reboot then asks the module to restart. DoUpdate sends a prepare
 * command carrying the file length and a CRC16, streams the file in blocks, then starts flashing
 * and waits until the flash event handler or a three-minute inactivity timer releases a semaphore.
 * Cancel and CloseDialog share the pause and cancel flags with the transfer loop: they pause it
 * while asking for confirmation and set the cancel flag on Yes. The setters of IsBusy,
 * CanCancelUpdate, CancelUpdate and UpdateFileHasError raise change notices for the Can* guards,
 * so button states follow the run. A ReaderDisconnected message cancels silently and closes the
 * dialog.
 */
using Caliburn.Micro;
using static Glow.State;
using Helper;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Application = System.Windows.Application;


namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// MEF export with the NonShared policy: each import creates a new instance, so flags such as
    /// _silentCancel start fresh for every dialog.
    /// </summary>
    [Export(typeof(WindowLinuxUpdateViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowLinuxUpdateViewModel : DialogViewModel, IHandle<CaliburnMessageClass>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private bool _isBusy;
        private bool _canCancelUpdate;
        private bool _cancelUpdate;
        private bool _pauseUpdate;
        /// <summary>
        /// Starts true so Update stays disabled until UpdateFile is set to a path that exists.
        /// </summary>
        private bool _updateFileHasError = true;
        private string _updateFile;
        private uint _updateProgress;
        /// <summary>
        /// Set to the file length during transfer and to 180 seconds during flashing.
        /// </summary>
        private uint _updateProgressMaximum = 1;
        private bool _uiEnabled = true;
        private bool _silentCancel;
        /// <summary>
        /// Label text for the progress bar; switched to the timeout text while flashing and back
        /// afterward.
        /// </summary>
        private string _progressTimeout = Resources.Progress;
        private string _updateOption = string.Empty;
        private GlowState _updateGlowState;
        private GlowState _cancelGlowState;
        private GlowState _rebootGlowState;
        /// <summary>
        /// Both timers are replaced at the start of each flash phase; these first instances only
        /// supply the Dispatcher for the new ones.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _dispatcherTimerFlashTimeout = new();
        private System.Windows.Threading.DispatcherTimer _dispatcherTimerCountdown = new();

        #region Properties
        public IGlobalReader GlobalReader { get; }
        public ApplicationSettings ApplicationSettings { get; }
        /// <summary>
        /// Log lines shown to the user, each prefixed with a local time stamp by AddStatus or
        /// EditLastStatus.
        /// </summary>
        public BindableCollection<string> Status { get; } = new();
        /// <summary>
        /// True while Update awaits DoUpdate; each change refreshes all four Can* guards, since
        /// each of them reads _isBusy.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanUpdate));
                    NotifyOfPropertyChange(nameof(CanCancel));
                    NotifyOfPropertyChange(nameof(CanReboot));
                    NotifyOfPropertyChange(nameof(CanCloseDialog));
                }
            }
        }
        /// <summary>
        /// True during prepare and transfer, set false when flashing starts, which disables Cancel
        /// and, while busy, CloseDialog.
        /// </summary>
        public bool CanCancelUpdate
        {
            get { return _canCancelUpdate; }
            set
            {
                if (Set(ref _canCancelUpdate, value))
                {
                    NotifyOfPropertyChange(nameof(CanCancel));
                    NotifyOfPropertyChange(nameof(CanCloseDialog));
                }
            }
        }
        /// <summary>
        /// Read by the transfer loop and by the wait before flashing; once true, DoUpdate stops
        /// sending blocks and reports a cancellation.
        /// </summary>
        public bool CancelUpdate
        {
            get { return _cancelUpdate; }
            set
            {
                if (Set(ref _cancelUpdate, value))
                {
                    NotifyOfPropertyChange(nameof(CanCancel));
                    NotifyOfPropertyChange(nameof(CanCloseDialog));
                }
            }
        }
        /// <summary>
        /// While true the transfer loop idles in 100 ms steps instead of sending; Cancel and
        /// CloseDialog hold it while their confirmation dialog is open.
        /// </summary>
        public bool PauseUpdate
        {
            get { return _pauseUpdate; }
            set { Set(ref _pauseUpdate, value); }
        }
        /// <summary>
        /// Setting a path also re-checks that the file exists, so a null, empty or missing path
        /// marks the file as erroneous and disables Update.
        /// </summary>
        public string UpdateFile
        {
            get { return _updateFile; }
            set
            {
                Set(ref _updateFile, value);
                UpdateFileHasError = !File.Exists(_updateFile);
            }
        }
        public bool UpdateFileHasError
        {
            get { return _updateFileHasError; }
            set
            {
                if (Set(ref _updateFileHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanUpdate));
                }
            }
        }
        /// <summary>
        /// Bytes sent during transfer, remaining seconds during flashing.
        /// </summary>
        public uint UpdateProgress
        {
            get { return _updateProgress; }
            set { Set(ref _updateProgress, value); }
        }
        public uint UpdateProgressMaximum
        {
            get { return _updateProgressMaximum; }
            set { Set(ref _updateProgressMaximum, value); }
        }
        public bool UIEnabled
        {
            get { return _uiEnabled; }
            set { Set(ref _uiEnabled, value); }
        }
        public string ProgressTimeout
        {
            get { return _progressTimeout; }
            set { Set(ref _progressTimeout, value); }
        }
        public List<string> UpdateOptions { get; }
        public string UpdateOption
        {
            get { return _updateOption; }
            set { Set(ref _updateOption, value); }
        }
        /// <summary>
        /// When true, DoUpdate skips its final message boxes; set on reader disconnect, where the
        /// dialog closes anyway.
        /// </summary>
        public bool SilentCancel
        {
            get { return _silentCancel; }
            set { Set(ref _silentCancel, value); }
        }
        /// <summary>
        /// Glow hints for the Update, Cancel and Reboot buttons, set by DoUpdate, Cancel and Reboot
        /// according to the outcome.
        /// </summary>
        public GlowState UpdateGlowState
        {
            get { return _updateGlowState; }
            set { Set(ref _updateGlowState, value); }
        }
        public GlowState CancelGlowState
        {
            get { return _cancelGlowState; }
            set { Set(ref _cancelGlowState, value); }
        }
        public GlowState RebootGlowState
        {
            get { return _rebootGlowState; }
            set { Set(ref _rebootGlowState, value); }
        }
        #endregion
        #region Constructors
        [ImportingConstructor]
        private WindowLinuxUpdateViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader, ApplicationSettings applicationSettings)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            GlobalReader = globalReader;
            ApplicationSettings = applicationSettings;
        }
        #endregion
        #region Methods
        /// <summary>
        /// Runs one update end to end: prepare, transfer, flash, then the outcome messages. The
        /// locals error and lastStatus are shared with the timer and flash lambdas below, which set
        /// them from event callbacks.
        /// </summary>
        private async Task DoUpdate()
        {
            string lastStatus = string.Empty;
            bool error = false;
            UIEnabled = false;
            CanCancelUpdate = true;
            Status.Clear();

            // Keeps the recent-files list most-recent-first: for [a, b, c] and file c, i is 2 and
            // the list becomes [c, a, b]; an i of 0 leaves it unchanged.
            int i = ApplicationSettings.LinuxUpdateFiles.IndexOf(_updateFile);

            if (i > 0)
            {
                ApplicationSettings.LinuxUpdateFiles.Move(i, 0);
            }
            else if (i == -1)
            {
                ApplicationSettings.LinuxUpdateFiles.Insert(0, _updateFile);
            }

            try
            {
                FileInfo fi = new FileInfo(_updateFile);
                // The length travels as four bytes, so it is held as a uint.
                uint fileLength = (uint)fi.Length;

                using (FileStream fileStream = fi.OpenRead())
                {
                    // The checksum is computed over the same stream, with 16384 passed as the
                    // second argument, before the stream is rewound for transfer.
                    ushort crc = await HelperClass.CRC16(fileStream, 16384);
                    byte[] usbPayload = new byte[6];
                    bool prepareOK = false;

                    // Payload layout: the length in little-endian order, then the CRC low byte and
                    // high byte. For a length of 0x0012ABCD and a CRC of 0x1234 the payload is CD
                    // AB 12 00 34 12.
                    usbPayload[0] = (byte)fileLength;
                    usbPayload[1] = (byte)(fileLength >> 8);
                    usbPayload[2] = (byte)(fileLength >> 16);
                    usbPayload[3] = (byte)(fileLength >> 24);
                    usbPayload[4] = (byte)crc;
                    usbPayload[5] = (byte)(crc >> 8);

                    lastStatus = Resources.Preparing;
                    AddStatus(Resources.Preparing);
                    ReaderFunctions.AppResultClass appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.FirmwareUpdatePrepare, usbPayload);

                    // Each reader reply is checked in three steps: the transport error code, then
                    // the timeout flag, then the result flag. Only success on all three counts as
                    // OK, and each failure stores its text in lastStatus for the final message.
                    if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                    {
                        if (!appResult.Timeout)
                        {
                            if (appResult.ResultFlag == tResultFlag.flgSUCCESS)
                            {
                                lastStatus = Resources.Preparing + ": " + Resources.Done;
                                EditLastStatus(lastStatus);
                                prepareOK = true;
                            }
                            else
                            {
                                lastStatus = TranslateResultFlag.Translate(appResult.ResultFlag);
                                AddStatus(lastStatus);
                                error = true;
                            }
                        }
                        else
                        {
                            lastStatus = Resources.Timeout;
                            AddStatus(lastStatus);
                            error = true;
                        }
                    }
                    else
                    {
                        lastStatus = TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode);
                        AddStatus(lastStatus);
                        error = true;
                    }

                    // prepareOK stays false on any prepare failure, so the transfer is skipped and
                    // error is already true.
                    if (prepareOK)
                    {
                        uint blockSize;

                        // COM connections use 8192-byte blocks and all other connection types use
                        // 262144-byte blocks.
                        if (ApplicationSettings.ConnectionType == EnumConnectionType.COM)
                        {
                            blockSize = 8192;
                        }
                        else
                        {
                            blockSize = 262144;
                        }

                        uint bytesSent = 0;
                        uint bytesLeft = fileLength;
                        UpdateProgress = 0;
                        UpdateProgressMaximum = fileLength;
                        lastStatus = Resources.TransferringData;
                        AddStatus(lastStatus);
                        // Rewinds after the checksum pass so the transfer starts at the first
                        // byte.
                        fileStream.Position = 0;

                        // The loop ends when all bytes are sent, on the first error or once cancel
                        // is set; a pause only waits. Example: a 20000-byte file over COM goes as
                        // blocks of 8192, 8192 and 3616 bytes.
                        while (bytesLeft > 0 && !error && !_cancelUpdate)
                        {
                            if (_pauseUpdate)
                            {
                                await Task.Delay(100);
                            }
                            else
                            {
                                uint bytesToSendLength;

                                if (bytesLeft > blockSize)
                                {
                                    bytesToSendLength = blockSize;
                                }
                                else
                                {
                                    bytesToSendLength = bytesLeft;
                                }

                                byte[] bytesToSend = new byte[bytesToSendLength];

                                // A short read counts as an error and ends the loop without adding
                                // a status line.
                                if (bytesToSendLength == await fileStream.ReadAsync(bytesToSend, 0, (int)bytesToSendLength))
                                {
                                    bytesSent += bytesToSendLength;
                                    bytesLeft -= bytesToSendLength;

                                    appResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.FirmwareUpdateTransmitData, bytesToSend);

                                    if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                                    {
                                        if (!appResult.Timeout)
                                        {
                                            if (appResult.ResultFlag == tResultFlag.flgSUCCESS)
                                            {
                                                // Overwrites the TransferringData line in place, so
                                                // the log shows one running byte count.
                                                lastStatus = Resources.TransferringData + ": " + string.Format(Resources.BytesSent, bytesSent, fileLength);
                                                EditLastStatus(lastStatus);
                                                UpdateProgress = bytesSent;
                                            }
                                            else
                                            {
                                                error = true;
                                                lastStatus = TranslateResultFlag.Translate(appResult.ResultFlag);
                                                AddStatus(lastStatus);
                                            }
                                        }
                                        else
                                        {
                                            error = true;
                                            lastStatus = Resources.Timeout;
                                            AddStatus(lastStatus);
                                        }
                                    }
                                    else
                                    {
                                        error = true;
                                        lastStatus = TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode);
                                        AddStatus(lastStatus);
                                    }
                                }
                                else
                                {
                                    error = true;
                                }
                            }
                        }

                        // Only a complete, uncanceled transfer marks the line done; a canceled run
                        // leaves the last byte count.
                        if (!error && !_cancelUpdate)
                        {
                            lastStatus = Resources.TransferringData + ": " + Resources.Done;
                            EditLastStatus(lastStatus);
                        }
                    }
                }

                if (!error)
                {
                    // Holds here while a confirmation dialog from Cancel or CloseDialog is still
                    // open, so the user's choice is known before flashing starts.
                    while (_pauseUpdate && !_cancelUpdate)
                    {
                        await Task.Delay(100);
                    }
                    if (!_cancelUpdate)
                    {
                        // New timers on the same Dispatcher, so Tick handlers attached in an
                        // earlier run, which capture that run's semaphore and locals, are not
                        // carried over.
                        _dispatcherTimerFlashTimeout = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, _dispatcherTimerFlashTimeout.Dispatcher);
                        _dispatcherTimerCountdown = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, _dispatcherTimerCountdown.Dispatcher);

                        // Starts at zero; WaitAsync below returns only after one release: a
                        // timeout, a successful finish, or a failure reported by the flash event.
                        SemaphoreSlim semaphoreSlim = new(0);
                        // Flashing times out after three minutes without a data event; the
                        // one-second countdown lets the progress bar show the seconds that remain.
                        _dispatcherTimerFlashTimeout.Interval = TimeSpan.FromMinutes(3);
                        _dispatcherTimerCountdown.Interval = TimeSpan.FromSeconds(1);
                        _dispatcherTimerFlashTimeout.Tick += (o, e) =>
                        {
                            lastStatus = Resources.Timeout;
                            AddStatus(lastStatus);
                            error = true;
                            _dispatcherTimerFlashTimeout.Stop();
                            _dispatcherTimerCountdown.Stop();
                            semaphoreSlim.Release();
                        };
                        _dispatcherTimerCountdown.Tick += (o, e) =>
                        {
                            --UpdateProgress;
                        };
                        // Flashing can no longer be canceled: this disables Cancel and, while
                        // busy, CloseDialog.
                        CanCancelUpdate = false;
                        lastStatus = Resources.Flashing;
                        AddStatus(lastStatus);
                        _dispatcherTimerFlashTimeout.Stop();
                        _dispatcherTimerCountdown.Stop();
                        ProgressTimeout = Resources.Timeout;
                        // 180 is the three-minute timeout in seconds, so the bar runs from full to
                        // empty as the countdown ticks.
                        UpdateProgressMaximum = 180;
                        UpdateProgress = 180;
                        _dispatcherTimerFlashTimeout.Start();
                        _dispatcherTimerCountdown.Start();

                        byte[] updateOptionData = new byte[] { 19, 0 };

                        // Handler for flash events from the reader. A success with data is a
                        // progress report and restarts the timeout; a success with no data marks
                        // the end; any other result flag ends the run with an error whose text
                        // includes the data, with trailing NULs removed.
                        RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = (o, resultFlag, data) =>
                        {
                            if (resultFlag == tResultFlag.flgSUCCESS)
                            {
                                if (data.Length > 0)
                                {
                                    _dispatcherTimerFlashTimeout.Stop();
                                    _dispatcherTimerCountdown.Stop();
                                    UpdateProgress = 180;
                                    _dispatcherTimerFlashTimeout.Start();
                                    _dispatcherTimerCountdown.Start();

                                    // Splits the ASCII text into lines and drops the empty entries
                                    // that CR/LF pairs leave.
                                    string[] splittedData = Encoding.ASCII.GetString(data).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                                    foreach (string item in splittedData)
                                    {
                                        // A line is replaced while the previous one contains '%',
                                        // so percentage lines overwrite each other. After
                                        // 'Flashing', '10%' is added, '20%' replaces it, and the
                                        // next line also replaces '20%'.
                                        if (lastStatus.Contains("%"))
                                        {
                                            EditLastStatus(lastStatus = item);
                                        }
                                        else
                                        {
                                            AddStatus(lastStatus = item);
                                        }
                                    }
                                }
                                else
                                {
                                    AddStatus(lastStatus = Resources.FirmwareUpdateSuccessful);
                                    semaphoreSlim.Release();
                                }
                            }
                            else
                            {
                                error = true;
                                lastStatus = TranslateResultFlag.Translate(resultFlag);

                                if (data.Length > 0)
                                {
                                    lastStatus += " (" + Encoding.ASCII.GetString(data).TrimEnd((char)0) + ")";
                                }
                                AddStatus(lastStatus);
                                semaphoreSlim.Release();
                            }
                        };
                        tReaderErrorCode errorCode;

                        // The call that starts flashing runs on a thread pool thread, leaving the
                        // UI thread free; only on success does the code wait for the flash event
                        // or the timeout.
                        if ((errorCode = await Task.Run(() => GlobalReader.Reader.KBRPTInterProcComm(1, updateOptionData))) == tReaderErrorCode.RRU_SUCCESS)
                        {
                            await semaphoreSlim.WaitAsync();
                        }
                        else
                        {
                            lastStatus = TranslateReaderErrorCode.Translate(errorCode);
                            AddStatus(lastStatus);
                            error = true;
                        }
                        // Detaches the handler so later events no longer touch this run's locals
                        // or semaphore.
                        RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = null;

                        // Stops both timers, which would otherwise keep ticking after the wait
                        // ends, and restores the progress label.
                        _dispatcherTimerFlashTimeout.Stop();
                        _dispatcherTimerCountdown.Stop();
                        ProgressTimeout = Resources.Progress;
                    }
                    else
                    {
                        // Reached when cancel was set during the transfer or during the pause
                        // before flashing.
                        lastStatus = Resources.FirmwareUpdateCanceled;
                        AddStatus(lastStatus);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from file access or reader calls ends the run as an error and is
                // shown in a message box.
                error = true;
                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ex));
            }

            // Outcome order: cancellation takes precedence over error, and error over success.
            // Only the message boxes depend on SilentCancel; the glow states are set in every
            // case.
            if (_cancelUpdate)
            {
                if (!_silentCancel)
                {
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.LinuxUpdate, Resources.CanceledByUser, MessageBoxImage.Exclamation, MessageBoxButton.OK));
                }
                UpdateGlowState = GlowState.Error;
            }
            else if (error)
            {
                if (!_silentCancel)
                {
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.LinuxUpdate, lastStatus, MessageBoxImage.Hand, MessageBoxButton.OK));
                }
                UpdateGlowState = GlowState.Error;
            }
            else
            {
                if (!_silentCancel)
                {
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.LinuxUpdate, Resources.Successful + Environment.NewLine + Environment.NewLine + Resources.PleaseRebootTheReaderToApplyChanges));
                }
                // After a successful update the module still has to be rebooted. The Reboot hint
                // glow points the user to that step.
                AddStatus(lastStatus = Resources.PleaseRebootTheReaderToApplyChanges);
                UpdateGlowState = GlowState.OK;
                RebootGlowState = GlowState.Hint;
            }
            // Resets the bar and re-enables the input controls whatever the outcome.
            UpdateProgress = 0;
            UIEnabled = true;
        }
        private void AddStatus(string status)
        {
            // The time uses the long time pattern ("T") of Resources.Culture.
            Status.Add(DateTime.Now.ToString("T", Resources.Culture) + ": " + status);
        }
        private void EditLastStatus(string status)
        {
            // Replaces the newest line; callers add a line first, because on an empty list the
            // index -1 would throw.
            Status[Status.Count - 1] = DateTime.Now.ToString("T", Resources.Culture) + ": " + status;
        }
        #region Commands
        /// <summary>
        /// Command for the Update button. It resets cancel and pause so a previous run's choice
        /// does not stop this one, and IsBusy brackets the whole run.
        /// </summary>
        public async void Update()
        {
            IsBusy = true;
            CancelUpdate = false;
            PauseUpdate = false;
            await DoUpdate();
            IsBusy = false;
        }
        /// <summary>
        /// Pauses the transfer loop while the user confirms. On Yes the loop ends at its next
        /// check; the pause is lifted either way, so the run continues or finishes canceling.
        /// </summary>
        public async void Cancel()
        {
            PauseUpdate = true;
            MessageBoxResult mbr = await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.AreYouSureToCancelFirmwareUpdate, null, MessageBoxImage.Question, MessageBoxButton.YesNo));

            if (mbr == MessageBoxResult.Yes)
            {
                CancelUpdate = true;
                CancelGlowState = GlowState.OK;
            }
            PauseUpdate = false;
        }
        /// <summary>
        /// Asks for confirmation, then sends the configurator Reboot command with a fixed two-byte
        /// payload and reports the result with the same three-step check as DoUpdate.
        /// </summary>
        public async void Reboot()
        {
            MessageBoxResult mbr = await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.RebootLinuxModule, null, MessageBoxImage.Question, MessageBoxButton.YesNo));

            if (mbr == MessageBoxResult.Yes)
            {
                ReaderFunctions.AppResultClass rebootResult = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.Reboot, new byte[] { 0x5A, 0xA5 });

                if (rebootResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!rebootResult.Timeout)
                    {
                        if (rebootResult.ResultFlag == tResultFlag.flgSUCCESS)
                        {
                            RebootGlowState = GlowState.OK;
                            AddStatus("RRU4Configurator: Reboot: " + Resources.Successful);
                        }
                        else
                        {
                            RebootGlowState = GlowState.Error;
                            AddStatus("RRU4Configurator: Reboot: " + TranslateResultFlag.Translate(rebootResult.ResultFlag));
                        }
                    }
                    else
                    {
                        RebootGlowState = GlowState.Error;
                        AddStatus("RRU4Configurator: Reboot: " + Resources.Timeout);
                    }
                }
                else
                {
                    RebootGlowState = GlowState.Error;
                    AddStatus("RRU4Configurator: Reboot: " + TranslateReaderErrorCode.Translate(rebootResult.ReaderErrorCode));
                }
            }
        }
        /// <summary>
        /// While busy, closing acts as a cancel request with the same pause-and-confirm steps as
        /// Cancel, and the dialog stays open until the user closes it again after the run ends;
        /// when idle it closes at once.
        /// </summary>
        public async void CloseDialog()
        {
            if (_isBusy)
            {
                PauseUpdate = true;
                MessageBoxResult mbr = await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.LinuxUpdate, Resources.AreYouSureToCancelFirmwareUpdate, MessageBoxImage.Question, MessageBoxButton.YesNo));

                if (mbr == MessageBoxResult.Yes)
                {
                    CancelUpdate = true;
                }
                PauseUpdate = false;
            }
            else
            {
                TryClose();
            }
        }
        public void Browse()
        {
            // Starts in the folder of the current file when that folder exists; for a blank path
            // GetDirectoryName gets null and returns null, Directory.Exists fails, and the dialog
            // uses its default folder.
            string initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_updateFile) ? null : _updateFile);

            if (!Directory.Exists(initialDirectory))
            {
                initialDirectory = string.Empty;
            }
            OpenFileDialog openFileDialog = new()
            {
                Filter = Resources.UpdateFile + "|*.upd;*.tar",
                InitialDirectory = initialDirectory
            };
            bool? result = openFileDialog.ShowDialog(Application.Current.MainWindow);

            // ShowDialog returns null or false when the dialog is dismissed; only true updates the
            // path, which also re-validates it.
            if (result.HasValue && result.Value)
            {
                UpdateFile = openFileDialog.FileName;
            }
        }
        public void ClearUpdateFiles()
        {
            // Empties the recent-files list kept in the application settings.
            ApplicationSettings.LinuxUpdateFiles.Clear();
        }
        #endregion
        /// <summary>
        /// Caliburn reads these guards for the matching commands; the setters of IsBusy,
        /// CanCancelUpdate, CancelUpdate and UpdateFileHasError refresh them.
        /// </summary>
        public bool CanUpdate
        {
            get { return !_isBusy && !_updateFileHasError; }
        }
        public bool CanCancel
        {
            get
            {
                return _isBusy && _canCancelUpdate && !_cancelUpdate;
            }
        }
        public bool CanReboot
        {
            get { return !_isBusy; }
        }
        public bool CanCloseDialog
        {
            // Parsed as !busy || (canCancel && !cancel): an idle dialog closes, and a busy one
            // only during prepare or transfer, before a cancel has been requested.
            get { return !_isBusy || _canCancelUpdate && !_cancelUpdate; }
        }
        #region Event Handlers
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Receives aggregator messages on the UI thread only while the dialog is active;
            // deactivation unsubscribes.
            _eventAggregator.SubscribeOnUIThread(this);
            return Task.CompletedTask;
        }
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _eventAggregator.Unsubscribe(this);
            return Task.CompletedTask;
        }
        public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            // On disconnect: suppress the final message boxes, stop a running transfer at its next
            // check, and close the dialog.
            if (caliburnMessage.MessageType == EnumMessageType.ReaderDisconnected)
            {
                SilentCancel = true;
                CancelUpdate = true;
                TryClose();
            }
            return Task.CompletedTask;
        }
        #endregion
        #endregion
    }
}
