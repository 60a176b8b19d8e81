/*
 * Backs a tab that runs Gen2 tag commands against a reader and keeps the user's inputs for them:
 * target EPC, passwords, memory bank and address, word count, data and mask, and lock settings.
 * Hex text properties parse into numeric or word-list backing fields that the command tasks use,
 * and a parse failure resets the text. Each public command sets IsBusy, awaits a private task,
 * then clears IsBusy, and the commands that act on all tags in the field first ask for a Yes in a
 * dialog. SyncGetEPCsTask fills Tags from the reader, and the selected Tag decides which
 * tag-specific commands are enabled.
 */
#nullable disable
namespace ReaderStartV3.ViewModels;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using global::Caliburn.Micro;
using Classes;
using static Glow.State;
using Globals;
using Helper;
using Interfaces;
using MahApps.Metro.Controls;
using NLog;
using Properties;
using ReaderFunctionsClass;
using ReaderHelperClass;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using Caliburn;

[Export(typeof(TabViewModelClass))]
internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
{
    /// <summary>
    /// Reader abstraction handed in by the importing constructor; it is only assigned here and
    /// never replaced.
    /// </summary>
    public IGlobalReader GlobalReader { get; }

    public override string DisplayName => Resources.TestGen2Functions;

    public override string Abbreviation => Resources.AbbreviationTestGen2Functions;

    /// <summary>
    /// Set to true by every command wrapper before its awaited task and back to false only after
    /// that task finishes.
    /// </summary>
    public override bool IsBusy
    {
        get => _isBusy;
        set => Set(ref _isBusy, value);
    }

    public BindableCollection<TagWithDataAndTypeClass> Tags { get; } = [];

    /// <summary>
    /// The setter stores the value and raises notifications itself, even when the same tag is
    /// assigned again, because the command guard properties read _tag and need a fresh notification
    /// to re-evaluate their buttons.
    /// </summary>
    public TagWithDataAndTypeClass Tag
    {
        get => _tag;

        set
        {
            _tag = value;
            NotifyOfPropertyChange();
            NotifyOfPropertyChange(nameof(CanWriteEPCSpecific));
            NotifyOfPropertyChange(nameof(CanSetPasswordSpecific));
            NotifyOfPropertyChange(nameof(CanSetKillPasswordSpecific));
            NotifyOfPropertyChange(nameof(CanReadDataSpecific));
            NotifyOfPropertyChange(nameof(CanReadDataUntilEndOfBankSpecific));
            NotifyOfPropertyChange(nameof(CanReadVarSpecific));
            NotifyOfPropertyChange(nameof(CanWriteDataSpecific));
            NotifyOfPropertyChange(nameof(CanWriteMaskedDataSpecific));
            NotifyOfPropertyChange(nameof(CanLockSpecific));
            NotifyOfPropertyChange(nameof(CanKillSpecific));
            NotifyOfPropertyChange(nameof(CanTagInfo));
        }
    }

    /// <summary>
    /// A change is turned into _newEPC at once: blank or whitespace text gives a CEPC with no
    /// words, and any other text goes through the hex-to-word conversion.
    /// </summary>
    public string NewEPCAsString
    {
        get => _newEPCAsString;

        set
        {
            if (Set(ref _newEPCAsString, value))
            {
                _newEPC = string.IsNullOrWhiteSpace(_newEPCAsString)
                    ? new CEPC([])
                    : new CEPC(ReaderHelper.HexToUshortList(_newEPCAsString, true).ToArray());
            }
        }
    }

    public bool AutoIncrement
    {
        get => _autoIncrement;
        set => Set(ref _autoIncrement, value);
    }

    /// <summary>
    /// Set returns true only when the text really changed, and TryParse runs only then. With
    /// AllowHexSpecifier, "1a2b" gives 0x1A2B and leaves the text as typed. "0x10" or "G1" fail,
    /// which leaves _password at 0, so the text falls back to "0".
    /// </summary>
    public string PasswordAsString
    {
        get => _passwordAsString;

        set
        {
            if (Set(ref _passwordAsString, value)
                && !uint.TryParse(_passwordAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _password))
            {
                // This writes the field directly, so the property setter does not run a second
                // time for the fallback text.
                _passwordAsString = _password.ToString("X");
            }
        }
    }

    /// <summary>
    /// Uses the same parse-or-reset rule as PasswordAsString, with _newPassword as its numeric
    /// value.
    /// </summary>
    public string NewPasswordAsString
    {
        get => _newPasswordAsString;

        set
        {
            if (Set(ref _newPasswordAsString, value)
                && !uint.TryParse(_newPasswordAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _newPassword))
            {
                _newPasswordAsString = _newPassword.ToString("X");
            }
        }
    }

    /// <summary>
    /// Uses the same parse-or-reset rule, with _newKillPassword as its numeric value.
    /// </summary>
    public string NewKillPasswordAsString
    {
        get => _newKillPasswordAsString;

        set
        {
            if (Set(ref _newKillPasswordAsString, value)
                && !uint.TryParse(_newKillPasswordAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _newKillPassword))
            {
                _newKillPasswordAsString = _newKillPassword.ToString("X");
            }
        }
    }

    public MemoryBankClass MemoryBankWrite
    {
        get => _memoryBankWrite;
        set => Set(ref _memoryBankWrite, value);
    }

    public MemoryBankClass MemoryBankRead
    {
        get => _memoryBankRead;
        set => Set(ref _memoryBankRead, value);
    }

    /// <summary>
    /// Uses the same hex parse-or-reset rule, so the write start address can hold any uint value.
    /// </summary>
    public string MemoryAddressWriteAsString
    {
        get => _memoryAddressWriteAsString;

        set
        {
            if (Set(ref _memoryAddressWriteAsString, value)
                && !uint.TryParse(_memoryAddressWriteAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _memoryAddressWrite))
            {
                _memoryAddressWriteAsString = _memoryAddressWrite.ToString("X");
            }
        }
    }

    /// <summary>
    /// Uses the same hex parse-or-reset rule for the read start address.
    /// </summary>
    public string MemoryAddressReadAsString
    {
        get => _memoryAddressReadAsString;

        set
        {
            if (Set(ref _memoryAddressReadAsString, value)
                && !uint.TryParse(_memoryAddressReadAsString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _memoryAddressRead))
            {
                _memoryAddressReadAsString = _memoryAddressRead.ToString("X");
            }
        }
    }

    /// <summary>
    /// Exposed as nullable so the view can clear the field, and a cleared field is stored as 0
    /// because the backing field is a plain byte.
    /// </summary>
    public byte? WordCount
    {
        get => _wordCount;
        set => Set(ref _wordCount, value ?? 0);
    }

    /// <summary>
    /// Hex form of the data to write, kept in step with DataAsStringUTF8, and _data is rebuilt from
    /// this text.
    /// </summary>
    public string DataAsString
    {
        get => _dataAsString;

        set
        {
            if (Set(ref _dataAsString, value))
            {
                // Blank hex text marks the data invalid, which disables both data-write commands
                // through DataAsStringHasError.
                DataAsStringHasError = string.IsNullOrWhiteSpace(_dataAsString);

                // _dataSetFromInside stops the two text setters from calling each other without
                // end. Only a change made from outside converts to the other form, and the nested
                // call sees the flag and skips its own conversion.
                if (!_dataSetFromInside)
                {
                    _dataSetFromInside = true;
                    // The nested setter also assigns DataAsStringHasError. So whenever the decoded
                    // UTF-8 text differs from its previous value, the flag ends up based on that
                    // text and not on the blank check above.
                    DataAsStringUTF8 = Encoding.UTF8.GetString(ReaderHelper.HexToByteList(_dataAsString).ToArray());
                    _dataSetFromInside = false;

                    // The word list is rebuilt only on the outside path, because when the UTF-8
                    // setter drives this setter it rebuilds _data itself after the flag is
                    // cleared.
                    _data = ReaderHelper.HexToUshortList(_dataAsString).ToList();
                }
            }
        }
    }

    /// <summary>
    /// Text form of the data: its UTF-8 bytes become the hex string, which is what is later split
    /// into 16-bit words.
    /// </summary>
    public string DataAsStringUTF8
    {
        get => _dataAsStringUTF8;

        set
        {
            if (Set(ref _dataAsStringUTF8, value))
            {
                DataAsStringHasError = string.IsNullOrEmpty(_dataAsStringUTF8);

                if (!_dataSetFromInside)
                {
                    _dataSetFromInside = true;
                    var bytes = Encoding.UTF8.GetBytes(_dataAsStringUTF8 ?? string.Empty);
                    // Tag memory is written in 16-bit words, so an odd byte count gets one zero
                    // byte added. For example, "ABC" encodes to 3 bytes, is padded to 4, and
                    // becomes two words.
                    if (bytes.Length % 2 != 0)
                    {
                        Array.Resize(ref bytes, bytes.Length + 1);
                        bytes[bytes.Length - 1] = 0;
                    }
                    DataAsString = ReaderHelper.ByteListToHex(bytes.ToList());
                    _dataSetFromInside = false;

                    // Done after the flag is reset, since the nested DataAsString call ran with
                    // the guard set and skipped its own _data update.
                    _data = ReaderHelper.HexToUshortList(_dataAsString).ToList();
                }
            }
        }
    }

    /// <summary>
    /// Raises the guard notifications only on a real change. Both plain and masked writes depend on
    /// this flag, for the specific tag and for all tags.
    /// </summary>
    public bool DataAsStringHasError
    {
        get => _dataAsStringHasError;

        set
        {
            if (Set(ref _dataAsStringHasError, value))
            {
                NotifyOfPropertyChange(nameof(CanWriteDataSpecific));
                NotifyOfPropertyChange(nameof(CanWriteMaskedDataSpecific));
                NotifyOfPropertyChange(nameof(CanWriteDataAny));
                NotifyOfPropertyChange(nameof(CanWriteMaskedDataAny));
            }
        }
    }

    /// <summary>
    /// Mask for masked writes, parsed into words on each change. It is independent of the data
    /// text, so its word count is not forced to match _data.
    /// </summary>
    public string DataMaskAsString
    {
        get => _dataMaskAsString;

        set
        {
            if (Set(ref _dataMaskAsString, value))
            {
                DataMaskAsStringHasError = string.IsNullOrWhiteSpace(_dataMaskAsString);

                _dataMask = ReaderHelper.HexToUshortList(_dataMaskAsString).ToList();
            }
        }
    }

    /// <summary>
    /// Only the masked write commands depend on the mask, so only their guards are notified.
    /// </summary>
    public bool DataMaskAsStringHasError
    {
        get => _dataMaskAsStringHasError;

        set
        {
            if (Set(ref _dataMaskAsStringHasError, value))
            {
                NotifyOfPropertyChange(nameof(CanWriteMaskedDataSpecific));
                NotifyOfPropertyChange(nameof(CanWriteMaskedDataAny));
            }
        }
    }

    public LockKillPasswordClass LockKillPassword
    {
        get => _lockKillPassword;
        set => Set(ref _lockKillPassword, value);
    }

    public LockAccessPasswordClass LockAccessPassword
    {
        get => _lockAccessPassword;
        set => Set(ref _lockAccessPassword, value);
    }

    public LockEPCMemoryBankClass LockEPCMemoryBank
    {
        get => _lockEPCMemoryBank;
        set => Set(ref _lockEPCMemoryBank, value);
    }

    public LockTIDMemoryBankClass LockTIDMemoryBank
    {
        get => _lockTIDMemoryBank;
        set => Set(ref _lockTIDMemoryBank, value);
    }

    public LockUserMemoryBankClass LockUserMemoryBank
    {
        get => _lockUserMemoryBank;
        set => Set(ref _lockUserMemoryBank, value);
    }

    /// <summary>
    /// async void so the view can bind it directly as an action. The shared IsBusy flag shows
    /// progress while the inventory runs.
    /// </summary>
    public async void SyncGetEPCs()
    {
        IsBusy = true;
        await SyncGetEPCsTask();
        IsBusy = false;
    }

    public GlowState SyncGetEPCsGlowState
    {
        get => _syncGetEPCsGlowState;
        set => Set(ref _syncGetEPCsGlowState, value);
    }

    /// <summary>
    /// Copies the selected tag's EPC text into NewEPCAsString, which also rebuilds _newEPC through
    /// that setter. With no selection, nothing happens and the glow state is left unchanged.
    /// </summary>
    public void ApplySelectedEPC()
    {
        if (_tag != null)
        {
            NewEPCAsString = _tag.EPCAsString;
            ApplySelectedEPCGlowState = GlowState.OK;
        }
    }

    public GlowState ApplySelectedEPCGlowState
    {
        get => _applySelectedEPCGlowState;
        set => Set(ref _applySelectedEPCGlowState, value);
    }

    /// <summary>
    /// Tag-specific commands need a selected tag. Their availability is refreshed by the Tag
    /// setter.
    /// </summary>
    public bool CanWriteEPCSpecific => _tag != null;

    /// <summary>
    /// The selected tag's current EPC is passed as the target, while the new value comes from
    /// _newEPC.
    /// </summary>
    public async void WriteEPCSpecific()
    {
        if (_tag != null)
        {
            IsBusy = true;
            await WriteEPCSpecificTask(_tag.EPC);
            IsBusy = false;
        }
    }

    public GlowState WriteEPCSpecificGlowState
    {
        get => _writeEPCSpecificGlowState;
        set => Set(ref _writeEPCSpecificGlowState, value);
    }

    public GlowState WriteEPCGlowState
    {
        get => _writeEPCGlowState;
        set => Set(ref _writeEPCGlowState, value);
    }

    public GlowState SetPasswordSpecificGlowState
    {
        get => _setPasswordSpecificGlowState;
        set => Set(ref _setPasswordSpecificGlowState, value);
    }

    public GlowState SetKillPasswordSpecificGlowState
    {
        get => _setKillPasswordSpecificGlowState;
        set => Set(ref _setKillPasswordSpecificGlowState, value);
    }

    public GlowState ReadDataSpecificGlowState
    {
        get => _readDataSpecificGlowState;
        set => Set(ref _readDataSpecificGlowState, value);
    }

    public GlowState ReadDataUntilEndOfBankSpecificGlowState
    {
        get => _readDataUntilEndOfBankSpecificGlowState;
        set => Set(ref _readDataUntilEndOfBankSpecificGlowState, value);
    }

    public GlowState WriteDataSpecificGlowState
    {
        get => _writeDataSpecificGlowState;
        set => Set(ref _writeDataSpecificGlowState, value);
    }

    public GlowState WriteMaskedDataSpecificGlowState
    {
        get => _writeMaskedDataSpecificGlowState;
        set => Set(ref _writeMaskedDataSpecificGlowState, value);
    }

    public GlowState ReadVarSpecificGlowState
    {
        get => _readVarSpecificGlowState;
        set => Set(ref _readVarSpecificGlowState, value);
    }

    public async void ReadDataAny()
    {
        IsBusy = true;
        await ReadDataAnyTask();
        IsBusy = false;
    }

    public async void ReadDataUntilEndOfBankAny()
    {
        IsBusy = true;
        await ReadDataUntilEndOfBankAnyTask();
        IsBusy = false;
    }

    /// <summary>
    /// Depends only on the data text. The masked variant below also requires a valid mask.
    /// </summary>
    public bool CanWriteDataAny => !_dataAsStringHasError;

    /// <summary>
    /// Writes to every tag the reader sees, so the task runs only after an explicit Yes. No or
    /// closing the dialog leaves IsBusy and all glow states unchanged.
    /// </summary>
    public async void WriteDataAny()
    {
        var viewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToWriteDataToAllTagsInField, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

        var result = await _dialogManager.ShowDialogAsync(viewModel);

        if (result == MessageBoxResult.Yes)
        {
            IsBusy = true;
            await WriteDataAnyTask();
            IsBusy = false;
        }

    }

    public bool CanWriteMaskedDataAny => !_dataAsStringHasError && !_dataMaskAsStringHasError;

    /// <summary>
    /// Same confirm-then-run pattern as WriteDataAny. It reuses that command's confirmation text.
    /// </summary>
    public async void WriteMaskedDataAny()
    {
        var viewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToWriteDataToAllTagsInField, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

        var result = await _dialogManager.ShowDialogAsync(viewModel);

        if (result == MessageBoxResult.Yes)
        {
            IsBusy = true;
            await WriteMaskedDataAnyTask();
            IsBusy = false;
        }
    }

    public GlowState ReadDataAnyGlowState
    {
        get => _readDataAnyGlowState;
        set => Set(ref _readDataAnyGlowState, value);
    }

    public GlowState ReadDataUntilEndOfBankAnyGlowState
    {
        get => _readDataUntilEndOfBankAnyGlowState;
        set => Set(ref _readDataUntilEndOfBankAnyGlowState, value);
    }

    public GlowState WriteDataAnyGlowState
    {
        get => _writeDataAnyGlowState;
        set => Set(ref _writeDataAnyGlowState, value);
    }

    public GlowState WriteMaskedDataAnyGlowState
    {
        get => _writeMaskedDataAnyGlowState;
        set => Set(ref _writeMaskedDataAnyGlowState, value);
    }

    public GlowState ReadVarAnyGlowState
    {
        get => _readVarAnyGlowState;
        set => Set(ref _readVarAnyGlowState, value);
    }

    /// <summary>
    /// Uses the lock selections held in the five Lock properties. Each starts at NoChange, and the
    /// command runs only after a Yes.
    /// </summary>
    public async void LockAny()
    {
        var viewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToLockAllTagsInField, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

        var result = await _dialogManager.ShowDialogAsync(viewModel);

        if (result == MessageBoxResult.Yes)
        {
            IsBusy = true;
            await LockAnyTask();
            IsBusy = false;
        }

    }

    public GlowState LockSpecificGlowState
    {
        get => _lockSpecificGlowState;
        set => Set(ref _lockSpecificGlowState, value);
    }

    public GlowState LockAnyGlowState
    {
        get => _lockAnyGlowState;
        set => Set(ref _lockAnyGlowState, value);
    }

    /// <summary>
    /// Acts on every tag in the field, so it is guarded by a Yes/No dialog like the other all-tags
    /// commands.
    /// </summary>
    public async void KillAny()
    {
        var viewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToKillAllTagsInField, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

        var result = await _dialogManager.ShowDialogAsync(viewModel);

        if (result == MessageBoxResult.Yes)
        {
            IsBusy = true;
            await KillAnyTask();
            IsBusy = false;
        }
    }

    public GlowState KillSpecificGlowState
    {
        get => _killSpecificGlowState;
        set => Set(ref _killSpecificGlowState, value);
    }

    public GlowState KillAnyGlowState
    {
        get => _killAnyGlowState;
        set => Set(ref _killAnyGlowState, value);
    }

    /// <summary>
    /// Tag info needs a selected tag. The Tag setter raises this guard's notification.
    /// </summary>
    public bool CanTagInfo => _tag != null;

    /// <summary>
    /// The whole selected tag object is passed, not just its EPC as in WriteEPCSpecific.
    /// </summary>
    public async void TagInfo()
    {
        if (_tag != null)
        {
            IsBusy = true;
            await TagInfoTask(_tag);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Composition supplies all four dependencies through the ImportingConstructor attribute, and
    /// the instance is exported as a TabViewModelClass so the shell can find it among its tabs.
    /// </summary>
    [SuppressMessage("IDisposableAnalyzers.Correctness", "IDISP008:Don't assign member with injected or created disposables", Justification = "False Positive")]
    [ImportingConstructor]
    public TabTestGen2FunctionsViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, ApplicationSettings applicationSettings, IGlobalReader globalReader)
    {
        _eventAggregator = eventAggregator;
        // Subscribing on the UI thread means messages published to this instance through the
        // aggregator arrive on the UI thread.
        _eventAggregator.SubscribeOnUIThread(this);

        _dialogManager = dialogManager;
        _applicationSettings = applicationSettings;

        GlobalReader = globalReader;
            
    }

    private readonly IEventAggregator _eventAggregator;
    private readonly IDialogManager _dialogManager;
    private readonly ApplicationSettings _applicationSettings;

    private bool _isBusy;

    private TagWithDataAndTypeClass _tag;

    /// <summary>
    /// Starts from a null word array until NewEPCAsString is first set.
    /// </summary>
    private CEPC _newEPC = new(null);
    private string _newEPCAsString = string.Empty;

    private bool _autoIncrement;

    private uint _password;
    private string _passwordAsString = "0";

    private uint _newPassword;
    private string _newPasswordAsString = "0";

    private uint _newKillPassword;
    private string _newKillPasswordAsString = "0";

    private MemoryBankClass _memoryBankWrite = MemoryBankClass.MemoryBankEPC;

    private uint _memoryAddressRead;
    private string _memoryAddressReadAsString = "0";

    private MemoryBankClass _memoryBankRead = MemoryBankClass.MemoryBankEPC;

    private byte _wordCount;

    private uint _memoryAddressWrite;
    private string _memoryAddressWriteAsString = "0";

    /// <summary>
    /// Starts as the words parsed from "0", matching the initial _dataAsString, so a write before
    /// any edit uses that default.
    /// </summary>
    private List<ushort> _data = ReaderHelper.HexToUshortList("0").ToList();
    private string _dataAsString = "0";

    private string _dataAsStringUTF8;
    private bool _dataAsStringHasError;

    private List<ushort> _dataMask = ReaderHelper.HexToUshortList("0").ToList();
    private string _dataMaskAsString = "0";

    private bool _dataMaskAsStringHasError;

    private GlowState _syncGetEPCsGlowState;
    private GlowState _applySelectedEPCGlowState;
    private GlowState _writeEPCSpecificGlowState;
    private GlowState _writeEPCGlowState;
    private GlowState _setPasswordSpecificGlowState;
    private GlowState _setKillPasswordSpecificGlowState;
    private GlowState _readDataSpecificGlowState;
    private GlowState _readDataUntilEndOfBankSpecificGlowState;
    private GlowState _writeDataSpecificGlowState;
    private GlowState _writeMaskedDataSpecificGlowState;
    private GlowState _readVarSpecificGlowState;
    private GlowState _readDataAnyGlowState;
    private GlowState _readDataUntilEndOfBankAnyGlowState;
    private GlowState _writeDataAnyGlowState;
    private GlowState _writeMaskedDataAnyGlowState;
    private GlowState _readVarAnyGlowState;
    private GlowState _lockSpecificGlowState;
    private GlowState _lockAnyGlowState;
    private GlowState _killSpecificGlowState;
    private GlowState _killAnyGlowState;

    /// <summary>
    /// True only while one of the two data text setters is updating the other.
    /// </summary>
    private bool _dataSetFromInside;

    private LockKillPasswordClass _lockKillPassword = LockKillPasswordClass.NoChange;
    private LockAccessPasswordClass _lockAccessPassword = LockAccessPasswordClass.NoChange;
    private LockEPCMemoryBankClass _lockEPCMemoryBank = LockEPCMemoryBankClass.NoChange;
    private LockTIDMemoryBankClass _lockTIDMemoryBank = LockTIDMemoryBankClass.NoChange;
    private LockUserMemoryBankClass _lockUserMemoryBank = LockUserMemoryBankClass.NoChange;

    /// <summary>
    /// Runs one synchronous inventory, rebuilds Tags from it, flags repeated EPCs, reports the
    /// outcome through a glow state and a status message, and then tries to restore the previous
    /// selection.
    /// </summary>
    private async Task SyncGetEPCsTask()
    {
        // The selected EPC is captured before Tags is cleared, because clearing removes the object
        // the selection points to.
        var tag = _tag?.EPC;

        // Notifications stay off while the list is rebuilt, so the view gets one Refresh at the
        // end instead of an event per item. The list is cleared even if the read later fails, so a
        // failed sync leaves Tags empty.
        Tags.IsNotifying = false;
        Tags.Clear();

        // Success needs three checks in order: no reader error code, no timeout, and a
        // RESULT_NO_ERROR flag. Each failure sets the Error glow and publishes its own translated
        // message.
        var taskResult = await ReaderFunctions.SyncGetEPCsTask();

        if (taskResult.ReaderErrorCode == tReaderErrorCode.RR_ERROR_NO_ERROR)
        {
            if (!taskResult.Timeout)
            {
                if (taskResult.ResultData.ResultFlag == tResultFlag.RESULT_NO_ERROR)
                {
                    foreach (var epcListEntry in taskResult.ResultData.EPCList)
                    {
                        var newTag = new TagWithDataAndTypeClass(epcListEntry.pEPC, epcListEntry.ubPort);

                        // Each new tag is compared only with tags already added. For EPCs A, B, A,
                        // the third finds the first, so both A entries get MultipleTag and B does
                        // not.
                        foreach (var el in Tags.Where(c => c.EPC.Compare(newTag.EPC)))
                        {
                            el.MultipleTag = true;
                            newTag.MultipleTag = true;
                        }

                        Tags.Add(newTag);
                    }

                    SyncGetEPCsGlowState = GlowState.OK;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass($"SyncGetEPCs: {Resources.Successful}", Classes.EnumMessageType.Info));
                }
                else
                {
                    // An unknown result flag also publishes NoCommunicationStandard on a
                    // background thread, alongside the status message below.
                    if (taskResult.ResultData.ResultFlag == tResultFlag.RESULT_UNKNOWN_ERROR)
                    {
                        await _eventAggregator.PublishOnBackgroundThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.NoCommunicationStandard, null));
                    }

                    // An empty field shows as a Warning only when the setting asks for it. The
                    // status message is still sent with the Error type in either case.
                    SyncGetEPCsGlowState =
                        taskResult.ResultData.ResultFlag == tResultFlag.RESULT_NO_TAG_FOUND && _applicationSettings.ShowNoTagAsWarning ?
                            GlowState.Warning : GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass($"SyncGetEPCs: {TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag)}", Classes.EnumMessageType.Error));
                }
            }
            else
            {
                SyncGetEPCsGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass($"SyncGetEPCs: {Resources.Timeout}", Classes.EnumMessageType.Error));
            }
        }
        else
        {
            SyncGetEPCsGlowState = GlowState.Error;
            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass($"SyncGetEPCs: {TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode)}", Classes.EnumMessageType.Error));
        }

        // Notifications are turned back on and Refresh is called on every path, success or
        // failure, so the view always sees the final list.
        Tags.IsNotifying = true;
        Tags.Refresh();

        // Goes through the Tag setter so the command guards update. The selection becomes the
        // first entry whose EPC matches the remembered one, or null if none matches.
        Tag = Tags.FirstOrDefault(c => c.EPC.Compare(tag));
    }
}
