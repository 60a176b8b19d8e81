/*
 * Drives a dialog that resets one network reader, picked by its MAC address, to factory defaults
 * through the static CRRU4 API and reports each stage in Status. Start asks for confirmation and
 * then runs SetReaderToFactoryDefaultsTask. That task finds the reader, sends the factory-default
 * broadcast, waits for a matching reply, then watches the reader vanish and come back. The
 * callbacks registered in OnActivateAsync arrive outside that flow and signal it only through the
 * three semaphores. OnDeactivateAsync cancels a running reset, waits for it to finish and only
 * then removes the callbacks.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderStartV3.Caliburn;
using RRU4DotNet;
using ReaderStartV3.Properties;
using ReaderStartV3.Interfaces;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using ICommand = System.Windows.Input.ICommand;


namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so the semaphores, Status and
    /// result fields belong to one dialog.
    /// </summary>
    [Export(typeof(WindowSetReaderToFactoryDefaultsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowSetReaderToFactoryDefaultsViewModel : DialogViewModel
    {
        private readonly IDialogManager _dialogManager;
        private byte[] _macAddress;
        private byte[] _scrambledMACAddress;
        private bool _isIndeterminate;
        private GlowState _startGlowState;
        private bool _isBusy;
        private bool _isCancelled;
        /// <summary>
        /// Each semaphore starts empty and gains a permit only from a callback or from the send
        /// step, so a WaitAsync succeeds only after that signal has happened.
        /// </summary>
        private readonly SemaphoreSlim _eventFoundReaderIP = new(0);
        private readonly SemaphoreSlim _eventSendFactoryDefaultBroadcast = new(0);
        private readonly SemaphoreSlim _eventSendFactoryDefaultBroadcastDone = new(0);
        /// <summary>
        /// Written by the reply callback and read by the reset flow after it wins the matching
        /// semaphore, hence volatile.
        /// </summary>
        private volatile byte _result;
        private volatile string _info;
        public BindableCollection<string> Status { get; } = new BindableCollection<string>();

        /// <summary>
        /// Formats six bytes as colon-separated two-digit hex, e.g. {0x00,0x1A,0x2B,0x3C,0x4D,0x5E}
        /// gives "00:1A:2B:3C:4D:5E"; any other length or null leaves the suffix empty.
        /// </summary>
        public string Title => Resources.LoadFactoryDefaultsOnReaderWithMACAddress + " " +
                               (_macAddress is { Length: 6 }
                                   ? string.Join(":", _macAddress.Select(c => c.ToString("X2")))
                                   : null);

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Set returns true only when the value changed, so the button guards are refreshed
                // only on a real transition.
                if (Set(ref _isBusy, value, nameof(IsBusy)))
                {
                    NotifyOfPropertyChange(nameof(CanStart));
                    NotifyOfPropertyChange(nameof(CanClose));
                }
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set => Set(ref _isIndeterminate, value, nameof(IsIndeterminate));
        }

        public byte[] MACAddress
        {
            get => _macAddress;
            set
            {
                // Raising CanStart lets the Start button update when a new address is assigned.
                if (Set(ref _macAddress, value, nameof(MACAddress)))
                    NotifyOfPropertyChange(nameof(CanStart));
            }
        }

        public GlowState StartGlowState
        {
            get { return _startGlowState; }
            set { Set(ref _startGlowState, value, nameof(StartGlowState)); }
        }

        [ImportingConstructor]
        private WindowSetReaderToFactoryDefaultsViewModel(IDialogManager dialogManager)
        {
            _dialogManager = dialogManager;
        }

        #region StartCommand

        /// <summary>
        /// Requires at least six address bytes; longer arrays pass here but do not match the
        /// six-byte Title format.
        /// </summary>
        public bool CanStart => !_isBusy && _macAddress is { Length: > 5 };

        /// <summary>
        /// Nothing happens unless the user answers Yes in the confirmation box.
        /// </summary>
        public async void Start()
        {
            var messageBoxVm = new WindowMessageBoxViewModel(
                Resources.LoadFactoryDefaultsBroadcast2, null, 
                MessageBoxImage.Question,
                MessageBoxButton.YesNo);
            var started = await _dialogManager.ShowDialogAsync(messageBoxVm);
            if (started == MessageBoxResult.Yes)
            {
                // IsBusy disables Start and Close and also tells OnDeactivateAsync to wait; the
                // cancel flag is cleared so a previous cancellation does not end this run.
                IsBusy = true;
                _isCancelled = false;
                await SetReaderToFactoryDefaultsTask();
                IsBusy = false;
            }
        }

        public bool CanClose => !_isBusy;

        public void Close()
        {
            TryClose();
        }


        /// <summary>
        /// Assigns the field directly, so unlike the MACAddress setter it raises no change
        /// notification for CanStart or Title.
        /// </summary>
        public void SetMACAddress(byte[] macAddress)
        {
            _macAddress = macAddress;
        }
        #endregion


        /// <summary>
        /// Every branch ends by adding a status line and setting StartGlowState to OK or Error, and
        /// the progress bar turns determinate again.
        /// </summary>
        private async Task SetReaderToFactoryDefaultsTask()
        {
            IsIndeterminate = true;
            Status.Clear();

            AddStatus(Resources.LookingForReader);

            // Drains permits left by earlier sightings so that only a sighting after this search
            // starts can satisfy the wait below.
            while (_eventFoundReaderIP.CurrentCount > 0)
                await _eventFoundReaderIP.WaitAsync();

            // Runs the first search start on the thread pool; the later calls in the loops run
            // directly.
            await Task.Run(CRRU4.StartSearchReaderIP);
            if (await _eventFoundReaderIP.WaitAsync(TimeSpan.FromSeconds(10)))
            {
                CRRU4.StopSearchReaderIP();
                AddStatus(Resources.ReaderFoundSendingCommand);

                // The clone is passed by ref, so the send call may change or replace it without
                // affecting _macAddress; the reply callback compares against whatever it holds
                // afterwards.
                _scrambledMACAddress = (byte[]) _macAddress.Clone();
                while (_eventSendFactoryDefaultBroadcast.CurrentCount > 0)
                    await _eventSendFactoryDefaultBroadcast.WaitAsync();
                while (_eventSendFactoryDefaultBroadcastDone.CurrentCount > 0)
                    await _eventSendFactoryDefaultBroadcastDone.WaitAsync();
                CRRU4.SendFactoryDefaultBroadcast(ref _scrambledMACAddress);
                // Only now may the reply callback examine replies, since it first waits for this
                // permit, so no reply is checked before the send returns.
                _eventSendFactoryDefaultBroadcastDone.Release();

                if (await _eventSendFactoryDefaultBroadcast.WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    // Zero counts as acceptance; any other value is shown with its info text
                    // below.
                    if (_result == 0)
                    {
                        var counter = 0;
                        var stopwatch = new Stopwatch();
                        var readerAway = false;

                        AddStatus(Resources.WaitingForReaderToReboot);

                        // Checks once a second for the reader. Misses are counted and never reset
                        // by a hit, so two missed seconds, not necessarily in a row, mark it away.
                        // The loop also ends on cancel or after 30 s.
                        for (stopwatch.Start();
                             !_isCancelled && stopwatch.ElapsedMilliseconds <= 30000 && !readerAway &&
                             counter < 2;)
                        {
                            while (_eventFoundReaderIP.CurrentCount > 0)
                                await _eventFoundReaderIP.WaitAsync();
                            CRRU4.StartSearchReaderIP();
                            if (!await _eventFoundReaderIP.WaitAsync(TimeSpan.FromSeconds(1))) // wenn nach 2s kein Reader gefunden wird, kann angenommen werden, das Reader weg ist
                            {
                                // Reader kann aber auch nur kurz weg sein
                                counter++;
                                if (counter == 2)
                                    readerAway = true;
                            }
                            else
                                await Task.Delay(1000);
                        }

                        CRRU4.StopSearchReaderIP();
                        stopwatch.Stop();
                        // A timeout or cancellation both lead to the not-rebooting message.
                        if (readerAway && !_isCancelled)
                        {
                            AddStatus(Resources.ReaderIsRebooting);
                            counter = 0;

                            AddStatus(Resources.WaitingForReaderToStart);

                            stopwatch.Reset();

                            // Now counts sightings: the second one within 100 s marks the reader
                            // back. A miss adds no delay because the one-second wait already took
                            // that time.
                            for (stopwatch.Start();
                                 !_isCancelled && stopwatch.ElapsedMilliseconds <= 100000 && readerAway &&
                                 counter < 2;)
                            {
                                if (_eventFoundReaderIP.CurrentCount > 0)
                                    await _eventFoundReaderIP.WaitAsync();
                                CRRU4.StartSearchReaderIP();
                                if (await _eventFoundReaderIP.WaitAsync(TimeSpan.FromSeconds(1)))
                                {
                                    counter++;
                                    if (counter == 2)
                                        readerAway = false;
                                    else
                                        await Task.Delay(1000);
                                }
                            }
                            CRRU4.StopSearchReaderIP();
                            stopwatch.Stop();
                            if (!readerAway)
                            {
                                AddStatus(Resources.ReaderDefaultsShouldBeSet);
                                StartGlowState = GlowState.OK;
                            }
                            else
                            {
                                AddStatus(Resources.SomethingWentWrongReaderIsntStarting);
                                StartGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            AddStatus(Resources.ReaderIsntRebooting);
                            StartGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        // Shows the reader's nonzero answer code with its info text, e.g. code 3
                        // appears as the resource text followed by ": 3: " and the info.
                        AddStatus($"{Resources.ReaderCommandAnswer}: {_result}: {_info}");
                        StartGlowState = GlowState.Error;
                    }
                }
                else
                {
                    AddStatus(Resources.ReaderDoesntRecognizeCommand);
                    StartGlowState = GlowState.Error;
                }
            }
            else
            {
                AddStatus(Resources.NoReaderFound);
                StartGlowState = GlowState.Error;
            }
            IsIndeterminate = false;
        }

        /// <summary>
        /// Prefixes the long time pattern of Resources.Culture, giving lines such as the time, a
        /// colon and the message.
        /// </summary>
        private void AddStatus(string status)
        {
            Status.Add(DateTime.Now.ToString("T",
                Resources.Culture) +
                       ": " + status);
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The callback waits up to 10 s for the permit from the send step; if none comes, the
            // reply is dropped without touching the result.
            CRRU4.SetResultHandlerSendFactoryDefaultBroadcast(async (resultFlag, scrambledMAC, info) =>
            {
                if (await _eventSendFactoryDefaultBroadcastDone.WaitAsync(TimeSpan.FromSeconds(10)))
                {
                    // Only a reply carrying the same address bytes that were passed to the send
                    // counts; replies for other readers leave the result untouched and hand the
                    // permit back for the next reply.
                    if (scrambledMAC.SequenceEqual(_scrambledMACAddress ?? Array.Empty<byte>()))
                    {
                        _result = resultFlag;
                        _info = info;
                        _eventSendFactoryDefaultBroadcast.Release();
                    }
                    else
                        _eventSendFactoryDefaultBroadcastDone.Release();
                }
            });

            // Only sightings of the configured address count; other readers on the network are
            // ignored.
            CRRU4.SetResultHandlerFoundReaderIP(reader =>
            {
                if (reader.rgubMACAddress.SequenceEqual(_macAddress ?? Array.Empty<byte>()))
                {
                    _eventFoundReaderIP.Release();
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Setting the cancel flag makes the running loops stop at their next check; polling every
        /// 100 ms keeps the callbacks registered until IsBusy is cleared.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (_isBusy)
            {
                _isCancelled = true;
                while (_isBusy)
                    await Task.Delay(100);
            }

            // Removing both handlers after the run has ended means later CRRU4 events no longer
            // reach this instance, and the search is stopped in case it was left running.
            CRRU4.SetResultHandlerSendFactoryDefaultBroadcast(null);
            CRRU4.SetResultHandlerFoundReaderIP(null);
            CRRU4.StopSearchReaderIP();
        }
    }
}
