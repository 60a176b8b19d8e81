/*
 * A tab view model that reads a list of QueryXY entries from the reader, lets the user add, edit,
 * delete and reorder them, writes them back and saves or loads them as XML. All of these paths
 * share the bound QueryXYs collection and the selected entry _queryXY. Reads go through
 * GetQueryXYTask, which rebuilds the collection from the reader's raw byte values. SetQueryXY
 * turns the collection back into raw entries, in list order, and after a successful write also
 * saves the active parameter set. Each button has its own glow state showing its last outcome.
 * Local edits and loads set the Set button to Hint until the list is written.
 */
namespace ReaderStartV3.ViewModels
{
  using global::Caliburn.Micro;
  using static Glow.State;
  using MahApps.Metro.Controls.Dialogs;
  using Microsoft.Win32;
  using ReaderFunctionsClass;
  using ReaderHelperClass;
  using ReaderStartV3.Caliburn;
  using ReaderStartV3.Classes;
  using ReaderStartV3.Enums;
  using ReaderStartV3.Helper;
  using ReaderStartV3.Interfaces;
  using ReaderStartV3.Properties;
  using RRU4DotNet;
  using RRU4DotNetEventHandlerClass;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Xml;
  using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

  /// <summary>
  /// Exported through MEF under the base type TabViewModelClass, so any import of that type, such
  /// as a collection of tabs, picks up this instance.
  /// </summary>
  [Export(typeof(TabViewModelClass))]
  internal class TabGen2V3ViewModel : TabViewModelClass
  {
    private readonly global::Caliburn.Micro.IEventAggregator eventAggregator;
    private readonly IDialogManager dialogManager;

    /// <summary>
    /// MEF fills all three parameters from its container when it creates this view model.
    /// </summary>
    [ImportingConstructor]
    public TabGen2V3ViewModel(global::Caliburn.Micro.IEventAggregator eventAggregator, IDialogManager dialogManager, Globals.IGlobalReader globalReader)
    {
      this.eventAggregator = eventAggregator;
      // Registers this instance with the aggregator so that messages published to it are delivered
      // on the UI thread.
      this.eventAggregator.SubscribeOnUIThread(this);
      this.dialogManager = dialogManager;
      this.GlobalReader = globalReader;
    }

    public override string DisplayName => "Gen2v3";
    public override string Abbreviation => "G3";

    #region Observable properties

    /// <summary>
    /// Used here only for the reader's serial number, which becomes part of the default file name
    /// in SaveQueryXYs.
    /// </summary>
    public Globals.IGlobalReader GlobalReader { get; }

    private bool _isBusy;
    /// <summary>
    /// True while a reader call or a file operation runs. GetQueryXY, SetQueryXY, SaveQueryXYs and
    /// LoadQueryXYs set and clear it.
    /// </summary>
    public override bool IsBusy
    {
      get => this._isBusy;
      set => this.Set(ref this._isBusy, value);
    }

    /// <summary>
    /// The editable list shown in the view. Its order is the order sent to the reader by SetQueryXY
    /// and written to file by SaveQueryXYs.
    /// </summary>
    public global::Caliburn.Micro.BindableCollection<QueryXYClass> QueryXYs { get; } = new global::Caliburn.Micro.BindableCollection<QueryXYClass>();

    private QueryXYClass _queryXY;
    /// <summary>
    /// The selected entry. Set returns true only when the value actually changes. Only then are the
    /// four Can guards re-evaluated, which Caliburn.Micro uses to enable the Edit, Delete, Up and
    /// Down actions of the same names.
    /// </summary>
    public QueryXYClass QueryXY
    {
      get => this._queryXY;
      set
      {
        if (this.Set(ref this._queryXY, value))
        {
          this.NotifyOfPropertyChange(nameof(CanEditQueryXY));
          this.NotifyOfPropertyChange(nameof(CanDeleteQueryXY));
          this.NotifyOfPropertyChange(nameof(CanUpQueryXY));
          this.NotifyOfPropertyChange(nameof(CanDownQueryXY));
        }
      }
    }

