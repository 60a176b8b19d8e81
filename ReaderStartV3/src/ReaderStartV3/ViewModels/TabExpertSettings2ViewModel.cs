/*
 * Backs a tab of reader settings: choosing the default parameter set, copying one parameter set
 * onto another, reading and writing single parameters by config ID, reading, writing, saving and
 * loading select filters, and entering or changing the config password. Each public command sets
 * IsBusy, awaits a private task that calls ReaderFunctions, checks the reader error code, then the
 * timeout, then mostly the result flag, and reports through a status message and a per-command
 * glow state. Guard properties named Can plus a command name are renotified by the setters of the
 * fields they read. Activation reads the reader's current settings, deactivation clears the
 * passwords and stops a running copy, and a disconnect message requests that stop.
 */
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderHelperClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using static ReaderFunctionsClass.ReaderFunctions;
using static ReaderStartV3.Classes.ParameterSetClass;
using static ReaderStartV3.Classes.SelectFilterClass;
using static ReaderStartV3.Classes.SelectTargetClass;
using static ReaderStartV3.Classes.SelectActionClass;
using static ReaderStartV3.Classes.MemoryBankClass;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// Exported under the base type TabViewModelClass rather than its own type, so MEF supplies it
    /// wherever that base type is imported. The class also receives CaliburnMessageClass messages
    /// through HandleAsync once the constructor subscribes it.
    /// </summary>
    [Export(typeof(TabViewModelClass))]
    class TabExpertSettings2ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Services
        /// <summary>
        /// Publishes a StatusDataClass message for the reader calls and file operations in this
        /// class, and delivers CaliburnMessageClass messages to HandleAsync after the constructor
        /// subscribes this instance.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shows the modal message boxes at the end of a parameter set copy and when saving or
        /// loading a filter file throws.
        /// </summary>
        private readonly IDialogManager _dialogManager;
        /// <summary>
        /// Read for IsConnected when the tab is activated and for SerialNumber when the default
        /// file name of a saved filter is built.
        /// </summary>
        public IGlobalReader GlobalReader { get; }
        #endregion Services

        #region DisplayName and Abbreviation
        /// <summary>
        /// The number is appended to the localized text, so the tab title reads as the expert
        /// settings text followed by a space and 2.
        /// </summary>
        public override string DisplayName { get { return Properties.Resources.ExpertSettings + " 2"; } }
        public override string Abbreviation { get { return Properties.Resources.AbbreviationExpertSettings2; } }
        #endregion DisplayName and Abbreviation

        #region IsBusy
        private bool _isBusy;
        /// <summary>
        /// Set around each reader or file operation by the commands, by CopyParameterTask and, from
        /// a thread-pool thread, by the SelectFilter setter. It is a single shared flag, and each
        /// of these operations sets it false when that operation ends.
        /// </summary>
        public override bool IsBusy
        {
            get { return _isBusy; }
            set => Set(ref _isBusy, value);
        }
        #endregion IsBusy

        #region Set Default Parameter Set
        /// <summary>
        /// Holds the entry shown as the reader's default parameter set. It is replaced by each read
        /// of the default set and becomes null when the reader reports a number not found in
        /// ParameterSets0To7.
        /// </summary>
        private ParameterSetClass _defaultParameterSet;
        public ParameterSetClass DefaultParameterSet
        {
            get { return _defaultParameterSet; }
            set
            {
                // Set returns true only when the value actually changed, so the guard is
                // renotified only then; a null selection disables the command through
                // CanSetDefaultParameterSet.
                if (Set(ref _defaultParameterSet, value))
                    NotifyOfPropertyChange(nameof(CanSetDefaultParameterSet));
            }
        }
        /// <summary>
        /// Caliburn.Micro uses a property named Can plus an action name as that action's guard, so
        /// this property enables or disables the SetDefaultParameterSet command.
        /// </summary>
        public bool CanSetDefaultParameterSet { get { return _defaultParameterSet != null; } }

        /// <summary>
        /// This sets the default set and then reads it back, so the selection reflects the reader's
        /// value even when the write was refused.
        /// </summary>
        public async void SetDefaultParameterSet()
        {
            // The pattern match both skips the call when nothing is selected and copies the
            // selection into a local, so the byte sent to the reader comes from the entry current
            // at the click.
            if (_defaultParameterSet is ParameterSetClass parameterSet)
            {
                IsBusy = true;
                // A failed set only reports the failure. The read that follows still runs and puts
                // the reader's actual default back into the selection.
                await SetDefaultParameterSetTask(parameterSet.Value);
                // This read sets DefaultParameterSetGlowState, while the write above sets
                // SetDefaultParameterSetGlowState, so a refused write shows an error glow on the
                // write while the read sets its own glow from its own outcome.
                await GetDefaultParameterSetTask();
                IsBusy = false;
            }
        }
        #endregion Set Default Parameter Set

        #region Copy Parameter Set
        /// <summary>
        /// Source and target both start at ParameterSet0. With both equal, the Value comparison in
        /// CanCopyParameterSet is false, so the copy command stays disabled until one of the two
        /// selections is changed.
        /// </summary>
        private ParameterSetClass _copyParameterSetSource = ParameterSetClass.ParameterSet0;
        public ParameterSetClass CopyParameterSetSource
        {
            get { return _copyParameterSetSource; }
            set
            {
                if (Set(ref _copyParameterSetSource, value))
                    NotifyOfPropertyChange(nameof(CanCopyParameterSet));
            }
        }
        /// <summary>
        /// The target of the copy. Its number is made active on the reader after the source has
        /// been read, and it then receives every parameter value that was read with OK.
        /// </summary>
        private ParameterSetClass _copyParameterSetTarget = ParameterSetClass.ParameterSet0;
        public ParameterSetClass CopyParameterSetTarget
        {
            get { return _copyParameterSetTarget; }
            set
            {
                if (Set(ref _copyParameterSetTarget, value))
                    NotifyOfPropertyChange(nameof(CanCopyParameterSet));
            }
        }
        /// <summary>
        /// Percent of the copy done, from 0 to 100, truncated to an integer by the cast in
        /// CopyParameterTask and set back to 0 when the copy ends in any way.
        /// </summary>
        private int _copyParameterSetProgress;
        public int CopyParameterSetProgress
        {
            get { return _copyParameterSetProgress; }
            set { Set(ref _copyParameterSetProgress, value); }
        }
        /// <summary>
        /// True while CopyParameterSet awaits CopyParameterTask. It is separate from IsBusy: Cancel
        /// reads it to decide whether a copy is running and waits on it, and CanCopyParameterSet
        /// reads it to block a second start.
        /// </summary>
        private bool _copyParameterSetIsBusy;
        public bool CopyParameterSetIsBusy
        {
            get { return _copyParameterSetIsBusy; }
            set
            {
                if (Set(ref _copyParameterSetIsBusy, value))
                    NotifyOfPropertyChange(nameof(CanCopyParameterSet));
            }
        }
        /// <summary>
        /// Raised by Cancel and read by the TakeWhile predicates and the checks in
        /// CopyParameterTask. Nothing in this class lowers it except the start of the next copy, so
        /// after a cancel it stays true until then.
        /// </summary>
        private bool _copyParameterSetCancel;
        public bool CopyParameterSetCancel
        {
            get { return _copyParameterSetCancel; }
            set { Set(ref _copyParameterSetCancel, value); }
        }
        /// <summary>
        /// The guard compares the numbers in Value, not the object references, so two distinct
        /// entries with the same set number still count as the same set. The null checks also
        /// disable the command when either selection is cleared.
        /// </summary>
        public bool CanCopyParameterSet
        {
            get
            {
                // Copying a set onto itself is blocked, as well as starting a second copy while
                // one is running.
                return
                    !_copyParameterSetIsBusy &&
                    _copyParameterSetSource != null &&
                    _copyParameterSetTarget != null &&
                    _copyParameterSetSource.Value != _copyParameterSetTarget.Value;
            }
        }

        /// <summary>
        /// The copy is cancelled through CopyParameterSetCancel, which the loops poll. IsBusy is
        /// also set inside the task, so it is cleared twice.
        /// </summary>
        public async void CopyParameterSet()
        {
            // Both selections are matched into locals, so the byte values passed to the task are
            // fixed at the start of the copy even if the selections change while it runs.
            if (_copyParameterSetSource is ParameterSetClass parameterSetSource &&
                _copyParameterSetTarget is ParameterSetClass parameterSetTarget)
            {
                IsBusy = true;
                // The flag is reset before the start, because an earlier cancel would otherwise
                // stop the new copy before its first parameter.
                CopyParameterSetCancel = false;
                CopyParameterSetIsBusy = true;
                // Only the set numbers are passed. The task reports its own outcome through a
                // dialog, a status message and CopyParameterSetGlowState, so nothing is returned
                // here.
                await CopyParameterTask(parameterSetSource.Value, parameterSetTarget.Value);
                // Clearing this flag after the task returns is what ends the wait loop in Cancel
                // and enables the copy command again through CanCopyParameterSet.
                CopyParameterSetIsBusy = false;
                IsBusy = false;
            }
        }
        #endregion Copy Parameter Set

        #region Get and Set Parameter by ConfigID
        /// <summary>
        /// One ParameterByConfigIDClass per tConfigId member, filled once in the constructor and
        /// not changed later. The text setter compares the typed text with each entry's Key to
        /// decide whether it names a listed parameter.
        /// </summary>
        private readonly List<ParameterByConfigIDClass> _parameterByConfigIDs = new List<ParameterByConfigIDClass>();
        /// <summary>
        /// Exposes the sorted and grouped view that the constructor sets up over the fixed list.
        /// </summary>
        public ICollectionView ParameterByConfigIDsView { get { return _parameterByConfigIDsCollectionViewSource.View; } }
        private readonly CollectionViewSource _parameterByConfigIDsCollectionViewSource;
        /// <summary>
        /// The entry picked from the list. When it is not null, both reader tasks use its Value and
        /// ignore the typed text.
        /// </summary>
        private ParameterByConfigIDClass _parameterByConfigID;
        public ParameterByConfigIDClass ParameterByConfigID
        {
            get { return _parameterByConfigID; }
            set
            {
                if (Set(ref _parameterByConfigID, value))
                {
                    // Picking or clearing an entry changes both guards, since either a picked
                    // entry or valid ID text enables them.
                    NotifyOfPropertyChange(nameof(CanGetParameterByConfigID));
                    NotifyOfPropertyChange(nameof(CanSetParameterByConfigID));
                }
            }
        }
        /// <summary>
        /// Shown as the reader's active parameter set. It is set on activation and during a copy,
        /// and in the copy only after the reader accepted a switch with OK, so it follows the last
        /// confirmed state.
        /// </summary>
        private ParameterSetClass _activeParameterSet;
        public ParameterSetClass ActiveParameterSet
        {
            get { return _activeParameterSet; }
            set => Set(ref _activeParameterSet, value);
        }
        /// <summary>
        /// Chooses whether the value field shows and parses hexadecimal or decimal digits. The same
        /// flag decides how the value appears in the status text of a write.
        /// </summary>
        private bool _parameterByConfigIDValueAsHex;
        public bool ParameterByConfigIDValueAsHex
        {
            get { return _parameterByConfigIDValueAsHex; }
            set
            {
                // Switching the format reformats the stored number, and the text setter then
                // parses the new text with the new format. For example, 255 is shown as FF after
                // switching to hex, and FF parses back to 255, so the error flag stays clear.
                if (Set(ref _parameterByConfigIDValueAsHex, value))
                    ParameterByConfigIDValueAsText = _parameterByConfigIDValue.ToString(_parameterByConfigIDValueAsHex ? "X" : "D");
            }
        }
        private string _parameterByConfigIDValueAsText;
        public string ParameterByConfigIDValueAsText
        {
            get { return _parameterByConfigIDValueAsText; }
            set
            {
                // An empty or invalid text sets the error and leaves whatever TryParse wrote into
                // _parameterByConfigIDValue, which is 0 on failure. CanSetParameterByConfigID
                // blocks the write while the error is set. Decimal input allows no sign and no
                // spaces, and hex input has no 0x prefix.
                if (Set(ref _parameterByConfigIDValueAsText, value))
                    ParameterByConfigIDValueAsTextHasError = !uint.TryParse(_parameterByConfigIDValueAsText, _parameterByConfigIDValueAsHex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, null, out _parameterByConfigIDValue);
            }
        }
        /// <summary>
        /// This starts true so the write stays disabled until a value has been read or typed.
        /// </summary>
        private bool _parameterByConfigIDValueAsTextHasError = true;
        public bool ParameterByConfigIDValueAsTextHasError
        {
            get { return _parameterByConfigIDValueAsTextHasError; }
            set
            {
                // Only the write guard depends on this flag, because reading a parameter needs no
                // value.
                if (Set(ref _parameterByConfigIDValueAsTextHasError, value))
                    NotifyOfPropertyChange(nameof(CanSetParameterByConfigID));
            }
        }
        /// <summary>
        /// The number written by SetParameterByConfigIDTask. It is updated by every parse in the
        /// value text setter and by a successful read, and holds 0 after a failed parse.
        /// </summary>
        private uint _parameterByConfigIDValue;
        /// <summary>
        /// The config ID as typed or as shown for the picked entry. It is kept as raw text and
        /// parsed again by each reader task, not stored as a number.
        /// </summary>
        private string _parameterByConfigIDText;
        public string ParameterByConfigIDText
        {
            get { return _parameterByConfigIDText; }
            set
            {
                if (Set(ref _parameterByConfigIDText, value))
                {
                    // A text that matches a listed key is taken as valid without parsing. Only
                    // free text is checked as a 0x-prefixed hex number or a plain decimal number
                    // that fits into a uint.
                    if (_parameterByConfigIDs.FirstOrDefault(c => c.Key == _parameterByConfigIDText) is null)
                    {
                        switch (_parameterByConfigIDText)
                        {
                            // For example, 0x1A is lowercased, the 0x is removed and 1a is parsed
                            // as hex, giving 26 and no error. More than eight significant hex
                            // digits overflow a uint, so TryParse fails and the error flag is set.
                            case string _ when Regex.IsMatch(_parameterByConfigIDText, "^0x[0-9a-f]+$", RegexOptions.IgnoreCase):
                                ParameterByConfigIDTextHasError = !uint.TryParse(_parameterByConfigIDText.ToLower().Replace("0x", null), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint _);
                                break;
                            // A digit string that passes the pattern can still exceed 4294967295,
                            // which TryParse rejects, so 4294967296 is flagged as an error.
                            case string _ when Regex.IsMatch(_parameterByConfigIDText, "^[0-9]+$"):
                                ParameterByConfigIDTextHasError = !uint.TryParse(_parameterByConfigIDText, out uint _);
                                break;
                            // The type patterns string _ above never match null, so their Regex
                            // calls never receive a null text; a null is handled here as an error
                            // without touching the list selection.
                            case null:
                                ParameterByConfigIDTextHasError = true;
                                break;
                            // Reached by text such as abc, -5, a bare 0x or an empty string, none
                            // of which matches the two patterns.
                            default:
                                ParameterByConfigIDTextHasError = true;
                                // Text that is neither a known key nor a number clears the list
                                // selection, so ParameterByConfigID cannot keep pointing to the
                                // previous entry while the text says something else.
                                ParameterByConfigIDsView.MoveCurrentTo(null);
                                break;
                        }
                    }
                    else ParameterByConfigIDTextHasError = false;
                }
            }
        }
        /// <summary>
        /// Starts true, so the get and set commands stay disabled until a valid ID is typed or an
        /// entry is picked.
        /// </summary>
        private bool _parameterByConfigIDTextHasError = true;
        public bool ParameterByConfigIDTextHasError
        {
            get { return _parameterByConfigIDTextHasError; }
            set
            {
                // Both guards accept valid text as one way to resolve an ID, so both are
                // renotified whenever its validity changes.
                if (Set(ref _parameterByConfigIDTextHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanGetParameterByConfigID));
                    NotifyOfPropertyChange(nameof(CanSetParameterByConfigID));
                }
            }
        }

        /// <summary>
        /// The command is enabled either for parsable free text or for a picked list entry. The
        /// task prefers the picked entry when both are present.
        /// </summary>
        public bool CanGetParameterByConfigID { get { return !_parameterByConfigIDTextHasError || _parameterByConfigID != null; } }

        /// <summary>
        /// Caliburn.Micro calls this action only while CanGetParameterByConfigID is true. The await
        /// keeps IsBusy true for the whole read, which also rewrites the value field on success.
        /// </summary>
        public async void GetParameterByConfigID()
        {
            IsBusy = true;
            await GetParameterByConfigIDTask();
            IsBusy = false;
        }

        /// <summary>
        /// Needs a resolvable config ID, from valid text or a picked entry, and a parsable value.
        /// For example, a picked entry with the value text 12 in decimal mode enables the write,
        /// while an empty value text disables it.
        /// </summary>
        public bool CanSetParameterByConfigID
        {
            get
            {
                return
                    (!_parameterByConfigIDTextHasError || _parameterByConfigID != null) &&
                    !_parameterByConfigIDValueAsTextHasError;
            }
        }

        public async void SetParameterByConfigID()
        {
            // The value is read back after the write, so the field shows the value the reader
            // actually holds.
            IsBusy = true;
            // On an OK write the task also saves the active parameter set; the read that follows
            // then updates GetParameterByConfigIDGlowState and the value field.
            await SetParameterByConfigIDTask();
            await GetParameterByConfigIDTask();
            IsBusy = false;
        }
        #endregion Get and Set Parameter by ConfigID

        #region Get and Set Select Filter
        /// <summary>
        /// Starts at SelectFilter0, so the get, set and save commands have a filter from the start
        /// and activation can read it without a prior selection.
        /// </summary>
        private SelectFilterClass _selectFilter = SelectFilter0;
        public SelectFilterClass SelectFilter
        {
            get { return _selectFilter; }
            set
            {
                // Only a real change starts the background read; picking the same filter again
                // does nothing here, and GetSelectFilterData must be used to read it again.
                // Setting null stores the null without any read.
                if (Set(ref _selectFilter, value))
                    if (_selectFilter is SelectFilterClass selectFilterClass)
                    {
                        // The enum value is taken before Task.Run, so the background read uses the
                        // filter chosen at this moment even if the selection changes again before
                        // the task starts.
                        EnumSelectFilter enumSelectFilter = selectFilterClass.Value;
                        // This runs on the thread pool, so setting the filter from a binding reads
                        // its data from the reader without blocking the setter. The other filter
                        // properties are then assigned from that thread. LoadSelectFilterData
                        // writes _selectFilter directly so this reader read is not started and
                        // cannot overwrite the values just loaded from the file.
                        Task.Run(async () =>
                        {
                            IsBusy = true;
                            try
                            {
                                await GetSelectFilterDataTask((byte)enumSelectFilter);
                            }
                            finally
                            {
                                IsBusy = false;
                            }
                        });
                    }
            }
        }

        /// <summary>
        /// Defaults to SelectTargetS0. Its numeric Value is sent to the reader as a byte and saved
        /// to the file as an int; a null here disables the write through CanSetSelectFilterData.
        /// </summary>
        private SelectTargetClass _selectTarget = SelectTargetS0;
        public SelectTargetClass SelectTarget
        {
            get { return _selectTarget; }
            set
            {
                if (Set(ref _selectTarget, value))
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
            }
        }
        /// <summary>
        /// Defaults to SelectAction000. Like the target, its Value is sent to the reader as a byte
        /// and written to the filter file as an int.
        /// </summary>
        private SelectActionClass _selectAction = SelectAction000;
        public SelectActionClass SelectAction
        {
            get { return _selectAction; }
            set
            {
                if (Set(ref _selectAction, value))
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
            }
        }

        /// <summary>
        /// Defaults to MemoryBankRFU. Its Value is cast to tTagMemoryBank for the reader and to
        /// byte for the filter file.
        /// </summary>
        private MemoryBankClass _selectMemoryBank = MemoryBankRFU;
        public MemoryBankClass SelectMemoryBank
        {
            get { return _selectMemoryBank; }
            set
            {
                if (Set(ref _selectMemoryBank, value))
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
            }
        }

        /// <summary>
        /// Sent to the reader as tOnOffFlag.On or Off and written to the filter file as 1 or 0.
        /// Loading treats any stored number above 0 as on.
        /// </summary>
        private bool _selectFilterOn;
        public bool SelectFilterOn
        {
            get { return _selectFilterOn; }
            set
            {
                if (Set(ref _selectFilterOn, value))
                {
                    NotifyOfPropertyChange(nameof(CanGetSelectFilterData));
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
                    NotifyOfPropertyChange(nameof(CanSaveSelectFilterData));
                }
            }
        }

        /// <summary>
        /// Has a private setter and is changed only by CheckProperty, after the mask text or the
        /// mask length changes.
        /// </summary>
        private bool _selectMaskDataAsStringHasError;
        public bool SelectMaskDataAsStringHasError
        {
            get { return _selectMaskDataAsStringHasError; }
            private set
            {
                if (Set(ref _selectMaskDataAsStringHasError, value))
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
            }
        }

        /// <summary>
        /// The bit pointer as hex digits without a prefix, as typed or as produced from the
        /// reader's value. It starts null with no error flag raised, so before any text is entered
        /// a write sends a pointer of 0.
        /// </summary>
        private string _selectBitPointerAsString;
        public string SelectBitPointerAsString
        {
            get { return _selectBitPointerAsString; }
            set
            {
                if (Set(ref _selectBitPointerAsString, value))
                    SelectBitPointerAsStringHasError = !uint.TryParse(_selectBitPointerAsString, NumberStyles.AllowHexSpecifier, null, out _selectBitPointer);
            }
        }
        private bool _selectBitPointerAsStringHasError;
        public bool SelectBitPointerAsStringHasError
        {
            get { return _selectBitPointerAsStringHasError; }
            set
            {
                if (Set(ref _selectBitPointerAsStringHasError, value))
                    NotifyOfPropertyChange(nameof(CanSetSelectFilterData));
            }
        }
        /// <summary>
        /// The parsed bit pointer that SetSelectFilterData sends and SaveSelectFilterData writes as
        /// hex.
        /// </summary>
        private uint _selectBitPointer;

        /// <summary>
        /// Mask length in bits, not bytes. The byte type limits it to 255, so a valid mask never
        /// needs more than (255 + 7) / 8 = 32 bytes.
        /// </summary>
        public byte? SelectMaskLength
        {
            get { return _selectMaskLength; }
            set
            {
                // A null from the bound field is stored as 0. The getter widens the byte back to
                // byte? and so never returns null.
                if (Set(ref _selectMaskLength, value ?? 0))
                    CheckProperty(nameof(SelectMaskLength));
            }
        }
        private byte _selectMaskLength;
        /// <summary>
        /// The mask as hex text. Every change is checked against SelectMaskLength by CheckProperty,
        /// and the text is saved to the filter file as it stands.
        /// </summary>
        public string SelectMaskDataAsString
        {
            get { return _selectMaskDataAsString; }
            set
            {
                if (Set(ref _selectMaskDataAsString, value))
                    CheckProperty(nameof(SelectMaskDataAsString));
            }
        }
        private string _selectMaskDataAsString = string.Empty;

        /// <summary>
        /// Parses the mask and updates the mask error flag. Both the mask text setter and the
        /// length setter call it, so whichever of the two changes last decides the flag.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(SelectMaskDataAsString):
                case nameof(SelectMaskLength):
                    // The mask text is parsed into bytes whenever the text or the bit length
                    // changes, and the byte count must equal the length rounded up to whole bytes.
                    // For example, 12 bits needs (12 + 7) / 8 = 2 bytes, so "ABCD" is valid and
                    // "AB" is flagged. With a length of 0, only an empty mask is valid.
                    _selectMaskData = ReaderHelper.HexToByteList(_selectMaskDataAsString);
                    int selectMaskLength = _selectMaskData.Count;
                    int requiredSelectMaskLength = (_selectMaskLength + 7) / 8;
                    SelectMaskDataAsStringHasError = requiredSelectMaskLength != selectMaskLength;
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Parsed mask bytes, replaced on every CheckProperty run. SetSelectFilterData copies them
        /// into an array for the reader call.
        /// </summary>
        private List<byte> _selectMaskData = new List<byte>();

        /// <summary>
        /// Only a selected filter is needed to read, because the reader's reply supplies all other
        /// filter fields.
        /// </summary>
        public bool CanGetSelectFilterData { get { return _selectFilter != null; } }
        public async void GetSelectFilterData()
        {
            if (_selectFilter is SelectFilterClass selectFilterClass)
            {
                EnumSelectFilter enumSelectFilter = selectFilterClass.Value;
                IsBusy = true;
                await GetSelectFilterDataTask((byte)enumSelectFilter);
                IsBusy = false;
            }
        }
        /// <summary>
        /// SelectFilterOn is not checked, because a filter can be written in either state. Both
        /// text error flags block the write, so an invalid bit pointer or a mask whose byte count
        /// does not fit the bit length disables it.
        /// </summary>
        public bool CanSetSelectFilterData
        {
            get
            {
                return
                    _selectFilter != null &&
                    _selectTarget != null && _selectAction != null &&
                    _selectMemoryBank != null && !_selectMaskDataAsStringHasError &&
                    !_selectBitPointerAsStringHasError;
            }
        }

        /// <summary>
        /// Each pattern match both checks for null and fixes the selection in a local, so the
        /// values sent are those current when the command started.
        /// </summary>
        public async void SetSelectFilterData()
        {
            if (_selectFilter is SelectFilterClass selectFilterClass &&
                _selectTarget is SelectTargetClass selectTargetClass &&
                _selectAction is SelectActionClass selectActionClass &&
                _selectMemoryBank is MemoryBankClass selectMemoryBankClass)
            {
                EnumSelectFilter selectFilter = selectFilterClass.Value;

                IsBusy = true;

                // The collection expression copies _selectMaskData into a new byte array, so later
                // edits of the mask cannot change the bytes of this call.
                await SetSelectFilterDataTask((byte)selectFilter,
                    _selectFilterOn ? tOnOffFlag.On : tOnOffFlag.Off,
                    (byte)selectTargetClass.Value, (byte)selectActionClass.Value, (tTagMemoryBank)selectMemoryBankClass.Value,
                    _selectBitPointer, _selectMaskLength, [.. _selectMaskData]);

                // This reads the filter back after writing it, so the page shows what the reader
                // stored rather than what was entered.
                await GetSelectFilterDataTask((byte)selectFilter);

                IsBusy = false;
            }
        }
        #endregion Get and Set Select Filter

        #region Save and Load Filter Data
        /// <summary>
        /// Only the filter is checked here; the nested checks below return without any message when
        /// the target, action or memory bank is null.
        /// </summary>
        public bool CanSaveSelectFilterData { get { return _selectFilter != null; } }
        public async void SaveSelectFilterData()
        {
            if (_selectFilter is SelectFilterClass selectFilterClass)
            {
                EnumSelectFilter selectFilter = selectFilterClass.Value;

                if (_selectTarget is SelectTargetClass selectTargetClass)
                {
                    EnumSelectTarget selectTarget = selectTargetClass.Value;

                    if (_selectAction is SelectActionClass selectActionClass)
                    {
                        EnumSelectAction selectAction = selectActionClass.Value;

                        if (_selectMemoryBank is MemoryBankClass selectMemoryBankClass)
                        {
                            EnumMemoryBank selectMemoryBank = selectMemoryBankClass.Value;

                            // The default name is the reader's serial number, or "Reader" when
                            // there is none, plus the filter number, with characters not allowed
                            // in file names replaced by "_". For example: Reader_SelectFilter2.
                            string filename = string.Format("{0}_SelectFilter{1}",
                                string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? "Reader" : GlobalReader.SerialNumber,
                                (byte)selectFilter).ReplaceInvalidChars('_', false);

                            // The dialog from Microsoft.Win32 proposes the built name and lists
                            // only .xml files.
                            SaveFileDialog saveFileDialog = new SaveFileDialog()
                            {
                                FileName = filename,
                                Filter = "XML|*.xml"
                            };
                            // ShowDialog returns a nullable bool, and the check below treats both
                            // null and false as a cancel.
                            bool? dialogResult = saveFileDialog.ShowDialog(Application.Current.MainWindow);

                            if (dialogResult ?? false)
                            {
                                IsBusy = true;

                                try
                                {
                                    using XmlWriter writer = XmlWriter.Create(saveFileDialog.FileName, App.XmlWriterSettingsUser);
                                    // The file holds one root element with one child per field, in
                                    // this order. For example: SelectFilter 2, Target 0, Action 0,
                                    // MemoryBank 3, On 1, BitPointer 20 with Format Hex,
                                    // SelectMaskLength 16, and SelectMask ABCD with Format Hex.
                                    await writer.WriteStartElementAsync(null, "SelectFilterConfiguration", null);
                                    // Enum values are written as numbers, which Enum.TryParse in
                                    // LoadSelectFilterData accepts as well as member names.
                                    await writer.WriteElementStringAsync(null, "SelectFilter", null, ((int)selectFilter).ToString());
                                    await writer.WriteElementStringAsync(null, "Target", null, ((int)selectTarget).ToString());
                                    await writer.WriteElementStringAsync(null, "Action", null, ((int)selectAction).ToString());
                                    await writer.WriteElementStringAsync(null, "MemoryBank", null, ((byte)selectMemoryBank).ToString());
                                    await writer.WriteElementStringAsync(null, "On", null, (_selectFilterOn ? 1 : 0).ToString());
                                    await writer.WriteStartElementAsync(null, "BitPointer", null);
                                    await writer.WriteAttributeStringAsync(null, "Format", null, "Hex");
                                    await writer.WriteStringAsync(_selectBitPointer.ToString("X"));
                                    await writer.WriteEndElementAsync();
                                    // The length is written in decimal with the invariant culture
                                    // and has no Format attribute, so loading parses it as a
                                    // decimal integer.
                                    await writer.WriteElementStringAsync(null, "SelectMaskLength", null, _selectMaskLength.ToString(CultureInfo.InvariantCulture));
                                    await writer.WriteStartElementAsync(null, "SelectMask", null);
                                    await writer.WriteAttributeStringAsync(null, "Format", null, "Hex");
                                    // The mask is written as it was typed, even when its error
                                    // flag is set. Loading it later checks only that it is hex.
                                    await writer.WriteStringAsync(_selectMaskDataAsString);
                                    await writer.WriteEndElementAsync();
                                    await writer.WriteEndElementAsync();
                                    // The explicit flush writes the buffered XML; the using
                                    // declaration closes the file only when the try block ends,
                                    // after the status message below.
                                    await writer.FlushAsync();
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.SaveSelectFilterDataToFile + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                                    SaveSelectFilterDataGlowState = GlowState.OK;
                                }
                                catch (Exception exception)
                                {
                                    // This clears the busy flag before the modal error dialog, so
                                    // the page does not stay marked busy while the dialog is open.
                                    IsBusy = false;
                                    // The exception also covers a file that cannot be created,
                                    // since XmlWriter.Create runs inside the try block.
                                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(exception));
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                                    SaveSelectFilterDataGlowState = GlowState.Error;
                                }
                                // Reached after success and after a handled exception, so IsBusy
                                // is false on both paths; on the error path it was already cleared
                                // before the dialog.
                                IsBusy = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No Can property exists for this action, so Caliburn.Micro leaves the command enabled at
        /// all times, also without a reader connection. Loading only changes the page; nothing
        /// reaches the reader until SetSelectFilterData is run.
        /// </summary>
        public async void LoadSelectFilterData()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "XML|*.xml"
            };
            bool? dialogResult = openFileDialog.ShowDialog(Application.Current.MainWindow);

            // A cancelled dialog leaves every field and glow state unchanged.
            if (dialogResult ?? false)
            {
                IsBusy = true;

                try
                {
                    // A null resolver keeps the file from pulling in external entities or DTDs
                    // while it is loaded.
                    XmlDocument xmlDocument = new XmlDocument() { XmlResolver = null };
                    // Load throws for a missing file or malformed XML, which the catch below turns
                    // into a dialog, an error status and an error glow.
                    xmlDocument.Load(openFileDialog.FileName);

                    // Only the root element is checked. Each child below is optional, and a
                    // missing or unparsable child keeps the value currently on the page.
                    if (xmlDocument.SelectSingleNode("SelectFilterConfiguration") is XmlNode selectFilterConfigurationNode)
                    {
                        XmlNode currentNode;

                        // Enum.TryParse accepts a number such as 2 as well as a member name.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("SelectFilter")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (Enum.TryParse(innerText, out EnumSelectFilter selectFilter))
                                    {
                                        // This assigns the backing field instead of the
                                        // SelectFilter property. Going through the property would
                                        // start an async read of the filter from the reader, and
                                        // that read would overwrite the target, action, bank and
                                        // mask loaded from the file below. Enum.IsDefined is not
                                        // checked here, so an undefined number gives null and the
                                        // filter commands are disabled.
                                        _selectFilter = SelectFilters.FirstOrDefault(d => d.Value == selectFilter);
                                        NotifyOfPropertyChange(nameof(SelectFilter));
                                    }

                        // IsDefined rejects numbers that parse but have no member, such as 99, and
                        // the current target then stays.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("Target")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (Enum.TryParse(innerText, out EnumSelectTarget selectTarget) && Enum.IsDefined(typeof(EnumSelectTarget), selectTarget))
                                        SelectTarget = SelectTargets.FirstOrDefault(d => d.Value == selectTarget);

                        // Same rule as for the target: an undefined number is ignored and the
                        // current action stays.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("Action")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (Enum.TryParse(innerText, out EnumSelectAction selectAction) && Enum.IsDefined(typeof(EnumSelectAction), selectAction))
                                        SelectAction = SelectActions.FirstOrDefault(d => d.Value == selectAction);

                        // Going through the SelectMemoryBank property renotifies
                        // CanSetSelectFilterData, unlike the direct field write used for the
                        // filter.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("MemoryBank")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (Enum.TryParse(innerText, out EnumMemoryBank selectMemoryBank) && Enum.IsDefined(typeof(EnumMemoryBank), selectMemoryBank))
                                        SelectMemoryBank = MemoryBanks.FirstOrDefault(d => d.Value == selectMemoryBank);

                        // byte.TryParse rejects values above 255 and text such as yes, which keeps
                        // the current state; 1 and 2 both switch the filter on.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("On")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (byte.TryParse(innerText, out byte value))
                                        SelectFilterOn = value > 0;

                        if (selectFilterConfigurationNode.SelectSingleNode("BitPointer") is XmlNode bitPointerNode)
                        {
                            if (bitPointerNode.InnerText is string innerText)
                            {
                                if (innerText.Length > 0)
                                {
                                    NumberStyles numberStyles = NumberStyles.Integer;
                                    // Files without Format="Hex" are read as decimal integers, so
                                    // numbers from older or hand-edited files still load.
                                    if (bitPointerNode.Attributes?["Format"]?.Value == "Hex")
                                        numberStyles = NumberStyles.AllowHexSpecifier;
                                    // With Format Hex, the text 20 reads as 32 and is shown again
                                    // as 20. Without the attribute, 20 reads as decimal 20 and is
                                    // shown as 14, which the bit pointer setter then parses as hex
                                    // back to 20.
                                    if (uint.TryParse(innerText, numberStyles, CultureInfo.InvariantCulture, out uint bitPointer))
                                        SelectBitPointerAsString = bitPointer.ToString("X");
                                }
                            }
                        }

                        // Read before the mask, so the mask check in the SelectMask step runs
                        // against this length.
                        if (selectFilterConfigurationNode.SelectSingleNode("SelectMaskLength") is XmlNode selectMaskLengthNode)
                        {
                            if (selectMaskLengthNode.InnerText is string innerText)
                            {
                                if (innerText.Length > 0)
                                {
                                    NumberStyles numberStyles = NumberStyles.Integer;
                                    if (selectMaskLengthNode.Attributes?["Format"]?.Value == "Hex")
                                        numberStyles = NumberStyles.AllowHexSpecifier;
                                    // A value above 255 fails byte.TryParse and keeps the current
                                    // length.
                                    if (byte.TryParse(innerText, numberStyles, CultureInfo.InvariantCulture, out byte selectMaskLength))
                                        SelectMaskLength = selectMaskLength;
                                }
                            }
                        }

                        // When this element is missing or fails the hex pattern, the mask already
                        // on the page stays and is checked against any newly loaded length, which
                        // can raise the mask error.
                        if ((currentNode = selectFilterConfigurationNode.SelectSingleNode("SelectMask")) != null)
                            if (currentNode.InnerText is string innerText)
                                if (innerText.Length > 0)
                                    if (ReaderHelper.HexStringRegex.IsMatch(innerText))
                                        SelectMaskDataAsString = innerText;

                        // Success is reported as soon as the root element exists, even when every
                        // child was missing or rejected.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.LoadSelectFilterDataFromFile + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                        LoadSelectFilterDataGlowState = GlowState.OK;
                    }
                    else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.LoadSelectFilterDataFromFile + ": " + Properties.Resources.NoValidFile, EnumMessageType.Error));
                }
                catch (Exception exception)
                {
                    IsBusy = false;
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(exception));
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                    LoadSelectFilterDataGlowState = GlowState.Error;
                }
                IsBusy = false;
            }
        }
        #endregion Save and Load Filter Data

        #region Enter and Set New Config Password
        /// <summary>
        /// Held as plain text. EnterConfigPassword sends it alone and SetConfigPassword sends it
        /// together with the new password.
        /// </summary>
        private string _configPassword = string.Empty;
        public string ConfigPassword
        {
            get { return _configPassword; }
            set => Set(ref _configPassword, value);
        }

        /// <summary>
        /// No guard exists, so an empty password is sent as it is. The result only changes
        /// EnterConfigPasswordGlowState and the status line.
        /// </summary>
        public async void EnterConfigPassword()
        {
            IsBusy = true;
            await EnterConfigPasswordTask(_configPassword);
            IsBusy = false;
        }

        private string _newConfigPassword = string.Empty;
        public string NewConfigPassword
        {
            get { return _newConfigPassword; }
            set => Set(ref _newConfigPassword, value);
        }

        /// <summary>
        /// Sends the current and the new password together. Neither field is cleared after success;
        /// that happens only on deactivation.
        /// </summary>
        public async void SetConfigPassword()
        {
            IsBusy = true;
            await SetConfigPasswordTask(_configPassword, _newConfigPassword);
            IsBusy = false;
        }
        #endregion Enter and Set New Config Password

        #region Glow States
        /// <summary>
        /// Each glow state belongs to one kind of operation and is set to OK or Error by the task
        /// that performs it. None is set back by this class, so a glow keeps its last result until
        /// that operation runs again.
        /// </summary>
        private GlowState _defaultParameterSetGlowState;
        public GlowState DefaultParameterSetGlowState
        {
            get { return _defaultParameterSetGlowState; }
            set => Set(ref _defaultParameterSetGlowState, value);
        }
        /// <summary>
        /// Set by SetDefaultParameterSetTask; the read that follows updates
        /// DefaultParameterSetGlowState instead.
        /// </summary>
        private GlowState _setDefaultParameterSetGlowState;
        public GlowState SetDefaultParameterSetGlowState
        {
            get { return _setDefaultParameterSetGlowState; }
            set => Set(ref _setDefaultParameterSetGlowState, value);
        }
        private GlowState _copyParameterSetGlowState;
        public GlowState CopyParameterSetGlowState
        {
            get { return _copyParameterSetGlowState; }
            set => Set(ref _copyParameterSetGlowState, value);
        }
        /// <summary>
        /// Set to Error without any reader call when no config ID could be resolved.
        /// </summary>
        private GlowState _getParameterByConfigIDGlowState;
        public GlowState GetParameterByConfigIDGlowState
        {
            get { return _getParameterByConfigIDGlowState; }
            set => Set(ref _getParameterByConfigIDGlowState, value);
        }
        /// <summary>
        /// Stays unchanged when no config ID could be resolved, and reflects the write only, not
        /// the save that follows it.
        /// </summary>
        private GlowState _setParameterByConfigIDGlowState;
        public GlowState SetParameterByConfigIDGlowState
        {
            get { return _setParameterByConfigIDGlowState; }
            set => Set(ref _setParameterByConfigIDGlowState, value);
        }
        private GlowState _getSelectFilterDataGlowState;
        public GlowState GetSelectFilterDataGlowState
        {
            get { return _getSelectFilterDataGlowState; }
            set => Set(ref _getSelectFilterDataGlowState, value);
        }
        private GlowState _setSelectFilterDataGlowState;
        public GlowState SetSelectFilterDataGlowState
        {
            get { return _setSelectFilterDataGlowState; }
            set => Set(ref _setSelectFilterDataGlowState, value);
        }
        /// <summary>
        /// Set only by SaveSelectFilterData; a cancelled file dialog leaves it unchanged.
        /// </summary>
        private GlowState _saveSelectFilterDataGlowState;
        public GlowState SaveSelectFilterDataGlowState
        {
            get { return _saveSelectFilterDataGlowState; }
            set => Set(ref _saveSelectFilterDataGlowState, value);
        }
        /// <summary>
        /// Set only by LoadSelectFilterData; a file without the root element reports an error
        /// status but leaves this glow unchanged.
        /// </summary>
        private GlowState _loadSelectFilterDataGlowState;
        public GlowState LoadSelectFilterDataGlowState
        {
            get { return _loadSelectFilterDataGlowState; }
            set => Set(ref _loadSelectFilterDataGlowState, value);
        }
        private GlowState _enterConfigPasswordGlowState;
        public GlowState EnterConfigPasswordGlowState
        {
            get { return _enterConfigPasswordGlowState; }
            set => Set(ref _enterConfigPasswordGlowState, value);
        }
        private GlowState _setConfigPasswordGlowState;
        public GlowState SetConfigPasswordGlowState
        {
            get { return _setConfigPasswordGlowState; }
            set => Set(ref _setConfigPasswordGlowState, value);
        }
        #endregion Glow Status

        #region Constructor
        /// <summary>
        /// MEF calls this constructor and supplies the three services.
        /// </summary>
        [ImportingConstructor]
        public TabExpertSettings2ViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, IGlobalReader globalReader)
        {
            _eventAggregator = eventAggregator;
            // The subscription on the UI thread lets HandleAsync see reader disconnects, so a
            // running copy can be cancelled.
            _eventAggregator.SubscribeOnUIThread(this);
            _dialogManager = dialogManager;
            GlobalReader = globalReader;
            // Every member of tConfigId is listed, including ones the reader may reject. The list
            // is sorted by Sort and grouped by Group.
            foreach (tConfigId parameter in Enum.GetValues(typeof(tConfigId))) _parameterByConfigIDs.Add(
                new ParameterByConfigIDClass(parameter));
            // The view source is created after the list is filled; List raises no collection
            // change events, so the view shows the entries present at this point.
            _parameterByConfigIDsCollectionViewSource = new CollectionViewSource()
            {
                Source = _parameterByConfigIDs
            };
            ParameterByConfigIDsView.SortDescriptions.Add(new SortDescription(nameof(ParameterByConfigIDClass.Sort), ListSortDirection.Ascending));
            ParameterByConfigIDsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ParameterByConfigIDClass.Group)));
        }
        #endregion Constructor

        #region Private Properties and Methods
        /// <summary>
        /// Reads the reader's default parameter set and selects the matching entry. The result is
        /// checked for reader error, then timeout; this reply gets no result flag check.
        /// </summary>
        private async Task GetDefaultParameterSetTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetDefaultParameterSet>
                taskResultGetDefaultParameterSet = await ReaderFunctions.GetDefaultParameterSetTask();
            if (taskResultGetDefaultParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultGetDefaultParameterSet.Timeout)
                {
                    // SingleOrDefault throws if the set list contains two entries with the same
                    // value. A value outside 0 to 7 gives null and disables the command.
                    DefaultParameterSet = ParameterSets0To7.SingleOrDefault(c =>
                        c.Value == taskResultGetDefaultParameterSet.ResultData.ParameterSet);
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetDefaultParameterSet: " + Properties.Resources.Successful, EnumMessageType.Info));
                    DefaultParameterSetGlowState = GlowState.OK;
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetDefaultParameterSet: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    DefaultParameterSetGlowState=GlowState.Error;
                }
            }
            else
            {
                // A reader error here changes no glow state, unlike a timeout.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetDefaultParameterSet: " +
                    TranslateReaderErrorCode.Translate(taskResultGetDefaultParameterSet.ReaderErrorCode),
                    EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Writes the default parameter set. Every failure, whether reader error, timeout or a
        /// result flag other than OK, sets the error glow, and the status text names the number,
        /// for example SetDefaultParameterSet(3) followed by the outcome.
        /// </summary>
        private async Task SetDefaultParameterSetTask(byte parameterSet)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetDefaultParameterSet> taskResultSetDefaultParameterSet =
                await ReaderFunctions.SetDefaultParameterSetTask(parameterSet);
            if (taskResultSetDefaultParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultSetDefaultParameterSet.Timeout)
                {
                    if (taskResultSetDefaultParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SetDefaultParameterSet({parameterSet}): {Properties.Resources.Successful}",
                            EnumMessageType.Info));
                        SetDefaultParameterSetGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SetDefaultParameterSet({parameterSet}): {TranslateResultFlag.Translate(taskResultSetDefaultParameterSet.ResultData.ResultFlag)}",
                            EnumMessageType.Error));
                        SetDefaultParameterSetGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"SetDefaultParameterSet({parameterSet}): {Properties.Resources.Timeout}",
                        EnumMessageType.Error));
                    SetDefaultParameterSetGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"SetDefaultParameterSet({parameterSet}): {TranslateReaderErrorCode.Translate(taskResultSetDefaultParameterSet.ReaderErrorCode)}",
                    EnumMessageType.Error));
                SetDefaultParameterSetGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Copies one parameter set onto another through the active set. It reads and remembers the
        /// active set, activates the source, reads every config ID into a dictionary, activates the
        /// target, writes each value, saves the active set and then activates the remembered set
        /// again. A failure records a message in info and sets error, which stops the later steps;
        /// the outcome is reported once at the end.
        /// </summary>
        private async Task CopyParameterTask(byte parameterSetSource, byte parameterSetTarget)
        {
            // Counts reads and writes together toward totalParameter, so one ID adds 1 when read
            // and 1 more when written.
            int currentParameter = 0;
            // The first failure sets this together with info, and every later reader step checks
            // it before it runs.
            bool error = false;
            string info = null;
            IsBusy = true;
            // Holds only the IDs whose read returned OK, so the write loop sends exactly those
            // values.
            Dictionary<tConfigId, uint> parameterDictionary = [];
            // Each parameter counts twice, once read from the source set and once written to the
            // target set, so the bar reaches 100 only when every ID was both read and written.
            // With 50 IDs the total is 100, and each step adds one percent.
            int totalParameter = 2 * Enum.GetNames(typeof(tConfigId)).Length;

            // Called through the static import of ReaderFunctions.
            ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet> taskResultGetActiveParameterSet =
                await GetActiveParameterSetTask();
            if (taskResultGetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultGetActiveParameterSet.Timeout)
                {
                    // This remembers the set that was active before the copy so it can be made
                    // active again at the end. If the reader reports a set outside 0 to 7, this is
                    // null and the restore step further down is skipped.
                    ParameterSetClass currentParameterSet = ParameterSets0To7.FirstOrDefault(c =>
                        c.Value == taskResultGetActiveParameterSet.ResultData.ParameterSet);

                    // The read loop below can only read the source's values once it is the active
                    // set.
                    ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet> taskResultSetActiveParameterSetSource
                        = await SetActiveParameterSetTask(parameterSetSource);
                    if (taskResultSetActiveParameterSetSource.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                    {
                        if (!taskResultSetActiveParameterSetSource.Timeout)
                        {
                            if (taskResultSetActiveParameterSetSource.ResultData.ResultFlag == tResultFlag.OK)
                            {
                                // This shows the source set as active only after the reader
                                // confirmed the switch with OK. The set must be active because the
                                // per-ID reads below read from whichever set is active.
                                ActiveParameterSet = _copyParameterSetSource;

                                // TakeWhile checks the cancel flag and the error flag before each
                                // ID. A cancel or the first read failure stops the loop before the
                                // next reader call, not in the middle of one.
                                foreach (tConfigId configID in ((tConfigId[])Enum.GetValues(typeof(tConfigId)))
                                    .TakeWhile(_ => !_copyParameterSetCancel && !error))
                                {
                                    ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID>
                                        taskResultGetParameterByConfigID = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                                    if (taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                                    {
                                        if (!taskResultGetParameterByConfigID.Timeout)
                                        {
                                            // An ID the reader answers with a flag other than OK
                                            // is skipped without a write and advances the counter
                                            // by 2, counting both its read and its write. With a
                                            // total of 100 and the counter at 10, one skipped ID
                                            // moves the bar to 12.
                                            if (taskResultGetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OK)
                                            {
                                                parameterDictionary.Add(configID,
                                                    taskResultGetParameterByConfigID.ResultData.Value);
                                                // With 50 IDs totalParameter is 100, so the 30th
                                                // successful read sets the bar to 30. The prefix
                                                // increment raises the counter before the division.
                                                CopyParameterSetProgress = (int)(100.0 * ++currentParameter / totalParameter);
                                            }
                                            else CopyParameterSetProgress = (int)(100.0 * (currentParameter += 2) / totalParameter);
                                        }
                                        else
                                        {
                                            // A timeout or reader error during a read stops the
                                            // loop, and the target set is then never activated.
                                            error = true;
                                            info = $"GetParameterByConfigID({configID}): {Properties.Resources.Timeout}";
                                        }
                                    }
                                    else
                                    {
                                        error = true;
                                        info = $"GetParameterByConfigID({configID}): {TranslateReaderErrorCode.Translate(taskResultGetParameterByConfigID.ReaderErrorCode)}";
                                    }
                                }

                                // The target set is made active only when every read completed. A
                                // cancel or a read error therefore leaves the target set
                                // unchanged.
                                if (!_copyParameterSetCancel && !error)
                                {
                                    // This reuses the source result variable. The error branches
                                    // further down for this call print parameterSetTarget while
                                    // reading the flag and code from this same variable.
                                    taskResultSetActiveParameterSetSource = await SetActiveParameterSetTask(parameterSetTarget);
                                    // This activation uses the same three checks as the source
                                    // activation; only an OK result leads to the writes.
                                    if (taskResultSetActiveParameterSetSource.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                                    {
                                        if (!taskResultSetActiveParameterSetSource.Timeout)
                                        {
                                            if (taskResultSetActiveParameterSetSource.ResultData.ResultFlag == tResultFlag.OK)
                                            {
                                                // Looks up the list entry for the target number,
                                                // which gives null if the number is not found in
                                                // ParameterSets0To7.
                                                ActiveParameterSet = ParameterSets0To7.FirstOrDefault(c => c.Value == parameterSetTarget);

                                                // Writes only the values read with OK, and stops
                                                // before the next write once a write fails or a
                                                // cancel is raised.
                                                foreach (KeyValuePair<tConfigId,uint> parameter in parameterDictionary
                                                    .TakeWhile(_ => !_copyParameterSetCancel && !error))
                                                {
                                                    ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID>
                                                        taskResultSetParameterByConfigID = await ReaderFunctions.SetParameterByConfigIDTask(parameter.Key, parameter.Value);
                                                    if (taskResultSetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                                                    {
                                                        if (!taskResultSetParameterByConfigID.Timeout)
                                                        {
                                                            // Each OK write adds one step, so after all reads
                                                            // and writes the counter equals totalParameter and
                                                            // the bar shows 100.
                                                            if (taskResultSetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OK)
                                                                CopyParameterSetProgress = (int)(100.0 * ++currentParameter / totalParameter);
                                                            else
                                                            {
                                                                error = true;
                                                                info = $"SetParameterByConfigID({parameter.Key}, {parameter.Value}): {TranslateResultFlag.Translate(taskResultSetParameterByConfigID.ResultData.ResultFlag)}";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            info = $"SetParameterByConfigID({parameter.Key}, {parameter.Value}): {Properties.Resources.Timeout}";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        error = true;
                                                        info = $"SetParameterByConfigID({parameter.Key}, {parameter.Value}): {TranslateReaderErrorCode.Translate(taskResultSetParameterByConfigID.ReaderErrorCode)}";
                                                    }
                                                }

                                                // Save all parameters in the non-volatile memory
                                                if (!_copyParameterSetCancel && !error)
                                                {
                                                    // The save runs while the target is still the active
                                                    // set, so it stores the values just written into
                                                    // that set.
                                                    ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet>
                                                        taskResultSaveActiveParameterSet = await SaveActiveParameterSetTask();
                                                    if (taskResultSaveActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                                                    {
                                                        if (!taskResultSaveActiveParameterSet.Timeout)
                                                        {
                                                            if (taskResultSaveActiveParameterSet.ResultData.ResultFlag != tResultFlag.OK)
                                                            {
                                                                error = true;
                                                                info = $"SaveActiveParameterSet: {TranslateResultFlag.Translate(taskResultSaveActiveParameterSet.ResultData.ResultFlag)}";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            info = $"SaveActiveParameterSet: {Properties.Resources.Timeout}";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        error = true;
                                                        info = $"SaveActiveParameterSet: {TranslateReaderErrorCode.Translate(taskResultSaveActiveParameterSet.ReaderErrorCode)}";
                                                    }

                                                    // Set parameter set active that was checked before the copy operation started
                                                    if (currentParameterSet != null)
                                                    {
                                                        // This restore runs after the save whatever the save
                                                        // returned, so the remembered set becomes active
                                                        // again even when saving failed.
                                                        taskResultSetActiveParameterSetSource = await SetActiveParameterSetTask(currentParameterSet.Value);
                                                        if (taskResultSetActiveParameterSetSource.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                                                        {
                                                            if (!taskResultSetActiveParameterSetSource.Timeout)
                                                            {
                                                                if (taskResultSetActiveParameterSetSource.ResultData.ResultFlag == tResultFlag.OK)
                                                                    ActiveParameterSet = currentParameterSet;
                                                                else
                                                                {
                                                                    error = true;
                                                                    info = $"SetActiveParameterSet({currentParameterSet.Value}): {TranslateResultFlag.Translate(taskResultSetActiveParameterSetSource.ResultData.ResultFlag)}";
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                info = $"SetActiveParameterSet({currentParameterSet.Value}): {Properties.Resources.Timeout}";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            info = $"SetActiveParameterSet({currentParameterSet.Value}): {TranslateReaderErrorCode.Translate(taskResultSetActiveParameterSetSource.ReaderErrorCode)}";
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                error = true;
                                                info = $"SetActiveParameterSet({parameterSetTarget}): {TranslateResultFlag.Translate(taskResultSetActiveParameterSetSource.ResultData.ResultFlag)}";
                                            }
                                        }
                                        else
                                        {
                                            error = true;
                                            info = $"SetActiveParameterSet({parameterSetTarget}): {Properties.Resources.Timeout}";
                                        }
                                    }
                                    else
                                    {
                                        error = true;
                                        info = $"SetActiveParameterSet({parameterSetTarget}): {TranslateReaderErrorCode.Translate(taskResultSetActiveParameterSetSource.ReaderErrorCode)}";
                                    }
                                }
                            }
                            else
                            {
                                error = true;
                                info = $"SetActiveParameterSet({parameterSetSource}): {TranslateResultFlag.Translate(taskResultSetActiveParameterSetSource.ResultData.ResultFlag)}";
                            }
                        }
                        else
                        {
                            error = true;
                            info = $"SetActiveParameterSet({parameterSetSource}): {Properties.Resources.Timeout}";
                        }
                    }
                    else
                    {
                        error = true;
                        info = $"SetActiveParameterSet({parameterSetSource}): {TranslateReaderErrorCode.Translate(taskResultSetActiveParameterSetSource.ReaderErrorCode)}";
                    }

                    // A cancelled or failed copy also makes the previously active set active again.
                    if (currentParameterSet != null && ActiveParameterSet?.Value != currentParameterSet.Value)
                    {
                        // Also reached after a successful copy, but then ActiveParameterSet
                        // already equals the remembered set and this is skipped. For example, with
                        // set 0 active, a copy from 1 to 2 that fails during the reads leaves 1
                        // active, and this step switches back to 0. Its result is not reported;
                        // only a full OK updates ActiveParameterSet.
                        ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet> taskResultRestoreActiveParameterSet
                            = await SetActiveParameterSetTask(currentParameterSet.Value);
                        if (taskResultRestoreActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR &&
                            !taskResultRestoreActiveParameterSet.Timeout &&
                            taskResultRestoreActiveParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                            ActiveParameterSet = currentParameterSet;
                    }
                }
                else
                {
                    // When the active set cannot be read, nothing has been switched, so there is
                    // nothing to restore.
                    error = true;
                    info = $"GetActiveParameterSet: {Properties.Resources.Timeout}";
                }
            }
            else
            {
                error = true;
                info = $"GetActiveParameterSet: {TranslateReaderErrorCode.Translate(taskResultGetActiveParameterSet.ReaderErrorCode)}";
            }

            // The progress is reset before any dialog appears. The cancel check is made first, so
            // a cancel wins over an error. Any error text gathered before the cancel is then not
            // shown.
            CopyParameterSetProgress = 0;
            IsBusy = false;
            if (_copyParameterSetCancel)
            {
                // The cancel dialog uses the error icon while its status message is sent as Info.
                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(
                    Properties.Resources.CopyParameterSet + ": " + Properties.Resources.CanceledByUser, null,
                        MessageBoxImage.Error, MessageBoxButton.OK));
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"{Properties.Resources.CopyParameterSet}: {Properties.Resources.CanceledByUser}",
                    EnumMessageType.Info));
                CopyParameterSetGlowState = GlowState.Error;
            }
            else if (error)
            {
                // info holds the text of the latest failure recorded. When the save fails and the
                // restore after it fails too, the restore message replaces the save message.
                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(info, null, MessageBoxImage.Error,
                    MessageBoxButton.OK));
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"{Properties.Resources.CopyParameterSet}: {info}",
                    EnumMessageType.Error));
                CopyParameterSetGlowState = GlowState.Error;
            }
            else
            {
                // Success is reported only when no step set error and no cancel was raised.
                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(
                    Properties.Resources.CopyParameterSet + ": " + Properties.Resources.Successful));
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"{Properties.Resources.CopyParameterSet}: {Properties.Resources.Successful}",
                    EnumMessageType.Info));
                CopyParameterSetGlowState = GlowState.OK;
            }
        }

        /// <summary>
        /// Resolves a config ID from the picked entry or the typed text, reads it from the reader
        /// and, on OK, shows the value in the value field in the current number format.
        /// </summary>
        private async Task GetParameterByConfigIDTask()
        {
            bool configIDTextIsHex = false;
            tConfigId? parameterByConfigID = null;

            // A selected list entry wins over the typed text. The text is parsed only when nothing
            // is selected.
            if (ParameterByConfigID != null) parameterByConfigID = ParameterByConfigID.Value;
            else
            {
                switch (_parameterByConfigIDText)
                {
                    // The patterns match those in the ParameterByConfigIDText setter, so any text
                    // that enabled the command parses the same way here.
                    case string _ when Regex.IsMatch(_parameterByConfigIDText, "^0x[0-9a-f]+$", RegexOptions.IgnoreCase):
                        if (uint.TryParse(
                            _parameterByConfigIDText.ToLower().Replace("0x", null),
                            NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture,
                            out uint parameterByConfigInt))
                        {
                            // Any uint is cast to tConfigId even if no member has that value. Such
                            // IDs are sent to the reader as they are, and the status text shows
                            // the raw number instead.
                            parameterByConfigID = (tConfigId)parameterByConfigInt;
                            // This records that the user typed hex, so an unnamed ID is echoed
                            // back as 0x plus 8 hex digits, for example 0x0000001A. Decimal input
                            // is echoed in decimal.
                            configIDTextIsHex = true;
                        }
                        break;
                    case string _ when Regex.IsMatch(_parameterByConfigIDText, "^[0-9]+$"):
                        if (uint.TryParse(
                            _parameterByConfigIDText,
                            out parameterByConfigInt))
                        {
                            parameterByConfigID = (tConfigId)parameterByConfigInt;
                        }
                        break;
                }
            }

            // When neither a selection nor a parsable text exists, no reader call is made and only
            // the error glow is shown.
            if (parameterByConfigID is tConfigId configID)
            {
                string statusText;
                // For example, an undefined ID typed as 0x1A gives
                // GetParameterByConfigID(0x0000001A), typed as 26 gives
                // GetParameterByConfigID(26), and a defined ID is shown by its member name.
                if (Enum.IsDefined(typeof(tConfigId), configID))
                    statusText = $"GetParameterByConfigID({configID})";
                else statusText = $"GetParameterByConfigID({(configIDTextIsHex ? $"0x{(uint)configID:X8}" : $"{(uint)configID}")})";

                ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID>
                    taskResultGetParameterByConfigID = await ReaderFunctions.GetParameterByConfigIDTask(configID);
                if (taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                {
                    if (!taskResultGetParameterByConfigID.Timeout)
                    {
                        if (taskResultGetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OK)
                        {
                            // The field is set before the text so the text setter reparses the
                            // same number and clears its error flag.
                            _parameterByConfigIDValue = taskResultGetParameterByConfigID.ResultData.Value;
                            ParameterByConfigIDValueAsText = _parameterByConfigIDValue.ToString(_parameterByConfigIDValueAsHex ? "X" : "D");

                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(statusText + ": " + Properties.Resources.Successful,
                                EnumMessageType.Info));
                            GetParameterByConfigIDGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(statusText + ": " + TranslateResultFlag.Translate(taskResultGetParameterByConfigID.ResultData.ResultFlag),
                                EnumMessageType.Error));
                            GetParameterByConfigIDGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass(statusText + ": " + Properties.Resources.Timeout,
                            EnumMessageType.Error));
                        GetParameterByConfigIDGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(
                        new StatusDataClass(statusText + ": " + TranslateReaderErrorCode.Translate(taskResultGetParameterByConfigID.ReaderErrorCode),
                        EnumMessageType.Error));
                    GetParameterByConfigIDGlowState = GlowState.Error;
                }
            }
            else GetParameterByConfigIDGlowState = GlowState.Error;
        }

        /// <summary>
        /// Resolves the config ID the same way as GetParameterByConfigIDTask, writes
        /// _parameterByConfigIDValue to it and, after an OK write, saves the active parameter set.
        /// </summary>
        private async Task SetParameterByConfigIDTask()
        {
            bool configIDTextIsHex = false;
            tConfigId? parameterByConfigID = null;

            // A picked entry wins over the typed text, as in the read.
            if (ParameterByConfigID is not null) parameterByConfigID = ParameterByConfigID.Value;
            else
            {
                switch (_parameterByConfigIDText)
                {
                    case string _ when Regex.IsMatch(_parameterByConfigIDText, "^0x[0-9a-f]+$", RegexOptions.IgnoreCase):
                        if (uint.TryParse(
                            _parameterByConfigIDText.ToLower().Replace("0x", null),
                            NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture,
                            out uint configIDAsUInt))
                        {
                            parameterByConfigID = (tConfigId)configIDAsUInt;
                            configIDTextIsHex = true;
                        }
                        break;
                    case string _ when Regex.IsMatch(_parameterByConfigIDText, "^[0-9]+$"):
                        if (uint.TryParse(
                            _parameterByConfigIDText,
                            out configIDAsUInt))
                            parameterByConfigID = (tConfigId)configIDAsUInt;
                        break;
                }
            }

            // Unlike the read, this shows no error glow when no ID could be resolved; it simply
            // does nothing.
            if (parameterByConfigID is tConfigId configID)
            {
                string statusText;
                // The value is shown unpadded, in hex as for example 0xFF or in decimal as 255,
                // while an undefined ID typed in hex is padded to eight digits.
                if (Enum.IsDefined(typeof(tConfigId), configID))
                    statusText = $"SetParameterByConfigID({configID}, {(_parameterByConfigIDValueAsHex ? $"0x{_parameterByConfigIDValue:X}" : $"{_parameterByConfigIDValue}")})";
                else statusText = $"SetParameterByConfigID({(configIDTextIsHex ? $"0x{(uint)configID:X8}" : $"{(uint)configID}")}, {(_parameterByConfigIDValueAsHex ? $"0x{_parameterByConfigIDValue:X}" : $"{_parameterByConfigIDValue}")})";

                // The value sent is the last number parsed from the value text or read from the
                // reader.
                ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID>
                    taskResultSetParameterByConfigID =
                        await ReaderFunctions.SetParameterByConfigIDTask(configID, _parameterByConfigIDValue);
                if (taskResultSetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                {
                    if (!taskResultSetParameterByConfigID.Timeout)
                    {
                        if (taskResultSetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(statusText + ": " + Properties.Resources.Successful,
                                    EnumMessageType.Info));
                            // The saved result of the write is reported separately. A failed save
                            // does not change the glow, which already shows success for the write.
                            SetParameterByConfigIDGlowState = GlowState.OK;

                            // Save all parameters in the non-volatile memory
                            ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet>
                                taskResultSaveActiveParameterSet =
                                    await SaveActiveParameterSetTask();
                            if (taskResultSaveActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                            {
                                // The save only updates the status line. A failed save does not
                                // change the glow already set to success for the write.
                                if (!taskResultSaveActiveParameterSet.Timeout)
                                {
                                    if (taskResultSaveActiveParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                            new StatusDataClass("SaveActiveParameterSet: " + Properties.Resources.Successful,
                                            EnumMessageType.Info));
                                    }
                                    else
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(
                                            new StatusDataClass("SaveActiveParameterSet: " + TranslateResultFlag.Translate(taskResultSaveActiveParameterSet.ResultData.ResultFlag),
                                            EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass("SaveActiveParameterSet: " + Properties.Resources.Timeout,
                                        EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                    new StatusDataClass("SaveActiveParameterSet: " + TranslateReaderErrorCode.Translate(taskResultSaveActiveParameterSet.ReaderErrorCode),
                                    EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass(statusText + ": " + TranslateResultFlag.Translate(taskResultSetParameterByConfigID.ResultData.ResultFlag),
                                EnumMessageType.Error));
                            SetParameterByConfigIDGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass(statusText + ": " + Properties.Resources.Timeout,
                            EnumMessageType.Error));
                        SetParameterByConfigIDGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(
                        new StatusDataClass(statusText + ": " + TranslateReaderErrorCode.Translate(taskResultSetParameterByConfigID.ReaderErrorCode),
                        EnumMessageType.Error));
                    SetParameterByConfigIDGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Reads one filter and fills the page fields from the reply. Each assignment goes through
        /// its property, so the guards and the mask check are renotified as the values arrive.
        /// </summary>
        private async Task GetSelectFilterDataTask(byte selectFilter)
        {
            ResultClass<RRU4DotNetEventHandler.StructGetSelectFilterData>
                taskResultGetSelectFilterData = await ReaderFunctions.GetSelectFilterDataTask(selectFilter);
            if (taskResultGetSelectFilterData.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultGetSelectFilterData.Timeout)
                {
                    if (taskResultGetSelectFilterData.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        // A bank value the list does not contain gives null here, and then Set
                        // stays disabled until a bank is picked.
                        SelectMemoryBank = MemoryBanks.FirstOrDefault(c =>
                            (byte)c.Value == (int)taskResultGetSelectFilterData.ResultData.TagMemoryBank);
                        SelectFilterOn = taskResultGetSelectFilterData.ResultData.OnOffFlag == tOnOffFlag.On;
                        SelectMaskLength = taskResultGetSelectFilterData.ResultData.MaskBitLength;
                        // The mask is cleared first so a zero-length filter does not keep the
                        // previous filter's hex text. The length is assigned before the mask, so
                        // the byte count check runs against the new length.
                        SelectMaskDataAsString = string.Empty;
                        if (taskResultGetSelectFilterData.ResultData.MaskBitLength > 0)
                            SelectMaskDataAsString =
                                ReaderHelper.ByteListToHex(taskResultGetSelectFilterData.ResultData.MaskData.ToList());
                        // Action and target are matched by their numeric values; a number missing
                        // from the lists gives null and disables the write.
                        SelectAction = SelectActions.FirstOrDefault(c =>
                            (int)c.Value == taskResultGetSelectFilterData.ResultData.Action);
                        SelectTarget = SelectTargets.FirstOrDefault(c =>
                            (int)c.Value == taskResultGetSelectFilterData.ResultData.Target);
                        // The bit pointer is shown as hex, matching the hex parse in
                        // SelectBitPointerAsString and the hex format in the saved file.
                        SelectBitPointerAsString = taskResultGetSelectFilterData.ResultData.BitPointer.ToString("X");
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"GetSelectFilterData({selectFilter}): {Properties.Resources.Successful}",
                            EnumMessageType.Info));
                        GetSelectFilterDataGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"GetSelectFilterData({selectFilter}): {TranslateResultFlag.Translate(taskResultGetSelectFilterData.ResultData.ResultFlag)}",
                            EnumMessageType.Error));
                        GetSelectFilterDataGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"GetSelectFilterData({selectFilter}): {Properties.Resources.Timeout}",
                        EnumMessageType.Error));
                    GetSelectFilterDataGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"GetSelectFilterData({selectFilter}): {TranslateReaderErrorCode.Translate(taskResultGetSelectFilterData.ReaderErrorCode)}",
                    EnumMessageType.Error));
                GetSelectFilterDataGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Writes all filter fields in one reader call and, only when the reader answers OK, saves
        /// the active parameter set. The save result reaches only the status line, not
        /// SetSelectFilterDataGlowState.
        /// </summary>
        private async Task SetSelectFilterDataTask(byte filter, tOnOffFlag onOff, byte target, byte action, tTagMemoryBank memoryBank, uint bitPointer, byte maskLength, byte[] maskData)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterData>
                taskResultSetSelectFilterData = await ReaderFunctions.SetSelectFilterDataTask(filter, onOff, target, action,
                    memoryBank, bitPointer, maskLength, maskData);
            if (taskResultSetSelectFilterData.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultSetSelectFilterData.Timeout)
                {
                    if (taskResultSetSelectFilterData.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass(
                                $"SetSelectFilterData({filter}): {Properties.Resources.Successful}",
                                EnumMessageType.Info));
                        SetSelectFilterDataGlowState = GlowState.OK;

                        // Save all parameters in the non-volatile memory
                        ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet>
                            taskResultSaveActiveParameterSet = await SaveActiveParameterSetTask();
                        if (taskResultSaveActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                        {
                            if (!taskResultSaveActiveParameterSet.Timeout)
                            {
                                if (taskResultSaveActiveParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(
                                        new StatusDataClass("SaveActiveParameterSet: " + Properties.Resources.Successful,
                                            EnumMessageType.Info));
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                        "SaveActiveParameterSet: " + TranslateResultFlag.Translate(taskResultSaveActiveParameterSet.ResultData.ResultFlag),
                                        EnumMessageType.Error));
                                }
                            }
                            else
                                await _eventAggregator.PublishOnCurrentThreadAsync(
                                    new StatusDataClass("SaveActiveParameterSet: " + Properties.Resources.Timeout,
                                        EnumMessageType.Error));
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(
                                new StatusDataClass("SaveActiveParameterSet: " + TranslateReaderErrorCode.Translate(taskResultSaveActiveParameterSet.ReaderErrorCode),
                                    EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SetSelectFilterData({filter}): {TranslateResultFlag.Translate(taskResultSetSelectFilterData.ResultData.ResultFlag)}",
                            EnumMessageType.Error));
                        SetSelectFilterDataGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"SetSelectFilterData({filter}): {Properties.Resources.Timeout}",
                        EnumMessageType.Error));
                    SetSelectFilterDataGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"SetSelectFilterData({filter}): {TranslateReaderErrorCode.Translate(taskResultSetSelectFilterData.ReaderErrorCode)}",
                    EnumMessageType.Error));
                SetSelectFilterDataGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Sends the config password and reports the result. The status messages carry only the
        /// outcome, never the password text.
        /// </summary>
        private async Task EnterConfigPasswordTask(string configPassword)
        {
            ResultClass<RRU4DotNetEventHandler.StructEnterConfigPassword>
                taskResultEnterConfigPassword = await ReaderFunctions.EnterConfigPasswordTask(configPassword);
            if (taskResultEnterConfigPassword.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultEnterConfigPassword.Timeout)
                {
                    if (taskResultEnterConfigPassword.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        // Here the glow is set before the status message is published, the reverse
                        // of most other tasks in this class.
                        EnterConfigPasswordGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass("EnterConfigPassword: " + Properties.Resources.Successful,
                            EnumMessageType.Info));
                    }
                    else
                    {
                        EnterConfigPasswordGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass("EnterConfigPassword: " + TranslateResultFlag.Translate(taskResultEnterConfigPassword.ResultData.ResultFlag),
                            EnumMessageType.Error));
                    }
                }
                else
                {
                    EnterConfigPasswordGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(
                        new StatusDataClass("EnterConfigPassword: " + Properties.Resources.Timeout,
                        EnumMessageType.Error));
                }
            }
            else
            {
                EnterConfigPasswordGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(
                    new StatusDataClass("EnterConfigPassword: " + TranslateReaderErrorCode.Translate(taskResultEnterConfigPassword.ReaderErrorCode),
                    EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Sends the current and the new config password in one call; as in
        /// EnterConfigPasswordTask, no password text appears in the status messages.
        /// </summary>
        private async Task SetConfigPasswordTask(string configPassword, string newConfigPassword)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetConfigPassword>
                taskResultSetConfigPassword = await ReaderFunctions.SetConfigPasswordTask(configPassword, newConfigPassword);
            if (taskResultSetConfigPassword.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
            {
                if (!taskResultSetConfigPassword.Timeout)
                {
                    if (taskResultSetConfigPassword.ResultData.ResultFlag == tResultFlag.OK)
                    {
                        SetConfigPasswordGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            "SetConfigPassword: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        SetConfigPasswordGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            "SetConfigPassword: " + TranslateResultFlag.Translate(taskResultSetConfigPassword.ResultData.ResultFlag),
                            EnumMessageType.Error));
                    }
                }
                else
                {
                    SetConfigPasswordGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        "SetConfigPassword: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                SetConfigPasswordGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    "SetConfigPassword: " + TranslateReaderErrorCode.Translate(taskResultSetConfigPassword.ReaderErrorCode),
                    EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Runs the reads in a fixed order: default set, active set, then the selected filter, each
        /// reporting its own status. A failed read does not stop the next one.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken);
            // Without a connection nothing is read, and the page keeps its last values.
            if (GlobalReader.IsConnected)
            {
                IsBusy = true;
                // Reports and sets DefaultParameterSetGlowState like any other read of the default
                // set.
                await GetDefaultParameterSetTask();

                ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet>
                    taskResultGetActiveParameterSet = await GetActiveParameterSetTask();
                if (taskResultGetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.ERR_NO_ERROR)
                {
                    if (!taskResultGetActiveParameterSet.Timeout)
                    {
                        // A reported set not found in ParameterSets0To7 gives null and clears the
                        // shown active set.
                        ActiveParameterSet = ParameterSets0To7.SingleOrDefault(c => c.Value == taskResultGetActiveParameterSet.ResultData.ParameterSet);
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass("GetActiveParameterSet: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(
                            new StatusDataClass("GetActiveParameterSet: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(
                        new StatusDataClass("GetActiveParameterSet: " + TranslateReaderErrorCode.Translate(taskResultGetActiveParameterSet.ReaderErrorCode), EnumMessageType.Error));
                }
                // This reads the current filter once on activation. The property setter does not
                // fire, because the value is unchanged.
                if (_selectFilter is not null) await GetSelectFilterDataTask((byte)_selectFilter.Value);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears the passwords, then waits for a running copy to end before handing over to the
        /// base class.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Both passwords are cleared whenever the tab is left, so they do not stay in memory
            // or in the bound fields after the tab is left.
            ConfigPassword = string.Empty;
            NewConfigPassword = string.Empty;
            // This waits for a running copy to stop before the tab is deactivated. Otherwise the
            // copy would keep changing the active set on the reader with no visible page.
            await Cancel(true);
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// With waitForEnd, polls every 100 milliseconds until CopyParameterSet clears
        /// CopyParameterSetIsBusy, which happens only after CopyParameterTask has awaited its
        /// closing dialog and published its status. The copy loops stop only before their next
        /// reader call, so the wait lasts at least until the current reader call returns.
        /// </summary>
        private async Task Cancel(bool waitForEnd)
        {
            // This returns at once when no copy is running, so a disconnect or a tab switch costs
            // nothing. Otherwise it raises the flag that the TakeWhile guards in the copy loops
            // poll.
            if (_copyParameterSetIsBusy) CopyParameterSetCancel = true; else return;
            while (waitForEnd && _copyParameterSetIsBusy) await Task.Delay(100);
        }

        /// <summary>
        /// Messages of any other type are ignored.
        /// </summary>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            // A disconnect only requests the cancel and does not wait, so the handler does not
            // block the UI thread. The copy still ends and reports CanceledByUser.
            if (caliburnMessage.MessageType == Caliburn.EnumMessageType.ReaderDisconnected) await Cancel(false);
        }
        #endregion Private Properties and Methods
    }
}
