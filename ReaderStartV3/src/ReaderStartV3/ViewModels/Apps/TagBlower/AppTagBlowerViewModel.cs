/*
 * A Caliburn.Micro view model for a reader module, split into three tabs by SelectedIndex: 0 for
 * licence and port, 1 for datagram templates, 2 for a TCP listener. Changing the index first runs
 * the close step for the old tab (a save prompt on 1, stopping the listener on 2) and then the
 * load step for the new tab (reader reads on 0 and 1). Each reader exchange goes through
 * ReaderFunctions.TagBlowerTask with an EnumTagBlower command and an optional payload. The result
 * is checked in a fixed order: reader error code, timeout, result flag, then data. Port, magic
 * words and datagrams travel as XML, while licence data is a packed binary reply. The static
 * Backup copy of the templates is the baseline for unsaved changes, and the listener loop is
 * coordinated with the UI through the TaskBusy and TaskCancelled flags.
 */
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using ReaderFunctionsClass;
using ReaderStartV3;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using ReaderStartV3.ViewModels.Apps.LicenseManagement;
using ReaderStartV3LicenseManagement;
using RRU4DotNet;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.TagBlower
{
  /// <summary>
  /// Exported to MEF under its own type. NonShared gives every import a separate instance, so all
  /// per-instance fields below belong to that one instance.
  /// </summary>
  [Export(typeof(AppTagBlowerViewModel))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class AppTagBlowerViewModel : AppLicenseManagementClass
  {
    #region Fields

    /// <summary>
    /// Status lines go out through this aggregator as StatusDataClass messages, with
    /// EnumMessageType.Error on failure paths, so the reader's answer reaches the status bar.
    /// </summary>
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Shows the licence dialogs, the confirmation and save prompts, and the text editor used by
    /// the Edit methods.
    /// </summary>
    private readonly IDialogManager _dialogManager;
    /// <summary>
    /// In this class only IPAddr is read from the settings, and only by RunListener, to find the
    /// host the listener connects to.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;

    /// <summary>
    /// Holds the list GetMagicWordsTask builds on each load. It is replaced as a whole rather than
    /// changed in place.
    /// </summary>
    private List<MagicWordClass> _magicWords;
    /// <summary>
    /// Backs the bound MagicWord selection.
    /// </summary>
    private MagicWordClass _magicWord;

    /// <summary>
    /// These five flag and text pairs are the live, editable datagram templates. SetDatagramsTask
    /// writes them from these fields directly, and OnDeactivateByIndexTask compares them with
    /// Backup.
    /// </summary>
    private bool _comingTextChecked;
    private string _comingText;
    private bool _goingTextChecked;
    private string _goingText;
    private bool _startTextChecked;
    private string _startText;
    private bool _heartbeatTextChecked;
    private string _heartbeatText;
    private bool _stopTextChecked;
    private string _stopText;

    /// <summary>
    /// True from StartListener until its background task returns. The tab-leave wait and both
    /// listener guard properties read it.
    /// </summary>
    private bool _taskBusy;
    /// <summary>
    /// Set on the UI side and polled by RunListener's loop on a pool thread. Once it is true, the
    /// loop ends on its next check.
    /// </summary>
    private bool _taskCancelled;

    /// <summary>
    /// This class only ever assigns OK or Error to these glow fields, each right after the
    /// operation it stands for.
    /// </summary>
    private GlowState _getPortGlowState;
    private GlowState _setPortGlowState;

    private GlowState _getMagicWordsGlowState;
    private GlowState _getDatagramsGlowState;
    private GlowState _setDatagramsGlowState;

    private GlowState _startListenerGlowState;
    private GlowState _stopListenerGlowState;
    private GlowState _clearListenerGlowState;

    #endregion

    #region Constructors

    /// <summary>
    /// MEF supplies all three dependencies. The constructor only stores them and makes no reader
    /// call, so nothing is read until a tab is activated.
    /// </summary>
    [ImportingConstructor]
    public AppTagBlowerViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager, ApplicationSettings applicationSettings)
    {
      this._eventAggregator = eventAggregator;
      this._dialogManager = dialogManager;
      this._applicationSettings = applicationSettings;
    }

    #endregion

    #region Internal Properties

    /// <summary>
    /// These names serve both as XPath steps when reading replies and as element and attribute
    /// names when writing requests. Because each value comes from nameof, renaming a constant also
    /// changes the XML name it produces.
    /// </summary>
    internal class Strings
    {
      public const string TagBlowerConfiguration = nameof(TagBlowerConfiguration);
      public const string Port = nameof(Port);
      public const string MagicWords = nameof(MagicWords);
      public const string MagicWord = nameof(MagicWord);
      public const string Word = nameof(Word);
      public const string Default = nameof(Default);
      public const string Values = nameof(Values);
      public const string Value = nameof(Value);
      public const string Type = nameof(Type);
      public const string Name = nameof(Name);
      public const string Id = nameof(Id);
      public const string Min = nameof(Min);
      public const string Max = nameof(Max);
      public const string Group = nameof(Group);
      public const string Groups = nameof(Groups);
      public const string Optional = nameof(Optional);
      public const string Datagrams = nameof(Datagrams);
      public const string ComingText = nameof(ComingText);
      public const string GoingText = nameof(GoingText);
      public const string StartText = nameof(StartText);
      public const string HeartbeatText = nameof(HeartbeatText);
      public const string StopText = nameof(StopText);
      public const string On = nameof(On);
    }

    /// <summary>
    /// Written in exactly two places: at the end of every GetDatagramsTask, and after a
    /// SetDatagramsTask the reader has accepted.
    /// </summary>
    internal class Backup
    {
      /// <summary>
      /// These are static, so every instance of this view model shares one baseline, even though
      /// the export is NonShared.
      /// </summary>
      public static string ComingText;
      public static bool ComingTextChecked;
      public static string GoingText;
      public static bool GoingTextChecked;
      public static string StartText;
      public static bool StartTextChecked;
      public static string HeartbeatText;
      public static bool HeartbeatTextChecked;
      public static string StopText;
      public static bool StopTextChecked;
    }

    /// <summary>
    /// Pairs one group name with its words. The name is fixed in the constructor, and the word list
    /// starts empty and is never replaced, only filled.
    /// </summary>
    internal class MagicWordGroupClass
    {
      #region Constructors

      public MagicWordGroupClass(string group)
      {
        this.Group = group;
      }

      #endregion

      #region Public Properties

      public string Group { get; }

      public List<MagicWordClass> MagicWords { get; } = new List<MagicWordClass>();

      #endregion
    }

    /// <summary>
    /// Holds one magic word parsed from the GetMagicWords reply. ValueType 1 holds a Min and Max
    /// pair, type 2 a list of literal values with ids, and type 3 no values at all.
    /// </summary>
    internal class MagicWordClass
    {
      #region Public Properties

      public string Group { get; set; }
      public string Word { get; set; }
      public bool Optional { get; set; }
      public uint ValueType { get; set; }
      public string Default { get; set; }
      /// <summary>
      /// For type 1, Values holds Min first and Max second, with those ids. For type 2, the values
      /// keep their document order, and an id is null when the Value element has no Id attribute.
      /// </summary>
      public List<(double value, string id)> Values { get; } = new List<(double value, string id)>();

      #endregion
    }

    #endregion

    #region Public AppLicenseManagementClass Methods

    /// <summary>
    /// Each public licence override wraps its private task in IsBusy, so the view shows a busy
    /// state for the whole reader round trip. The task itself publishes the outcome and sets the
    /// glow state.
    /// </summary>
    public override async Task GetHardwareKey()
    {
      this.IsBusy = true;
      await this.GetHardwareKeyTask();
      this.IsBusy = false;
    }

    public override async Task GetLicenseKey()
    {
      this.IsBusy = true;
      await this.GetLicenseKeyTask();
      this.IsBusy = false;
    }

    public override async Task SetLicenseKey()
    {
      this.IsBusy = true;
      await this.SetLicenseKeyTask();
      // The licence is re-read after setting, so the shown fields reflect the reader's state.
      await this.GetLicenseKeyTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// Asking the reader for a release key also refreshes the hardware key and licence fields when
    /// it succeeds (see GetReleaseKeyTask).
    /// </summary>
    public override async Task GetReleaseKey()
    {
      this.IsBusy = true;
      await this.GetReleaseKeyTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// A fresh dialog view model is resolved from the IoC container on each call and linked back to
    /// this instance before it is shown. The method returns when the dialog closes.
    /// </summary>
    public override async Task ActivateLicense()
    {
      WindowLicenseManagementActivateViewModel windowLicenseManagementActivateViewModel = IoC.Get<WindowLicenseManagementActivateViewModel>();
      windowLicenseManagementActivateViewModel.LicenseManagementViewModel = this;
      await _dialogManager.ShowDialogAsync(windowLicenseManagementActivateViewModel);
    }

    /// <summary>
    /// The release dialog opens only when the user answers Yes. Any other answer returns without
    /// talking to the reader.
    /// </summary>
    public override async Task ReleaseLicense()
    {
      WindowMessageBoxViewModel dialogViewModelResult = new WindowMessageBoxViewModel(Resources.ReleaseLicense, $"{Resources.AreYouSureToReleaseLicense}{Environment.NewLine}{Environment.NewLine}{Resources.Continue}?", MessageBoxImage.Exclamation, MessageBoxButton.YesNo);

      if (await _dialogManager.ShowDialogAsync(dialogViewModelResult) == MessageBoxResult.Yes)
      {
        WindowLicenseManagementReleaseViewModel windowLicenseManagementReleaseViewModel = IoC.Get<WindowLicenseManagementReleaseViewModel>();
        windowLicenseManagementReleaseViewModel.LicenseManagementViewModel = this;
        await _dialogManager.ShowDialogAsync(windowLicenseManagementReleaseViewModel);
      }
    }

    /// <summary>
    /// This is async void so Caliburn.Micro can bind it as a view action. The caller cannot await
    /// it, so IsBusy alone signals when it is done.
    /// </summary>
    public async void GetPort()
    {
      this.IsBusy = true;
      await this.GetPortTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// Sends the value held in _port, not the last value read, so an edit in the port field is
    /// written as it stands.
    /// </summary>
    public async void SetPort()
    {
      this.IsBusy = true;
      await this.SetPortTask();
      // The port is read back right after the write, so the UI shows what the reader actually
      // stored.
      await this.GetPortTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// Reloads the magic word list without touching the datagram templates.
    /// </summary>
    public async void GetMagicWords()
    {
      this.IsBusy = true;
      await this.GetMagicWordsTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// Reloading replaces unsaved edits in all five templates and moves the baseline to the values
    /// read.
    /// </summary>
    public async void GetDatagrams()
    {
      this.IsBusy = true;
      await this.GetDatagramsTask();
      this.IsBusy = false;
    }

    /// <summary>
    /// The baseline moves twice: first in SetDatagramsTask, if the reader accepts the write, then
    /// again in the read-back.
    /// </summary>
    public async void SetDatagrams()
    {
      this.IsBusy = true;
      await this.SetDatagramsTask();
      // Read back after writing, which also resets the unsaved-change baseline to the reader's
      // values.
      await this.GetDatagramsTask();
      this.IsBusy = false;
    }

    public async void EditComingText()
    {
      // The dialog's result replaces the text as it is returned; the dialog decides what a cancel
      // returns.
      this.ComingText = await this._dialogManager.ShowDialogAsync(new DialogEditTextViewModel(this._comingText));
    }

    /// <summary>
    /// Works like EditComingText: the text is replaced with whatever the dialog returns.
    /// </summary>
    public async void EditGoingText()
    {
      this.GoingText = await this._dialogManager.ShowDialogAsync(new DialogEditTextViewModel(this._goingText));
    }

    public async void EditStartText()
    {
      this.StartText = await this._dialogManager.ShowDialogAsync(new DialogEditTextViewModel(this._startText));
    }

    public async void EditHeartbeatText()
    {
      this.HeartbeatText = await this._dialogManager.ShowDialogAsync(new DialogEditTextViewModel(this._heartbeatText));
    }

    public async void EditStopText()
    {
      this.StopText = await this._dialogManager.ShowDialogAsync(new DialogEditTextViewModel(this._stopText));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Newest entry at index 0. It grows with every read RunListener makes until ClearListener
    /// empties it, and this class puts no cap on its size.
    /// </summary>
    public BindableCollection<string> ListenerData { get; } = new BindableCollection<string>();

    /// <summary>
    /// -1 means no tab, 0 General, 1 Datagrams and 2 Listener. Set returns false for an unchanged
    /// value, so selecting the tab already shown neither closes nor reloads it.
    /// </summary>
    public int SelectedIndex
    {
      get => this._selectedIndex;
      set
      {
        int oldSelectedIndex = this._selectedIndex;

        if (this.Set(ref this._selectedIndex, value))
        {
          // The old index is captured before Set overwrites it, so the deactivate step knows which
          // tab is being left. The work starts on the calling thread and is not awaited, so the
          // setter returns at its first await.
          this.SelectedIndexChanged(oldSelectedIndex, this._selectedIndex);
        }
      }
    }

    /// <summary>
    /// The getter never returns null, because the value always comes from a plain ushort field.
    /// </summary>
    public ushort? Port
    {
      get => this._port;
      // Clearing the port field in the UI stores 1 rather than null, because the backing field is
      // a plain ushort.
      set => this.Set(ref this._port, value ?? (ushort)1);
    }

    /// <summary>
    /// Because the whole list is swapped, the view gets one change notification per load rather
    /// than one per word.
    /// </summary>
    public List<MagicWordClass> MagicWords
    {
      get => this._magicWords;
      set => this.Set(ref this._magicWords, value);
    }

    public MagicWordClass MagicWord
    {
      get => this._magicWord;
      set => this.Set(ref this._magicWord, value);
    }

    /// <summary>
    /// Each template exposes a flag and a text. Set raises a change notification only when the
    /// value actually differs, and GetDatagramsTask overwrites all ten properties after every read.
    /// </summary>
    public bool ComingTextChecked
    {
      get => this._comingTextChecked;
      set => this.Set(ref this._comingTextChecked, value);
    }

    /// <summary>
    /// Written by the user through EditComingText and by GetDatagramsTask after each read.
    /// </summary>
    public string ComingText
    {
      get => this._comingText;
      set => this.Set(ref this._comingText, value);
    }

    public bool GoingTextChecked
    {
      get => this._goingTextChecked;
      set => this.Set(ref this._goingTextChecked, value);
    }

    public string GoingText
    {
      get => this._goingText;
      set => this.Set(ref this._goingText, value);
    }

    public bool StartTextChecked
    {
      get => this._startTextChecked;
      set => this.Set(ref this._startTextChecked, value);
    }

    public string StartText
    {
      get => this._startText;
      set => this.Set(ref this._startText, value);
    }

    public bool HeartbeatTextChecked
    {
      get => this._heartbeatTextChecked;
      set => this.Set(ref this._heartbeatTextChecked, value);
    }

    public string HeartbeatText
    {
      get => this._heartbeatText;
      set => this.Set(ref this._heartbeatText, value);
    }

    public bool StopTextChecked
    {
      get => this._stopTextChecked;
      set => this.Set(ref this._stopTextChecked, value);
    }

    public string StopText
    {
      get => this._stopText;
      set => this.Set(ref this._stopText, value);
    }

    #endregion

    #region Public AppLicenseManagementClass Properties

    /// <summary>
    /// Caliburn.Micro treats CanStartListener and CanStopListener as guards for the Start and Stop
    /// actions. Raising their change notifications here re-enables or disables the buttons whenever
    /// the busy state flips.
    /// </summary>
    public bool TaskBusy
    {
      get => this._taskBusy;
      set
      {
        if (this.Set(ref this._taskBusy, value))
        {
          this.NotifyOfPropertyChange(nameof(this.CanStartListener));
          this.NotifyOfPropertyChange(nameof(this.CanStopListener));
        }
      }
    }

    /// <summary>
    /// Only the Stop guard depends on the cancel flag, so only that one is refreshed.
    /// </summary>
    public bool TaskCancelled
    {
      get => this._taskCancelled;
      set
      {
        if (this.Set(ref this._taskCancelled, value))
        {
          this.NotifyOfPropertyChange(nameof(this.CanStopListener));
        }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Started unawaited from the SelectedIndex setter, on its thread. The old tab is always
    /// closed (prompting or stopping the listener) before the new tab loads.
    /// </summary>
    private async Task SelectedIndexChanged(int oldSelectedIndex, int selectedIndex)
    {
      // When the module is not alive, the index still changes but no prompt or reader call is
      // made. DoOnActivate or DoAfterStart loads the tab later.
      if (this.IsAlive == true)
      {
        // Both steps are awaited in turn, so a save prompt or listener shutdown for the old tab
        // finishes before any read for the new tab begins.
        await this.OnDeactivateByIndexTask(oldSelectedIndex);
        await this.OnActivateByIndexTask(selectedIndex);
      }
    }

    /// <summary>
    /// Only indexes 1 and 2 have close work. Leaving 0, -1 or any other index falls through the
    /// switch and does nothing.
    /// </summary>
    private async Task OnDeactivateByIndexTask(int index)
    {
      switch (index)
      {
        #region Datagrams
        // Datagrams
        case 1:
          // This only asks when a template or its flag differs from the last one read or saved.
          // Answering No leaves the edits in memory without sending them.
          if ((Backup.ComingText != this._comingText || Backup.ComingTextChecked != this._comingTextChecked ||
               Backup.GoingText != this._goingText || Backup.GoingTextChecked != this._goingTextChecked ||
               Backup.StartText != this._startText || Backup.StartTextChecked != this._startTextChecked ||
               Backup.HeartbeatText != this._heartbeatText || Backup.HeartbeatTextChecked != this._heartbeatTextChecked ||
               Backup.StopText != this._stopText || Backup.StopTextChecked != this._stopTextChecked) &&
              await this._dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Resources.ApplyChanges + "?", null, MessageBoxImage.Question, MessageBoxButton.YesNo)) ==
              MessageBoxResult.Yes)
          {
            // The save is awaited here, so the new tab does not load until the reader has answered
            // the write.
            this.IsBusy = true;
            await this.SetDatagramsTask();
            this.IsBusy = false;
          }

          break;
        #endregion

        #region Listener
        // Listener
        case 2:
          // Leaving the listener tab waits until the listener loop has seen the cancel flag and
          // exited. Polling every 100 ms fits the listener's own 100 ms poll.
          this.IsBusy = true;
          // When no listener is running, only the busy flag is toggled.
          if (this._taskBusy)
          {
            // The backing field is set directly, so no change notification goes out for
            // CanStopListener here.
            this._taskCancelled = true;

            while (this._taskBusy)
            {
              // There is no time limit on this wait. If the listener is still inside
              // socket.Connect, it lasts until Connect returns or fails and the loop then sees the
              // flag.
              await Task.Delay(100);
            }
          }
          // By this point RunListener has returned, although StartListener may not yet have
          // resumed to clear TaskBusy through its setter.
          this.IsBusy = false;
          break;
        #endregion
      }
    }

    /// <summary>
    /// Only indexes 0 and 1 have load work. The listener tab loads nothing, and the listener starts
    /// only when the user starts it.
    /// </summary>
    private async Task OnActivateByIndexTask(int index)
    {
      switch (index)
      {
        #region General
        // General
        case 0:
          // The three reads run one after another, and each reports and lights its own glow state.
          // A failure in one does not stop the next.
          this.IsBusy = true;
          await this.GetHardwareKeyTask();
          await this.GetLicenseKeyTask();
          await this.GetPortTask();
          this.IsBusy = false;
          break;
        #endregion

        #region Datagrams
        // Datagrams
        case 1:
          this.IsBusy = true;
          // Magic words and templates are read as two separate requests, each with its own status
          // line and glow state.
          await this.GetMagicWordsTask();
          await this.GetDatagramsTask();
          this.IsBusy = false;
          break;
        #endregion
      }
    }

    /// <summary>
    /// Every reader call in this class follows the check order shown here: a reader error code
    /// first, then a timeout, then the result flag, and only then the data. HardwareKey is assigned
    /// on every path, so any failure leaves it null.
    /// </summary>
    private async Task GetHardwareKeyTask()
    {
      string hardwareKey = null;

      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetHardwareKey);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            if (appResult.ResultData?.Length > 0)
            {
              // The reply is decoded as ASCII, so any byte above 127 becomes '?'. Trailing NUL
              // padding is cut off, so a reply "K1\0\0" gives "K1".
              hardwareKey = Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
              this.GetHardwareKeyGlowState = GlowState.OK;
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetHardwareKey: {Resources.Successful}"));
            }
            else
            {
              this.GetHardwareKeyGlowState = GlowState.Error;
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetHardwareKey: {Resources.NoData}", EnumMessageType.Error));
            }
          }
          else
          {
            // With a non-OK flag, any reply bytes are taken as an error text and appended after a
            // colon. When there are none, message stays null and the interpolation adds nothing.
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetHardwareKey: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetHardwareKeyGlowState = GlowState.Error;
          }
        }
        else
        {
          // A timeout is reported with no reply text, even if some data arrived.
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetHardwareKey: {Resources.Timeout}", EnumMessageType.Error));
          this.GetHardwareKeyGlowState = GlowState.Error;
        }
      }
      else
      {
        // A transport or reader-level error is translated to text. In that case the result flag
        // and data are never looked at.
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetHardwareKey: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetHardwareKeyGlowState = GlowState.Error;
      }

      // On failure this clears the shown hardware key instead of keeping the last value read.
      this.HardwareKey = hardwareKey;
    }

    private async Task GetLicenseKeyTask()
    {
      // These defaults stand for every field the reply does not contain, and for every failure
      // path.
      string           licenseKey        = null;
      LicenseKeyType   licenseKeyType    = LicenseKeyType.RLKT_EMPTY;
      uint             licenseData       = 0;
      uint             licenseDataDemo   = 0;
      LicenseType      licenseType       = LicenseType.Runtime;

      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetLicenseKey);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            // Fewer than six bytes counts as no data, even if the key alone would fit.
            if (appResult.ResultData?.Length > 5)
            {
              // length always counts the bytes still unread from index onward, and each field
              // below is read only while length covers it.
              int length = appResult.ResultData.Length;
              int index = 0;

              // The licence reply is laid out as a NUL-terminated ASCII key, then one byte of key
              // type, a four-byte licence value, a four-byte demo value and one byte of licence
              // type. Each field is read only if enough bytes remain, and once a field is short,
              // length drops to zero so no later field is read and the rest keep their defaults.
              int indexOf = Array.IndexOf(appResult.ResultData, (byte)0x0, index);

              if (indexOf != -1)
              {
                // The NUL is counted in the key's length so that index moves past it. A key "AB\0"
                // gives indexOf 3, the key reads "AB", and the next field starts at index 3.
                indexOf++;
                // index is still 0 here, so this turns the position found into a count of key
                // bytes starting from index without changing its value.
                indexOf -= index;
                licenseKey = Encoding.ASCII.GetString(appResult.ResultData, index, indexOf).TrimEnd('\0');
                // After the key, length and index move together. A 12-byte reply with "AB\0"
                // leaves length 9 and index 3.
                length -= indexOf;
                index += indexOf;
              }
              else
              {
                // With no NUL there is no way to tell where the key ends, so the key stays null
                // and none of the fields after it are read.
                length = 0;
              }

              if (length >= 1)
              {
                // The byte is cast straight to the enum, so a value with no named member is kept
                // as it is.
                licenseKeyType = (LicenseKeyType)appResult.ResultData[index];
                length--;
                index++;
              }
              else
              {
                length = 0;
              }

              if (length >= 4)
              {
                // Reads four bytes as a little-endian uint, so bytes 01 02 00 00 give 0x00000201 =
                // 513.
                licenseData = (uint)(appResult.ResultData[index]
                                      | appResult.ResultData[index + 1] << 8
                                      | appResult.ResultData[index + 2] << 16
                                      | appResult.ResultData[index + 3] << 24);
                // A reply with the key, the type byte and exactly 4 more bytes ends here with
                // length 0, so the demo value and licence type keep their defaults.
                length -= 4;
                index += 4;
              }
              else
              {
                length = 0;
              }

              if (length >= 4)
              {
                // Same little-endian layout as licenseData above.
                licenseDataDemo = (uint)(appResult.ResultData[index]
                                          | appResult.ResultData[index + 1] << 8
                                          | appResult.ResultData[index + 2] << 16
                                          | appResult.ResultData[index + 3] << 24);
                length -= 4;
                index += 4;
              }
              else
              {
                length = 0;
              }

              // The last field is taken as is, and any bytes after it are ignored.
              if (length >= 1)
              {
                licenseType = (LicenseType)appResult.ResultData[index];
              }

              // Success is reported whenever more than five bytes arrived, even when no NUL was
              // found and every field kept its default.
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetLicenseKey: {Resources.Successful}"));
              this.GetLicenseKeyGlowState = GlowState.OK;
            }
            else
            {
              // NoData covers a null reply and a reply of one to five bytes alike.
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetLicenseKey: {Resources.NoData}", EnumMessageType.Error));
              this.GetLicenseKeyGlowState = GlowState.Error;
            }
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetLicenseKey: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetLicenseKeyGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetLicenseKey: {Resources.Timeout}", EnumMessageType.Error));
          this.GetLicenseKeyGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetLicenseKey: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetLicenseKeyGlowState = GlowState.Error;
      }

      // These are assigned on every path, so a failed read also resets the shown licence fields to
      // their defaults (null key, NA, 0, 0, Runtime).
      this.LicenseKey = licenseKey;
      this.LicenseKeyType = licenseKeyType;
      this.LicenseData = licenseData;
      this.LicenseDataDemo = licenseDataDemo;
      this.LicenseType = licenseType;
    }

    /// <summary>
    /// The key is sent as ASCII with one NUL appended, the same NUL-terminated form the licence
    /// reply uses for it. A null LicenseKey interpolates to an empty string, so only the NUL is
    /// sent.
    /// </summary>
    private async Task SetLicenseKeyTask()
    {
      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.SetLicenseKey, Encoding.ASCII.GetBytes($"{this.LicenseKey}\0"));

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetLicenseKey: {Resources.Successful}"));
            // No field is changed here. SetLicenseKey re-reads the licence afterwards to update
            // the view.
            this.SetLicenseKeyGlowState = GlowState.OK;
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetLicenseKey: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.SetLicenseKeyGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetLicenseKey: {Resources.Timeout}", EnumMessageType.Error));
          this.SetLicenseKeyGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetLicenseKey: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.SetLicenseKeyGlowState = GlowState.Error;
      }
    }

    /// <summary>
    /// Sends the ReleaseLicenseKey command and takes the reply text as the release key. ReleaseKey
    /// is assigned on every path, so a failure clears it.
    /// </summary>
    private async Task GetReleaseKeyTask()
    {
      string releaseKey = null;

      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.ReleaseLicenseKey);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            if (appResult.ResultData?.Length > 0)
            {
              releaseKey = Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');

              // A successful release changes the hardware and licence state, so both are refreshed
              // before the release key is published.
              await this.GetHardwareKeyTask();
              await this.GetLicenseKeyTask();

              // The nested refreshes publish their own status lines before this one, so on success
              // the status shows three results in order.
              this.GetReleaseKeyGlowState = GlowState.OK;
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetReleaseKey: {Resources.Successful}"));
            }
            else
            {
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetReleaseKey: {Resources.NoData}", EnumMessageType.Error));
              this.GetReleaseKeyGlowState = GlowState.Error;
            }
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetReleaseKey: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetReleaseKeyGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetReleaseKey: {Resources.Timeout}", EnumMessageType.Error));
          this.GetReleaseKeyGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetReleaseKey: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetReleaseKeyGlowState = GlowState.Error;
      }

      this.ReleaseKey = releaseKey;
    }

    /// <summary>
    /// Expects a reply shaped as TagBlowerConfiguration with a Port child element. Port changes
    /// only when the text parses as a ushort, so "14007" is taken while "70000" or "-1" gives
    /// WrongParameters.
    /// </summary>
    private async Task GetPortTask()
    {
      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetPort);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            // An empty but non-null reply reaches XmlDocument.Load, which throws, and the catch
            // reports it as an error.
            if (appResult.ResultData != null)
            {
              try
              {
                using (MemoryStream memoryStream = new MemoryStream(appResult.ResultData))
                {
                  XmlDocument configurationDocument = new XmlDocument();
                  configurationDocument.Load(memoryStream);

                  // The path is resolved from the document node, so it matches only when
                  // TagBlowerConfiguration is the root element.
                  XmlNode xmlNodePort = configurationDocument.SelectSingleNode($"{Strings.TagBlowerConfiguration}/{Strings.Port}");

                  // A reply without a Port element leaves the port and its glow state unchanged,
                  // and nothing is reported.
                  if (xmlNodePort != null)
                  {
                    // ushort.TryParse accepts only whole numbers from 0 to 65535, with optional
                    // surrounding whitespace and sign.
                    if (ushort.TryParse(xmlNodePort.InnerText, out ushort port))
                    {
                      this.Port = port;
                      await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {Resources.Successful}"));
                      this.GetPortGlowState = GlowState.OK;
                    }
                    else
                    {
                      await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {Resources.WrongParameters}", EnumMessageType.Error));
                      this.GetPortGlowState = GlowState.Error;
                    }
                  }
                }
              }
              catch (Exception exc)
              {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {exc.Message}", EnumMessageType.Error));
                this.GetPortGlowState = GlowState.Error;
              }
            }
            else
            {
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {Resources.NoData}", EnumMessageType.Error));
              this.GetPortGlowState = GlowState.Error;
            }
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetPortGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {Resources.Timeout}", EnumMessageType.Error));
          this.GetPortGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetPort: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetPortGlowState = GlowState.Error;
      }
    }

    /// <summary>
    /// Builds the request body TagBlowerConfiguration with a single Port child, for example Port
    /// 14007. The writer settings come from App.XmlWriterSettingsReader.
    /// </summary>
    private async Task SetPortTask()
    {
      byte[] data;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
        {
          await xmlWriter.WriteStartElementAsync(null, Strings.TagBlowerConfiguration, null);
          // _port is a plain ushort, so the value written is always a number from 0 to 65535.
          await xmlWriter.WriteElementStringAsync(null, Strings.Port, null, this._port.ToString());
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.TagBlowerConfiguration
          await xmlWriter.FlushAsync();
        }

        await memoryStream.FlushAsync();

        // ToArray runs after the writer's using block has ended, so everything the writer buffered
        // is already in the stream.
        data = memoryStream.ToArray();
      }

      // Only the reply's status is checked here. The port actually stored is learned from the
      // GetPortTask that SetPort runs next.
      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.SetPort, data);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetPort: {Resources.Successful}"));
            this.SetPortGlowState = GlowState.OK;
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetPort: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.SetPortGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetPort: {Resources.Timeout}", EnumMessageType.Error));
          this.SetPortGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetPort: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.SetPortGlowState = GlowState.Error;
      }
    }

    /// <summary>
    /// Walks TagBlowerConfiguration/Groups/Group, where each group carries a Name attribute and
    /// contains MagicWord elements. Each MagicWord has an Optional attribute, a Word child and a
    /// Values child that carries Type and Default attributes and holds Value elements with Id
    /// attributes.
    /// </summary>
    private async Task GetMagicWordsTask()
    {
      List<MagicWordClass> magicWords = new List<MagicWordClass>();

      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetMagicWords);
      
      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            if (appResult.ResultData != null)
            {
              try
              {
                using (MemoryStream memoryStream = new MemoryStream(appResult.ResultData))
                {
                  XmlDocument configurationDocument = new XmlDocument();
                  configurationDocument.Load(memoryStream);

                  XmlNode xmlNodeGroups = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Groups}");

                  // A reply with no Groups element still counts as success and yields an empty
                  // list.
                  if (xmlNodeGroups != null)
                  {
                    XmlNodeList xmlNodeListGroupXmlNodes = xmlNodeGroups.SelectNodes($@"{Strings.Group}");

                    if (xmlNodeListGroupXmlNodes != null)
                    {
                      foreach (XmlNode xmlNodeGroup in xmlNodeListGroupXmlNodes)
                      {
                        // Attributes is null only for non-element nodes, which the Group step
                        // never returns. The null checks let a missing Name yield null.
                        string group = xmlNodeGroup.Attributes?[Strings.Name]?.InnerText;

                        // Groups without a Name attribute are skipped along with all their words.
                        if (group == null)
                        {
                          continue;
                        }

                        XmlNodeList xmlNodeListMagicWords = xmlNodeGroup.SelectNodes(Strings.MagicWord);

                        if (xmlNodeListMagicWords != null)
                        {
                          foreach (XmlNode xmlNodeMagicWord in xmlNodeListMagicWords)
                          {
                            MagicWordClass magicWord = new MagicWordClass
                            {
                              Group = group,
                              Optional = Convert.ToBoolean(xmlNodeMagicWord.Attributes?[Strings.Optional]?.InnerText),
                              Word = xmlNodeMagicWord.SelectSingleNode(Strings.Word)?.InnerText,
                              ValueType = Convert.ToUInt32(xmlNodeMagicWord.SelectSingleNode(Strings.Values)?.Attributes?[Strings.Type]?.InnerText),
                              Default = xmlNodeMagicWord.SelectSingleNode(Strings.Values)?.Attributes?[Strings.Default]?.InnerText,
                            };

                            // A word with no Values element gets no values, so under the check
                            // below it is kept only when its type is neither 1 nor 2.
                            XmlNode xmlNodeValues = xmlNodeMagicWord.SelectSingleNode(Strings.Values);

                            if (xmlNodeValues != null)
                            {
                              switch (magicWord.ValueType)
                              {
                                // Range
                                case 1:
                                  magicWord.Values.Add((Convert.ToDouble(xmlNodeValues.SelectSingleNode($@"{Strings.Value}[@{Strings.Id}=""{Strings.Min}""]")?.InnerText, CultureInfo.InvariantCulture), Strings.Min));
                                  magicWord.Values.Add((Convert.ToDouble(xmlNodeValues.SelectSingleNode($@"{Strings.Value}[@{Strings.Id}=""{Strings.Max}""]")?.InnerText, CultureInfo.InvariantCulture), Strings.Max));
                                  break;
                                // Literallist
                                case 2:
                                  // The invariant culture makes "0.5" parse the same on any system
                                  // locale. Text that is not a number throws and ends the whole
                                  // load.
                                  XmlNodeList xmlNodeListValuesValueXmlNodes = xmlNodeValues.SelectNodes(Strings.Value);

                                  if (xmlNodeListValuesValueXmlNodes != null)
                                  {
                                    foreach (XmlNode xmlNodeValue in xmlNodeListValuesValueXmlNodes)
                                    {
                                      magicWord.Values.Add((Convert.ToDouble(xmlNodeValue.InnerText, CultureInfo.InvariantCulture), xmlNodeValue.Attributes?[Strings.Id]?.InnerText));
                                    }
                                  }
                                  break;
                              }
                            }

                            // A word is kept only when its values match its type: type 1 needs
                            // both Min and Max, type 2 needs at least one listed value, and type 3
                            // needs none. Words of any other type are always kept.
                            // Convert.ToUInt32 turns a missing Type into 0, so such a word is kept
                            // with no values.
                            if ((magicWord.ValueType != 1 || magicWord.Values.Count == 2) &&
                                (magicWord.ValueType != 2 || magicWord.Values.Count > 0) &&
                                (magicWord.ValueType != 3 || magicWord.Values.Count == 0))
                            {
                              magicWords.Add(magicWord);
                            }
                          }
                        }
                      }
                    }
                  }
                }

                // Reached once parsing finishes. It reports success even when no group or word was
                // found.
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {Resources.Successful}"));
                this.GetMagicWordsGlowState = GlowState.OK;
              }
              catch (Exception exc)
              {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {exc.Message}", EnumMessageType.Error));
                this.GetMagicWordsGlowState = GlowState.Error;
              }
            }
            else
            {
              await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {Resources.NoData}", EnumMessageType.Error));
              this.GetMagicWordsGlowState = GlowState.Error;
            }
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetMagicWordsGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {Resources.Timeout}", EnumMessageType.Error));
          this.GetMagicWordsGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetMagicWords: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetMagicWordsGlowState = GlowState.Error;
      }

      // Assigned on every path, so on any failure the list is replaced by an empty one, or by the
      // words read before the exception.
      this.MagicWords = magicWords;
    }

    /// <summary>
    /// All ten values default to off or null. These defaults are what a failed read hands to both
    /// the backup and the bound properties.
    /// </summary>
    private async Task GetDatagramsTask()
    {
      bool comingTextChecked = false;
      string comingText = null;
      bool goingTextChecked = false;
      string goingText = null;
      bool startTextChecked = false;
      string startText = null;
      bool heartbeatTextChecked = false;
      string heartbeatText = null;
      bool stopTextChecked = false;
      string stopText = null;

      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.GetDatagrams);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            // A null reply with an OK flag reports nothing and lights no glow state, and the
            // fields below are still cleared.
            if (appResult.ResultData != null)
            {
              try
              {
                using (MemoryStream memoryStream = new MemoryStream(appResult.ResultData))
                {
                  // Whitespace is kept so that spaces and line breaks inside a template reach the
                  // editor unchanged.
                  XmlDocument configurationDocument = new XmlDocument { PreserveWhitespace = true };
                  configurationDocument.Load(memoryStream);

                  XmlNode xmlNode;

                  // Each template is read on its own. A missing element leaves that template null
                  // and off, while the other templates are still read.
                  if ((xmlNode = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Datagrams}/{Strings.ComingText}")) != null)
                  {
                    // A missing or unreadable "On" attribute leaves the flag false.
                    bool.TryParse(xmlNode.Attributes?[Strings.On]?.Value, out comingTextChecked);
                    // InnerText joins all text under the element, including whitespace kept by
                    // PreserveWhitespace, so a template that spans lines reaches the editor
                    // unchanged.
                    comingText = xmlNode.InnerText;
                    // A template flagged as on but with empty text is shown as off. The backup
                    // below stores the same adjusted flag, so this alone does not count as an
                    // unsaved change.
                    comingTextChecked &= !string.IsNullOrEmpty(comingText);
                  }

                  if ((xmlNode = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Datagrams}/{Strings.GoingText}")) != null)
                  {
                    bool.TryParse(xmlNode.Attributes?[Strings.On]?.Value, out goingTextChecked);
                    goingText = xmlNode.InnerText;
                    goingTextChecked &= !string.IsNullOrEmpty(goingText);
                  }

                  if ((xmlNode = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Datagrams}/{Strings.StartText}")) != null)
                  {
                    bool.TryParse(xmlNode.Attributes?[Strings.On]?.Value, out startTextChecked);
                    startText = xmlNode.InnerText;
                    startTextChecked &= !string.IsNullOrEmpty(startText);
                  }

                  if ((xmlNode = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Datagrams}/{Strings.HeartbeatText}")) != null)
                  {
                    bool.TryParse(xmlNode.Attributes?[Strings.On]?.Value, out heartbeatTextChecked);
                    heartbeatText = xmlNode.InnerText;
                    heartbeatTextChecked &= !string.IsNullOrEmpty(heartbeatText);
                  }

                  if ((xmlNode = configurationDocument.SelectSingleNode($@"{Strings.TagBlowerConfiguration}/{Strings.Datagrams}/{Strings.StopText}")) != null)
                  {
                    bool.TryParse(xmlNode.Attributes?[Strings.On]?.Value, out stopTextChecked);
                    stopText = xmlNode.InnerText;
                    stopTextChecked &= !string.IsNullOrEmpty(stopText);
                  }
                }

                // Reported as success even if none of the five elements was found.
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetDatagrams: {Resources.Successful}"));
                this.GetDatagramsGlowState = GlowState.OK;
              }
              catch (Exception exc)
              {
                await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetDatagrams: {exc.Message}", EnumMessageType.Error));
                this.GetDatagramsGlowState = GlowState.Error;
              }
            }
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetDatagrams: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.GetDatagramsGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetDatagrams: {Resources.Timeout}", EnumMessageType.Error));
          this.GetDatagramsGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: GetDatagrams: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.GetDatagramsGlowState = GlowState.Error;
      }

      // The backup is the baseline that OnDeactivateByIndexTask compares against to detect unsaved
      // edits. It is filled before the bound properties so that both hold the same values once
      // loading ends. On failure both are reset to empty or off, so a failed read never shows as a
      // pending change.
      Backup.ComingText = comingText;
      Backup.ComingTextChecked = comingTextChecked;
      Backup.GoingText = goingText;
      Backup.GoingTextChecked = goingTextChecked;
      Backup.StartText = startText;
      Backup.StartTextChecked = startTextChecked;
      Backup.HeartbeatText = heartbeatText;
      Backup.HeartbeatTextChecked = heartbeatTextChecked;
      Backup.StopText = stopText;
      Backup.StopTextChecked = stopTextChecked;

      this.ComingTextChecked = comingTextChecked;
      this.ComingText = comingText;
      this.GoingTextChecked = goingTextChecked;
      this.GoingText = goingText;
      this.StartTextChecked = startTextChecked;
      this.StartText = startText;
      this.HeartbeatTextChecked = heartbeatTextChecked;
      this.HeartbeatText = heartbeatText;
      this.StopTextChecked = stopTextChecked;
      this.StopText = stopText;
    }

    /// <summary>
    /// Writes the five templates in the fixed order Coming, Going, Start, Heartbeat, Stop, each as
    /// an element with an On attribute and the template as its text. The XmlWriter escapes
    /// characters such as &lt; and &amp; in the text.
    /// </summary>
    private async Task SetDatagramsTask()
    {
      byte[] data;

      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (XmlWriter xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
        {
          await xmlWriter.WriteStartElementAsync(null, Strings.TagBlowerConfiguration, null);
          await xmlWriter.WriteStartElementAsync(null, Strings.Datagrams, null);
          await xmlWriter.WriteStartElementAsync(null, Strings.ComingText, null);
          // bool.ToString writes "True"/"False", which bool.TryParse accepts when the value is
          // read back.
          await xmlWriter.WriteAttributeStringAsync(null, Strings.On, null, this._comingTextChecked.ToString());
          // Null templates are written as empty elements, and GetDatagramsTask reads these back as
          // empty strings. After such a round trip a template that was null compares as changed
          // against the backup.
          await xmlWriter.WriteStringAsync(this._comingText ?? string.Empty);
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.ComingText
          await xmlWriter.WriteStartElementAsync(null, Strings.GoingText, null);
          await xmlWriter.WriteAttributeStringAsync(null, Strings.On, null, this._goingTextChecked.ToString());
          await xmlWriter.WriteStringAsync(this._goingText ?? string.Empty);
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.GoingText
          await xmlWriter.WriteStartElementAsync(null, Strings.StartText, null);
          await xmlWriter.WriteAttributeStringAsync(null, Strings.On, null, this._startTextChecked.ToString());
          await xmlWriter.WriteStringAsync(this._startText ?? string.Empty);
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.StartText
          await xmlWriter.WriteStartElementAsync(null, Strings.HeartbeatText, null);
          await xmlWriter.WriteAttributeStringAsync(null, Strings.On, null, this._heartbeatTextChecked.ToString());
          await xmlWriter.WriteStringAsync(this._heartbeatText ?? string.Empty);
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.HeartbeatText
          await xmlWriter.WriteStartElementAsync(null, Strings.StopText, null);
          await xmlWriter.WriteAttributeStringAsync(null, Strings.On, null, this._stopTextChecked.ToString());
          await xmlWriter.WriteStringAsync(this._stopText ?? string.Empty);
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.StopText
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.Datagrams
          await xmlWriter.WriteEndElementAsync();                                                   // Strings.TagBlowerConfiguration
          // Every element has already been closed, so this only ends the document.
          await xmlWriter.WriteEndDocumentAsync();
          await xmlWriter.FlushAsync();
        }

        await memoryStream.FlushAsync();

        data = memoryStream.ToArray();
      }

      // The backing fields are read at the time of this call. An edit made while the request is in
      // flight is not sent, and after a successful write it is not reflected in the backup.
      ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TagBlowerTask(ReaderFunctions.EnumTagBlower.SetDatagrams, data);

      if (appResult.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.NO_ERROR)
      {
        if (!appResult.Timeout)
        {
          if (appResult.ResultFlag == tResultFlag.OK)
          {
            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetDatagrams: {Resources.Successful}"));
            this.SetDatagramsGlowState = GlowState.OK;

            // The baseline moves only after the reader has accepted the write. A failed save
            // therefore still counts as unsaved when the user leaves the tab.
            Backup.ComingText = this._comingText;
            Backup.ComingTextChecked = this._comingTextChecked;
            Backup.GoingText = this._goingText;
            Backup.GoingTextChecked = this._goingTextChecked;
            Backup.StartText = this._startText;
            Backup.StartTextChecked = this._startTextChecked;
            Backup.HeartbeatText = this._heartbeatText;
            Backup.HeartbeatTextChecked = this._heartbeatTextChecked;
            Backup.StopText = this._stopText;
            Backup.StopTextChecked = this._stopTextChecked;
          }
          else
          {
            string message = null;

            if (appResult.ResultData?.Length > 0)
            {
              message = $": {Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0')}";
            }

            await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetDatagrams: {TranslateResultFlag.Translate(appResult.ResultFlag)}{message}", EnumMessageType.Error));
            this.SetDatagramsGlowState = GlowState.Error;
          }
        }
        else
        {
          await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetDatagrams: {Resources.Timeout}", EnumMessageType.Error));
          this.SetDatagramsGlowState = GlowState.Error;
        }
      }
      else
      {
        await this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: SetDatagrams: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
        this.SetDatagramsGlowState = GlowState.Error;
      }
    }

    #endregion

    #region Listener

    #region Public Properties

    /// <summary>
    /// Caliburn.Micro uses this guard to disable Start while a listener task is running.
    /// </summary>
    public bool CanStartListener => !this._taskBusy;

    #endregion

    #region Public Methods

    public async void StartListener()
    {
      // TaskBusy is raised before the work starts, which disables Start and enables Stop. It is
      // cleared only after RunListener returns, and the tab-leave wait depends on that.
      this.TaskBusy = true;
      // Raised before the task starts, so a cancel left over from a previous run cannot end the
      // new loop at once.
      this.TaskCancelled = false;

      // Task.Run keeps the blocking socket work off the calling thread. Awaiting it returns to the
      // caller's context, where TaskBusy is cleared.
      await Task.Run(() =>
      {
        this.StartListenerGlowState = GlowState.OK;

        // This runs on the pool thread and the returned task is not awaited, so the status message
        // is published on that thread.
        this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: {Resources.Listener}: {Resources.Start}"));

        this.RunListener();

        // StopListenerGlowState lights when RunListener returns, whether it stopped by cancel, by
        // disconnect or by a socket error.
        this.StopListenerGlowState = GlowState.OK; // shows that task cancel finished

        this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: {Resources.Listener}: {Resources.Stop}"));
      });

      this.TaskBusy = false;
    }

    /// <summary>
    /// Stop stays disabled once a cancel is pending, until the loop ends and TaskBusy drops.
    /// </summary>
    public bool CanStopListener => this._taskBusy && !this._taskCancelled;

    /// <summary>
    /// This only raises the cancel flag. The loop notices it within about one poll interval, and
    /// the Stop glow lights once RunListener returns.
    /// </summary>
    public void StopListener()
    {
      this.TaskCancelled = true;
    }

    /// <summary>
    /// Empties only the shown messages. A running connection keeps inserting new reads afterwards.
    /// </summary>
    public void ClearListener()
    {
      this.ListenerData.Clear();
      this.ClearListenerGlowState = GlowState.OK;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Blocking method, run on a pool thread by StartListener. It returns when the cancel flag is
    /// seen, when the peer closes the connection, or after a socket exception has been reported.
    /// </summary>
    private void RunListener()
    {
      // The connection tab keeps the address as typed, with any port; its address part is used.
      IPAddress ipAddress = IPEndPoint.Parse(this._applicationSettings.IPAddr).Address;

      // The using block disposes the socket on every exit, including after the Close in the loop.
      using (Socket socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
      {
        try
        {
          // Connects to the port currently shown in the UI, which may differ from what the reader
          // has stored if SetPort has not been run.
          socket.Connect(ipAddress, this._port);

          while (socket.Connected && !this._taskCancelled)
          {
            // Waits up to 100 000 µs (0.1 s) per pass, so a cancel request is noticed within about
            // that time.
            if (socket.Poll(100_000, SelectMode.SelectRead))
            {
              // A socket that is readable with nothing available means the peer has closed the
              // connection. Closing it here ends the loop through socket.Connected.
              if (socket.Available > 0)
              {
                // The buffer is sized to the bytes available at that moment. Data arriving later
                // is picked up by a later pass as a separate entry.
                byte[] buffer = new byte[socket.Available];
                socket.Receive(buffer);
                // Newest message first. Each read becomes one entry, so a message split across
                // reads, or several messages read together, shows up that way.
                this.ListenerData.Insert(0, Encoding.ASCII.GetString(buffer));
              }
              else
              {
                socket.Close();
              }
            }
          }
        }
        catch (Exception exc)
        {
          // A refused connection, a reset or any other socket error is reported once here.
          // StartListener then still lights the stop glow and clears TaskBusy.
          this._eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{this.Name}: Socket: {exc.Message}", EnumMessageType.Error));
        }
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The glow properties raise change notifications through Set, so the view's glow indicators
    /// update when an operation assigns them.
    /// </summary>
    public GlowState GetPortGlowState
    {
      get => this._getPortGlowState;
      set => this.Set(ref this._getPortGlowState, value);
    }

    public GlowState SetPortGlowState
    {
      get => this._setPortGlowState;
      set => this.Set(ref this._setPortGlowState, value);
    }

    public GlowState GetMagicWordsGlowState
    {
      get => this._getMagicWordsGlowState;
      set => this.Set(ref this._getMagicWordsGlowState, value);
    }

    public GlowState GetDatagramsGlowState
    {
      get => this._getDatagramsGlowState;
      set => this.Set(ref this._getDatagramsGlowState, value);
    }

    public GlowState SetDatagramsGlowState
    {
      get => this._setDatagramsGlowState;
      set => this.Set(ref this._setDatagramsGlowState, value);
    }

    public GlowState StartListenerGlowState
    {
      get => this._startListenerGlowState;
      set => this.Set(ref this._startListenerGlowState, value);
    }

    public GlowState StopListenerGlowState
    {
      get => this._stopListenerGlowState;
      set => this.Set(ref this._stopListenerGlowState, value);
    }

    public GlowState ClearListenerGlowState
    {
      get => this._clearListenerGlowState;
      set => this.Set(ref this._clearListenerGlowState, value);
    }

    #endregion

    #endregion

    #region AppClass overrides

    public override Task DoAfterStart()
    {
      // -1 means no tab has been chosen since the last stop. Setting the index to 0 loads the
      // General tab through the setter. Otherwise the current tab is reloaded in the background.
      if (this._selectedIndex == -1)
      {
        this.SelectedIndex = 0;
      }
      else
      {
        // The reload runs on a pool thread and is not awaited, so DoAfterStart returns before the
        // reads finish.
        Task.Run(() => this.OnActivateByIndexTask(this._selectedIndex));
      }

      // The base start step runs after the tab load has begun, not after it has finished.
      return base.DoAfterStart();
    }

    public override Task DoAfterStop()
    {
      // Resetting to -1 closes the current tab through the setter, which may prompt to save or
      // stop the listener. The next start then begins on the General tab.
      this.SelectedIndex = -1;

      // The base stop step runs only once the setter has returned. Because the close work starts
      // unawaited, a pending save prompt may still be open at this point.
      return base.DoAfterStop();
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Starting at -1 makes the first DoAfterStart or DoOnActivate select index 0 through the
    /// setter.
    /// </summary>
    private int _selectedIndex = -1;

    /// <summary>
    /// Used until GetPortTask reads the reader's value.
    /// </summary>
    private ushort _port = 14007;

    #endregion

    #region AppClass overrides

    /// <summary>
    /// Unsaved templates are prompted for and a running listener is stopped before the module
    /// stops.
    /// </summary>
    public override async Task DoBeforeStop()
    {
      // The index stays as it is, so a later start or activation reloads the same tab.
      await this.OnDeactivateByIndexTask(this._selectedIndex);
    }

    /// <summary>
    /// Unlike DoAfterStart, this path awaits the reload on the calling context. It also does
    /// nothing while the module is not alive.
    /// </summary>
    public override async Task DoOnActivate()
    {
      // When the module is not alive, activation loads nothing, and the tab is loaded later by
      // DoAfterStart.
      if (this.IsAlive == true)
      {
        if (this._selectedIndex == -1)
        {
          this.SelectedIndex = 0;
        }
        else
        {
          await this.OnActivateByIndexTask(this._selectedIndex);
        }
      }
    }

    public override async Task DoOnDeactivate()
    {
      // Runs the close step for the current tab without changing the index, so the next
      // DoOnActivate reloads that same tab.
      await this.OnDeactivateByIndexTask(this._selectedIndex);
    }

    #endregion
  }
}
