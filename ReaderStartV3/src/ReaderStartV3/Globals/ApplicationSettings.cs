/*
 * Keeps the application's runtime settings in memory as bindable properties and writes each
 * changed value to an XML settings file. A single instance is built through MEF. Its constructor
 * runs LoadSettings, which copies every readable element straight into the fields while the static
 * _inLoading flag blocks writes. It then hands the two timeouts to the reader and attaches the
 * collection handlers. After that, every property setter that reports a change and every
 * collection change calls the static SaveSetting, which reloads the file, replaces one element
 * under the root and saves the whole document.
 */
using Caliburn.Micro;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using System;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace ReaderStartV3.Globals
{
    #region Class ApplicationSettings

    /// <summary>
    /// Klasse die allgemeine Laufzeiteinstellungen enthaelt und diese bei jeder Aenderung
    /// persistent speichert.
    /// </summary>
    public sealed class ApplicationSettings : PropertyChangedBase
    {
        #region Defaults

        /// <summary>
        /// Layout values that LoadDefaultLayout writes back through the property setters. The field
        /// initialisers below start from them too.
        /// </summary>
        private static class Defaults
        {
            /// <summary>
            /// The main window starts 1000 wide and 600 high at position 50,50 on a first start,
            /// and LoadDefaultLayout sets these values again.
            /// </summary>
            public const int Width = 1000;
            public const int Height = 600;
            public const int Left = 50;
            public const int Top = 50;
            public const uint StatusHeight = 100;
            public const uint BRSplitViewHeight = 100;
            public const WindowState WindowState = System.Windows.WindowState.Normal;

            /// <summary>
            /// LoadSettings uses this only when the MasterKey element is missing. An element that
            /// exists but is empty has empty InnerText, not null, so the ?? leaves the key empty.
            /// </summary>
            public const string MasterKey = "00112233445566778899AABBCCDDEEFF";
        }

        #endregion
        #region Strings

        /// <summary>
        /// Element names used in the settings XML. Renaming one orphans the value already stored
        /// under the old name, and it falls back to its default on the next start.
        /// </summary>
        private static class Strings
        {
            /// <summary>
            /// Both SaveSetting and LoadSettings call SelectSingleNode on the document with this
            /// name, so it must be the document element.
            /// </summary>
            public const string ApplicationSettings = @"ApplicationSettings";

            public const string Width = @"Width";
            public const string Height = @"Height";
            public const string Left = @"Left";
            public const string Top = @"Top";

            public const string WindowState = @"WindowState";

            public const string ComPort = @"ComPort";
            public const string BaudRate = @"BaudRate";
            public const string FlowControl = @"FlowControl";

            public const string IPAddr = @"IPAddr";

            public const string Hostname = @"Hostname";

            public const string CommandTimeout = @"CommandTimeout";

            public const string FlashTimeout = @"FlashTimeout";

            public const string ShowStatusInfo = @"ShowStatusInfo";

            public const string ShowStatusError = @"ShowStatusError";

            public const string ShowStatusWarning = @"ShowStatusWarning";

            public const string ShowNoTagAsWarning = @"ShowNoTagAsWarning";

            public const string LCID = @"LCID";

            public const string AutoTagReadOnTabChange = @"AutoTagReadOnTabChange";

            public const string StatusHeight = @"StatusHeight";
            public const string BRSplitViewHeight = @"BRSplitViewHeight";

            /// <summary>
            /// Each list is stored as an outer element holding one item element per entry, for
            /// example IPAddresses containing several IPAddress children.
            /// </summary>
            public const string IPAddresses = @"IPAddresses";
            public const string IPAddress = @"IPAddress";

            /// <summary>
            /// The item name matches the single Hostname setting. LoadSettings reads the single
            /// value with SelectSingleNode on the root, which matches only direct children, so the
            /// nested list items are not picked up as the single hostname.
            /// </summary>
            public const string Hostnames = @"Hostnames";

            public const string FirmwareUpdateFiles = @"FirmwareUpdateFiles";
            public const string FirmwareUpdateFile = @"FirmwareUpdateFile";

            public const string LinuxUpdateFiles = @"LinuxUpdateFiles";
            public const string LinuxUpdateFile = @"LinuxUpdateFile";

            public const string SecureConnectionKeyFiles = @"SecureConnectionKeyFiles";
            public const string SecureConnectionKeyFile = @"SecureConnectionKeyFile";

            public const string PathToLogFile = @"PathToLogFile";

            public const string HighlightRRUs = @"HighlightRRUs";
            /// <summary>
            /// This name is also read as a standalone element directly under the root. LoadSettings
            /// merges that element into the list.
            /// </summary>
            public const string HighlightRRU = @"HighlightRRU";

            public const string MasterKey = @"MasterKey";
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used until LoadSettings finds a parseable value in the file. Each value is stored only
        /// after its setter changes it.
        /// </summary>
        private int _width = Defaults.Width;
        private int _height = Defaults.Height;
        private int _left = Defaults.Left;
        private int _top = Defaults.Top;
        private WindowState _windowState = Defaults.WindowState;

        /// <summary>
        /// Stays null until the file holds a port number in the range 0 to 255.
        /// </summary>
        private ComPortClass _comPort;
        /// <summary>
        /// Stays at 9600 unless the file holds a BaudRate name that parses.
        /// </summary>
        private BaudRateClass _baudRate = BaudRateClass.BaudRate9600Bps;
        private FlowControlClass _flowControl = FlowControlClass.FlowControlNone;

        /// <summary>
        /// The default is the address of the default IPv4 configuration, kept as text.
        /// </summary>
        private string _ipAddr = LinuxConfigurationIPv4Class.Default.IPAddress.ToString();

        /// <summary>
        /// Used until a Hostname element is read. A present but empty element replaces it with an
        /// empty string.
        /// </summary>
        private string _hostname = @"UHF-RFID-Dev";

        /// <summary>
        /// Milliseconds: 10 * 1000 is 10 s. The flash timeout below is 30 * 1000, which is 30 s.
        /// </summary>
        private int _commandTimeout = 10 * 1000;

        private int _flashTimeout = 30 * 1000;

        /// <summary>
        /// Each status flag starts true and switches only when the file holds text that
        /// bool.TryParse accepts.
        /// </summary>
        private bool _showStatusInfo = true;

        private bool _showStatusError = true;

        private bool _showStatusWarning = true;

        private bool _showNoTagAsWarning = true;

        /// <summary>
        /// Defaults to the culture active when the settings object is built, so a first start
        /// follows the system language.
        /// </summary>
        private int _lcid = CultureInfo.CurrentCulture.LCID;

        private bool _autoTagReadOnTabChange = true;

        /// <summary>
        /// Not persisted, so it starts null on every run.
        /// </summary>
        private string _secureConnectionKeyFile;

        /// <summary>
        /// Not persisted, so it starts at the enum's zero value on every run.
        /// </summary>
        private EnumConnectionType _connectionType;

        private uint _statusHeightValue = Defaults.StatusHeight;
        private uint _brSplitViewHeight = Defaults.BRSplitViewHeight;

        /// <summary>
        /// Null until LoadSettings runs. When the root element is found, a blank value is replaced
        /// with GlobalStrings.Paths.Root.
        /// </summary>
        private string _pathToLogFile;

        private bool _openSourceLicenseInformationAvailable;

        /// <summary>
        /// Filled in LoadSettings from the file or from Defaults.MasterKey.
        /// </summary>
        private string _masterKey;
        #endregion
        #region Global Properties

        #region UI Settings Properties

        public int Width { 
            get => _width; 
            set 
            { 
                // Set returns false when the value is unchanged, so assigning the same value never
                // rewrites the file.
                if( Set( ref _width, value))
                {
                    // The key literal must match Strings.Width, because LoadSettings looks the
                    // value up under that constant.
                    SaveSetting( "Width", null, _width.ToString());
                }
            } 
        }
        public int Height 
        { 
            get => _height; 
            set 
            { 
                if( Set( ref _height, value))
                {
                    SaveSetting( "Height", null, _height.ToString());
                } 
            } 
        }
        public int Left 
        { 
            get => _left; 
            set 
            { 
                if( Set( ref _left, value))
                {
                    SaveSetting( "Left", null, _left.ToString());
                }
            }
        }
        public int Top 
        { 
            get => _top; 
            set 
            { 
                if( Set( ref _top, value))
                {
                    SaveSetting( "Top", null, _top.ToString());
                }
            } 
        }
        public WindowState WindowState 
        { 
            get => _windowState; 
            set 
            { 
                if( Set( ref _windowState, value))
                {
                    // Stored as the enum name, for example "Maximized", which Enum.TryParse reads
                    // back in LoadSettings.
                    SaveSetting( "WindowState", null, _windowState.ToString());
                }
            } 
        }
        #endregion
        #region Quick Access COM Port Settings

        public ComPortClass ComPort 
        { 
            get => _comPort; 
            set 
            { 
                if( Set( ref _comPort, value))
                {
                    // A null port is stored as an empty element. On load that text fails
                    // byte.TryParse and the port stays null.
                    SaveSetting( "ComPort", null, _comPort?.Value.ToString());
                }
            } 
        }
        public BaudRateClass BaudRate 
        { 
            get => _baudRate; 
            set 
            { 
                if( Set( ref _baudRate, value))
                {
                    // A null rate is stored as empty text, which fails Enum.TryParse on load and
                    // keeps the 9600 default. Otherwise the text is matched back against
                    // BaudRateClass.BaudRates by Value.
                    SaveSetting( "BaudRate", null, _baudRate?.Value.ToString());
                }
            } 
        }
        public FlowControlClass FlowControl 
        { 
            get => _flowControl; 
            set 
            { 
                if( Set( ref _flowControl, value))
                {
                    // Follows the same round trip as BaudRate. The name is parsed into
                    // EnumFlowControl on load and looked up in FlowControlClass.FlowControls.
                    SaveSetting( "FlowControl", null, _flowControl?.Value.ToString());
                }
            } 
        }
        #endregion
        #region Quick Access Network Settings Property

        public string IPAddr 
        { 
            get => _ipAddr; 
            set 
            { 
                if( Set( ref _ipAddr, value))
                {
                    // Any string is stored. LoadSettings takes the element text as it is, so an
                    // empty address comes back empty rather than returning to the default.
                    SaveSetting( "IPAddr", null, _ipAddr);
                }
            } 
        }
        #endregion
        #region Address Settings

        /// <summary>
        /// Saved through IPAddresses_CollectionChanged, which is attached in the constructor. Items
        /// keep their list order in the file.
        /// </summary>
        public BindableCollection<string> IPAddresses { get; } = new BindableCollection<string>();

        public BindableCollection<string> Hostnames { get; } = new BindableCollection<string>();

        public string Hostname 
        { 
            get => _hostname; 
            set 
            { 
                if( Set( ref _hostname, value))
                {
                    // Same storage as IPAddr. The text is written and read back without any check.
                    SaveSetting( "Hostname", null, _hostname);
                }
            } 
        }
        #endregion
        #region General Settings

        /// <summary>
        /// In milliseconds. The setter only stores and saves the value, and the reader receives it
        /// once, in the constructor.
        /// </summary>
        public int CommandTimeout 
        { 
            get => _commandTimeout; 
            set 
            { 
                if( Set( ref _commandTimeout, value))
                {
                    SaveSetting( "CommandTimeout", null, _commandTimeout.ToString());
                }
            } 
        }

        /// <summary>
        /// In milliseconds, with a default of 30000. Like CommandTimeout, it reaches the reader
        /// only in the constructor.
        /// </summary>
        public int FlashTimeout 
        { 
            get => _flashTimeout; 
            set 
            { 
                if( Set( ref _flashTimeout, value))
                {
                    SaveSetting( "FlashTimeout", null, _flashTimeout.ToString());
                }
            } 
        }
        #endregion
        #region Status View Settings

        public bool ShowStatusInfo
        {
            get => _showStatusInfo;
            set 
            { 
                if( Set( ref _showStatusInfo, value))
                {
                    // bool.ToString writes "True" or "False". bool.TryParse reads these back and
                    // ignores case.
                    SaveSetting( "ShowStatusInfo", null, _showStatusInfo.ToString());
                }
            }
        }

        public bool ShowStatusError
        {
            get => _showStatusError;
            set 
            {
                if( Set( ref _showStatusError, value))
                {
                    SaveSetting( "ShowStatusError", null, _showStatusError.ToString());
                }
            }
        }

        public bool ShowStatusWarning
        {
            get => _showStatusWarning;
            set 
            { 
                if( Set( ref _showStatusWarning, value))
                {
                    SaveSetting( "ShowStatusWarning", null, _showStatusWarning.ToString());
                }
            }
        }

        public bool ShowNoTagAsWarning
        {
            get => _showNoTagAsWarning;
            set 
            { 
                if( Set( ref _showNoTagAsWarning, value))
                {
                    SaveSetting( "ShowNoTagAsWarning", null, _showNoTagAsWarning.ToString());
                }
            }
        }
        #endregion
        #region LCID

        /// <summary>
        /// Saved as the numeric culture identifier. LoadSettings accepts any integer that parses.
        /// </summary>
        public int LCID 
        { 
            get => _lcid; 
            set 
            {
                if( Set( ref _lcid, value))
                {
                    SaveSetting( "LCID", null, _lcid.ToString());
                }
            }
        }
        #endregion
        #region Behaviour

        public bool AutoTagReadOnTabChange 
        { 
            get => _autoTagReadOnTabChange; 
            set 
            { 
                if( Set( ref _autoTagReadOnTabChange, value))
                {
                    // Saved as "True" or "False", like the status flags.
                    SaveSetting( "AutoTagReadOnTabChange", null, _autoTagReadOnTabChange.ToString());
                }
            }
        }
        #endregion
        #region Firmware Update

        /// <summary>
        /// Persisted as a FirmwareUpdateFiles list, with one FirmwareUpdateFile child per entry,
        /// whenever the collection changes.
        /// </summary>
        public BindableCollection<string> FirmwareUpdateFiles { get; } = new BindableCollection<string>();

        #endregion
        #region Linux Update
        
        /// <summary>
        /// Persisted as LinuxUpdateFiles with LinuxUpdateFile children. Clearing the collection
        /// leaves an empty list element, and LoadSettings then loads an empty list.
        /// </summary>
        public BindableCollection<string> LinuxUpdateFiles { get; } = new BindableCollection<string>();

        #endregion

        #region Secure Connection

        /// <summary>
        /// SecureConnectionKeyFile, ConnectionType and OpenSourceLicenseInformationAvailable only
        /// raise change notifications. They are never written to or read from the file, so they
        /// reset on every start.
        /// </summary>
        public string SecureConnectionKeyFile
        {
            get => _secureConnectionKeyFile;
            set
            {
                // Only raises the change notification, with no SaveSetting call.
                Set( ref _secureConnectionKeyFile, value);
            }
        }

        /// <summary>
        /// Unlike the single key file, this list is written to the file on every change.
        /// </summary>
        public BindableCollection<string> SecureConnectionKeyFiles { get; } = new BindableCollection<string>();

        public EnumConnectionType ConnectionType
        {
            get => _connectionType; 
            set
            {
                // Only raises the change notification, with no SaveSetting call.
                Set( ref _connectionType, value);
            }
        }

        #endregion

        public uint StatusHeightValue
        {
            get => _statusHeightValue;
            set
            {
                // Binding usually goes through the GridLength property. Notifying it here keeps
                // the view in step when the numeric value is set directly.
                if( Set( ref _statusHeightValue, value))
                {
                    NotifyOfPropertyChange( nameof( StatusHeight));
                    // Stored under StatusHeight, not StatusHeightValue, to match the element that
                    // LoadSettings reads.
                    SaveSetting( "StatusHeight", null, _statusHeightValue.ToString());
                }
            }
        }
        /// <summary>
        /// Only the numeric part is kept, and the cast truncates: a GridLength of 120.7 is stored
        /// as 120. Star or Auto units are lost.
        /// </summary>
        public GridLength StatusHeight { get => new GridLength( _statusHeightValue); set => StatusHeightValue = (uint)value.Value; }
        public uint BRSplitViewHeightValue
        { 
            get => _brSplitViewHeight;
            set
            {
                if( Set( ref _brSplitViewHeight, value))
                {
                    NotifyOfPropertyChange( nameof( BRSplitViewHeight));
                    // When set through BRSplitViewHeight, a GridLength of 250 becomes 250 here.
                    // That raises notifications for both properties and saves "250".
                    SaveSetting( "BRSplitViewHeight", null, _brSplitViewHeight.ToString());
                }
            }
        }
        public GridLength BRSplitViewHeight { get => new GridLength( _brSplitViewHeight); set => BRSplitViewHeightValue = (uint)value.Value; }

        public string PathToLogFile
        {
            get => _pathToLogFile;
            set
            {
                if( Set( ref _pathToLogFile, value))
                {
                    // Saving null writes an empty element. On the next load the blank text falls
                    // back to GlobalStrings.Paths.Root.
                    SaveSetting( "PathToLogFile", null, _pathToLogFile);
                }
            }
        }

        /// <summary>
        /// Saved as HighlightRRUs with HighlightRRU children. At load a standalone HighlightRRU
        /// under the root is also merged in.
        /// </summary>
        public BindableCollection<string> HighlightRRUs { get; } = new BindableCollection<string>();


        public bool OpenSourceLicenseInformationAvailable
        {
            get => _openSourceLicenseInformationAvailable;
            set
            {
                // Only raises the change notification, with no SaveSetting call.
                Set( ref _openSourceLicenseInformationAvailable, value);
            }
        }

        /// <summary>
        /// Stored as plain text in the settings file like every other value.
        /// </summary>
        public string MasterKey
        {
            get => _masterKey;
            set
            {
                if( Set( ref _masterKey, value))
                {
                    // A null key is written as an empty element. The next load reads it as an
                    // empty string, so the default is not restored.
                    SaveSetting( "MasterKey", null, _masterKey);
                }
            }
        }
        #endregion

        #region CTOR

        /// <summary>
        /// Static, so they count and guard across all instances rather than one.
        /// </summary>
        private static int _constructorCounter;
        /// <summary>
        /// Static because SaveSetting is static and reads it to decide whether to write.
        /// </summary>
        private static bool _inLoading;

        /// <summary>
        /// MEF calls this constructor and supplies the event aggregator.
        /// </summary>
        [ImportingConstructor]
        public ApplicationSettings( IEventAggregator eventAggregator)
        {
            // Subscription happens before the single-instance check, so a second construction
            // still subscribes before it throws.
            eventAggregator.SubscribeOnUIThread( this);

            // Only one instance may ever be built. Any further construction throws, so the
            // container must share this export.
            if( ( ++_constructorCounter) > 1)
            {
                // The counter is already incremented when this throws, so every later attempt
                // fails too.
                throw new NotSupportedException();
            }

            // load settings
            LoadSettings();

            // set properties
            ReaderFunctionsClass.ReaderFunctions.SetTimeout( _commandTimeout);
            // Both timeouts are applied after LoadSettings, so the reader starts with the stored
            // values rather than the field defaults.
            ReaderFunctionsClass.ReaderFunctions.SetFlashTimeout( _flashTimeout);

            #region Collection ChangedCallbacks

            // Handlers are attached only after LoadSettings. Filling the collections from the file
            // therefore does not trigger a write for every added item.
            IPAddresses.CollectionChanged += IPAddresses_CollectionChanged;
            Hostnames.CollectionChanged += Hostnames_CollectionChanged;
            FirmwareUpdateFiles.CollectionChanged += FirmwareUpdateFiles_CollectionChanged;
            LinuxUpdateFiles.CollectionChanged += LinuxUpdateFiles_CollectionChanged;
            SecureConnectionKeyFiles.CollectionChanged += SecureConnectionKeyFiles_CollectionChanged;
            // Also attached after LoadSettings merged any standalone HighlightRRU, so that merge
            // reaches the file only with the next change to the list.
            HighlightRRUs.CollectionChanged += HighlightRRUs_CollectionChanged;

            #endregion
        }

        #endregion

        #region Collection Changed Callbacks

        /// <summary>
        /// Writes the list as it now stands. After adding a third address to two, the file holds
        /// one IPAddresses element with three IPAddress children.
        /// </summary>
        private void IPAddresses_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every change, whatever its kind, rewrites the whole list from the current contents.
            SaveSetting( "IPAddresses", "IPAddress", IPAddresses.ToArray());
        }

        private void Hostnames_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Writes the list nested under Hostnames, leaving the separate root-level Hostname
            // element untouched.
            SaveSetting( "Hostnames", "Hostname", Hostnames.ToArray());
        }

        private void FirmwareUpdateFiles_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            SaveSetting( "FirmwareUpdateFiles", "FirmwareUpdateFile", FirmwareUpdateFiles.ToArray());
        }

        private void LinuxUpdateFiles_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Clear also raises this event, and the empty array then writes an empty
            // LinuxUpdateFiles element.
            SaveSetting( "LinuxUpdateFiles", "LinuxUpdateFile", LinuxUpdateFiles.ToArray());
        }

        private void SecureConnectionKeyFiles_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The list is saved even though SecureConnectionKeyFile itself is never written.
            SaveSetting( "SecureConnectionKeyFiles", "SecureConnectionKeyFile", SecureConnectionKeyFiles.ToArray());
        }

        private void HighlightRRUs_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the HighlightRRUs element is replaced. A standalone HighlightRRU under the root
            // stays in the file and is merged again on every load when missing from the list.
            SaveSetting( "HighlightRRUs", "HighlightRRU", HighlightRRUs.ToArray());
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Replaces the whole element for a key on each call. With subKey null, only values[0] is
        /// written as the element text, and null becomes empty text. With a subKey, each non-null
        /// value becomes one child element, so an empty array leaves an empty list element. Does
        /// nothing while _inLoading is set. Any exception is swallowed, so the value stays only in
        /// memory.
        /// </summary>
        private static void SaveSetting( string key, string subKey, params string[] values)
        {
            if( !_inLoading)
            {
                try
                {
                    // Uses the same path as LoadSettings. Both read
                    // GlobalStrings.Paths.ApplicationSettings.
                    FileInfo fInfo = new FileInfo( GlobalStrings.Paths.ApplicationSettings);

                    // The settings path may point into a folder that does not exist yet, for
                    // example on a first start.
                    if( !( fInfo.Directory?.Exists ?? false))
                    {
                        // The ?. skips creation when the path has no parent directory.
                        fInfo.Directory?.Create();
                    }

                    if( !fInfo.Exists)
                    {
                        // Creates an empty file. Loading an empty file fails, and that failure
                        // leads into the catch below, which writes the root element.
                        using( fInfo.Create())
                        { }
                    }

                    XmlDocument doc = new XmlDocument();

                    try
                    {
                        // Throws for an empty or malformed file, which sends control into the
                        // recovery branch.
                        doc.Load( GlobalStrings.Paths.ApplicationSettings);
                    }
                    catch
                    {
                        // An unreadable file is overwritten with a bare root element, so earlier
                        // settings in it are discarded before this value is added.
                        using( FileStream outStream = fInfo.Open( FileMode.Create, FileAccess.Write))
                        {
                            // Uses the application's shared writer settings, so the root is
                            // written in the same format the rest of the program uses for user
                            // XML.
                            using( XmlWriter xWriter = XmlWriter.Create( outStream, App.XmlWriterSettingsUser))
                            {
                                xWriter.WriteStartElement( Strings.ApplicationSettings);
                                xWriter.WriteEndElement();
                            }
                        }

                        // Reloads the freshly written root, so the steps below always work on a
                        // document that has the root element.
                        doc.Load( GlobalStrings.Paths.ApplicationSettings);
                    }

                    // If the root element is missing, nothing is saved.
                    XmlNode appSettings = doc.SelectSingleNode( Strings.ApplicationSettings);

                    if( appSettings != null)
                    {
                        // Finds an existing element for this key, if there is one, so the new
                        // element can take its place.
                        XmlNode setting = appSettings.SelectSingleNode( key);

                        // A fresh element is built on every call, even when the key already
                        // exists, so old children or text never survive.
                        XmlElement xmlKey = doc.CreateElement( key);

                        if( subKey == null)
                        {
                            // When values is null or empty, the element is written with no text,
                            // for example an empty Width element.
                            if( ( values != null) && ( values.Length > 0))
                            {
                                xmlKey.InnerText = ( values[ 0] ?? string.Empty);
                            }
                        }
                        else 
                        if( values != null)
                        {
                            // Entries keep their order, so the file lists them the way the
                            // collection holds them.
                            foreach( string value in values)
                            {
                                // Null entries are dropped. Saving ["a", null, "b"] writes two
                                // children.
                                if( value != null)
                                {
                                    XmlElement xmlValue = doc.CreateElement( subKey);

                                    xmlValue.InnerText = value;

                                    xmlKey.AppendChild( xmlValue);
                                }
                            }
                        }

                        if( setting == null)
                        {
                            // New keys go to the end of the root, and replaced keys keep their
                            // position, so elements stay in the order they were first saved.
                            appSettings.AppendChild( xmlKey);
                        }
                        else
                        {
                            // Replaces the element in place, so one key never appears twice.
                            appSettings.ReplaceChild( xmlKey, setting);
                        }

                        // The whole document is rewritten for each changed value, so a burst of
                        // setter calls means one file write per changed value.
                        doc.Save( GlobalStrings.Paths.ApplicationSettings);
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Reads every known element and assigns the fields directly, so the setters' saving does
        /// not run. A missing or unparseable element keeps the field's default. Any failure ends
        /// loading silently and keeps whatever was read so far.
        /// </summary>
        private void LoadSettings()
        {
            // Static flag that makes SaveSetting skip writes while loading. It is reset after the
            // catch, so it also clears after a failure.
            _inLoading = true;

            // The catch below covers every step, including directory and file creation, so a
            // failure at any point ends loading and keeps the defaults for values not yet read.
            try
            {
                FileInfo fInfo = new FileInfo( GlobalStrings.Paths.ApplicationSettings);

                // The directory and file preparation mirrors SaveSetting, so a first start creates
                // the folder before any file access.
                if( !( fInfo.Directory?.Exists ?? false))
                {
                    fInfo.Directory?.Create();
                }

                if( !fInfo.Exists)
                {
                    // The empty file makes the next Load throw, and the catch then writes a bare
                    // root.
                    using( fInfo.Create())
                    { }
                }

                XmlDocument doc = new XmlDocument();
                try
                {
                    // On success the document is loaded again after the catch. The second Load
                    // reads the same unchanged file.
                    doc.Load( GlobalStrings.Paths.ApplicationSettings);
                }
                catch
                {
                    // Overwrites an unreadable file with a bare root, so all its earlier contents
                    // are lost and every field keeps its default.
                    using( FileStream outStream = fInfo.Open( FileMode.Create, FileAccess.Write))
                    {
                        using( XmlWriter xWriter = XmlWriter.Create( outStream, App.XmlWriterSettingsUser))
                        {
                            xWriter.WriteStartElement( Strings.ApplicationSettings);
                            xWriter.WriteEndElement();
                        }
                    }
                }

                // Runs after both paths. On the recovery path it reads the freshly written empty
                // root.
                doc.Load( GlobalStrings.Paths.ApplicationSettings);

                // When the root is missing, every field keeps its default and the PathToLogFile
                // fallback does not run.
                XmlNode appSettings = doc.SelectSingleNode( Strings.ApplicationSettings);

                if( appSettings != null)
                {
                    // Each block leaves the field alone when the element is missing, because a
                    // null node gives null text and TryParse fails on null.
                    XmlNode widthNode = appSettings.SelectSingleNode( Strings.Width);
                    // Invariant culture with AllowDecimalPoint accepts "1000" and "1000.0". It
                    // rejects "1000.5", because an int cannot hold a fractional part.
                    if( int.TryParse( widthNode?.InnerText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out int width))
                    {
                        _width = width;
                        NotifyOfPropertyChange( nameof( Width));
                    }

                    XmlNode heightNode = appSettings.SelectSingleNode( Strings.Height);
                    if( int.TryParse( heightNode?.InnerText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out int height))
                    {
                        _height = height;
                        NotifyOfPropertyChange( nameof(Height));
                    }

                    XmlNode leftNode = appSettings.SelectSingleNode( Strings.Left);
                    if( int.TryParse( leftNode?.InnerText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out int left))
                    {
                        _left = left;
                        NotifyOfPropertyChange( nameof(Left));
                    }

                    XmlNode topNode = appSettings.SelectSingleNode( Strings.Top);
                    if( int.TryParse( topNode?.InnerText, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out int top))
                    {
                        _top = top;
                        NotifyOfPropertyChange(nameof(Top));
                    }

                    XmlNode windowStateNode = appSettings.SelectSingleNode( Strings.WindowState);
                    // Enum.TryParse also accepts numeric text, so an element holding "2" parses as
                    // the enum member with that value.
                    if( Enum.TryParse( windowStateNode?.InnerText, out WindowState windowState))
                    {
                        // A window saved as minimized reopens as Normal, so the application never
                        // starts minimised.
                        _windowState = windowState == System.Windows.WindowState.Minimized ? System.Windows.WindowState.Normal : windowState;
                        NotifyOfPropertyChange( nameof(WindowState));
                    }

                    XmlNode comPortNode = appSettings.SelectSingleNode( Strings.ComPort);
                    // The stored value is the port number only: "5" becomes "COM5". Values outside
                    // 0 to 255 are ignored.
                    if( byte.TryParse( comPortNode?.InnerText, out byte comPort))
                    {
                        // A new ComPortClass is built from the number, rather than taken from a
                        // list, so any port from COM0 to COM255 can be restored.
                        _comPort = new ComPortClass( $"COM{comPort}", comPort);
                        NotifyOfPropertyChange( nameof( ComPort));
                    }

                    XmlNode baudRateNode = appSettings.SelectSingleNode( Strings.BaudRate);
                    if( Enum.TryParse( baudRateNode?.InnerText, out EnumBaudRates baudRate))
                    {
                        // A name that parses but is not in BaudRates gives null. The setters and
                        // save code use ?. for that case.
                        _baudRate = BaudRateClass.BaudRates.FirstOrDefault( c => c.Value == baudRate);
                        NotifyOfPropertyChange( nameof( BaudRate));
                    }

                    XmlNode flowControlNode = appSettings.SelectSingleNode( Strings.FlowControl);
                    if( Enum.TryParse( flowControlNode?.InnerText, out EnumFlowControl flowControl))
                    {
                        // As with the baud rate, a parsed name with no matching entry leaves
                        // _flowControl null.
                        _flowControl = FlowControlClass.FlowControls.FirstOrDefault( c => c.Value == flowControl);
                        NotifyOfPropertyChange( nameof( FlowControl));
                    }

                    XmlNode ipAddrNode = appSettings.SelectSingleNode( Strings.IPAddr);
                    // A present element is taken even when it is empty, and only a missing element
                    // keeps the default.
                    if( ipAddrNode != null)
                    {
                        _ipAddr = ipAddrNode.InnerText;
                        NotifyOfPropertyChange( nameof( IPAddr));
                    }

                    XmlNode hostnameNode = appSettings.SelectSingleNode( Strings.Hostname);
                    if( hostnameNode != null)
                    {
                        _hostname = hostnameNode.InnerText;
                        NotifyOfPropertyChange( nameof( Hostname));
                    }

                    XmlNode commandTimeoutNode = appSettings.SelectSingleNode( Strings.CommandTimeout);
                    // Unlike the window values, this uses the current culture and default integer
                    // styles.
                    if( int.TryParse( commandTimeoutNode?.InnerText, out int commandTimeout))
                    {
                        // Any int is accepted, including 0 or negative values, and the constructor
                        // passes it on to the reader unchanged.
                        _commandTimeout = commandTimeout;
                        NotifyOfPropertyChange( nameof( CommandTimeout));
                    }

                    XmlNode flashTimeoutNode = appSettings.SelectSingleNode( Strings.FlashTimeout);
                    if( int.TryParse( flashTimeoutNode?.InnerText, out int flashTimeout))
                    {
                        _flashTimeout = flashTimeout;
                        NotifyOfPropertyChange( nameof( FlashTimeout));
                    }

                    XmlNode showStatusInfoNode = appSettings.SelectSingleNode( Strings.ShowStatusInfo);
                    if( bool.TryParse( showStatusInfoNode?.InnerText, out bool showStatusInfo))
                    {
                        _showStatusInfo = showStatusInfo;
                        NotifyOfPropertyChange( nameof( ShowStatusInfo));
                    }

                    XmlNode showStatusErrorNode = appSettings.SelectSingleNode( Strings.ShowStatusError);
                    if( bool.TryParse( showStatusErrorNode?.InnerText, out bool showStatusError))
                    {
                        _showStatusError = showStatusError;
                        NotifyOfPropertyChange( nameof( ShowStatusError));
                    }

                    XmlNode showStatusWarningNode = appSettings.SelectSingleNode( Strings.ShowStatusWarning);
                    if( bool.TryParse( showStatusWarningNode?.InnerText, out bool showStatusWarning))
                    {
                        _showStatusWarning = showStatusWarning;
                        NotifyOfPropertyChange( nameof( ShowStatusWarning));
                    }

                    XmlNode showNoTagAsWarningNode = appSettings.SelectSingleNode( Strings.ShowNoTagAsWarning);
                    if( bool.TryParse( showNoTagAsWarningNode?.InnerText, out bool showNoTagAsWarning))
                    {
                        _showNoTagAsWarning = showNoTagAsWarning;
                        NotifyOfPropertyChange( nameof( ShowNoTagAsWarning));
                    }

                    XmlNode lcidNode = appSettings.SelectSingleNode( Strings.LCID);
                    if( int.TryParse( lcidNode?.InnerText, out int lcid))
                    {
                        // The value is not checked against known cultures here.
                        _lcid = lcid;
                        NotifyOfPropertyChange( nameof( LCID));
                    }

                    XmlNode autoTagReadOnTabChangeNode = appSettings.SelectSingleNode( Strings.AutoTagReadOnTabChange);
                    if( bool.TryParse( autoTagReadOnTabChangeNode?.InnerText, out bool autoTagReadOnTabChange))
                    {
                        _autoTagReadOnTabChange = autoTagReadOnTabChange;
                        NotifyOfPropertyChange( nameof( AutoTagReadOnTabChange));
                    }

                    XmlNode statusHeightNode = appSettings.SelectSingleNode( Strings.StatusHeight);
                    // uint.TryParse with default styles rejects negative and decimal text, so "-5"
                    // or "120.5" leaves the default of 100.
                    if( uint.TryParse( statusHeightNode?.InnerText, out uint statusHeight))
                    {
                        _statusHeightValue = statusHeight;
                        // Both the numeric property and its GridLength view are notified, because
                        // the field is assigned directly and no setter runs.
                        NotifyOfPropertyChange( nameof( StatusHeightValue));
                        NotifyOfPropertyChange( nameof( StatusHeight));
                    }

                    XmlNode brSplitViewHeightNode = appSettings.SelectSingleNode( Strings.BRSplitViewHeight);
                    if( uint.TryParse( brSplitViewHeightNode?.InnerText, out uint brSplitViewHeight))
                    {
                        _brSplitViewHeight = brSplitViewHeight;
                        NotifyOfPropertyChange( nameof( BRSplitViewHeightValue));
                        NotifyOfPropertyChange( nameof( BRSplitViewHeight));
                    }

                    // An existing list element replaces the collection, even when it is empty. A
                    // missing element keeps what the collection already holds.
                    XmlNode ipAddressesNode = appSettings.SelectSingleNode( Strings.IPAddresses);
                    // The handlers are not attached yet, so Clear and Add here cause no saves.
                    if( ipAddressesNode != null)
                    {
                        IPAddresses.Clear();

                        XmlNodeList ipAddressNodes = ipAddressesNode.SelectNodes( Strings.IPAddress);
                        if( ipAddressNodes != null)
                        {
                            // SelectNodes matches only direct IPAddress children. Entries are
                            // added in document order, and duplicates are kept.
                            foreach( XmlNode ipAddressNode in ipAddressNodes)
                            {
                                IPAddresses.Add( ipAddressNode.InnerText);
                            }
                        }
                    }

                    XmlNode hostnamesNode = appSettings.SelectSingleNode( Strings.Hostnames);
                    if( hostnamesNode != null)
                    {
                        Hostnames.Clear();

                        XmlNodeList hostnameNodes = hostnamesNode.SelectNodes( Strings.Hostname);
                        if( hostnameNodes != null)
                        {
                            // The variable name differs from hostnameNode above, which holds the
                            // single Hostname element.
                            foreach( XmlNode hostnameEntryNode in hostnameNodes)
                            {
                                Hostnames.Add( hostnameEntryNode.InnerText);
                            }
                        }
                    }

                    XmlNode firmwareUpdateFilesNode = appSettings.SelectSingleNode( Strings.FirmwareUpdateFiles);
                    if( firmwareUpdateFilesNode != null)
                    {
                        FirmwareUpdateFiles.Clear();

                        XmlNodeList firmwareUpdateFileNodes = firmwareUpdateFilesNode.SelectNodes( Strings.FirmwareUpdateFile);
                        if( firmwareUpdateFileNodes != null)
                        {
                            foreach( XmlNode firmwareUpdateFileNode in firmwareUpdateFileNodes)
                            {
                                FirmwareUpdateFiles.Add( firmwareUpdateFileNode.InnerText);
                            }
                        }
                    }

                    XmlNode linuxUpdateFilesNode = appSettings.SelectSingleNode( Strings.LinuxUpdateFiles);
                    if( linuxUpdateFilesNode != null)
                    {
                        LinuxUpdateFiles.Clear();

                        XmlNodeList linuxUpdateFileNodes = linuxUpdateFilesNode.SelectNodes( Strings.LinuxUpdateFile);
                        if( linuxUpdateFileNodes != null)
                        {
                            foreach( XmlNode linuxUpdateFileNode in linuxUpdateFileNodes)
                            {
                                LinuxUpdateFiles.Add( linuxUpdateFileNode.InnerText);
                            }
                        }
                    }

                    XmlNode secureConnectionKeyFilesNode = appSettings.SelectSingleNode( Strings.SecureConnectionKeyFiles);
                    if( secureConnectionKeyFilesNode != null)
                    {
                        SecureConnectionKeyFiles.Clear();

                        XmlNodeList secureConnectionKeyFileNodes = secureConnectionKeyFilesNode.SelectNodes( Strings.SecureConnectionKeyFile);
                        if( secureConnectionKeyFileNodes != null)
                        {
                            foreach( XmlNode secureConnectionKeyFileNode in secureConnectionKeyFileNodes)
                            {
                                SecureConnectionKeyFiles.Add( secureConnectionKeyFileNode.InnerText);
                            }
                        }
                    }

                    XmlNode pathToLogFileNode = appSettings.SelectSingleNode( Strings.PathToLogFile);
                    if( pathToLogFileNode != null)
                    {
                        // An empty element gives an empty string here, which the check below
                        // replaces.
                        _pathToLogFile = pathToLogFileNode.InnerText;
                        NotifyOfPropertyChange( nameof( PathToLogFile));
                    }
                    // Applies when the element is missing or blank. The fallback is not written
                    // back until PathToLogFile is set.
                    if( string.IsNullOrWhiteSpace( _pathToLogFile))
                    {
                        // The fallback reaches the file only when PathToLogFile is later set to a
                        // different value.
                        _pathToLogFile = GlobalStrings.Paths.Root;
                        NotifyOfPropertyChange( nameof( PathToLogFile));
                    }

                    XmlNode highlightRRUsNode = appSettings.SelectSingleNode( Strings.HighlightRRUs);
                    if( highlightRRUsNode != null)
                    {
                        HighlightRRUs.Clear();
                        XmlNodeList highlightRRUsNodes = highlightRRUsNode.SelectNodes( Strings.HighlightRRU);
                        if( highlightRRUsNodes != null)
                        {
                            foreach( XmlNode rruNode in highlightRRUsNodes)
                            {
                                // Runs before the standalone check below, so a value present in
                                // both places ends up in the list once.
                                HighlightRRUs.Add( rruNode.InnerText);
                            }
                        }
                    }

                    // Also accepts a single HighlightRRU directly under the root, adding it to the
                    // list only if it is not already there.
                    XmlNode highlightRRUNode = appSettings.SelectSingleNode( Strings.HighlightRRU);
                    if( highlightRRUNode != null)
                    {
                        string rru = highlightRRUNode.InnerText;
                        // Contains uses ordinary string equality, so an entry that differs only in
                        // case is added as a second item.
                        if( !HighlightRRUs.Contains( rru))
                        {
                            HighlightRRUs.Add( rru);
                        }
                    }

                    XmlNode masterKeyNode = appSettings.SelectSingleNode( Strings.MasterKey);
                    // Always assigned. The default is used when the element is missing, and it is
                    // not saved until the property is set.
                    _masterKey = masterKeyNode?.InnerText ?? Defaults.MasterKey;
                    NotifyOfPropertyChange( nameof( MasterKey));
                    
                }
            }
            catch
            { }

            // Runs after any exception too, because the catch above swallows it. Later setter
            // calls therefore save normally.
            _inLoading = false;
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Each assignment goes through its setter, so every changed value is saved separately and
        /// unchanged ones are not written.
        /// </summary>
        public void LoadDefaultLayout()
        {
            // Each assignment may trigger its own file write, so a full reset can rewrite the file
            // up to seven times.
            Width = Defaults.Width;
            Height = Defaults.Height;
            Left = Defaults.Left;
            Top = Defaults.Top;
            WindowState = Defaults.WindowState;
            // Sets the numeric properties, whose setters also notify the GridLength properties
            // StatusHeight and BRSplitViewHeight, so bound row heights update.
            StatusHeightValue = Defaults.StatusHeight;
            BRSplitViewHeightValue = Defaults.BRSplitViewHeight;
        }

        #endregion
    }

    #endregion
}