    /// <summary>
    /// The glow states below each hold the last outcome of one button (OK, Error or Hint) for the
    /// view to display.
    /// </summary>
    private GlowState _getQueryXYGlowState;
    public GlowState GetQueryXYGlowState
    {
      get => this._getQueryXYGlowState;
      set => this.Set(ref this._getQueryXYGlowState, value);
    }

    private GlowState _setQueryXYGlowState;
    public GlowState SetQueryXYGlowState
    {
      get => this._setQueryXYGlowState;
      set => this.Set(ref this._setQueryXYGlowState, value);
    }

    private GlowState _addQueryXYGlowState;
    public GlowState AddQueryXYGlowState
    {
      get => this._addQueryXYGlowState;
      set => this.Set(ref this._addQueryXYGlowState, value);
    }

    private GlowState _editQueryXYGlowState;
    public GlowState EditQueryXYGlowState
    {
      get => this._editQueryXYGlowState;
      set => this.Set(ref this._editQueryXYGlowState, value);
    }

    private GlowState _deleteQueryXYGlowState;
    public GlowState DeleteQueryXYGlowState
    {
      get => this._deleteQueryXYGlowState;
      set => this.Set(ref this._deleteQueryXYGlowState, value);
    }

    private GlowState _upQueryXYGlowState;
    public GlowState UpQueryXYGlowState
    {
      get => this._upQueryXYGlowState;
      set => this.Set(ref this._upQueryXYGlowState, value);
    }

    private GlowState _downQueryXYGlowState;
    public GlowState DownQueryXYGlowState
    {
      get => this._downQueryXYGlowState;
      set => this.Set(ref this._downQueryXYGlowState, value);
    }

    private GlowState _saveQueryXYsGlowState;
    public GlowState SaveQueryXYsGlowState
    {
      get => this._saveQueryXYsGlowState;
      set => this.Set(ref this._saveQueryXYsGlowState, value);
    }

    private GlowState _loadQueryXYsGlowState;
    public GlowState LoadQueryXYsGlowState
    {
      get => this._loadQueryXYsGlowState;
      set => this.Set(ref this._loadQueryXYsGlowState, value);
    }

    #endregion

    #region Button Get QueryXY

    /// <summary>
    /// async void so it can be bound directly as a UI action. IsBusy covers the whole read.
    /// </summary>
    public async void GetQueryXY()
    {
      this.IsBusy = true;

      await this.GetQueryXYTask();

      this.IsBusy = false;
    }

    /// <summary>
    /// Shared by the Get button and by OnActivateAsync. On every failure path the list stays empty,
    /// because it is cleared before the reader is asked.
    /// </summary>
    private async Task GetQueryXYTask()
    {
      // Turns off per-item change notifications while the list is rebuilt. The Refresh at the end
      // sends one reset to the view instead.
      this.QueryXYs.IsNotifying = false;
      this.QueryXYs.Clear();

      var result = await ReaderFunctions.GetQueryXYTask();

      // Success takes three checks in turn: the call must succeed, it must not time out, and the
      // reader's own result flag must be success. Each failure sets Error and publishes a message
      // with its own translated text.
      if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
      {
        if (!result.Timeout)
        {
          if (result.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
          {
            // Each raw byte code is looked up in its table of known values. A code with no match
            // becomes the matching Unknown entry, so the row still appears instead of being
            // dropped. The mask bytes are joined as two-digit uppercase hex: bytes 0x0A and 0xFF
            // give "0AFF", and a null mask gives an empty string.
            foreach (var queryXY in result.ResultData.QueryXY)
            {
              this.QueryXYs.Add(new QueryXYClass
              {
                Action = QueryXYActionClass.All.FirstOrDefault(c => c.Value == queryXY.ubAction) ?? QueryXYActionClass.ActionUnknown,
                SelType = QueryXYSelTypeClass.All.FirstOrDefault(c => c.Value == queryXY.ubSelType) ?? QueryXYSelTypeClass.SelTypeUnknown,
                FastMask = queryXY.uwFastMask,
                Flx = queryXY.bFlx,
                FlxComp = QueryXYFlxCompClass.All.FirstOrDefault(c => c.Value == queryXY.ubFlxComp) ?? QueryXYFlxCompClass.FlxCompUnknown,
                FlxMemBank = QueryXYFlxMemBankClass.All.FirstOrDefault(c => c.Value == queryXY.ubFlxMemBank) ?? QueryXYFlxMemBankClass.FlxMemBankUnknown,
                FlxPointer = queryXY.udwFlxPointer,
                FlxLength = queryXY.ubFlxLength,
                FlxMask = string.Join(null, queryXY.rgubFlxMask?.Select(c => c.ToString("X2")) ?? Array.Empty<string>()),
                FlxTruncate = queryXY.bFlxTruncate,
                AckData = QueryXYAckDataClass.All.FirstOrDefault(c => c.Value == queryXY.ubAckData) ?? QueryXYAckDataClass.AckDataUnknown
              });
            }

            this.GetQueryXYGlowState = GlowState.OK;

            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetQueryXY: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Info));
          }
          else
          {
            this.GetQueryXYGlowState = GlowState.Error;

            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetQueryXY: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
          }
        }
        else
        {
          this.GetQueryXYGlowState = GlowState.Error;

          await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetQueryXY: {Resources.Timeout}", EnumMessageType.Error));
        }
      }
      else
      {
        this.GetQueryXYGlowState = GlowState.Error;

        await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetQueryXY: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
      }

