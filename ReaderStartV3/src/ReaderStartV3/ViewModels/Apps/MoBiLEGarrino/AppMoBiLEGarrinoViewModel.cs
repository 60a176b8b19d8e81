/*
 * Lets the user view and edit a list of per-device colour and time settings held on a reader,
 * exchange that list with the reader or with an XML file, and watch raw text the reader sends over
 * TCP. After a successful load, the list starts with one default entry followed by the ordinary
 * devices. GetConfigTask and ImportConfigTask rebuild the list from XML, and SetConfigTask and
 * ExportConfigTask write the same XML shape back. Add, edit and delete work only on the local
 * list, so the set-config button is flagged until the list is sent. Changing SelectedIndex,
 * activation, deactivation and app start or stop all go through SelectedIndexChangedTask: it stops
 * the listener when index 1 is left and reloads the configuration when index 0 is entered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Caliburn.Micro;
using static Glow.State;
using Microsoft.Win32;
using RRU4DotNet;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using static ReaderFunctionsClass.ReaderFunctions;
using static ReaderHelperClass.ReaderHelper;

namespace ReaderStartV3.ViewModels.Apps.MoBiLEGarrino
{
    #region Declarations

    /// <summary>
    /// A new instance is created for each import (NonShared), so list, listener and glow states are
    /// never shared between two views.
    /// </summary>
    [Export(typeof(AppMoBiLEGarrinoViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AppMoBiLEGarrinoViewModel : AppClass
    {
        #region InnerClasses
        /// <summary>
        /// Element names used in the XML for both the reader transfer and the file import/export,
        /// so both paths read and write the same document shape.
        /// </summary>
        internal class Strings
        {
            public const string moBiLEappConfiguration = "moBiLEappConfiguration";
            public const string Default = "Default";
            public const string Devices = "Devices";
            public const string Device = "Device";
            public const string ID = "ID";
            public const string Color = "Color";
            public const string Time = "Time";
        }

        /// <summary>
        /// Fallback values used whenever a Color or Time element is missing or does not parse, and
        /// when no default device exists at write time.
        /// </summary>
        internal class Defaults
        {
            /// <summary>
            /// Packed as 0x00RRGGBB, so this value is pure blue (R 0, G 0, B 255); it is written as
            /// "0000FF".
            /// </summary>
            public const uint Color = 0x00_00_00_FF;
            public const ushort Time = 500;
        }

        /// <summary>
        /// One row of the device list; ColorValue holds a packed 0x00RRGGBB colour and Time a value
        /// from 0 to 65535.
        /// </summary>
        internal class DeviceClass : PropertyChangedBase
        {
            private string _id;
            public string ID
            {
                get { return _id; }
                set { Set(ref _id, value); }
            }

            private uint _colorValue;
            public uint ColorValue
            {
                get { return _colorValue; }
                set
                {
                    // ColorBrush is computed from _colorValue, so the view must be told to re-read
                    // it whenever the colour actually changes.
                    if (Set(ref _colorValue, value))
                        NotifyOfPropertyChange(nameof(ColorBrush));
                }
            }
            
            private ushort _time;
            public ushort Time
            {
                get { return _time; }
                set { Set(ref _time, value); }
            }

            /// <summary>
            /// Get-only, fixed at construction; the default entry keeps its ID when edited, cannot
            /// be deleted and is written under Default rather than Devices.
            /// </summary>
            public bool IsDefault { get; }

            /// <summary>
            /// A new brush is built on each read and never cached; the top byte of the value is
            /// ignored.
            /// </summary>
            public SolidColorBrush ColorBrush
            {
                get
                {
                    // Each cast keeps the low eight bits of the shifted value, e.g. 0x00FF8000
                    // gives R 0xFF, G 0x80, B 0x00.
                    SolidColorBrush result = new SolidColorBrush(Color.FromRgb(
                        (byte)(_colorValue >> 16),
                        (byte)(_colorValue >> 8),
                        (byte)_colorValue));

                    // A frozen brush is read-only and can be used by WPF from any thread.
                    result.Freeze();

                    return result;
                }
            }

            public DeviceClass(string id, uint colorValue, ushort time, bool isDefault = false)
            {
                _id = id;
                _colorValue = colorValue;
                _time = time;
                IsDefault = isDefault;
            }
        }

        /// <summary>
        /// One received chunk of listener text; Date is the local time the object was created,
        /// which is when the chunk was read.
        /// </summary>
        internal class ListenerDataClass
        {
            public DateTime Date { get; }
            public string Data { get; }

            public ListenerDataClass(string data)
            {
                Date = DateTime.Now;
                Data = data;
            }
        }
        #endregion

        #region Variables
        private readonly IEventAggregator _eventAggregator;
        private readonly ApplicationSettings _applicationSettings;
        private readonly IDialogManager _dialogManager;
        private readonly IGlobalReader _globalReader;

        /// <summary>
        /// Fixed TCP port the listener connects to on the reader address; it is independent of any
        /// port given in the settings.
        /// </summary>
        private readonly int _port = 12345;
        private static readonly string _logPath = Path.Combine(GlobalStrings.Paths.Root, "moBiLEapp.log");

        private static readonly DateTime _unixTime = new DateTime(2000, 1, 1, 0, 0, 0);

        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The handler's task is started but not awaited, so the new index is stored before
                // the stop or reload work has finished.
                SelectedIndexChangedTask(_selectedIndex, value);
                Set(ref _selectedIndex, value);
            }
        }

        /// <summary>
        /// Replaced as a whole by GetConfigTask and ImportConfigTask, so bindings are notified
        /// through the private setter rather than through collection changes.
        /// </summary>
        private BindableCollection<DeviceClass> _devices = null;
        public BindableCollection<DeviceClass> Devices
        {
            get { return _devices; }
            private set { Set(ref _devices, value); }
        }

        private DeviceClass _device = null;
        public DeviceClass Device
        {
            get { return _device; }
            set
            {
                // Editing and deleting both depend on the selected device, so their guards are
                // refreshed only when the selection really changes.
                if (Set(ref _device, value))
                {
                    NotifyOfPropertyChange(nameof(CanEditDevice));
                    NotifyOfPropertyChange(nameof(CanDeleteDevice));
                }
            }
        }

        /// <summary>
        /// True from the moment StartListener begins until its background loop returns;
        /// StopListenerTask polls this flag to know when the listener has ended.
        /// </summary>
        private bool _taskBusy = false;
        public bool TaskBusy
        {
            get { return _taskBusy; }
            set
            {
                if (Set(ref _taskBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanStartListener));
                    NotifyOfPropertyChange(nameof(CanStopListener));
                }
            }
        }

        /// <summary>
        /// Set to ask the listener loop to exit; the loop checks it after each poll of up to 100
        /// ms.
        /// </summary>
        private bool _taskCancelled = false;
        public bool TaskCancelled
        {
            get { return _taskCancelled; }
            set
            {
                if (Set(ref _taskCancelled, value))
                    NotifyOfPropertyChange(nameof(CanStopListener));
            }
        }

        /// <summary>
        /// Only one listener may run at a time; starting is disabled until the previous run has
        /// fully returned.
        /// </summary>
        public bool CanStartListener { get { return !_taskBusy; } }
        /// <summary>
        /// Stopping is offered only while running and before a stop was requested, so a pending
        /// stop cannot be requested twice.
        /// </summary>
        public bool CanStopListener { get { return _taskBusy && !_taskCancelled; } }
        
        private GlowState _getConfigGlowState = GlowState.None;
        public GlowState GetConfigGlowState
        {
            get { return _getConfigGlowState; }
            set { Set(ref _getConfigGlowState, value); }
        }

        private GlowState _setConfigGlowState = GlowState.None;
        public GlowState SetConfigGlowState
        {
            get { return _setConfigGlowState; }
            set { Set(ref _setConfigGlowState, value); }
        }

        private GlowState _addDeviceGlowState = GlowState.None;
        public GlowState AddDeviceGlowState
        {
            get { return _addDeviceGlowState; }
            set { Set(ref _addDeviceGlowState, value); }
        }

        private GlowState _editDeviceGlowState = GlowState.None;
        public GlowState EditDeviceGlowState
        {
            get { return _editDeviceGlowState; }
            set { Set(ref _editDeviceGlowState, value); }
        }

        private GlowState _deleteDeviceGlowState = GlowState.None;
        public GlowState DeleteDeviceGlowState
        {
            get { return _deleteDeviceGlowState; }
            set { Set(ref _deleteDeviceGlowState, value); }
        }

        private GlowState _importConfigGlowState = GlowState.None;
        public GlowState ImportConfigGlowState
        {
            get { return _importConfigGlowState; }
            set { Set(ref _importConfigGlowState, value); }
        }

        private GlowState _exportConfigGlowState = GlowState.None;
        public GlowState ExportConfigGlowState
        {
            get { return _exportConfigGlowState; }
            set { Set(ref _exportConfigGlowState, value); }
        }

        private GlowState _startListenerGlowState = GlowState.None;
        public GlowState StartListenerGlowState
        {
            get { return _startListenerGlowState; }
            set { Set(ref _startListenerGlowState, value); }
        }

        private GlowState _stopListenerGlowState = GlowState.None;
        public GlowState StopListenerGlowState
        {
            get { return _stopListenerGlowState; }
            set { Set(ref _stopListenerGlowState, value); }
        }

        private GlowState _clearListenerGlowState = GlowState.None;
        public GlowState ClearListenerGlowState
        {
            get { return _clearListenerGlowState; }
            set { Set(ref _clearListenerGlowState, value); }
        }

        /// <summary>
        /// Newest chunks are inserted at index 0, so the list is ordered newest first; it is
        /// emptied only by ClearListener.
        /// </summary>
        public BindableCollection<ListenerDataClass> ListenerData { get; } = new BindableCollection<ListenerDataClass>();
        #endregion

        #region Constructors
        [ImportingConstructor]
        public AppMoBiLEGarrinoViewModel(IEventAggregator eventAggregator, ApplicationSettings applicationSettings,
            IDialogManager dialogManager, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            _applicationSettings = applicationSettings;
            _dialogManager = dialogManager;
            _globalReader = globalReader;

            // Created here so the list is never null before the first load, for example when
            // DoAfterStop clears it.
            _devices = new BindableCollection<DeviceClass>();
        }
        #endregion

        #region Functions

        // ReSharper disable once UnusedMember.Global
        public async Task GetConfig()
        {
            IsBusy = true;

            await GetConfigTask();

            IsBusy = false;
        }

        // ReSharper disable once UnusedMember.Global
        public async void SetConfig()
        {
            // After sending, the configuration is read back, so the list shows what the reader now
            // holds rather than the local edits.
            IsBusy = true;

            await SetConfigTask();
            await GetConfigTask();

            IsBusy = false;
        }

        // ReSharper disable once UnusedMember.Global
        public async void AddDevice()
        {
            // Blank device with empty ID, colour 0 and time 0; the dialog fills it in place and it
            // is added only if the dialog returns true.
            DeviceClass device = new DeviceClass(string.Empty, 0, 0);

            MoBiLEGarrinoAddEditDeleteDeviceViewModel viewModel = new MoBiLEGarrinoAddEditDeleteDeviceViewModel(device, EnumAddEditDelete.Add, _globalReader);

            if (await _dialogManager.ShowDialogAsync<bool>(viewModel))
            {
                Devices.Add(device);
                AddDeviceGlowState = GlowState.OK;
                // The change is local only; the Hint state marks that it still has to be sent with
                // SetConfig.
                SetConfigGlowState = GlowState.Hint;
            }
        }

        #region CanEditDevice
        /// <summary>
        /// Check that a device is selected
        /// </summary>
        public bool CanEditDevice
        {
            get { return _device != null; }
        }
        #endregion

        // ReSharper disable once UnusedMember.Global
        public async void EditDevice()
        {
            // The dialog edits a copy, so cancelling leaves the selected row untouched; values are
            // copied back only on confirmation. The method relies on a selected device, which
            // CanEditDevice enforces.
            DeviceClass device = new DeviceClass(_device.ID, _device.ColorValue, _device.Time, _device.IsDefault);

            MoBiLEGarrinoAddEditDeleteDeviceViewModel viewModel = new MoBiLEGarrinoAddEditDeleteDeviceViewModel(device, EnumAddEditDelete.Edit, _globalReader);

            if (await _dialogManager.ShowDialogAsync<bool>(viewModel))
            {
                // The default entry keeps its fixed ID even if the dialog changed the copy's ID.
                if (!_device.IsDefault)
                    _device.ID = device.ID;
                _device.Time = device.Time;
                _device.ColorValue = device.ColorValue;
                EditDeviceGlowState = GlowState.OK;
                SetConfigGlowState = GlowState.Hint;
            }
        }

        #region CanDeleteDevice
        /// <summary>
        /// Check that a device other than the default is selected
        /// </summary>
        public bool CanDeleteDevice
        {
            // The comparison with false yields false both when nothing is selected (null) and when
            // the default entry is selected.
            get { return _device?.IsDefault == false; }
        }
        #endregion

        // ReSharper disable once UnusedMember.Global
        public async void DeleteDevice()
        {
            // Unlike edit, the real selected object is passed in, since the dialog only confirms
            // the deletion.
            MoBiLEGarrinoAddEditDeleteDeviceViewModel viewModel = new MoBiLEGarrinoAddEditDeleteDeviceViewModel(_device, EnumAddEditDelete.Delete, _globalReader);

            if (await _dialogManager.ShowDialogAsync<bool>(viewModel))
            {
                // Only this local list changes; the reader keeps the device until SetConfig is
                // run.
                Devices.Remove(_device);
                DeleteDeviceGlowState = GlowState.OK;
                SetConfigGlowState = GlowState.Hint;
            }
        }

        // ReSharper disable once UnusedMember.Global
        public async Task ImportConfig()
        {
            IsBusy = true;

            await ImportConfigTask();

            IsBusy = false;
        }

        // ReSharper disable once UnusedMember.Global
        public async void ExportConfig()
        {
            IsBusy = true;

            await ExportConfigTask();

            IsBusy = false;
        }

        // ReSharper disable once UnusedMember.Global
        public async void StartListener()
        {
            // TaskCancelled is reset after TaskBusy is raised, so a stop request left over from an
            // earlier run cannot end this one at once.
            TaskBusy = true;
            TaskCancelled = false;

            // The blocking socket loop runs on a thread-pool thread, so the UI stays responsive;
            // the status messages inside are started but not awaited.
            await Task.Run(() =>
            {
                StartListenerGlowState = GlowState.OK;
                _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.Listener + ": " + Properties.Resources.Start, EnumMessageType.Info));
                // Blocks until the connection closes, a stop is requested, or an exception ends
                // the loop.
                StartListenerTask();
                StopListenerGlowState = GlowState.OK;
                _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.Listener + ": " + Properties.Resources.Stop, EnumMessageType.Info));
            });

            // Cleared only after the loop has returned; StopListenerTask waits for exactly this.
            TaskBusy = false;
        }

        // ReSharper disable once UnusedMember.Global
        public void StopListener()
        {
            // Only requests the stop; the loop notices it after its current poll of at most 100
            // ms, and TaskBusy stays true until then.
            TaskCancelled = true;
        }

        // ReSharper disable once UnusedMember.Global
        public void ClearListener()
        {
            ListenerData.Clear();
            ClearListenerGlowState = GlowState.OK;
        }

        // ReSharper disable once UnusedMember.Global
        public async void CopySelectedData(ListenerDataClass listenerData)
        {
            if (listenerData != null)
            {
                bool done = false;
                string error = null;

                // max 10 tries in 1 second
                for (int i = 0; i < 10 && !done; i++)
                {
                    try
                    {
                        // Setting the clipboard can throw while another process holds it open, so
                        // each failure waits 100 ms and tries again, for at most 10 attempts.
                        Clipboard.SetText(listenerData.Data);
                        done = true;
                    }
                    catch (Exception exception)
                    {
                        error = exception.Message;
                        await Task.Delay(100);
                    }
                }

                // Only the last error message is reported, and only when every attempt failed.
                if (error != null && !done)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(error, EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// Index 1 is the listener page and index 0 the config page; -1 means no page, so callers
        /// pass it to stop without reloading or to reload without stopping. Nothing happens while
        /// IsAlive is not true.
        /// </summary>
        private async Task SelectedIndexChangedTask(int oldSelectedIndex, int newSelectedIndex)
        {
            if (IsAlive == true)
            {
                // The listener runs only while its page is shown, so leaving that page waits until
                // the socket loop has ended.
                if (oldSelectedIndex == 1)      // Listener
                    await StopListenerTask();

                if (newSelectedIndex == 0)      // IoT-Config
                {
                    IsBusy = true;
                    await GetConfigTask();
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Reads the configuration from the reader and always replaces Devices with a new list,
        /// even on failure. Any failure is reported on the event aggregator and sets the Error glow
        /// state.
        /// </summary>
        private async Task GetConfigTask()
        {
            // Filled only on success; on a reader error, timeout or error flag the list stays
            // empty, so Devices ends up empty with no default entry.
            BindableCollection<DeviceClass> devices = new BindableCollection<DeviceClass>();

            // The GetConfig request carries no payload; the reply XML comes back in ResultData.
            AppResultClass result = await MoBiLEGarrinoTask(EnumMoBiLEGarrino.GetConfig, null);

            // Three levels of success are checked in order: the reader call itself, then the
            // timeout, then the result flag of the operation.
            if (result.ReaderErrorCode == tReaderErrorCode.RCP_V2_OK)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.Ok)
                    {
                        try
                        {
                            // With no reply data, no XML is parsed, yet success is still reported
                            // and the list stays empty.
                            if (result.ResultData != null)
                            {
                                using (MemoryStream ms = new MemoryStream(result.ResultData))
                                {
                                    XmlDocument doc = new XmlDocument();
                                    doc.Load(ms);

                                    XmlNode node;
                                    // The default entry always exists after a parse, even if the
                                    // XML has no Default element; missing or bad values keep the
                                    // Defaults.
                                    DeviceClass defaultDevice = new DeviceClass("~~~ DEFAULT ~~~", Defaults.Color, Defaults.Time, true);
                                    if ((node = doc.SelectSingleNode($"{Strings.moBiLEappConfiguration}/{Strings.Default}/{Strings.Device}")) != null)
                                    {
                                        // Colour is stored as hex text without a prefix, e.g.
                                        // "0000FF" parses to 255; text that does not parse leaves
                                        // the previous value.
                                        if (uint.TryParse(node.SelectSingleNode(Strings.Color)?.InnerText, System.Globalization.NumberStyles.HexNumber,
                                                System.Globalization.CultureInfo.InvariantCulture, out uint colorValue))
                                            defaultDevice.ColorValue = colorValue;
                                        // Time is plain decimal; values outside 0 to 65535 or
                                        // non-numbers fail TryParse and keep 500.
                                        if (ushort.TryParse(node.SelectSingleNode(Strings.Time)?.InnerText, out ushort time))
                                            defaultDevice.Time = time;
                                    }
                                    devices.Add(defaultDevice);

                                    if ((node = doc.SelectSingleNode($"{Strings.moBiLEappConfiguration}/{Strings.Devices}")) != null)
                                    {
                                        // Each child of Devices becomes one device; the element
                                        // names of the children are not checked.
                                        foreach (XmlNode device in node.Cast<XmlNode>())
                                        {
                                            // The ID is stored as hex of its UTF-8 bytes and is
                                            // turned back into text here through HexToByteList.
                                            // Unlike the file import, this path does not skip
                                            // entries whose ID is missing or empty.
                                            DeviceClass newDevice = new DeviceClass(Encoding.UTF8.GetString(ReaderHelperClass.ReaderHelper.HexToByteList(device.SelectSingleNode(Strings.ID)?.InnerText).ToArray()), Defaults.Color, Defaults.Time);
                                            if (uint.TryParse(device.SelectSingleNode(Strings.Color)?.InnerText, System.Globalization.NumberStyles.HexNumber,
                                                System.Globalization.CultureInfo.InvariantCulture, out uint colorValue))
                                                newDevice.ColorValue = colorValue;
                                            if (ushort.TryParse(device.SelectSingleNode(Strings.Time)?.InnerText, out ushort time))
                                                newDevice.Time = time;

                                            devices.Add(newDevice);
                                        }
                                    }
                                }
                            }

                            // If parsing throws, the catch reports it, and any devices added
                            // before the error are still assigned to Devices below.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetConfig) + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                            GetConfigGlowState = GlowState.OK;
                        }
                        catch (Exception exception)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetConfig) + ": " + exception.Message, EnumMessageType.Error));
                            GetConfigGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        string printBody = null;
                        // When the reader sent a body with an error flag, it is shown as UTF-8
                        // text with trailing NUL bytes removed.
                        if ((result.ResultData?.Length ?? 0) > 0)
                            printBody = ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd('\0');

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(GetConfig)}: " + TranslateResultFlag.Translate(result.ResultFlag) + printBody, EnumMessageType.Error));
                        GetConfigGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(GetConfig)}: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    GetConfigGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(GetConfig)}: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
                GetConfigGlowState = GlowState.Error;
            }

            // Assigned through the property so bindings see a new collection; the current
            // selection is not carried over.
            Devices = devices;
        }

        /// <summary>
        /// Serialises the current list into the XML shape that GetConfigTask reads and sends it to
        /// the reader. The result is reported like GetConfigTask, but the list is not changed here.
        /// </summary>
        private async Task SetConfigTask()
        {
            byte[] data;

            using (MemoryStream stream = new MemoryStream())
            {
                // The writer settings for the reader are kept apart from the file export settings,
                // which use App.XmlWriterSettingsUser.
                using (XmlWriter xmlWriter = XmlWriter.Create(stream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartElementAsync(null, Strings.moBiLEappConfiguration, null);

                    await xmlWriter.WriteStartElementAsync(null, Strings.Default, null);
                    await xmlWriter.WriteStartElementAsync(null, Strings.Device, null);
                    // If no default entry exists, for example after a failed load, the fallback
                    // Defaults are written instead. X6 pads to at least six hex digits, so 0xFF
                    // becomes "0000FF".
                    await xmlWriter.WriteElementStringAsync(null, Strings.Color, null, (Devices.FirstOrDefault(c => c.IsDefault)?.ColorValue ?? Defaults.Color).ToString("X6"));
                    await xmlWriter.WriteElementStringAsync(null, Strings.Time, null, (Devices.FirstOrDefault(c => c.IsDefault)?.Time ?? Defaults.Time).ToString());
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteStartElementAsync(null, Strings.Devices, null);
                    // Only ordinary devices go under Devices; the default entry is written once,
                    // above, under Default.
                    foreach (DeviceClass device in Devices.Where(c => !c.IsDefault))
                    {
                        await xmlWriter.WriteStartElementAsync(null, Strings.Device, null);
                        // Each UTF-8 byte of the ID becomes two upper-case hex digits, e.g. "AB"
                        // becomes "4142"; an empty ID gives an empty element.
                        await xmlWriter.WriteElementStringAsync(null, Strings.ID, null, string.Join(null, Encoding.UTF8.GetBytes(device.ID).Select(c => c.ToString("X2"))));
                        await xmlWriter.WriteElementStringAsync(null, Strings.Color, null, device.ColorValue.ToString("X6"));
                        await xmlWriter.WriteElementStringAsync(null, Strings.Time, null, device.Time.ToString());
                        await xmlWriter.WriteEndElementAsync();
                    }
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.FlushAsync();
                }
                // The writer is flushed and disposed first, so the stream holds the complete
                // document before it is copied into data.
                await stream.FlushAsync();

                data = stream.ToArray();
            }

            // The UTF-8 XML bytes are the whole payload of the SetConfig request.
            AppResultClass result = await MoBiLEGarrinoTask(EnumMoBiLEGarrino.SetConfig, data);

            if (result.ReaderErrorCode == tReaderErrorCode.RCP_V2_OK)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.Ok)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(SetConfig)}: " + Properties.Resources.Successful, EnumMessageType.Info));
                        SetConfigGlowState = GlowState.OK;
                    }
                    else
                    {
                        string printBody = null;
                        if ((result.ResultData?.Length ?? 0) > 0)
                            printBody = ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd('\0');

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(SetConfig)}: " + TranslateResultFlag.Translate(result.ResultFlag) + printBody, EnumMessageType.Error));
                        SetConfigGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(SetConfig)}: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    SetConfigGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(SetConfig)}: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
                SetConfigGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Loads a device list from a chosen XML file into Devices, replacing the current list, but
        /// does not send it to the reader. Cancelling the dialog leaves everything unchanged.
        /// </summary>
        private async Task ImportConfigTask()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = "XML|*.xml" };

            // ShowDialog returns a nullable bool, so only an explicit true counts as a confirmed
            // choice.
            if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                BindableCollection<DeviceClass> devices = new BindableCollection<DeviceClass>();

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(openFileDialog.FileName);

                    XmlNode node;
                    // As with the reader path, a default entry is created even when the file has
                    // no Default element.
                    DeviceClass defaultDevice = new DeviceClass("~~~ DEFAULT ~~~", Defaults.Color, Defaults.Time, true);
                    if ((node = doc.SelectSingleNode($"{Strings.moBiLEappConfiguration}/{Strings.Default}/{Strings.Device}")) != null)
                    {
                        if (uint.TryParse(node.SelectSingleNode(Strings.Color)?.InnerText, System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.InvariantCulture, out uint colorValue))
                            defaultDevice.ColorValue = colorValue;
                        if (ushort.TryParse(node.SelectSingleNode(Strings.Time)?.InnerText, out ushort time))
                            defaultDevice.Time = time;
                    }
                    devices.Add(defaultDevice);

                    if ((node = doc.SelectSingleNode($"{Strings.moBiLEappConfiguration}/{Strings.Devices}")) != null)
                    {
                        foreach (XmlNode device in node.Cast<XmlNode>())
                        {
                            string text = device.SelectSingleNode(Strings.ID)?.InnerText;
                            // Unlike the reader path, entries whose ID is missing or empty are
                            // skipped rather than added with an empty ID.
                            if ((text?.Length ?? 0) > 0)
                            {
                                DeviceClass newDevice = new DeviceClass(Encoding.UTF8.GetString(ReaderHelperClass.ReaderHelper.HexToByteList(text).ToArray()), Defaults.Color, Defaults.Time);
                                if (uint.TryParse(device.SelectSingleNode(Strings.Color)?.InnerText, System.Globalization.NumberStyles.HexNumber,
                                    System.Globalization.CultureInfo.InvariantCulture, out uint colorValue))
                                    newDevice.ColorValue = colorValue;
                                if (ushort.TryParse(device.SelectSingleNode(Strings.Time)?.InnerText, out ushort time))
                                    newDevice.Time = time;

                                devices.Add(newDevice);
                            }
                        }
                    }

                    ImportConfigGlowState = GlowState.OK;
                    // An import changes only the local list. The Hint state signals that it has
                    // not yet been written to the reader.
                    SetConfigGlowState = GlowState.Hint;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.ImportFromXML + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                }
                catch (Exception exception)
                {
                    // File errors are shown in a message box before they are logged, so the user
                    // sees them even without watching the status bar.
                    WindowMessageBoxViewModel viewModel = new WindowMessageBoxViewModel(exception);
                    await _dialogManager.ShowDialogAsync<MessageBoxResult>(viewModel);

                    ImportConfigGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.ImportFromXML + ": " + exception.Message, EnumMessageType.Error));
                }

                // On an exception, any devices parsed before the error still replace the list,
                // together with the default entry if it was already added.
                Devices = devices;
            }
        }

        /// <summary>
        /// Writes the current list to a chosen file in the same element layout as SetConfigTask;
        /// cancelling the dialog writes nothing.
        /// </summary>
        private async Task ExportConfigTask()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = "XML|*.xml" };

            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                try
                {
                    // Both writers are disposed when the block ends, so the file is closed even if
                    // writing throws.
                    using (StreamWriter streamWriter = new StreamWriter(saveFileDialog.FileName))
                    using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, App.XmlWriterSettingsUser))
                    {
                        await xmlWriter.WriteStartElementAsync(null, Strings.moBiLEappConfiguration, null);

                        await xmlWriter.WriteStartElementAsync(null, Strings.Default, null);
                        await xmlWriter.WriteStartElementAsync(null, Strings.Device, null);
                        await xmlWriter.WriteElementStringAsync(null, Strings.Color, null, (Devices.FirstOrDefault(c => c.IsDefault)?.ColorValue ?? Defaults.Color).ToString("X6"));
                        await xmlWriter.WriteElementStringAsync(null, Strings.Time, null, (Devices.FirstOrDefault(c => c.IsDefault)?.Time ?? Defaults.Time).ToString());
                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.WriteEndElementAsync();

                        await xmlWriter.WriteStartElementAsync(null, Strings.Devices, null);
                        foreach (DeviceClass device in Devices.Where(c => !c.IsDefault))
                        {
                            await xmlWriter.WriteStartElementAsync(null, Strings.Device, null);
                            await xmlWriter.WriteElementStringAsync(null, Strings.ID, null, string.Join(null, Encoding.UTF8.GetBytes(device.ID).Select(c => c.ToString("X2"))));
                            await xmlWriter.WriteElementStringAsync(null, Strings.Color, null, device.ColorValue.ToString("X6"));
                            await xmlWriter.WriteElementStringAsync(null, Strings.Time, null, device.Time.ToString());
                            await xmlWriter.WriteEndElementAsync();
                        }
                        await xmlWriter.WriteEndElementAsync();

                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.FlushAsync();
                        await streamWriter.FlushAsync();

                        // The success state is set only after both flushes, so a failed write
                        // reaches the catch instead.
                        ExportConfigGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.ExportToXML + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                }
                catch (Exception exception)
                {
                    WindowMessageBoxViewModel viewModel = new WindowMessageBoxViewModel(exception);
                    await _dialogManager.ShowDialogAsync<MessageBoxResult>(viewModel);

                    ExportConfigGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + Properties.Resources.ExportToXML + ": " + exception.Message, EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the thread-pool thread started by StartListener and returns once
        /// the loop ends; exceptions are caught and published, not thrown.
        /// </summary>
        private void StartListenerTask()
        {
            // The listener connects to the same reader address as the rest of the app (its address
            // part, without a port typed with it), but on its own fixed port.
            IPAddress ipAddress = IPEndPoint.Parse(_applicationSettings.IPAddr).Address;

            using (Socket socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    // A blocking connect; if the reader is unreachable it throws into the catch
                    // below and the listener ends at once.
                    socket.Connect(ipAddress, _port);

                    // Socket.Connected turns false once the socket has been closed, so the loop
                    // also ends after the remote side closes.
                    while (socket.Connected && !_taskCancelled)
                    {
                        // Waits up to 100000 microseconds (0.1 s) per round, which bounds how long
                        // a stop request goes unnoticed.
                        if (socket.Poll(100000, SelectMode.SelectRead))
                        {
                            // Readable with no bytes available means the remote side closed the
                            // connection, so the socket is closed and the loop ends.
                            if (socket.Available > 0)
                            {
                                byte[] dataBytes = new byte[socket.Available];
                                socket.Receive(dataBytes);
                                // Each read is decoded as UTF-8 on its own and stored as one
                                // entry, so one message may be split over several entries.
                                ListenerData.Insert(0, new ListenerDataClass(Encoding.UTF8.GetString(dataBytes)));
                            }
                            else
                                socket.Close();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // The error is labelled TcpClient although a raw Socket is used; the publish
                    // is started but not awaited.
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + $"{nameof(TcpClient)}: " + exception.Message, EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// Requests a stop and waits until StartListener has cleared TaskBusy; it returns at once
        /// if no listener runs.
        /// </summary>
        private async Task StopListenerTask()
        {
            if (_taskBusy)
            {
                TaskCancelled = true;
                // Polls every 100 ms instead of using a signal; the wait lasts at most one socket
                // poll plus the time needed to leave the loop.
                while (_taskBusy)
                    await Task.Delay(100);
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Old index -1 means nothing is stopped; the config is reloaded if index 0 is selected.
        /// </summary>
        public override async Task DoOnActivate()
        {
            await SelectedIndexChangedTask(-1, _selectedIndex);
        }

        /// <summary>
        /// New index -1 stops a running listener without loading anything.
        /// </summary>
        public override async Task DoOnDeactivate()
        {
            await SelectedIndexChangedTask(_selectedIndex, -1);
        }

        public override Task DoAfterStart()
        {
            // Goes through the property setter, so the change handler runs and loads the
            // configuration for index 0.
            SelectedIndex = 0;

            return base.DoAfterStart();
        }

        /// <summary>
        /// Stops the listener before the app stops, so no socket loop keeps running.
        /// </summary>
        public override async Task DoBeforeStop()
        {
            await SelectedIndexChangedTask(_selectedIndex, -1);
        }

        /// <summary>
        /// Empties the local list so stale device data is not shown after the app stopped.
        /// </summary>
        public override Task DoAfterStop()
        {
            Devices.Clear();
            return base.DoAfterStop();
        }

        #endregion
    }
    #endregion
}
