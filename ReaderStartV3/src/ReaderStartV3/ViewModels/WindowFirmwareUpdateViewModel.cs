/*
 * Runs a firmware update of the connected reader in three phases: a prepare call with the file
 * length and CRC16, a block-by-block transfer of the file, and a flash call, after which the user
 * can reboot the reader. Update sets IsBusy and awaits FirmwareUpdateAsync, and the Can* guard
 * properties are worked out from IsBusy, CanCancelUpdate, CancelUpdate, UpdateFileHasError and
 * UIEnabled, so each of those setters re-notifies the guards that depend on it. Cancel and
 * CloseDialog set PauseUpdate while their confirmation box is open, and the transfer loop idles on
 * that flag and checks CancelUpdate before each block. A ReaderDisconnected message cancels
 * without any message boxes and closes the window. While flashing, a one-second timer counts
 * UpdateProgress down as a timeout display.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using static Glow.State;
using Helper;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// NonShared creation makes the container build a new instance for every import, so flags such
    /// as SilentCancel start fresh each time the dialog is opened.
    /// </summary>
    [Export(typeof(WindowFirmwareUpdateViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowFirmwareUpdateViewModel : DialogViewModel, IHandle<CaliburnMessageClass>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private readonly IGlobalReader _globalReader;
        /// <summary>
        /// True from the start of Update until FirmwareUpdateAsync returns, including while its
        /// result message box is shown.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// True through prepare and transfer, then set false just before flashing, so cancelling
        /// and closing are unavailable once the flash command is sent.
        /// </summary>
        private bool _canCancelUpdate;
        /// <summary>
        /// Checked after prepare, before each transferred block and before flashing; once set it
        /// also picks the "canceled" dialog and error glow at the end.
        /// </summary>
        private bool _cancelUpdate;
        /// <summary>
        /// Starts true so CanUpdate stays false until UpdateFile is given a path that exists.
        /// </summary>
        private bool _updateFileHasError = true;
        /// <summary>
        /// Set while a cancel confirmation is open; the transfer loop and the wait before flashing
        /// spin in 100 ms delays while it is true.
        /// </summary>
        private bool _pauseUpdate;
        private string _versionReader;
        private string _updateFile;
        private uint _updateProgress;
        /// <summary>
        /// Starts at 1, not 0, so the progress bar has a positive range before any update sets a
        /// real maximum.
        /// </summary>
        private uint _updateProgressMaximum = 1;
        /// <summary>
        /// Label for the progress bar, swapped to Timeout while flashing and back to Progress
        /// afterwards.
        /// </summary>
        private string _progressTimeout = Resources.Progress;
        private string _updateStatus;
        private bool _uiEnabled = true;
        /// <summary>
        /// Set only by HandleAsync on a reader disconnect; while true, the result message boxes are
        /// skipped.
        /// </summary>
        private bool _silentCancel;
        private GlowState _updateGlowState;
        private GlowState _cancelGlowState;
        private GlowState _rebootGlowState;
        /// <summary>
        /// Counts UpdateProgress down once per second during the flash phase; its Tick handler is
        /// attached on activation and detached on deactivation.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerUpdateFlash = new DispatcherTimer();

        public ApplicationSettings ApplicationSettings { get; }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Caliburn's Set returns true only when the value actually changed, so the
                // dependent guards are re-notified only on a real change.
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(() => CanUpdate);
                    NotifyOfPropertyChange(() => CanCancel);
                    NotifyOfPropertyChange(() => CanReboot);
                    NotifyOfPropertyChange(() => CanCloseDialog);
                }
            }
        }

        public bool CanCancelUpdate
        {
            get => _canCancelUpdate;
            set
            {
                if (Set(ref _canCancelUpdate, value))
                {
                    NotifyOfPropertyChange(() => CanCancel);
                    NotifyOfPropertyChange(() => CanCloseDialog);
                }
            }
        }

        public bool CancelUpdate
        {
            get => _cancelUpdate;
            set
            {
                if (Set(ref _cancelUpdate, value))
                {
                    NotifyOfPropertyChange(() => CanCancel);
                    NotifyOfPropertyChange(() => CanCloseDialog);
                }
            }
        }

        public bool PauseUpdate
        {
            get => _pauseUpdate;
            set => Set(ref _pauseUpdate, value);
        }

        public string VersionReader
        {
            get => _versionReader;
            set => Set(ref _versionReader, value);
        }

        public string UpdateFile
        {
            get => _updateFile;
            set
            {
                // Any new path is checked at once; a null or missing path makes File.Exists false,
                // which sets UpdateFileHasError and disables Update.
                if (Set(ref _updateFile, value))
                {
                    UpdateFileHasError = !File.Exists(_updateFile);
                }
            }
        }

        public bool UpdateFileHasError
        {
            get => _updateFileHasError;
            set
            {
                if (Set(ref _updateFileHasError, value))
                {
                    NotifyOfPropertyChange(() => CanUpdate);
                }
            }
        }

        public uint UpdateProgress
        {
            get => _updateProgress;
            set => Set(ref _updateProgress, value);
        }

        public uint UpdateProgressMaximum
        {
            get => _updateProgressMaximum;
            set => Set(ref _updateProgressMaximum, value);
        }

        public string ProgressTimeout
        {
            get => _progressTimeout;
            set => Set(ref _progressTimeout, value);
        }

        public string UpdateStatus
        {
            get => _updateStatus;
            set => Set(ref _updateStatus, value);
        }

        /// <summary>
        /// False while FirmwareUpdateAsync runs, which disables Browse so the file cannot change
        /// mid-update.
        /// </summary>
        public bool UIEnabled
        {
            get => _uiEnabled;
            set
            {
                if (Set(ref _uiEnabled, value))
                {
                    NotifyOfPropertyChange(() => CanBrowse);
                }
            }
        }

        public bool SilentCancel
        {
            get => _silentCancel;
            set => Set(ref _silentCancel, value);
        }

        public GlowState UpdateGlowState
        {
            get => _updateGlowState;
            set => Set(ref _updateGlowState, value);
        }

        public GlowState CancelGlowState
        {
            get => _cancelGlowState;
            set => Set(ref _cancelGlowState, value);
        }

        public GlowState RebootGlowState
        {
            get => _rebootGlowState;
            set => Set(ref _rebootGlowState, value);
        }

        [ImportingConstructor]
        public WindowFirmwareUpdateViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader, ApplicationSettings applicationSettings)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _globalReader = globalReader;
            ApplicationSettings = applicationSettings;
        }

        /// <summary>
        /// Subscribing on the UI thread makes HandleAsync run on the dispatcher, so the property
        /// changes and TryClose it makes need no marshalling.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            _eventAggregator.SubscribeOnUIThread(this);
            VersionReader = _globalReader.FirmwareVersion.MajorMinorPatchHashAsString;
            _dispatcherTimerUpdateFlash.Interval = TimeSpan.FromSeconds(1);
            _dispatcherTimerUpdateFlash.Tick += DispatcherTimerUpdateFlashOnTick;
            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            _dispatcherTimerUpdateFlash.Tick -= DispatcherTimerUpdateFlashOnTick;
            _eventAggregator.Unsubscribe(this);
            return Task.CompletedTask;
        }

        private void DispatcherTimerUpdateFlashOnTick(object sender, EventArgs eventArgs)
        {
            // The flash phase starts UpdateProgress at 180, so the bar reaches 0 after 180 ticks;
            // stopping at 0 keeps the unsigned value from wrapping on a later tick.
            UpdateProgress--;
            if (UpdateProgress < 1) _dispatcherTimerUpdateFlash.Stop();
        }

        public bool CanUpdate
        {
            // Update needs an idle view model and an existing file.
            get => !_isBusy && !_updateFileHasError;
        }

        /// <summary>
        /// Pause and cancel flags are cleared before each run so a cancel from an earlier run does
        /// not stop this one at once.
        /// </summary>
        public async void Update()
        {
            IsBusy = true;
            PauseUpdate = false;
            CancelUpdate = false;
            await FirmwareUpdateAsync();
            IsBusy = false;
        }

        /// <summary>
        /// Each reader call is checked in the same order: error code, then timeout, then result
        /// flag; any failure sets UpdateStatus and error, which stops the later phases. The outcome
        /// is then reported through a message box and UpdateGlowState.
        /// </summary>
        private async Task FirmwareUpdateAsync()
        {
            // With no file selected nothing happens, so Update only toggles IsBusy.
            if (_updateFile != null)
            {
                bool error = false;
                UIEnabled = false;
                CanCancelUpdate = true;
                // Keeps the recently used list with the current file first: for [a, b, c] and file
                // c, index 2 gives Move(2, 0) and [c, a, b]; a new file is inserted at 0, and a
                // file already first is left alone.
                var index = ApplicationSettings.FirmwareUpdateFiles.IndexOf(_updateFile);
                switch(index)
                {
                    case -1:
                        ApplicationSettings.FirmwareUpdateFiles.Insert(0, _updateFile);
                        break;
                    case 0:
                        break;
                    default:
                        ApplicationSettings.FirmwareUpdateFiles.Move(index, 0);
                        break;
                }

                UpdateStatus = Properties.Resources.Preparing;
                try
                {
                    FileInfo fi = new FileInfo(_updateFile);
                    // This length goes to the reader in the prepare call and also sets the
                    // transfer total and progress maximum.
                    uint fileLength = (uint) fi.Length;
                    using (FileStream fileStream = fi.OpenRead())
                    {
                        // The checksum is taken before prepare; the stream is set back to position
                        // 0 before the transfer so it starts from the first byte, wherever the
                        // checksum pass left it.
                        var crc16 = await fileStream.CRC16(16384);
                        var resultFirmwareUpdatePrepare = await ReaderFunctions.FirmwareUpdatePrepareTask(fileLength, crc16);
                        if (resultFirmwareUpdatePrepare.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_OK)
                        {
                            if (!resultFirmwareUpdatePrepare.Timeout)
                            {
                                if (resultFirmwareUpdatePrepare.ResultData.ResultFlag == tResultFlag.RR_RESULTFLAG_SUCCESSFUL)
                                {
                                    UpdateStatus = Properties.Resources.Preparing + @": " + Properties.Resources.Done;

                                    // A cancel confirmed during prepare skips the transfer, and
                                    // the flash is later skipped by the cancel check.
                                    if (!_cancelUpdate)
                                    {
                                        uint bytesSent = 0;
                                        uint bytesLeft = fileLength;
                                        uint blockSize;
                                        // Blocks are 8192 bytes over COM and 262144 otherwise; for
                                        // example a 20000-byte file over COM goes as 8192, 8192
                                        // and 3616 bytes.
                                        if (ApplicationSettings.ConnectionType == EnumConnectionType.COM)
                                        {
                                            blockSize = 8192;
                                        }
                                        else
                                        {
                                            blockSize = 262144;
                                        }
                                        UpdateProgress = 0;
                                        UpdateProgressMaximum = fileLength;
                                        UpdateStatus = Properties.Resources.TransferringData;

                                        fileStream.Position = 0;
                                        while (bytesLeft > 0 && !error)
                                        {
                                            // Cancel is honoured only between blocks; while paused
                                            // the loop reads and sends nothing.
                                            if (_cancelUpdate) break;
                                            if (_pauseUpdate)
                                            {
                                                await Task.Delay(100);
                                                continue;
                                            }
                                            uint bytesToSendLength;
                                            if (bytesLeft > blockSize)
                                                bytesToSendLength = blockSize;
                                            else
                                            {
                                                bytesToSendLength = bytesLeft;
                                            }
                                            // The buffer is sized to this block, so the last,
                                            // shorter block is sent without padding.
                                            byte[] bytesToSend = new byte[(int) bytesToSendLength];

                                            long dataLengthSend = bytesToSendLength;
                                            int dataLengthRead = await fileStream.ReadAsync(bytesToSend, 0, (int) bytesToSendLength);
                                            // A short read ends the loop with error set but leaves
                                            // UpdateStatus unchanged, so the error dialog shows
                                            // the last transfer status.
                                            if (dataLengthSend == dataLengthRead)
                                            {
                                                // The counters move forward before the send result
                                                // is known; on failure the error flag ends the loop,
                                                // so the overstated count is never shown.
                                                bytesSent += bytesToSendLength;
                                                bytesLeft -= bytesToSendLength;
                                                var resultFirmwareUpdateTransmitData = await ReaderFunctions.FirmwareUpdateTransmitDataTask(bytesToSend);
                                                if (resultFirmwareUpdateTransmitData.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_OK)
                                                {
                                                    if (!resultFirmwareUpdateTransmitData.Timeout)
                                                    {
                                                        if (resultFirmwareUpdateTransmitData.ResultData.ResultFlag ==
                                                            tResultFlag.RR_RESULTFLAG_SUCCESSFUL)
                                                        {
                                                            UpdateStatus = Properties.Resources.TransferringData + @": " + string.Format(Properties.Resources.BytesSent, bytesSent, fileLength);
                                                            UpdateProgress = bytesSent;
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            UpdateStatus = TranslateResultFlag.Translate(resultFirmwareUpdateTransmitData.ResultData.ResultFlag);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        error = true;
                                                        UpdateStatus = Properties.Resources.Timeout;
                                                    }
                                                }
                                                else
                                                {
                                                    error = true;
                                                    UpdateStatus = TranslateReaderErrorCode.Translate(resultFirmwareUpdateTransmitData.ReaderErrorCode);
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        UpdateStatus = Properties.Resources.FirmwareUpdateCanceled;
                                    }
                                }
                                else
                                {
                                    UpdateStatus = TranslateResultFlag.Translate(resultFirmwareUpdatePrepare.ResultData.ResultFlag);
                                    error = true;
                                }
                            }
                            else
                            {
                                UpdateStatus = Properties.Resources.Timeout;
                                error = true;
                            }
                        }
                        else
                        {
                            UpdateStatus = TranslateReaderErrorCode.Translate(resultFirmwareUpdatePrepare.ReaderErrorCode);
                            error = true;
                        }
                    }

                    // A cancel confirmation still open after the last block must be answered
                    // before flashing starts, because flashing cannot be cancelled.
                    if (!error)
                    {
                        while (_pauseUpdate && !_cancelUpdate)
                        {
                            await Task.Delay(100);
                        }
                        if (!_cancelUpdate)
                        {
                            CanCancelUpdate = false;
                            ProgressTimeout = Properties.Resources.Timeout;
                            // The 180-second countdown matches the 3-minute (180000 ms) timeout
                            // given to the flash call below.
                            UpdateProgressMaximum = (uint) TimeSpan.FromSeconds(180).TotalSeconds;
                            UpdateProgress = UpdateProgressMaximum;
                            UpdateStatus = Properties.Resources.Flashing;
                            _dispatcherTimerUpdateFlash.Start();
                            var resultfirmwareUpdateFlash = await ReaderFunctions.FirmwareUpdateFlashTask((int) TimeSpan.FromMinutes(3).TotalMilliseconds);
                            if (resultfirmwareUpdateFlash.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_OK)
                            {
                                if (!resultfirmwareUpdateFlash.Timeout)
                                {
                                    if (resultfirmwareUpdateFlash.ResultData.ResultFlag == tResultFlag.RR_RESULTFLAG_SUCCESSFUL)
                                    {
                                        UpdateStatus = Properties.Resources.FirmwareUpdateSuccessful;
                                    }
                                    else
                                    {
                                        UpdateStatus = TranslateResultFlag.Translate(resultfirmwareUpdateFlash.ResultData.ResultFlag);
                                        error = true;
                                    }
                                }
                                else
                                {
                                    UpdateStatus = Properties.Resources.Timeout;
                                    error = true;
                                }
                            }
                            else
                            {
                                UpdateStatus = TranslateReaderErrorCode.Translate(resultfirmwareUpdateFlash.ReaderErrorCode);
                                error = true;
                            }
                            // The countdown is stopped whatever the flash outcome, and the label
                            // goes back to Progress.
                            _dispatcherTimerUpdateFlash.Stop();
                            ProgressTimeout = Properties.Resources.Progress;
                        }
                        else
                        {
                            UpdateStatus = Properties.Resources.FirmwareUpdateCanceled;
                        }
                    }
                }
                catch (Exception ex)
                {
                    UpdateStatus = ex.Message;
                    error = true;
                }

                // A cancel takes priority over an error when choosing the dialog and glow state,
                // since a cancelled run may also have error set.
                if (_cancelUpdate)
                {
                    if (!_silentCancel)
                    {
                        var dialog = new WindowMessageBoxViewModel(Properties.Resources.FirmwareUpdate,
                            Properties.Resources.CanceledByUser,
                            MessageBoxImage.Warning, MessageBoxButton.OK);
                        await _dialogManager.ShowDialogAsync(dialog);
                    }

                    UpdateGlowState = GlowState.Error;
                }
                else
                {
                    if (error)
                    {
                        if (!_silentCancel)
                        {
                            var dialog = new WindowMessageBoxViewModel(Properties.Resources.FirmwareUpdate,
                                UpdateStatus,
                                MessageBoxImage.Error, MessageBoxButton.OK);
                            await _dialogManager.ShowDialogAsync(dialog);
                        }

                        UpdateGlowState = GlowState.Error;
                    }
                    else
                    {
                        if (!_silentCancel)
                        {
                            var dialog = new WindowMessageBoxViewModel(Properties.Resources.FirmwareUpdate,
                                Properties.Resources.Successful + Environment.NewLine +
                                Environment.NewLine + Properties.Resources.PleaseRebootTheReaderToApplyChanges);
                            await _dialogManager.ShowDialogAsync(dialog);
                        }

                        // Set after the dialog so the status line keeps the reboot hint, and the
                        // Reboot button glows as a hint.
                        UpdateStatus = Properties.Resources.PleaseRebootTheReaderToApplyChanges;
                        UpdateGlowState = GlowState.OK;
                        RebootGlowState = GlowState.Hint;
                    }
                }

                // Progress is cleared and Browse re-enabled on every outcome, including a cancel.
                UpdateProgress = 0;
                UIEnabled = true;
            }
        }

        /// <summary>
        /// On disconnect the running update is cancelled quietly and the window closes; the update
        /// loop ends at its next cancel check.
        /// </summary>
        public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            if (caliburnMessage.MessageType == Caliburn.EnumMessageType.ReaderDisconnected)
            {
                SilentCancel = true;
                CancelUpdate = true;
                TryClose();
            }
            return Task.CompletedTask;
        }

        public bool CanCancel
        {
            // Cancel is offered only while an update runs, before flashing, and only once.
            get => _isBusy && !_cancelUpdate && _canCancelUpdate;
        }

        /// <summary>
        /// Pausing first keeps the transfer from sending further blocks while the user decides; on
        /// Yes the loop sees CancelUpdate at its next check, and the pause is lifted either way.
        /// </summary>
        public async void Cancel()
        {
            PauseUpdate = true;
            var dialog = new WindowMessageBoxViewModel(Properties.Resources.AreYouSureToCancelFirmwareUpdate, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
            var result = await _dialogManager.ShowDialogAsync(dialog);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    CancelGlowState = GlowState.OK;
                    CancelUpdate = true;
                    break;
            }
            PauseUpdate = false;
        }

        public bool CanReboot
        {
            // Reboot is blocked during an update, so it cannot interrupt a transfer or flash.
            get => !_isBusy;
        }
        /// <summary>
        /// Asks for confirmation, sends the reboot command and runs the same error-code, timeout
        /// and result-flag checks as the update; the result text goes to the app status bar through
        /// the event aggregator, the reboot glow and UpdateStatus.
        /// </summary>
        public async void Reboot()
        {
            var dialog = new WindowMessageBoxViewModel(Properties.Resources.RebootReader, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
            var result = await _dialogManager.ShowDialogAsync(dialog);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    var ok = false;
                    var resultRebootSystemTask = await ReaderFunctions.RebootSystemTask(42330);
                    string info;
                    if (resultRebootSystemTask.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_OK)
                    {
                        if (!resultRebootSystemTask.Timeout)
                        {
                            if (resultRebootSystemTask.ResultData.ResultFlag == tResultFlag.RR_RESULTFLAG_SUCCESSFUL)
                            {
                                ok = true;
                                info = @"RebootSystem: " + Properties.Resources.Successful;
                            }
                            else
                            {
                                info = @"RebootSystem: " + TranslateResultFlag.Translate(resultRebootSystemTask.ResultData.ResultFlag);
                            }
                        }
                        else
                        {
                            info = @"RebootSystem: " + Properties.Resources.Timeout;
                        }
                    }
                    else
                    {
                        info = @"RebootSystem: " + TranslateReaderErrorCode.Translate(resultRebootSystemTask.ReaderErrorCode);
                    }

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, ok ? Classes.EnumMessageType.Success : Classes.EnumMessageType.Error));
                    RebootGlowState = ok ? GlowState.OK : GlowState.Error;
                    UpdateStatus = info;
                    break;
            }
        }

        public bool CanCloseDialog
        {
            // Closing is allowed when idle, or during an update that can still be cancelled and
            // has not been; for example during flashing CanCancelUpdate is false, so close is
            // disabled.
            get => !_isBusy || (_canCancelUpdate && !_cancelUpdate);
        }

        /// <summary>
        /// While busy this never closes the window; it only offers to cancel the update, and the
        /// user closes again after the update has ended.
        /// </summary>
        public async void CloseDialog()
        {
            bool close;
            if (_isBusy)
            {
                PauseUpdate = true;
                var dialog = new WindowMessageBoxViewModel(Properties.Resources.FirmwareUpdate,
                    Properties.Resources.AreYouSureToCancelFirmwareUpdate, MessageBoxImage.Question,
                    MessageBoxButton.YesNo);
                var result = await _dialogManager.ShowDialogAsync(dialog);
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        CancelUpdate = true;
                        break;
                }

                PauseUpdate = false;
                close = false;
            }
            else
            {
                close = true;
            }

            if (close)
            {
                TryClose();
            }
        }

        public bool CanBrowse
        {
            get => _uiEnabled;
        }

        public void Browse()
        {
            // An empty or whitespace path gives Path.GetDirectoryName(null), which returns null;
            // Directory.Exists then returns false and the dialog opens with no starting folder.
            string initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_updateFile) ? null : _updateFile);
            if (!Directory.Exists(initialDirectory))
            {
                initialDirectory = string.Empty;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = Resources.UpdateFile + "|*.upd;*.tar",
                InitialDirectory = initialDirectory
            };
            // ShowDialog returns a nullable bool, and only true (a file chosen) changes
            // UpdateFile, which also re-checks that the file exists.
            var result = openFileDialog.ShowDialog(Application.Current.MainWindow);
            if (result is true)
            {
                UpdateFile = openFileDialog.FileName;
            }
        }

        /// <summary>
        /// Clears the list of recently used update files held in the application settings.
        /// </summary>
        public void ClearFirmwareUpdateFiles()
        {
            ApplicationSettings.FirmwareUpdateFiles.Clear();
        }
    }
}