      // Runs on every path, failures included, so the view always ends up showing the rebuilt or
      // emptied list.
      this.QueryXYs.IsNotifying = true;
      this.QueryXYs.Refresh();
    }

    #endregion

    #region Button Set QueryXY

    /// <summary>
    /// Converts every row in its current order, so Up and Down directly change the order the reader
    /// receives. The FlxMask hex text is turned back into bytes by ReaderHelper.HexToByteList.
    /// Unknown lookup entries are sent with whatever Value they hold.
    /// </summary>
    public async void SetQueryXY()
    {
      this.IsBusy = true;

      var list = new List<tQueryXY>();
      list.AddRange(this.QueryXYs.Select(queryXY => new tQueryXY
      {
        ubAction = queryXY.Action.Value,
        ubSelType = queryXY.SelType.Value,
        uwFastMask = queryXY.FastMask,
        bFlx = queryXY.Flx,
        ubFlxComp = queryXY.FlxComp.Value,
        ubFlxMemBank = queryXY.FlxMemBank.Value,
        udwFlxPointer = queryXY.FlxPointer,
        ubFlxLength = queryXY.FlxLength,
        rgubFlxMask = ReaderHelper.HexToByteList(queryXY.FlxMask).ToArray(),
        bFlxTruncate = queryXY.FlxTruncate,
        ubAckData = queryXY.AckData.Value
      }));

      var result = await ReaderFunctions.SetQueryXYTask(list.ToArray());

      if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
      {
        if (!result.Timeout)
        {
          if (result.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
          {
            this.SetQueryXYGlowState = GlowState.OK;

            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetQueryXY: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Info));

            // The parameter set is saved only after the write succeeded. Its result only publishes
            // a status message. SetQueryXYGlowState stays OK even when the save fails.
            var result2 = await ReaderFunctions.SaveActiveParameterSetTask();

            if (result2.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
              if (!result2.Timeout)
              {
                if (result2.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
                {
                  await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateResultFlag.Translate(result2.ResultData.ResultFlag)}", EnumMessageType.Info));
                }
                else
                {
                  await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateResultFlag.Translate(result2.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
              }
              else
              {
                await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {Resources.Timeout}", EnumMessageType.Error));
              }
            }
            else
            {
              await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SaveActiveParameterSet: {TranslateReaderErrorCode.Translate(result2.ReaderErrorCode)}", EnumMessageType.Error));
            }
          }
          else
          {
            // A failed write sets Error and skips the parameter-set save entirely.
            this.SetQueryXYGlowState = GlowState.Error;

            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetQueryXY: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
          }
        }
        else
        {
          this.SetQueryXYGlowState = GlowState.Error;

          await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetQueryXY: {Resources.Timeout}", EnumMessageType.Error));
        }
      }
      else
      {
        this.SetQueryXYGlowState = GlowState.Error;

        await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetQueryXY: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
      }

      // Cleared after both the write and any save have finished.
      this.IsBusy = false;
    }

    #endregion

    #region QueryXYs

    /// <summary>
    /// The dialog edits a fresh instance. The instance is added and selected only when the dialog
    /// returns true, so a null or false result (cancel) leaves the list unchanged.
    /// </summary>
    public async void AddQueryXY()
    {
      var queryXY = new QueryXYClass();

      var vm = new WindowQueryXYAddEditDeleteViewModel(queryXY, EnumAddEditDelete.Add);

      var result = await this.dialogManager.ShowDialogAsync(vm);
      if (result == true)
      {
        this.QueryXYs.Add(queryXY);

        this.QueryXY = queryXY;

        // Hint marks the list as changed locally and not yet written to the reader; Add,
        // Edit, Delete and Load all set it.
        this.SetQueryXYGlowState = GlowState.Hint;
      }
    }

    /// <summary>
    /// The view only enables EditQueryXY when something is selected, so the method body can
    /// dereference _queryXY without a check.
    /// </summary>
    public bool CanEditQueryXY => this._queryXY != null;
    /// <summary>
    /// The dialog works on a field-by-field copy, so cancelling leaves the selected row untouched.
    /// On confirm, the values are copied back onto the same instance, so the row keeps its position
    /// in the list and stays selected.
    /// </summary>
    public async void EditQueryXY()
    {
      var queryXY = new QueryXYClass
      {
        Action = this._queryXY.Action,
        SelType = this._queryXY.SelType,
        FastMask = this._queryXY.FastMask,
        Flx = this._queryXY.Flx,
        FlxComp = this._queryXY.FlxComp,
        FlxMemBank = this._queryXY.FlxMemBank,
        FlxPointer = this._queryXY.FlxPointer,
        FlxLength = this._queryXY.FlxLength,
        FlxMask = this._queryXY.FlxMask,
        FlxTruncate = this._queryXY.FlxTruncate,
        AckData = this._queryXY.AckData
      };

      var vm = new WindowQueryXYAddEditDeleteViewModel(queryXY, EnumAddEditDelete.Edit);

      var result = await this.dialogManager.ShowDialogAsync(vm);
      if (result == true)
      {
        this._queryXY.Action = queryXY.Action;
        this._queryXY.SelType = queryXY.SelType;
        this._queryXY.FastMask = queryXY.FastMask;
        this._queryXY.Flx = queryXY.Flx;
        this._queryXY.FlxComp = queryXY.FlxComp;
        this._queryXY.FlxMemBank = queryXY.FlxMemBank;
        this._queryXY.FlxPointer = queryXY.FlxPointer;
        this._queryXY.FlxLength = queryXY.FlxLength;
        this._queryXY.FlxMask = queryXY.FlxMask;
        this._queryXY.FlxTruncate = queryXY.FlxTruncate;
        this._queryXY.AckData = queryXY.AckData;

        this.SetQueryXYGlowState = GlowState.Hint;
      }
    }

    /// <summary>
    /// Same guard as Edit: DeleteQueryXY relies on a selected row.
    /// </summary>
    public bool CanDeleteQueryXY => this._queryXY != null;
    /// <summary>
    /// Unlike Edit, the dialog receives the selected instance itself, only to show it for
    /// confirmation. Removing it and clearing the selection then disables Edit, Delete, Up and Down
    /// through the QueryXY setter.
    /// </summary>
    public async void DeleteQueryXY()
    {
      var vm = new WindowQueryXYAddEditDeleteViewModel(this._queryXY, EnumAddEditDelete.Delete);

      var result = await this.dialogManager.ShowDialogAsync(vm);
      if (result == true)
      {
        this.QueryXYs.Remove(this._queryXY);

        this.QueryXY = null;

        this.SetQueryXYGlowState = GlowState.Hint;
      }
    }

    /// <summary>
    /// Example with three rows: selecting index 0 gives false here, while CanDownQueryXY gives
    /// true. IndexOf compares entries by equality, so with duplicate entries the first match
    /// counts.
    /// </summary>
    public bool CanUpQueryXY => this._queryXY != null && this.QueryXYs.IndexOf(this._queryXY) > 0;
    /// <summary>
    /// Move keeps the same object selected, so the QueryXY setter never fires. The two guards
    /// therefore have to be re-raised by hand, or the buttons would show the state from the old
    /// position.
    /// </summary>
    public void UpQueryXY()
    {
      if (this._queryXY != null)
      {
        var idx = this.QueryXYs.IndexOf(this._queryXY);
        if (idx > 0)
        {
          this.QueryXYs.Move(idx, idx - 1);
          this.NotifyOfPropertyChange(nameof(this.CanUpQueryXY));
          this.NotifyOfPropertyChange(nameof(this.CanDownQueryXY));
        }
      }
    }

    /// <summary>
    /// Example with three rows: index 2 is Count - 1, so moving down is disabled for the last row.
    /// </summary>
    public bool CanDownQueryXY => this._queryXY != null && this.QueryXYs.IndexOf(this._queryXY) < this.QueryXYs.Count - 1;
    /// <summary>
    /// Mirror of UpQueryXY. For a row at index 1 of three, Move(1, 2) makes it the last row, and
    /// the re-raised guards then disable Down.
    /// </summary>
    public void DownQueryXY()
    {
      if (this._queryXY != null)
      {
        var idx = this.QueryXYs.IndexOf(this._queryXY);
        if (idx < this.QueryXYs.Count - 1)
        {
          this.QueryXYs.Move(idx, idx + 1);
          this.NotifyOfPropertyChange(nameof(this.CanUpQueryXY));
          this.NotifyOfPropertyChange(nameof(this.CanDownQueryXY));
        }
      }
    }

    #endregion

    #region Save / load

    /// <summary>
    /// The suggested name is the serial number, or "Reader" when the serial is blank, followed by
    /// "_QueryXY". For example, no serial gives "Reader_QueryXY". Characters that
    /// ReplaceInvalidChars rejects are replaced with '_'.
    /// </summary>
    public async void SaveQueryXYs()
    {
      var fileName = $"{(string.IsNullOrWhiteSpace(this.GlobalReader.SerialNumber) ? "Reader" : this.GlobalReader.SerialNumber)}_QueryXY"
       .ReplaceInvalidChars('_');

      var dialog = new SaveFileDialog
      {
        FileName = fileName,
        Filter = "QueryXY|*.xml"
      };

      // ShowDialog returns a nullable bool. Only true means the user picked a file, so cancelling
      // writes nothing and leaves IsBusy untouched.
      var result = dialog.ShowDialog(Application.Current.MainWindow);
      if (result == true)
      {
        this.IsBusy = true;

        try
        {
          // The async writer methods only work when the writer settings allow asynchronous use.
          // Otherwise they throw, and the catch below reports the error.
          using (var xmlWriter = XmlWriter.Create(dialog.FileName, App.XmlWriterSettingsUser))
          {
            // Layout: a QueryXYs root with one QueryXY element per row. Lookup fields are written
            // as their numeric Value, booleans as 1 or 0, and FlxMask as hex text with a Format
            // attribute. LoadQueryXYs reads the same element names.
            await xmlWriter.WriteStartElementAsync(null, "QueryXYs", null);

            foreach (var queryXY in this.QueryXYs)
            {
              await xmlWriter.WriteStartElementAsync(null, "QueryXY", null);
              await xmlWriter.WriteElementStringAsync(null, "Action", null, queryXY.Action.Value.ToString());
              await xmlWriter.WriteElementStringAsync(null, "SelType", null, queryXY.SelType.Value.ToString());
              await xmlWriter.WriteElementStringAsync(null, "FastMask", null, queryXY.FastMask.ToString());
              await xmlWriter.WriteElementStringAsync(null, "Flx", null, (queryXY.Flx ? 1 : 0).ToString());
              await xmlWriter.WriteElementStringAsync(null, "FlxComp", null, queryXY.FlxComp.Value.ToString());
              await xmlWriter.WriteElementStringAsync(null, "FlxMemBank", null, queryXY.FlxMemBank.Value.ToString());
              await xmlWriter.WriteElementStringAsync(null, "FlxPointer", null, queryXY.FlxPointer.ToString());
              await xmlWriter.WriteElementStringAsync(null, "FlxLength", null, queryXY.FlxLength.ToString());
              await xmlWriter.WriteStartElementAsync(null, "FlxMask", null);
              await xmlWriter.WriteAttributeStringAsync(null, "Format", null, nameof(EnumFormat.Hex));
              // A null mask is written as an empty element, and LoadQueryXYs then leaves that
              // field at its default.
              await xmlWriter.WriteStringAsync(queryXY.FlxMask ?? string.Empty);
              await xmlWriter.WriteEndElementAsync();
              await xmlWriter.WriteElementStringAsync(null, "FlxTruncate", null, (queryXY.FlxTruncate ? 1 : 0).ToString());
              await xmlWriter.WriteElementStringAsync(null, "AckData", null, queryXY.AckData.Value.ToString());
              await xmlWriter.WriteEndElementAsync();
            }

            await xmlWriter.WriteEndElementAsync();
            await xmlWriter.FlushAsync();
          }

          await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Save}: {Resources.Successful}", EnumMessageType.Info));

          this.SaveQueryXYsGlowState = GlowState.OK;
        }
        catch (Exception ex)
        {
          this.IsBusy = false;

          await this.dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ex));

          await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));

          this.SaveQueryXYsGlowState = GlowState.Error;
        }

        this.IsBusy = false;
      }
    }

    /// <summary>
    /// The current list is cleared as soon as a file is chosen. If parsing fails partway, the rows
    /// read before the failure stay in the list.
    /// </summary>
    public async void LoadQueryXYs()
    {
      var ofd = new OpenFileDialog
      {
        Filter = "QueryXY|*.xml"
      };

      var result = ofd.ShowDialog(Application.Current.MainWindow);
      if (result == true)
      {
        this.IsBusy = true;

        this.QueryXYs.IsNotifying = false;

        this.QueryXYs.Clear();

        try
        {
          var doc = new XmlDocument();
          doc.Load(ofd.FileName);

          // This only matches when the document element is named QueryXYs. Any other root gives
          // null nodes, which leads to the NoValidFile message and leaves LoadQueryXYsGlowState
          // unchanged.
          var node = doc.SelectSingleNode("QueryXYs");
          var nodes = node?.SelectNodes("QueryXY");
          if (nodes != null)
          {
            foreach (XmlNode n in nodes)
            {
              // Every field follows the same rule. A missing or empty element leaves the value
              // that new QueryXYClass() set. Text that does not parse falls back to Unknown for
              // lookup fields and to 0 for numeric fields.
              var queryXY = new QueryXYClass();

              var nn = n.SelectSingleNode("Action");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  // Both a non-numeric text and a number outside the table give ActionUnknown, so
                  // a damaged value stays visible as Unknown rather than being skipped.
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.Action = QueryXYActionClass.All.FirstOrDefault(d => d.Value == val) ?? QueryXYActionClass.ActionUnknown;
                  }
                  else
                  {
                    queryXY.Action = QueryXYActionClass.ActionUnknown;
                  }
                }
              }

              nn = n.SelectSingleNode("SelType");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.SelType = QueryXYSelTypeClass.All.FirstOrDefault(d => d.Value == val) ?? QueryXYSelTypeClass.SelTypeUnknown;
                  }
                  else
                  {
                    queryXY.SelType = QueryXYSelTypeClass.SelTypeUnknown;
                  }
                }
              }

              nn = n.SelectSingleNode("FastMask");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  // Anything outside the range of ushort, such as "70000", fails TryParse and
                  // becomes 0.
                  queryXY.FastMask = ushort.TryParse(str, out ushort val) ? val : (ushort)0;
                }
              }

              nn = n.SelectSingleNode("Flx");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    // Any non-zero byte counts as true, so "2" gives true. Text that does not
                    // parse, such as "true", leaves the default.
                    queryXY.Flx = val > 0;
                  }
                }
              }

              nn = n.SelectSingleNode("FlxComp");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.FlxComp = QueryXYFlxCompClass.All.FirstOrDefault(d => d.Value == val) ?? QueryXYFlxCompClass.FlxCompUnknown;
                  }
                  else
                  {
                    queryXY.FlxComp = QueryXYFlxCompClass.FlxCompUnknown;
                  }
                }
              }

              nn = n.SelectSingleNode("FlxMemBank");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.FlxMemBank = QueryXYFlxMemBankClass.All.FirstOrDefault(d => d.Value == val) ?? QueryXYFlxMemBankClass.FlxMemBankUnknown;
                  }
                  else
                  {
                    queryXY.FlxMemBank = QueryXYFlxMemBankClass.FlxMemBankUnknown;
                  }
                }
              }

              nn = n.SelectSingleNode("FlxPointer");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  queryXY.FlxPointer = uint.TryParse(str, out uint val) ? val : 0;
                }
              }

              nn = n.SelectSingleNode("FlxLength");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  // A length above 255, such as "300", does not fit in a byte and becomes 0.
                  queryXY.FlxLength = byte.TryParse(str, out byte val) ? val : (byte)0;
                }
              }

              nn = n.SelectSingleNode("FlxMask");
              if (nn != null)
              {
                // The Format attribute written by SaveQueryXYs is not checked. The text is kept
                // only if it matches ReaderHelper.HexStringRegex; otherwise the mask keeps its
                // default.
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (ReaderHelper.HexStringRegex.IsMatch(str))
                  {
                    queryXY.FlxMask = str;
                  }
                }
              }

              nn = n.SelectSingleNode("FlxTruncate");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.FlxTruncate = val > 0;
                  }
                }
              }

              nn = n.SelectSingleNode("AckData");
              if (nn != null)
              {
                var str = nn.InnerText;
                if (!string.IsNullOrEmpty(str))
                {
                  if (byte.TryParse(str, out byte val))
                  {
                    queryXY.AckData = QueryXYAckDataClass.All.FirstOrDefault(d => d.Value == val) ?? QueryXYAckDataClass.AckDataUnknown;
                  }
                  else
                  {
                    queryXY.AckData = QueryXYAckDataClass.AckDataUnknown;
                  }
                }
              }

              // Rows are added in file order, so the saved order is restored exactly.
              this.QueryXYs.Add(queryXY);
            }

            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Load}: {Resources.Successful}", EnumMessageType.Info));

            this.LoadQueryXYsGlowState = GlowState.OK;
          }
          else
          {
            await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Load}: {Resources.NoValidFile}", EnumMessageType.Error));
          }
        }
        catch (Exception ex)
        {
          // IsBusy is cleared first so the error dialog is not shown under the busy state.
          // LoadQueryXYsGlowState is only set to Error on an exception, not on the NoValidFile
          // path.
          this.IsBusy = false;

          await this.dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ex));

          await this.eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));

          this.LoadQueryXYsGlowState = GlowState.Error;
        }

        // Runs on success, on an invalid file and after an exception, so the view always shows
        // whatever ended up in the list.
        this.QueryXYs.IsNotifying = true;
        this.QueryXYs.Refresh();

        this.IsBusy = false;

        // Set after every confirmed file choice, including failed loads, because the list shown
        // may now differ from what the reader holds.
        this.SetQueryXYGlowState = GlowState.Hint;
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Each activation of the tab starts a fresh read from the reader. The task is started and not
    /// awaited, so activation is not delayed. The token only stops the read if it is already
    /// cancelled before the task starts. IsBusy is not set for this read.
    /// </summary>
    protected override Task OnActivateAsync(CancellationToken cancellationToken)
    {
      _ = Task.Run(this.GetQueryXYTask, cancellationToken);

      return base.OnActivateAsync(cancellationToken);
    }

    #endregion
  }
}
