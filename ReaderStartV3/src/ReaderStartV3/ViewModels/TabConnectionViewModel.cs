/*
 * Drives a connection tab that links the app to a reader over a COM port or over Ethernet by IP
 * address or hostname, with optional SSH credentials. Property setters check the user's input,
 * save it to ApplicationSettings and raise change notices for the Can* guards that enable the
 * buttons. A successful ConnectReaderEx call hands off to DoAfterConnectTask, which queries the
 * reader step by step: type, firmware, Linux module, apps, network interfaces, KRAI, filters,
 * error status and communication standard. Each step fills GlobalReader and publishes status
 * messages. Each step first checks GlobalReader.IsConnected again, because the reader's
 * internal-error callback can call Disconnect while the sequence is running. Event aggregator
 * messages for connect, disconnect and reader-search results update the guards or start a direct
 * connection.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Caliburn.Micro;
using Glow;
using static Glow.State;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.OEM;
using ReaderStartV3.Properties;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported to MEF under the TabViewModelClass contract, so it is found and created through
    /// that base type rather than by its own class name.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabConnectionViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>, IHandle<SearchForReaderResultClass>
    {
        #region Injected variables

        /// <summary>
        /// Carries status messages, window-title updates and flyout view models to other parts of
        /// the app, and delivers the messages this class handles.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Shows the secure-connection credentials dialog when SecureConnection is set.
        /// </summary>
        private readonly IDialogManager _dialogManager;

        /// <summary>
        /// Shared reader state: the driver object, the connection flags and everything
        /// DoAfterConnectTask learns about the device.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        /// <summary>
        /// Saved settings. Several setters here write the user's choices back into them, and the
        /// connect tasks read the port, baud rate, flow control, address and hostname from them
        /// rather than from the fields.
        /// </summary>
        public ApplicationSettings ApplicationSettings { get; }

        public OEMSettings OEMSettings { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribing on the UI thread means both HandleAsync methods run there. That matters
        /// because they raise property-change notices and change bound properties.
        /// </summary>
        [ImportingConstructor]
        public TabConnectionViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader, ApplicationSettings applicationSettings, OEMSettings oemSettings)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.SubscribeOnUIThread(this);

            _dialogManager = dialogManager;

            GlobalReader = globalReader;
            ApplicationSettings = applicationSettings;
            OEMSettings = oemSettings;

            // Runs in the background. The port list and the selected ComPort may fill in after the
            // constructor has returned.
            RefreshComPorts();

            // Setting these through the properties writes the same values back into
            // ApplicationSettings. For the address it also runs the validation that sets
            // IPAddressAsStringHasError and ETHPort.
            BaudRate = ApplicationSettings.BaudRate;
            FlowControl = ApplicationSettings.FlowControl;

            IPAddressAsString = ApplicationSettings.IPAddr;
            Hostname = ApplicationSettings.Hostname;

            // Registers the driver callbacks. An internal error publishes a status message and
            // then disconnects, and a reader message is turned into a coming or going status line.
            GlobalReader.Reader.SetResultHandlerInternalError(ResultHandlerInternalError);
            GlobalReader.Reader.SetResultHandlerMessage(ResultHandlerMessage);
        }

        #endregion

        #region TabViewModelClass

        public override string DisplayName => Resources.Communication;

        public override string Abbreviation => Resources.AbbreviationConnection;

        private bool _isBusy = false;

        /// <summary>
        /// Used by the tab host as the busy indicator. DoAfterConnectTask, the Linux configuration
        /// refresh and LinuxModuleConfiguration activation set it.
        /// </summary>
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
        /// Replaced as a whole by RefreshComPortsTask rather than edited item by item, so the view
        /// sees one property change per refresh.
        /// </summary>
        private BindableCollection<ComPortClass> _comPorts = new();

        public BindableCollection<ComPortClass> ComPorts
        {
            get
            {
                return _comPorts;
            }
            set
            {
                Set(ref _comPorts, value);
            }
        }

        private ComPortClass _comPort;

        /// <summary>
        /// The selected port is written straight into ApplicationSettings.ComPort, which
        /// ConnectCOMTask reads. Null, such as when no port was found, makes CanConnectCOM false.
        /// </summary>
        public ComPortClass ComPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                if (Set(ref _comPort, value))
                {
                    ApplicationSettings.ComPort = _comPort;
                    NotifyOfPropertyChange(nameof (CanConnectCOM));
                }
            }
        }

        private BaudRateClass _baudRate;

        /// <summary>
        /// Set only reports a change when the value differs. Only then is the setting saved and the
        /// COM connect guard re-evaluated.
        /// </summary>
        public BaudRateClass BaudRate
        {
            get
            {
                return _baudRate;
            }
            set
            {
                if (Set(ref _baudRate, value))
                {
                    ApplicationSettings.BaudRate = _baudRate;
                    NotifyOfPropertyChange(nameof(CanConnectCOM));
                }
            }
        }

        private FlowControlClass _flowControl;

        public FlowControlClass FlowControl
        {
            get
            {
                return _flowControl;
            }
            set
            {
                if (Set(ref _flowControl, value))
                {
                    ApplicationSettings.FlowControl = _flowControl;
                    NotifyOfPropertyChange(nameof(CanConnectCOM));
                }
            }
        }

        private bool _connectWithIPAddress = true;

        /// <summary>
        /// Switching between IP address and hostname mode revalidates the address. IsIPAddressValid
        /// treats an address as valid whenever this flag is off, so turning it off clears the
        /// error.
        /// </summary>
        public bool ConnectWithIPAddress
        {
            get
            {
                return _connectWithIPAddress;
            }
            set
            {
                if (Set(ref _connectWithIPAddress, value))
                {
                    IPAddressAsStringHasError = !IsIPAddressValid();
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                }
            }
        }

        private bool _connectWithHostname = false;

        public bool ConnectWithHostname
        {
            get { return _connectWithHostname; }
            set
            {
                // HostnameHasError only becomes true while hostname mode is on and the name is
                // empty or whitespace.
                if (Set(ref _connectWithHostname, value))
                {
                    HostnameHasError = !IsHostnameValid();
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                }
            }
        }

        /// <summary>
        /// Returns false only when hostname mode is active and no usable hostname has been typed.
        /// In IP mode any hostname, even null, passes.
        /// </summary>
        private bool IsHostnameValid()
        {
            if (_connectWithHostname && string.IsNullOrWhiteSpace(_hostname)) 
                return false;
            
            return true;
        }

        private bool _tryToConnect = false;

        /// <summary>
        /// Set for the whole length of a connect attempt. It disables both connect buttons and the
        /// reader search so a second attempt cannot start while one is running.
        /// </summary>
        public bool TryToConnect
        {
            get { return _tryToConnect; }
            set
            {
                if (Set(ref _tryToConnect, value))
                {
                    NotifyOfPropertyChange(nameof(CanConnectCOM));
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                    NotifyOfPropertyChange(nameof(CanSearchForReader));
                }
            }
        }

        private bool _tryToDisconnect = false;

        /// <summary>
        /// Disables both disconnect buttons while a DisconnectReader call is in progress.
        /// </summary>
        public bool TryToDisconnect
        {
            get { return _tryToDisconnect; }
            set
            {
                if (Set(ref _tryToDisconnect, value))
                {
                    NotifyOfPropertyChange(nameof(CanDisconnectCOM));
                    NotifyOfPropertyChange(nameof(CanDisconnectETH));
                }
            }
        }

        private string _ipAddressAsString;

        /// <summary>
        /// Each edit is checked at once, and on success the port is split off into ETHPort, so
        /// ETHPort always follows the last valid entry.
        /// </summary>
        public string IPAddressAsString
        {
            get
            {
                return _ipAddressAsString;
            }
            set
            {
                if (Set(ref _ipAddressAsString, value))
                {
                    IPAddressAsStringHasError = !IsIPAddressValid();
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                }
            }
        }

        private bool IsIPAddressValid()
        {
            var isValid = false;

            if (_connectWithIPAddress)
            {
                var ipAddressAsString = _ipAddressAsString;
                var portAsString = "0";

                if (ipAddressAsString != null)
                {
                    // The bracket form is tried first, since an IPv6 address contains colons that
                    // the dotted pattern cannot tell apart from the port separator.
                    var match = Regex.Match(ipAddressAsString, @"^\[(?<IP>.*)\]:(?<Port>\d+)$");

                    if (match.Success)
                    {
                        ipAddressAsString = match.Groups["IP"].Value;
                        portAsString = match.Groups["Port"].Value;
                    }
                    else
                    {
                        // The ":port" group is required, so a bare address falls through unchanged
                        // and is handed to IPAddress.TryParse as a whole.
                        match = Regex.Match(ipAddressAsString, @"^(?<IP>(\d+\.?){1,4})(:(?<Port>\d+))$");

                        if (match.Success)
                        {
                            ipAddressAsString = match.Groups["IP"].Value;
                            portAsString = match.Groups["Port"].Value;
                        }
                    }

                    if (IPAddress.TryParse(ipAddressAsString, out IPAddress iPAddressTest))
                    {
                        if (ushort.TryParse(portAsString, out ushort portTest))
                        {
                            // Side effect of validation: only a fully parsed entry is saved, and
                            // the raw text, port included, is stored rather than the stripped
                            // address.
                            ApplicationSettings.IPAddr = _ipAddressAsString;
                            ETHPort = portTest;

                            isValid = true;
                        }
                    }
                }
            }

            // In hostname mode the IP text is not checked, so the result is true whatever the
            // address field holds.
            return (!_connectWithIPAddress || (_connectWithIPAddress && isValid));
        }

        private bool _ipAddressAsStringHasError;

        public bool IPAddressAsStringHasError
        {
            get { return _ipAddressAsStringHasError; }
            set
            {
                Set(ref _ipAddressAsStringHasError, value);
            }
        }

        private string _hostname;

        public string Hostname
        {
            get
            {
                return _hostname;
            }
            set
            {
                if (Set(ref _hostname, value))
                {
                    ApplicationSettings.Hostname = _hostname;
                    HostnameHasError = !IsHostnameValid();
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                }
            }
        }

        private bool _hostnameHasError;

        public bool HostnameHasError
        {
            get { return _hostnameHasError; }
            set
            {
                Set(ref _hostnameHasError, value);
            }
        }

        private ushort _ethPort;

        /// <summary>
        /// The TCP port passed to ConnectReaderEx for both IP and hostname connections. It is
        /// filled only by IsIPAddressValid, so a hostname connection uses the port of the last
        /// valid IP entry, or 0.
        /// </summary>
        public ushort ETHPort
        {
            get
            {
                return _ethPort;
            }
            set
            {
                Set(ref _ethPort, value);
            }
        }

        private bool _secureConnection;

        /// <summary>
        /// When true, ConnectETH asks for SSH credentials first, and ConnectETHTask does not
        /// connect at all without them.
        /// </summary>
        public bool SecureConnection
        {
            get { return _secureConnection; }
            set
            {
                Set(ref _secureConnection, value);
            }
        }

        private bool _comIsFocused;

        public bool COMIsFocused
        {
            get
            {
                return _comIsFocused;
            }
            set
            {
                Set(ref _comIsFocused, value);
            }
        }

        private bool _ethIsFocused;

        public bool ETHIsFocused
        {
            get
            {
                return _ethIsFocused;
            }
            set
            {
                Set(ref _ethIsFocused, value);
            }
        }

        /// <summary>
        /// The Glow states below give visual feedback on the matching buttons: OK after success,
        /// Warning after failure.
        /// </summary>
        private GlowState _connectCOMGlowState;

        public GlowState ConnectCOMGlowState
        {
            get { return _connectCOMGlowState; }
            set
            {
                Set(ref _connectCOMGlowState, value);
            }
        }

        private GlowState _disconnectCOMGlowState;

        public GlowState DisconnectCOMGlowState
        {
            get { return _disconnectCOMGlowState; }
            set
            {
                Set(ref _disconnectCOMGlowState, value);
            }
        }

        private GlowState _connectETHGlowState;

        public GlowState ConnectETHGlowState
        {
            get { return _connectETHGlowState; }
            set
            {
                Set(ref _connectETHGlowState, value);
            }
        }

        private GlowState _disconnectETHGlowState;

        public GlowState DisconnectETHGlowState
        {
            get { return _disconnectETHGlowState; }
            set
            {
                Set(ref _disconnectETHGlowState, value);
            }
        }

        private GlowState _searchForReaderGlowState;

        public GlowState SearchForReaderGlowState
        {
            get { return _searchForReaderGlowState; }
            set
            {
                Set(ref _searchForReaderGlowState, value);
            }
        }

        private GlowState _refreshLinuxModuleCommunicationConfigurationGlowState;

        public GlowState RefreshLinuxModuleCommunicationConfigurationGlowState
        {
            get { return _refreshLinuxModuleCommunicationConfigurationGlowState; }
            set
            {
                Set(ref _refreshLinuxModuleCommunicationConfigurationGlowState, value);
            }
        }

        private LinuxConfigurationClass _linuxModuleConfiguration;

        /// <summary>
        /// Assigning a non-null configuration starts its OnActivate on the thread pool without
        /// awaiting it. IsBusy covers the activation and is cleared in finally, even if OnActivate
        /// throws.
        /// </summary>
        public LinuxConfigurationClass LinuxModuleConfiguration
        {
            get
            {
                return _linuxModuleConfiguration;
            }
            set
            {
                if (Set(ref _linuxModuleConfiguration, value) && _linuxModuleConfiguration != null)
                {
                    _ = Task.Run(async () =>
                    {
                        IsBusy = true;
                        try
                        {
                            await _linuxModuleConfiguration.OnActivate();
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    });
                }
            }
        }

        private int _linuxModuleConfigurationSelectedIndex = -1;

        /// <summary>
        /// Index of the selected interface in GlobalReader.LinuxModuleConfigurations, with -1 for
        /// no selection. RefreshLinuxModuleCommunicationConfigurationTask resets it and restores it
        /// around a refresh.
        /// </summary>
        public int LinuxModuleConfigurationSelectedIndex
        {
            get { return _linuxModuleConfigurationSelectedIndex; }
            set
            {
                Set(ref _linuxModuleConfigurationSelectedIndex, value);
            }
        }

        #endregion

        #region CanConnectCOM / ConnectCOM

        /// <summary>
        /// Caliburn guard for ConnectCOM. It needs no open connection, no attempt in progress, and
        /// a chosen port, baud rate and flow control.
        /// </summary>
        public bool CanConnectCOM
        {
            get
            {
                if (GlobalReader.IsConnected || _tryToConnect) return false;

                if (_baudRate == null || _comPort == null || _flowControl == null) return false;

                return true;
            }
        }

        /// <summary>
        /// async void because Caliburn binds it as a button action. The work is in ConnectCOMTask
        /// so it can be awaited.
        /// </summary>
        public async void ConnectCOM()
        {
            await ConnectCOMTask();
        }

        private async Task ConnectCOMTask()
        {
            // Set before anything else so the guards turn the connect buttons off during the slow
            // driver call.
            TryToConnect = true;

            // Recorded before the attempt, so CanDisconnectCOM and CanDisconnectETH know which
            // button to enable once connected.
            ApplicationSettings.ConnectionType = EnumConnectionType.COM;

            // Reads the settings rather than the bound fields. The property setters keep both in
            // step, and if any of them is null the attempt is skipped and only TryToConnect is
            // reset.
            if (ApplicationSettings.ComPort != null &&
                ApplicationSettings.FlowControl != null &&
                ApplicationSettings.BaudRate != null)
            {
                // The serial link is always opened with one stop bit and no parity. Only port
                // number, flow control and baud rate come from the user.
                var communicationConfigData = new RRU4DotNet.tCommunicationConfigData
                {
                    enCommunicationType = RRU4DotNet.tCommunicationType.COM,
                    stSerial = new RRU4DotNet.tCommunicationConfigData.tStructSerial
                    {
                        enUartStopBits = RRU4DotNet.tUartStopBits.Bit1,
                        enUartParity = RRU4DotNet.tUartParity.No,
                        ubPort = (byte)ApplicationSettings.ComPort.Value,
                        enUartFlowControl = (RRU4DotNet.tUartFlowControl)ApplicationSettings.FlowControl.Value,
                        udwBaudRate = (uint)ApplicationSettings.BaudRate.Value
                    }
                };

                var error = 0;

                // The blocking driver call runs on the thread pool to keep the UI responsive.
                // error receives a Win32 error code that is shown in the failure message.
                RRU4DotNet.tReaderErrorCode readerErrorCode = await Task.Run(() => GlobalReader.Reader.ConnectReaderEx(communicationConfigData, ref error));

                if (readerErrorCode == RRU4DotNet.tReaderErrorCode.Successful)
                {
                    // The window title shows the port number, for example "COM 3" when port 3 is
                    // used.
                    await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.UpdateWindowTitle, $"{Resources.COM} {ApplicationSettings.ComPort.Value}"));

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Connected} via {Resources.COM}", EnumMessageType.Info));

                    ConnectCOMGlowState = GlowState.OK;

                    // Runs the whole post-connect query sequence before TryToConnect is cleared,
                    // so the connect buttons stay off until it has finished.
                    await DoAfterConnectTask();
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Connect} via {Resources.COM} ({TranslateReaderErrorCode.Translate(readerErrorCode)}: {new Win32Exception(error).Message})", EnumMessageType.Error));

                    ConnectCOMGlowState = GlowState.Warning;

                    // Reset on failure so the guards see a disconnected reader again.
                    GlobalReader.IsConnected = false;
                }
            }

            TryToConnect = false;
        }

        #endregion

        #region CanDisconnectCOM / DisconnectCOM

        /// <summary>
        /// Enabled only when connected, not already disconnecting, and the open connection was made
        /// over COM.
        /// </summary>
        public bool CanDisconnectCOM
        {
            get
            {
                if (!GlobalReader.IsConnected || _tryToDisconnect) return false;

                if (ApplicationSettings.ConnectionType != EnumConnectionType.COM) return false;

                return true;
            }
        }

        /// <summary>
        /// The shared Disconnect call does the work. Only the glow feedback is specific to the COM
        /// button.
        /// </summary>
        public async void DisconnectCOM()
        {
            var result = await Disconnect();

            DisconnectCOMGlowState = (result ? GlowState.OK: GlowState.Warning);
        }

        #endregion

        #region CanConnectETH / ConnectETH

        /// <summary>
        /// Needs no connection and no attempt in progress, plus an error-free entry for whichever
        /// mode is active. If both modes are off it returns false.
        /// </summary>
        public bool CanConnectETH
        {
            get
            {
                if (GlobalReader.IsConnected || _tryToConnect) return false;

                if ((_connectWithIPAddress && !_ipAddressAsStringHasError) || (_connectWithHostname && !_hostnameHasError))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// With SecureConnection on, the dialog returns whether to go on, and the SSH user and
        /// password or key file. Cancelling stops here without touching TryToConnect.
        /// </summary>
        public async void ConnectETH()
        {            
            var continueExecution = true;
            string sshUser = null;
            string sshPasswordOrFile = null;

            if (_secureConnection)
            {
                var viewModel = IoC.Get<WindowSecureConnectionViewModel>();
                (continueExecution, sshUser, sshPasswordOrFile) = await _dialogManager.ShowDialogAsync(viewModel);
            }

            if (continueExecution)
            {
                await ConnectETHTask(RRU4DotNet.tCommunicationType.Ethernet, sshUser, sshPasswordOrFile);
            }
        }

        /// <summary>
        /// A non-secure connection passes null SSH fields. A secure one connects only when both
        /// credentials came back from the dialog, otherwise nothing is attempted and TryToConnect
        /// is just reset.
        /// </summary>
        private async Task ConnectETHTask(RRU4DotNet.tCommunicationType communicationType, string sshUser, string sshPasswordOrFile)
        {
            var doSecureConnection = false;

            TryToConnect = true;

            ApplicationSettings.ConnectionType = EnumConnectionType.Ethernet;

            if (sshUser != null && sshPasswordOrFile != null)
            {
                doSecureConnection = true;
            }

            if (!_secureConnection || doSecureConnection)
            {
                // The keep-alive time is fixed at 2000. The network name is the saved IP text,
                // port part included, or the hostname, depending on the active mode.
                var communicationConfigData = new RRU4DotNet.tCommunicationConfigData
                {
                    enCommunicationType = communicationType,
                    stEthernet = new RRU4DotNet.tCommunicationConfigData.tStructEthernet
                    {
                        uwPort = _ethPort,
                        udwKeepAliveTime = 2000,
                        sSSHUser = sshUser,
                        sSSHAuth = sshPasswordOrFile,
                        sNetworkName = _connectWithIPAddress ? ApplicationSettings.IPAddr : ApplicationSettings.Hostname
                    }
                };

                var error = 0;

                RRU4DotNet.tReaderErrorCode readerErrorCode = await Task.Run(() => GlobalReader.Reader.ConnectReaderEx(communicationConfigData, ref error));

                if (readerErrorCode == RRU4DotNet.tReaderErrorCode.Successful)
                {
                    // Keeps the recent-address lists most-recent-first. An entry at index 0 stays
                    // put, a later one is moved to the front, and a new one is inserted at the
                    // front. For example, connecting to the entry at index 3 moves it to index 0.
                    if (_connectWithIPAddress)
                    {
                        if (ApplicationSettings.IPAddr != null)
                        {
                            var existingIndex = ApplicationSettings.IPAddresses.IndexOf(ApplicationSettings.IPAddr);
                            
                            if (existingIndex > 0)
                            {
                                ApplicationSettings.IPAddresses.Move(existingIndex, 0);
                            }
                            else if (existingIndex == -1)
                            {
                                ApplicationSettings.IPAddresses.Insert(0, ApplicationSettings.IPAddr);
                            }
                        }
                    }
                    else
                    {
                        if (ApplicationSettings.Hostname != null)
                        {
                            var existingIndex = ApplicationSettings.Hostnames.IndexOf(ApplicationSettings.Hostname);
                            
                            if (existingIndex > 0)
                            {
                                ApplicationSettings.Hostnames.Move(existingIndex, 0);
                            }
                            else if (existingIndex == -1)
                            {
                                ApplicationSettings.Hostnames.Insert(0, ApplicationSettings.Hostname);
                            }
                        }
                    }

                    // Records whether SSH was used and with which user. The window title below
                    // gets the secure-connection suffix whenever SecureConnection is set.
                    GlobalReader.IsSecureConnected = doSecureConnection;
                    GlobalReader.SecureConnectedUsername = sshUser;
                    ConnectETHGlowState = GlowState.OK;
                    await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.UpdateWindowTitle, $"{Resources.Ethernet} {(_connectWithIPAddress ? ApplicationSettings.IPAddr : ApplicationSettings.Hostname)}{(_secureConnection ? $" ({Resources.SecureConnection})" : null)}"));
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Connected} via {Resources.Ethernet}", EnumMessageType.Info));
                    await DoAfterConnectTask();
                }
                else
                {
                    ConnectETHGlowState = GlowState.Warning;
                    GlobalReader.IsConnected = false;

                    // The Win32 text is added only when the driver gave a positive error code, so
                    // a plain reader error code is not followed by a meaningless system message.
                    if (error > 0)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Connect} via {Resources.Ethernet} ({TranslateReaderErrorCode.Translate(readerErrorCode)}: {new Win32Exception(error).Message})", EnumMessageType.Error));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Connect} via {Resources.Ethernet} ({TranslateReaderErrorCode.Translate(readerErrorCode)})", EnumMessageType.Error));
                    }
                }
            }
            
            TryToConnect = false;
        }

        /// <summary>
        /// Passes the duration unchanged to the shared reader functions. Nothing checks for a
        /// connection here.
        /// </summary>
        public async void ActivateBuzzer(ushort duration)
        {
            await ReaderFunctions.ActivateBuzzerTask(duration);
        }

        #endregion

        #region CanDisconnectETH / DisconnectETH

        /// <summary>
        /// Same rules as CanDisconnectCOM, but for connections opened over Ethernet.
        /// </summary>
        public bool CanDisconnectETH {
            get {
                if (!GlobalReader.IsConnected || _tryToDisconnect) return false;

                if (ApplicationSettings.ConnectionType != EnumConnectionType.Ethernet) return false;

                return true;
            }
        }

        public async void DisconnectETH()
        {
            var result = await Disconnect();

            DisconnectETHGlowState = result ? GlowState.OK : GlowState.Warning;
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Copies an empty string rather than null when no address is set. The copy runs in the
        /// background, and a failure only shows up as a status message.
        /// </summary>
        public void CopyIPAddress()
        {
            _ = SetClipboardText(IPAddressAsString ?? string.Empty);
        }

        /// <summary>
        /// Clears the saved recent-address list only. The current entry stays.
        /// </summary>
        public void ClearIPAddresses()
        {
            ApplicationSettings.IPAddresses.Clear();
        }

        public void CopyHostname()
        {
            _ = SetClipboardText(Hostname ?? string.Empty);
        }

        public void ClearHostnames()
        {
            ApplicationSettings.Hostnames.Clear();
        }

        #endregion

        #region CanSearchForReader / SearchForReader

        /// <summary>
        /// Reader search is allowed only while not connected and not connecting.
        /// </summary>
        public bool CanSearchForReader {
            get {
                if (GlobalReader.IsConnected || _tryToConnect) return false;

                return true;
            }
        }

        /// <summary>
        /// Publishes the flyout view model through the aggregator so another component can open it.
        /// The search result comes back later to HandleAsync(SearchForReaderResultClass).
        /// </summary>
        public void SearchForReader()
        {
            var flyoutSearchForReaderViewModel = IoC.Get<FlyoutSearchForReaderViewModel>();

            _ = _eventAggregator.PublishOnCurrentThreadAsync(flyoutSearchForReaderViewModel);
        }

        #endregion

        #region RefreshComPorts()

        /// <summary>
        /// Returns without waiting. The WMI query and port enumeration run on the thread pool, and
        /// ComPorts and ComPort are set from there when done.
        /// </summary>
        public void RefreshComPorts()
        {
            _ = Task.Run(RefreshComPortsTask);
        }

        private Task RefreshComPortsTask()
        {
            var portNameWithDevices = new List<string>();
            var comPorts = new List<ComPortClass>();

            // WMI supplies friendly device names whose text ends in "(COMn)". They are used only
            // to label ports found by SerialPort.GetPortNames.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%)'"))
            {
                foreach (var item in searcher.Get())
                {
                    var portNameWithDevice = item["Name"]?.ToString();

                    if (!string.IsNullOrWhiteSpace(portNameWithDevice))
                    {
                        portNameWithDevices.Add(portNameWithDevice);
                    }
                }
            }

            // Accepts only names starting with "COM" followed by a number that fits in a byte,
            // because the driver takes the port as a byte. "COM3" gives 3, while "COM300" and
            // "COMX" are skipped.
            foreach (var serialPortName in SerialPort.GetPortNames().Where(c => c?.Length > 3 && c.StartsWith("COM", StringComparison.CurrentCultureIgnoreCase)))
            {
                if (byte.TryParse(serialPortName.Substring(3), out byte result))
                {
                    // Uses the first WMI name that contains the port name as its label, falling
                    // back to the plain name such as "COM3".
                    comPorts.Add(new ComPortClass(portNameWithDevices.FirstOrDefault(c => c.Contains(serialPortName)) ?? serialPortName, result));
                }
            }

            BindableCollection<ComPortClass> bindableComPorts = new();

            // Sorted by port number so the list reads COM1, COM2, COM10 rather than in text order.
            foreach (var comPort in comPorts.OrderBy(c => c.Value))
            {
                bindableComPorts.Add(comPort);
            }

            ComPorts = bindableComPorts;

            // Reselects the saved port by number if it still exists, otherwise the first port. An
            // empty list leaves ComPort null, which disables COM connect.
            ComPort = ComPorts.FirstOrDefault(c => c.Value == ApplicationSettings.ComPort?.Value) ?? ComPorts.FirstOrDefault();

            return Task.CompletedTask;
        }
        #endregion

        #region RefreshLinuxModuleCommunicationConfiguration

        /// <summary>
        /// UI entry point. IsBusy wraps the refresh, but it is not reset if the task throws.
        /// </summary>
        public async void RefreshLinuxModuleCommunicationConfiguration()
        {
            IsBusy = true;
            await RefreshLinuxModuleCommunicationConfigurationTask();
            IsBusy = false;
        }

        /// <summary>
        /// Asks the reader's Linux module for its hostname and network sections and builds one
        /// configuration entry per network interface, plus a General entry first. The list is
        /// published to GlobalReader even when the request fails, and the previous selection is
        /// kept where possible.
        /// </summary>
        private async Task RefreshLinuxModuleCommunicationConfigurationTask()
        {
            // The selection is saved and cleared first, so no bound view works on an index into
            // the list that is about to be replaced.
            var previousSelectedIndex = _linuxModuleConfigurationSelectedIndex;

            var linuxModuleConfigurations = new List<LinuxConfigurationClass>();

            LinuxModuleConfigurationSelectedIndex = -1;

            // GetConfig takes a request document that names the sections to return. Here those are
            // only Hostname and Network.
            var getConfigSimpleConfigAsBytes = Encoding.ASCII.GetBytes("<RRU4Configuration><Hostname /><Network /></RRU4Configuration>");

            ReaderFunctions.AppResultClass taskResultGetConfig = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, getConfigSimpleConfigAsBytes);

            // Each failure stage, in order driver error, timeout, result flag and empty data, has
            // its own status message and sets the refresh glow to Warning.
            if (taskResultGetConfig.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                if (!taskResultGetConfig.Timeout) {
                    if (taskResultGetConfig.ResultFlag == RRU4DotNet.tResultFlag.Successful) {
                        if (taskResultGetConfig.ResultData?.Length > 0) {
                            try {
                                var xmlDocument = new XmlDocument();

                                using (var memoryStream = new MemoryStream(taskResultGetConfig.ResultData))
                                {
                                    xmlDocument.Load(memoryStream);

                                    // The General entry is added only after the reply has loaded
                                    // as XML, so a malformed reply leaves the list empty.
                                    var configGeneral = new LinuxConfigurationClass(_eventAggregator, _dialogManager, GlobalReader, ApplicationSettings, Resources.General, LinuxConfigurationClass.EnumInterfaceType.General);

                                    linuxModuleConfigurations.Add(configGeneral);

                                    var networkNodeList = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.ChildNodes;

                                    if (networkNodeList != null) {
                                        foreach (XmlNode node in networkNodeList) {
                                            // The interface type comes from the element name
                                            // prefix, ignoring case. For example "eth0" gives ETH,
                                            // "wlan1" gives WLAN and "hci0" gives Bluetooth. Any
                                            // other prefix gives Unknown but the entry is still
                                            // added.
                                            var interfaceType = node.Name switch
                                            {
                                                var name when name.StartsWith("eth", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.ETH,
                                                var name when name.StartsWith("wlan", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.WLAN,
                                                var name when name.StartsWith("hci", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.Bluetooth,
                                                var name when name.StartsWith("gsm", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.GSM,
                                                var name when name.StartsWith("usb", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.USB,
                                                var name when name.StartsWith("mpi", StringComparison.OrdinalIgnoreCase) => LinuxConfigurationClass.EnumInterfaceType.MPI,
                                                _ => LinuxConfigurationClass.EnumInterfaceType.Unknown,
                                            };

                                            var config = new LinuxConfigurationClass(_eventAggregator, _dialogManager, GlobalReader, ApplicationSettings, node.Name, interfaceType);

                                            linuxModuleConfigurations.Add(config);
                                        }
                                    }

                                    // Gen4 readers always get a USB and an MPI entry, named usb0
                                    // and mpi0 when the reply did not list one of that type.
                                    if (GlobalReader.ReaderGeneration == EnumReaderGeneration.Gen4) {

                                        if (linuxModuleConfigurations.Count(c => c.InterfaceType == LinuxConfigurationClass.EnumInterfaceType.USB) == 0) {
                                            var newConfig = new LinuxConfigurationClass(_eventAggregator, _dialogManager, GlobalReader, ApplicationSettings, "usb0", LinuxConfigurationClass.EnumInterfaceType.USB);

                                            linuxModuleConfigurations.Add(newConfig);
                                        }

                                        if (linuxModuleConfigurations.Count(c => c.InterfaceType == LinuxConfigurationClass.EnumInterfaceType.MPI) == 0) {
                                            var newConfig = new LinuxConfigurationClass(_eventAggregator, _dialogManager, GlobalReader, ApplicationSettings, "mpi0", LinuxConfigurationClass.EnumInterfaceType.MPI);

                                            linuxModuleConfigurations.Add(newConfig);
                                        }
                                    }
                                }

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {Resources.Successful}", EnumMessageType.Info));

                                RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.OK;

                            }
                            catch (Exception ex) 
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {ex.Message}", EnumMessageType.Error));

                                RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.Warning;
                            }
                        }
                        else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {Resources.NoData}", EnumMessageType.Error));

                            RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.Warning;
                        }
                    }
                    else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {TranslateResultFlag.Translate(taskResultGetConfig.ResultFlag)}", EnumMessageType.Error));

                        RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.Warning;
                    }
                }
                else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {Resources.Timeout}", EnumMessageType.Error));

                    RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.Warning;
                }
            }
            else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetConfig: {TranslateReaderErrorCode.Translate(taskResultGetConfig.ReaderErrorCode)}", EnumMessageType.Error));

                RefreshLinuxModuleCommunicationConfigurationGlowState = GlowState.Warning;
            }

            BindableCollection<LinuxConfigurationClass> bindableLinuxModuleConfigurations = new ();

            foreach(var item in linuxModuleConfigurations)
            {
                bindableLinuxModuleConfigurations.Add(item);
            }

            GlobalReader.LinuxModuleConfigurations = bindableLinuxModuleConfigurations;

            // Restores the old selection if it is still inside the new list, otherwise selects 0.
            // With 3 entries, a previous index of 5 becomes 0 and 2 stays 2.
            if (previousSelectedIndex == -1 || linuxModuleConfigurations.Count <= previousSelectedIndex)
            {
                previousSelectedIndex = 0;
            }

            LinuxModuleConfigurationSelectedIndex = previousSelectedIndex;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Result flag value that the code treats as the reader not knowing a KRAI command. It
        /// decides HasKRAI and whether KRAI version failures are reported.
        /// </summary>
        private const int ResultFlagKRAIUnknownCommand = 128;

        /// <summary>
        /// Callback from the reader driver. Every internal error is reported and then followed by a
        /// disconnect that is not awaited, which clears GlobalReader.IsConnected and ends a running
        /// DoAfterConnectTask at its next check.
        /// </summary>
        private void ResultHandlerInternalError(RRU4DotNet.CRRU4 sender, RRU4DotNet.tInternalError internalError)
        {
            switch (internalError)
            {
                case RRU4DotNet.tInternalError.Reader_Communication_Error:
                    _ = _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.CommunicationError, EnumMessageType.Error));
                    break;
                case RRU4DotNet.tInternalError.Reader_Communication_Lost:
                    _ = _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.CommunicationLost, EnumMessageType.Error));
                    break;
                default:
                    _ = _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.UnknownError}: {internalError}", EnumMessageType.Error));
                    break;
            }

            _ = Disconnect();
        }

        /// <summary>
        /// Callback for reader messages. A set coming/going flag is reported as a warning that the
        /// message came. Any other flag value is reported as an error that it went.
        /// </summary>
        private void ResultHandlerMessage(RRU4DotNet.CRRU4 sender, uint timestamp, byte messageType, RRU4DotNet.tErrorMessageId errorMessageID, RRU4DotNet.tComingGoingFlag comingGoingFlag)
        {
            bool coming = comingGoingFlag == RRU4DotNet.tComingGoingFlag.FlagSet;

            // Looks up the display key by numeric ID and falls back to the enum name when the ID
            // is not in ReaderMessages.
            Classes.ReaderMessageClass readerMessage = Classes.ReaderMessageClass.ReaderMessages.FirstOrDefault(c => ((int)c.Value) == (int)errorMessageID);

            var errorMessageIDAsString = readerMessage?.Key ?? errorMessageID.ToString();

            _ = _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{errorMessageIDAsString} {(coming ? Resources.Coming.ToLower() : Resources.Going.ToLower())}", coming ? EnumMessageType.Warning : EnumMessageType.Error));
        }

        /// <summary>
        /// The clipboard can be briefly held by another process, so the copy is tried up to 10
        /// times with a 10 ms pause between tries. Only the last exception message is published,
        /// and only if every try failed.
        /// </summary>
        private async Task SetClipboardText(string text)
        {
            var done = false;
            string error = null;

            for(int i = 0; i < 10 && !done; i++)
            {
                try
                {
                    Clipboard.SetText(text);
                    done = true;
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    await Task.Delay(10);
                }
            }

            if (error != null && !done) {
                _ = _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(error, EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Runs once after each successful connect. It reads the reader's identity and features
        /// into GlobalReader step by step and publishes a status line for each. Each step is
        /// guarded by IsConnected so the sequence stops quietly after a disconnect. IsBusy is held
        /// for the whole sequence.
        /// </summary>
        private async Task DoAfterConnectTask()
        {
            IsBusy = true;

            // Set here, before the first command, so the connection guards and IsConnected checks
            // of the later steps see the reader as connected.
            GlobalReader.IsConnected = true;

            // Switches the reader into command mode before any query is sent. Its result is not
            // checked.
            await ReaderFunctions.SetModeTask(RRU4DotNet.tCommandFunctionMode.Command);

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                var taskResultGetDeviceTypeNumber = await ReaderFunctions.GetDeviceTypeNumberTask();

                if (taskResultGetDeviceTypeNumber.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                    if (!taskResultGetDeviceTypeNumber.Timeout) {
                        var readerTypeNumber = taskResultGetDeviceTypeNumber.ResultData.TypeNumber;
                        // Strips everything from the first hyphen onward, so "ABC-12-X" becomes
                        // "ABC". The reader type list is searched for the full number first and
                        // only then for the stripped one.
                        var readerTypeNumberClean = Regex.Replace(readerTypeNumber, @"-.*", string.Empty);

                        var readerType = ReaderTypeClass.ReaderTypes?.FirstOrDefault(c => c.TypeNumber == readerTypeNumber)
                                         ?? ReaderTypeClass.ReaderTypes?.FirstOrDefault(c => c.TypeNumber == readerTypeNumberClean);

                        GlobalReader.TypeNumber = readerTypeNumber;
                        GlobalReader.TypeNumberClean = readerTypeNumberClean;
                        // For an unknown type, Gen4 LED and Linux update are assumed available,
                        // while the Gen3 LED flags are false and the generation is Unknown.
                        GlobalReader.TypeDescription = readerType?.Description ?? Resources.Unknown;
                        GlobalReader.HasGen3BasicLED = readerType?.HasGen3BasicLED ?? false;
                        GlobalReader.HasGen3HighEndLED = readerType?.HasGen3HighEndLED ?? false;
                        GlobalReader.HasGen4LED = readerType?.HasGen4LED ?? true;
                        GlobalReader.ReaderGeneration = readerType?.ReaderGeneration ?? EnumReaderGeneration.Unknown;
                        GlobalReader.AllowLinuxUpdate = readerType?.AllowLinuxUpdate ?? true;

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetDeviceTypeNumber: {Resources.Successful}: {GlobalReader.TypeNumber} ({GlobalReader.TypeDescription})", EnumMessageType.Info));
                    }
                    else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetDeviceTypeNumber: {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetDeviceTypeNumber: {TranslateReaderErrorCode.Translate(taskResultGetDeviceTypeNumber.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                ReaderFunctions.ResultClass<StructGetSwVersionEx> taskResultGetSwVersionEx = await ReaderFunctions.GetSwVersionExTask();

                if (taskResultGetSwVersionEx.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                    if (!taskResultGetSwVersionEx.Timeout) {
                        // The firmware version has no build part, so 0 is passed for it. The
                        // version is also published as an UpdateEventClass under the key
                        // "Firmware".
                        GlobalReader.FirmwareVersion.Set(taskResultGetSwVersionEx.ResultData.High, taskResultGetSwVersionEx.ResultData.Low, taskResultGetSwVersionEx.ResultData.Sub, 0, taskResultGetSwVersionEx.ResultData.Hash);

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSwVersionEx: {Resources.Successful}: {GlobalReader.FirmwareVersion.MajorMinorPatchHashAsString}", EnumMessageType.Info));

                        await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(GlobalReader.TypeNumber, "Firmware", GlobalReader.FirmwareVersion));

                        // Firmware below 3.0.0 opens a warning flyout in addition to the normal
                        // status line.
                        if (GlobalReader.FirmwareVersion.Less_3_0_0)
                        {
                            var flyoutGen2WarningViewModel = IoC.Get<FlyoutGen2WarningViewModel>();

                            await _eventAggregator.PublishOnCurrentThreadAsync(flyoutGen2WarningViewModel);
                        }
                    }
                    else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSwVersionEx: {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSwVersionEx: {TranslateReaderErrorCode.Translate(taskResultGetSwVersionEx.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }

            // Runs without an IsConnected check, unlike the steps around it.
            await GlobalReader.RefreshINIDataTask();

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                // Up to two tries to detect a Linux module. The first uses the configured command
                // timeout and the second 2000. Failures are reported only on the second try, so a
                // reader without a module doesn't log an error after the first try.
                for (int i = 0; i < 2; i++)
                {
                    if (GlobalReader.HasLinuxModule)
                        break;

                    ReaderFunctions.AppResultClass taskResultGetLinuxVersion = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetLinuxVersion, null, -1, i == 0 ? ApplicationSettings.CommandTimeout : 2000);

                    if (taskResultGetLinuxVersion.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                        if (!taskResultGetLinuxVersion.Timeout) {
                            if (taskResultGetLinuxVersion.ResultFlag == RRU4DotNet.tResultFlag.Successful) { 
                                if (taskResultGetLinuxVersion.ResultData?.Length > 0) {
                                    // The reply is ASCII text and may carry trailing null bytes,
                                    // which are trimmed before parsing.
                                    var linuxVersionAsString = Encoding.ASCII.GetString(taskResultGetLinuxVersion.ResultData).TrimEnd((char)0);

                                    GlobalReader.LinuxVersion.Set(linuxVersionAsString);

                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetLinuxVersion: {Resources.Successful}: {GlobalReader.LinuxVersion.MajorMinorPatchHashAsString}", EnumMessageType.Info));

                                    await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(GlobalReader.TypeNumber, "Linux", GlobalReader.LinuxVersion));
                                }
                                else {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetLinuxVersion: {Resources.NoData}", EnumMessageType.Error));
                                }

                                // Marks the module present as soon as the result flag is
                                // successful, even if no version text came back. The loop then
                                // exits at its next check.
                                GlobalReader.HasLinuxModule = true;

                                await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.LinuxModuleHasChanged));
                            }
                            else {
                                if (i > 0)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetLinuxVersion: {TranslateResultFlag.Translate(taskResultGetLinuxVersion.ResultFlag)}", EnumMessageType.Error));
                                }
                            }
                        }
                        else {
                            if (i > 0)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetLinuxVersion: {Resources.Timeout}", EnumMessageType.Error));
                            }
                        }
                    }
                    else {
                        if (i > 0) {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetLinuxVersion: {TranslateReaderErrorCode.Translate(taskResultGetLinuxVersion.ReaderErrorCode)}", EnumMessageType.Error));
                        }
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected && GlobalReader.HasLinuxModule)
            {
                ReaderFunctions.AppResultClass taskResultGetRRU4ConfiguratorVersion = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetVersion);

                if (taskResultGetRRU4ConfiguratorVersion.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                    if (!taskResultGetRRU4ConfiguratorVersion.Timeout) {
                        if (taskResultGetRRU4ConfiguratorVersion.ResultFlag == RRU4DotNet.tResultFlag.Successful) {
                            // Binary layout, all little-endian: major, minor and patch as 16-bit
                            // values at offsets 0, 2 and 4, build as a 32-bit value at offset 6,
                            // then the ASCII hash from offset 10. A reply needs at least 10 bytes,
                            // and one of exactly 10 gives an empty hash.
                            if (taskResultGetRRU4ConfiguratorVersion.ResultData?.Length > 9)
                            {
                                Span<byte> span = taskResultGetRRU4ConfiguratorVersion.ResultData.AsSpan();

                                var major = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(0 * 2));
                                var minor = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(1 * 2));
                                var patch = BinaryPrimitives.ReadUInt16LittleEndian(span.Slice(2 * 2));
                                var build = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(3 * 2));
                                var hash = Encoding.ASCII.GetString(span.Slice(10).ToArray());

                                GlobalReader.RRU4ConfiguratorVersion.Set(major, minor, patch, build, hash);
                            }
                            else {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetVersion: {Resources.NoData}", EnumMessageType.Error));
                            }
                        }
                        else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetVersion: {TranslateResultFlag.Translate(taskResultGetRRU4ConfiguratorVersion.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetVersion: {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"RRU4Configurator: GetVersion: {TranslateReaderErrorCode.Translate(taskResultGetRRU4ConfiguratorVersion.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected && GlobalReader.HasLinuxModule)
            {
                // Cleared before the request, so a failed request leaves an empty app list rather
                // than the previous reader's apps.
                GlobalReader.Apps.Clear();

                ReaderFunctions.AppResultClass taskResultGetAllApps = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetAllApps);

                if (taskResultGetAllApps != null && taskResultGetAllApps.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetAllApps.Timeout && taskResultGetAllApps.ResultFlag == RRU4DotNet.tResultFlag.Successful) {

                    if (taskResultGetAllApps.ResultData != null && taskResultGetAllApps.ResultData.Length > 0) {
                        // The reply is a run of null-terminated UTF-8 strings, three per app:
                        // UUID, name, version. For "a\0b\0c\0" (6 bytes) the name starts at 2, the
                        // version at 4 and the next record at 6, and count drops from 6 to 0,
                        // which ends the loop.
                        var indexOfString = 0;

                        for (int count = taskResultGetAllApps.ResultData.Length; count > 0;)
                        {
                            var indexOfUUID = indexOfString;   
                            var indexOfName = Array.IndexOf(taskResultGetAllApps.ResultData, (byte)0, indexOfUUID) + 1;

                            if (indexOfName == -1) break;

                            var indexOfVersion = Array.IndexOf(taskResultGetAllApps.ResultData, (byte)0, indexOfName) + 1;

                            if (indexOfVersion == -1) break;

                            var indexOfNext = Array.IndexOf(taskResultGetAllApps.ResultData, (byte)0, indexOfVersion) + 1;

                            if (indexOfNext == -1) break;

                            var uuid = Encoding.UTF8.GetString(taskResultGetAllApps.ResultData, indexOfUUID, indexOfName - indexOfUUID - 1);
                            var name = Encoding.UTF8.GetString(taskResultGetAllApps.ResultData, indexOfName, indexOfVersion - indexOfName - 1);
                            var version = Encoding.UTF8.GetString(taskResultGetAllApps.ResultData, indexOfVersion, indexOfNext - indexOfVersion - 1);

                            // Each app is announced as its own UpdateEventClass keyed by its UUID,
                            // like the "Firmware" and "Linux" versions above.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(uuid, name, new VersionClass(version)));

                            GlobalReader.Apps.Add((uuid, name, version));

                            indexOfString = indexOfNext;

                            count = count - (indexOfNext - indexOfUUID);
                        }
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected && GlobalReader.HasLinuxModule)
            {
                // Network interfaces are loaded only for readers with a Linux module, after the
                // app list.
                await RefreshLinuxModuleCommunicationConfigurationTask();
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                var taskResultKRAIGetPortInfo = await ReaderFunctions.KRAIGetPortInfoTask(1);

                // KRAI counts as present when a port info query for port 1 succeeds without
                // timeout and the result flag is not the unknown-command value. Other failure
                // flags still mark it present.
                GlobalReader.HasKRAI = taskResultKRAIGetPortInfo.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultKRAIGetPortInfo.Timeout && (int)taskResultKRAIGetPortInfo.ResultData.ResultFlag != ResultFlagKRAIUnknownCommand;

                if (GlobalReader.HasKRAI)
                {
                    ReaderFunctions.ResultClass<StructKRAIGetSwVersion> taskResultKRAIGetSwVersion = await ReaderFunctions.KRAIGetSwVersionTask();

                    if (taskResultKRAIGetSwVersion.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                        if (!taskResultKRAIGetSwVersion.Timeout) {
                            if (taskResultKRAIGetSwVersion.ResultData.ResultFlag == RRU4DotNet.tResultFlag.Successful) {
                                GlobalReader.KRAIFirmwareVersion.Set(taskResultKRAIGetSwVersion.ResultData.Major, taskResultKRAIGetSwVersion.ResultData.Minor, taskResultKRAIGetSwVersion.ResultData.Patch, taskResultKRAIGetSwVersion.ResultData.Build, null);

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIGetSwVersion: {Resources.Successful}: {GlobalReader.KRAIFirmwareVersion.MajorMinorPatchHashAsString}", EnumMessageType.Info));
                            } else {
                                // The unknown-command flag is hidden outside development builds.
                                // In development builds it and other failures show as Debug rather
                                // than Warning.
                                if (GlobalDevelopment.DevelopmentTrue || (int)taskResultKRAIGetSwVersion.ResultData.ResultFlag != ResultFlagKRAIUnknownCommand) {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIGetSwVersion: {TranslateResultFlag.Translate(taskResultKRAIGetSwVersion.ResultData.ResultFlag)}", GlobalDevelopment.DevelopmentTrue ? EnumMessageType.Debug : EnumMessageType.Warning));
                                }
                            }
                        } else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIGetSwVersion: {Resources.Timeout}", EnumMessageType.Error));
                        }
                    } else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSwVersion: {TranslateReaderErrorCode.Translate(taskResultKRAIGetSwVersion.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                int count = 0;
                // Queries select filters 0 to 31 and counts those switched on. The first failed,
                // timed-out or unsuccessful reply ends the scan, and the count found up to then is
                // reported.
                for (byte selectFilter = 0; selectFilter < 32 && GlobalReader.IsConnected; selectFilter++)
                {
                    var taskResultGetSelectFilterOnOff = await ReaderFunctions.GetSelectFilterOnOffTask(selectFilter);

                    if (taskResultGetSelectFilterOnOff != null) {
                        if (taskResultGetSelectFilterOnOff.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetSelectFilterOnOff.Timeout && taskResultGetSelectFilterOnOff.ResultData.ResultFlag == RRU4DotNet.tResultFlag.Successful) {
                            if (taskResultGetSelectFilterOnOff.ResultData.OnOffFlag == RRU4DotNet.tOnOffFlag.On)
                                count++;
                        }
                        else {
                            break;
                        }
                    }
                    else {
                        break;
                    }
                }

                if (GlobalReader.IsConnected)
                {
                    // A count of 0 is shown as Success and any active filter as Info, so active
                    // filters stand out.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.ActiveSelectFilter}: {count}", count == 0 ? EnumMessageType.Success : EnumMessageType.Info));
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                var taskResultGetQueryXY = await ReaderFunctions.GetQueryXYTask();

                if (taskResultGetQueryXY != null && taskResultGetQueryXY.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetQueryXY.Timeout && taskResultGetQueryXY.ResultData.ResultFlag == RRU4DotNet.tResultFlag.Successful) {
                    // Reports the number of QueryXY entries the reader returns, with 0 shown as
                    // Success.
                    var count = taskResultGetQueryXY.ResultData.QueryXY.Length;

                    if (GlobalReader.IsConnected) {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.ActiveQueryXY}: {count}", count == 0 ? EnumMessageType.Success : EnumMessageType.Info));
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected && GlobalReader.HasLinuxModule)
            {
                // Builds the request
                // <RRU4Configuration><KBRPT><BackwardCompatibility/></KBRPT></RRU4Configuration>
                // with the reader XML writer settings, asking the module for that one value.
                byte[] getConfigKBRPTConfigAsBytes = null;

                using (var memoryStream = new MemoryStream())
                {
                    using (var xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                    {
                        await xmlWriter.WriteStartDocumentAsync();
                        await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);

                            await xmlWriter.WriteStartElementAsync(null, "KBRPT", null);
                            
                                // A null value writes the element with no content, so the request
                                // names the setting without supplying one.
                                await xmlWriter.WriteElementStringAsync(null, "BackwardCompatibility", null, null);

                            await xmlWriter.WriteEndElementAsync();

                        await xmlWriter.WriteEndElementAsync();
                        await xmlWriter.WriteEndDocumentAsync();

                        await xmlWriter.FlushAsync();
                    }

                    await memoryStream.FlushAsync();

                    getConfigKBRPTConfigAsBytes = memoryStream.ToArray();
                }

                var taskResultGetConfig = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, getConfigKBRPTConfigAsBytes);

                if (taskResultGetConfig != null && taskResultGetConfig.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetConfig.Timeout && taskResultGetConfig.ResultFlag == RRU4DotNet.tResultFlag.Successful)
                {
                    if (taskResultGetConfig.ResultData != null && taskResultGetConfig.ResultData.Length > 0)
                    {
                        var backwardCompatibility = false;

                        try
                        {
                            var xmlDocument = new XmlDocument();

                            using (var memoryStream = new MemoryStream(taskResultGetConfig.ResultData))
                            {
                                xmlDocument.Load(memoryStream);

                                // Any integer above 0 counts as enabled. A missing node,
                                // non-numeric text or a reply that will not parse leaves it
                                // disabled, because exceptions are swallowed here.
                                if (int.TryParse(xmlDocument.SelectSingleNode("RRU4Configuration/KBRPT/BackwardCompatibility")?.InnerText, out var result))
                                {
                                    backwardCompatibility = result > 0;
                                }
                            }
                        }
                        catch { }

                        // Only the enabled state is reported, as a warning. The disabled state
                        // produces no message.
                        if (backwardCompatibility && GlobalReader.IsConnected)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.BackwardCompatibility}: {Resources.Enabled}", EnumMessageType.Warning));
                        }
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                var taskResultGetErrorStatus = await ReaderFunctions.GetErrorStatusTask();

                // ErrorStatus is a bit mask, and each set bit from 0 to 31 is reported as its own
                // error. For example, a value of 5 reports bits 0 and 2.
                if (taskResultGetErrorStatus != null && taskResultGetErrorStatus.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetErrorStatus.Timeout && taskResultGetErrorStatus.ResultData.ErrorStatus > 0)
                {
                    for (int errorBit = 0; errorBit < 32; errorBit++)
                    {
                        if ((taskResultGetErrorStatus.ResultData.ErrorStatus & (1 << errorBit)) > 0)
                        {
                            // Bits with an EnumReaderMessage value are reported by their
                            // ReaderMessages key when one exists. All other set bits are reported
                            // as unknown errors with their bit number.
                            if (Enum.IsDefined(typeof(EnumReaderMessage), errorBit))
                            {
                                var readerMessage = Classes.ReaderMessageClass.ReaderMessages.FirstOrDefault(c => (int)c.Value == errorBit);

                                if (readerMessage != null)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.ReaderErrorStatus}: {readerMessage.Key}", EnumMessageType.Error));
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.ReaderErrorStatus}: {Resources.UnknownError}: {errorBit}", EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.ReaderErrorStatus}: {Resources.UnknownError}: {errorBit}", EnumMessageType.Error));
                            }
                        }
                    }
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                // Requests the list of supported communication standards. Only its result flag is
                // read.
                ReaderFunctions.ResultClass<StructGetCommunicationStandardList> taskResultGetCommunicationStandardList = await ReaderFunctions.GetCommunicationStandardListTask();

                if (taskResultGetCommunicationStandardList.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful && !taskResultGetCommunicationStandardList.Timeout) {
                    var resultFlag = taskResultGetCommunicationStandardList.ResultData.ResultFlag;
                }
            }

            if (GlobalReader != null && GlobalReader.IsConnected)
            {
                ReaderFunctions.ResultClass<StructGetCommunicationStandard> taskResultGetCommunicationStandard = await ReaderFunctions.GetCommunicationStandardTask();

                if (taskResultGetCommunicationStandard.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.Successful) {
                    if (!taskResultGetCommunicationStandard.Timeout) {
                        var communicationStandard = taskResultGetCommunicationStandard.ResultData.CommunicationStandard;

                        // A reader whose standard is FixSetNotInitialized or Undefined triggers a
                        // NoCommunicationStandard message for another component to act on.
                        if (communicationStandard == RRU4DotNet.tCommunicationStandard.FixSetNotInitialized || communicationStandard == RRU4DotNet.tCommunicationStandard.Undefined) {
                            await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.NoCommunicationStandard));
                        }
                    }
                    else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {TranslateReaderErrorCode.Translate(taskResultGetCommunicationStandard.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }

            // Cleared only here at the end, so the tab stays busy until every step has run or been
            // skipped.
            IsBusy = false;
        }

        /// <summary>
        /// Shared by both disconnect buttons and by the internal-error callback. It returns true
        /// when the driver reported success, and TryToDisconnect is cleared on both paths.
        /// </summary>
        private async Task<bool> Disconnect()
        {
            TryToDisconnect = true;

            // Runs the blocking driver call on the thread pool, like the connect calls.
            RRU4DotNet.tReaderErrorCode readerErrorCode = await Task.Run(() => GlobalReader.Reader.DisconnectReader());

            if (readerErrorCode == RRU4DotNet.tReaderErrorCode.Successful)
            {
                GlobalReader.IsConnected = false;
                // ConnectionType goes back to None, so neither disconnect button is enabled until
                // the next connect sets it again.
                ApplicationSettings.ConnectionType = EnumConnectionType.None;

                await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.UpdateWindowTitle));

                // Announced after disconnecting so parts of the app that depend on the Linux
                // module can refresh.
                await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.LinuxModuleHasChanged));

                TryToDisconnect = false;
                
                return true;
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Disconnect} ({TranslateReaderErrorCode.Translate(readerErrorCode)})", EnumMessageType.Error));
                
                TryToDisconnect = false;
                
                return false;
            }
        }

        #endregion

        #region Eventaggregator

        /// <summary>
        /// Runs on the UI thread because of SubscribeOnUIThread. Both connect-state messages raise
        /// change notices for every connect, disconnect and search guard.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case Caliburn.EnumMessageType.ReaderConnected:

                    NotifyOfPropertyChange(nameof(CanConnectCOM));
                    NotifyOfPropertyChange(nameof(CanDisconnectCOM));
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                    NotifyOfPropertyChange(nameof(CanDisconnectETH));
                    NotifyOfPropertyChange(nameof(CanSearchForReader));

                    break;

                case Caliburn.EnumMessageType.ReaderDisconnected:

                    NotifyOfPropertyChange(nameof(CanConnectCOM));
                    NotifyOfPropertyChange(nameof(CanDisconnectCOM));
                    NotifyOfPropertyChange(nameof(CanConnectETH));
                    NotifyOfPropertyChange(nameof(CanDisconnectETH));
                    NotifyOfPropertyChange(nameof(CanSearchForReader));

                    // Drops the selected interface and its index, since they belong to the reader
                    // that has gone.
                    LinuxModuleConfiguration = null;
                    LinuxModuleConfigurationSelectedIndex = -1;

                    // Also clears the busy state in case a post-connect sequence was cut short by
                    // the disconnect.
                    IsBusy = false;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Disconnected, EnumMessageType.Info), cancellationToken);
                    break;
            }
        }

        /// <summary>
        /// Takes the address and name of a reader chosen in the search flyout. IP mode is switched
        /// on first, so setting the address validates it and fills ETHPort.
        /// </summary>
        public async Task HandleAsync(SearchForReaderResultClass searchForReaderResult, CancellationToken cancellationToken)
        {
            ConnectWithIPAddress = true;

            IPAddressAsString = searchForReaderResult.IPAddress;
            Hostname = searchForReaderResult.Name;

            SearchForReaderGlowState = GlowState.OK;

            // A direct connect is attempted only when the result asks for it, no connection or
            // attempt exists, and the address passed validation. It always connects without SSH,
            // turning SecureConnection off first.
            if (searchForReaderResult.DirectConnect && !GlobalReader.IsConnected && !_tryToConnect && !_ipAddressAsStringHasError)
            {
                SecureConnection = false;

                await ConnectETHTask(RRU4DotNet.tCommunicationType.Ethernet, null, null);
            }
        }
        #endregion
    }
}
