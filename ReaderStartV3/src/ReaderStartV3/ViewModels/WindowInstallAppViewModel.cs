/*
 * Installs an app file on the reader when activated: the file named by Filename is streamed in
 * blocks with the InstallAppTransmitData configurator command, then InstallAppFlash is issued with
 * a timeout scaled to the file size, and the dialog closes with an (error, info) result. Filename
 * must be set before activation, since OnActivateAsync starts the whole process at once.
 * CancelInstallApp pauses the transfer while its confirmation box is open, and the loop checks
 * Cancel between blocks; once flashing starts, cancelling is disabled and a one-second timer
 * counts the timeout display down.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.IconPacks;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// NonShared makes every import a new instance, so the flags and timer start fresh for each
    /// installation.
    /// </summary>
    [Export(typeof(WindowInstallAppViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowInstallAppViewModel : DialogViewModel<(bool error, string info)>
    {
        private readonly IDialogManager _dialogManager;
        private readonly ApplicationSettings _applicationSettings;
        private bool _isBusy;
        private bool _pauseInstallation;
        /// <summary>
        /// True during the transfer and set false before flashing, which disables CancelInstallApp
        /// for the flash phase.
        /// </summary>
        private bool _canCancel;
        private bool _cancel;
        private string _filename;
        private string _progressOrTimeout = Resources.Progress;
        private int _progressValue;
        private int _progressValueMaximum;

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public bool PauseInstallation
        {
            get => _pauseInstallation;
            set => Set(ref _pauseInstallation, value);
        }

        public bool CanCancel
        {
            get => _canCancel ;
            set
            {
                if(Set(ref _canCancel, value))
                {
                    NotifyOfPropertyChange(() => CanCancelInstallApp);
                }
            }
        }

        public bool Cancel
        {
            get => _cancel;
            set
            {
                if (Set(ref _cancel, value))
                {
                    NotifyOfPropertyChange(() => CanCancelInstallApp);
                }
            }
        }

        public string Filename
        {
            get => _filename;
            set => Set(ref _filename, value);
        }

        public string ProgressOrTimeout
        {
            get => _progressOrTimeout;
            set => Set(ref _progressOrTimeout, value);
        }

        public int ProgressValue
        {
            get => _progressValue;
            set => Set(ref _progressValue, value);
        }

        public int ProgressValueMaximum
        {
            get => _progressValueMaximum;
            set => Set(ref _progressValueMaximum, value);
        }

        /// <summary>
        /// Guards CancelInstallApp by Caliburn naming convention: enabled while cancelling is
        /// allowed and no cancel has been confirmed.
        /// </summary>
        public bool CanCancelInstallApp
        {
            get => !_cancel && _canCancel;
        }

        /// <summary>
        /// The pause stops further blocks while the box is open; on Yes the loop breaks at its next
        /// check, and the pause is lifted either way.
        /// </summary>
        public async void CancelInstallApp()
        {
            PauseInstallation = true;
            var dialog = new WindowMessageBoxViewModel(Resources.AreYouSure, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
            var result = await _dialogManager.ShowDialogAsync(dialog);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    Cancel = true;
                    break;
            }
            PauseInstallation = false;
        }

        /// <summary>
        /// Bound to the application dispatcher so the Tick handler runs on the UI thread and can
        /// change ProgressValue directly.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerUpdateStatus =
            new DispatcherTimer(DispatcherPriority.Normal,
                Application.Current.Dispatcher);

        [ImportingConstructor]
        private WindowInstallAppViewModel(IDialogManager dialogManager, ApplicationSettings applicationSettings)
        {
            _dialogManager = dialogManager;
            _applicationSettings = applicationSettings;
        }

        /// <summary>
        /// Activation awaits the whole install, ending in TryClose with the result.
        /// </summary>
        protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            await InstallAppTask();
        }

        private async Task InstallAppTask()
        {
            long dataLengthTotal = 0;
            long dataLengthSent = 0;
            string info = null;
            bool error = false;

            // 8192-byte blocks over COM, 262144 bytes otherwise.
            int blockSize = _applicationSettings.ConnectionType == EnumConnectionType.COM ? 8192 : 262144;

            PauseInstallation = false;
            CanCancel = true;
            Cancel = false;
            ProgressOrTimeout = Resources.Progress;
            // During the transfer progress is a percentage from 0 to 100.
            ProgressValueMaximum = 100;
            ProgressValue = 0;
            try
            {
                // A missing or unreadable file throws here and is turned into error and info by
                // the catch below.
                using (FileStream fileStream = new FileStream(_filename, FileMode.Open, FileAccess.Read))
                {
                    dataLengthTotal = fileStream.Length;
                    while (dataLengthSent < dataLengthTotal)
                    {
                        if (error) break;
                        if (_cancel) break;
                        if (_pauseInstallation)
                        {
                            await Task.Delay(100);
                            continue;
                        }

                        // The buffer is always a full block, but only the dataLengthSend bytes
                        // actually read are passed to the reader, so a short last block is not
                        // padded.
                        byte[] data = new byte[blockSize];
                        int dataLengthSend = await fileStream.ReadAsync(data, 0, blockSize);
                        // A read of 0 bytes before the total is reached only waits 1 ms and tries
                        // again.
                        if (dataLengthSend > 0)
                        {
                            ReaderFunctions.AppResultClass resultInstallAppTransmitData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.InstallAppTransmitData, data, dataLengthSend);
                            if (resultInstallAppTransmitData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RRU4DotNet_OK)
                            {
                                if (!resultInstallAppTransmitData.Timeout)
                                {
                                    if (resultInstallAppTransmitData.ResultFlag == RRU4DotNet.tResultFlag
                                            .RR_RESULTFLAG_SUCCESSFUL)
                                    {
                                        dataLengthSent += dataLengthSend;
                                        // Progress refreshes only every second block: over COM a
                                        // 100000-byte file updates at 16384 bytes (16%), 32768
                                        // (32%) and so on up to 98304 (98%); the last partial
                                        // block leaves it at 98.
                                        if (dataLengthSent % (2 * blockSize) == 0)
                                        {
                                            ProgressValue = (int) (100 * dataLengthSent / dataLengthTotal);
                                        }
                                    }
                                    else
                                    {
                                        error = true;
                                        info = $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppTransmitData)}: {TranslateResultFlag.Translate(resultInstallAppTransmitData.ResultFlag)}";
                                        // Data returned by the reader is appended as ASCII text
                                        // with trailing NUL characters removed.
                                        if (resultInstallAppTransmitData.ResultData?.Length > 0)
                                        {
                                            info +=
                                                $@" ({Encoding.ASCII.GetString(resultInstallAppTransmitData.ResultData).TrimEnd('\0')})";
                                        }
                                    }
                                }
                                else
                                {
                                    error = true;
                                    info =
                                        $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppTransmitData)}: {Resources.Timeout}";
                                }
                            }
                            else
                            {
                                error = true;
                                info =
                                    $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppTransmitData)}: {TranslateReaderErrorCode.Translate(resultInstallAppTransmitData.ReaderErrorCode)}";
                            }
                        }
                        else
                        {
                            await Task.Delay(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = true;
                info = $@"{ex.Message}";
            }

            // A cancel confirmation still open after the transfer must be answered before the
            // flash command is sent.
            while (_pauseInstallation && !_cancel)
            {
                await Task.Delay(100);
            }
            if (!_cancel && !error)
            {
                // One CommandTimeout per started megabyte: a 2.5 MB file gives ceil(2.5) = 3 times
                // CommandTimeout. The division by 1000 below treats the value as milliseconds, so
                // a CommandTimeout of 5000 gives 15000 ms, shown as 15 seconds.
                int timeout = (int) Math.Ceiling(1.0 * dataLengthTotal / (1024 * 1024)) * _applicationSettings.CommandTimeout;

                _dispatcherTimerUpdateStatus.Interval = TimeSpan.FromSeconds(1);
                _dispatcherTimerUpdateStatus.Tick += (sender, args) =>
                {
                    // Counts down once per second but never below 0.
                    if (_progressValue >= 1)
                    {
                        ProgressValue--;
                    }
                };
                CanCancel = false;
                ProgressOrTimeout = Resources.Timeout;
                ProgressValueMaximum = (int)(timeout / 1000.0);
                ProgressValue = ProgressValueMaximum;
                _dispatcherTimerUpdateStatus.Start();
                ReaderFunctions.AppResultClass resultInstallAppFlash = await
                    ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.InstallAppFlash, null, 0, timeout);
                _dispatcherTimerUpdateStatus.Stop();
                if (resultInstallAppFlash.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RRU4DotNet_OK)
                {
                    if (!resultInstallAppFlash.Timeout)
                    {
                        if (resultInstallAppFlash.ResultFlag == RRU4DotNet.tResultFlag.RR_RESULTFLAG_SUCCESSFUL)
                        {
                            info =
                                $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppFlash)}: {Resources.Successful}";
                        }
                        else
                        {
                            error = true;
                            info = $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppFlash)}: {TranslateResultFlag.Translate(resultInstallAppFlash.ResultFlag)}";
                            if (resultInstallAppFlash.ResultData?.Length > 0)
                            {
                                info +=
                                    $@" ({Encoding.ASCII.GetString(resultInstallAppFlash.ResultData).TrimEnd('\0')})";
                            }
                        }
                    }
                    else
                    {
                        error = true;
                        info =
                            $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppFlash)}: {Resources.Timeout}";
                    }
                }
                else
                {
                    error = true;
                    info =
                        $@"RRU4Configurator: {nameof(ReaderFunctions.EnumRRU4Configurator.InstallAppFlash)}: {TranslateReaderErrorCode.Translate(resultInstallAppFlash.ReaderErrorCode)}";
                }
            }

            // A confirmed cancel overrides any other result: error is set and info becomes the
            // canceled message.
            if (_cancel)
            {
                error = true;
                info = Resources.CanceledByUser;
            }
            // The tuple becomes the dialog result that the caller receives.
            TryClose((error, info));
        }
    }
}
