/*
 * Drives a tab that works with a reader's high security module: AES encryption and decryption,
 * random data, loading a wrapped AES key, replacing the wrapping key and replacing the public
 * certificate. Hex text properties parse their input into byte lists in their setters and set one
 * error flag per field, and each flag notifies the Can-properties that gate the matching actions.
 * Each action sets IsBusy, awaits a ReaderFunctions task, checks the reader error code, then the
 * timeout, then the result flag, publishes a StatusDataClass on the event aggregator and sets that
 * action's GlowState. Key material goes through a CRRU4 wrap call before the ReaderFunctions call
 * that sends it. The certificate-based steps first fetch a challenge, sign it with a PEM private
 * key and authenticate. HandleAsync resets or fills the module type and the algorithm list on
 * reader messages.
 */
using Caliburn.Micro;
using Glow;
using static Glow.State;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderHelperClass;
using ReaderStartV3;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using ReaderStartV3.Globals;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Registers the class with MEF under the base type TabViewModelClass rather than under its own
    /// type, so an import of that base type finds this tab.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal class TabHSMViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Private fields
        /// <summary>
        /// Used both to receive CaliburnMessageClass messages through HandleAsync and to publish
        /// the StatusDataClass result messages of every operation.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private bool _isBusy;
        private EnumHSMType _hsmType;
        private byte _hsmKeyIndex;
        /// <summary>
        /// Each hex field below is kept as the text the user typed plus a byte list parsed from it
        /// in the property setter. The operation methods only read the byte lists and never parse
        /// the text again.
        /// </summary>
        private string _ivAsString;
        private List<byte> _iv;
        private string _ciphertextAsString;
        private List<byte> _ciphertext;
        private string _plaintextAsString;
        private List<byte> _plaintext;
        private string _diversificationDataAsString;
        private bool _diversificationDataAsStringHasError;
        private List<byte> _diversificationData;
        private string _randomDataAsString;
        private string _wrappingKeyAsString;
        private List<byte> _wrappingKey;
        private string _aesKeyAsString;
        private List<byte> _aesKey;
        /// <summary>
        /// Holds the result of Enum.GetValues set in HandleAsync; it stays null until the first
        /// feature check message arrives.
        /// </summary>
        private Array _wrappingAlgorithms;
        private tHSMWrappingAlgorithm _wrappingAlgorithm;
        private string _newWrappingKeyAsString;
        private List<byte> _newWrappingKey;
        private string _oldWrappingKeyAsString;
        private List<byte> _oldWrappingKey;
        private string _privateCertificate;
        private string _oldPrivateCertificate;
        private string _newPublicCertificate;
        /// <summary>
        /// One indicator state per operation. Each one keeps its default until that operation first
        /// runs, and after that it shows OK or Error for the most recent run only.
        /// </summary>
        private GlowState _hsmDecryptGlowState;
        private GlowState _hsmEncryptGlowState;
        private GlowState _hsmGetRandomDataGlowState;
        private GlowState _hsmSetAESKeyGlowState;
        private GlowState _hsmSetWrappingKeyGlowState;
        private GlowState _hsmSetPublicCertificateGlowState;
        #endregion

        #region Public properties
        // Global
        public override sealed bool ShowTab { get; set; } = GlobalDevelopment.DevelopmentTrue || OEMClass.ShowTabHSM;
        /// <summary>
        /// Assigned once from the importing constructor and read only in HandleAsync, where it
        /// supplies the module type after a feature check.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        /// <summary>
        /// Both texts come from the resource file, so the tab title follows the resource culture
        /// rather than a fixed string.
        /// </summary>
        public override string DisplayName => Resources.HighSecurityModule;
        public override string Abbreviation => Resources.AbbreviationHighSecurityModule;

        /// <summary>
        /// Set to true before each operation's task is awaited and back to false after it
        /// completes. The operations never run in parallel through this flag alone; it only reports
        /// the state.
        /// </summary>
        public override bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        // HSM Type
        internal enum EnumHSMType : byte
        {
            /// <summary>
            /// Explicit values follow from the declaration order: A70CM is 0 and SAM_AV3 is 1,
            /// while Unknown is pinned to 255. HandleAsync casts the reader's raw value into this
            /// enum, so those numbers must match what the reader reports.
            /// </summary>
            A70CM,
            SAM_AV3,
            Unknown = 255
        }
        /// <summary>
        /// Only SAM_AV3 is treated specially elsewhere. A70CM, Unknown and any unnamed cast value
        /// all take the challenge and private key path when the wrapping key is set.
        /// </summary>
        public EnumHSMType HSMType
        {
            get => _hsmType;
            set
            {
                // The module type decides whether the wrapping key needs a private key.
                if (Set(ref _hsmType, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetWrappingKey));
                }
            }
        }

        // HSM Key Index
        public byte? HSMKeyIndex
        {
            // The setter turns null into 0 through GetValueOrDefault, so the getter never returns
            // null, and an empty input selects key index 0 for every later operation.
            get => _hsmKeyIndex;
            set => Set(ref _hsmKeyIndex, value.GetValueOrDefault());
        }

        // HSM AES
        // AES Mode
        private AESModeClass _aesMode = AESModeClass.AESModeECB;

        /// <summary>
        /// Starts as ECB, so the IV field does not block encryption or decryption until CBC is
        /// chosen. A change re-evaluates both crypto guards, because only CBC makes the IV flag
        /// count.
        /// </summary>
        public AESModeClass AESMode
        {
            get => _aesMode;
            set
            {
                if (Set(ref _aesMode, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMDecrypt));
                    NotifyOfPropertyChange(nameof(CanHSMEncrypt));
                }
            }
        }

        // Init vector
        public string IVAsString
        {
            get => _ivAsString;
            set
            {
                if (Set(ref _ivAsString, value))
                {
                    // The byte list is refreshed on every text change, including to null, so the
                    // list and the text always describe the same input.
                    _iv = _ivAsString?.HexToByteList();
                    // Only exactly 32 hex characters are accepted, which is 16 bytes, one AES
                    // block. Null, shorter or longer text all set the error flag.
                    IVAsStringHasError = _ivAsString is not { Length: 32 };
                }
            }
        }

        /// <summary>
        /// Starts true so that CBC operations stay disabled until a valid IV has been typed.
        /// </summary>
        private bool _ivAsStringHasError = true;

        public bool IVAsStringHasError
        {
            get => _ivAsStringHasError;
            set
            {
                if (Set(ref _ivAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMDecrypt));
                    NotifyOfPropertyChange(nameof(CanHSMEncrypt));
                }
            }
        }

        // Ciphertext
        public string CiphertextAsString
        {
            get => _ciphertextAsString;
            set
            {
                if (Set(ref _ciphertextAsString, value))
                {
                    _ciphertext = _ciphertextAsString?.HexToByteList();
                    // Requires a non-empty length that is a multiple of 32 characters, which means
                    // whole 16-byte blocks. For example, 64 characters (two blocks) pass, while 48
                    // characters fail and disable decryption.
                    CiphertextAsStringHasError = _ciphertextAsString is not { Length: > 0 } || _ciphertextAsString.Length % 32 != 0;
                }
            }
        }

        /// <summary>
        /// Starts true so decryption stays disabled until ciphertext has been entered. The flag is
        /// also set by a decrypt-independent path: writing an encrypt result back into
        /// CiphertextAsString goes through the same validation.
        /// </summary>
        private bool _ciphertextAsStringHasError = true;

        public bool CiphertextAsStringHasError
        {
            get => _ciphertextAsStringHasError;
            set
            {
                if(Set(ref _ciphertextAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMDecrypt));
                }
            }
        }

        // Plaintext
        public string PlaintextAsString
        {
            get => _plaintextAsString;
            set
            {
                if (Set(ref _plaintextAsString, value))
                {
                    _plaintext = _plaintextAsString?.HexToByteList();
                    // Uses the same whole-block rule as the ciphertext. A 32-byte plaintext typed
                    // as 64 hex characters passes; 30 characters fail because 30 is not a multiple
                    // of 32.
                    PlaintextAsStringHasError = _plaintextAsString is not { Length: > 0 } || _plaintextAsString.Length % 32 != 0;
                }
            }
        }

        /// <summary>
        /// Starts true so that encryption is disabled until a whole-block plaintext exists.
        /// </summary>
        private bool _plaintextAsStringHasError = true;

        public bool PlaintextAsStringHasError
        {
            get => _plaintextAsStringHasError;
            set
            {
                if (Set(ref _plaintextAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMEncrypt));
                }
            }
        }

        // Diversification data
        public string DiversificationDataAsString
        {
            get => _diversificationDataAsString;
            set
            {
                if (Set(ref _diversificationDataAsString, value))
                {
                    _diversificationData = _diversificationDataAsString?.HexToByteList();
                    // Accepts an even number of hex characters below 62, so at most 60 characters
                    // or 30 bytes. An empty string passes because its length of 0 is below 62 and
                    // even, and the empty list is then sent as the diversification data.
                    DiversificationDataAsStringHasError = _diversificationDataAsString is not { Length: < 62 } || _diversificationDataAsString.Length % 2 != 0;
                }
            }
        }

        /// <summary>
        /// The backing field has no initializer and therefore starts false. An untouched field does
        /// not block encryption or decryption, and its null byte list is passed on as null.
        /// </summary>
        public bool DiversificationDataAsStringHasError
        {
            get => _diversificationDataAsStringHasError;
            set
            {
                if(Set(ref _diversificationDataAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMEncrypt));
                    NotifyOfPropertyChange(nameof(CanHSMDecrypt));
                }
            }
        }

        // Random data
        private uint _randomDataLength = 1;

        /// <summary>
        /// Starts at 1. A null from the binding becomes 0 and is passed unchanged to
        /// HSMGetRandomDataTask, with no range check in this class.
        /// </summary>
        public uint? RandomDataLength
        {
            get => _randomDataLength;
            set => Set(ref _randomDataLength, value.GetValueOrDefault());
        }

        /// <summary>
        /// Plain text only: it is written by HSMGetRandomDataTask and never parsed back into bytes.
        /// </summary>
        public string RandomDataAsString
        {
            get => _randomDataAsString;
            set => Set(ref _randomDataAsString, value);
        }

        // Set AES key
        // Wrapping key
        public string WrappingKeyAsString
        {
            get => _wrappingKeyAsString;
            set
            {
                if (Set(ref _wrappingKeyAsString, value))
                {
                    _wrappingKey = _wrappingKeyAsString?.HexToByteList();
                    // Like the AES key below, the wrapping key must be exactly 32 hex characters,
                    // which is 16 bytes. Any other length disables setting the AES key.
                    WrappingKeyAsStringHasError = _wrappingKeyAsString is not { Length: 32 };
                }
            }
        }

        /// <summary>
        /// Both key flags start true, so HSMSetAESKey is disabled until both keys have a valid
        /// length.
        /// </summary>
        private bool _wrappingKeyAsStringHasError = true;

        public bool WrappingKeyAsStringHasError
        {
            get => _wrappingKeyAsStringHasError;
            set
            {
                if(Set(ref _wrappingKeyAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetAESKey));
                }
            }
        }

        // AES key
        public string AESKeyAsString
        {
            get => _aesKeyAsString;
            set
            {
                if (Set(ref _aesKeyAsString, value))
                {
                    _aesKey = _aesKeyAsString?.HexToByteList();
                    // Validated with the same 32-character rule as the wrapping key, so the module
                    // only ever receives a 16-byte key through this tab.
                    AESKeyAsStringHasError = _aesKeyAsString is not { Length: 32 };
                }
            }
        }

        private bool _aesKeyAsStringHasError = true;

        public bool AESKeyAsStringHasError
        {
            get => _aesKeyAsStringHasError;
            set
            {
                if (Set(ref _aesKeyAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetAESKey));
                }
            }
        }

        // Set wrapping key / Set public certificate
        // Wrapping algorithms
        public Array WrappingAlgorithms
        {
            // Exposed as the untyped Array returned by Enum.GetValues. It therefore lists every
            // member of tHSMWrappingAlgorithm, including UNKNOWN, independent of what the
            // connected module supports.
            get => _wrappingAlgorithms;
            set => Set(ref _wrappingAlgorithms, value);
        }

        // Wrapping algorithm
        public tHSMWrappingAlgorithm WrappingAlgorithm
        {
            // The chosen algorithm is read at the moment an operation runs. A later change does
            // not affect an operation that has already started.
            get => _wrappingAlgorithm;
            set => Set(ref _wrappingAlgorithm, value);
        }

        // New wrapping key
        public string NewWrappingKeyAsString
        {
            get => _newWrappingKeyAsString;
            set
            {
                if (Set(ref _newWrappingKeyAsString, value))
                {
                    _newWrappingKey = _newWrappingKeyAsString?.HexToByteList();
                    // The new and old wrapping keys are both 32 hex characters (16 bytes).
                    // HSMSetWrappingKeyTask wraps the new key under the old one.
                    NewWrappingKeyAsStringHasError = _newWrappingKeyAsString is not { Length: 32 };
                }
            }
        }

        /// <summary>
        /// Both wrapping key flags start true, so setting the wrapping key is disabled until both
        /// keys have been entered.
        /// </summary>
        private bool _newWrappingKeyAsStringHasError = true;

        public bool NewWrappingKeyAsStringHasError
        {
            get => _newWrappingKeyAsStringHasError;
            set
            {
                if (Set(ref _newWrappingKeyAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetWrappingKey));
                }
            }
        }

        // Old wrapping key
        public string OldWrappingKeyAsString
        {
            get => _oldWrappingKeyAsString;
            set
            {
                if (Set(ref _oldWrappingKeyAsString, value))
                {
                    _oldWrappingKey = _oldWrappingKeyAsString?.HexToByteList();
                    OldWrappingKeyAsStringHasError = _oldWrappingKeyAsString is not { Length: 32 };
                }
            }
        }

        private bool _oldWrappingKeyAsStringHasError = true;

        public bool OldWrappingKeyAsStringHasError
        {
            get => _oldWrappingKeyAsStringHasError;
            set
            {
                if (Set(ref _oldWrappingKeyAsStringHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetWrappingKey));
                }
            }
        }

        // Private certificate
        public string PrivateCertificate
        {
            get => _privateCertificate;
            set
            {
                if (Set(ref _privateCertificate, value))
                {
                    // Checks only that the file exists when the path is set, and File.Exists gives
                    // false for null or empty paths. The content is not read until
                    // HSMSetWrappingKeyTask runs, so a file deleted in between is caught there as
                    // an exception.
                    PrivateCertificateHasError = !File.Exists(_privateCertificate);
                }
            }
        }

        /// <summary>
        /// Starts true. For SAM_AV3 the flag is ignored by CanHSMSetWrappingKey, so no certificate
        /// is needed for that module type.
        /// </summary>
        private bool _privateCertificateHasError = true;

        public bool PrivateCertificateHasError
        {
            get => _privateCertificateHasError;
            set
            {
                if (Set(ref _privateCertificateHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetWrappingKey));
                }
            }
        }

        // Old private certificate
        public string OldPrivateCertificate
        {
            get => _oldPrivateCertificate;
            set
            {
                if (Set(ref _oldPrivateCertificate, value))
                {
                    // Uses the same existence check as the private certificate. The file is read
                    // only when HSMSetPublicCertificateTask runs.
                    OldPrivateCertificateHasError = !File.Exists(_oldPrivateCertificate);
                }
            }
        }

        /// <summary>
        /// This flag and the new public certificate flag both start true, so the public certificate
        /// action is disabled until both files have been chosen.
        /// </summary>
        private bool _oldPrivateCertificateHasError = true;

        public bool OldPrivateCertificateHasError
        {
            get => _oldPrivateCertificateHasError;
            set
            {
                if (Set(ref _oldPrivateCertificateHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetPublicCertificate));
                }
            }
        }

        // New public certificate
        public string NewPublicCertificate
        {
            get => _newPublicCertificate;
            set
            {
                if (Set(ref _newPublicCertificate, value))
                {
                    // Existence is checked here; the text is read and sent as UTF-8 bytes later,
                    // inside HSMSetPublicCertificateTask.
                    NewPublicCertificateHasError = !File.Exists(_newPublicCertificate);
                }
            }
        }

        private bool _newPublicCertificateHasError = true;

        public bool NewPublicCertificateHasError
        {
            get => _newPublicCertificateHasError;
            set
            {
                if (Set(ref _newPublicCertificateHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanHSMSetPublicCertificate));
                }
            }
        }

        /// <summary>
        /// Each GlowState setter raises a change notification, so the view's indicator for that
        /// operation follows every OK or Error assignment in the task methods.
        /// </summary>
        public GlowState HSMDecryptGlowState
        {
            get => _hsmDecryptGlowState;
            set => Set(ref _hsmDecryptGlowState, value);
        }
        public GlowState HSMEncryptGlowState
        {
            get => _hsmEncryptGlowState;
            set => Set(ref _hsmEncryptGlowState, value);
        }

        public GlowState HSMGetRandomDataGlowState
        {
            get => _hsmGetRandomDataGlowState;
            set => Set(ref _hsmGetRandomDataGlowState, value);
        }

        public GlowState HSMSetAESKeyGlowState
        {
            get => _hsmSetAESKeyGlowState;
            set => Set(ref _hsmSetAESKeyGlowState, value);
        }

        public GlowState HSMSetWrappingKeyGlowState
        {
            get => _hsmSetWrappingKeyGlowState;
            set => Set(ref _hsmSetWrappingKeyGlowState, value);
        }

        public GlowState HSMSetPublicCertificateGlowState
        {
            get => _hsmSetPublicCertificateGlowState;
            set => Set(ref _hsmSetPublicCertificateGlowState, value);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// MEF supplies both arguments when it creates the exported tab.
        /// </summary>
        [ImportingConstructor]
        public TabHSMViewModel(IEventAggregator eventAggregator, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // Subscribing on the UI thread makes HandleAsync run there, so the property changes it
            // makes raise their notifications on the UI thread.
            _eventAggregator.SubscribeOnUIThread(this);

            GlobalReader = globalReader;
        }
        #endregion

        #region Functions 
        // HSM Decrypt
        public bool CanHSMDecrypt
        {
            get
            {
                // Since && binds tighter than ||, the mode test reads as ECB, or CBC with a valid
                // IV. In ECB mode a bad IV does not block decryption, and any other mode value
                // blocks it. Ciphertext and diversification data must also be valid. Under
                // Caliburn.Micro's naming convention this property guards HSMDecrypt, which is why
                // each related setter notifies it.
                if(_aesMode != null && (_aesMode == AESModeClass.AESModeECB || _aesMode == AESModeClass.AESModeCBC && !_ivAsStringHasError) && !_ciphertextAsStringHasError && !_diversificationDataAsStringHasError)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// An async void entry point for the UI action. It does not check CanHSMDecrypt again and
        /// relies on the guard property. IsBusy is cleared only after the awaited task finishes.
        /// </summary>
        public async void HSMDecrypt()
        {
            IsBusy = true;
            await HSMDecryptTask();
            IsBusy = false;
        }

        private async Task HSMDecryptTask()
        {
            string plaintext = null;
            // AESModeClass.Value is what is passed to the reader. The IV is sent only in CBC mode
            // and null otherwise. Lists are copied to arrays with ToArray, and a null list is sent
            // as null.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMDecrypt> rhsmd =
                await ReaderFunctions.HSMDecryptTask(_hsmKeyIndex, _aesMode.Value, _ciphertext?.ToArray(), _aesMode == AESModeClass.AESModeCBC ? _iv?.ToArray() : null, _diversificationData?.ToArray());

            // Checks run in a fixed order: the reader error code, then the timeout flag, and only
            // then ResultData. A failed earlier check means the later data is not looked at.
            if (rhsmd.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!rhsmd.Timeout)
                {
                    if (rhsmd.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        // The output is formatted as two-digit uppercase hex bytes without
                        // separator, as the input fields take it. For example, bytes 0x0A and 0xFF
                        // give "0AFF".
                        plaintext = string.Join("", rhsmd.ResultData.Plaintext.Select(c => c.ToString("X2")));
                        // Success is also reported by translating the result flag, so the status
                        // line shows the same text source for success and failure.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMDecrypt: {TranslateResultFlag.Translate(rhsmd.ResultData.ResultFlag)}", EnumMessageType.Info));
                        HSMDecryptGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMDecrypt: {TranslateResultFlag.Translate(rhsmd.ResultData.ResultFlag)}", EnumMessageType.Error));
                        // GlowState.Error marks a failed attempt, so the indicator shows only the
                        // result of the last run.
                        HSMDecryptGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMDecrypt: {Resources.Timeout}", EnumMessageType.Error));
                    HSMDecryptGlowState = GlowState.Error;
                }
            }
            else
            {
                // A reader-level failure is translated from the reader error code rather than from
                // the result flag, because no result data is examined in this case.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMDecrypt: {TranslateReaderErrorCode.Translate(rhsmd.ReaderErrorCode)}", EnumMessageType.Error));
                HSMDecryptGlowState = GlowState.Error;
            }

            // Runs on every path. After a failure, plaintext is still null, so the field is
            // cleared. Its setter then marks PlaintextAsStringHasError true, which disables
            // encryption until new plaintext is typed or decrypted.
            PlaintextAsString = plaintext;
        }

        // HSM Encrypt
        public bool CanHSMEncrypt
        {
            get
            {
                // Mirrors CanHSMDecrypt but checks the plaintext flag in place of the ciphertext
                // flag. The IV still counts only in CBC mode because && binds tighter than ||.
                if (_aesMode != null && (_aesMode == AESModeClass.AESModeECB || _aesMode == AESModeClass.AESModeCBC && !_ivAsStringHasError) && !_plaintextAsStringHasError && !_diversificationDataAsStringHasError)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Same flow as HSMDecrypt: the guard property is not checked again here, and IsBusy
        /// brackets the awaited task.
        /// </summary>
        public async void HSMEncrypt()
        {
            IsBusy = true;
            await HSMEncryptTask();
            IsBusy = false;
        }

        private async Task HSMEncryptTask()
        {
            string ciphertext = null;
            // Arguments mirror the decryption call. The IV is included only for CBC, and null
            // lists become null arguments.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMEncrypt> rh =
                await ReaderFunctions.HSMEncryptTask(_hsmKeyIndex, _aesMode.Value, _plaintext?.ToArray(), _aesMode == AESModeClass.AESModeCBC ? _iv?.ToArray() : null, _diversificationData?.ToArray());

            if (rh.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!rh.Timeout)
                {
                    if (rh.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        // Output uses two uppercase hex digits per byte and no separator. Since a
                        // valid plaintext is whole 16-byte blocks, a 32-byte result becomes 64
                        // characters, which the ciphertext setter then accepts as valid for a
                        // later decryption.
                        ciphertext = string.Join("", rh.ResultData.Ciphertext.Select(c => c.ToString("X2")));
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMEncrypt: {TranslateResultFlag.Translate(rh.ResultData.ResultFlag)}", EnumMessageType.Info));
                        HSMEncryptGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMEncrypt: {TranslateResultFlag.Translate(rh.ResultData.ResultFlag)}", EnumMessageType.Error));
                        HSMEncryptGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMEncrypt: {Resources.Timeout}", EnumMessageType.Error));
                    HSMEncryptGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMEncrypt: {TranslateReaderErrorCode.Translate(rh.ReaderErrorCode)}", EnumMessageType.Error));
                HSMEncryptGlowState = GlowState.Error;
            }

            // As in decryption, a failure leaves ciphertext null. This clears the field and sets
            // its error flag, so decryption is disabled until ciphertext is available again.
            CiphertextAsString = ciphertext;
        }

        // Get random data
        public async void HSMGetRandomData()
        {
            IsBusy = true;
            await HSMGetRandomDataTask();
            IsBusy = false;
        }

        private async Task HSMGetRandomDataTask()
        {
            string randomData = null;
            // Only the length is sent. The key index, mode and wrapping settings are not involved
            // in this request.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMGetRandomData> grrd =
                await ReaderFunctions.HSMGetRandomDataTask(_randomDataLength);

            if (grrd.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!grrd.Timeout)
                {
                    if (grrd.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        // Unlike the crypto results, bytes are joined with a space, so 0x0A and
                        // 0xFF give "0A FF". The text is display-only and is never parsed back.
                        randomData = string.Join(" ", grrd.ResultData.RandomData.Select(c => c.ToString("X2")));
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetRandomData: {TranslateResultFlag.Translate(grrd.ResultData.ResultFlag)}", EnumMessageType.Info));
                        HSMGetRandomDataGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetRandomData: {TranslateResultFlag.Translate(grrd.ResultData.ResultFlag)}", EnumMessageType.Error));
                        HSMGetRandomDataGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetRandomData: {Resources.Timeout}", EnumMessageType.Error));
                    HSMGetRandomDataGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetRandomData: {TranslateReaderErrorCode.Translate(grrd.ReaderErrorCode)}", EnumMessageType.Error));
                HSMGetRandomDataGlowState = GlowState.Error;
            }

            // A failed request leaves randomData null, which clears any earlier random data from
            // the field.
            RandomDataAsString = randomData;
        }

        // HSM Set AES Key
        public bool CanHSMSetAESKey
        {
            get
            {
                // Depends only on the two key lengths. The AES mode, key index and chosen wrapping
                // algorithm do not affect whether this action is enabled.
                if(!_aesKeyAsStringHasError && !_wrappingKeyAsStringHasError)
                {
                    return true;
                }

                return false;
            }
        }

        public async void HSMSetAESKey()
        {
            // The guard is checked again here, so a call that bypasses the disabled button does
            // nothing. When both flags are false, the key lists were parsed from 32-character
            // strings and are not null.
            if(!_aesKeyAsStringHasError && !_wrappingKeyAsStringHasError)
            {
                IsBusy = true;
                await HSMSetAESKeyTask(_aesKey.ToArray(), _wrappingKey.ToArray());
                IsBusy = false;
            }
        }

        private async Task HSMSetAESKeyTask(IEnumerable<byte> aesKey, IEnumerable<byte> wrappingKey)
        {
            // Start as empty arrays and are replaced through the ref parameters of the wrap call;
            // their values are used only after it reports SUCCESS.
            byte[] wrappedKey = Array.Empty<byte>();
            byte[] iv = Array.Empty<byte>();

            // Wraps the AES key with the wrapping key for the current key index and algorithm
            // before any reader call. If wrapping fails, nothing is sent to the module.
            tResultFlag wresult = CRRU4.HSMWrapAESKey(_wrappingAlgorithm, _hsmKeyIndex, aesKey.ToArray(), wrappingKey.ToArray(), ref wrappedKey, ref iv);

            if(wresult == tResultFlag.SUCCESS)
            {
                // Only the wrapped key, the IV produced by the wrap call, the key index and the
                // algorithm are sent; the unwrapped AES key is not part of this call.
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMSetAESKey> rhsmsak = await ReaderFunctions.HSMSetAESKeyTask(_hsmKeyIndex, wrappedKey, iv, _wrappingAlgorithm);

                if (rhsmsak.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!rhsmsak.Timeout)
                    {
                        if (rhsmsak.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetAESKey: {TranslateResultFlag.Translate(rhsmsak.ResultData.ResultFlag)}", EnumMessageType.Info));
                            HSMSetAESKeyGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetAESKey: {TranslateResultFlag.Translate(rhsmsak.ResultData.ResultFlag)}", EnumMessageType.Error));
                            HSMSetAESKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetAESKey: {Resources.Timeout}", EnumMessageType.Error));
                        HSMSetAESKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetAESKey: {TranslateReaderErrorCode.Translate(rhsmsak.ReaderErrorCode)}", EnumMessageType.Error));
                    HSMSetAESKeyGlowState = GlowState.Error;
                }
            }
            else
            {
                // The prefix names the wrap step rather than HSMSetAESKey, so the status line
                // shows that the failure happened before the reader was contacted.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMWrapAESKey: {Resources.Error}", EnumMessageType.Error));
                HSMSetAESKeyGlowState = GlowState.Error;
            }
        }

        // HSM Set wrapping key
        // Browse
        public void BrowsePrivateCertificate()
        {
            // Only .pem files are offered, labelled with the localized private key text.
            OpenFileDialog ofd = new()
            {
                Filter = $"{Resources.PrivateKeyFile}|*.pem"
            };

            // The dialog is owned by the application's main window. ShowDialog returns a nullable
            // bool and only an explicit true counts as a choice.
            bool? result = ofd.ShowDialog(System.Windows.Application.Current.MainWindow);

            if (result is not null && result == true)
            {
                // Assigning through the property runs the existence check and refreshes
                // CanHSMSetWrappingKey. A cancelled dialog leaves the earlier path in place.
                PrivateCertificate = ofd.FileName;
            }
        }

        public bool CanHSMSetWrappingKey
        {
            get
            {
                // Both wrapping keys must be valid. A private certificate is required for every
                // module type except SAM_AV3, so A70CM and Unknown both need an existing file.
                if (!_newWrappingKeyAsStringHasError && !_oldWrappingKeyAsStringHasError && (_hsmType == EnumHSMType.SAM_AV3 || !_privateCertificateHasError))
                {
                    return true;
                }

                return false;
            }
        }

        public async void HSMSetWrappingKey()
        {
            // The guard is checked again before running, with the same module type rule as
            // CanHSMSetWrappingKey.
            if (!_newWrappingKeyAsStringHasError && !_oldWrappingKeyAsStringHasError && (_hsmType == EnumHSMType.SAM_AV3 || !_privateCertificateHasError))
            {
                IsBusy = true;
                await HSMSetWrappingKeyTask(_newWrappingKey.ToArray(), _oldWrappingKey.ToArray(), _privateCertificate);
                IsBusy = false;
            }
        }

        /// <summary>
        /// SAM_AV3 wraps the new key under the old one and sends it directly. Every other module
        /// type must first pass a challenge-response: fetch a challenge, sign it with the PEM
        /// private key, authenticate, and only then wrap and send. Each stage reports failure under
        /// its own name and stops the chain.
        /// </summary>
        private async Task HSMSetWrappingKeyTask(IEnumerable<byte> newWrappingKey, IEnumerable<byte> oldWrappingKey, string privateCertificateFile)
        {
            // The type is read again here, so a disconnect message that arrives between the button
            // click and this line can change which path runs.
            if (_hsmType == EnumHSMType.SAM_AV3)
            {
                byte[] wrappedKey = Array.Empty<byte>();
                byte[] iv = Array.Empty<byte>();

                // Wraps the new wrapping key under the old one with the chosen algorithm; the
                // resulting wrapped bytes and IV are what the reader receives.
                tResultFlag wresult = CRRU4.HSMWrapWrappingKey(_wrappingAlgorithm, newWrappingKey.ToArray(), oldWrappingKey.ToArray(), ref wrappedKey, ref iv);

                if (wresult == tResultFlag.SUCCESS)
                {
                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMSetWrappingKey> rhsmswk = await ReaderFunctions.HSMSetWrappingKeyTask(wrappedKey, iv, _wrappingAlgorithm);

                    if (rhsmswk.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                    {
                        if (!rhsmswk.Timeout)
                        {
                            if (rhsmswk.ResultData.ResultFlag == tResultFlag.SUCCESS)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateResultFlag.Translate(rhsmswk.ResultData.ResultFlag)}", EnumMessageType.Info));
                                HSMSetWrappingKeyGlowState = GlowState.OK;
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateResultFlag.Translate(rhsmswk.ResultData.ResultFlag)}", EnumMessageType.Error));
                                HSMSetWrappingKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {Resources.Timeout}", EnumMessageType.Error));
                            HSMSetWrappingKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateReaderErrorCode.Translate(rhsmswk.ReaderErrorCode)}", EnumMessageType.Error));
                        HSMSetWrappingKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMWrapWrappingKey: {Resources.Error}", EnumMessageType.Error));
                    HSMSetWrappingKeyGlowState = GlowState.Error;
                }
            }
            else
            {
                // The challenge is fetched outside the try block below, so only failures reported
                // by error code, timeout or result flag are handled for this step.
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMGetChallenge> rhsmgc =
                await ReaderFunctions.HSMGetChallengeTask();

                if (rhsmgc.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!rhsmgc.Timeout)
                    {
                        if (rhsmgc.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            // The try block covers reading the file, signing, authenticating and
                            // sending. Any exception in those steps becomes a status message and
                            // an Error glow instead of escaping the async void caller.
                            try
                            {
                                // The PEM file is read at the moment of the call, so a file edited
                                // or replaced after it was browsed is used in its current form.
                                string privateCertificate = File.ReadAllText(privateCertificateFile);
                                byte[] signedChallenge = Array.Empty<byte>();

                                // The challenge returned by the module is signed with the UTF-8
                                // bytes of the PEM text, and the signature is returned through the
                                // ref array.
                                tResultFlag signResult = CRRU4.HSMSignChallenge(rhsmgc.ResultData.Challenge, Encoding.UTF8.GetBytes(privateCertificate), ref signedChallenge);

                                if (signResult == tResultFlag.SUCCESS)
                                {
                                    // Authentication must succeed before the new wrapping key is
                                    // sent; on any authentication failure the wrap step is never
                                    // reached.
                                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMAuthenticate> rhsmauth = await ReaderFunctions.HSMAuthenticateTask(signedChallenge);

                                    if (rhsmauth.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                                    {
                                        if (!rhsmauth.Timeout)
                                        {
                                            if (rhsmauth.ResultData.ResultFlag == tResultFlag.SUCCESS)
                                            {
                                                byte[] wrappedKey = Array.Empty<byte>();
                                                byte[] iv = Array.Empty<byte>();

                                                // Uses the same wrap as the SAM_AV3 path, performed
                                                // only after successful authentication.
                                                tResultFlag wresult2 = CRRU4.HSMWrapWrappingKey(_wrappingAlgorithm, newWrappingKey.ToArray(), oldWrappingKey.ToArray(), ref wrappedKey, ref iv);

                                                if (wresult2 == tResultFlag.SUCCESS)
                                                {
                                                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMSetWrappingKey> rhsmswk = await ReaderFunctions.HSMSetWrappingKeyTask(wrappedKey, iv, _wrappingAlgorithm);

                                                    if (rhsmswk.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                                                    {
                                                        if (!rhsmswk.Timeout)
                                                        {
                                                            if (rhsmswk.ResultData.ResultFlag == tResultFlag.SUCCESS)
                                                            {
                                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateResultFlag.Translate(rhsmswk.ResultData.ResultFlag)}", EnumMessageType.Info));
                                                                HSMSetWrappingKeyGlowState = GlowState.OK;
                                                            }
                                                            else
                                                            {
                                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateResultFlag.Translate(rhsmswk.ResultData.ResultFlag)}", EnumMessageType.Error));
                                                                HSMSetWrappingKeyGlowState = GlowState.Error;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {Resources.Timeout}", EnumMessageType.Error));
                                                            HSMSetWrappingKeyGlowState = GlowState.Error;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {TranslateReaderErrorCode.Translate(rhsmswk.ReaderErrorCode)}", EnumMessageType.Error));
                                                        HSMSetWrappingKeyGlowState = GlowState.Error;
                                                    }
                                                }
                                                else
                                                {
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMWrapWrappingKey: {Resources.Error}", EnumMessageType.Error));
                                                    HSMSetWrappingKeyGlowState = GlowState.Error;
                                                }
                                            }
                                            else
                                            {
                                                // Authentication failures are reported under
                                                // HSMAuthenticate with the translated result flag,
                                                // so they can be told apart from failures of the
                                                // later set step.
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {TranslateResultFlag.Translate(rhsmauth.ResultData.ResultFlag)}", EnumMessageType.Error));
                                                HSMSetWrappingKeyGlowState = GlowState.Error;
                                            }
                                        }
                                        else
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {Resources.Timeout}", EnumMessageType.Error));
                                            HSMSetWrappingKeyGlowState = GlowState.Error;
                                        }
                                    }
                                    else
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {TranslateReaderErrorCode.Translate(rhsmauth.ReaderErrorCode)}", EnumMessageType.Error));
                                        HSMSetWrappingKeyGlowState = GlowState.Error;
                                    }
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSignChallenge: {Resources.Error}", EnumMessageType.Error));
                                    HSMSetWrappingKeyGlowState = GlowState.Error;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception message is shown under the operation's name,
                                // whether the failure came from file reading or from a later call
                                // inside the try block.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetWrappingKey: {ex.Message}", EnumMessageType.Error));
                                HSMSetWrappingKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {TranslateResultFlag.Translate(rhsmgc.ResultData.ResultFlag)}", EnumMessageType.Error));
                            HSMSetWrappingKeyGlowState = GlowState.Error;
                        }
                    } 
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {Resources.Timeout}", EnumMessageType.Error));
                        HSMSetWrappingKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {TranslateReaderErrorCode.Translate(rhsmgc.ReaderErrorCode)}", EnumMessageType.Error));
                    HSMSetWrappingKeyGlowState = GlowState.Error;
                }
            }
        }

        // HSM Set public certificate
        // Browse
        public void BrowseOldPrivateCertificate()
        {
            // Uses the same .pem filter as BrowsePrivateCertificate. The old private key is used
            // to answer the challenge before the certificate is replaced.
            OpenFileDialog ofd = new()
            {
                Filter = $"{Resources.PrivateKeyFile}|*.pem"
            };

            bool? result = ofd.ShowDialog(System.Windows.Application.Current.MainWindow);

            if (result is not null && result == true)
            {
                OldPrivateCertificate = ofd.FileName;
            }
        }

        public void BrowseNewPublicCertificate()
        {
            // Only .pub files are offered for the public certificate that will be sent to the
            // module.
            OpenFileDialog ofd = new()
            {
                Filter = $"{Resources.PublicKeyFile}|*.pub"
            };

            bool? result = ofd.ShowDialog(System.Windows.Application.Current.MainWindow);

            if (result is not null && result == true)
            {
                // The setter checks that the file exists and refreshes CanHSMSetPublicCertificate.
                NewPublicCertificate = ofd.FileName;
            }
        }

        public bool CanHSMSetPublicCertificate
        {
            get
            {
                // Depends only on both files existing; the module type does not matter here, so
                // every module type goes through the challenge.
                if (!_oldPrivateCertificateHasError && !_newPublicCertificateHasError)
                {
                    return true;
                }

                return false;
            }
        }

        public async void HSMSetPublicCertificate()
        {
            // The guard is checked again so the task never starts without both files.
            if (!_oldPrivateCertificateHasError && !_newPublicCertificateHasError)
            {
                IsBusy = true;
                await HSMSetPublicCertificateTask(_oldPrivateCertificate, _newPublicCertificate);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Always authenticates first: get a challenge, sign it with the old private key,
        /// authenticate, then send the new public certificate text as UTF-8 bytes. Each failing
        /// stage publishes its own named message and sets the Error glow.
        /// </summary>
        private async Task HSMSetPublicCertificateTask(string oldPrivateCertificateFile, string newPublicCertificateFile)
        {
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMGetChallenge> rhsmgc =
                await ReaderFunctions.HSMGetChallengeTask();

            if (rhsmgc.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!rhsmgc.Timeout)
                {
                    if (rhsmgc.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        try
                        {
                            // Both files are read before signing. If the new public certificate
                            // cannot be read, the exception ends the run before signing or
                            // authentication, although the challenge has already been fetched.
                            string oldPrivateCertificate = File.ReadAllText(oldPrivateCertificateFile);
                            string newPublicCertificate = File.ReadAllText(newPublicCertificateFile);
                            byte[] signedChallenge = Array.Empty<byte>();

                            // Signs with the old private key, so the module is asked to accept a
                            // replacement from the holder of the key it currently knows.
                            tResultFlag signResult = CRRU4.HSMSignChallenge(rhsmgc.ResultData.Challenge, Encoding.UTF8.GetBytes(oldPrivateCertificate), ref signedChallenge);

                            if (signResult == tResultFlag.SUCCESS)
                            {
                                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMAuthenticate> rhsmauth = await ReaderFunctions.HSMAuthenticateTask(signedChallenge);

                                if (rhsmauth.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                                {
                                    if (!rhsmauth.Timeout)
                                    {
                                        if (rhsmauth.ResultData.ResultFlag == tResultFlag.SUCCESS)
                                        {

                                            // Sent only after successful authentication. The
                                            // certificate goes to the reader as the raw UTF-8
                                            // bytes of the file text, not as parsed key data.
                                            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructHSMSetPublicCertificate> rhsmspc = await ReaderFunctions.HSMSetPublicCertificateTask(Encoding.UTF8.GetBytes(newPublicCertificate));

                                            if (rhsmspc.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                                            {
                                                if (!rhsmspc.Timeout)
                                                {
                                                    if (rhsmspc.ResultData.ResultFlag == tResultFlag.SUCCESS)
                                                    {
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetPublicCertificate: {TranslateResultFlag.Translate(rhsmspc.ResultData.ResultFlag)}", EnumMessageType.Info));
                                                        HSMSetPublicCertificateGlowState = GlowState.OK;
                                                    }
                                                    else
                                                    {
                                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetPublicCertificate: {TranslateResultFlag.Translate(rhsmspc.ResultData.ResultFlag)}", EnumMessageType.Error));
                                                        HSMSetPublicCertificateGlowState = GlowState.Error;
                                                    }
                                                }
                                                else
                                                {
                                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetPublicCertificate: {Resources.Timeout}", EnumMessageType.Error));
                                                    HSMSetPublicCertificateGlowState = GlowState.Error;
                                                }
                                            }
                                            else
                                            {
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetPublicCertificate: {TranslateReaderErrorCode.Translate(rhsmspc.ReaderErrorCode)}", EnumMessageType.Error));
                                                HSMSetPublicCertificateGlowState = GlowState.Error;
                                            }
                                        }
                                        else
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {TranslateResultFlag.Translate(rhsmauth.ResultData.ResultFlag)}", EnumMessageType.Error));
                                            HSMSetPublicCertificateGlowState = GlowState.Error;
                                        }
                                    }
                                    else
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {Resources.Timeout}", EnumMessageType.Error));
                                        HSMSetPublicCertificateGlowState = GlowState.Error;
                                    }
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMAuthenticate: {TranslateReaderErrorCode.Translate(rhsmauth.ReaderErrorCode)}", EnumMessageType.Error));
                                    HSMSetPublicCertificateGlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSignChallenge: {Resources.Error}", EnumMessageType.Error));
                                HSMSetPublicCertificateGlowState = GlowState.Error;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from reading either file, signing, authenticating or
                            // sending ends up here as an Error status and glow.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMSetPublicCertificate: {ex.Message}", EnumMessageType.Error));
                            HSMSetPublicCertificateGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {TranslateResultFlag.Translate(rhsmgc.ResultData.ResultFlag)}", EnumMessageType.Error));
                        HSMSetPublicCertificateGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {Resources.Timeout}", EnumMessageType.Error));
                    HSMSetPublicCertificateGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"HSMGetChallenge: {TranslateReaderErrorCode.Translate(rhsmgc.ReaderErrorCode)}", EnumMessageType.Error));
                HSMSetPublicCertificateGlowState = GlowState.Error;
            }
        }
        #endregion

        #region Override
        /// <summary>
        /// On a reader disconnect the module type and the wrapping algorithm fall back to unknown,
        /// so values from the previous reader are not reused. The feature check after a connect
        /// hands on the reader's module type and the wrapping algorithms. All other messages are
        /// ignored.
        /// </summary>
        public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            // On disconnect only HSMType and WrappingAlgorithm are reset. WrappingAlgorithms keeps
            // the last list, and the key and certificate inputs keep their values.
            if (caliburnMessage.MessageType == ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected)
            {
                HSMType = EnumHSMType.Unknown;
                WrappingAlgorithm = tHSMWrappingAlgorithm.UNKNOWN;
            }
            else if (caliburnMessage.MessageType == ReaderStartV3.Caliburn.EnumMessageType.FeatureCheck)
            {
                // The reader's raw value is cast without a range check. Values 0, 1 and 255 map to
                // the named members, and any other value gives an unnamed enum value that counts
                // as non-SAM_AV3 and so needs a private certificate.
                HSMType = (EnumHSMType)GlobalReader.HSMType;
                // Fills the algorithm list but does not choose an algorithm, so after a disconnect
                // WrappingAlgorithm stays UNKNOWN until the user picks one.
                WrappingAlgorithms = Enum.GetValues(typeof(tHSMWrappingAlgorithm));
            }

            // The handler does all its work synchronously and returns a completed task;
            // cancellationToken is not used.
            return Task.CompletedTask;
        }
        #endregion
    }
}
