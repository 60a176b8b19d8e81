/*
 * View model for an LED settings tab. It reads each LED's color, output function, first and last
 * antenna port and switch-off time from the connected reader, and on Gen3 readers it also reads a
 * PWM brightness. The user edits these values, and the tab writes back only the fields that
 * changed, then saves the active parameter set. Live color and live brightness modes push edits to
 * the reader at once. RestoreBackup puts the backed-up values back and raises _ignoreChanges so
 * the setters and handlers do not send those writes twice. Activation builds the LED list, hooks
 * LEDPropertyChanged and loads; deactivation unhooks it, offers to apply pending changes, then
 * restores.
 */
using Caliburn.Micro;
using MahApps.Metro.Controls;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.OEM;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// MEF exports the class under the base tab type, so any importer of TabViewModelClass receives
    /// it; its dependencies come through the [ImportingConstructor] below.
    /// </summary>
    [Export(typeof(Classes.TabViewModelClass))]
    sealed class TabLEDViewModel : Classes.TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Used both to receive CaliburnMessageClass messages through HandleAsync and to publish
        /// one StatusDataClass message after every reader call in this class.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Only OnDeactivateAsync uses this, to show the "apply changes?" question.
        /// </summary>
        private readonly IDialogManager _dialogManager;
        /// <summary>
        /// IsConnected gates the work done on activation and deactivation, and ReaderGeneration
        /// picks the LED set and decides whether brightness is read and written.
        /// </summary>
        public IGlobalReader GlobalReader { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public OEMSettings OEMSettings { get; }
        /// <summary>
        /// Rebuilt on every activation while connected. Each item has LEDPropertyChanged attached
        /// from activation until deactivation.
        /// </summary>
        public BindableCollection<LEDClass> LEDs { get; } = new BindableCollection<LEDClass>();
        public override string DisplayName => "LED";
        public override string Abbreviation => Resources.AbbreviationLED;
        /// <summary>
        /// True only while RestoreBackup runs. It makes the "live off" branches in BrightnessLive
        /// and LEDPropertyChanged skip their revert writes, because RestoreBackup sends the same
        /// reverts itself and awaits them.
        /// </summary>
        private bool _ignoreChanges;
        private bool _isBusy;
        /// <summary>
        /// Raised around every reader operation the tab starts, so the view can block input while
        /// awaits are pending.
        /// </summary>
        public override bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }
        /// <summary>
        /// Alternates between lime and orange on the timer below, giving a visible heartbeat while
        /// the tab is active.
        /// </summary>
        private SolidColorBrush _powerLEDBrush = Brushes.Lime;
        public  SolidColorBrush PowerLEDBrush { get => _powerLEDBrush; set => Set(ref _powerLEDBrush, value); }
        /// <summary>
        /// Runs only between a connected activation and deactivation. Each 5 s tick flashes the
        /// brush orange for 100 ms.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimerPowerLEDBrush = new DispatcherTimer();
        /// <summary>
        /// Edited brightness as shown in the UI. It reaches the reader only in live mode or through
        /// SetLEDConfigurationTask.
        /// </summary>
        private byte _brightness;
        /// <summary>
        /// Brightness last read from or successfully written to the reader. A difference from
        /// _brightness counts as a pending change in Set and OnDeactivateAsync.
        /// </summary>
        private byte _brightnessBackup;
        private bool _brightnessLive;
        public bool BrightnessLive
        {
            get => _brightnessLive;
            set
            {
                // Set returns true only on an actual change, so assigning the same value sends
                // nothing.
                if (Set(ref _brightnessLive, value))
                {
                    if (_brightnessLive)
                    {
                        // Turning live mode on pushes the current edited brightness at once. The
                        // task is discarded, so failures are not reported here.
                        _ = ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM, _brightness);
                    }
                    else if (!_ignoreChanges)
                    {
                        // Turning live mode off by the user reverts the reader to the backed-up
                        // brightness. Inside RestoreBackup, _ignoreChanges suppresses this write,
                        // because that method sends it itself.
                        _ = ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM, _brightnessBackup);
                    }
                }
            }
        }
        /// <summary>
        /// Exposed as a nullable double for a numeric UI control and stored as a byte.
        /// </summary>
        public double? Brightness
        {
            get => _brightness;
            set
            {
                // Null becomes 0 and any fraction is dropped by the byte cast, e.g. 127.8 is
                // stored as 127.
                if (Set(ref _brightness, (byte)(value ?? 0)))
                {
                    // Outside live mode the value stays local until it is applied.
                    if (_brightnessLive)
                    {
                        _ = ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM, _brightness);
                    }
                }
            }
        }
        /// <summary>
        /// Duration passed to SetLED when a test is switched on; switching off always passes 0.
        /// </summary>
        private ushort _ledTestDuration;
        private LEDClass _selectedLED;
        public LEDClass SelectedLED
        {
            get => _selectedLED;
            set
            {
                // Reacts only to a real change, so reselecting the same LED does not reset flags
                // or raise guard notifications.
                if (Set(ref _selectedLED, value))
                {
                    // Clears every flag first, so only the new selection stays marked, or none
                    // when the value is null.
                    LEDs.Apply(c => c.IsSelected = false);
                    if (_selectedLED != null)
                    {
                        _selectedLED.IsSelected = true;
                    }
                    // The test button guards depend on the selection, so Caliburn must be told to
                    // re-evaluate them.
                    NotifyOfPropertyChange(nameof(CanSetLEDTestOn));
                    NotifyOfPropertyChange(nameof(CanSetLEDTestOff));
                }
            }
        }
        /// <summary>
        /// Eight colors, one for each on/off combination of the red, green and blue channels at
        /// full intensity. A new array is built on every access.
        /// </summary>
        public static IEnumerable<Color> Gen4LEDColors => new Color[]
        {
            Color.FromRgb(0x00, 0x00, 0xff),
            Color.FromRgb(0x00, 0xff, 0x00),
            Color.FromRgb(0x00, 0xff, 0xff),
            Color.FromRgb(0xff, 0x00, 0x00),
            Color.FromRgb(0xff, 0x00, 0xff),
            Color.FromRgb(0xff, 0xff, 0x00),
            Color.FromRgb(0xff, 0xff, 0xff),
            Color.FromRgb(0x00, 0x00, 0x00)
        };
        /// <summary>
        /// Builds fresh brushes from Gen4LEDColors on each access, in the same order.
        /// </summary>
        public IEnumerable<SolidColorBrush> Gen4LEDBrushes => Gen4LEDColors.Select(c => new SolidColorBrush(c));
        /// <summary>
        /// A null input from the UI is stored as 0.
        /// </summary>
        public ushort? LEDTestDuration { get => _ledTestDuration; set => Set(ref _ledTestDuration, value ?? 0); }
        [ImportingConstructor]
        public TabLEDViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader, ApplicationSettings applicationSettings, OEMSettings oemSettings)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread lets HandleAsync change bound properties and start
            // reader reloads without marshalling.
            _eventAggregator.SubscribeOnUIThread(this);
            _dialogManager = dialogManager;
            GlobalReader = globalReader;
            ApplicationSettings = applicationSettings;
            OEMSettings = oemSettings;
            _dispatcherTimerPowerLEDBrush.Interval = TimeSpan.FromSeconds(5);
            // DispatcherTimer raises Tick on the UI thread, so the continuation after Task.Delay
            // also sets the brush there.
            _dispatcherTimerPowerLEDBrush.Tick += async (_, _) =>
            {
                PowerLEDBrush = Brushes.Orange;
                await Task.Delay(100);
                PowerLEDBrush = Brushes.Lime;
            };
            // Sets the default selection before any LEDs are loaded. LEDs is still empty here, so
            // this only marks LED1 itself.
            SelectedLED = LEDClass.LED1;
        }
        /// <summary>
        /// Action for the view, so clicking an LED goes through the SelectedLED setter and its flag
        /// handling.
        /// </summary>
        public void SelectLED(LEDClass led) => SelectedLED = led;
        /// <summary>
        /// UI action. IsBusy stays true until the whole read sequence, including its status
        /// messages, has finished.
        /// </summary>
        public async void GetLEDConfiguration()
        {
            IsBusy = true;
            await GetLEDConfigurationTask();
            IsBusy = false;
        }
        /// <summary>
        /// Reads back after writing, so the UI and the per-field backups reflect what the reader
        /// actually holds, including any values it refused.
        /// </summary>
        public async void SetLEDConfiguration()
        {
            IsBusy = true;
            await SetLEDConfigurationTask();
            await GetLEDConfigurationTask();
            IsBusy = false;
        }
        /// <summary>
        /// Both test buttons are enabled whenever any LED is selected.
        /// </summary>
        public bool CanSetLEDTestOn => _selectedLED != null;
        public bool CanSetLEDTestOff => _selectedLED != null;
        public async void SetLEDTestOn()
        {
            if (_selectedLED != null)
            {
                IsBusy = true;
                // The reader receives Value + 1 as the LED number, e.g. an LED whose Value is 2 is
                // sent as 3.
                await SetLEDTestOnTask((byte)(_selectedLED.Value + 1), _ledTestDuration);
                IsBusy = false;
            }
        }
        public async void SetLEDTestOff()
        {
            if (_selectedLED != null)
            {
                IsBusy = true;
                // Switching a test off uses the same SetLED call with a duration of 0.
                await SetLEDTestOffTask((byte)(_selectedLED.Value + 1), 0);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Each of the four operations has its own glow state, set to OK or Error by the matching
        /// task so the view can colour its button.
        /// </summary>
        private Glow.State.GlowState _getLEDConfigurationGlowState;
        public Glow.State.GlowState GetLEDConfigurationGlowState { get => _getLEDConfigurationGlowState; set => Set(ref _getLEDConfigurationGlowState, value); }
        private Glow.State.GlowState _setLEDConfigurationGlowState;
        public Glow.State.GlowState SetLEDConfigurationGlowState { get => _setLEDConfigurationGlowState; set => Set(ref _setLEDConfigurationGlowState, value); }
        private Glow.State.GlowState _setLEDTestOnGlowState;
        public Glow.State.GlowState SetLEDTestOnGlowState { get => _setLEDTestOnGlowState; set => Set(ref _setLEDTestOnGlowState, value); }
        private Glow.State.GlowState _setLEDTestOffGlowState;
        public Glow.State.GlowState SetLEDTestOffGlowState { get => _setLEDTestOffGlowState; set => Set(ref _setLEDTestOffGlowState, value); }
        /// <summary>
        /// Attached to every LED in OnActivateAsync. It sends live previews and undoes them when
        /// the user leaves live mode.
        /// </summary>
        private void LEDPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is LEDClass led)
            {
                switch (e.PropertyName)
                {
                    case nameof(LEDClass.Color):
                        if (led.LiveColor)
                        {
                            // Color is packed as 0xRRGGBB, e.g. R 0x12, G 0x34, B 0x56 gives
                            // 0x123456. Only while live does a color edit reach the reader at
                            // once.
                            _ = ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDColor, (uint)((led.Color.R << 16) | (led.Color.G << 8) | led.Color.B));
                        }
                        break;
                    case nameof(LEDClass.LiveColor):
                        if (led.LiveColor)
                        {
                            // Remembers the backed-up function before forcing the LED to
                            // SetConfig. Leaving live mode restores the function from this copy.
                            led.LEDOutputFunctionLiveBackup = led.LEDOutputFunctionBackup;
                            _ = ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDColor, (uint)((led.Color.R << 16) | (led.Color.G << 8) | led.Color.B));
                            // While live, the function is switched to
                            // EnumLEDOutputFunction.SetConfig alongside the color write.
                            _ = ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDFunction, (uint)EnumLEDOutputFunction.SetConfig);
                        }
                        else if (!_ignoreChanges)
                        {
                            // The user left live mode, so the reader gets the backed-up color and
                            // the remembered function back. RestoreBackup suppresses this path and
                            // sends the writes itself.
                            _ = ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDColor, (uint)((led.ColorBackup.R << 16) | (led.ColorBackup.G << 8) | led.ColorBackup.B));
                            _ = ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDFunction, (uint)led.LEDOutputFunctionLiveBackup.Value);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Reloads every LED from the reader. Each LED needs five independent reads; a failed read
        /// leaves that field at its default, clears ok and moves on, so one error never stops the
        /// rest. The read values are then written into the LED and become its new backup. Gen3
        /// readers also get a brightness read. The previous selection is then restored.
        /// </summary>
        private async Task GetLEDConfigurationTask()
        {
            bool ok = true;
            byte brightness = 0;
            // Remembers the selection by Value; 0 means nothing was selected.
            int oldSelectedLED = _selectedLED?.Value ?? 0;
            SelectedLED = null;
            // Ends any live preview first, so the reader holds backed-up values rather than
            // preview values when they are read.
            await RestoreBackup();
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult;
            foreach (LEDClass led in LEDs)
            {
                // Defaults kept for any field whose read fails: the default color, function Off,
                // ports 1 and 4, and a switch-off time of 0.
                Color color = default;
                LEDOutputFunctionClass ledOutputFunction = LEDOutputFunctionClass.LEDOutputFunctionOff;
                List<LEDOutputFunctionClass> ledOutputFunctions = LEDOutputFunctionClass.LEDOutputFunctions;
                AntennaPortClass firstAntennaPort = AntennaPortClass.AntennaPort1;
                List<AntennaPortClass> firstAntennaPorts = AntennaPortClass.AntennaPorts1To4;
                AntennaPortClass lastAntennaPort = AntennaPortClass.AntennaPort4;
                List<AntennaPortClass> lastAntennaPorts = AntennaPortClass.AntennaPorts1To4;
                ushort timeToSwitchOff = 0;
                RRU4DotNet.tConfigId configID;
                configID = led.ConfigIDColor;
                taskResult = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            // Unpacks 0xRRGGBB, e.g. 0x123456 gives R 0x12, G 0x34, B 0x56. Each
                            // byte cast keeps the low 8 bits of its shift.
                            color = Color.FromRgb((byte)(taskResult.ResultData.Value >> 16), (byte)(taskResult.ResultData.Value >> 8), (byte)taskResult.ResultData.Value);
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                configID = led.ConfigIDFunction;
                taskResult = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            // Matches the reported number against the known functions; the
                            // null-conditional tolerates null entries in the list.
                            ledOutputFunction = LEDOutputFunctionClass.LEDOutputFunctions.FirstOrDefault(c => c?.Value == (EnumLEDOutputFunction)taskResult.ResultData.Value);
                            if (ledOutputFunction == null)
                            {
                                // An unknown function value gets its own entry in the option list,
                                // so the selector can still show what the reader reported.
                                ledOutputFunction = new LEDOutputFunctionClass((EnumLEDOutputFunction)taskResult.ResultData.Value);
                                ledOutputFunctions.Add(ledOutputFunction);
                            }
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                configID = led.ConfigIDFirstAntennaPort;
                taskResult = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            // Looks the port number up among ports 1 to 4. An unlisted number gets
                            // a new entry added to the option list, as with functions.
                            firstAntennaPort = AntennaPortClass.AntennaPorts1To4.FirstOrDefault(c => c.Port == taskResult.ResultData.Value);
                            if (firstAntennaPort == null)
                            {
                                firstAntennaPort = new AntennaPortClass((int)taskResult.ResultData.Value);
                                firstAntennaPorts.Add(firstAntennaPort);
                            }
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                configID = led.ConfigIDLastAntennaPort;
                taskResult = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            lastAntennaPort = AntennaPortClass.AntennaPorts1To4.FirstOrDefault(c => c.Port == taskResult.ResultData.Value);
                            if (lastAntennaPort == null)
                            {
                                lastAntennaPort = new AntennaPortClass((int)taskResult.ResultData.Value);
                                lastAntennaPorts.Add(lastAntennaPort);
                            }
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                configID = led.ConfigIDTimeToSwitchOff;
                taskResult = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult.Timeout)
                    {
                        if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            // The reported value is cast to ushort, which keeps its low 16 bits.
                            timeToSwitchOff = (ushort)taskResult.ResultData.Value;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                }
                // RestoreBackup has already cleared every LiveColor flag, so assigning Color here
                // does not trigger a live write in LEDPropertyChanged.
                led.Color = color;
                led.LEDOutputFunction = ledOutputFunction;
                led.LEDOutputFunctions = ledOutputFunctions;
                led.FirstAntennaPort = firstAntennaPort;
                led.FirstAntennaPorts = firstAntennaPorts;
                led.LastAntennaPort = lastAntennaPort;
                led.LastAntennaPorts = lastAntennaPorts;
                led.TimeToSwitchOff = timeToSwitchOff;
                // Snapshots the values just loaded, so HasConfigChanged later compares edits
                // against what the reader held.
                led.Backup();
            }
            // Only Gen3 readers have the PWM brightness parameter read here.
            if (GlobalReader.ReaderGeneration == EnumReaderGeneration.Gen3)
            {
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID> taskResult2 = await ReaderFunctions.GetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM);
                if (taskResult2.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                {
                    if (!taskResult2.Timeout)
                    {
                        if (taskResult2.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            brightness = (byte)taskResult2.ResultData.Value;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}): {Resources.Successful}"));
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}): {TranslateResultFlag.Translate(taskResult2.ResultData.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}): {TranslateReaderErrorCode.Translate(taskResult2.ReaderErrorCode)}", EnumMessageType.Error));
                }
                // BrightnessLive is false after RestoreBackup, so this assignment sends nothing.
                // Copying it into the backup leaves no pending brightness change.
                Brightness = brightness;
                _brightnessBackup = _brightness;
            }
            // When nothing was selected, LED1 becomes the selection to restore.
            if (oldSelectedLED == 0)
            {
                oldSelectedLED = LEDClass.LED1.Value;
            }
            // Falls back to the first LED when the old one is absent from the new list. The result
            // is null only if the list is empty.
            SelectedLED = LEDs.FirstOrDefault(c => c.Value == oldSelectedLED) ?? LEDs.FirstOrDefault();
            // OK only if every read in this pass succeeded.
            GetLEDConfigurationGlowState = ok ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        /// <summary>
        /// Writes only the LEDs and fields that differ from their backups, then saves the active
        /// parameter set. Each field is backed up only after its write succeeds, so a failed field
        /// stays pending and is offered again on deactivation. Live previews are ended first, so
        /// the reader starts from backed-up values.
        /// </summary>
        private async Task SetLEDConfigurationTask()
        {
            bool ok = true;
            await RestoreBackup();
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID> taskResult;
            foreach (LEDClass led in LEDs.Where(c => c.HasConfigChanged()))
            {
                RRU4DotNet.tConfigId configID;
                if (led.HasConfigChanged(nameof(LEDClass.Color)))
                {
                    configID = led.ConfigIDColor;
                    // Packed the same way as the live writes, as 0xRRGGBB. The status text prints
                    // it as six hex digits.
                    uint value = (uint)((led.Color.R << 16) | (led.Color.G << 8) | led.Color.B);
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(configID, value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                led.Backup(nameof(LEDClass.Color));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, 0x{value:X6}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, 0x{value:X6}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, 0x{value:X6}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, 0x{value:X6}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
                if (led.HasConfigChanged(nameof(LEDClass.LEDOutputFunction)))
                {
                    configID = led.ConfigIDFunction;
                    // The function is sent as its enum's numeric value.
                    EnumLEDOutputFunction value = led.LEDOutputFunction.Value;
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDFunction, (uint)value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                led.Backup(nameof(LEDClass.LEDOutputFunction));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
                if (led.HasConfigChanged(nameof(LEDClass.FirstAntennaPort)))
                {
                    configID = led.ConfigIDFirstAntennaPort;
                    // A missing first port is sent as 0.
                    int value = led.FirstAntennaPort?.Port ?? 0;
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(configID, (uint)value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                led.Backup(nameof(LEDClass.FirstAntennaPort));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
                if (led.HasConfigChanged(nameof(LEDClass.LastAntennaPort)))
                {
                    configID = led.ConfigIDLastAntennaPort;
                    // A missing last port is sent as
                    // AntennaPortClass.EnumAntennaPort.AntennaPortAll.
                    AntennaPortClass.EnumAntennaPort value = led.LastAntennaPort?.Value ?? AntennaPortClass.EnumAntennaPort.AntennaPortAll;
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(configID, (uint)value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                led.Backup(nameof(LEDClass.LastAntennaPort));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
                if (led.HasConfigChanged(nameof(LEDClass.TimeToSwitchOff)))
                {
                    configID = led.ConfigIDTimeToSwitchOff;
                    // A missing switch-off time is sent as 0.
                    ushort value = led.TimeToSwitchOff.GetValueOrDefault();
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(configID, value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                led.Backup(nameof(LEDClass.TimeToSwitchOff));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({configID}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
            }
            if (GlobalReader.ReaderGeneration == EnumReaderGeneration.Gen3)
            {
                // Brightness is written only on Gen3 readers and only when it differs from the
                // backup. A success makes the new value the backup.
                if (_brightnessBackup != _brightness)
                {
                    byte value = _brightness;
                    taskResult = await ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM, value);
                    if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
                    {
                        if (!taskResult.Timeout)
                        {
                            if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                _brightnessBackup = _brightness;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}, {value}): {Resources.Successful}"));
                            }
                            else
                            {
                                ok = false;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}, {value}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            ok = false;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}, {value}): {Resources.Timeout}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetParameterByConfigID({RRU4DotNet.tConfigId.TS_LED_PWM}, {value}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
            }
            // Runs on every Set, even when nothing changed or earlier writes failed; a failure
            // here also marks the whole operation as an error.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet> taskResult3 = await ReaderFunctions.SaveActiveParameterSetTask();
            if (taskResult3.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
            {
                if (!taskResult3.Timeout)
                {
                    if (taskResult3.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SaveActiveParameterSet: " + Resources.Successful));
                    }
                    else
                    {
                        ok = false;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SaveActiveParameterSet: " + TranslateResultFlag.Translate(taskResult3.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    ok = false;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SaveActiveParameterSet: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                ok = false;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SaveActiveParameterSet: " + TranslateReaderErrorCode.Translate(taskResult3.ReaderErrorCode), EnumMessageType.Error));
            }
            SetLEDConfigurationGlowState = ok ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        /// <summary>
        /// Starts a timed test of one LED. ERROR_ACTION gets an extra hint in its status message
        /// asking whether the function is set to protocol access; every other failure just shows
        /// the translated flag.
        /// </summary>
        private async Task SetLEDTestOnTask(byte ledNumber, ushort duration)
        {
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetLED> taskResult = await ReaderFunctions.SetLEDTask(ledNumber, duration);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
            {
                if (!taskResult.Timeout)
                {
                    switch (taskResult.ResultData.ResultFlag)
                    {
                        case tResultFlag.SUCCESS:
                            SetLEDTestOnGlowState = Glow.State.GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {Resources.Successful}"));
                            break;
                        case tResultFlag.ERROR_ACTION:
                            SetLEDTestOnGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)} ({Resources.IsTheFunctionSetToProtocolAccess})", EnumMessageType.Error));
                            break;
                        default:
                            SetLEDTestOnGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                            break;
                    }
                }
                else
                {
                    SetLEDTestOnGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                SetLEDTestOnGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }
        /// <summary>
        /// Switches the LED test off. All non-success flags are reported the same way, without the
        /// protocol-access hint.
        /// </summary>
        private async Task SetLEDTestOffTask(byte ledNumber, ushort duration)
        {
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetLED> taskResult = await ReaderFunctions.SetLEDTask(ledNumber, duration);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.READER_ERR_OK)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        SetLEDTestOffGlowState = Glow.State.GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {Resources.Successful}"));
                    }
                    else
                    {
                        SetLEDTestOffGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    SetLEDTestOffGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                SetLEDTestOffGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetLED({ledNumber}, {duration}): {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Nothing is loaded and the timer stays off when no reader is connected.
            if (GlobalReader.IsConnected)
            {
                _dispatcherTimerPowerLEDBrush.Start();
                IsBusy = true;
                // The LED objects come from shared LEDClass sets and can be added again on the
                // next activation. Detaching first keeps the handler from being attached twice.
                LEDs.Apply(c => c.PropertyChanged -= LEDPropertyChanged);
                LEDs.Clear();
                // A Gen3 reader can have basic LEDs, high-end LEDs, or both. Any other generation
                // leaves the list empty.
                switch (GlobalReader.ReaderGeneration)
                {
                    case EnumReaderGeneration.Gen3:
                        if (GlobalReader.HasGen3BasicLED)
                        {
                            LEDs.AddRange(LEDClass.Gen3BasicLEDs);
                        }
                        if (GlobalReader.HasGen3HighEndLED)
                        {
                            LEDs.AddRange(LEDClass.Gen3HighEndLEDs);
                        }
                        break;
                    case EnumReaderGeneration.Gen4:
                        LEDs.AddRange(LEDClass.Gen4LEDs);
                        break;
                }
                LEDs.Apply(c => c.PropertyChanged += LEDPropertyChanged);
                // Handlers are attached before loading, but RestoreBackup inside the load clears
                // live flags first, so loaded colors cause no writes.
                await GetLEDConfigurationTask();
                IsBusy = false;
            }
        }
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (GlobalReader.IsConnected)
            {
                // Only done when connected, mirroring activation, where the timer was started
                // under the same condition.
                _dispatcherTimerPowerLEDBrush.Stop();
                // Detaching before the question and the restore means later edits to these shared
                // LED objects send nothing while the tab is inactive.
                LEDs.Apply(c => c.PropertyChanged -= LEDPropertyChanged);
                List<string> parts = new List<string>();
                // Builds one summary line per changed LED: its Key followed by the changed field
                // names in parentheses.
                foreach (LEDClass led in LEDs.Where(c => c.HasConfigChanged()))
                {
                    List<string> values = new List<string>();
                    if (led.HasConfigChanged(nameof(LEDClass.Color)))
                    {
                        values.Add(Resources.Color);
                    }
                    if (led.HasConfigChanged(nameof(LEDClass.LEDOutputFunction)))
                    {
                        values.Add(Resources.Function);
                    }
                    if (led.HasConfigChanged(nameof(LEDClass.FirstAntennaPort)))
                    {
                        values.Add(Resources.FirstAntennaPort);
                    }
                    if (led.HasConfigChanged(nameof(LEDClass.LastAntennaPort)))
                    {
                        values.Add(Resources.LastAntennaPort);
                    }
                    if (led.HasConfigChanged(nameof(LEDClass.TimeToSwitchOff)))
                    {
                        values.Add(Resources.TurnOffTime);
                    }
                    parts.Add(led.Key + " (" + string.Join(", ", values) + ")");
                }
                // A brightness difference is only possible on Gen3, since other readers never
                // change either value.
                if (_brightnessBackup != _brightness)
                {
                    parts.Add(Resources.Brightness);
                }
                if (parts.Any())
                {
                    WindowMessageBoxViewModel window = new WindowMessageBoxViewModel(Resources.ApplyChanges + "?", string.Join(Environment.NewLine, parts), MessageBoxImage.Question, MessageBoxButton.YesNo);
                    // Only Yes applies the changes; any other answer drops the writes but still
                    // runs the restore below.
                    if (await _dialogManager.ShowDialogAsync(window, null, true) == MessageBoxResult.Yes)
                    {
                        await SetLEDConfigurationTask();
                    }
                }
                // Always ends live previews on the reader, whether the user declined or the apply
                // already did so, leaving the reader on backed-up values.
                await RestoreBackup();
            }
            await base.OnDeactivateAsync(close, cancellationToken);
        }
        /// <summary>
        /// Called on the UI thread because of the subscription made in the constructor.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case Caliburn.EnumMessageType.ReaderDisconnected:
                    // Clearing the selection disables both test buttons through their guards.
                    SelectedLED = null;
                    break;
                case Caliburn.EnumMessageType.LoadFactoryDefaults:
                    // Reloads only when the tab is visible; an inactive tab reloads anyway on its
                    // next activation.
                    if (IsActive)
                    {
                        IsBusy = true;
                        await GetLEDConfigurationTask();
                        IsBusy = false;
                    }
                    break;
            }
        }
        /// <summary>
        /// Ends every live preview and puts backed-up values back on the reader. It raises
        /// _ignoreChanges so that clearing the flags does not fire the handlers' own revert writes.
        /// Unlike those handlers, it awaits each write, so callers read or write only after the
        /// reverts finish.
        /// </summary>
        private async Task RestoreBackup()
        {
            _ignoreChanges = true;
            // Where is evaluated lazily, but clearing LiveColor changes only item properties, not
            // the collection, so the enumeration stays valid.
            foreach (LEDClass led in LEDs.Where(c => c.LiveColor))
            {
                led.LiveColor = false;
                _ = await ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDColor, (uint)((led.ColorBackup.R << 16) | (led.ColorBackup.G << 8) | led.ColorBackup.B));
                // Uses the function remembered when live mode was switched on, not the current
                // backup.
                _ = await ReaderFunctions.SetParameterByConfigIDTask(led.ConfigIDFunction, (uint)led.LEDOutputFunctionLiveBackup.Value);
            }
            if (_brightnessLive)
            {
                // The setter sends nothing here because _ignoreChanges is set; the awaited write
                // on the next line does the revert.
                BrightnessLive = false;
                _ = await ReaderFunctions.SetParameterByConfigIDTask(RRU4DotNet.tConfigId.TS_LED_PWM, _brightnessBackup);
            }
            // Cleared again so that later user toggles of live mode send their revert writes.
            _ignoreChanges = false;
        }
    }
}
