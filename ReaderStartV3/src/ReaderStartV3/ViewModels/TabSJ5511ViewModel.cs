/*
 * Runs the SJ5511 tab of a tag reader tool under Caliburn.Micro binding. It lists tags from an
 * inventory and reads or writes fields of the selected tag in the USER and RESERVED memory banks.
 * It can also switch the tag into a secure mode and run an AES challenge-response check against
 * it. Text properties bound to the view check their length and feed the Can* guards that enable
 * each command. Each command captures the selected tag's EPC, sets IsBusy and awaits one
 * ReaderFunctions task, then checks the result level by level, publishing a StatusDataClass
 * message and setting the command's GlowState at each outcome. Reads write their result back into
 * the bound text property, which validates it again, and the aggregator messages handled at the
 * end update the tab's visibility.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderFunctionsClass;
using ReaderHelperClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// MEF exports this view model under its base type TabViewModelClass, so an import of
    /// TabViewModelClass instances receives it alongside any other class exported the same way.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    internal class TabSJ5511ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Every command publishes its StatusDataClass messages through this aggregator, one
        /// message per outcome and sometimes two per run. The same aggregator delivers
        /// CaliburnMessageClass messages to HandleAsync through the subscription made in the
        /// constructor.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Read only in OnActivateAsync, where its AutoTagReadOnTabChange setting decides whether
        /// activating the tab starts an inventory.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        private readonly IDialogManager _dialogManager;

        #region UI properties
        /// <summary>
        /// Backs IsBusy. Each command sets it to true before its reader call and back to false once
        /// the whole command has finished.
        /// </summary>
        private bool _isBusy;
        private bool _showTab;
        private int _selectedTabIndex;
        /// <summary>
        /// The selected tag. Each command reads its EPC once at the start and works only with that
        /// copy. While it is null every Can* guard is false, so all tag commands stay disabled.
        /// </summary>
        private TagClass _tag;
        /// <summary>
        /// Hex text of the key, 32 characters when valid. SetKey writes it to the tag, ActivateKey
        /// compares it with the key read back, and AuthenticateOBU uses it as the AES key.
        /// </summary>
        private string _keyAsString;
        /// <summary>
        /// Hex text of RFU24, 6 characters when valid. Its 3 bytes take USER word 0 and the high
        /// byte of word 1.
        /// </summary>
        private string _rfu24AsString;
        /// <summary>
        /// Hex text of OBUID40, 10 characters when valid. Its 5 bytes take the low byte of USER
        /// word 1 and all of words 2 and 3.
        /// </summary>
        private string _obuID40AsString;
        /// <summary>
        /// Hex text of DATA64, 16 characters when valid, covering USER words 4 to 7.
        /// </summary>
        private string _data64AsString;
        /// <summary>
        /// Text of the 12-byte challenge. Its byte form is kept separately in _r96, which is the
        /// list actually sent and compared.
        /// </summary>
        private string _r96AsString;
        private bool _tc;
        /// <summary>
        /// Space-separated hex of the last authentication's ciphertext and cleartext. Each is null
        /// when its step was not reached in the last run.
        /// </summary>
        private string _ciphertext = null;
        private string _cleartext = null;
        /// <summary>
        /// Three-state authentication verdict. It starts null, meaning no verdict has been reached
        /// yet.
        /// </summary>
        private bool? _validTag = null;
        /// <summary>
        /// The seven fields split out of the decrypted answer, each held as hex text.
        /// AuthenticateOBUAsync rewrites all seven after every run, whether or not decryption took
        /// place.
        /// </summary>
        private string _decryptResultR96A = null;
        private string _decryptResultRN16A = null;
        private string _decryptResultRFU24 = null;
        private string _decryptResultOBUID40 = null;
        private string _decryptResultDATA64 = null;
        private string _decryptResultR96B = null;
        private string _decryptResultRN16B = null;
        /// <summary>
        /// One GlowState per button. Each command sets its own state when it finishes, and nothing
        /// in this class resets them, so each one shows the outcome of that command's last run.
        /// </summary>
        private GlowState _refreshTagsGlowState;
        private GlowState _getKeyGlowState;
        private GlowState _setKeyGlowState;
        private GlowState _activateKeyGlowState;
        private GlowState _getRFU24GlowState;
        private GlowState _setRFU24GlowState;
        private GlowState _getOBUID40GlowState;
        private GlowState _setOBUID40GlowState;
        private GlowState _getData64GlowState;
        private GlowState _setData64GlowState;
        /// <summary>
        /// R96Random sets this state only to OK, because generating the challenge has no failure
        /// path here.
        /// </summary>
        private GlowState _r96RandomGlowState;
        private GlowState _authenticateOBUGlowState;
        #endregion

        #region Variables
        /// <summary>
        /// All error flags start true, so the Set and Authenticate commands stay disabled until
        /// valid text has been entered or read.
        /// </summary>
        private bool _keyAsStringHasError = true;
        private bool _rfu24AsStringHasError = true;
        private bool _obuID40AsStringHasError = true;
        private bool _data64AsStringHasError = true;
        /// <summary>
        /// Byte form of the challenge. It starts empty and only R96AsString's setter replaces it,
        /// after an entry has passed the 24-character check. AuthenticateOBUAsync sends these bytes
        /// and then compares the decrypted challenge with them.
        /// </summary>
        private List<byte> _r96 = new List<byte>();
        private bool _r96AsStringHasError = true;
        #endregion

        #region Properties
        /// <summary>
        /// RefreshTagsTask fills this list and OnDeactivateAsync empties it. The view selects Tag
        /// from its entries.
        /// </summary>
        public BindableCollection<TagClass> Tags { get; } = new BindableCollection<TagClass>();

        #region UI properties
        /// <summary>
        /// Shared reader state. This class reads only IsConnected, in OnActivateAsync, and
        /// AllowedFeatures, in UpdateShowTab.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// MEF calls this constructor and supplies all four services from its container.
        /// </summary>
        [ImportingConstructor]
        public TabSJ5511ViewModel(IEventAggregator eventAggregator, ApplicationSettings applicationSettings, IDialogManager dialogManager, IGlobalReader globalReader)
        {
            // Subscribing on the UI thread lets HandleAsync update ShowTab, a bound property,
            // directly.
            eventAggregator.SubscribeOnUIThread(this);
            this._eventAggregator = eventAggregator;
            this._applicationSettings = applicationSettings;
            this._dialogManager = dialogManager;
            this.GlobalReader = globalReader;

            // Sets the starting visibility from the reader's current features, before any message
            // arrives.
            this.UpdateShowTab();
        }
        #endregion

        #region View Model
        public override string DisplayName => "SJ5511";

        public override string Abbreviation => "SJ";

        #region UI properties
        /// <summary>
        /// Set goes through PropertyChangedBase, so PropertyChanged is raised only when the value
        /// actually changes. Repeated true or false assignments are therefore silent.
        /// </summary>
        public override bool IsBusy
        {
            get => this._isBusy;
            set => this.Set(ref this._isBusy, value);
        }

        /// <summary>
        /// Only UpdateShowTab writes this property, and the change notification lets a binding pick
        /// up the new visibility.
        /// </summary>
        public override bool ShowTab
        {
            get => this._showTab;
            set => this.Set(ref this._showTab, value);
        }

        /// <summary>
        /// This property raises no change notification, so the view only pushes values into it.
        /// </summary>
        public int SelectedTabIndex
        {
            get => this._selectedTabIndex;
            set => this._selectedTabIndex = value;
        }

        public TagClass Tag
        {
            get => this._tag;
            set
            {
                // Every Can* guard depends on the selected tag, so each one is re-raised whenever
                // the selection changes.
                if (this.Set(ref this._tag, value))
                {
                    this.NotifyOfPropertyChange(nameof(this.CanGetKey));
                    this.NotifyOfPropertyChange(nameof(this.CanSetKey));
                    this.NotifyOfPropertyChange(nameof(this.CanActivateKey));
                    this.NotifyOfPropertyChange(nameof(this.CanGetRFU24));
                    this.NotifyOfPropertyChange(nameof(this.CanSetRFU24));
                    this.NotifyOfPropertyChange(nameof(this.CanGetOBUID40));
                    this.NotifyOfPropertyChange(nameof(this.CanSetOBUID40));
                    this.NotifyOfPropertyChange(nameof(this.CanGetDATA64));
                    this.NotifyOfPropertyChange(nameof(this.CanSetDATA64));
                    this.NotifyOfPropertyChange(nameof(this.CanAuthenticateOBU));
                }
            }
        }

        /// <summary>
        /// Validity depends on length alone: null, whitespace or any length other than 32 sets the
        /// error flag. Set returns false for an unchanged value, so assigning the same text again
        /// leaves the flag as it is, including the initial true when null is assigned to a null
        /// field.
        /// </summary>
        public string KeyAsString
        {
            get => this._keyAsString;
            set
            {
                if (this.Set(ref this._keyAsString, value))
                    this.KeyAsStringHasError = (string.IsNullOrWhiteSpace(this._keyAsString) || this._keyAsString.Length != 32);
            }
        }

        /// <summary>
        /// The setter is private, so only KeyAsString's setter changes this flag. The view can read
        /// it but cannot clear it.
        /// </summary>
        public bool KeyAsStringHasError
        {
            get => this._keyAsStringHasError;
            private set
            {
                // Three commands depend on the key text: SetKey, ActivateKey and AuthenticateOBU.
                if (this.Set(ref this._keyAsStringHasError, value))
                {
                    this.NotifyOfPropertyChange(nameof(this.CanSetKey));
                    this.NotifyOfPropertyChange(nameof(this.CanActivateKey));
                    this.NotifyOfPropertyChange(nameof(this.CanAuthenticateOBU));
                }
            }
        }

        /// <summary>
        /// Follows the same length rule as KeyAsString, with 6 characters. GetRFU24Async writes
        /// here after every read, so a read result is validated the same way as typed text.
        /// </summary>
        public string RFU24AsString
        {
            get => this._rfu24AsString;
            set
            {
                if (this.Set(ref this._rfu24AsString, value))
                    this.RFU24AsStringHasError = (string.IsNullOrWhiteSpace(this._rfu24AsString) || this._rfu24AsString.Length != 6);
            }
        }

        /// <summary>
        /// SetRFU24 is the only command that needs this flag, so only its guard is raised again.
        /// </summary>
        public bool RFU24AsStringHasError
        {
            get => this._rfu24AsStringHasError;
            private set
            {
                if (this.Set(ref this._rfu24AsStringHasError, value))
                    this.NotifyOfPropertyChange(nameof(this.CanSetRFU24));
            }
        }
        /// <summary>
        /// 10 characters are expected, two for the shared byte in word 1 and eight for words 2 and
        /// 3. GetOBUID40Async writes here after every read.
        /// </summary>
        public string OBUID40AsString
        {
            get => this._obuID40AsString;
            set
            {
                if (this.Set(ref this._obuID40AsString, value))
                    this.OBUID40AsStringHasError = (string.IsNullOrWhiteSpace(this._obuID40AsString) || this._obuID40AsString.Length != 10);
            }
        }

        /// <summary>
        /// SetOBUID40 is the only command that needs this flag, so only its guard is raised again.
        /// </summary>
        public bool OBUID40AsStringHasError
        {
            get => this._obuID40AsStringHasError;
            private set
            {
                if (this.Set(ref this._obuID40AsStringHasError, value))
                    this.NotifyOfPropertyChange(nameof(this.CanSetOBUID40));
            }
        }
        /// <summary>
        /// 16 characters are expected, 4 words of 4 hex digits each. GetDATA64Async writes here
        /// after every read.
        /// </summary>
        public string DATA64AsString
        {
            get => this._data64AsString;
            set
            {
                if (this.Set(ref this._data64AsString, value))
                    this.DATA64AsStringHasError = (string.IsNullOrWhiteSpace(this._data64AsString) || this._data64AsString.Length != 16);
            }
        }

        /// <summary>
        /// SetDATA64 is the only command that needs this flag, so only its guard is raised again.
        /// </summary>
        public bool DATA64AsStringHasError
        {
            get => this._data64AsStringHasError;
            private set
            {
                if (this.Set(ref this._data64AsStringHasError, value))
                    this.NotifyOfPropertyChange(nameof(this.CanSetDATA64));
            }
        }
        /// <summary>
        /// _r96 is only replaced when the new text passes the length check. After invalid input it
        /// still holds the previous bytes, but R96AsStringHasError then blocks AuthenticateOBU.
        /// </summary>
        public string R96AsString
        {
            get => this._r96AsString;
            set
            {
                if (this.Set(ref this._r96AsString, value))
                {
                    // The check counts characters only. Whether they are hex digits is not tested
                    // here.
                    this.R96AsStringHasError = (string.IsNullOrWhiteSpace(this._r96AsString) || this._r96AsString.Length != 24);
                    // Reads the private field that the line above has just updated through the
                    // private setter. The text is converted only when it passed, so _r96 never
                    // holds the bytes of a rejected entry.
                    if (!this._r96AsStringHasError)
                        this._r96 = ReaderHelper.HexToByteList(this._r96AsString);
                }
            }
        }

        /// <summary>
        /// This flag and the key flag both feed CanAuthenticateOBU, so a change in either one
        /// raises that guard again.
        /// </summary>
        public bool R96AsStringHasError
        {
            get => this._r96AsStringHasError;
            private set
            {
                if (this.Set(ref this._r96AsStringHasError, value))
                    this.NotifyOfPropertyChange(nameof(this.CanAuthenticateOBU));
            }
        }
        
        /// <summary>
        /// Passed unchanged as a flag to the authenticate command.
        /// </summary>
        public bool TC
        {
            get => this._tc;
            set => this.Set(ref this._tc, value);
        }

        /// <summary>
        /// Ciphertext, Cleartext, ValidTag and the DecryptResult properties are output-only
        /// displays. Only the final block of AuthenticateOBUAsync assigns them.
        /// </summary>
        public string Ciphertext
        {
            get => this._ciphertext;
            set => this.Set(ref this._ciphertext, value);
        }

        public string Cleartext
        {
            get => this._cleartext;
            set => this.Set(ref this._cleartext, value);
        }

        /// <summary>
        /// Bound as a three-state value. The end of AuthenticateOBUAsync explains what each state
        /// means.
        /// </summary>
        public bool? ValidTag
        {
            get => this._validTag;
            set => this.Set(ref this._validTag, value);
        }

        /// <summary>
        /// The DecryptResult properties each hold one slice of the 32-byte cleartext. The layout
        /// comment in AuthenticateOBUAsync gives the byte offsets.
        /// </summary>
        public string DecryptResultR96A
        {
            get => this._decryptResultR96A;
            set => this.Set(ref this._decryptResultR96A, value);
        }

        public string DecryptResultRN16A
        {
            get => this._decryptResultRN16A;
            set => this.Set(ref this._decryptResultRN16A, value);
        }

        public string DecryptResultRFU24
        {
            get => this._decryptResultRFU24;
            set => this.Set(ref this._decryptResultRFU24, value);
        }

        public string DecryptResultOBUID40
        {
            get => this._decryptResultOBUID40;
            set => this.Set(ref this._decryptResultOBUID40, value);
        }

        public string DecryptResultDATA64
        {
            get => this._decryptResultDATA64;
            set => this.Set(ref this._decryptResultDATA64, value);
        }

        public string DecryptResultR96B
        {
            get => this._decryptResultR96B;
            set => this.Set(ref this._decryptResultR96B, value);
        }

        public string DecryptResultRN16B
        {
            get => this._decryptResultRN16B;
            set => this.Set(ref this._decryptResultRN16B, value);
        }
        #endregion

        #region Glow
        /// <summary>
        /// Each glow property shows how its command's last run ended. OK marks success and Error
        /// marks any failure. Warning is used only by RefreshTags.
        /// </summary>
        public GlowState RefreshTagsGlowState
        {
            get => this._refreshTagsGlowState;
            set => this.Set(ref this._refreshTagsGlowState, value);
        }

        public GlowState GetKeyGlowState
        {
            get => this._getKeyGlowState;
            set => this.Set(ref this._getKeyGlowState, value);
        }

        public GlowState SetKeyGlowState
        {
            get => this._setKeyGlowState;
            set => this.Set(ref this._setKeyGlowState, value);
        }

        public GlowState ActivateKeyGlowState
        {
            get => this._activateKeyGlowState;
            set => this.Set(ref this._activateKeyGlowState, value);
        }

        public GlowState GetRFU24GlowState
        {
            get => this._getRFU24GlowState;
            set => this.Set(ref this._getRFU24GlowState, value);
        }

        public GlowState SetRFU24GlowState
        {
            get => this._setRFU24GlowState;
            set => this.Set(ref this._setRFU24GlowState, value);
        }

        public GlowState GetOBUID40GlowState
        {
            get => this._getOBUID40GlowState;
            set => this.Set(ref this._getOBUID40GlowState, value);
        }
        public GlowState SetOBUID40GlowState
        {
            get => this._setOBUID40GlowState;
            set => this.Set(ref this._setOBUID40GlowState, value);
        }

        public GlowState GetDATA64GlowState
        {
            get => this._getData64GlowState;
            set => this.Set(ref this._getData64GlowState, value);
        }

        public GlowState SetDATA64GlowState
        {
            get => this._setData64GlowState;
            set => this.Set(ref this._setData64GlowState, value);
        }

        public GlowState R96RandomGlowState
        {
            get => this._r96RandomGlowState;
            set => this.Set(ref this._r96RandomGlowState, value);
        }

        /// <summary>
        /// Set to OK only when the decrypted challenge matches _r96. Every other outcome of
        /// AuthenticateOBUAsync that reports an error sets Error.
        /// </summary>
        public GlowState AuthenticateOBUGlowState
        {
            get => this._authenticateOBUGlowState;
            set => this.Set(ref this._authenticateOBUGlowState, value);
        }

        #endregion
        #endregion

        #region Handler
        /// <summary>
        /// Called from the constructor and from HandleAsync. The result goes through ShowTab's
        /// setter, so a binding is told only when the visibility actually changes.
        /// </summary>
        private void UpdateShowTab()
        {
            // When the development flag is set, the tab is always shown. Otherwise it is shown
            // only when the reader reports the SJ5511 feature, and a null feature list hides it.
            this.ShowTab = GlobalDevelopment.DevelopmentTrue ? true : (this.GlobalReader.AllowedFeatures != null && this.GlobalReader.AllowedFeatures.Contains(AllowedFeatureClass.SJ5511));
        }
        #endregion

        #region Commands
        /// <summary>
        /// Button action for refreshing the list. The task is put in a discard and not awaited, so
        /// the method returns at once while the inventory runs. OnActivateAsync awaits
        /// RefreshTagsTask directly instead.
        /// </summary>
        public void RefreshTags()
        {
            Task _ = this.RefreshTagsTask();
        }

        /// <summary>
        /// Fills Tags with the EPCs from one inventory. The list is cleared first and stays empty
        /// on any failure. A partial response only raises a warning and adds no tags.
        /// </summary>
        private async Task RefreshTagsTask()
        {
            // Notifications are paused, so the Clear and AddRange calls reach the view as one
            // refresh at the end instead of one event per change.
            this.Tags.IsNotifying = false;
            this.Tags.Clear();
            // Runs one inventory. The result is checked for a reader error code first, then for a
            // timeout, and ResultData is read only after both checks pass.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncGetEPCs> taskResult = await ReaderFunctions.SyncGetEPCsTask();
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                // A timeout is reported as an error with its own message, separate from any reader
                // error code.
                if (!taskResult.Timeout)
                {
                    switch (taskResult.ResultData.ResultFlag)
                    {
                        case tResultFlag.SUCCESS:
                            // Each entry's EPC is wrapped in a new TagClass. That EPC is the one
                            // later taken from Tag for the specific commands.
                            this.Tags.AddRange(taskResult.ResultData.EPCList.Select((c) => new TagClass(c.pEPC)));

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncGetEPCs: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            // OK is the glow state used here, and in the other commands, to mark
                            // success.
                            this.RefreshTagsGlowState = GlowState.OK;
                            break;

                        // A partial response is treated as a warning with its own glow state. This
                        // is the only place in the class that uses GlowState.Warning.
                        case tResultFlag.RESULT_TAG_SEARCH_PARTIAL_RESPONSE:
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncGetEPCs: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Warning));
                            this.RefreshTagsGlowState = GlowState.Warning;
                            break;

                        // Any other result flag, including ones not named here, counts as an error
                        // and is reported through TranslateResultFlag.
                        default:
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncGetEPCs: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                            this.RefreshTagsGlowState = GlowState.Error;
                            break;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncGetEPCs: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.RefreshTagsGlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncGetEPCs: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.RefreshTagsGlowState = GlowState.Error;
            }

            // Must run on every path. Otherwise the collection would stay silent for later
            // changes.
            this.Tags.IsNotifying = true;
            // Refresh raises a single reset notification, so the view rebuilds itself from the
            // final contents whether tags were added or the list stayed empty.
            this.Tags.Refresh();
        }

        #region SJ
        #region RFU24
        /// <summary>
        /// Caliburn.Micro pairs this guard with the GetRFU24 method by name and enables the button
        /// only while the guard is true. Tag's setter raises its change, so selecting or clearing a
        /// tag updates the button.
        /// </summary>
        public bool CanGetRFU24 => (this._tag != null);

        /// <summary>
        /// Does nothing unless a tag is selected. The EPC is captured once, so a change of
        /// selection during the await does not affect this read.
        /// </summary>
        public async void GetRFU24()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                // With ConfigureAwait(false), the code after this await continues without
                // returning to the captured context, so IsBusy may be reset from a thread pool
                // thread. The other Get and Set commands wait the same way.
                await this.GetRFU24Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the tag and turns the result into RFU24 text. The final assignment to
        /// RFU24AsString decides whether SetRFU24 becomes enabled.
        /// </summary>
        private async Task GetRFU24Async(CEPC epc)
        {
            string rfu24 = null;
            // Reads 2 words from USER word 0. Those two words hold RFU24's 3 bytes plus, in the
            // low byte of word 1, the first byte of OBUID40.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(epc, 0, tTagMemoryBank.USER, 0, 2);
            // The checks run from the outside in: reader error code, timeout, result flag, a
            // non-empty EPC list, the tag's own error code, and finally enough data words. Each
            // level that fails publishes one Error message starting with "GetRFU24: ", sets the
            // glow to Error and leaves rfu24 null. The other Get and Set methods below use the
            // same order.
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            // Only the first entry of the list is used. The read targets a single
                            // EPC.
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            // This message is published as soon as the result flag is SUCCESS,
                            // before the tag's own error code is known. A tag-level failure
                            // therefore produces this message followed by an error message.
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                // At least 2 words are needed, because word 1 is indexed below.
                                if (tag.rguwData != null && tag.rguwData.Length > 1)
                                {
                                    // RFU24 is word 0 plus the high byte of word 1. For example,
                                    // the words 0x1234 and 0x56AB give "123456". The low byte 0xAB
                                    // belongs to OBUID40.
                                    rfu24 = string.Format("{0:X4}{1:X2}", tag.rguwData[0], (tag.rguwData[1] & 0xFF00) >>8);

                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                    this.GetRFU24GlowState = GlowState.OK;
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.NoData, messageType: EnumMessageType.Error));
                                    this.GetRFU24GlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.GetRFU24GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            // A SUCCESS result with a missing or empty EPC list is reported as no
                            // data.
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.GetRFU24GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.GetRFU24GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.GetRFU24GlowState = GlowState.Error;
                }
            }
            else
            {
                // A reader error code other than RRU_SUCCESS is translated for the message.
                // Neither the timeout flag nor ResultData is looked at on this path.
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetRFU24: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.GetRFU24GlowState = GlowState.Error;
            }

            // Runs on every path. A failed read therefore clears the field to null, which also
            // sets RFU24AsStringHasError and disables SetRFU24.
            this.RFU24AsString = rfu24;
        }

        /// <summary>
        /// Needs a selected tag and a valid 6-character RFU24 text. Both RFU24AsStringHasError and
        /// Tag raise this guard again when they change.
        /// </summary>
        public bool CanSetRFU24 => (this._tag != null) && !this._rfu24AsStringHasError;

        /// <summary>
        /// Does nothing unless a tag is selected. Like GetRFU24, it captures the EPC once before
        /// awaiting.
        /// </summary>
        public async void SetRFU24()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.SetRFU24Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Writes RFU24 as a masked write of two USER words starting at word 0. The first word is
        /// written in full. In the second word only the high byte is written, so its low byte,
        /// which belongs to OBUID40, is left alone.
        /// </summary>
        private async Task SetRFU24Async(CEPC epc)
        {
            // The 6 hex digits are padded with "00" to make 8 digits, that is 2 words. For
            // example, "123456" becomes the words 0x1234 and 0x5600, and the mask then drops the
            // 0x00.
            ushort[] data = ReaderHelper.HexToUshortList(this._rfu24AsString + "00", 2).ToArray();
            // These masks must stay the inverse of the 0x00FF mask in SetOBUID40Async, because
            // both fields share USER word 1.
            ushort[] mask = new ushort[2] { 0xFFFF, 0xFF00 };
            // Writes 2 words from USER word 0, with each mask entry applied to its own word. The
            // outcome checks match GetRFU24Async, except that no data length is checked and
            // nothing is written back to RFU24AsString.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataSpecific> taskResult = await ReaderFunctions.SyncWriteMaskedDataSpecificTask(epc, 0, tTagMemoryBank.USER, 0, data, mask);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            // As in the reads, the result flag message comes before the tag error
                            // check, so a tag-level failure produces two messages.
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                this.SetRFU24GlowState = GlowState.OK;
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.SetRFU24GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.SetRFU24GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.SetRFU24GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.SetRFU24GlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetRFU24: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.SetRFU24GlowState = GlowState.Error;
            }
        }
        #endregion

        #region OBUID40
        /// <summary>
        /// Needs only a selected tag. Reading does not depend on any entered text.
        /// </summary>
        public bool CanGetOBUID40 => (this._tag != null);

        public async void GetOBUID40()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.GetOBUID40Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the OBUID40 words and writes the outcome into OBUID40AsString. The final
        /// assignment runs on every path.
        /// </summary>
        private async Task GetOBUID40Async(CEPC epc)
        {
            // Stays null unless every check passes.
            string obuID40 = null;
            // Reads 3 words starting at USER word 1. Word 1 is shared with RFU24.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(epc, 0, tTagMemoryBank.USER, 1, 3);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                // At least 3 words are needed. Index 0 here is USER word 1,
                                // because the read started at word 1.
                                if (tag.rguwData != null && tag.rguwData.Length > 2)
                                {
                                    // OBUID40 is the low byte of word 1 followed by words 2 and 3,
                                    // giving 10 hex digits. For example, 0x56AB, 0xCDEF and 0x0102
                                    // give "ABCDEF0102".
                                    obuID40 = string.Format("{0:X2}{1:X4}{2:X4}", tag.rguwData[0] & 0xFF, tag.rguwData[1], tag.rguwData[2]);
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                    this.GetOBUID40GlowState = GlowState.OK;
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.NoData, messageType: EnumMessageType.Error));
                                    this.GetOBUID40GlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.GetOBUID40GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.GetOBUID40GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.GetOBUID40GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.GetOBUID40GlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetOBUID40: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.GetOBUID40GlowState = GlowState.Error;
            }
            // Runs on every path, as in GetRFU24Async. A valid read enables SetOBUID40, and any
            // failure clears the text and disables it.
            this.OBUID40AsString = obuID40;
        }

        /// <summary>
        /// Needs a selected tag and a valid 10-character OBUID40 text.
        /// </summary>
        public bool CanSetOBUID40 => (this._tag != null) && !this._obuID40AsStringHasError;

        public async void SetOBUID40()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {

                this.IsBusy = true;
                await this.SetOBUID40Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// The masked write starts at USER word 1, so index 0 of data and mask is word 1, index 1
        /// is word 2 and index 2 is word 3.
        /// </summary>
        private async Task SetOBUID40Async(CEPC epc)
        {
            ushort[] data = ReaderHelper.HexToUshortList(this._obuID40AsString).ToArray();
            // Only the low byte of word 1 is written, so the RFU24 byte held in its high byte is
            // kept. Words 2 and 3 are written in full.
            ushort[] mask = new ushort[3] { 0x00FF, 0xFFFF, 0xFFFF };
            // The outcome checks match SetRFU24Async. The status messages start with "SetOBUID40:
            // ".
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataSpecific> taskResult = await ReaderFunctions.SyncWriteMaskedDataSpecificTask(epc, 0, tTagMemoryBank.USER, 1, data, mask);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                this.SetOBUID40GlowState = GlowState.OK;
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.SetOBUID40GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.SetOBUID40GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.SetOBUID40GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.SetOBUID40GlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetOBUID40: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.SetOBUID40GlowState = GlowState.Error;
            }
        }
        #endregion

        #region DATA64
        /// <summary>
        /// Needs only a selected tag. Reading does not depend on any entered text.
        /// </summary>
        public bool CanGetDATA64 => (this._tag != null);

        public async void GetDATA64()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.GetDATA64Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reads DATA64 and writes the outcome into DATA64AsString. The final assignment runs on
        /// every path.
        /// </summary>
        private async Task GetDATA64Async(CEPC epc)
        {
            // Stays null unless every check passes.
            string data64 = null;
            // DATA64 takes USER words 4 to 7: 4 words of 16 bits, shown as 16 hex digits.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(epc, 0, tTagMemoryBank.USER, 4, 4);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                // At least 4 words are needed. Only the first 4 are formatted,
                                // even if more come back.
                                if (tag.rguwData.Length > 3)
                                {
                                    // Each word becomes 4 uppercase hex digits, joined with no
                                    // separator. For example, 0x0102, 0x0304, 0x0506 and 0x0708
                                    // give "0102030405060708", 16 characters, which passes
                                    // DATA64AsString's check.
                                    data64 = string.Join(null, tag.rguwData.Take(4).Select(c => c.ToString("X4")));
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                    this.GetDATA64GlowState = GlowState.OK;
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.NoData, messageType: EnumMessageType.Error));
                                    this.GetDATA64GlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.GetDATA64GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.GetDATA64GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.GetDATA64GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.GetDATA64GlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetDATA64: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.GetDATA64GlowState = GlowState.Error;
            }
            // Runs on every path. A valid read enables SetDATA64, and any failure clears the text
            // and disables it.
            this.DATA64AsString = data64;
        }

        /// <summary>
        /// Needs a selected tag and a valid 16-character DATA64 text.
        /// </summary>
        public bool CanSetDATA64 => (this._tag != null) && !this._data64AsStringHasError;

        public async void SetDATA64()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.SetDATA64Async(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        private async Task SetDATA64Async(CEPC epc)
        {
            // A plain, unmasked write, because DATA64 fills whole words and shares none with
            // another field.
            ushort[] data = ReaderHelper.HexToUshortList(this._data64AsString).ToArray();
            // Writes from USER word 4, the same 4 words that GetDATA64Async reads. The outcome
            // checks match the other Set methods.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResult = await ReaderFunctions.SyncWriteDataSpecificTask(epc, 0, tTagMemoryBank.USER, 4, data);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                this.SetDATA64GlowState = GlowState.OK;
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.SetDATA64GlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.SetDATA64GlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.SetDATA64GlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.SetDATA64GlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetDATA64: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.SetDATA64GlowState = GlowState.Error;
            }
        }
        #endregion

        #region Key
        /// <summary>
        /// Needs only a selected tag. Reading the key does not depend on KeyAsString.
        /// </summary>
        public bool CanGetKey => (this._tag != null);

        public async void GetKey()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.GetKeyAsync(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Reads the key from the tag and puts it into KeyAsString. Because that setter validates
        /// it, a successful read also enables SetKey, ActivateKey and, together with a valid
        /// challenge, AuthenticateOBU.
        /// </summary>
        private async Task GetKeyAsync(CEPC epc)
        {
            // Stays null unless every check passes.
            string key = null;
            // Reads 8 words from the RESERVED bank starting at word 0. SetKey writes the same area
            // and ActivateKeyAsync reads it.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(epc, 0, tTagMemoryBank.RESERVED, 0, 8);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                // At least 8 words are needed, and all of them go into the key
                                // text.
                                if (tag.rguwData.Length > 7)
                                {
                                    // The key is 8 RESERVED words, each formatted as 4 uppercase
                                    // hex digits, giving the 32 characters that KeyAsString
                                    // expects.
                                    key = string.Join(null, tag.rguwData.Take(8).Select(c => c.ToString("X4")));
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                    this.GetKeyGlowState = GlowState.OK;
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.NoData, messageType: EnumMessageType.Error));
                                    this.GetKeyGlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.GetKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.GetKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.GetKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.GetKeyGlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.GetKeyGlowState = GlowState.Error;
            }
            // A failed read clears KeyAsString. That disables SetKey, ActivateKey and
            // AuthenticateOBU until a key is entered again.
            this.KeyAsString = key;
        }

        /// <summary>
        /// Same condition as CanActivateKey. Both need a selected tag and a 32-character key text,
        /// and KeyAsStringHasError raises both guards.
        /// </summary>
        public bool CanSetKey => (this._tag != null) && !this._keyAsStringHasError;

        public async void SetKey()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.SetKeyAsync(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        private async Task SetKeyAsync(CEPC epc)
        {
            // Writes the whole entered key over RESERVED words 0 to 7. CanSetKey ensures the text
            // is 32 characters long.
            ushort[] data = ReaderHelper.HexToUshortList(this._keyAsString).ToArray();
            // The outcome checks match the other Set methods. Nothing is read back here, so the
            // written key can be checked with GetKey or through ActivateKey's comparison.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResult = await ReaderFunctions.SyncWriteDataSpecificTask(epc, 0, tTagMemoryBank.RESERVED, 0, data);
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                this.SetKeyGlowState = GlowState.OK;
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.SetKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.SetKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.SetKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.SetKeyGlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SetKey: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.SetKeyGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// The valid key text is needed because ActivateKeyAsync compares it with the key read from
        /// the tag before it activates anything.
        /// </summary>
        public bool CanActivateKey => (this._tag != null) && !this._keyAsStringHasError;

        public async void ActivateKey()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                await this.ActivateKeyAsync(epc).ConfigureAwait(false);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Switches the tag to secure mode, but only after the key stored on the tag has been read
        /// back and matches the key entered. The first half only sets ok; the activate command is
        /// sent only when ok is true.
        /// </summary>
        private async Task ActivateKeyAsync(CEPC epc)
        {
            bool ok = false;
            // Reads 8 words from the RESERVED bank starting at word 0, the same area that SetKey
            // writes.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncReadDataSpecific> taskResult = await ReaderFunctions.SyncReadDataSpecificTask(epc, 0, tTagMemoryBank.RESERVED, 0, 8);
            // Every failure on this reading side sets ActivateKeyGlowState to Error and leaves ok
            // false.
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];

                            // The read step reports under the "GetKey" label. Only the key
                            // mismatch is reported as "ActivateSecureMode".
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)));
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                // At least 8 words are needed, and all of them are used in the
                                // comparison below.
                                if (tag.rguwData.Length > 7)
                                {
                                    // The tag key is built as 8 words of 4 uppercase hex digits
                                    // each, 32 characters in all, and compared to the entered text
                                    // with ordinal string equality. Entered lowercase hex
                                    // therefore counts as a different key, and activation is
                                    // refused.
                                    if (string.Format("{0:X4}{1:X4}{2:X4}{3:X4}{4:X4}{5:X4}{6:X4}{7:X4}", tag.rguwData[0], tag.rguwData[1], tag.rguwData[2], tag.rguwData[3], tag.rguwData[4], tag.rguwData[5], tag.rguwData[6], tag.rguwData[7]) == this._keyAsString)
                                        ok = true;
                                    else
                                    {
                                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "ActivateSecureMode: " + Resources.CannotActivateDifferentKeys, messageType: EnumMessageType.Error));
                                        this.ActivateKeyGlowState = GlowState.Error;
                                    }
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.NoData, messageType: EnumMessageType.Error));
                                    this.ActivateKeyGlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.ActivateKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.NoData, messageType: EnumMessageType.Error));
                            this.ActivateKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.ActivateKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.ActivateKeyGlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "GetKey: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.ActivateKeyGlowState = GlowState.Error;
            }

            // ok is set only by a matching key. Every earlier failure has already set
            // ActivateKeyGlowState to Error and skips this step.
            if (ok)
            {
                // Activate
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeSpecific> taskSJ5511 = await ReaderFunctions.SyncSJ5511ActivateSecureModeSpecificTask(epc, 0, 0);
                // Only the path where ok is true reaches this point, and on it
                // ActivateKeyGlowState has not been set yet, so the result of this command alone
                // decides the final glow. Its outcome checks match the other commands, with
                // messages starting with "SyncSJ5511ActivateSecureModeSpecific: ".
                if (taskSJ5511.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (!taskSJ5511.Timeout)
                    {
                        if (taskSJ5511.ResultData.ResultFlag == tResultFlag.SUCCESS)
                        {
                            if (taskSJ5511.ResultData.EPCList != null && taskSJ5511.ResultData.EPCList.Length > 0)
                            {
                                tEPCListEntry tag = taskSJ5511.ResultData.EPCList[0];

                                // As elsewhere, this message comes before the tag error check.
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + TranslateResultFlag.Translate(taskSJ5511.ResultData.ResultFlag)));
                                if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                    this.ActivateKeyGlowState = GlowState.OK;
                                }
                                else
                                {
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                    this.ActivateKeyGlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + Resources.NoData, messageType: EnumMessageType.Error));
                                this.ActivateKeyGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + TranslateResultFlag.Translate(taskSJ5511.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                            this.ActivateKeyGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + Resources.Timeout, messageType: EnumMessageType.Error));
                        this.ActivateKeyGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511ActivateSecureModeSpecific: " + TranslateReaderErrorCode.Translate(taskSJ5511.ReaderErrorCode), messageType: EnumMessageType.Error));
                    this.ActivateKeyGlowState = GlowState.Error;
                }
            }
        }
        #endregion

        #region R96
        /// <summary>
        /// Fills R96AsString with 12 bytes from the cryptographic random generator, 24 hex digits
        /// in all. Its setter then marks the text valid and updates _r96.
        /// </summary>
        public void R96Random()
        {
            // 12 bytes of buffer, which the setter then checks as 24 hex characters.
            byte[] buffer = new byte [12];
            // A new generator is created for each call, and the using block disposes it once the
            // buffer is filled.
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(buffer);
            // Each byte becomes two uppercase hex digits, so 12 bytes give exactly the 24
            // characters that R96AsString accepts. For example, the bytes 0x0A and 0xFF give
            // "0AFF".
            this.R96AsString = string.Join(null, buffer.Select(c => c.ToString("X2")));
            this.R96RandomGlowState = GlowState.OK;
        }

        /// <summary>
        /// Needs a selected tag, a 32-character key for the decryption and a 24-character
        /// challenge. Tag and both error flags raise this guard again when they change.
        /// </summary>
        public bool CanAuthenticateOBU => (this._tag != null) && !this._keyAsStringHasError && !this._r96AsStringHasError;

        /// <summary>
        /// IsBusy stays true for the whole round trip, including decryption.
        /// </summary>
        public async void AuthenticateOBU()
        {
            CEPC epc = this._tag?.EPC;
            if (epc != null)
            {
                this.IsBusy = true;
                // Unlike the Get and Set commands, this await keeps the captured context, so
                // IsBusy is reset on that context after the decryption has finished.
                await this.AuthenticateOBUAsync(epc);
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the challenge-response check. The reader sends the 12 challenge bytes in _r96
        /// together with the TC flag. The tag's encrypted answer is then decrypted here with the
        /// key entered in KeyAsString, not with a key read from the tag. The tag counts as genuine
        /// only when the challenge comes back whole in the decrypted block.
        /// </summary>
        private async Task AuthenticateOBUAsync(CEPC epc)
        {
            // Each local is filled only on the path that reaches its step. The last block copies
            // all of them into the bound properties, whatever the outcome.
            string ciphertextAsString = null;
            string cleartextAsString = null;
            bool? validTag = null;
            // The byte fields start as empty lists rather than null, so the hex conversion at the
            // end always gets a list.
            List<byte> r96A = new List<byte>();
            List<byte> rn16A = new List<byte>();
            List<byte> rfu24 = new List<byte>();
            List<byte> obuID40 = new List<byte>();
            List<byte> data64 = new List<byte>();
            List<byte> r96B = new List<byte>();
            List<byte> rn16B = new List<byte>();

            // _r96 is the byte form of the last valid R96AsString. CanAuthenticateOBU requires
            // that string to be valid, so this always sends the 12 bytes taken from a 24-digit
            // entry.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUSpecific> taskResult = await ReaderFunctions.SyncSJ5511AuthenticateOBUSpecificTask(epc, 0, this._tc, 0, this._r96.ToArray());
            // The outer checks match the other commands: reader error code, then timeout, then
            // result flag.
            if (taskResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.SUCCESS)
                    {
                        // The success message is published before the EPC list is checked. If the
                        // list is missing or empty, no further message follows and
                        // AuthenticateOBUGlowState keeps its previous value, while the result
                        // fields are still reset at the end.
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511AuthenticateOBUSpecific: " + Resources.Successful));
                        if (taskResult.ResultData.EPCList != null && taskResult.ResultData.EPCList.Length > 0)
                        {
                            tEPCListEntry tag = taskResult.ResultData.EPCList[0];
                            if (tag.enTagErrorCode == tTagErrorCode.SUCCESS)
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode)));
                                // pstSJ5511Data carries the tag's encrypted answer. Without it, no
                                // decryption is tried and only the error below is reported.
                                if (tag.pstSJ5511Data != null)
                                {
                                    // Each ciphertext byte becomes two uppercase hex digits,
                                    // separated by spaces. For example, the bytes 0x0A, 0x1B and
                                    // 0x2C give "0A 1B 2C".
                                    ciphertextAsString = string.Join(" ", tag.pstSJ5511Data.rgubCiphertext.Select(c => c.ToString("X2")));
                                    // The AesManaged instance is disposed when the block ends. The
                                    // decryptor it creates is used once, for the whole ciphertext.
                                    using (AesManaged aesManaged = new AesManaged())
                                    {
                                        // KeyAsString holds 32 hex characters, which gives 16 key
                                        // bytes, so this is AES-128.
                                        aesManaged.Key = ReaderHelper.HexToByteList(this._keyAsString).ToArray();
                                        // ECB with no padding decrypts each 16-byte block on its
                                        // own. The ciphertext length must therefore be a whole
                                        // multiple of 16, or TransformFinalBlock throws. A 32-byte
                                        // answer is two blocks.
                                        aesManaged.Mode = CipherMode.ECB;
                                        aesManaged.Padding = PaddingMode.None;
                                        // CreateDecryptor uses the Key and Mode set above. In ECB
                                        // mode no IV is involved, so each block decrypts without
                                        // depending on the others.
                                        byte[] decrypted = aesManaged.CreateDecryptor().TransformFinalBlock(tag.pstSJ5511Data.rgubCiphertext, 0, tag.pstSJ5511Data.rgubCiphertext.Length);
                                        // Formatted the same way as the ciphertext, so both lines
                                        // line up byte for byte in the view.
                                        cleartextAsString = string.Join(" ", decrypted.Select(c => c.ToString("X2")));
                                        // The field layout below needs the full 32 bytes. A
                                        // shorter cleartext is still shown, but it is reported as
                                        // a failed authentication and ValidTag stays null.
                                        if (decrypted.Length >= 32)
                                        {
                                            // Cleartext layout by byte offset: 0-5 first half of
                                            // the challenge, 6-7 a 16-bit value, 8-10 RFU24 (3
                                            // bytes), 11-15 OBUID40 (5 bytes), 16-23 DATA64 (8
                                            // bytes), 24-29 second half of the challenge, 30-31 a
                                            // second 16-bit value. Changing one offset means
                                            // checking all the others and the 32-byte length test
                                            // above.
                                            r96A = decrypted.Skip(0).Take(6).ToList();
                                            // After the 32-byte check, every Take here returns its
                                            // full count. Bytes past offset 31 of a longer
                                            // cleartext are ignored: a 48-byte cleartext still
                                            // yields exactly 6, 2, 3, 5, 8, 6 and 2 bytes.
                                            rn16A = decrypted.Skip(6).Take(2).ToList();
                                            rfu24 = decrypted.Skip(8).Take(3).ToList();
                                            obuID40 = decrypted.Skip(11).Take(5).ToList();
                                            data64 = decrypted.Skip(16).Take(8).ToList();
                                            r96B = decrypted.Skip(24).Take(6).ToList();
                                            rn16B = decrypted.Skip(30).Take(2).ToList();

                                            // The tag passes only if the first 6 and the last 6
                                            // cleartext bytes, joined in that order, equal the 12
                                            // challenge bytes sent. With a wrong key or a forged
                                            // answer, this comparison fails.
                                            List<byte> toCheck = new List<byte>();
                                            // Order matters: r96A supplies the first 6 challenge
                                            // bytes and r96B the last 6, matching the order of the
                                            // bytes sent in _r96.
                                            toCheck.AddRange(r96A);
                                            toCheck.AddRange(r96B);

                                            // SequenceEqual also compares length, so an _r96 that
                                            // is not exactly 12 bytes never matches the 6 + 6
                                            // bytes here.
                                            if (this._r96.SequenceEqual(toCheck))
                                            {
                                                validTag = true;

                                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.Authentication + ": " + Resources.Successful));
                                                this.AuthenticateOBUGlowState = GlowState.OK;
                                            }
                                            else
                                            {
                                                validTag = false;

                                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.Authentication + ": " + Resources.Failed, messageType: EnumMessageType.Error));
                                                this.AuthenticateOBUGlowState = GlowState.Error;
                                            }
                                        }
                                        else
                                        {
                                            // A cleartext shorter than 32 bytes ends here, for
                                            // example a single 16-byte block. Authentication is
                                            // reported as failed, but validTag stays null and the
                                            // byte fields stay empty.
                                            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + Resources.Authentication + ": " + Resources.Failed, messageType: EnumMessageType.Error));
                                            this.AuthenticateOBUGlowState = GlowState.Error;
                                        }
                                    }
                                }
                                else
                                {
                                    // A SUCCESS entry without SJ5511 data counts as an error, and
                                    // Ciphertext and Cleartext stay null.
                                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": No SJ5511 data available", messageType: EnumMessageType.Error));
                                    this.AuthenticateOBUGlowState = GlowState.Error;
                                }
                            }
                            else
                            {
                                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Resources.Tag + ": " + EPCToString.FormatNullEPC(tag.pEPC) + ": " + TranslateTagErrorCode.Translate(tag.enTagErrorCode), messageType: EnumMessageType.Error));
                                this.AuthenticateOBUGlowState = GlowState.Error;
                            }
                        }
                    }
                    else 
                    {
                        // Result flags other than SUCCESS, including a partial response, are all
                        // reported as errors here.
                        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511AuthenticateOBUSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                        this.AuthenticateOBUGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511AuthenticateOBUSpecific: " + Resources.Timeout, messageType: EnumMessageType.Error));
                    this.AuthenticateOBUGlowState = GlowState.Error;
                }
            }
            else
            {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncSJ5511AuthenticateOBUSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), messageType: EnumMessageType.Error));
                this.AuthenticateOBUGlowState = GlowState.Error;
            }

            // The result fields are always overwritten, even on failure. Any field not reached
            // keeps its start value: null for the strings and ValidTag, and an empty list for the
            // byte fields. This stops results from an earlier tag from lingering on screen.
            this.Ciphertext = ciphertextAsString;
            this.Cleartext = cleartextAsString;
            // ValidTag is three-state. True and false are verdicts from a full 32-byte decryption.
            // Null means no verdict was reached, for example after a reader error, a timeout or a
            // short answer.
            this.ValidTag = validTag;
            // Each list is converted with a space between bytes, in the same style as Ciphertext
            // and Cleartext.
            this.DecryptResultR96A = ReaderHelper.ByteListToHex(r96A, " ");
            this.DecryptResultRN16A = ReaderHelper.ByteListToHex(rn16A, " ");
            this.DecryptResultRFU24 = ReaderHelper.ByteListToHex(rfu24, " ");
            this.DecryptResultOBUID40 = ReaderHelper.ByteListToHex(obuID40, " ");
            this.DecryptResultDATA64 = ReaderHelper.ByteListToHex(data64, " ");
            this.DecryptResultR96B = ReaderHelper.ByteListToHex(r96B, " ");
            this.DecryptResultRN16B = ReaderHelper.ByteListToHex(rn16B, " ");
        }
        #endregion
        #endregion
        #endregion

        #region Event handler
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // The base activation runs before any tag read.
            await base.OnActivateAsync(cancellationToken);
            // Tags are read automatically only when a reader is connected and the setting asks for
            // it. Otherwise the list stays as OnDeactivateAsync left it, which is empty.
            if (this.GlobalReader.IsConnected)
            {
                // Awaited, unlike the button action, so activation finishes only after the
                // inventory and its status messages are done.
                if (this._applicationSettings.AutoTagReadOnTabChange)
                    await this.RefreshTagsTask();
            }
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Clears the tag list on leaving, so an old list is never shown for tags that may have
            // moved out of range.
            this.Tags.Clear();
            // The list is cleared before the base deactivation runs, both when the tab is only
            // deactivated and when it is closed.
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Called through the subscription made in the constructor. It does no asynchronous work,
        /// so it returns an already completed task.
        /// </summary>
        public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                // A disconnect or a feature check can change AllowedFeatures, so the tab
                // visibility is worked out again. Other message types are ignored.
                case Caliburn.EnumMessageType.ReaderDisconnected:
                // Both message types lead to the same update. UpdateShowTab reads the reader's
                // current AllowedFeatures and does not rely on the message contents.
                case Caliburn.EnumMessageType.FeatureCheck:
                    this.UpdateShowTab();
                    break;

                default:
                    break;
            }
            // Returned on every path, including ignored message types.
            return Task.CompletedTask;
        }
        #endregion
    }
}
