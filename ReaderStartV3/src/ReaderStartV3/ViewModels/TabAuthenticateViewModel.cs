/*
 * Runs the authentication tab for a selected tag. It builds challenge messages, sends them through
 * the static ReaderFunctions task wrappers, decrypts the replies with AES and checks them, and it
 * also reads, writes and activates a key slot in user memory and derives diversified keys. Bound
 * properties hold the user's inputs, and each command reads their backing fields directly when it
 * builds a request. Every reader command climbs the same ladder of reader error code, timeout,
 * result flag and per-tag error code. Each outcome sets a glow state and publishes a status
 * message through the event aggregator. The selected Tag and the AES key error flag drive the
 * Can-prefixed guards, and the tag list is refilled by a TID read from every tag in the field, on
 * demand or when the tab activates.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ReaderStartV3.Caliburn;
using ReaderFunctionsClass;
using RRU4DotNetEventHandlerClass;
using RRU4DotNet;
using static RRU4DotNet.CRRU4;

using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderHelperClass;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported under the base tab type, so the shell discovers this tab together with the other
    /// tab view models.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabAuthenticateViewModel : TabViewModelClass
    {
        #region Constructor
        [System.Obsolete]
        private readonly byte[] _predefinedConstant = { 0x96, 0xC5 };
        /// <summary>
        /// Expected first two bytes of a decrypted TAM1 reply. The tag is accepted only when these
        /// bytes and the echoed challenge both match.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM1 = { 0x96, 0xC5 };
        /// <summary>
        /// Expected first two bytes of a decrypted TAM2 reply when TAM2 revision 0 is selected.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM2 = { 0x96, 0xC5 };
        /// <summary>
        /// For TAM2 revision 1 the expected constant depends on the protection mode. This one is
        /// used with Plaintext.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM2_0 = { 0x96, 0xC0 };
        /// <summary>
        /// TAM2 revision 1 constant for CBC.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM2_1 = { 0x96, 0xC1 };
        /// <summary>
        /// TAM2 revision 1 constant for CMAC.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM2_2 = { 0x96, 0xC2 };
        /// <summary>
        /// TAM2 revision 1 constant for CBC_CMAC.
        /// </summary>
        private readonly byte[] _predefinedConstant_C_TAM2_3 = { 0x96, 0xC3 };

        /// <summary>
        /// Shown in development builds, or when the OEM setting enables this tab.
        /// </summary>
        public sealed override bool ShowTab { get; set; } = GlobalDevelopment.DevelopmentTrue || OEMClass.ShowTabAuthenticate;

        /// <summary>
        /// MEF calls this constructor and supplies all four services from its container. The
        /// aggregator, dialog manager and settings go into readonly fields that every command uses,
        /// so none of them may be null when a command runs.
        /// </summary>
        [ImportingConstructor]
        public TabAuthenticateViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, ApplicationSettings applicationSettings, IGlobalReader globalReader)
        {
            // Initialised data and event aggregator needs to publish it
            _eventAggregator = eventAggregator;
            // Subscribing to the event aggregator on the UI thread means handlers can touch bound
            // properties directly.
            _eventAggregator.SubscribeOnUIThread(this);
            // The dialog manager shows the confirmation for key activation, the TAM1 result, the
            // TAM2 exception dialog and the activation results.
            _dialogManager = dialogManager;
            // The settings provide the stored master key, the ShowNoTagAsWarning choice for the
            // tag read and the AutoTagReadOnTabChange switch checked in OnActivateAsync.
            _applicationSettings = applicationSettings;
            // In this class GlobalReader is consulted only for IsConnected, when deciding whether
            // activation of the tab triggers an automatic tag read.
            GlobalReader = globalReader;
        }
        #endregion Constructor

        #region override
        /// <summary>
        /// The tab header text comes from the localized resources, so it follows the UI culture
        /// rather than a fixed string.
        /// </summary>
        public override string DisplayName => Properties.Resources.Authentication;
        /// <summary>
        /// The short label also comes from the localized resources.
        /// </summary>
        public override string Abbreviation => Properties.Resources.AbbreviationAuthenticate;
        #endregion override

        #region public

        #region public Properties
        #region IsBusy
        /// <summary>
        /// The busy flag starts false. The command wrappers raise it before awaiting their task and
        /// lower it afterwards.
        /// </summary>
        private bool _isBusy = false;
        /// <summary>
        /// Set raises the change notification, so a view bound to IsBusy is updated each time a
        /// wrapper starts or finishes a command.
        /// </summary>
        public override bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }
        #endregion IsBusy
        #region SelectedTabIndex
        /// <summary>
        /// Holds the index of the inner tab page. The setter stores the value directly without
        /// going through Set.
        /// </summary>
        private int _selectedTabIndex;
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => _selectedTabIndex = value;
        }
        #endregion SelectedTabIndex
        #region tags
        /// <summary>
        /// The tag list is never edited in place here. ReadDataUntilEndOfBankAnyTask builds a fresh
        /// list and assigns it in one step, so the binding sees a new reference each time.
        /// </summary>
        private List<TagWithDataClass> _tags;
        public List<TagWithDataClass> Tags
        {
            get => _tags;
            set => Set(ref _tags, value);
        }
        #endregion tags
        #region selectedTag
        /// <summary>
        /// The selected tag. Every tag-specific command sends _tag.EPC, which is why each of their
        /// guards requires it to be non-null.
        /// </summary>
        private TagWithDataClass _tag;
        public TagWithDataClass Tag
        {
            get => _tag;
            // The setter compares EPC text and port instead of references. After a list refresh,
            // choosing the entry with the same EPC and port keeps the earlier object, so later
            // writes such as the TAM2 data go to that earlier instance.
            set
            {
                // Update can only be called when Epc (or Port) has changed
                if (_tag == null || value == null || _tag.EPCAsString != value.EPCAsString || _tag.PortAndProperty != value.PortAndProperty)
                {
                    // The field is stored before the notifications, so the guards read the new tag
                    // when the view re-evaluates them.
                    _tag = value;
                    // Setting null always takes this path because of the null checks above, so
                    // clearing the selection disables all tag commands.
                    NotifyOfPropertyChange(() => Tag);
                    // CanExecute
                    NotifyOfPropertyChange(() => CanUntraceableSpecific);
                    NotifyOfPropertyChange(() => CanAuthenticateSpecificTAM1);
                    NotifyOfPropertyChange(() => CanAuthenticateSpecificTAM2);
                    NotifyOfPropertyChange(() => CanGetNXPUCODEAESKey);
                    NotifyOfPropertyChange(() => CanSetNXPUCODEAESKey);
                    NotifyOfPropertyChange(() => CanActivateNXPUCODEAESKey);
                    NotifyOfPropertyChange(() => CanGetTIDAsDiversificationData);
                    NotifyOfPropertyChange(() => CanGetEPCAsDiversificationData);
                }
            }
        }
        #endregion selectedTag

        #region KeyID
        /// <summary>
        /// The key slot number. It goes into byte 1 of both TAM messages and selects the
        /// user-memory address 0xC0 + 16 * ID for reading, writing and activating the key. For
        /// example, ID 2 gives address 0xE0.
        /// </summary>
        private byte _keyID = 0;
        /// <summary>
        /// The property is nullable so a numeric input box can bind to it, while the backing field
        /// stays a plain byte.
        /// </summary>
        public byte? KeyID
        {
            get => _keyID;
            // A cleared numeric box delivers null, which is stored as key ID 0.
            set => Set(ref _keyID, value.GetValueOrDefault());
        }
        #endregion KeyID

        #region AESKeyAsString
        /// <summary>
        /// The entered key as text. It starts null, which matches the error flag's initial true
        /// value.
        /// </summary>
        private string _aesKeyAsString = null;
        public string AESKeyAsString
        {
            get => _aesKeyAsString;
            set
            {
                // The error flag is recalculated only when the text actually changes, because Set
                // returns false for an equal value.
                if (Set(ref _aesKeyAsString, value))
                {
                    // Only the length is checked: 32 characters are 16 bytes, one AES-128 key.
                    // Non-hex characters pass this check and fail later in the hex conversion.
                    AESKeyAsStringHasError = _aesKeyAsString == null || string.IsNullOrWhiteSpace(_aesKeyAsString) || _aesKeyAsString.Length != 32;
                }
            }
        }
        /// <summary>
        /// The flag starts true, so the key-dependent commands are disabled until a 32-character
        /// key has been entered, read from the tag or copied in.
        /// </summary>
        private bool _aesKeyAsStringHasError = true;
        public bool AESKeyAsStringHasError
        {
            // The setter is private, so only the AESKeyAsString setter can change the error state.
            private set
            {
                // Set returns false when the value is unchanged, so the CanExecute notifications
                // fire only when the error state flips.
                if (Set(ref _aesKeyAsStringHasError, value))
                {
                    // CanExecute
                    NotifyOfPropertyChange(() => CanAuthenticateSpecificTAM1);
                    NotifyOfPropertyChange(() => CanAuthenticateSpecificTAM2);
                    NotifyOfPropertyChange(() => CanSetNXPUCODEAESKey);
                    NotifyOfPropertyChange(() => CanActivateNXPUCODEAESKey);
                }
            }
            // The guards read the backing field directly, but bindings use this getter.
            get => _aesKeyAsStringHasError;
        }
        #endregion AESKeyAsString
        #region CryptoSuite
        /// <summary>
        /// Defaults to AES128. Its Value is cast to a byte and sent as the crypto suite argument in
        /// both the TAM1 and the TAM2 request.
        /// </summary>
        private CryptoSuiteClass _cryptoSuite = CryptoSuiteClass.AES128;
        public CryptoSuiteClass CryptoSuite
        {
            get => _cryptoSuite;
            set => Set(ref _cryptoSuite, value);
        }
        #endregion CryptoSuite

        #region password
        /// <summary>
        /// The text shown in the password box. It starts as "0" to agree with the parsed value
        /// below.
        /// </summary>
        private string _passwordAsString = "0";
        /// <summary>
        /// The parsed access password. Every reader command sends this value, never the text.
        /// </summary>
        private uint _password = 0;
        public string PasswordAsString
        {
            get => _passwordAsString;
            set
            {
                // Parsing happens only when the text really changes.
                if (Set(ref _passwordAsString, value))
                {
                    // No Error and if Error convert is false, correct it
                    if (!uint.TryParse(_passwordAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _password))
                    {
                        // With AllowHexSpecifier the text is read as plain hex without a "0x"
                        // prefix, so "1A2B" gives 0x1A2B. When parsing fails, TryParse leaves
                        // _password at 0, so the text becomes "0" and password 0 is sent. For
                        // example, "0x12" or "XYZ" both end up as 0.
                        _passwordAsString = _password.ToString("X");
                    }
                }
            }
        }
        #endregion password

        #region UntraceableU
        /// <summary>
        /// The default deasserts U. The request only receives a bool that is true when AssertU is
        /// selected.
        /// </summary>
        private UntraceableUClass _untraceableU = UntraceableUClass.UntraceableUDeassertU;
        public UntraceableUClass UntraceableU
        {
            get => _untraceableU;
            set => Set(ref _untraceableU, value);
        }
        #endregion

        #region EPC
        /// <summary>
        /// The EPC option is shifted into the upper 3 bits of one request byte, and NewEPCLength
        /// fills the lower 5 bits.
        /// </summary>
        private UntraceableEPCClass _untraceableEPC = UntraceableEPCClass.UntraceableEPCShowMemoryAboveEPC;
        public UntraceableEPCClass UntraceableEPC
        {
            get => _untraceableEPC;
            set => Set(ref _untraceableEPC, value);
        }
        /// <summary>
        /// Only the low 5 bits of the length are sent. For example, with EPC option value 1 and
        /// length 6 the byte is 0x20 | 0x06 = 0x26, while a length of 40 is masked to 8.
        /// </summary>
        private byte _newEPCLength = 0;
        public byte? NewEPCLength
        {
            get => _newEPCLength;
            set => Set(ref _newEPCLength, value.GetValueOrDefault());
        }
        #endregion

        #region TID
        /// <summary>
        /// The TID option's Value is cast straight to the byte sent to the reader.
        /// </summary>
        private UntraceableTIDClass _untraceableTID = UntraceableTIDClass.UntraceableTIDHideNone;
        public UntraceableTIDClass UntraceableTID
        {
            get => _untraceableTID;
            set => Set(ref _untraceableTID, value);
        }
        #endregion

        #region User
        /// <summary>
        /// The user-memory option reaches the reader as a bool that is true only for Hide.
        /// </summary>
        private UntraceableUserClass _untraceableUser = UntraceableUserClass.UntraceableUserShow;
        public UntraceableUserClass UntraceableUser
        {
            get => _untraceableUser;
            set => Set(ref _untraceableUser, value);
        }
        #endregion
        #region Range
        /// <summary>
        /// The range option's Value is cast straight to a byte in the request.
        /// </summary>
        private UntraceableRangeClass _untraceableRange = UntraceableRangeClass.UntraceableRangeNormal;
        public UntraceableRangeClass UntraceableRange
        {
            get => _untraceableRange;
            set => Set(ref _untraceableRange, value);
        }
        #endregion Range

        #region TAM2BlockSize
        /// <summary>
        /// The block size value is shifted into bit 4 of the TAM2 header byte.
        /// </summary>
        private TAM2BlockSizeClass _tam2BlockSize = TAM2BlockSizeClass.TAM2BlockSize64;
        public TAM2BlockSizeClass TAM2BlockSize
        {
            get => _tam2BlockSize;
            set => Set(ref _tam2BlockSize, value);
        }
        #endregion TAM2BlockSize

        #region TAM2Revision
        /// <summary>
        /// The revision sets bit 3 of the TAM2 header. It also decides which expected constant the
        /// decrypted reply is compared with.
        /// </summary>
        private TAM2RevisionClass _tam2Revision = TAM2RevisionClass.TAM2Revision0;
        public TAM2RevisionClass TAM2Revision
        {
            get => _tam2Revision;
            set => Set(ref _tam2Revision, value);
        }
        #endregion TAM2Revision

        #region TAM2Profile
        /// <summary>
        /// The profile fills the upper nibble of message byte 12. Its Key is shown in the data bank
        /// label after a successful TAM2 authentication.
        /// </summary>
        private TAM2ProfileClass _tam2Profile = TAM2ProfileClass.TAM2ProfileEPC;
        public TAM2ProfileClass TAM2Profile
        {
            get => _tam2Profile;
            set => Set(ref _tam2Profile, value);
        }
        #endregion TAM2Profile

        #region TAM2Offset
        /// <summary>
        /// The offset is used twice: divided by 64 for the 12-bit field in the message, and divided
        /// by 16 for the first word address shown in the TAM2 data list.
        /// </summary>
        private int _tam2Offset = 0;
        public int? TAM2Offset
        {
            get => _tam2Offset;
            set => Set(ref _tam2Offset, value.GetValueOrDefault());
        }
        #endregion TAM2Offset
        #region TAM2BlockCount
        /// <summary>
        /// The default of 64 encodes as nibble 0. Values outside 64 to 1024 wrap when cast. For
        /// example, 0 gives (0 - 1) &lt;&lt; 4, which becomes 0xF0, and 1088 gives 16 &lt;&lt; 4,
        /// which becomes 0x00.
        /// </summary>
        private int _tam2BlockCount = 64;
        public int? TAM2BlockCount
        {
            get => _tam2BlockCount;
            set => Set(ref _tam2BlockCount, value.GetValueOrDefault());
        }
        #endregion TAM2BlockCount
        #region TAM2ProtMode
        /// <summary>
        /// The protection mode fills the lower nibble of message byte 14. It selects the Revision1
        /// constant and decides whether the memory data after the first block is taken as is or
        /// decrypted in CBC.
        /// </summary>
        private TAM2ProtModeClass _tam2ProtMode = TAM2ProtModeClass.TAM2ProtModeCBC;
        public TAM2ProtModeClass TAM2ProtMode
        {
            get => _tam2ProtMode;
            set => Set(ref _tam2ProtMode, value);
        }
        #endregion TAM2ProtMode

        #region AuthenticateTAM1Challenge
        /// <summary>
        /// The TAM1 challenge as spaced hex for display. The comparison itself uses the local byte
        /// array.
        /// </summary>
        private string _authenticateTAM1Challenge = null;
        public string AuthenticateTAM1Challenge
        {
            get => _authenticateTAM1Challenge;
            set => Set(ref _authenticateTAM1Challenge, value);
        }
        #endregion
        #region AuthenticateTAM1ChallengeReply
        /// <summary>
        /// The raw TAM1 reply bytes as spaced hex, set before decryption so they stay visible even
        /// when decryption throws.
        /// </summary>
        private string _authenticateTAM1ChallengeReply = null;
        public string AuthenticateTAM1ChallengeReply
        {
            get => _authenticateTAM1ChallengeReply;
            set => Set(ref _authenticateTAM1ChallengeReply, value);
        }
        #endregion
        #region AuthenticateTAM1AESDecryptionConstant
        /// <summary>
        /// The first two decrypted bytes, shown so the user can compare them with the expected
        /// constant.
        /// </summary>
        private string _authenticateTAM1AESDecryptionConstant = null;
        public string AuthenticateTAM1AESDecryptionConstant
        {
            get => _authenticateTAM1AESDecryptionConstant;
            set => Set(ref _authenticateTAM1AESDecryptionConstant, value);
        }
        #endregion
        #region AuthenticateTAM1AESDecryptionRandom
        /// <summary>
        /// The four random bytes from the decrypted reply. They are displayed but take no part in
        /// the check.
        /// </summary>
        private string _authenticateTAM1AESDecryptionRandom = null;
        public string AuthenticateTAM1AESDecryptionRandom
        {
            get => _authenticateTAM1AESDecryptionRandom;
            set => Set(ref _authenticateTAM1AESDecryptionRandom, value);
        }
        #endregion
        #region AuthenticateTAM1AESDecryptionChallenge
        /// <summary>
        /// The ten decrypted bytes that should echo the challenge sent in the message.
        /// </summary>
        private string _authenticateTAM1AESDecryptionChallenge = null;
        public string AuthenticateTAM1AESDecryptionChallenge
        {
            get => _authenticateTAM1AESDecryptionChallenge;
            set => Set(ref _authenticateTAM1AESDecryptionChallenge, value);
        }
        #endregion
        #region AuthenticateTAM1AESDecryption
        /// <summary>
        /// The whole decrypted reply as spaced hex, covering all blocks and not only the 16 bytes
        /// that are parsed.
        /// </summary>
        private string _authenticateTAM1AESDecryption = null;
        public string AuthenticateTAM1AESDecryption
        {
            get => _authenticateTAM1AESDecryption;
            set => Set(ref _authenticateTAM1AESDecryption, value);
        }
        #endregion AuthenticateTAM1AESDecryption

        #region AuthenticateAnyTAM1Union
        public bool AuthenticateAnyTAM1IsBusy { get; }
        #endregion AuthenticateAnyTAM1Union

        #region AuthenticateAnyTAM2Union
        public bool AuthenticateAnyTAM2IsBusy { get; }

        /// <summary>
        /// Caliburn.Micro binds public methods to controls of the same name. This one has no
        /// Can-prefixed guard, so it is enabled even without a selected tag. It awaits the task so
        /// IsBusy is lowered only after Tags has been replaced.
        /// </summary>
        public async void ReadDataUntilEndOfBankAny()
        {
            // Raised before the await, so the view shows the busy state while the reader runs.
            IsBusy = true;
            await ReadDataUntilEndOfBankAnyTask();
            IsBusy = false;
        }

        #endregion AuthenticateAnyTAM2Union

        #region UntraceableSpecificGlowState
        /// <summary>
        /// Each glow state property is the feedback indicator of one command. The command sets it
        /// to OK or Error, or Warning for the tag read, and a later run overwrites the previous
        /// value.
        /// </summary>
        private Glow.State.GlowState _untraceableSpecificGlowState;
        public Glow.State.GlowState UntraceableSpecificGlowState
        {
            get => _untraceableSpecificGlowState;
            set => Set(ref _untraceableSpecificGlowState, value);
        }
        #endregion UntraceableSpecificGlowState
        #region AuthenticateSpecificTAM1GlowState
        /// <summary>
        /// Set to OK only when both the constant and the echoed challenge match, and to Error on
        /// every other TAM1 outcome, including exceptions.
        /// </summary>
        private Glow.State.GlowState _authenticateSpecificTAM1GlowState;
        public Glow.State.GlowState AuthenticateSpecificTAM1GlowState
        {
            get => _authenticateSpecificTAM1GlowState;
            set => Set(ref _authenticateSpecificTAM1GlowState, value);
        }
        #endregion AuthenticateSpecificTAM1GlowState
        #region AuthenticateSpecificTAM2GlowState
        /// <summary>
        /// Set by the TAM2 command for the last tag entry processed.
        /// </summary>
        private Glow.State.GlowState _authenticateSpecificTAM2GlowState;
        public Glow.State.GlowState AuthenticateSpecificTAM2GlowState
        {
            get => _authenticateSpecificTAM2GlowState;
            set => Set(ref _authenticateSpecificTAM2GlowState, value);
        }
        #endregion AuthenticateSpecificTAM2GlowState
        #region ReadDataUntilEndOfBankGlowState
        /// <summary>
        /// The only indicator here that can become Warning, and only for a NoTag result when the
        /// settings ask for it.
        /// </summary>
        private Glow.State.GlowState _readDataUntilEndOfBankGlowState;
        public Glow.State.GlowState ReadDataUntilEndOfBankGlowState
        {
            get => _readDataUntilEndOfBankGlowState;
            set => Set(ref _readDataUntilEndOfBankGlowState, value);
        }
        #endregion ReadDataUntilEndOfBankGlowState
        #region GetNXPUCODEAESKeyGlowState
        /// <summary>
        /// Set to OK as soon as the read command succeeds, even if the single tag entry then
        /// reports no data.
        /// </summary>
        private Glow.State.GlowState _getNXPUCODEAESKeyGlowState;
        public Glow.State.GlowState GetNXPUCODEAESKeyGlowState
        {
            get => _getNXPUCODEAESKeyGlowState;
            set => Set(ref _getNXPUCODEAESKeyGlowState, value);
        }
        #endregion GetNXPUCODEAESKeyGlowState
        #region SetNXPUCODEAESKeyGlowState
        /// <summary>
        /// Set to OK on command success, before the per-tag error codes are examined.
        /// </summary>
        private Glow.State.GlowState _setNXPUCODEAESKeyGlowState;
        public Glow.State.GlowState SetNXPUCODEAESKeyGlowState
        {
            get => _setNXPUCODEAESKeyGlowState;
            set => Set(ref _setNXPUCODEAESKeyGlowState, value);
        }
        #endregion SetNXPUCODEAESKeyGlowState
        #region ActivateNXPUCODEAESKeyGlowState
        /// <summary>
        /// Set to OK only after the activation write succeeds. Read failures, key mismatches and
        /// locked memory all set Error.
        /// </summary>
        private Glow.State.GlowState _activateNXPUCODEAESKeyGlowState;
        public Glow.State.GlowState ActivateNXPUCODEAESKeyGlowState
        {
            get => _activateNXPUCODEAESKeyGlowState;
            set => Set(ref _activateNXPUCODEAESKeyGlowState, value);
        }
        #endregion ActivateNXPUCODEAESKeyGlowState
        #region TAM1HSMGlowState
        private Glow.State.GlowState _tam1HSMGlowState;
        public Glow.State.GlowState TAM1HSMGlowState
        {
            get => _tam1HSMGlowState;
            set => Set(ref _tam1HSMGlowState, value);
        }
        #endregion TAM1HSMGlowState
        #region TAM2HSMGlowState
        private Glow.State.GlowState _tam2HSMGlowState;
        public Glow.State.GlowState TAM2HSMGlowState
        {
            get => _tam2HSMGlowState;
            set => Set(ref _tam2HSMGlowState, value);
        }
        #endregion TAM2HSMGlowState

        #region DiversificationDataAsString
        /// <summary>
        /// Filled as continuous hex from the TID or EPC read, or typed in by the user. It is parsed
        /// with HexToByteList when the diversified key is calculated.
        /// </summary>
        private string _diversificationDataAsString;
        public string DiversificationDataAsString
        {
            get => _diversificationDataAsString;
            set => Set(ref _diversificationDataAsString, value);
        }
        #endregion DiversificationDataAsString
        #region MasterKeyAsString
        /// <summary>
        /// The master key text. It is loaded from settings, generated randomly or typed in, and is
        /// saved back to settings only through SaveMasterKey.
        /// </summary>
        private string _masterKeyAsString;
        public string MasterKeyAsString
        {
            get => _masterKeyAsString;
            set => Set(ref _masterKeyAsString, value);
        }
        #endregion MasterKeyAsString
        #region DiversifiedKeyAsString
        /// <summary>
        /// The result of the diversification as continuous hex, two characters per byte.
        /// CopyDiversifiedKey moves it into the AES key field.
        /// </summary>
        private string _diversifiedKeyAsString;
        public string DiversifiedKeyAsString
        {
            get => _diversifiedKeyAsString;
            set => Set(ref _diversifiedKeyAsString, value);
        }
        #endregion DiversifiedKeyAsString

        #region GetTIDAsDiversificationDataGlowState
        /// <summary>
        /// Set by the TID-based diversification read. Error covers a tag error and any answer count
        /// other than one.
        /// </summary>
        private Glow.State.GlowState _getTIDAsDiversificationDataGlowState;
        public Glow.State.GlowState GetTIDAsDiversificationDataGlowState
        {
            get => _getTIDAsDiversificationDataGlowState;
            set => Set(ref _getTIDAsDiversificationDataGlowState, value);
        }
        #endregion GetTIDAsDiversificationDataGlowState
        #region GetEPCAsDiversificationDataGlowState
        /// <summary>
        /// Set by the EPC-based diversification read, with the same one-answer rule as the TID
        /// variant.
        /// </summary>
        private Glow.State.GlowState _getEPCAsDiversificationDataGlowState;
        public Glow.State.GlowState GetEPCAsDiversificationDataGlowState
        {
            get => _getEPCAsDiversificationDataGlowState;
            set => Set(ref _getEPCAsDiversificationDataGlowState, value);
        }
        #endregion GetEPCAsDiversificationDataGlowState
        #region MasterKeyStaticGlowState
        /// <summary>
        /// Set to OK unconditionally when the stored master key is loaded, whatever text the
        /// settings hold.
        /// </summary>
        private Glow.State.GlowState _masterKeyStaticGlowState;
        public Glow.State.GlowState MasterKeyStaticGlowState
        {
            get => _masterKeyStaticGlowState;
            set => Set(ref _masterKeyStaticGlowState, value);
        }
        #endregion MasterKeyStaticGlowState
        #region MasterKeyRandomGlowState
        /// <summary>
        /// Always ends as OK, because the local generator takes over whenever the reader cannot
        /// supply random data.
        /// </summary>
        private Glow.State.GlowState _masterKeyRandomGlowState;
        public Glow.State.GlowState MasterKeyRandomGlowState
        {
            get => _masterKeyRandomGlowState;
            set => Set(ref _masterKeyRandomGlowState, value);
        }
        #endregion MasterKeyRandomGlowState
        #region CalculateDiversifiedKeyGlowState
        /// <summary>
        /// Reflects the result flag returned by the HSM diversification call.
        /// </summary>
        private Glow.State.GlowState _calculateDiversifiedKeyGlowState;
        public Glow.State.GlowState CalculateDiversifiedKeyGlowState
        {
            get => _calculateDiversifiedKeyGlowState;
            set => Set(ref _calculateDiversifiedKeyGlowState, value);
        }
        #endregion CalculateDiversifiedKeyGlowState
        #region CopyDiversifiedKeyGlowState
        /// <summary>
        /// Set to OK after the copy, even if the copied text then fails the 32-character check.
        /// </summary>
        private Glow.State.GlowState _copyDiversifiedKeyGlowState;
        public Glow.State.GlowState CopyDiversifiedKeyGlowState
        {
            get => _copyDiversifiedKeyGlowState;
            set => Set(ref _copyDiversifiedKeyGlowState, value);
        }
        #endregion CopyDiversifiedKeyGlowState
        #region SetNXPUCODEAESDiversifiedKeyGlowState
        private Glow.State.GlowState _setNXPUCODEAESDiversifiedKeyGlowState;
        public Glow.State.GlowState SetNXPUCODEAESDiversifiedKeyGlowState
        {
            get => _setNXPUCODEAESDiversifiedKeyGlowState;
            set => Set(ref _setNXPUCODEAESDiversifiedKeyGlowState, value);
        }
        #endregion SetNXPUCODEAESDiversifiedKeyGlowState
        #region ActivateNXPUCODEAESDiversifiedKeyGlowState
        private Glow.State.GlowState _activateNXPUCODEAESDiversifiedKeyGlowState;
        public Glow.State.GlowState ActivateNXPUCODEAESDiversifiedKeyGlowState
        {
            get => _activateNXPUCODEAESDiversifiedKeyGlowState;
            set => Set(ref _activateNXPUCODEAESDiversifiedKeyGlowState, value);
        }
        #endregion ActivateNXPUCODEAESDiversifiedKeyGlowState
        #endregion public Properties

        #region UntraceableSpecificCommand
        /// <summary>
        /// Needs only a selected tag. The untraceable command does not use the AES key, so the key
        /// error flag does not disable it.
        /// </summary>
        public bool CanUntraceableSpecific => _tag != null;
        /// <summary>
        /// The public wrapper keeps IsBusy raised for the duration of the reader call.
        /// </summary>
        public async void UntraceableSpecific()
        {
            IsBusy = true;
            await UntraceableSpecificTask();
            IsBusy = false;
        }
        /// <summary>
        /// Sends one untraceable request for the selected EPC using the current option fields and
        /// password. It then reports the result through the glow state and the status bar.
        /// </summary>
        private async Task UntraceableSpecificTask()
        {
            // The fourth argument packs two fields into one byte: the EPC option in bits 5 to 7
            // and the new EPC length in bits 0 to 4, as worked out at the NewEPCLength field.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncUntraceableSpecific> taskResult = await ReaderFunctions.SyncUntraceableSpecificTask(
                 _tag.EPC,
                 _password,
                 _untraceableU.Value == UntraceableUClass.UntraceableUEnum.AssertU,
                 (byte)((byte)_untraceableEPC.Value << 5 | (_newEPCLength & 0x1F)),
                 (byte)_untraceableTID.Value,
                 _untraceableUser.Value == UntraceableUserClass.UntraceableUserEnum.Hide,
                 (byte)_untraceableRange.Value);
            // Errors are checked in a fixed order: the reader error code, then timeout, then the
            // command result flag, then a tag error per EPC entry. ResultData is read only after
            // the first two checks pass.
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                // ResultData is read only after the reader call succeeded and did not time out, so
                // it is never touched on those failures.
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // The glow state is set to OK before the per-tag loop, so per-tag errors
                        // reported below do not change it.
                        UntraceableSpecificGlowState = Glow.State.GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncUntraceableSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // A successful command can still carry per-tag errors. Each tag is
                        // reported on its own, and the glow state stays Ready.
                        foreach (tEPCListEntry epcListEntry in taskResult.ResultData.EPCList)
                        {
                            // Each returned entry is reported on its own: entries without an error
                            // code as Info, all others as Error, each with its formatted EPC.
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        // The command reached the reader but did not succeed. The translated
                        // result flag tells the user why.
                        UntraceableSpecificGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncUntraceableSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    // A timeout is reported without touching ResultData, which need not be filled
                    // in that case.
                    UntraceableSpecificGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncUntraceableSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                // A reader-level failure such as a communication error is translated and reported.
                // The reader answered nothing usable.
                UntraceableSpecificGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncUntraceableSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }
        }
        #endregion UntraceableSpecificCommand

        #region AuthenticateSpecificTAM1Command
        /// <summary>
        /// TAM1 needs both a selected tag and a key of 32 characters, because the reply is
        /// decrypted locally with that key.
        /// </summary>
        public bool CanAuthenticateSpecificTAM1 => _tag != null && !_aesKeyAsStringHasError;
        /// <summary>
        /// IsBusy is also lowered inside the task before its dialog, so this final reset matters
        /// only for the paths that show no dialog.
        /// </summary>
        public async void AuthenticateSpecificTAM1()
        {
            IsBusy = true;
            await AuthenticateSpecificTAM1Task();
            IsBusy = false;
        }
        /// <summary>
        /// Builds a TAM1 challenge, sends it, decrypts each reply with the entered key and checks
        /// the result. Display strings, dialogs, status messages and the glow state report the
        /// outcome.
        /// </summary>
        private async Task AuthenticateSpecificTAM1Task()
        {
            // TAM1 message layout is 12 bytes: byte 0 is 0x00, byte 1 is the key ID, and bytes 2
            // to 11 are a 10-byte random challenge. The length is passed to the reader in bits, so
            // 12 bytes become 96.
            byte[] messageLoad = new byte[1 + 1 + 10];
            // The challenge is kept as a separate array because the decrypted echo is later
            // compared with it byte for byte.
            byte[] challenge = new byte[10];
            using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
            {
                // A fresh cryptographic random challenge is drawn for each attempt. Its later
                // comparison with the decrypted reply is what proves the tag holds the key.
                randomNumberGenerator.GetBytes(challenge);
            }
            // Byte 0 stays 0x00. Only the key ID and the challenge vary between requests.
            messageLoad[0] = 0x00;
            // The key ID selects the slot on the tag whose key should answer. It must be the slot
            // that holds the key entered in the text box.
            messageLoad[1] = _keyID;
            // The challenge fills bytes 2 to 11, the rest of the 12-byte message.
            Array.Copy(challenge, 0, messageLoad, 2, challenge.Length);
            // The challenge is kept locally in the variable. This display string is only for the
            // user.
            AuthenticateTAM1Challenge = string.Join(" ", challenge.Select(c => c.ToString("X2")));
            // Results from the previous attempt are cleared first, so a failed attempt never shows
            // stale decryption values.
            AuthenticateTAM1ChallengeReply = null;
            AuthenticateTAM1AESDecryptionConstant = null;
            AuthenticateTAM1AESDecryptionRandom = null;
            AuthenticateTAM1AESDecryptionChallenge = null;
            AuthenticateTAM1AESDecryption = null;
            // The length argument is 8 * 12 = 96 bits, and the crypto suite byte comes from the
            // selected CryptoSuite value.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncAuthenticateSpecific> taskResult = await ReaderFunctions.SyncAuthenticateSpecificTask(
                 _tag.EPC,
                 _password,
                 (byte)_cryptoSuite.Value,
                 (ushort)(8 * messageLoad.Length),
                 messageLoad);
            // The same check ladder as the other commands. Each failing level sets the TAM1 glow
            // state to Error and reports the translated reason.
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // The command-level success message comes before any per-tag check, so a
                        // later authentication failure appears after it in the status list.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // Each entry overwrites the display strings and the glow state. When
                        // several entries answer, the last one processed is what the user sees.
                        foreach (tEPCListEntry epcListEntry in taskResult.ResultData.EPCList)
                        {
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // A reply without message bytes is reported as "no data" and
                                // treated as an authentication error.
                                if (epcListEntry.stGen2V2Message.rgubMessage != null && epcListEntry.stGen2V2Message.udwMessageLength > 0)
                                {
                                    // The raw reply is shown before decryption, so even a reply
                                    // that fails to decrypt can be inspected.
                                    AuthenticateTAM1ChallengeReply = string.Join(" ", epcListEntry.stGen2V2Message.rgubMessage.Select(c => c.ToString("X2")));
                                    // The AES object is disposed after each entry, and the key is
                                    // set again for every entry from the current text.
                                    using (AesManaged aesManaged = new AesManaged())
                                    {
                                        try
                                        {
                                            // The three buffers are 2 + 4 + 10 = 16 bytes
                                            // together, one AES block.
                                            byte[] constant = new byte[2]; // PredefinedConstantTAM1
                                            byte[] rnd = new byte[4];
                                            byte[] decryptedChallenge = new byte[10];
                                            // The entered key must be 32 hex characters here.
                                            // Anything that does not convert to a valid AES key
                                            // size makes the Key setter throw, and the catch below
                                            // reports it.
                                            aesManaged.Key = _aesKeyAsString.HexToByteList().ToArray();
                                            // ECB without padding decrypts each 16-byte block on
                                            // its own. A reply whose length is not a multiple of
                                            // 16 throws and is reported through the catch.
                                            aesManaged.Mode = CipherMode.ECB;
                                            aesManaged.Padding = PaddingMode.None;
                                            // The whole reply is decrypted. For example, a 32-byte
                                            // reply yields 32 bytes, of which only the first 16
                                            // are split up below.
                                            byte[] decryptedText = aesManaged.CreateDecryptor().TransformFinalBlock(epcListEntry.stGen2V2Message.rgubMessage, 0, epcListEntry.stGen2V2Message.rgubMessage.Length);
                                            // The full decrypted text is shown even when the
                                            // length check below fails.
                                            AuthenticateTAM1AESDecryption = string.Join(" ", decryptedText.Select(c => c.ToString("X2")));
                                            // 2+4+10=16
                                            if (decryptedText.Length >= constant.Length + rnd.Length + decryptedChallenge.Length)
                                            {
                                                // Bytes 0 to 1 hold the constant, 2 to 5 the random
                                                // part, and 6 to 15 the echoed challenge.
                                                Array.Copy(decryptedText, 0, constant, 0, constant.Length);
                                                Array.Copy(decryptedText, constant.Length, rnd, 0, rnd.Length);
                                                Array.Copy(decryptedText, constant.Length + rnd.Length, decryptedChallenge, 0, decryptedChallenge.Length);
                                                AuthenticateTAM1AESDecryptionConstant = string.Join(" ", constant.Select(c => c.ToString("X2")));
                                                AuthenticateTAM1AESDecryptionRandom = string.Join(" ", rnd.Select(c => c.ToString("X2")));
                                                AuthenticateTAM1AESDecryptionChallenge = string.Join(" ", decryptedChallenge.Select(c => c.ToString("X2")));
                                            }

                                            // Busy is cleared before the modal dialog is awaited.
                                            // Otherwise the busy state would stay over the tab
                                            // while the dialog waits for the user.
                                            IsBusy = false;
                                            // Both the constant and the echoed challenge must
                                            // match. The 4 random bytes are shown but not checked.
                                            if (constant.SequenceEqual(_predefinedConstant_C_TAM1) && decryptedChallenge.SequenceEqual(challenge))
                                            {
                                                // The dialog is awaited before the status message
                                                // and the glow state, so those update only after the
                                                // user closes it.
                                                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.Authentication, Properties.Resources.Successful, MahApps.Metro.IconPacks.PackIconMaterialKind.CommentCheck));
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.Authentication + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                                                AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.OK;
                                            }
                                            else
                                            {
                                                // A mismatch also covers a reply shorter than 16
                                                // bytes: the constant buffer then stays 00 00, which
                                                // cannot equal the expected constant.
                                                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.Authentication, Properties.Resources.Failed, MahApps.Metro.IconPacks.PackIconMaterialKind.CommentAlert));
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.Authentication + ": " + Properties.Resources.Failed, EnumMessageType.Error));
                                                AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Any exception from key conversion, key assignment or
                                            // decryption ends here. It is reported only in the
                                            // status bar, without a dialog.
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + e.Message, EnumMessageType.Error));
                                            AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                                        }
                                    }
                                }
                                else
                                {
                                    // This covers a null message or a zero reported length. The
                                    // display strings stay cleared from the start of the attempt.
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                                    AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                                }
                            }
                            else
                            {
                                // A tag-level error means the tag did not answer the challenge
                                // properly, so no decryption is tried.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error));
                                AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                            }
                        }
                    }
                    else
                    {
                        // A non-success result flag means no reply entries are examined at all.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // On a timeout only the challenge display remains filled.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader failure leaves the cleared decryption fields empty.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                AuthenticateSpecificTAM1GlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion AuthenticateSpecificTAM1Command

        #region AuthenticateSpecificTAM2Command
        /// <summary>
        /// TAM2 has the same requirements as TAM1: a selected tag and a 32-character key.
        /// </summary>
        public bool CanAuthenticateSpecificTAM2 => _tag != null && !_aesKeyAsStringHasError;
        /// <summary>
        /// For TAM2, IsBusy stays raised until the whole task returns, including while the
        /// exception dialog is open.
        /// </summary>
        public async void AuthenticateSpecificTAM2()
        {
            IsBusy = true;
            await AuthenticateSpecificTAM2Task();
            IsBusy = false;
        }
        /// <summary>
        /// Builds a TAM2 message from the header options, key ID, challenge and memory range. It
        /// sends it, checks the first decrypted block of each reply, and for a valid reply converts
        /// the memory data into 16-bit words on the selected tag.
        /// </summary>
        private async Task AuthenticateSpecificTAM2Task()
        {
            // TAM2 message layout is 15 bytes, or 120 bits. It holds a header byte, the key ID,
            // the 10-byte challenge, then 3 bytes of profile, offset, block count and protection
            // mode.
            byte[] messageLoad = new byte[1 + 1 + 10 + 1 + 1 + 1];
            // A fresh challenge is drawn for every attempt, as in TAM1.
            byte[] challenge = new byte[10];
            using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
            {
                randomNumberGenerator.GetBytes(challenge);
            }
            // The header starts at 0x20. The block size goes into bit 4 and the revision into bit
            // 3. For example, with block size value 1 and revision value 1 the header becomes 0x20
            // | 0x10 | 0x08 = 0x38.
            messageLoad[0] = 0x20;
            // The block size value is cast to a byte and shifted to bit 4. The header thereby
            // depends on the current option selection.
            messageLoad[0] |= (byte)((byte)_tam2BlockSize.Value << 4);
            messageLoad[0] |= (byte)((byte)_tam2Revision.Value << 3);
            // The key ID goes into byte 1, as in TAM1.
            messageLoad[1] = _keyID;
            // The challenge fills bytes 2 to 11. Bytes 12 to 14 carry the memory range and mode.
            Array.Copy(challenge, 0, messageLoad, 2, challenge.Length);
            // The profile sits in the upper nibble of byte 12. The lower nibble is filled next by
            // the upper 4 bits of the offset.
            messageLoad[1 + 1 + 10 + 0] = (byte)((byte)_tam2Profile.Value << 4); // No Wake-up
            // The offset is sent in units of 64 as a 12-bit value split over two bytes. For
            // example, offset 320 gives 5, so byte 12 gets nibble 0 and byte 13 gets 0x05. Offsets
            // that are not a multiple of 64 are rounded down.
            messageLoad[1 + 1 + 10 + 0] |= (byte)((_tam2Offset / 64) >> 8 & 0x0F);
            // The byte cast keeps only the low 8 bits of offset / 64. For example, offset 0x4000
            // gives 256, so byte 12 gets nibble 1 and byte 13 gets 0x00.
            messageLoad[1 + 1 + 10 + 1] = (byte)(_tam2Offset / 64);
            // The block count is sent as (count / 64 - 1) in the upper nibble, so 64 becomes 0 and
            // 128 becomes 1. The protection mode fills the lower nibble.
            messageLoad[1 + 1 + 10 + 2] = (byte)((_tam2BlockCount / 64 - 1) << 4);
            // Only the low nibble of the protection mode value is kept, so it cannot overwrite the
            // block count in the upper nibble.
            messageLoad[1 + 1 + 10 + 2] |= (byte)((byte)_tam2ProtMode.Value & 0x0F);

            // Earlier TAM2 data is cleared before the request, so a failed attempt leaves an empty
            // list rather than stale memory.
            _tag.DataTAM2.Clear();
            // The label is reset to plain "Data". It gains the profile name only after a
            // successful authentication.
            _tag.DataMemoryBankTAM2 = Properties.Resources.Data;

            // The length argument is 8 * 15 = 120 bits. The password and crypto suite are the same
            // as for TAM1.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncAuthenticateSpecific> taskResult = await ReaderFunctions.SyncAuthenticateSpecificTask(
                 _tag.EPC,
                 _password,
                 (byte)_cryptoSuite.Value,
                 (ushort)(8 * messageLoad.Length),
                 messageLoad);
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // As in TAM1, the command-level success is published before any reply is
                        // checked.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // Each entry appends to the same DataTAM2 list of the selected tag. If
                        // several entries authenticated, their words would follow one another in
                        // that list.
                        foreach (tEPCListEntry readEPCListEntry in taskResult.ResultData.EPCList)
                        {
                            if (readEPCListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // The reply has to hold at least the 16-byte authentication block.
                                // Anything shorter is reported as no data.
                                byte[] datas = readEPCListEntry.stGen2V2Message.rgubMessage;
                                // At least one full 16-byte AES block is needed to check the
                                // constant and the challenge.
                                if (datas != null && datas.Length >= 16)
                                {
                                    // Everything from key conversion to word conversion is inside
                                    // this try, so any failure ends in the exception dialog.
                                    try
                                    {
                                        byte[] decryptedConstant = new byte[2]; // PredefinedConstantTAM2
                                        byte[] rnd = new byte[4];
                                        byte[] decryptedChallenge = new byte[10];

                                        // A single AES object serves both the ECB check of the
                                        // first block and, for CBC, the decryption of the rest.
                                        using (AesManaged aesManaged = new AesManaged())
                                        {
                                            // The key comes from the entered text each time. If
                                            // the text does not convert to a valid AES key, the
                                            // setter throws into the catch.
                                            aesManaged.Key = _aesKeyAsString.HexToByteList().ToArray();
                                            aesManaged.Mode = CipherMode.ECB;
                                            aesManaged.Padding = PaddingMode.None;

                                            byte[] data = readEPCListEntry.stGen2V2Message.rgubMessage;
                                            int length = readEPCListEntry.stGen2V2Message.rgubMessage.Length;
                                            // offset and length start by covering the whole reply
                                            // and are moved past the first block once it is
                                            // decrypted.
                                            int offset = 0;
                                            // Only the first 16 bytes are the authentication
                                            // block, decrypted in ECB. offset and length then
                                            // point past it, to the memory data that follows.
                                            byte[] decryptedText = aesManaged.CreateDecryptor().TransformFinalBlock(data, offset, 16);
                                            // For example, a 48-byte reply leaves offset 16 and
                                            // length 32, the memory part that follows the
                                            // authentication block.
                                            offset += 16; length -= 16;
                                            if (decryptedText.Length >= decryptedConstant.Length + rnd.Length + decryptedChallenge.Length)
                                            {
                                                Array.Copy(decryptedText, 0, decryptedConstant, 0, decryptedConstant.Length);
                                                Array.Copy(decryptedText, decryptedConstant.Length, rnd, 0, rnd.Length);
                                                Array.Copy(decryptedText, decryptedConstant.Length + rnd.Length, decryptedChallenge, 0, decryptedChallenge.Length);

                                                // The expected constant depends on the revision and,
                                                // for Revision1, on the protection mode.
                                                byte[] localConstant;
                                                // An unknown revision or protection mode selects an
                                                // empty array. That can never equal the 2 decrypted
                                                // bytes, so authentication fails.
                                                switch (_tam2Revision.Value)
                                                {
                                                    // Revision0 uses a single constant regardless of the
                                                    // protection mode.
                                                    case TAM2RevisionClass.TAM2RevisionEnum.Revision0: localConstant = _predefinedConstant_C_TAM2; break;
                                                    // Revision1 picks one of four constants by
                                                    // protection mode, so a reply is accepted only for
                                                    // the mode that was actually requested.
                                                    case TAM2RevisionClass.TAM2RevisionEnum.Revision1:
                                                        switch (_tam2ProtMode.Value)
                                                        {
                                                            case TAM2ProtModeClass.TAM2ProtModeEnum.Plaintext: localConstant = _predefinedConstant_C_TAM2_0; break;
                                                            case TAM2ProtModeClass.TAM2ProtModeEnum.CBC: localConstant = _predefinedConstant_C_TAM2_1; break;
                                                            case TAM2ProtModeClass.TAM2ProtModeEnum.CMAC: localConstant = _predefinedConstant_C_TAM2_2; break;
                                                            case TAM2ProtModeClass.TAM2ProtModeEnum.CBC_CMAC: localConstant = _predefinedConstant_C_TAM2_3; break;
                                                            default: localConstant = Array.Empty<byte>(); break;
                                                        }; break;
                                                    default: localConstant = Array.Empty<byte>(); break;
                                                }

                                                // Both checks are needed: the constant shows the
                                                // right key decrypted the block, and the challenge
                                                // ties the reply to this request.
                                                if (decryptedConstant.SequenceEqual(localConstant) && decryptedChallenge.SequenceEqual(challenge))
                                                {
                                                    // An empty default, so any mode not handled below
                                                    // adds no words while still reporting success.
                                                    byte[] datasTAM = Array.Empty<byte>();
                                                    // The memory data after the first block is either
                                                    // used as is (Plaintext) or decrypted in CBC. CBC
                                                    // uses the first 16 reply bytes, which is the
                                                    // still-encrypted authentication block, as its IV.
                                                    // CMAC modes leave datasTAM empty, so success is
                                                    // reported with no words listed.
                                                    switch (_tam2ProtMode.Value)
                                                    {
                                                        case TAM2ProtModeClass.TAM2ProtModeEnum.Plaintext:
                                                            // In Plaintext mode the remaining bytes are used as
                                                            // they arrive. For example, 32 bytes become 16
                                                            // words.
                                                            datasTAM = data.Skip(offset).ToArray();
                                                            break;
                                                        case TAM2ProtModeClass.TAM2ProtModeEnum.CBC:
                                                            // The key is set again from the same text before
                                                            // switching the mode to CBC.
                                                            aesManaged.Key = _aesKeyAsString.HexToByteList().ToArray();
                                                            // The IV is the first 16 raw reply bytes, taken from
                                                            // the undecrypted data and not from decryptedText.
                                                            aesManaged.IV = data.Take(16).ToArray();
                                                            // Mode and padding are switched only now, after the
                                                            // ECB check of the first block has finished.
                                                            aesManaged.Mode = CipherMode.CBC;
                                                            aesManaged.Padding = PaddingMode.None;
                                                            // CBC without padding throws when the remaining
                                                            // length is not a multiple of 16. The catch below
                                                            // shows that error in a dialog.
                                                            datasTAM = aesManaged.CreateDecryptor().TransformFinalBlock(data, offset, length);
                                                            break;
                                                    }

                                                    // The start address for the shown words is the
                                                    // offset divided by 16. For example, offset 64
                                                    // starts the list at address 4.
                                                    uint TAM2BlockAddress = (uint)(_tam2Offset / 16);

                                                    // The label now names the profile, so the view shows
                                                    // which memory area the words came from.
                                                    _tag.DataMemoryBankTAM2 = Properties.Resources.Data + " (" + _tam2Profile.Key + ")";
                                                    // Bytes are paired big-endian into 16-bit words:
                                                    // bytes 0x12 and 0x34 become 0x1234. An odd byte
                                                    // count runs past the end and throws into the catch.
                                                    for (int i = 0; i < datasTAM.Length; i += 2)
                                                    {
                                                        // i + 1 is read before the index is checked, so an
                                                        // odd length throws into the catch after the earlier
                                                        // pairs have already been added.
                                                        ushort word = (ushort)(datasTAM[i + 1] | (datasTAM[i] << 8));
                                                        // Each word is stored with its running address.
                                                        _tag.DataTAM2.Add(new TagDataClass(TAM2BlockAddress, word));
                                                        // For example, offset 64 and 16 words give addresses
                                                        // 4 to 19.
                                                        TAM2BlockAddress++;
                                                    }

                                                    // The success message and the OK glow state follow
                                                    // the word conversion, so a conversion exception
                                                    // reports an error instead.
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(readEPCListEntry.pEPC) + ": " + Properties.Resources.Authentication + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                                                    AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.OK;
                                                }
                                                else
                                                {
                                                    // A constant or challenge mismatch means
                                                    // authentication failed. DataTAM2 stays empty from
                                                    // the clear before the request.
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(readEPCListEntry.pEPC) + ": " + Properties.Resources.Authentication + ": " + Properties.Resources.Failed, EnumMessageType.Error));
                                                    AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                                                }
                                            }
                                            else
                                            {
                                                // This branch follows the length check on the
                                                // decrypted block.
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(readEPCListEntry.pEPC) + ": " + Properties.Resources.Authentication + ": " + Properties.Resources.Failed, EnumMessageType.Error));
                                                AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Unlike TAM1, TAM2 shows the exception in a dialog built
                                        // from the exception object, and then publishes its
                                        // message as well.
                                        WindowMessageBoxViewModel dialog = new WindowMessageBoxViewModel(e);
                                        await _dialogManager.ShowDialogAsync(dialog);
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + e.Message, EnumMessageType.Error));
                                        AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                                    }
                                }
                                else
                                {
                                    // A null reply or one shorter than one AES block cannot be
                                    // checked, so it is reported as no data for that tag.
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(readEPCListEntry.pEPC) + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                                    AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                                }
                            }
                            else
                            {
                                // A tag-level error leaves DataTAM2 empty and the label at plain
                                // "Data".
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(readEPCListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(readEPCListEntry.enTagErrorCode), EnumMessageType.Error));
                                AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                            }
                        }
                    }
                    else
                    {
                        // On a failed result flag no entries are examined. The tag keeps the
                        // cleared data list.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // On a timeout the cleared list and the reset label remain.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader-level failure is translated and shown. The tag's TAM2 data stays
                // cleared.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncAuthenticateSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                AuthenticateSpecificTAM2GlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion AuthenticateSpecificTAM2Command

        #region ReadDataUntilEndOfBankAny
        /// <summary>
        /// Reads the TID bank from every tag in the field and rebuilds the tag list. Tags is
        /// assigned on every path, so a failed read leaves the view with an empty list.
        /// </summary>
        private async Task ReadDataUntilEndOfBankAnyTask()
        {
            // A local list is filled and published only at the end, so the view never sees a
            // half-built list.
            List<TagWithDataClass> tags = new List<TagWithDataClass>();
            // Reads the TID bank from word 0 for up to 255 words, from every tag in the field,
            // without selecting a specific EPC.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataUntilEndOfBankAny> taskResult = await ReaderFunctions.SyncReadDataUntilEndOfBankAnyTask(_password, tTagMemoryBank.MB_TIDorATTRIBUTEFILE, 0, 255);
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        foreach (tEPCListEntry epcListEntry in taskResult.ResultData.EPCList)
                        {
                            // A tag object is created for every entry, including entries with an
                            // error code. Those are listed without data.
                            TagWithDataClass newTag = new TagWithDataClass(epcListEntry.pEPC, epcListEntry.ubPort);
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // Every word is stored with address 0, so this list keeps the word
                                // order but not the word addresses.
                                newTag.Data.AddRange(epcListEntry.rguwData.Select(c => new TagDataClass(0, c)));
                            }
                            // This relies on TagWithDataClass equality. When a tag equal to one
                            // already listed comes back, both entries are flagged as multiple.
                            tags.Where(c => c == newTag).Apply(c => { c.MultipleTag = true; newTag.MultipleTag = true; });
                            // The new tag is added after the duplicate check, so it is never
                            // compared with itself.
                            tags.Add(newTag);
                        }
                        // OK is set after all entries were processed, even if some of them carried
                        // tag errors.
                        ReadDataUntilEndOfBankGlowState = Glow.State.GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataUntilEndOfBankAny: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        // This runs only when the result flag is not Success.
                        if (taskResult.ResultData.ResultFlag == ResultFlag.Command_NotSupported)
                        {
                            // Command_NotSupported is also broadcast as a communication-standard
                            // message, so other parts of the application can react to it.
                            await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(ReaderStartV3.Caliburn.EnumMessageType.NoCommunicationStandard, null));
                        }
                        // NoTag is shown as a warning instead of an error only when the user
                        // setting asks for it.
                        ReadDataUntilEndOfBankGlowState = taskResult.ResultData.ResultFlag == ResultFlag.NoTag && _applicationSettings.ShowNoTagAsWarning ? Glow.State.GlowState.Warning : Glow.State.GlowState.Error;
                        // The status message is always of type Error, even when the glow state
                        // above became Warning.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataUntilEndOfBankAny: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    // On a timeout the list stays empty and is still assigned below.
                    ReadDataUntilEndOfBankGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataUntilEndOfBankAny: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                // A reader-level failure also ends with the empty list assigned to Tags.
                ReadDataUntilEndOfBankGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataUntilEndOfBankAny: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }
            // Set data after changing all tags, so that the already set tag can be brought to attention
            Tags = tags;
        }
        #endregion ReadDataUntilEndOfBankAny

        #region GetNXPUCODEAESKeyCommand
        /// <summary>
        /// Reading the key needs only a tag. A valid entered key is not required, because this
        /// command replaces it.
        /// </summary>
        public bool CanGetNXPUCODEAESKey => _tag != null;
        /// <summary>
        /// The wrapper keeps IsBusy raised while the key slot is read.
        /// </summary>
        public async void GetNXPUCODEAESKey()
        {
            IsBusy = true;
            await GetNXPUCODEAESKeyTask();
            IsBusy = false;
        }
        /// <summary>
        /// Reads the selected key slot from user memory and places the result in the AES key field.
        /// The last successful entry sets the text.
        /// </summary>
        private async Task GetNXPUCODEAESKeyTask()
        {
            // The local starts null, so every failure path ends by clearing the key field.
            string aesKeyAsString = null;
            // The read takes 2 * 4 = 8 words, which is 16 bytes, from address 0xC0 + 16 * key ID.
            // For example, key ID 1 starts at 0xD0.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(
                 _tag.EPC,
                 _password,
                 tTagMemoryBank.MB_USER,
                 0xC0u + (uint)(_keyID * 16),
                 2 * 4);
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // OK is set before the entries are examined, so a tag error or an empty
                        // reply below still leaves the glow state at OK.
                        GetNXPUCODEAESKeyGlowState = Glow.State.GlowState.OK;
                        foreach (tEPCListEntry epcListEntry in taskResult.ResultData.EPCList)
                        {
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // A successful read with no words is reported as "no data", and
                                // the key stays null.
                                if (epcListEntry.rguwData is not null && epcListEntry.rguwData.Length > 0)
                                {
                                    // The words are converted to hex by UshortListToHex.
                                    // ActivateNXPUCODEAESKeyTask later compares against the same
                                    // conversion.
                                    aesKeyAsString = epcListEntry.rguwData.ToList().UshortListToHex();
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.GetKey + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                                }
                                else
                                {
                                    // With no words the local stays null, and the key field is
                                    // cleared below.
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                // A tag error is reported per entry and also leaves the key null.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        // A failed result flag skips the entries and clears the key field.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        GetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // On a timeout the key field is cleared as well.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    GetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader failure likewise leads to the null assignment below.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                GetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
            }
            // This is assigned on every path. A failed read therefore clears the entered key,
            // which sets the error flag and disables the key-dependent commands.
            AESKeyAsString = aesKeyAsString;
        }
        #endregion GetNXPUCODEAESKeyCommand

        #region SetNXPUCODEAESKeyCommand
        /// <summary>
        /// Writing needs a tag and a 32-character key, because the key text is converted into the
        /// words that get written.
        /// </summary>
        public bool CanSetNXPUCODEAESKey => _tag != null && !_aesKeyAsStringHasError;
        /// <summary>
        /// The wrapper keeps IsBusy raised while the write runs.
        /// </summary>
        public async void SetNXPUCODEAESKey()
        {
            IsBusy = true;
            await SetNXPUCODEAESKeyTask();
            IsBusy = false;
        }
        /// <summary>
        /// Writes the entered key into the selected slot of user memory. It only writes and does
        /// not activate the key.
        /// </summary>
        private async Task SetNXPUCODEAESKeyTask()
        {
            // The address is the same 0xC0 + 16 * key ID that the read uses, and the words come
            // from the entered text converted by HexToUshortList.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResult = await ReaderFunctions.SyncWriteDataSpecificTask(
                 _tag.EPC,
                 _password,
                 tTagMemoryBank.MB_USER,
                 0xC0u + (uint)(_keyID * 16),
                 _aesKeyAsString.HexToUshortList().ToArray());
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // OK is set before per-tag codes are examined, so a tag-level write error
                        // is only reported in the status bar.
                        SetNXPUCODEAESKeyGlowState = Glow.State.GlowState.OK;
                        foreach (tEPCListEntry epcListEntry in taskResult.ResultData.EPCList)
                        {
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // Each entry reports its own outcome with its formatted EPC.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + Properties.Resources.SetKey + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        // A non-success result flag sets Error without examining entries.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        SetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // A timeout is reported as an error for the write.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    SetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader failure is translated and reported.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                SetNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion SetNXPUCODEAESKeyCommand

        #region ActivateNXPUCODEAESKeyCommand
        /// <summary>
        /// Activation needs a tag and a 32-character key, because the stored key is compared with
        /// the entered one first.
        /// </summary>
        public bool CanActivateNXPUCODEAESKey => _tag != null && !_aesKeyAsStringHasError;
        /// <summary>
        /// The dialog result decides whether anything is sent. Answering No leaves IsBusy untouched
        /// and sends nothing.
        /// </summary>
        public async void ActivateNXPUCODEAESKey()
        {
            // A Yes/No question box. Only Yes continues.
            WindowMessageBoxViewModel dialog = new WindowMessageBoxViewModel(Properties.Resources.ActivateKey, Properties.Resources.AreYouSure, MessageBoxImage.Question, MessageBoxButton.YesNo);
            // Activation is confirmed first, because it is a separate write to the tag that
            // follows the key comparison.
            if (await _dialogManager.ShowDialogAsync(dialog) == MessageBoxResult.Yes)
            {
                IsBusy = true;
                await ActivateNXPUCODEAESKeyTask();
                IsBusy = false;
            }
        }
        /// <summary>
        /// Reads the key slot, compares it with the entered key and, only on a match, writes one
        /// word to activate it. Every step reports through dialogs, status messages and the
        /// activation glow state.
        /// </summary>
        private async Task ActivateNXPUCODEAESKeyTask()
        {
            // Before activating, the key stored in the slot is read back and must equal the
            // entered key text. That way only a key the user has confirmed gets activated.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResultSyncReadDataSpecific =
                await ReaderFunctions.SyncReadDataSpecificTask(
                    _tag.EPC,
                    _password,
                    tTagMemoryBank.MB_USER,
                    0xC0u + (uint)(_keyID * 16),
                    2 * 4);
            // The read uses the same ladder as the other commands. A failure at any level means no
            // write is attempted.
            if (taskResultSyncReadDataSpecific.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResultSyncReadDataSpecific.Timeout == false)
                {
                    if (taskResultSyncReadDataSpecific.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // Read success is published before the stored key is compared.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                        // The comparison and the write run once for each read entry, so every
                        // matching entry triggers its own activation write.
                        foreach (tEPCListEntry epcListEntrySyncReadDataSpecific in taskResultSyncReadDataSpecific.ResultData.EPCList)
                        {
                            switch (epcListEntrySyncReadDataSpecific.enTagErrorCode)
                            {
                                case tTagErrorCode.TagBackscatterNoErrorcode:
                                    {
                                        // The entry must report a word count and carry data.
                                        // Otherwise there is nothing to compare, and this is
                                        // reported as no data.
                                        if (epcListEntrySyncReadDataSpecific.ubCountWords > 0 && epcListEntrySyncReadDataSpecific.rguwData != null && epcListEntrySyncReadDataSpecific.rguwData.Length > 0)
                                        {
                                            // The comparison is on exact text, so the entered key
                                            // must match the format UshortListToHex produces.
                                            if (epcListEntrySyncReadDataSpecific.rguwData.ToList().UshortListToHex().Equals(_aesKeyAsString))
                                            {
                                                // The single word 0xE200 goes to address 0xC8 + 16 *
                                                // key ID, eight words into the slot and right after
                                                // the 8 key words. For key ID 0 that is 0xC8.
                                                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResultSyncWriteDataSpecific =
                                                    await ReaderFunctions.SyncWriteDataSpecificTask(
                                                        _tag.EPC,
                                                        _password,
                                                        tTagMemoryBank.MB_USER,
                                                        0xC8u + (uint)(_keyID * 16), // 1 Word
                                                        new ushort[] { 0xE200 });
                                                // The write has its own full check ladder, separate
                                                // from the read above.
                                                if (taskResultSyncWriteDataSpecific.ReaderErrorCode == ReaderErrorCode.Success)
                                                {
                                                    if (taskResultSyncWriteDataSpecific.Timeout == false)
                                                    {
                                                        if (taskResultSyncWriteDataSpecific.ResultData.ResultFlag == ResultFlag.Success)
                                                        {
                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));
                                                            // OK is set before the per-tag codes. A tag-level
                                                            // error in the default branch below only adds a
                                                            // status message.
                                                            ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.OK;
                                                            foreach (tEPCListEntry epcListEntrySyncWriteDataSpecific in taskResultSyncWriteDataSpecific.ResultData.EPCList)
                                                            {
                                                                // Only the two listed codes show the success dialog.
                                                                // Every other code is translated and reported as an
                                                                // error.
                                                                switch (epcListEntrySyncWriteDataSpecific.enTagErrorCode)
                                                                {
                                                                    case tTagErrorCode.TagBackscatterNoErrorcode:
                                                                    // A write-verify error is treated like success. Both
                                                                    // show the success dialog.
                                                                    case tTagErrorCode.WriteDataSuccessWriteVerifyError:
                                                                        {
                                                                            // The success dialog is awaited for each matching
                                                                            // entry before its status message is published.
                                                                            await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.ActivateKey + ": " + Properties.Resources.Successful, null, MessageBoxImage.Asterisk));
                                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncWriteDataSpecific.pEPC) + ": " + Properties.Resources.ActivateKey + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                                                                        }; break;
                                                                    default:
                                                                        {
                                                                            // Any other tag error on the write is translated and
                                                                            // reported. The glow state stays at the OK set
                                                                            // above.
                                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncWriteDataSpecific.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntrySyncWriteDataSpecific.enTagErrorCode), EnumMessageType.Error));
                                                                        }; break;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The activation write reached the reader but its
                                                            // result flag failed.
                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateResultFlag.Translate(taskResultSyncWriteDataSpecific.ResultData.ResultFlag), EnumMessageType.Error));
                                                            ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // The activation write timed out.
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                                                        ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                                    }
                                                }
                                                else
                                                {
                                                    // The activation write failed at reader level.
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateReaderErrorCode.Translate(taskResultSyncWriteDataSpecific.ReaderErrorCode), EnumMessageType.Error));
                                                    ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                                }
                                            }
                                            else
                                            {
                                                // The stored key differs from the entered text, so
                                                // nothing is written and the user is told why in a
                                                // dialog.
                                                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.CannotActivateDifferentKeys, null, MessageBoxImage.Error));
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncReadDataSpecific.pEPC) + ": " + Properties.Resources.CannotActivateDifferentKeys, EnumMessageType.Error));
                                                ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                            }
                                        }
                                        else
                                        {
                                            // An empty read gives nothing to compare, so
                                            // activation stops with an error.
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncReadDataSpecific.pEPC) + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                                            ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                        }
                                    }
                                    break;
                                // On the read step, a locked-memory error is reported as a key
                                // that is already activated.
                                case tTagErrorCode.WriteDataOverflowOrMemoryLocked:
                                    {
                                        await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.KeyAlreadyActivated, null, MessageBoxImage.Error));
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncReadDataSpecific.pEPC) + ": " + Properties.Resources.KeyAlreadyActivated, EnumMessageType.Error));
                                        ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                    }
                                    break;
                                default:
                                    {
                                        // Any other read-side tag error is translated. No write is
                                        // attempted.
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntrySyncReadDataSpecific.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntrySyncReadDataSpecific.enTagErrorCode), EnumMessageType.Error));
                                        ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                                    }; break;
                            }
                        }
                    }
                    else
                    {
                        // The read's result flag failed, so the comparison never happens.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + TranslateResultFlag.Translate(taskResultSyncReadDataSpecific.ResultData.ResultFlag), EnumMessageType.Error));
                        ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // The read timed out before any key was returned.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader-level read failure stops activation right away.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncReadDataSpecific: " + TranslateReaderErrorCode.Translate(taskResultSyncReadDataSpecific.ReaderErrorCode), EnumMessageType.Error));
                ActivateNXPUCODEAESKeyGlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion ActivateNXPUCODEAESKeyCommand

        #region GetTIDAsDiversificationDataCommand
        /// <summary>
        /// Needs a tag because the read is addressed to the selected EPC.
        /// </summary>
        public bool CanGetTIDAsDiversificationData => _tag != null;
        /// <summary>
        /// Unlike the other reader commands, this one does not set IsBusy.
        /// </summary>
        public async void GetTIDAsDiversificationData()
        {
            // Reads the selected tag's TID bank from word 0, for up to 255 words.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataUntilEndOfBankSpecific> taskResult = await ReaderFunctions.SyncReadDataUntilEndOfBankSpecificTask(
                 _tag.EPC,
                 _password,
                 tTagMemoryBank.MB_TIDorATTRIBUTEFILE,
                 0,
                 255);
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // Exactly one tag must answer. Zero answers also lead to the "more than
                        // one tag" message.
                        if (taskResult.ResultData.EPCList.Length == 1)
                        {
                            // Only the single entry is examined. Its data becomes the
                            // diversification text only when it carries no error code.
                            if (taskResult.ResultData.EPCList[0].enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // Words are joined as 4 hex digits each with no separator. For
                                // example, words 0xE280 and 0x1160 give "E2801160".
                                DiversificationDataAsString = string.Join(null, taskResult.ResultData.EPCList[0].rguwData.Select(c => c.ToString("X4")));
                                // The text is replaced only on success. Any failure keeps the
                                // previous diversification data.
                                GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.OK;
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(taskResult.ResultData.EPCList[0].pEPC.ToString(" ") + ": " + TranslateTagErrorCode.Translate(taskResult.ResultData.EPCList[0].enTagErrorCode), EnumMessageType.Error));
                                GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                            }
                        }
                        else
                        {
                            // Any count other than one ends here. An empty list cannot be indexed,
                            // so this check also guards EPCList[0].
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTIDAsDiversificationData: " + Properties.Resources.MoreThanOneTagInField, EnumMessageType.Error));
                            GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                        }
                    }
                    else
                    {
                        // A failed result flag leaves the diversification text unchanged.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTIDAsDiversificationData: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // A timeout leaves the diversification text unchanged.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTIDAsDiversificationData: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader failure leaves the diversification text unchanged.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetTIDAsDiversificationData: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                GetTIDAsDiversificationDataGlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion GetTIDAsDiversificationDataCommand

        #region GetEPCAsDiversificationDataCommand
        /// <summary>
        /// Same requirement as the TID variant: a selected tag.
        /// </summary>
        public bool CanGetEPCAsDiversificationData => _tag != null;
        /// <summary>
        /// Like the TID variant, this reads without raising IsBusy.
        /// </summary>
        public async void GetEPCAsDiversificationData()
        {
            // The EPC bank is read from word 0, so under the Gen2 memory layout the result starts
            // with the stored CRC and PC words before the EPC itself.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataUntilEndOfBankSpecific> taskResult = await ReaderFunctions.SyncReadDataUntilEndOfBankSpecificTask(
                 _tag.EPC,
                 _password,
                 tTagMemoryBank.MB_EPC,
                 0,
                 255);
            if (taskResult.ReaderErrorCode == ReaderErrorCode.Success)
            {
                if (taskResult.Timeout == false)
                {
                    if (taskResult.ResultData.ResultFlag == ResultFlag.Success)
                    {
                        // The same one-answer rule as for the TID. Zero answers and several
                        // answers both give the "more than one tag" message.
                        if (taskResult.ResultData.EPCList.Length == 1)
                        {
                            if (taskResult.ResultData.EPCList[0].enTagErrorCode == tTagErrorCode.TagBackscatterNoErrorcode)
                            {
                                // Four hex digits per word with no separator, the same format as
                                // the TID variant.
                                DiversificationDataAsString = string.Join(null, taskResult.ResultData.EPCList[0].rguwData.Select(c => c.ToString("X4")));
                                GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.OK;
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(taskResult.ResultData.EPCList[0].pEPC.ToString(" ") + ": " + TranslateTagErrorCode.Translate(taskResult.ResultData.EPCList[0].enTagErrorCode), EnumMessageType.Error));
                                GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                            }
                        }
                        else
                        {
                            // Reached for any answer count other than one.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetEPCAsDiversificationData: " + Properties.Resources.MoreThanOneTagInField, EnumMessageType.Error));
                            GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                        }
                    }
                    else
                    {
                        // A failed result flag keeps the previous diversification text.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetEPCAsDiversificationData: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                        GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // A timeout keeps the previous diversification text.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetEPCAsDiversificationData: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                // A reader failure keeps the previous diversification text.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetEPCAsDiversificationData: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
                GetEPCAsDiversificationDataGlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion GetEPCAsDiversificationDataCommand

        #region MasterKeyStaticCommand
        /// <summary>
        /// Loads whatever master key text the settings hold, with no format check, and marks the
        /// step as done.
        /// </summary>
        public void MasterKeyStatic()
        {
            MasterKeyAsString = _applicationSettings.MasterKey;
            MasterKeyStaticGlowState = Glow.State.GlowState.OK;
        }
        #endregion MasterKeyStaticCommand
        #region SaveMasterKeyCommand
        /// <summary>
        /// Saving is separate from editing, so a generated or typed master key lasts only until
        /// this command copies it into the settings.
        /// </summary>
        public void SaveMasterKey()
        {
            // The master key text is written to the application settings as is, with no format
            // check.
            _applicationSettings.MasterKey = _masterKeyAsString;
        }
        #endregion SaveMasterKeyCommand
        #region MasterKeyRandomCommand
        /// <summary>
        /// Creates a 16-byte master key, preferring the reader's HSM random source. The local
        /// generator is the fallback.
        /// </summary>
        public async void MasterKeyRandom()
        {
            // Make sure the array is filled
            byte[] randomData = new byte[16];
            // Asks the reader for 16 random bytes. The null check below also covers a missing
            // result object.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMGetRandomData> taskResult = await ReaderFunctions.HSMGetRandomDataTask(16);
            // The reader's random generator is used when it answers successfully. In every other
            // case the local cryptographic generator fills the 16 bytes.
            if (taskResult != null && taskResult.ReaderErrorCode == ReaderErrorCode.Success && taskResult.Timeout == false && taskResult.ResultData.ResultFlag == ResultFlag.Success)
            {
                // The reader's array replaces the local one, so the key length follows what the
                // reader returned.
                randomData = taskResult.ResultData.RandomData;
            }
            else
            {
                // The fallback fills the 16-byte array that was allocated above.
                using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
                {
                    randomNumberGenerator.GetBytes(randomData);
                }
            }
            // 16 bytes become 32 hex characters, the same length the AES key field accepts.
            MasterKeyAsString = string.Join(null, randomData.Select(c => c.ToString("X2")));
            // OK is set on both paths, because either source produces a key.
            MasterKeyRandomGlowState = Glow.State.GlowState.OK;
        }
        #endregion MasterKeyRandomCommand
        #region CalculateDiversifiedKeyCommand
        /// <summary>
        /// Derives the diversified key locally from the master key text and the diversification
        /// text. It is async only so that it can publish a failure message.
        /// </summary>
        public async void CalculateDiversifiedKey()
        {
            List<byte> masterKey = _masterKeyAsString.HexToByteList();
            List<byte> diversificationData = _diversificationDataAsString.HexToByteList();
            // An empty array is passed by reference, and the HSM routine replaces it with the
            // derived key.
            byte[] diversifiedKey = Array.Empty<byte>();
            // The key is derived with the HSM AES diversification algorithm. An invalid hex input
            // reaches it through HexToByteList, and a non-success flag is reported below.
            tResultFlag resultFlag = HSMCalculateDiversifiedKey(tHSMDiversifyAlgorithm.HSMCODEDiversifyAES, masterKey.ToArray(), diversificationData.ToArray(), ref diversifiedKey);
            // Only a success flag shows the key. A failed calculation leaves the previous
            // diversified key text in place.
            if (resultFlag == ResultFlag.Success)
            {
                // The derived bytes become continuous hex, ready to be copied into the AES key
                // field.
                DiversifiedKeyAsString = string.Join(null, diversifiedKey.Select(c => c.ToString("X2")));
                CalculateDiversifiedKeyGlowState = Glow.State.GlowState.OK;
            }
            else
            {
                // The translated result flag is published as an error and the previous diversified
                // key stays.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("CalculateDiversifiedKey: " + TranslateResultFlag.Translate(resultFlag), EnumMessageType.Error));
                CalculateDiversifiedKeyGlowState = Glow.State.GlowState.Error;
            }
        }
        #endregion CalculateDiversifiedKeyCommand
        #region CopyDiversifiedKeyCommand
        /// <summary>
        /// Copies the derived key into the entered key field so the set, activate and authenticate
        /// commands can use it.
        /// </summary>
        public void CopyDiversifiedKey()
        {
            // Going through the property setter runs the 32-character check and refreshes the
            // key-dependent commands.
            AESKeyAsString = DiversifiedKeyAsString;
            // OK means only that the copy was made. The key field's error flag decides whether the
            // key commands are enabled.
            CopyDiversifiedKeyGlowState = Glow.State.GlowState.OK;
        }
        #endregion CopyDiversifiedKeyCommand
        #endregion public

        #region protected

        /// <summary>
        /// Caliburn.Micro calls this each time the tab becomes the active screen, so the automatic
        /// read can run many times during a session.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Perform the base class behaviour first 
            await base.OnActivateAsync(cancellationToken);
            // When the reader is connected and the setting is on, the tag list refreshes each time
            // this tab opens.
            if (GlobalReader.IsConnected && _applicationSettings.AutoTagReadOnTabChange)
            {
                // The task is awaited directly, so IsBusy is not raised for this automatic read.
                await ReadDataUntilEndOfBankAnyTask();
            }
        }
        /// <summary>
        /// Only the base class behaviour runs. The tab keeps its list and inputs while it is
        /// inactive.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Perform the base class behaviour first 
            await base.OnDeactivateAsync(close, cancellationToken);
        }
        #endregion protected

        #region private
        /// <summary>
        /// Every command publishes its status messages through this aggregator.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Used for the activation confirmation, the TAM1 result and the error and result dialogs.
        /// </summary>
        private readonly IDialogManager _dialogManager;
        /// <summary>
        /// Read for the master key, the NoTag warning choice and the automatic read. SaveMasterKey
        /// writes the master key back.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Public so the view can bind to the reader state. This class itself only checks
        /// IsConnected.
        /// </summary>
        public IGlobalReader GlobalReader { get; }
        #endregion private
    }
}
