/*
 * Measures noise levels across the frequencies of a reader's communication standard on one antenna
 * port and exposes them as chart points in Values. On activation it asks the connected reader for
 * its antenna ports and its current communication standard. Setting CommunicationStandard rebuilds
 * Values with one DataPoint per frequency. Start switches the reader to spectral-scan mode,
 * selects the antenna, then sweeps the frequencies over and over, setting each frequency and
 * reading its noise, until cancelled; it then switches the reader back to reader mode. Stop,
 * deactivation and disconnect share the busy and cancel flags with Start: they set the cancel flag
 * and poll every 100 ms until Start clears the busy flag.
 */
using BarChart;
using Caliburn.Micro;
using static Glow.State;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    [Export(typeof(TabViewModelClass))]
    internal sealed class TabSpectralScanViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {

        #region Private Members

        /// <summary>
        /// Default chart Y limits, applied when MinY or MaxY is NaN; ResetMaxima also restores MaxY
        /// to _gen3MaxY.
        /// </summary>
        private const double _gen3MinY = -130.0;
        private const double _gen3MaxY = -50.0;

        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Backs IsBusy, which is true only while OnActivateAsync is querying the reader.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// True from Start's setup until the sweep and the mode restore end; OnDeactivateAsync and
        /// HandleAsync wait for it to become false.
        /// </summary>
        private bool _spectralScanIsBusy = false;
        /// <summary>
        /// Checked before each sweep pass and before each frequency. Stop, deactivation and
        /// disconnect set it through the property; Start sets the field directly when a frequency
        /// or noise command fails.
        /// </summary>
        private bool _spectralScanCancel = false;
        private CommunicationStandardClass _communicationStandard = null;
        private AntennaPortClass _antennaPort = null;
        private GlowState _startGlowState;
        private GlowState _stopGlowState;
        private GlowState _resetMaximaGlowState;
        private bool _uiEnabled = true;

        #endregion

        public IGlobalReader GlobalReader { get; set; }

        #region Conductor<T>.Collection.OneActive

        public override string DisplayName
        {
            get
            {
                return "SpectralScan";
            }
        }

        public override string Abbreviation
        {
            get
            {
                return Resources.AbbreviationSpectralScan;
            }
        }

        #endregion

        public override bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                Set(ref _isBusy, value);
            }
        }

        /// <summary>
        /// NaN means no limit has been applied yet. OnActivateAsync replaces NaN with the defaults,
        /// and a disconnect resets both limits to NaN so the next activation applies the defaults
        /// again.
        /// </summary>
        private double _minY = double.NaN;
        public double MinY
        {
            get
            {
                return _minY;
            }
            set
            {
                Set(ref _minY, value);
            }
        }

        private double _maxY = double.NaN;
        public double MaxY
        {
            get
            {
                return _maxY;
            }
            set
            {
                Set(ref _maxY, value);
            }
        }

        public CommunicationStandardClass CommunicationStandard
        {
            get
            {
                return _communicationStandard;
            }
            set
            {
                // Set returns true only on a real change, so assigning the same standard again
                // leaves Values as it is.
                if (Set(ref _communicationStandard, value))
                {
                    Values.Clear();
                    if(_communicationStandard?.Frequencies != null)
                    {
                        // One point per frequency, with X as the frequency. Y is filled later by
                        // the sweep and is formatted with two decimals.
                        Values.AddRange(_communicationStandard.Frequencies.Select((c) => new DataPoint(c.Frequency) { YStringFormat = "#.00" }));
                    }
                    // CanStart depends on whether the new standard has a Frequencies list.
                    NotifyOfPropertyChange(nameof(CanStart));
                }
            }
        }

        public bool UIEnabled
        {
            get
            {
                return _uiEnabled;
            }
            set
            {
                Set(ref _uiEnabled, value);
            }
        }

        public AntennaPortClass AntennaPort
        {
            get
            {
                return _antennaPort;
            }
            set
            {
                // A null port disables Start, so the Start button's guard is re-evaluated here.
                if (Set(ref _antennaPort, value))
                {
                    NotifyOfPropertyChange(nameof(CanStart));
                }
            }
        }

        #region Animation

        public GlowState StartGlowState
        {
            get
            {
                return _startGlowState;
            }
            set
            {
                Set(ref _startGlowState, value);
            }
        }

        public GlowState StopGlowState
        {
            get
            {
                return _stopGlowState;
            }
            set
            {
                Set(ref _stopGlowState, value);
            }
        }

        public GlowState ResetMaximaGlowState
        {
            get
            {
                return _resetMaximaGlowState;
            }
            set
            {
                Set(ref _resetMaximaGlowState, value);
            }
        }

        #endregion

        /// <summary>
        /// Filled by OnActivateAsync from the reader's antenna port mask, in port order 1 to 4.
        /// </summary>
        public BindableCollection<AntennaPortClass> AntennaPorts { get; } = new BindableCollection<AntennaPortClass>();
        /// <summary>
        /// Chart data: one point per frequency of the current standard, updated in place by each
        /// sweep pass.
        /// </summary>
        public BindableCollection<DataPoint> Values { get; } = new BindableCollection<DataPoint>();

        public bool SpectralScanIsBusy
        {
            get
            {
                return _spectralScanIsBusy;
            }
            set
            {
                // Caliburn guard properties for the Start and Stop buttons both depend on this
                // flag.
                if (Set(ref _spectralScanIsBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanStart));
                    NotifyOfPropertyChange(nameof(CanStop));
                }
            }
        }

        public bool SpectralScanCancel
        {
            get
            {
                return _spectralScanCancel;
            }
            set
            {
                if (Set(ref _spectralScanCancel, value))
                {
                    NotifyOfPropertyChange(nameof(CanStop));
                }
            }
        }

        #region Caliburn Micro Actions

        #region Constructor

        /// <summary>
        /// MEF creates this view model. Subscribing on the UI thread makes HandleAsync run there,
        /// alongside Start's loop.
        /// </summary>
        [ImportingConstructor]
        public TabSpectralScanViewModel(IEventAggregator eventAggregator, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;

            GlobalReader = globalReader;

            _eventAggregator.SubscribeOnUIThread(this);
        }

        #endregion

        /// <summary>
        /// An empty Frequencies list still passes this guard; Start then finds Values empty and
        /// sends no reader commands.
        /// </summary>
        public bool CanStart
        {
            get
            {
                return !_spectralScanIsBusy && _communicationStandard?.Frequencies != null && _antennaPort != null;
            }
        }

        /// <summary>
        /// Runs the whole scan as one async void Caliburn action. Each reader call is checked in
        /// three layers: reader error code, then timeout, then result flag. Every outcome is
        /// published as a status message, so a failed command leaves a single error message.
        /// </summary>
        public async void Start()
        {
            if (_antennaPort != null)
            {
                // The port is captured before any await, so changing the selection during a scan
                // does not affect the running scan.
                byte antennaPort = (byte)_antennaPort.Value;
                UIEnabled = false;
                StartGlowState = GlowState.OK;
                // Cancel is cleared before busy is set, so CanStop turns true as soon as the scan
                // starts.
                SpectralScanCancel = false;
                SpectralScanIsBusy = true;

                // Values is rebuilt on each start, so Y values from an earlier scan are discarded.
                // A null or empty frequency list makes the condition below false and leaves Values
                // empty.
                Values.Clear();
                if (_communicationStandard?.Frequencies?.Count > 0)
                {
                    Values.AddRange(_communicationStandard.Frequencies.Select((c) => new DataPoint(c.Frequency) { YStringFormat = "#.00" }));
                }

                // With no frequencies the reader is left untouched and only the flags are reset.
                if (Values.Any())
                {
                    // A failed switch to spectral-scan mode is only reported; execution still goes
                    // on to SetAntenna.
                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetMode> tsmr = await ReaderFunctions.SetModeTask(tCommandFunctionMode.fmSpectralScan);
                    if (tsmr.ReaderErrorCode == tReaderErrorCode.Success)
                    {
                        if (!tsmr.Timeout)
                        {
                            if (tsmr.ResultData.ResultFlag == tResultFlag.Success)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Direct): {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Direct): {TranslateResultFlag.Translate(tsmr.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Direct): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Direct): {TranslateReaderErrorCode.Translate(tsmr.ReaderErrorCode)}", EnumMessageType.Error));
                    }

                    // The sweep runs only if selecting the antenna passes all three checks;
                    // otherwise only the error is reported before the mode is restored.
                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetAntenna> tsar = await ReaderFunctions.SetAntennaTask(antennaPort);
                    if (tsar.ReaderErrorCode == tReaderErrorCode.Success)
                    {
                        if (!tsar.Timeout)
                        {
                            if (tsar.ResultData.ResultFlag == tResultFlag.Success)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Resources.Successful}", EnumMessageType.Info));
                                // Each pass of the outer loop sweeps every frequency again and
                                // overwrites the previous Y values.
                                while (!_spectralScanCancel)
                                {
                                    // TakeWhile checks the flag again before each element. A Stop
                                    // that arrives during an await therefore ends the pass after
                                    // the current frequency, and the while condition then ends the
                                    // scan.
                                    foreach (DataPoint value in Values.TakeWhile((_) => !_spectralScanCancel))
                                    {
                                        // The chart's X value is cast back to uint to form the
                                        // frequency argument for the reader.
                                        ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetFrequency> tsfr = await ReaderFunctions.SetFrequencyTask((uint)value.X);
                                        if (tsfr.ReaderErrorCode == tReaderErrorCode.Success)
                                        {
                                            if (!tsfr.Timeout)
                                            {
                                                if (tsfr.ResultData.ResultFlag == tResultFlag.Success)
                                                {
                                                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetNoiseValue> tgnvr = await ReaderFunctions.GetNoiseValueTask();
                                                    if (tgnvr.ReaderErrorCode == tReaderErrorCode.Success)
                                                    {
                                                        if (!tgnvr.Timeout)
                                                        {
                                                            if (tgnvr.ResultData.ResultFlag == tResultFlag.Success)
                                                            {
                                                                // The raw noise level is scaled by 1/100; for
                                                                // example, a raw value of 9025 becomes 90.25.
                                                                value.Y = tgnvr.ResultData.NoiseLevel / 100.0;
                                                            }
                                                            else
                                                            {
                                                                // Any failure in the frequency or noise step sets
                                                                // cancel. TakeWhile then ends the current pass and
                                                                // the while loop exits, so the scan stops after one
                                                                // error message.
                                                                _spectralScanCancel = true;
                                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetNoiseValue: {TranslateResultFlag.Translate(tgnvr.ResultData.ResultFlag)}", EnumMessageType.Error));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _spectralScanCancel = true;
                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetNoiseValue: {Resources.Timeout}", EnumMessageType.Error));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _spectralScanCancel = true;
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetNoiseValue: {TranslateReaderErrorCode.Translate(tgnvr.ReaderErrorCode)}", EnumMessageType.Error));
                                                    }
                                                }
                                                else
                                                {
                                                    _spectralScanCancel = true;
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({(uint)value.X}): {TranslateResultFlag.Translate(tsfr.ResultData.ResultFlag)}", EnumMessageType.Error));
                                                }
                                            }
                                            else
                                            {
                                                _spectralScanCancel = true;
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({(uint)value.X}): {Resources.Timeout}", EnumMessageType.Error));
                                            }
                                        }
                                        else
                                        {
                                            _spectralScanCancel = true;
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetFrequency({(uint)value.X}): {TranslateReaderErrorCode.Translate(tsfr.ReaderErrorCode)}", EnumMessageType.Error));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {TranslateResultFlag.Translate(tsar.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetAntenna({antennaPort}): {TranslateReaderErrorCode.Translate(tsar.ReaderErrorCode)}", EnumMessageType.Error));
                    }

                    // The switch back to reader mode runs whether the earlier steps succeeded,
                    // failed or were cancelled, as long as Values was non-empty.
                    tsmr = await ReaderFunctions.SetModeTask(tCommandFunctionMode.fmReader);
                    if (tsmr.ReaderErrorCode == tReaderErrorCode.Success)
                    {
                        if (!tsmr.Timeout)
                        {
                            if (tsmr.ResultData.ResultFlag == tResultFlag.Success)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Normal): {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Normal): {TranslateResultFlag.Translate(tsmr.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Normal): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetMode(Normal): {TranslateReaderErrorCode.Translate(tsmr.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
                // Clearing busy releases OnDeactivateAsync and HandleAsync, which poll this flag,
                // and re-enables Start.
                SpectralScanIsBusy = false;
                UIEnabled = true;
            }
        }

        /// <summary>
        /// True only while a scan runs and no cancel has been requested, so Stop can be pressed
        /// once per scan.
        /// </summary>
        public bool CanStop
        {
            get
            {
                return _spectralScanIsBusy && !_spectralScanCancel;
            }
        }

        /// <summary>
        /// Stop only sets the cancel flag. The scan notices it at its next check, after the reader
        /// command it is awaiting completes.
        /// </summary>
        public void Stop()
        {
            SpectralScanCancel = true;
            StopGlowState = GlowState.OK;
        }

        /// <summary>
        /// Resets the chart's upper limit to the default and sets each point's MaxY to its current
        /// Y value.
        /// </summary>
        public void ResetMaxima()
        {
            MaxY = _gen3MaxY;
            Values.Apply((c) => c.MaxY = c.Y);
            ResetMaximaGlowState = GlowState.OK;
        }

        #endregion

        #region IScreen

        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);

            // Notifications are suppressed while ports are added one by one; they are turned back
            // on, with a single Refresh, after the queries.
            AntennaPorts.IsNotifying = false;
            AntennaPorts.Clear();

            // Stays null if the standard query fails or matches nothing, which triggers the
            // fallback below.
            CommunicationStandardClass communicationStandard = null;

            if (GlobalReader.IsConnected)
            {
                IsBusy = true;
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetAntennaList> taskResultGetAntennaList = await ReaderFunctions.GetAntennaListTask();
                if(taskResultGetAntennaList.ReaderErrorCode == tReaderErrorCode.Success)
                {
                    if (!taskResultGetAntennaList.Timeout)
                    {
                        // Each port bit is tested separately; for example, a mask with only the
                        // ap1 and ap3 bits set yields ports 1 and 3, in that order.
                        if ((taskResultGetAntennaList.ResultData.AntennaPortMask & (int)tAntennaPortMask.ap1) == (int)tAntennaPortMask.ap1) { AntennaPorts.Add(AntennaPortClass.AntennaPort1); }
                        if ((taskResultGetAntennaList.ResultData.AntennaPortMask & (int)tAntennaPortMask.ap2) == (int)tAntennaPortMask.ap2) { AntennaPorts.Add(AntennaPortClass.AntennaPort2); }
                        if ((taskResultGetAntennaList.ResultData.AntennaPortMask & (int)tAntennaPortMask.ap3) == (int)tAntennaPortMask.ap3) { AntennaPorts.Add(AntennaPortClass.AntennaPort3); }
                        if ((taskResultGetAntennaList.ResultData.AntennaPortMask & (int)tAntennaPortMask.ap4) == (int)tAntennaPortMask.ap4) { AntennaPorts.Add(AntennaPortClass.AntennaPort4); }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetAntennaList: {Resources.Successful}", EnumMessageType.Info), cancellationToken);
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetAntennaList: {Resources.Timeout}", EnumMessageType.Error), cancellationToken);
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetAntennaList: {TranslateReaderErrorCode.Translate(taskResultGetAntennaList.ReaderErrorCode)}", EnumMessageType.Error), cancellationToken);
                }

                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandard> taskResultGetCommunicationStandard = await ReaderFunctions.GetCommunicationStandardTask();
                if(taskResultGetCommunicationStandard.ReaderErrorCode == tReaderErrorCode.Success)
                {
                    if (!taskResultGetCommunicationStandard.Timeout)
                    {
                        // Matches the reported standard against the known list by its byte value.
                        // The result is null if there is no match or no list.
                        communicationStandard = GlobalReader.CommunicationStandards?.FirstOrDefault(c => (byte)c.Value == (int)taskResultGetCommunicationStandard.ResultData.CommunicationStandard);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {Resources.Successful}", EnumMessageType.Info), cancellationToken);
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {Resources.Timeout}", EnumMessageType.Error), cancellationToken);
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {TranslateReaderErrorCode.Translate(taskResultGetCommunicationStandard.ReaderErrorCode)}", EnumMessageType.Error), cancellationToken);
                }

                // Falls back to the first known standard. The setter rebuilds Values only if this
                // differs from the current reference.
                CommunicationStandard = communicationStandard ?? GlobalReader.CommunicationStandards?.FirstOrDefault();

                AntennaPorts.IsNotifying = true;
                AntennaPorts.Refresh();
                // Selects the first available port, or null if the mask had no known port bits,
                // which disables Start.
                AntennaPort = AntennaPorts.FirstOrDefault();
                IsBusy = false;
            }

            // Defaults are applied only while a limit is still NaN, so limits set earlier survive
            // a re-activation.
            if (double.IsNaN(_minY))
            {
                MinY = _gen3MinY;
            }

            if (double.IsNaN(_maxY))
            {
                MaxY = _gen3MaxY;
            }
        }

        /// <summary>
        /// If connected and scanning, requests cancellation and waits in 100 ms steps for Start to
        /// finish. Task.Delay throws OperationCanceledException if the token is cancelled during
        /// the wait.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (GlobalReader.IsConnected && _spectralScanIsBusy)
            {
                SpectralScanCancel = true;
                while (_spectralScanIsBusy)
                {
                    await Task.Delay(100, cancellationToken);
                }
            }

            // After this clear, re-activation rebuilds Values only if the standard reference
            // changes; Start rebuilds it in any case.
            Values.Clear();
            
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        #endregion

        #region IHandle

        /// <summary>
        /// Only ReaderDisconnected is handled. Any running scan is cancelled and awaited, then both
        /// chart limits return to NaN so the next activation applies the defaults again.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                    if (_spectralScanIsBusy)
                    {
                        SpectralScanCancel = true;
                        while (_spectralScanIsBusy)
                        {
                            await Task.Delay(100, cancellationToken);
                        }
                    }
                    MinY = double.NaN;
                    MaxY = double.NaN;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
