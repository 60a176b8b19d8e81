/*
 * Reads and writes the settings and live status of one interface of the connected device by
 * sending small XML requests through ReaderFunctions.RRU4ConfiguratorTask and parsing the XML
 * replies into bindable model objects. Public actions set IsBusy, await one or two private ...Task
 * methods and then clear IsBusy; a write that goes ahead is followed by a read of the same
 * configuration or status, so the view shows what the device reports afterwards. The Task methods
 * match each reply on reader error code, timeout, result flag and data length, publish a
 * StatusDataClass message through the event aggregator and set a GlowState property to OK or
 * Error. Parsers build a new model and assign it even when parsing fails, and OnActivate chooses
 * which reads to run from the interface type passed to the constructor. WLAN access points are
 * added, edited, deleted and reordered locally until SetWLANConfiguration sends the whole list.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderFunctionsClass;
using ReaderStartV3;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using ReaderStartV3.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace ReaderStartV3.Classes
{
	/// <summary>
	/// Class to handle the Linux configuration
	/// </summary>
	public class LinuxConfigurationClass : PropertyChangedBase
	{
		/// <summary>
		/// Defines the linux interface type.
		/// </summary>
		public enum EnumInterfaceType
		{
			/// <summary>
			/// Unknown type
			/// </summary>
			Unknown,
			/// <summary>
			/// General type
			/// </summary>
			General,
			/// <summary>
			/// Ethernet type
			/// </summary>
			ETH,
			/// <summary>
			/// WiFi type
			/// </summary>
			WLAN,
			/// <summary>
			/// GSM type
			/// </summary>
			GSM,
			/// <summary>
			/// Bluetooth type
			/// </summary>
			Bluetooth,
			/// <summary>
			/// USB type
			/// </summary>
			USB,
			/// <summary>
			/// MPI type
			/// </summary>
			MPI
		}

		#region Private Variables

		/// <summary>
		/// Carries the StatusDataClass messages that report the outcome of each request; the
		/// constructor also registers this instance with it for delivery on the UI thread.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;

		/// <summary>
		/// Shows the Yes/No warning before IPv4, IPv6, USB or MPI settings are written over the
		/// matching connection type, and shows the access point editor; both are awaited, and their
		/// result decides whether anything changes.
		/// </summary>
		private readonly IDialogManager _dialogManager;
		/// <summary>
		/// Backing field for IsBusy. A public action sets it true before its first request and
		/// false after its last awaited task returns, and OnActivate does the same around its
		/// reads.
		/// </summary>
		private bool _isBusy;

		/// <summary>
		/// Fixed by the constructor. OnActivate switches on it to choose which reads run, and
		/// Unknown runs none.
		/// </summary>
		private EnumInterfaceType _interfaceType;

		/// <summary>
		/// Used as the element name under Network in most requests and replies, so a name of wlan0
		/// gives &lt;wlan0 /&gt; in the request and is looked up as Network/wlan0 in the reply. It
		/// is also passed to the access point dialog and included in every status message text.
		/// </summary>
		private string _interfaceName;
		/// <summary>
		/// True only after a general read whose reply contains RRU4Configuration/Network/eth0/IPv4.
		/// SetGeneralConfigurationTask writes the KeepAliveTime block only while it is true.
		/// </summary>
		private bool _hasETH0;

		/// <summary>
		/// Holds Hostname and KeepAliveTime from the last general read.
		/// ParseGeneralConfigurationFromXML replaces the whole object rather than updating it.
		/// </summary>
		private LinuxConfigurationGeneralClass _linuxConfigurationGeneral;

		/// <summary>
		/// Holds the DHCP flag and the address, mask and gateway strings for this interface. It is
		/// null until the first IPv4 read, and SetIPv4ConfigurationTask refuses to write while it
		/// is null.
		/// </summary>
		private LinuxConfigurationIPv4Class _linuxConfigurationIPv4;

		/// <summary>
		/// Holds the IP address reported by the Ethernet status read. A new object is assigned
		/// after each GetETHStatusTask, and it is empty when the request failed.
		/// </summary>
		private LinuxConfigurationIPv4StatusClass _linuxConfigurationIPv4Status;

		/// <summary>
		/// Holds the IPv6 settings parsed from GetConfig. Like the IPv4 model, it must be loaded
		/// before SetIPv6ConfigurationTask will send anything.
		/// </summary>
		private LinuxConfigurationIPv6Class _linuxConfigurationIPv6;

		/// <summary>
		/// Holds the AutoStart flag, the access point list and the selected access point. The
		/// property setter below moves a PropertyChanged subscription to whichever object is
		/// current.
		/// </summary>
		private LinuxConfigurationWiFiClass _linuxConfigurationWiFi;

		/// <summary>
		/// Holds the status, the address, the first access point's SSID, MAC, frequency and
		/// quality, and the online flag from the WLAN status read.
		/// </summary>
		private LinuxConfigurationWiFiStatusClass _linuxConfigurationWiFiStatus;

		/// <summary>
		/// Holds AutoStart, Visibility and PIN from the Bluetooth configuration read;
		/// SetBluetoothConfigurationTask writes the same three values back.
		/// </summary>
		private LinuxConfigurationBluetoothClass _linuxConfigurationBluetooth;

		/// <summary>
		/// Holds the status text and remote device list from the Bluetooth status read.
		/// </summary>
		private LinuxConfigurationBluetoothStatusClass _linuxConfigurationBluetoothStatus;

		/// <summary>
		/// Holds AutoStart, PIN, the log flag and the first dial configuration (APN, user name,
		/// password) from the GSM configuration read.
		/// </summary>
		private LinuxConfigurationGSMClass _linuxConfigurationGSM;

		/// <summary>
		/// Holds the modem status, identity fields, temperature, online flag and serving cell
		/// values from the GSM status read.
		/// </summary>
		private LinuxConfigurationGSMStatusClass _linuxConfigurationGSMStatus;

		/// <summary>
		/// Holds the selected USB mode. The parser falls back to USBModeClass.USBModeNone when the
		/// reply names the interface but no matching mode.
		/// </summary>
		private LinuxConfigurationUSBClass _linuxConfigurationUSB;

		/// <summary>
		/// Holds the selected MPI mode and the RS485 termination flag. The parser falls back to
		/// MPIModeClass.MPIModeRS232 for a missing or unmatched mode.
		/// </summary>
		private LinuxConfigurationMPIClass _linuxConfigurationMPI;

		#endregion Private Variables

		#region Public Properties

		/// <summary>
		/// Gets the global reader.
		/// </summary>
		/// <value>The global reader.</value>
		public IGlobalReader GlobalReader { get; }

		/// <summary>
		/// Gets the application settings.
		/// </summary>
		/// <value>The application settings.</value>
		public ApplicationSettings ApplicationSettings { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
		public bool IsEnabled => true;

		/// <summary>
		/// Gets or sets a value indicating whether this instance is busy.
		/// </summary>
		/// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
		public bool IsBusy
		{
			get => _isBusy;
			// Caliburn's Set stores the value and raises PropertyChanged only when it differs, so
			// assigning true twice does not notify the view twice.
			set => Set(ref _isBusy, value);
		}

		/// <summary>
		/// Gets or sets the interface type.
		/// </summary>
		/// <value>The interface type.</value>
		public EnumInterfaceType InterfaceType
		{
			get => _interfaceType;
			set => Set(ref _interfaceType, value);
		}

		/// <summary>
		/// Gets or sets the name of the interface.
		/// </summary>
		/// <value>The name of the interface.</value>
		[XmlIgnore]
		public string InterfaceName
		{
			get => _interfaceName;
			// The attribute above excludes this from XML serialization, while InterfaceType and
			// HasETH0 carry no such attribute.
			set => Set(ref _interfaceName, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has ETH0.
		/// </summary>
		/// <value><c>true</c> if this instance has ETH0; otherwise, <c>false</c>.</value>
		public bool HasETH0
		{
			get => _hasETH0;
			set => Set(ref _hasETH0, value);
		}

		/// <summary>
		/// Gets or sets the linux configuration general.
		/// </summary>
		/// <value>The linux configuration general.</value>
		public LinuxConfigurationGeneralClass LinuxConfigurationGeneral
		{
			get => _linuxConfigurationGeneral;
			set => Set(ref _linuxConfigurationGeneral, value);
		}

		/// <summary>
		/// Gets the can edit WLAN access point.
		/// </summary>
		/// <value>The can edit WLAN access point.</value>
		public bool CanEditWLANAccessPoint => LinuxConfigurationWiFi?.AccessPoint != null;

		/// <summary>
		/// Gets the can delete WLAN access point.
		/// </summary>
		/// <value>The can delete WLAN access point.</value>
		public bool CanDeleteWLANAccessPoint => LinuxConfigurationWiFi?.AccessPoint != null;

		#endregion Public Properties

		#region LinuxConfigurationIPv4

		/// <summary>
		/// Gets or sets the linux configuration IPv4.
		/// </summary>
		/// <value>The linux configuration IPv4.</value>
		public LinuxConfigurationIPv4Class LinuxConfigurationIPv4
		{
			get => _linuxConfigurationIPv4;
			set => Set(ref _linuxConfigurationIPv4, value);
		}

		/// <summary>
		/// Gets or sets the linux configuration IPv4 status.
		/// </summary>
		/// <value>The linux configuration IPv4 status.</value>
		[XmlIgnore]
		public LinuxConfigurationIPv4StatusClass LinuxConfigurationIPv4Status
		{
			get => _linuxConfigurationIPv4Status;
			set => Set(ref _linuxConfigurationIPv4Status, value);
		}

		#endregion LinuxConfigurationIPv4

		#region LinuxConfigurationIPv6

		/// <summary>
		/// Gets or sets the linux configuration IPv6.
		/// </summary>
		/// <value>The linux configuration IPv6.</value>
		public LinuxConfigurationIPv6Class LinuxConfigurationIPv6
		{
			get => _linuxConfigurationIPv6;
			set => Set(ref _linuxConfigurationIPv6, value);
		}

		#endregion LinuxConfigurationIPv6

		#region Glow States

		/// <summary>
		/// Each glow property shows the result of the last get or set action. Hint marks WLAN
		/// list edits that have not been sent.
		/// </summary>
		private GlowState _getGeneralConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get general configuration glow.
		/// </summary>
		/// <value>The state of the get general configuration glow.</value>
		public GlowState GetGeneralConfigurationGlowState
		{
			get => _getGeneralConfigurationGlowState;
			set => Set(ref _getGeneralConfigurationGlowState, value);
		}

		/// <summary>
		/// Written by SetGeneralConfigurationTask: OK when the write succeeds, and Error for a
		/// result flag, a timeout or a reader error.
		/// </summary>
		private GlowState _setGeneralConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set general configuration glow.
		/// </summary>
		/// <value>The state of the set general configuration glow.</value>
		public GlowState SetGeneralConfigurationGlowState
		{
			get => _setGeneralConfigurationGlowState;
			set => Set(ref _setGeneralConfigurationGlowState, value);
		}

		/// <summary>
		/// Written by GetIPv4ConfigurationTask, including Error when the reply cannot be loaded as
		/// XML.
		/// </summary>
		private GlowState _getIPv4ConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get IPv4 configuration glow.
		/// </summary>
		/// <value>The state of the get IPv4 configuration glow.</value>
		public GlowState GetIPv4ConfigurationGlowState
		{
			get => _getIPv4ConfigurationGlowState;
			set => Set(ref _getIPv4ConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set without any request when no IPv4 configuration has been read yet.
		/// </summary>
		private GlowState _setIPv4ConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set IPv4 configuration glow.
		/// </summary>
		/// <value>The state of the set IPv4 configuration glow.</value>
		public GlowState SetIPv4ConfigurationGlowState
		{
			get => _setIPv4ConfigurationGlowState;
			set => Set(ref _setIPv4ConfigurationGlowState, value);
		}

		/// <summary>
		/// Written by GetIPv6ConfigurationTask, which OnActivate runs for both Ethernet and WLAN
		/// interfaces.
		/// </summary>
		private GlowState _getIPv6ConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get IPv6 configuration glow.
		/// </summary>
		/// <value>The state of the get IPv6 configuration glow.</value>
		public GlowState GetIPv6ConfigurationGlowState
		{
			get => _getIPv6ConfigurationGlowState;
			set => Set(ref _getIPv6ConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set without a request when the IPv6 model is still null.
		/// </summary>
		private GlowState _setIPv6ConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set IPv6 configuration glow.
		/// </summary>
		/// <value>The state of the set IPv6 configuration glow.</value>
		public GlowState SetIPv6ConfigurationGlowState
		{
			get => _setIPv6ConfigurationGlowState;
			set => Set(ref _setIPv6ConfigurationGlowState, value);
		}

		/// <summary>
		/// Set by GetETHStatusTask. OK can appear even when the reply lacks this interface's
		/// element, because only load failures reach the Error branch there.
		/// </summary>
		private GlowState _getETHStatusGlowState;

		/// <summary>
		/// Gets or sets the state of the get ETH status glow.
		/// </summary>
		/// <value>The state of the get ETH status glow.</value>
		public GlowState GetETHStatusGlowState
		{
			get => _getETHStatusGlowState;
			set => Set(ref _getETHStatusGlowState, value);
		}

		/// <summary>
		/// Set by GetWLANStatusTask, which also runs after each WLAN on or off switch.
		/// </summary>
		private GlowState _getWLANStatusGlowState;

		/// <summary>
		/// Gets or sets the state of the get WLAN status glow.
		/// </summary>
		/// <value>The state of the get WLAN status glow.</value>
		public GlowState GetWLANStatusGlowState
		{
			get => _getWLANStatusGlowState;
			set => Set(ref _getWLANStatusGlowState, value);
		}

		/// <summary>
		/// Set by GetWLANConfigurationTask, which runs from OnActivate, from the Get action and for
		/// the read-back after a WLAN write.
		/// </summary>
		private GlowState _getWLANConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get WLAN configuration glow.
		/// </summary>
		/// <value>The state of the get WLAN configuration glow.</value>
		public GlowState GetWLANConfigurationGlowState
		{
			get => _getWLANConfigurationGlowState;
			set => Set(ref _getWLANConfigurationGlowState, value);
		}

		/// <summary>
		/// SetWLANConfigurationTask sets OK or Error. Add, edit, delete and the up/down moves set
		/// Hint until the list is sent.
		/// </summary>
		private GlowState _setWLANConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set WLAN configuration glow.
		/// </summary>
		/// <value>The state of the set WLAN configuration glow.</value>
		public GlowState SetWLANConfigurationGlowState
		{
			get => _setWLANConfigurationGlowState;
			set => Set(ref _setWLANConfigurationGlowState, value);
		}

		/// <summary>
		/// Only SetWLANOnOffTask(true) touches this glow; the off call reports through
		/// SetWLANOffGlowState.
		/// </summary>
		private GlowState _setWLANOnGlowState;

		/// <summary>
		/// Gets or sets the state of the set WLAN on glow.
		/// </summary>
		/// <value>The state of the set WLAN on glow.</value>
		public GlowState SetWLANOnGlowState
		{
			get => _setWLANOnGlowState;
			set => Set(ref _setWLANOnGlowState, value);
		}

		/// <summary>
		/// Counterpart of the on glow, written when SetWLANOnOffTask runs with false.
		/// </summary>
		private GlowState _setWLANOffGlowState;

		/// <summary>
		/// Gets or sets the state of the set WLAN off glow.
		/// </summary>
		/// <value>The state of the set WLAN off glow.</value>
		public GlowState SetWLANOffGlowState
		{
			get => _setWLANOffGlowState;
			set => Set(ref _setWLANOffGlowState, value);
		}

		/// <summary>
		/// Set by GetGSMStatusTask, both for the plain status read and after each GSM on or off
		/// switch.
		/// </summary>
		private GlowState _getGSMStatusGlowState;

		/// <summary>
		/// Gets or sets the state of the get GSM status glow.
		/// </summary>
		/// <value>The state of the get GSM status glow.</value>
		public GlowState GetGSMStatusGlowState
		{
			get => _getGSMStatusGlowState;
			set => Set(ref _getGSMStatusGlowState, value);
		}

		/// <summary>
		/// Set by GetGSMConfigurationTask, including Error for a reply that fails to load.
		/// </summary>
		private GlowState _getGSMConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get GSM configuration glow.
		/// </summary>
		/// <value>The state of the get GSM configuration glow.</value>
		public GlowState GetGSMConfigurationGlowState
		{
			get => _getGSMConfigurationGlowState;
			set => Set(ref _getGSMConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set when no GSM configuration has been read, because the write needs the
		/// model.
		/// </summary>
		private GlowState _setGSMConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set GSM configuration glow.
		/// </summary>
		/// <value>The state of the set GSM configuration glow.</value>
		public GlowState SetGSMConfigurationGlowState
		{
			get => _setGSMConfigurationGlowState;
			set => Set(ref _setGSMConfigurationGlowState, value);
		}

		/// <summary>
		/// Written by SetGSMOnOffTask according to its on argument. The on and off glows are
		/// independent, so both can show a result at the same time.
		/// </summary>
		private GlowState _setGSMOnGlowState;

		/// <summary>
		/// Gets or sets the state of the set GSM on glow.
		/// </summary>
		/// <value>The state of the set GSM on glow.</value>
		public GlowState SetGSMOnGlowState
		{
			get => _setGSMOnGlowState;
			set => Set(ref _setGSMOnGlowState, value);
		}

		private GlowState _setGSMOffGlowState;

		/// <summary>
		/// Gets or sets the state of the set GSM off glow.
		/// </summary>
		/// <value>The state of the set GSM off glow.</value>
		public GlowState SetGSMOffGlowState
		{
			get => _setGSMOffGlowState;
			set => Set(ref _setGSMOffGlowState, value);
		}

		/// <summary>
		/// Set by GetBluetoothStatusTask, which also runs after each Bluetooth on or off switch.
		/// </summary>
		private GlowState _getBluetoothStatusGlowState;

		/// <summary>
		/// Gets or sets the state of the get bluetooth status glow.
		/// </summary>
		/// <value>The state of the get bluetooth status glow.</value>
		public GlowState GetBluetoothStatusGlowState
		{
			get => _getBluetoothStatusGlowState;
			set => Set(ref _getBluetoothStatusGlowState, value);
		}

		/// <summary>
		/// Set by GetBluetoothConfigurationTask, including Error for a reply that fails to load.
		/// </summary>
		private GlowState _getBluetoothConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get bluetooth configuration glow.
		/// </summary>
		/// <value>The state of the get bluetooth configuration glow.</value>
		public GlowState GetBluetoothConfigurationGlowState
		{
			get => _getBluetoothConfigurationGlowState;
			set => Set(ref _getBluetoothConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set when the Bluetooth model is null because nothing has been read.
		/// </summary>
		private GlowState _setBluetoothConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set bluetooth configuration glow.
		/// </summary>
		/// <value>The state of the set bluetooth configuration glow.</value>
		public GlowState SetBluetoothConfigurationGlowState
		{
			get => _setBluetoothConfigurationGlowState;
			set => Set(ref _setBluetoothConfigurationGlowState, value);
		}

		/// <summary>
		/// Written by SetBluetoothOnOffTask when its argument is true; the false call writes the
		/// off glow.
		/// </summary>
		private GlowState _setBluetoothOnGlowState;

		/// <summary>
		/// Gets or sets the state of the set bluetooth on glow.
		/// </summary>
		/// <value>The state of the set bluetooth on glow.</value>
		public GlowState SetBluetoothOnGlowState
		{
			get => _setBluetoothOnGlowState;
			set => Set(ref _setBluetoothOnGlowState, value);
		}

		private GlowState _setBluetoothOffGlowState;

		/// <summary>
		/// Gets or sets the state of the set bluetooth off glow.
		/// </summary>
		/// <value>The state of the set bluetooth off glow.</value>
		public GlowState SetBluetoothOffGlowState
		{
			get => _setBluetoothOffGlowState;
			set => Set(ref _setBluetoothOffGlowState, value);
		}

		/// <summary>
		/// Set by GetUSBConfigurationTask. For a parse failure, the Error state comes with a
		/// message that the parser published, not one published by the task.
		/// </summary>
		private GlowState _getUSBConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get USB configuration glow.
		/// </summary>
		/// <value>The state of the get USB configuration glow.</value>
		public GlowState GetUSBConfigurationGlowState
		{
			get => _getUSBConfigurationGlowState;
			set => Set(ref _getUSBConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set when no USB configuration has been read. On a COM connection the write
		/// runs only after a Yes answer.
		/// </summary>
		private GlowState _setUSBConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set USB configuration glow.
		/// </summary>
		/// <value>The state of the set USB configuration glow.</value>
		public GlowState SetUSBConfigurationGlowState
		{
			get => _setUSBConfigurationGlowState;
			set => Set(ref _setUSBConfigurationGlowState, value);
		}

		/// <summary>
		/// Set by GetMPIConfigurationTask. As with USB, the parser publishes its own error text
		/// when parsing fails.
		/// </summary>
		private GlowState _getMPIConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the get MPI configuration glow.
		/// </summary>
		/// <value>The state of the get MPI configuration glow.</value>
		public GlowState GetMPIConfigurationGlowState
		{
			get => _getMPIConfigurationGlowState;
			set => Set(ref _getMPIConfigurationGlowState, value);
		}

		/// <summary>
		/// Error is also set when no MPI configuration has been read. On a COM connection the write
		/// runs only after a Yes answer.
		/// </summary>
		private GlowState _setMPIConfigurationGlowState;

		/// <summary>
		/// Gets or sets the state of the set MPI configuration glow.
		/// </summary>
		/// <value>The state of the set MPI configuration glow.</value>
		public GlowState SetMPIConfigurationGlowState
		{
			get => _setMPIConfigurationGlowState;
			set => Set(ref _setMPIConfigurationGlowState, value);
		}

		#endregion Glow States

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LinuxConfigurationClass" /> class.
		/// </summary>
		/// <param name="eventAggregator">The event aggregator.</param>
		/// <param name="dialogManager">The dialog manager.</param>
		/// <param name="globalReader">The global reader.</param>
		/// <param name="applicationSettings">The application settings.</param>
		/// <param name="interfaceName">Name of the interface.</param>
		/// <param name="linuxInterfaceType">Type of the linux interface.</param>
		public LinuxConfigurationClass(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader, ApplicationSettings applicationSettings,
			string interfaceName, EnumInterfaceType linuxInterfaceType)
		{
			_eventAggregator = eventAggregator;
			// Registers this instance for UI-thread delivery on the same aggregator that later
			// carries its status messages.
			_eventAggregator.SubscribeOnUIThread(this);

			_dialogManager = dialogManager;

			GlobalReader = globalReader;
			ApplicationSettings = applicationSettings;

			// Assigned through the backing fields, so no PropertyChanged is raised while the
			// object is being built.
			_interfaceName = interfaceName;
			_interfaceType = linuxInterfaceType;
		}

		#endregion Constructor

		#region GetSet Configuration

		#region General Configuration

		/// <summary>
		/// Loads the GetConfig reply and copies Hostname and eth0's IPv4 KeepAliveTime into a new
		/// general model. A reply with Hostname alpha and Network/eth0/IPv4/KeepAliveTime 30 gives
		/// Hostname alpha, KeepAliveTime 30 and HasETH0 true. Without the eth0 IPv4 element,
		/// KeepAliveTime stays unset and HasETH0 is false. Returns false and the exception text
		/// when loading fails.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseGeneralConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			// Stays false unless the eth0 IPv4 element is present; this controls whether the next
			// general write includes the KeepAliveTime block.
			var hasETH0 = false;
			var linuxConfigurationGeneral = new LinuxConfigurationGeneralClass();

			using (var dataMemoryStream = new MemoryStream(data))
			{
				try
				{
					var xmlDocument = new XmlDocument();
					// Throws for malformed or empty XML; the catch below turns that into a false
					// result with the exception message.
					xmlDocument.Load(dataMemoryStream);

					// SelectSingleNode with a bare name returns the first child element of that
					// name, and ?. turns a missing level into null instead of an exception.
					var xmlNodeHostname = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Hostname");
					if (xmlNodeHostname != null)
					{
						linuxConfigurationGeneral.Hostname = xmlNodeHostname.InnerText;
					}

					var xmlNodeNetworkIPv4 = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode("eth0")?.SelectSingleNode("IPv4");
					if (xmlNodeNetworkIPv4 != null)
					{
						// TryParse leaves keepAliveTime at 0 when the element is missing or is not
						// a uint, so "abc", "-5" and an absent element all store 0 rather than
						// null.
						uint.TryParse(xmlNodeNetworkIPv4.SelectSingleNode("KeepAliveTime")?.InnerText, out var keepAliveTime);
						linuxConfigurationGeneral.KeepAliveTime = keepAliveTime;

						// Set even when KeepAliveTime itself is missing; only the IPv4 element
						// decides.
						hasETH0 = true;
					}
				}
				catch (Exception exception)
				{
					// A failed load leaves the model empty and hasETH0 false; both are still
					// assigned below.
					parsingSuccessful = false;
					errorMessage = exception.Message;
				}
			}

			// Assigned after the using block, so a failed parse still replaces the previous values
			// with empty defaults instead of leaving stale data on the view.
			HasETH0 = hasETH0;
			LinuxConfigurationGeneral = linuxConfigurationGeneral;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the general configuration.
		/// </summary>
		public async void GetGeneralConfiguration()
		{
			// IsBusy brackets the awaited read so the view can show progress. The method is async
			// void so that a view action can call it without awaiting.
			IsBusy = true;

			await GetGeneralConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Requests Hostname and eth0 with GetConfig, then turns the reply into a model, a status
		/// message and the get glow.
		/// </summary>
		private async Task GetGeneralConfigurationTask()
		{
			// Empty elements in the request name the parts to read; here eth0 is fixed rather than
			// taken from InterfaceName.
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Hostname />\r\n" +
				"\t<Network>\r\n" +
				"\t\t<eth0 />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			// Cases are tried top to bottom, and the first match wins. With no reader error, no
			// timeout, flag g0_NoError and 120 bytes, the first case parses. The same result with
			// null or zero-length ResultData hits the NoData case, another flag hits the third
			// case, Timeout true hits the fourth, and any other reader error code reaches default.
			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					// Parsing updates HasETH0 and LinuxConfigurationGeneral before the message is
					// published, so the view already holds the new values.
					var (parsingSuccessful, errorMessage) = ParseGeneralConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetGeneralConfigurationGlowState = GlowState.OK;
					}
					else
					{
						// The parser's exception text is shown as it is in the error message.
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetGeneralConfigurationGlowState = GlowState.Error;
					}

					break;
				// ResultData?.Length is an int?, and > 0 never matches null, so a missing or empty
				// reply lands here.
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetGeneralConfigurationGlowState = GlowState.Error;

					break;
				// Reached for any other result flag while the reader reported no error and no
				// timeout; TranslateResultFlag supplies the text.
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetGeneralConfigurationGlowState = GlowState.Error;

					break;
				// A timeout is only distinguished when the reader error code is g0_NoError; a
				// timeout with another code falls through to default.
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetGeneralConfigurationGlowState = GlowState.Error;

					break;
				default:

					// Handles every remaining reader error code, which TranslateReaderErrorCode
					// turns into text.
					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetGeneralConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Sets the general configuration.
		/// </summary>
		public async void SetGeneralConfiguration()
		{
			IsBusy = true;

			// Writes first, then reads back, so the model and HasETH0 reflect the device after the
			// change rather than what was entered.
			await SetGeneralConfigurationTask();

			await GetGeneralConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Serializes the general model with App.XmlWriterSettingsReader and sends it with
		/// SetConfig; the reply is judged on error code, timeout and flag only.
		/// </summary>
		private async Task SetGeneralConfigurationTask()
		{
			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					// The ?. lets a model that was never read produce a null Hostname value
					// instead of throwing.
					await xmlWriter.WriteElementStringAsync(null, "Hostname", null, _linuxConfigurationGeneral?.Hostname);
					// The Network/eth0/IPv4 block is written only when the last read saw it, so a
					// device without eth0 receives just the Hostname.
					if (HasETH0)
					{
						await xmlWriter.WriteStartElementAsync(null, "Network", null);
						await xmlWriter.WriteStartElementAsync(null, "eth0", null);
						await xmlWriter.WriteStartElementAsync(null, "IPv4", null);
						await xmlWriter.WriteElementStringAsync(null, "KeepAliveTime", null, _linuxConfigurationGeneral?.KeepAliveTime?.ToString());
						// These three end calls close IPv4, eth0 and Network. Their count must
						// match the three starts above, or the document ends in the wrong element.
						await xmlWriter.WriteEndElementAsync();
						await xmlWriter.WriteEndElementAsync();
						await xmlWriter.WriteEndElementAsync();
					}
					// Closes RRU4Configuration; WriteEndDocument then closes anything still open.
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					// Flushing before the using block ends makes sure the memory stream holds the
					// full document, because ToArray below runs after the writer is disposed.
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				// ToArray copies the stream's contents into a new array that outlives the disposed
				// stream.
				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			// The switch has no data length element, because a write reply is judged only on error
			// code, timeout and result flag.
			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetGeneralConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetGeneralConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetGeneralConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetGeneralConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		#endregion General Configuration

		#region IPv4 Configuration

		#region ETH

		/// <summary>
		/// Gets the ETH status.
		/// </summary>
		public async void GetETHStatus()
		{
			IsBusy = true;

			await GetETHStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Reads the interface's IPv4 address with GetInterfaceStatus. On every path a new status
		/// object is assigned at the end, and it is empty if the request or the parse failed.
		/// </summary>
		private async Task GetETHStatusTask()
		{
			var linuxConfigurationIPv4Status = new LinuxConfigurationIPv4StatusClass();

			// InterfaceName is concatenated into the tag as it is, so eth0 produces <eth0 />
			// inside Network.
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							// A malformed reply throws here and is reported through the catch with
							// the exception message.
							xmlDocument.Load(dataMemoryStream);

							// Missing RRU4Configuration, Network or interface elements give null,
							// and the ?. below then leaves IPAddress null without an exception.
							var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);

							linuxConfigurationIPv4Status.IPAddress = nodeRRU4Configuration?.SelectSingleNode("IPv4")?.SelectSingleNode("IPAddress")?.InnerText;

							// Published as success whether or not an address was found; only a
							// load failure reports Error.
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

							GetETHStatusGlowState = GlowState.OK;
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetETHStatusGlowState = GlowState.Error;
						}
					}
					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetETHStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetETHStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetETHStatusGlowState = GlowState.Error;
					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetETHStatusGlowState = GlowState.Error;

					break;
			}

			// Assigned after the switch, so NoData, flag, timeout and reader errors also clear the
			// previous address from the view.
			LinuxConfigurationIPv4Status = linuxConfigurationIPv4Status;
		}

		#endregion ETH

		#region WLAN

		/// <summary>
		/// Gets the WLAN status.
		/// </summary>
		public async void GetWLANStatus()
		{
			IsBusy = true;

			await GetWLANStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Reads the WLAN status. Unlike the other status reads, it asks with a Status attribute on
		/// the interface element.
		/// </summary>
		private async Task GetWLANStatusTask()
		{
			var linuxConfigurationWiFiStatus = new LinuxConfigurationWiFiStatusClass();

			// Interpolating the bool gives its ToString text, so for wlan0 the interface line
			// reads <wlan0 Status="True" />.
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				$"\t\t<{InterfaceName} Status=\"{true}\" />\r\n" +
				"\t</Network>\r\n" +
				"</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							xmlDocument.Load(dataMemoryStream);

							var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
							// Fields are filled only when the interface element exists; otherwise
							// the status stays empty, but the read still counts as successful.
							if (nodeRRU4Configuration != null)
							{
								linuxConfigurationWiFiStatus.Status = nodeRRU4Configuration.SelectSingleNode("Status")?.InnerText;
								linuxConfigurationWiFiStatus.IPAddress = nodeRRU4Configuration.SelectSingleNode("IPv4")?.SelectSingleNode("IPAddress")?.InnerText;
								// SelectSingleNode returns the first AccessPoint, so SSID, MAC,
								// Frequency and Quality all come from that one entry.
								linuxConfigurationWiFiStatus.SSID = nodeRRU4Configuration.SelectSingleNode("AccessPoints")?.SelectSingleNode("AccessPoint")?.SelectSingleNode("SSID")?.InnerText;
								linuxConfigurationWiFiStatus.MAC = nodeRRU4Configuration.SelectSingleNode("AccessPoints")?.SelectSingleNode("AccessPoint")?.SelectSingleNode("MAC")?.InnerText;

								// A frequency of 0 means the value is missing or not an integer:
								// "2412" gives 2412, while "2.4" or an absent element gives 0.
								int.TryParse(nodeRRU4Configuration.SelectSingleNode("AccessPoints")?.SelectSingleNode("AccessPoint")?.SelectSingleNode("Frequency")?.InnerText, out var frequency);
								linuxConfigurationWiFiStatus.Frequency = frequency;

								int.TryParse(nodeRRU4Configuration.SelectSingleNode("AccessPoints")?.SelectSingleNode("AccessPoint")?.SelectSingleNode("Quality")?.InnerText, out var quality);
								linuxConfigurationWiFiStatus.Quality = quality;

								// bool.TryParse accepts True or false in any letter case; "1",
								// "yes" or a missing element give false.
								bool.TryParse(nodeRRU4Configuration.SelectSingleNode("IsOnline")?.InnerText, out var isOnline);
								linuxConfigurationWiFiStatus.IsOnline = isOnline;
							}

							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

							GetWLANStatusGlowState = GlowState.OK;
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetWLANStatusGlowState = GlowState.Error;
						}
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetWLANStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetWLANStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetWLANStatusGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetWLANStatusGlowState = GlowState.Error;

					break;
			}

			// Assigned on every path, so a failed read shows an empty status rather than old
			// values.
			LinuxConfigurationWiFiStatus = linuxConfigurationWiFiStatus;
		}

		#endregion WLAN

		#endregion IPv4 Configuration

		#region IPv6 Configuration

		/// <summary>
		/// Reads DHCP, IPAddress, SubnetMask and Gateway from Network/&lt;InterfaceName&gt;/IPv4
		/// into a new IPv4 model. The address strings are copied as the reply's text. A missing
		/// IPv4 element leaves the model's defaults and still counts as a successful parse.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseIPv4ConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			var linuxConfigurationIPv4 = new LinuxConfigurationIPv4Class();

			try
			{
				// The using declaration disposes the stream when the try block ends, including
				// when Load throws.
				using var dataMemoryStream = new MemoryStream(data);
				var xmlDocument = new XmlDocument();
				xmlDocument.Load(dataMemoryStream);

				var xmlNodeNetwork = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName)?.SelectSingleNode("IPv4");
				if (xmlNodeNetwork != null)
				{
					// DHCP becomes false for a missing element or for any text other than true or
					// false in some letter case.
					bool.TryParse(xmlNodeNetwork.SelectSingleNode("DHCP")?.InnerText, out var dhcp);
					linuxConfigurationIPv4.DHCP = dhcp;
					// Address, mask and gateway are kept as the reply's text; no format check is
					// done here.
					linuxConfigurationIPv4.IPAddressAsString = xmlNodeNetwork.SelectSingleNode("IPAddress")?.InnerText;
					linuxConfigurationIPv4.SubnetMaskAsString = xmlNodeNetwork.SelectSingleNode("SubnetMask")?.InnerText;
					linuxConfigurationIPv4.GatewayAsString = xmlNodeNetwork.SelectSingleNode("Gateway")?.InnerText;
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				errorMessage = exception.Message;
			}

			// Assigned on success and failure alike, so a failed parse shows empty settings.
			LinuxConfigurationIPv4 = linuxConfigurationIPv4;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the IPv4 configuration.
		/// </summary>
		public async void GetIPv4Configuration()
		{
			IsBusy = true;

			await GetIPv4ConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the IPv4 configuration.
		/// </summary>
		public async void SetIPv4Configuration()
		{
			// Starts as Yes, so connections other than Ethernet go straight to the write.
			var result = MessageBoxResult.Yes;
			// Over an Ethernet connection the user must confirm the warning first; any answer
			// other than Yes returns without sending or reading anything.
			if (ApplicationSettings.ConnectionType == EnumConnectionType.Ethernet)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LinuxModuleConfigurationChangeWarning, Resources.Continue + "?", MessageBoxImage.Question, MessageBoxButton.YesNo);
				result = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);
			}

			if (result == MessageBoxResult.Yes)
			{
				IsBusy = true;

				// IsBusy is raised only after the dialog, so the view is not marked busy while the
				// question is open.
				await SetIPv4ConfigurationTask();

				// Read back after the write, so the model shows the values the device now reports.
				await GetIPv4ConfigurationTask();

				IsBusy = false;
			}
		}

		/// <summary>
		/// Requests the whole interface with GetConfig. The same request body is also sent by the
		/// IPv6, WLAN, GSM, Bluetooth, USB and MPI reads, and each of them parses its own part of
		/// the reply.
		/// </summary>
		private async Task GetIPv4ConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					// The parser assigns LinuxConfigurationIPv4 before it returns, whatever the
					// outcome.
					var (parsingSuccessful, errorMessage) = ParseIPv4ConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetIPv4ConfigurationGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetIPv4ConfigurationGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetIPv4ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetIPv4ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetIPv4ConfigurationGlowState = GlowState.Error;
					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetIPv4ConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Sends DHCP, IPAddress, SubnetMask and Gateway under Network/&lt;InterfaceName&gt;/IPv4
		/// with SetConfig.
		/// </summary>
		private async Task SetIPv4ConfigurationTask()
		{
			// With no IPv4 configuration read yet there is nothing to send: the set glow turns
			// Error, and no request or message goes out.
			if (_linuxConfigurationIPv4 == null)
			{
				SetIPv4ConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteStartElementAsync(null, "IPv4", null);
					// LinuxConfigurationIPv4 is known to be loaded here, because the write is
					// skipped above when it is null.
					await xmlWriter.WriteElementStringAsync(null, "DHCP", null, _linuxConfigurationIPv4.DHCP.ToString());
					// Address, mask and gateway are written as the strings the model holds, the
					// same form in which the parser stored them.
					await xmlWriter.WriteElementStringAsync(null, "IPAddress", null, _linuxConfigurationIPv4.IPAddressAsString);
					await xmlWriter.WriteElementStringAsync(null, "SubnetMask", null, _linuxConfigurationIPv4.SubnetMaskAsString);
					await xmlWriter.WriteElementStringAsync(null, "Gateway", null, _linuxConfigurationIPv4.GatewayAsString);
					// These four end calls close IPv4, the interface element, Network and
					// RRU4Configuration, in that order.
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			// The bytes go out with SetConfig; the read-back in SetIPv4Configuration follows
			// whatever this returns.
			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetIPv4ConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetIPv4ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetIPv4ConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetIPv4ConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Reads DHCP, IPAddress, SubnetPrefixLength and Gateway from
		/// Network/&lt;InterfaceName&gt;/IPv6 into a new IPv6 model. Failures are handled as in the
		/// IPv4 parser.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseIPv6ConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			var linuxConfigurationIPv6 = new LinuxConfigurationIPv6Class();

			try
			{
				using var dataMemoryStream = new MemoryStream(data);

				var xmlDocument = new XmlDocument();
				xmlDocument.Load(dataMemoryStream);

				var xmlNode = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName)?.SelectSingleNode("IPv6");
				if (xmlNode != null)
				{
					bool.TryParse(xmlNode.SelectSingleNode("DHCP")?.InnerText, out var dhcp);
					linuxConfigurationIPv6.DHCP = dhcp;
					linuxConfigurationIPv6.IPAddressAsString = xmlNode.SelectSingleNode("IPAddress")?.InnerText;
					// The prefix length is parsed as a byte: "64" gives 64, while "300", "-1" or a
					// missing element give 0.
					byte.TryParse(xmlNode.SelectSingleNode("SubnetPrefixLength")?.InnerText, out var subnetPrefixLength);
					linuxConfigurationIPv6.SubnetPrefixLength = subnetPrefixLength;
					linuxConfigurationIPv6.GatewayAsString = xmlNode.SelectSingleNode("Gateway")?.InnerText;
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				errorMessage = exception.Message;
			}

			LinuxConfigurationIPv6 = linuxConfigurationIPv6;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the IPv6 configuration.
		/// </summary>
		public async void GetIPv6Configuration()
		{
			IsBusy = true;

			await GetIPv6ConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the IPv6 configuration.
		/// </summary>
		public async void SetIPv6Configuration()
		{
			// Starts as Yes; as for IPv4, only Ethernet connections are asked to confirm.
			var result = MessageBoxResult.Yes;
			if (ApplicationSettings.ConnectionType == EnumConnectionType.Ethernet)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LinuxModuleConfigurationChangeWarning, Resources.Continue + "?", MessageBoxImage.Question, MessageBoxButton.YesNo);
				result = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);
			}

			if (result == MessageBoxResult.Yes)
			{
				IsBusy = true;

				await SetIPv6ConfigurationTask();

				await GetIPv6ConfigurationTask();

				IsBusy = false;
			}
		}

		/// <summary>
		/// Sends the same request as the IPv4 read; this method only reads the IPv6 part of the
		/// reply.
		/// </summary>
		private async Task GetIPv6ConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					var (parsingSuccessful, errorMessage) = ParseIPv6ConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetIPv6ConfigurationGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetIPv6ConfigurationGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetIPv6ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetIPv6ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetIPv6ConfigurationGlowState = GlowState.Error;
					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetIPv6ConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Sends the IPv6 address, prefix length and gateway with SetConfig; nothing is sent while
		/// the model is null.
		/// </summary>
		private async Task SetIPv6ConfigurationTask()
		{
			if (_linuxConfigurationIPv6 == null)
			{
				SetIPv6ConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteStartElementAsync(null, "IPv6", null);
					await xmlWriter.WriteElementStringAsync(null, "IPAddress", null, _linuxConfigurationIPv6.IPAddressAsString);
					// GetValueOrDefault turns a null prefix into 0, so null is sent as "0" and 64
					// as "64".
					await xmlWriter.WriteElementStringAsync(null, "SubnetPrefixLength", null, _linuxConfigurationIPv6.SubnetPrefixLength.GetValueOrDefault().ToString());
					await xmlWriter.WriteElementStringAsync(null, "Gateway", null, _linuxConfigurationIPv6.GatewayAsString);
					// These four end calls close IPv6, the interface, Network and the root.
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetIPv6ConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetIPv6ConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetIPv6ConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetIPv6ConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		#endregion IPv6 Configuration

		#region WLAN Configuration

		/// <summary>
		/// Gets or sets the linux configuration WiFi.
		/// </summary>
		/// <value>The linux configuration WiFi.</value>
		public LinuxConfigurationWiFiClass LinuxConfigurationWiFi
		{
			get => _linuxConfigurationWiFi;
			set
			{
				// Kept so the handler can be detached from the old object after Set has
				// overwritten the field.
				var oldvalue = _linuxConfigurationWiFi;
				// Set returns true only when a different object is assigned; assigning the same
				// instance again skips the resubscription and the notifications.
				if (Set(ref _linuxConfigurationWiFi, value))
				{
					if (oldvalue != null)
					{
						// Detaching stops a replaced WiFi object from still triggering this
						// instance's Can notifications.
						oldvalue.PropertyChanged -= LinuxConfigurationWiFi_PropertyChanged;
					}

					if (_linuxConfigurationWiFi != null)
					{
						// Attached so that a change of the selected access point refreshes the
						// four Can properties.
						_linuxConfigurationWiFi.PropertyChanged += LinuxConfigurationWiFi_PropertyChanged;
					}

					// A new object brings a new list and selection, so all four Can properties are
					// evaluated again.
					NotifyOfPropertyChange(() => CanWLANAccessPointUp);
					NotifyOfPropertyChange(() => CanWLANAccessPointDown);

					NotifyOfPropertyChange(() => CanEditWLANAccessPoint);
					NotifyOfPropertyChange(() => CanDeleteWLANAccessPoint);
				}
			}
		}

		private void LinuxConfigurationWiFi_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Matches on the raised property name, so only a change of the selected access point
			// triggers the refresh; changes raised under other names, such as AccessPoints, are
			// ignored.
			if (e.PropertyName == "AccessPoint")
			{
				NotifyOfPropertyChange(() => CanWLANAccessPointUp);
				NotifyOfPropertyChange(() => CanWLANAccessPointDown);

				NotifyOfPropertyChange(() => CanEditWLANAccessPoint);
				NotifyOfPropertyChange(() => CanDeleteWLANAccessPoint);
			}
		}

		/// <summary>
		/// Gets or sets the linux configuration WiFi status.
		/// </summary>
		/// <value>The linux configuration WiFi status.</value>
		[XmlIgnore]
		public LinuxConfigurationWiFiStatusClass LinuxConfigurationWiFiStatus
		{
			get => _linuxConfigurationWiFiStatus;
			set => Set(ref _linuxConfigurationWiFiStatus, value);
		}

		/// <summary>
		/// Adds the WLAN access point.
		/// </summary>
		public async void AddWLANAccessPoint()
		{
			// Add, Edit and Delete share AddEditDeleteWLANAccessPoint; the enum decides what the
			// dialog receives and how its confirmation changes the list.
			await AddEditDeleteWLANAccessPoint(EnumAddEditDelete.Add);
		}

		/// <summary>
		/// Edits the WLAN access point.
		/// </summary>
		public async void EditWLANAccessPoint()
		{
			await AddEditDeleteWLANAccessPoint(EnumAddEditDelete.Edit);
		}

		/// <summary>
		/// Deletes the WLAN access point.
		/// </summary>
		public async void DeleteWLANAccessPoint()
		{
			await AddEditDeleteWLANAccessPoint(EnumAddEditDelete.Delete);
		}

		/// <summary>
		/// Reads the whole interface with GetConfig and parses its WLAN part; the outcome is
		/// handled as in the other configuration reads.
		/// </summary>
		private async Task GetWLANConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					// The parser assigns LinuxConfigurationWiFi through its setter, which also
					// refreshes the access point buttons.
					var (parsingSuccessful, errorMessage) = ParseWLANConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetWLANConfigurationGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetWLANConfigurationGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetWLANConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetWLANConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetWLANConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetWLANConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Builds a new WiFi model from Network/&lt;InterfaceName&gt;, reading General/AutoStart
		/// and each AccessPoint's SSID and Password in document order. A reply with two AccessPoint
		/// entries gives a two-item list in the same order.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseWLANConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			var linuxConfigurationWiFi = new LinuxConfigurationWiFiClass();

			try
			{
				using var dataMemoryStream = new MemoryStream(data);
				var xmlDocument = new XmlDocument();
				xmlDocument.Load(dataMemoryStream);

				var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
				if (nodeRRU4Configuration != null)
				{
					// General is optional; without it, AutoStart keeps the model's default.
					var nodeGeneral = nodeRRU4Configuration.SelectSingleNode("General");
					if (nodeGeneral != null)
					{
						bool.TryParse(nodeGeneral.SelectSingleNode("AutoStart")?.InnerText, out var autoStart);
						linuxConfigurationWiFi.AutoStart = autoStart;
					}

					// SelectNodes returns every AccessPoint child in document order; the result is
					// null only when AccessPoints itself is missing.
					var nodesAccessPoint = nodeRRU4Configuration.SelectSingleNode("AccessPoints")?.SelectNodes("AccessPoint");
					if (nodesAccessPoint != null)
					{
						// A fresh BindableCollection, so the view receives change notifications
						// for later adds, removes and moves.
						var bindableCollectionAccessPoint = new BindableCollection<LinuxConfigurationWiFiAccessPointClass>();

						foreach (XmlNode nodeAccessPoint in nodesAccessPoint)
						{
							var linuxConfigurationWiFiAccessPoint = new LinuxConfigurationWiFiAccessPointClass { SSID = nodeAccessPoint.SelectSingleNode("SSID")?.InnerText };

							// Remove encapsulating quotes from the password
							var password = nodeAccessPoint.SelectSingleNode("Password")?.InnerText;
							// A missing Password element leaves the access point's password unset
							// rather than empty.
							if (password != null)
							{
								// Quotes are removed only when they are present at both ends. A
								// value wrapped in quotes, such as "secret", becomes secret, and a
								// value with only a leading quote stays as it is. Because Trim
								// drops every leading and trailing quote, a value that is a single
								// quote character becomes an empty string.
								if (password.StartsWith("\"") && password.EndsWith("\""))
								{
									linuxConfigurationWiFiAccessPoint.Password = password.Trim('"');
								}
								else
								{
									linuxConfigurationWiFiAccessPoint.Password = password;
								}
							}

							bindableCollectionAccessPoint.Add(linuxConfigurationWiFiAccessPoint);
						}

						// Assigned only when AccessPoints existed in the reply; otherwise the list
						// is whatever a new WiFi model starts with.
						linuxConfigurationWiFi.AccessPoints = bindableCollectionAccessPoint;
					}
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				errorMessage = exception.Message;
			}

			// Going through the property setter moves the PropertyChanged subscription to this new
			// object and refreshes the Can properties.
			LinuxConfigurationWiFi = linuxConfigurationWiFi;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the WLAN configuration.
		/// </summary>
		public async void GetWLANConfiguration()
		{
			IsBusy = true;

			await GetWLANConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the WLAN configuration.
		/// </summary>
		public async void SetWLANConfiguration()
		{
			IsBusy = true;

			await SetWLANConfigurationTask();

			// The read-back replaces LinuxConfigurationWiFi with a new object built by the parser,
			// which does not set a selection, so the previously selected access point is no longer
			// held.
			await GetWLANConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Writes AutoStart and every access point in list order. Nothing is written until the
		/// WLAN configuration has been read, so that the WiFi object and its list exist.
		/// </summary>
		private async Task SetWLANConfigurationTask()
		{
			// Sets the glow to Error without sending a request when no WLAN configuration has been
			// read.
			if (_linuxConfigurationWiFi == null)
			{
				SetWLANConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteStartElementAsync(null, "General", null);
					// AutoStart is written through ToString, so true goes out as True, which
					// bool.TryParse in the parser reads back.
					await xmlWriter.WriteElementStringAsync(null, "AutoStart", null, _linuxConfigurationWiFi.AutoStart.ToString());
					await xmlWriter.WriteEndElementAsync();

					await xmlWriter.WriteStartElementAsync(null, "AccessPoints", null);
					foreach (var accessPoint in _linuxConfigurationWiFi.AccessPoints)
					{
						await xmlWriter.WriteStartElementAsync(null, "AccessPoint", null);
						await xmlWriter.WriteElementStringAsync(null, "SSID", null, accessPoint.SSID);
						// The password is wrapped in quotes, the reverse of the stripping in the
						// parser: secret is sent as "secret", and a null password becomes two
						// quotes with nothing between them.
						await xmlWriter.WriteElementStringAsync(null, "Password", null, "\"" + accessPoint.Password + "\"");
						await xmlWriter.WriteEndElementAsync();
					}
					// Closes AccessPoints; the next three end calls close the interface, Network
					// and RRU4Configuration.
					await xmlWriter.WriteEndElementAsync();

					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetWLANConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetWLANConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetWLANConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetWLANConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Switches the WLAN interface on or off with SetInterfaceStatus; the on argument decides
		/// which glow reports the result.
		/// </summary>
		private async Task SetWLANOnOffTask(bool on)
		{
			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteAttributeStringAsync(null, "On", null, on.ToString());
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			// The request sent is the literal text assigned here; for wlan0 with on set to true,
			// it holds <wlan0 On="True" /> inside Network.
			parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				$"\t\t<{InterfaceName} On=\"{on}\" />\r\n" +
				"\t</Network>\r\n" +
				"</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					// The on flag selects which of the two glows shows the outcome; the other
					// keeps its previous state.
					if (on)
					{
						SetWLANOnGlowState = GlowState.OK;
					}
					else
					{
						SetWLANOffGlowState = GlowState.OK;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					if (on)
					{
						SetWLANOnGlowState = GlowState.Error;
					}
					else
					{
						SetWLANOffGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					if (on)
					{
						SetWLANOnGlowState = GlowState.Error;
					}
					else
					{
						SetWLANOffGlowState = GlowState.Error;
					}

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					if (on)
					{
						SetWLANOnGlowState = GlowState.Error;
					}
					else
					{
						SetWLANOffGlowState = GlowState.Error;
					}

					break;
			}
		}

		/// <summary>
		/// Prepares an access point for the editor dialog according to the operation and shows the
		/// dialog. Only when the dialog is confirmed does it apply the change to the list and mark
		/// the WLAN write glow as Hint.
		/// </summary>
		private async Task AddEditDeleteWLANAccessPoint(EnumAddEditDelete addEditDelete)
		{
			// Add starts from a new empty access point. Edit passes the result of Copy() on the
			// selection, and the list slot receives that object only after confirmation. Delete
			// passes the selected object itself, so Remove can find it.
			var accessPoint = addEditDelete switch
			{
				EnumAddEditDelete.Add => new LinuxConfigurationWiFiAccessPointClass(),
				EnumAddEditDelete.Edit => _linuxConfigurationWiFi?.AccessPoint?.Copy(),
				EnumAddEditDelete.Delete => _linuxConfigurationWiFi?.AccessPoint,
				_ => throw new ArgumentOutOfRangeException(nameof(addEditDelete), addEditDelete, null)
			};

			// Null for Edit or Delete when nothing is selected or no WLAN configuration was read;
			// in that case no dialog opens.
			if (accessPoint != null)
			{
				var windowAddEditAccessPointViewModel = new WindowAddEditAccessPointViewModel(ApplicationSettings, _interfaceName, accessPoint, addEditDelete);
				// A dialog that is cancelled leaves the list, the selection and the glow
				// unchanged.
				if (await _dialogManager.ShowDialogAsync(windowAddEditAccessPointViewModel, null, true))
				{
					switch (addEditDelete)
					{
						case EnumAddEditDelete.Add:
							// A new access point is appended at the end of the list, so it is sent
							// last unless it is moved.
							_linuxConfigurationWiFi?.AccessPoints?.Add(accessPoint);

							break;
						case EnumAddEditDelete.Edit:
							if (_linuxConfigurationWiFi?.AccessPoint != null)
							{
								// The edited object takes the selected item's slot, so its
								// position in the list and in the sent order is kept; for [A, B,
								// C] with B selected, index 1 is replaced.
								_linuxConfigurationWiFi.AccessPoints[_linuxConfigurationWiFi.AccessPoints.IndexOf(_linuxConfigurationWiFi.AccessPoint)] = accessPoint;
								// Selecting the new object raises the AccessPoint change that
								// refreshes the Can properties.
								_linuxConfigurationWiFi.AccessPoint = accessPoint;
							}

							break;
						case EnumAddEditDelete.Delete:

							// Remove matches the object passed to the dialog, which is the
							// selected one. The selection is then cleared, which turns off edit,
							// delete and move.
							_linuxConfigurationWiFi?.AccessPoints?.Remove(accessPoint);
							if (_linuxConfigurationWiFi != null)
							{
								_linuxConfigurationWiFi.AccessPoint = null;
							}

							break;
						default:
							throw new ArgumentOutOfRangeException(nameof(addEditDelete), addEditDelete, null);
					}

					// Hint marks that the list now differs from what the device holds, until
					// SetWLANConfiguration sends it.
					SetWLANConfigurationGlowState = GlowState.Hint;
				}
			}
		}

		/// <summary>
		/// Determines whether this instance [can WLAN access point up].
		/// </summary>
		/// <returns><c>true</c> if this instance [can WLAN access point up]; otherwise, <c>false</c>.</returns>
		public bool CanWLANAccessPointUp => _linuxConfigurationWiFi?.AccessPoint != null && _linuxConfigurationWiFi.AccessPoints?.IndexOf(_linuxConfigurationWiFi.AccessPoint) > 0;

		/// <summary>
		/// Moves the selected access point up.
		/// </summary>
		public void WLANAccessPointUp()
		{
			// Moves the selection one step toward the front. For [A, B, C] with B selected, index
			// 1 and newIndex 0 give Move(1, 0), and the list becomes [B, A, C].
			if (_linuxConfigurationWiFi?.AccessPoint != null)
			{
				var index = _linuxConfigurationWiFi.AccessPoints?.IndexOf(_linuxConfigurationWiFi.AccessPoint);
				var newIndex = index - 1;
				// index is an int?, and index > 0 is false for null and for 0, so a missing list
				// or the first item does nothing.
				if (index > 0)
				{
					// Move keeps the same object, so the selection stays on it and the AccessPoint
					// handler does not fire.
					_linuxConfigurationWiFi.AccessPoints?.Move(index.GetValueOrDefault(), newIndex.GetValueOrDefault());
					SetWLANConfigurationGlowState = GlowState.Hint;
					// Notified here because the move changes the selection's position without
					// changing AccessPoint, which is the only property the handler watches.
					NotifyOfPropertyChange(() => CanWLANAccessPointUp);
					NotifyOfPropertyChange(() => CanWLANAccessPointDown);
				}
			}
		}

		/// <summary>
		/// Determines whether this instance [can WLAN access point down].
		/// </summary>
		/// <returns><c>true</c> if this instance [can WLAN access point down]; otherwise, <c>false</c>.</returns>
		public bool CanWLANAccessPointDown => _linuxConfigurationWiFi?.AccessPoint != null && _linuxConfigurationWiFi.AccessPoints?.IndexOf(_linuxConfigurationWiFi.AccessPoint) >= 0 && _linuxConfigurationWiFi.AccessPoints?.IndexOf(_linuxConfigurationWiFi.AccessPoint) < _linuxConfigurationWiFi.AccessPoints?.Count - 1;

		/// <summary>
		/// Moves the selected access point down.
		/// </summary>
		public void WLANAccessPointDown()
		{
			// Moves the selection one step toward the end. For [A, B, C] with B selected, Move(1,
			// 2) gives [A, C, B]. With C selected, index 2 is not below Count - 1 = 2, so nothing
			// happens.
			if (_linuxConfigurationWiFi?.AccessPoint != null)
			{
				var index = _linuxConfigurationWiFi.AccessPoints?.IndexOf(_linuxConfigurationWiFi.AccessPoint);
				var newIndex = index + 1;
				// Both comparisons are false when index or Count is null, because a lifted
				// comparison with null yields false.
				if (index >= 0 && index < _linuxConfigurationWiFi.AccessPoints?.Count - 1)
				{
					_linuxConfigurationWiFi.AccessPoints?.Move(index.GetValueOrDefault(), newIndex.GetValueOrDefault());
					// Set to Hint, as for the other list edits, until the list is written.
					SetWLANConfigurationGlowState = GlowState.Hint;
					NotifyOfPropertyChange(() => CanWLANAccessPointUp);
					NotifyOfPropertyChange(() => CanWLANAccessPointDown);
				}
			}
		}

		/// <summary>
		/// Sets the WLAN on.
		/// </summary>
		public async void SetWLANOn()
		{
			IsBusy = true;

			await SetWLANOnOffTask(true);

			// The status read follows the switch, so Status and IsOnline show the interface's
			// state afterwards.
			await GetWLANStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the WLAN off.
		/// </summary>
		public async void SetWLANOff()
		{
			IsBusy = true;

			await SetWLANOnOffTask(false);

			await GetWLANStatusTask();

			IsBusy = false;
		}

		#endregion WLAN Configuration

		#region GSM Configuration

		/// <summary>
		/// Gets or sets the linux configuration GSM.
		/// </summary>
		/// <value>The linux configuration GSM.</value>
		public LinuxConfigurationGSMClass LinuxConfigurationGSM
		{
			get => _linuxConfigurationGSM;
			set => Set(ref _linuxConfigurationGSM, value);
		}

		/// <summary>
		/// Gets or sets the linux configuration GSM status.
		/// </summary>
		/// <value>The linux configuration GSM status.</value>
		[XmlIgnore]
		public LinuxConfigurationGSMStatusClass LinuxConfigurationGSMStatus
		{
			get => _linuxConfigurationGSMStatus;
			set => Set(ref _linuxConfigurationGSMStatus, value);
		}

		/// <summary>
		/// Gets the GSM status.
		/// </summary>
		public async void GetGSMStatus()
		{
			IsBusy = true;

			await GetGSMStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the GSM on.
		/// </summary>
		public async void SetGSMOn()
		{
			IsBusy = true;

			await SetGSMOnOffTask(true);

			await GetGSMStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the GSM off.
		/// </summary>
		public async void SetGSMOff()
		{
			IsBusy = true;

			await SetGSMOnOffTask(false);

			await GetGSMStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Reads the modem status, identity and serving cell with GetInterfaceStatus. Every field
		/// is looked up with ?., so missing elements leave nulls or zeros instead of failing.
		/// </summary>
		private async Task GetGSMStatusTask()
		{
			var linuxConfigurationGSMStatusClass = new LinuxConfigurationGSMStatusClass();

			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							xmlDocument.Load(dataMemoryStream);

							var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);

							linuxConfigurationGSMStatusClass.Status = nodeRRU4Configuration?.SelectSingleNode("Status")?.InnerText;
							linuxConfigurationGSMStatusClass.Operator = nodeRRU4Configuration?.SelectSingleNode("Operator")?.InnerText;
							linuxConfigurationGSMStatusClass.FirmwareVersion = nodeRRU4Configuration?.SelectSingleNode("FirmwareVersion")?.InnerText;
							linuxConfigurationGSMStatusClass.IMEI = nodeRRU4Configuration?.SelectSingleNode("IMEI")?.InnerText;
							linuxConfigurationGSMStatusClass.ICCID = nodeRRU4Configuration?.SelectSingleNode("ICCID")?.InnerText;
							linuxConfigurationGSMStatusClass.PhoneNumber = nodeRRU4Configuration?.SelectSingleNode("PhoneNumber")?.InnerText;

							// Parsed with the invariant culture, so "23.5" gives 23.5 whatever the
							// PC's locale; "23,5" fails under the Float style and leaves 0, as
							// does a missing element.
							double.TryParse(nodeRRU4Configuration?.SelectSingleNode("ModuleTemperature")?.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out var moduleTemperature);
							linuxConfigurationGSMStatusClass.ModuleTemperature = moduleTemperature;

							bool.TryParse(nodeRRU4Configuration?.SelectSingleNode("IsOnline")?.InnerText, out var isOnline);
							linuxConfigurationGSMStatusClass.IsOnline = isOnline;

							// Cell holds the radio values; a missing Cell makes every field below
							// null or 0.
							var nodeCell = nodeRRU4Configuration?.SelectSingleNode("Cell");
							linuxConfigurationGSMStatusClass.Type = nodeCell?.SelectSingleNode("Type")?.InnerText;
							linuxConfigurationGSMStatusClass.ChannelNumber = nodeCell?.SelectSingleNode("ChannelNumber")?.InnerText;
							// The first of RSSI, RSCP and RSRP that is present wins, checked in
							// that order, and its element name becomes the label. A Cell with RSCP
							// -85 and RSRP -100 gives label RSCP and value -85.
							if (nodeCell?.SelectSingleNode("RSSI") != null)
							{
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPLabel = nodeCell.SelectSingleNode("RSSI")?.Name;
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPValue = nodeCell.SelectSingleNode("RSSI")?.InnerText;
							}
							else if (nodeCell?.SelectSingleNode("RSCP") != null)
							{
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPLabel = nodeCell.SelectSingleNode("RSCP")?.Name;
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPValue = nodeCell.SelectSingleNode("RSCP")?.InnerText;
							}
							else if (nodeCell?.SelectSingleNode("RSRP") != null)
							{
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPLabel = nodeCell.SelectSingleNode("RSRP")?.Name;
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPValue = nodeCell.SelectSingleNode("RSRP")?.InnerText;
							}
							else
							{
								// With no measurement element, the label and value are cleared so
								// the view shows neither.
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPLabel = null;
								linuxConfigurationGSMStatusClass.RSSIRSCPRSRPValue = null;
							}
							// Quality is a byte: "31" gives 31, while "-1" or a missing element
							// gives 0.
							byte.TryParse(nodeCell?.SelectSingleNode("Quality")?.InnerText, out var quality);
							linuxConfigurationGSMStatusClass.Quality = quality;
							linuxConfigurationGSMStatusClass.MCC = nodeCell?.SelectSingleNode("MCC")?.InnerText;
							linuxConfigurationGSMStatusClass.MNC = nodeCell?.SelectSingleNode("MNC")?.InnerText;
							linuxConfigurationGSMStatusClass.LAC = nodeCell?.SelectSingleNode("LAC")?.InnerText;
							linuxConfigurationGSMStatusClass.ID = nodeCell?.SelectSingleNode("ID")?.InnerText;

							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

							GetGSMStatusGlowState = GlowState.OK;
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetGSMStatusGlowState = GlowState.Error;
						}
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetGSMStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetGSMStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetGSMStatusGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetGSMStatusGlowState = GlowState.Error;

					break;
			}

			// Assigned on every path, so failures clear the previous GSM status.
			LinuxConfigurationGSMStatus = linuxConfigurationGSMStatusClass;
		}

		/// <summary>
		/// Builds a new GSM model from Network/&lt;InterfaceName&gt;, reading General/AutoStart,
		/// PIN, Log/Enable and the first DialConfig's APN, Username and Password.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseGSMConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			var linuxConfigurationGSM = new LinuxConfigurationGSMClass();

			try
			{
				using var dataMemoryStream = new MemoryStream(data);
				var xmlDocument = new XmlDocument();
				xmlDocument.Load(dataMemoryStream);

				var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
				if (nodeRRU4Configuration != null)
				{
					bool.TryParse(nodeRRU4Configuration.SelectSingleNode("General")?.SelectSingleNode("AutoStart")?.InnerText, out var autoStart);
					linuxConfigurationGSM.AutoStart = autoStart;
					linuxConfigurationGSM.PIN = nodeRRU4Configuration.SelectSingleNode("PIN")?.InnerText;
					bool.TryParse(nodeRRU4Configuration.SelectSingleNode("Log")?.SelectSingleNode("Enable")?.InnerText, out var logEnabled);
					linuxConfigurationGSM.LogEnabled = logEnabled;
					// Only the first DialConfig is read, matching the single DialConfig that
					// SetGSMConfigurationTask writes.
					var nodeDialConfig = nodeRRU4Configuration.SelectSingleNode("DialConfigs")?.SelectSingleNode("DialConfig");
					if (nodeDialConfig != null)
					{
						linuxConfigurationGSM.APN = nodeDialConfig.SelectSingleNode("APN")?.InnerText;
						linuxConfigurationGSM.Username = nodeDialConfig.SelectSingleNode("Username")?.InnerText;
						// The password is stored as the reply's text; unlike the WLAN parser, this
						// parser strips no quotes.
						linuxConfigurationGSM.Password = nodeDialConfig.SelectSingleNode("Password")?.InnerText;
					}
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				errorMessage = exception.Message;
			}

			// Assigned on success and failure alike, so a failed parse shows empty settings.
			LinuxConfigurationGSM = linuxConfigurationGSM;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the GSM configuration.
		/// </summary>
		public async void GetGSMConfiguration()
		{
			IsBusy = true;

			await GetGSMConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the GSM configuration.
		/// </summary>
		public async void SetGSMConfiguration()
		{
			IsBusy = true;

			await SetGSMConfigurationTask();

			// Read back so the model shows what the device holds after the write.
			await GetGSMConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sends the same request as the other configuration reads and parses the GSM part of the
		/// reply.
		/// </summary>
		private async Task GetGSMConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					var (parsingSuccessful, errorMessage) = ParseGSMConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetGSMConfigurationGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetGSMConfigurationGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetGSMConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetGSMConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetGSMConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetGSMConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Writes AutoStart, PIN and a single DialConfig. Nothing is written until the GSM
		/// configuration has been read.
		/// </summary>
		private async Task SetGSMConfigurationTask()
		{
			if (_linuxConfigurationGSM == null)
			{
				SetGSMConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteStartElementAsync(null, "General", null);
					await xmlWriter.WriteElementStringAsync(null, "AutoStart", null, _linuxConfigurationGSM.AutoStart.ToString());
					await xmlWriter.WriteEndElementAsync();
					// PIN sits directly under the interface element, beside General, which is
					// where the parser looks for it.
					await xmlWriter.WriteElementStringAsync(null, "PIN", null, _linuxConfigurationGSM.PIN);
					await xmlWriter.WriteStartElementAsync(null, "DialConfigs", null);
					await xmlWriter.WriteStartElementAsync(null, "DialConfig", null);
					await xmlWriter.WriteElementStringAsync(null, "APN", null, _linuxConfigurationGSM.APN);
					await xmlWriter.WriteElementStringAsync(null, "Username", null, _linuxConfigurationGSM.Username);
					await xmlWriter.WriteElementStringAsync(null, "Password", null, _linuxConfigurationGSM.Password);
					// These five end calls close DialConfig, DialConfigs, the interface, Network
					// and RRU4Configuration.
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetGSMConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetGSMConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetGSMConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetGSMConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Switches the modem on or off. The handling matches SetWLANOnOffTask.
		/// </summary>
		private async Task SetGSMOnOffTask(bool on)
		{
			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteAttributeStringAsync(null, "On", null, on.ToString());
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				$"\t\t<{InterfaceName} On=\"{on}\" />\r\n" +
				"\t</Network>\r\n" +
				"</RRU4Configuration>");

			// Sends SetInterfaceStatus with the On attribute; the status read in SetGSMOn or
			// SetGSMOff runs afterwards whatever this returns.
			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					// The on argument decides which of the GSM on and off glows records this
					// result.
					if (on)
					{
						SetGSMOnGlowState = GlowState.OK;
					}
					else
					{
						SetGSMOffGlowState = GlowState.OK;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					if (on)
					{
						SetGSMOnGlowState = GlowState.Error;
					}
					else
					{
						SetGSMOffGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					if (on)
					{
						SetGSMOnGlowState = GlowState.Error;
					}
					else
					{
						SetGSMOffGlowState = GlowState.Error;
					}

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					if (on)
					{
						SetGSMOnGlowState = GlowState.Error;
					}
					else
					{
						SetGSMOffGlowState = GlowState.Error;
					}

					break;
			}
		}

		#endregion GSM Configuration

		#region Bluetooth Configuration

		/// <summary>
		/// Gets or sets the linux configuration bluetooth.
		/// </summary>
		/// <value>The linux configuration bluetooth.</value>
		public LinuxConfigurationBluetoothClass LinuxConfigurationBluetooth
		{
			get => _linuxConfigurationBluetooth;
			set => Set(ref _linuxConfigurationBluetooth, value);
		}

		/// <summary>
		/// Gets or sets the linux configuration bluetooth status.
		/// </summary>
		/// <value>The linux configuration bluetooth status.</value>
		[XmlIgnore]
		public LinuxConfigurationBluetoothStatusClass LinuxConfigurationBluetoothStatus
		{
			get => _linuxConfigurationBluetoothStatus;
			set => Set(ref _linuxConfigurationBluetoothStatus, value);
		}

		/// <summary>
		/// Gets the bluetooth status.
		/// </summary>
		public async void GetBluetoothStatus()
		{
			IsBusy = true;

			await GetBluetoothStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the bluetooth on.
		/// </summary>
		public async void SetBluetoothOn()
		{
			IsBusy = true;

			// The status read after the switch refreshes Status and the remote device list.
			await SetBluetoothOnOffTask(true);

			await GetBluetoothStatusTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the bluetooth off.
		/// </summary>
		public async void SetBluetoothOff()
		{
			IsBusy = true;

			await SetBluetoothOnOffTask(false);

			await GetBluetoothStatusTask();

			IsBusy = false;
		}

		#region Bluetooth Status

		/// <summary>
		/// Reads the Bluetooth status and the list of remote devices with GetInterfaceStatus.
		/// </summary>
		private async Task GetBluetoothStatusTask()
		{
			var linuxConfigurationBluetoothStatusClass = new LinuxConfigurationBluetoothStatusClass();

			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							xmlDocument.Load(dataMemoryStream);

							var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
							if (nodeRRU4Configuration != null)
							{
								linuxConfigurationBluetoothStatusClass.Status = nodeRRU4Configuration.SelectSingleNode("Status")?.InnerText;

								// SelectNodes yields each RemoteDevice in document order; a
								// missing RemoteDevices element leaves the list as the new status
								// object has it.
								var xmlNodeListRemoteDevice = nodeRRU4Configuration.SelectSingleNode("RemoteDevices")?.SelectNodes("RemoteDevice");
								if (xmlNodeListRemoteDevice != null)
								{
									// Each node becomes one device built from its Name and MAC
									// text, either of which may be null. ToList fixes the result,
									// so the XmlDocument is not needed afterwards.
									linuxConfigurationBluetoothStatusClass.RemoteDevices = xmlNodeListRemoteDevice.Cast<XmlNode>().Select(remoteDeviceNode => new LinuxConfigurationBluetoothRemoteDeviceClass(remoteDeviceNode.SelectSingleNode("Name")?.InnerText, remoteDeviceNode.SelectSingleNode("MAC")?.InnerText)).ToList();
								}
							}

							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

							GetBluetoothStatusGlowState = GlowState.OK;
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetBluetoothStatusGlowState = GlowState.Error;
						}
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetBluetoothStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetBluetoothStatusGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetBluetoothStatusGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetBluetoothStatusGlowState = GlowState.Error;

					break;
			}

			// Assigned on every path, so a failed read clears the previous status and device list.
			LinuxConfigurationBluetoothStatus = linuxConfigurationBluetoothStatusClass;
		}

		#endregion Bluetooth Status

		#region Bluetooth Configuration

		/// <summary>
		/// Builds a new Bluetooth model from Network/&lt;InterfaceName&gt;, reading
		/// General/AutoStart, Visibility and PIN.
		/// </summary>
		private (bool parsingSuccessful, string errorMessage) ParseBluetoothConfigurationFromXML(byte[] data)
		{
			var parsingSuccessful = true;
			string errorMessage = null;

			var linuxConfigurationBluetoothClass = new LinuxConfigurationBluetoothClass();

			try
			{
				using var dataMemoryStream = new MemoryStream(data);
				var xmlDocument = new XmlDocument();
				xmlDocument.Load(dataMemoryStream);

				var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
				if (nodeRRU4Configuration != null)
				{
					bool.TryParse(nodeRRU4Configuration.SelectSingleNode("General")?.SelectSingleNode("AutoStart")?.InnerText, out var autoStart);
					linuxConfigurationBluetoothClass.AutoStart = autoStart;
					// Visibility is false for a missing element or for text that is not true or
					// false.
					bool.TryParse(nodeRRU4Configuration.SelectSingleNode("Visibility")?.InnerText, out var visibility);
					linuxConfigurationBluetoothClass.Visibility = visibility;
					linuxConfigurationBluetoothClass.PIN = nodeRRU4Configuration.SelectSingleNode("PIN")?.InnerText;
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				errorMessage = exception.Message;
			}

			LinuxConfigurationBluetooth = linuxConfigurationBluetoothClass;

			return (parsingSuccessful, errorMessage);
		}

		/// <summary>
		/// Gets the bluetooth configuration.
		/// </summary>
		public async void GetBluetoothConfiguration()
		{
			IsBusy = true;

			await GetBluetoothConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the bluetooth configuration.
		/// </summary>
		public async void SetBluetoothConfiguration()
		{
			IsBusy = true;

			await SetBluetoothConfigurationTask();

			// Read back after the write, so AutoStart, Visibility and PIN show the device's
			// values.
			await GetBluetoothConfigurationTask();

			IsBusy = false;
		}

		private async Task GetBluetoothConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					var (parsingSuccessful, errorMessage) = ParseBluetoothConfigurationFromXML(result.ResultData);

					if (parsingSuccessful)
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

						GetBluetoothConfigurationGlowState = GlowState.OK;
					}
					else
					{
						await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + errorMessage, EnumMessageType.Error));

						GetBluetoothConfigurationGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetBluetoothConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetBluetoothConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetBluetoothConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetBluetoothConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Writes AutoStart, Visibility and PIN. Nothing is written until the Bluetooth
		/// configuration has been read.
		/// </summary>
		private async Task SetBluetoothConfigurationTask()
		{
			if (_linuxConfigurationBluetooth == null)
			{
				SetBluetoothConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteStartElementAsync(null, "General", null);
					await xmlWriter.WriteElementStringAsync(null, "AutoStart", null, _linuxConfigurationBluetooth.AutoStart.ToString());
					await xmlWriter.WriteEndElementAsync();
					// Visibility and PIN sit under the interface element beside General, where the
					// parser reads them.
					await xmlWriter.WriteElementStringAsync(null, "Visibility", null, _linuxConfigurationBluetooth.Visibility.ToString());
					await xmlWriter.WriteElementStringAsync(null, "PIN", null, _linuxConfigurationBluetooth.PIN);
					// These three end calls close the interface, Network and RRU4Configuration.
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetBluetoothConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetBluetoothConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetBluetoothConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetBluetoothConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		/// <summary>
		/// Switches Bluetooth on or off. The handling matches SetWLANOnOffTask.
		/// </summary>
		private async Task SetBluetoothOnOffTask(bool on)
		{
			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					await xmlWriter.WriteAttributeStringAsync(null, "On", null, on.ToString());
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			// The request sent is the literal text assigned here, with the On attribute on the
			// interface element.
			parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				$"\t\t<{InterfaceName} On=\"{on}\" />\r\n" +
				"\t</Network>\r\n" +
				"</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetInterfaceStatus, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					// The on argument decides which of the Bluetooth on and off glows records this
					// result.
					if (on)
					{
						SetBluetoothOnGlowState = GlowState.OK;
					}
					else
					{
						SetBluetoothOffGlowState = GlowState.OK;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					if (on)
					{
						SetBluetoothOnGlowState = GlowState.Error;
					}
					else
					{
						SetBluetoothOffGlowState = GlowState.Error;
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					if (on)
					{
						SetBluetoothOnGlowState = GlowState.Error;
					}
					else
					{
						SetBluetoothOffGlowState = GlowState.Error;
					}

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetInterfaceStatus) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					if (on)
					{
						SetBluetoothOnGlowState = GlowState.Error;
					}
					else
					{
						SetBluetoothOffGlowState = GlowState.Error;
					}

					break;
			}
		}

		#endregion Bluetooth Configuration

		#endregion Bluetooth Configuration

		#region USB Configuration

		/// <summary>
		/// Gets or sets the linux configuration USB.
		/// </summary>
		/// <value>The linux configuration USB.</value>
		public LinuxConfigurationUSBClass LinuxConfigurationUSB
		{
			get => _linuxConfigurationUSB;
			set => Set(ref _linuxConfigurationUSB, value);
		}

		/// <summary>
		/// Gets the USB configuration.
		/// </summary>
		public async void GetUSBConfiguration()
		{
			IsBusy = true;

			await GetUSBConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the USB configuration.
		/// </summary>
		public async void SetUSBConfiguration()
		{
			// Starts as Yes. Here the warning is shown only on a COM connection, whereas IPv4 and
			// IPv6 show it on Ethernet.
			var result = MessageBoxResult.Yes;
			if (ApplicationSettings.ConnectionType == EnumConnectionType.COM)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LinuxModuleConfigurationChangeWarning, Resources.Continue + "?", MessageBoxImage.Question, MessageBoxButton.YesNo);
				result = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);
			}

			if (result == MessageBoxResult.Yes)
			{
				IsBusy = true;

				await SetUSBConfigurationTask();

				await GetUSBConfigurationTask();

				IsBusy = false;
			}
		}

		/// <summary>
		/// Fills a new USB model from an already loaded document and returns whether it succeeded.
		/// On failure it publishes the error message itself, so the caller only sets the glow.
		/// </summary>
		private bool ParseUSBConfigurationFromXML(XmlDocument xmlDocument)
		{
			var parsingSuccessful = true;

			var linuxConfigurationUSB = new LinuxConfigurationUSBClass();

			try
			{
				var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
				if (nodeRRU4Configuration != null)
				{
					var modeNode = nodeRRU4Configuration.SelectSingleNode("Mode");
					if (modeNode != null)
					{
						// A Mode that is not an integer leaves USBMode unset here, and an integer
						// with no entry in USBModes makes FirstOrDefault return null.
						if (int.TryParse(modeNode.InnerText, out var usbMode))
						{
							// Compares each entry's Value, cast to int, with the parsed number and
							// takes the first match.
							linuxConfigurationUSB.USBMode = USBModeClass.USBModes.FirstOrDefault(c => (int)c.Value == usbMode);
						}
					}
					// The ??= replaces a null mode with USBModeNone, which covers a missing,
					// unparsable or unmatched Mode; it runs only when the interface element
					// exists.
					linuxConfigurationUSB.USBMode ??= USBModeClass.USBModeNone;
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				_eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));
			}

			// Assigned on every path, so a failed parse shows a fresh model.
			LinuxConfigurationUSB = linuxConfigurationUSB;

			return parsingSuccessful;
		}

		private async Task GetUSBConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							// The reply is loaded here rather than in the parser, so this method
							// catches and reports a malformed reply.
							xmlDocument.Load(dataMemoryStream);

							// A false result means the parser has already published its error
							// text, so only the glow is set below.
							if(ParseUSBConfigurationFromXML(xmlDocument))
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

								GetUSBConfigurationGlowState = GlowState.OK;
							}
							else
							{
								GetUSBConfigurationGlowState = GlowState.Error;
							}
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetUSBConfigurationGlowState = GlowState.Error;
						}
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetUSBConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetUSBConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetUSBConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetUSBConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		private async Task SetUSBConfigurationTask()
		{
			if (_linuxConfigurationUSB == null)
			{
				SetUSBConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					// The mode's Value is cast to int and written as decimal text, the form the
					// parser matches against USBModes.
					await xmlWriter.WriteElementStringAsync(null, "Mode", null, ((int)_linuxConfigurationUSB.USBMode.Value).ToString());
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetUSBConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetUSBConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetUSBConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetUSBConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		#endregion USB Configuration

		#region MPI Configuration

		/// <summary>
		/// Gets or sets the linux configuration MPI.
		/// </summary>
		/// <value>The linux configuration MPI.</value>
		public LinuxConfigurationMPIClass LinuxConfigurationMPI
		{
			get => _linuxConfigurationMPI;
			set => Set(ref _linuxConfigurationMPI, value);
		}

		/// <summary>
		/// Gets the MPI configuration.
		/// </summary>
		public async void GetMPIConfiguration()
		{
			IsBusy = true;

			await GetMPIConfigurationTask();

			IsBusy = false;
		}

		/// <summary>
		/// Sets the MPI configuration.
		/// </summary>
		public async void SetMPIConfiguration()
		{
			// The warning is shown only on a COM connection, as for USB.
			var result = MessageBoxResult.Yes;
			if (ApplicationSettings.ConnectionType == EnumConnectionType.COM)
			{
				var windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LinuxModuleConfigurationChangeWarning, Resources.Continue + "?", MessageBoxImage.Question, MessageBoxButton.YesNo);
				result = await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);
			}

			if (result == MessageBoxResult.Yes)
			{
				IsBusy = true;

				await SetMPIConfigurationTask();

				await GetMPIConfigurationTask();

				IsBusy = false;
			}
		}

		/// <summary>
		/// Fills a new MPI model with the mode and the RS485 termination flag from a loaded
		/// document. On failure it publishes the error itself and returns false.
		/// </summary>
		private bool ParseMPIConfigurationFromXML(XmlDocument xmlDocument)
		{
			var parsingSuccessful = true;

			var linuxConfigurationMPI = new LinuxConfigurationMPIClass();

			try
			{
				var nodeRRU4Configuration = xmlDocument.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("Network")?.SelectSingleNode(InterfaceName);
				if (nodeRRU4Configuration != null)
				{
					var modeNode = nodeRRU4Configuration.SelectSingleNode("Mode");
					if (modeNode != null)
					{
						if (int.TryParse(modeNode.InnerText, out var mpiMode))
						{
							// Takes the first MPIModes entry whose Value, cast to int, equals the
							// parsed number, or null when none does.
							linuxConfigurationMPI.MPIMode = MPIModeClass.MPIModes.FirstOrDefault(c => (int)c.Value == mpiMode);
						}
					}

					var rs485TerminationResistorNode = nodeRRU4Configuration.SelectSingleNode("RS485TerminationResistor");
					if (rs485TerminationResistorNode != null)
					{
						if (int.TryParse(rs485TerminationResistorNode.InnerText, out var rs485TerminationResistor))
						{
							// Any positive integer means on: "1" gives true, "0" or "-1" give
							// false, and text that is not an integer leaves the flag at its
							// default.
							linuxConfigurationMPI.RS485TerminationResistor = rs485TerminationResistor > 0;
						}
					}

					// A missing, unparsable or unmatched mode falls back to MPIModeRS232, but only
					// when the interface element exists.
					linuxConfigurationMPI.MPIMode ??= MPIModeClass.MPIModeRS232;
				}
			}
			catch (Exception exception)
			{
				parsingSuccessful = false;
				_eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));
			}

			LinuxConfigurationMPI = linuxConfigurationMPI;

			return parsingSuccessful;
		}

		private async Task GetMPIConfigurationTask()
		{
			var parameter = ASCIIEncoding.ASCII.GetBytes("<RRU4Configuration>\r\n" +
				"\t<Network>\r\n" +
				"\t\t<" + InterfaceName + " />\r\n" +
				"\t</Network>\r\n" + "</RRU4Configuration>");

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag, result.ResultData?.Length)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, > 0):

					using (var dataMemoryStream = new MemoryStream(result.ResultData))
					{
						try
						{
							var xmlDocument = new XmlDocument();
							xmlDocument.Load(dataMemoryStream);

							if (ParseMPIConfigurationFromXML(xmlDocument))
							{
								await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

								GetMPIConfigurationGlowState = GlowState.OK;
							}
							else
							{
								GetMPIConfigurationGlowState = GlowState.Error;
							}
						}
						catch (Exception exception)
						{
							await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + exception.Message, EnumMessageType.Error));

							GetMPIConfigurationGlowState = GlowState.Error;
						}
					}

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.NoData, EnumMessageType.Error));

					GetMPIConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					GetMPIConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					GetMPIConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.GetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					GetMPIConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		private async Task SetMPIConfigurationTask()
		{
			if (_linuxConfigurationMPI == null)
			{
				SetMPIConfigurationGlowState = GlowState.Error;
				return;
			}

			byte[] parameter;

			using (var xmlParameterMemoryStream = new MemoryStream())
			{
				using (var xmlWriter = XmlWriter.Create(xmlParameterMemoryStream, App.XmlWriterSettingsReader))
				{
					await xmlWriter.WriteStartDocumentAsync();
					await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
					await xmlWriter.WriteStartElementAsync(null, "Network", null);
					await xmlWriter.WriteStartElementAsync(null, InterfaceName, null);
					// The mode is written as its int value, the number the parser looks up in
					// MPIModes.
					await xmlWriter.WriteElementStringAsync(null, "Mode", null, ((int)_linuxConfigurationMPI.MPIMode.Value).ToString());
					// The flag is sent as 1 or 0: true gives 1 and false gives 0. If the property
					// is nullable, a null also gives 1, because null != false is true.
					await xmlWriter.WriteElementStringAsync(null, "RS485TerminationResistor", null, (_linuxConfigurationMPI.RS485TerminationResistor != false ? 1 : 0).ToString());
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndElementAsync();
					await xmlWriter.WriteEndDocumentAsync();
					await xmlWriter.FlushAsync();
				}

				await xmlParameterMemoryStream.FlushAsync();

				parameter = xmlParameterMemoryStream.ToArray();
			}

			var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetConfig, parameter, -1);

			switch (result.ReaderErrorCode, result.Timeout, result.ResultFlag)
			{
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, RRU4DotNet.tResultFlag.g0_NoError):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Successful, EnumMessageType.Info));

					SetMPIConfigurationGlowState = GlowState.OK;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, false, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateResultFlag.Translate(result.ResultFlag), EnumMessageType.Error));

					SetMPIConfigurationGlowState = GlowState.Error;

					break;
				case (RRU4DotNet.tReaderErrorCode.g0_NoError, true, _):

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + Resources.Timeout, EnumMessageType.Error));

					SetMPIConfigurationGlowState = GlowState.Error;

					break;
				default:

					await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: " + nameof(RRU4DotNet.eRRU4Configurator.SetConfig) + "(" + InterfaceName + "): " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));

					SetMPIConfigurationGlowState = GlowState.Error;

					break;
			}
		}

		#endregion MPI Configuration

		#endregion GetSet Configuration

		/// <summary>
		/// Loads the configuration and status of the interface.
		/// </summary>
		public async Task OnActivate()
		{
			// Busy for the whole set of reads; the method returns a Task so its caller can await
			// completion.
			IsBusy = true;

			// The reads run one after another, each awaiting the previous reply, so their status
			// messages appear in this order.
			switch (_interfaceType)
			{
				case EnumInterfaceType.General:

					await GetGeneralConfigurationTask();

					break;
				case EnumInterfaceType.ETH:

					// Ethernet loads IPv4, then IPv6, then the live status that fills
					// LinuxConfigurationIPv4Status.
					await GetIPv4ConfigurationTask();

					await GetIPv6ConfigurationTask();

					await GetETHStatusTask();

					break;
				case EnumInterfaceType.WLAN:

					// WLAN uses the same IPv4 and IPv6 reads as Ethernet, then its own
					// configuration and status.
					await GetIPv4ConfigurationTask();

					await GetIPv6ConfigurationTask();

					await GetWLANConfigurationTask();

					await GetWLANStatusTask();

					break;
				case EnumInterfaceType.GSM:

					await GetGSMConfigurationTask();

					await GetGSMStatusTask();

					break;
				case EnumInterfaceType.Bluetooth:

					await GetBluetoothConfigurationTask();

					await GetBluetoothStatusTask();

					break;
				case EnumInterfaceType.USB:

					await GetUSBConfigurationTask();

					break;
				case EnumInterfaceType.MPI:

					await GetMPIConfigurationTask();

					break;
				// Unknown sends nothing, though IsBusy is still set and cleared.
				case EnumInterfaceType.Unknown:
					break;
			}

			IsBusy = false;
		}

		/// <summary>
		/// Rows the select.
		/// </summary>
		public async void RowSelect()
		{
			// Opens the edit dialog for the selected access point; with no selection,
			// AddEditDeleteWLANAccessPoint does nothing.
			await AddEditDeleteWLANAccessPoint(EnumAddEditDelete.Edit);
		}
	}
}
