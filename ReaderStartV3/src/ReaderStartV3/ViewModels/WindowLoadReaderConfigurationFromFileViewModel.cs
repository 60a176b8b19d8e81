/*
 * Loads reader parameters from an XML file onto the connected reader, one parameter set after
 * another, and shows the progress in a Caliburn.Micro dialog. Choosing a file through Browse or
 * the Filename setter runs CheckFile. CheckFile marks one of the eight ParameterSetVisualClass
 * rows available and selected when the root element has a matching ParameterSet{n} child. Load
 * then runs LoadReaderConfigurationAsync, which remembers the active set and, for each selected
 * set, activates it, sends its child parameters and saves it, then reactivates the remembered set.
 * The running load shares the Pause and Cancel flags with the CancelLoad and CloseDialog
 * confirmations and checks them between reader calls.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Glow.State;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using Caliburn.Micro;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using static ReaderFunctionsClass.ReaderFunctions;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using MahApps.Metro.Controls;

namespace ReaderStartV3.ViewModels
{
   /// <summary>
   /// With the NonShared policy MEF creates a fresh instance for each import, so file state, flags
   /// and progress from an earlier dialog are not carried into a new one.
   /// </summary>
   [Export]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   internal class WindowLoadReaderConfigurationFromFileViewModel : DialogViewModel
   {
      /// <summary>
      /// Row state for one reader parameter set. CheckFile fills Available, Selected and Comment,
      /// the load loop drives IsBusy and Done, and the outer view model listens to its
      /// PropertyChanged while it is active.
      /// </summary>
      public class ParameterSetVisualClass : PropertyChangedBase
      {
         private bool _selected;

         private bool _available;

         private string _comment;

         private bool _isBusy;

         private bool _done;

         /// <summary>
         /// Index of the set on the reader and suffix of its XML element name: Number 3 is looked
         /// up as ParameterSet3 and passed to SetActiveParameterSetTask(3).
         /// </summary>
         public byte Number { get; }

         public bool Selected
         {
            get => _selected;
            set => Set(ref _selected, value, nameof(Selected));
         }

         public bool Available
         {
            get => _available;
            set => Set(ref _available, value, nameof(Available));
         }

         public string Comment
         {
            get => _comment;
            set => Set(ref _comment, value, nameof(Comment));
         }

         public bool IsBusy
         {
            get => _isBusy;
            set => Set(ref _isBusy, value, nameof(IsBusy));
         }

         public bool Done
         {
            get => _done;
            set => Set(ref _done, value, nameof(Done));
         }

         public ParameterSetVisualClass(byte number)
         {
            Number = number;
         }
      }

      private readonly IEventAggregator _eventAggregator;

      private readonly IDialogManager _dialogManager;

      private bool _isBusy;

      /// <summary>
      /// Set while a cancel confirmation is open. The load loop waits in 100 ms steps while it is
      /// true and Cancel is false, so no new reader call starts during the question.
      /// </summary>
      private bool _pause;

      /// <summary>
      /// Once true, it stays true until the next Load resets it. The loops then stop taking sets
      /// and parameters, and the end of loading reports cancellation instead of success or error.
      /// </summary>
      private bool _cancel;

      private string _filename;

      /// <summary>
      /// True once the chosen file parsed and has a root element, even if no ParameterSet element
      /// was found; CanLoad additionally needs at least one selected set.
      /// </summary>
      private bool _fileOk;

      /// <summary>
      /// Percentage from 0 to 100 while loading; it is reset to 0 before the summary message.
      /// </summary>
      private int _loadingProgress;

      private bool _enableGui;

      private string _status;

      /// <summary>
      /// These four glow states are only ever set to OK or Error after the matching action; nothing
      /// in this class resets them.
      /// </summary>
      private GlowState _selectAllGlowState;

      private GlowState _selectNoneGlowState;

      private GlowState _loadGlowState;

      private GlowState _cancelLoadGlowState;

      /// <summary>
      /// Set returns true only on a real change, so the dependent Can* notifications fire once per
      /// transition and not on repeated assignments of the same value.
      /// </summary>
      public bool IsBusy
      {
         get => _isBusy;
         set
         {
            if (Set(ref _isBusy, value, nameof(IsBusy)))
            {
               NotifyOfPropertyChange(nameof(CanBrowse));

               NotifyOfPropertyChange(nameof(CanSelectAll));

               NotifyOfPropertyChange(nameof(CanSelectNone));

               NotifyOfPropertyChange(nameof(CanLoad));

               NotifyOfPropertyChange(nameof(CanCancelLoad));

               NotifyOfPropertyChange(nameof(CanCloseDialog));
            }
         }
      }

      public bool Pause
      {
         get => _pause;
         set => Set(ref _pause, value, nameof(Pause));
      }

      /// <summary>
      /// Both guards turn false while busy once cancellation is requested, so they must be
      /// refreshed when the flag flips.
      /// </summary>
      public bool Cancel
      {
         get => _cancel;
         set
         {
            if (Set(ref _cancel, value, nameof(Cancel)))
            {
               NotifyOfPropertyChange(nameof(CanCancelLoad));

               NotifyOfPropertyChange(nameof(CanCloseDialog));
            }
         }
      }

      /// <summary>
      /// False from the first reader call of LoadReaderConfigurationAsync until its summary message
      /// has been closed.
      /// </summary>
      public bool EnableGui
      {
         get => _enableGui;
         set => Set(ref _enableGui, value, nameof(EnableGui));
      }

      public string Status
      {
         get => _status;
         set => Set(ref _status, value, nameof(Status));
      }

      /// <summary>
      /// Per-parameter problems, each as the element's OuterXml followed by the reason: a rejected
      /// result flag, a timeout, a reader error or an unparsable element. Cleared by CheckFile and
      /// at the start of each load.
      /// </summary>
      public BindableCollection<string> Errors { get; }

      public BindableCollection<ParameterSetVisualClass> ParameterSets { get; }

      public int LoadingProgress
      {
         get => _loadingProgress;
         set => Set(ref _loadingProgress, value, nameof(LoadingProgress));
      }

      /// <summary>
      /// CheckFile runs only when the value actually changes, so picking the same path again does
      /// not re-read the file.
      /// </summary>
      public string Filename
      {
         get => _filename;
         set
         {
            if (Set(ref _filename, value, nameof(Filename)))
            {
               CheckFile();
            }
         }
      }

      public bool FileOk
      {
         get => _fileOk;
         set
         {
            if (Set(ref _fileOk, value, nameof(FileOk)))
            {
               NotifyOfPropertyChange(nameof(CanLoad));
            }
         }
      }

      public GlowState SelectAllGlowState
      {
         get => _selectAllGlowState;
         set => Set(ref _selectAllGlowState, value, nameof(SelectAllGlowState));
      }

      public GlowState SelectNoneGlowState
      {
         get => _selectNoneGlowState;
         set => Set(ref _selectNoneGlowState, value, nameof(SelectNoneGlowState));
      }

      public GlowState LoadGlowState
      {
         get => _loadGlowState;
         set => Set(ref _loadGlowState, value, nameof(LoadGlowState));
      }

      public GlowState CancelLoadGlowState
      {
         get => _cancelLoadGlowState;
         set => Set(ref _cancelLoadGlowState, value, nameof(CancelLoadGlowState));
      }

      /// <summary>
      /// Requires a parsed file, no running load and at least one selected row.
      /// ParameterSetPropertyChanged re-evaluates it whenever a Selected flag changes.
      /// </summary>
      public bool CanLoad
      {
         get
         {
            if (_fileOk && !_isBusy)
            {
               return ParameterSets.Any(c => c.Selected);
            }
            return false;
         }
      }

      [ImportingConstructor]
      private WindowLoadReaderConfigurationFromFileViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager)
      {
         _enableGui = true;
         Errors = new BindableCollection<string>();
         // The set numbers 0 to 7 are fixed here, so CheckFile and the load loop look only for the
         // elements ParameterSet0 to ParameterSet7, and other elements of the file are ignored.
         ParameterSets = new BindableCollection<ParameterSetVisualClass>
                    {
                        new ParameterSetVisualClass(0),
                        new ParameterSetVisualClass(1),
                        new ParameterSetVisualClass(2),
                        new ParameterSetVisualClass(3),
                        new ParameterSetVisualClass(4),
                        new ParameterSetVisualClass(5),
                        new ParameterSetVisualClass(6),
                        new ParameterSetVisualClass(7)
                    };
         _eventAggregator = eventAggregator;
         _dialogManager = dialogManager;
      }

      /// <summary>
      /// It is async void so that it can be invoked as a Caliburn action. Pause and Cancel are
      /// cleared so that flags from an earlier run cannot stop this one. IsBusy falls back to false
      /// only after the summary message box is closed, because LoadReaderConfigurationAsync awaits
      /// that dialog.
      /// </summary>
      public async void Load()
      {
         IsBusy = true;

         Pause = false;

         Cancel = false;

         await LoadReaderConfigurationAsync();

         IsBusy = false;
      }

      /// <summary>
      /// Offered only during a load, and only until a cancellation has been confirmed.
      /// </summary>
      public bool CanCancelLoad
      {
         get
         {
            if (_isBusy)
            {
               return !_cancel;
            }
            return false;
         }
      }

      /// <summary>
      /// Pause is set before the question appears, which holds the load loop at its next wait point
      /// while the user decides. It is cleared afterwards in both cases, and after a Yes the loop
      /// sees Cancel and stops. A reader call that is already running still completes first.
      /// </summary>
      public async void CancelLoad()
      {
         Pause = true;

         WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToCancelLoading, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

         if (await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true) == MessageBoxResult.Yes)
         {
            Cancel = true;

            CancelLoadGlowState = GlowState.OK;
         }

         Pause = false;
      }

      /// <summary>
      /// Offered when no load runs and the file contains at least one set.
      /// ParameterSetPropertyChanged refreshes it when Available changes.
      /// </summary>
      public bool CanSelectAll
      {
         get
         {
            if (!_isBusy)
            {
               return ParameterSets.Any(c => c.Available);
            }
            return false;
         }
      }

      /// <summary>
      /// Only available rows are touched, so sets absent from the file stay unselected.
      /// </summary>
      public void SelectAll()
      {
         ParameterSets.Where(c => c.Available).Apply(c => c.Selected = true);

         SelectAllGlowState = GlowState.OK;
      }

      public bool CanSelectNone
      {
         get
         {
            if (!_isBusy)
            {
               return ParameterSets.Any(c => c.Available);
            }
            return false;
         }
      }

      public void SelectNone()
      {
         ParameterSets.Where(c => c.Available).Apply(c => { c.Selected = false; });

         SelectNoneGlowState = GlowState.OK;
      }

      /// <summary>
      /// While loading, closing remains possible until cancellation is confirmed. After that it
      /// stays disabled until the load has wound down and IsBusy turns false.
      /// </summary>
      public bool CanCloseDialog
      {
         get
         {
            if (!_isBusy)
            {
               return true;
            }
            return !_cancel;
         }
      }

      /// <summary>
      /// During a load the close action does not close the dialog. It asks the same question as
      /// CancelLoad and at most requests cancellation, and unlike CancelLoad it leaves
      /// CancelLoadGlowState unchanged. The dialog closes only on a later call once IsBusy is
      /// false.
      /// </summary>
      public async void CloseDialog()
      {
         if (_isBusy)
         {
            Pause = true;

            WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.AreYouSureToCancelLoading, null, MessageBoxImage.Question, MessageBoxButton.YesNo);

            if (await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true) == MessageBoxResult.Yes)
            {
               Cancel = true;
            }

            Pause = false;
         }
         else
         {
            TryClose();
         }
      }

      public bool CanBrowse => !_isBusy;

      /// <summary>
      /// Path.GetDirectoryName(null) yields null and Directory.Exists(null) is false. With no
      /// previous file, or a folder that no longer exists, the initial directory therefore becomes
      /// empty and the dialog chooses its own start folder.
      /// </summary>
      public void Browse()
      {
         string initialDirectory = Path.GetDirectoryName(string.IsNullOrWhiteSpace(_filename) ? null : _filename);

         if (!Directory.Exists(initialDirectory))
         {
            initialDirectory = string.Empty;
         }

         // The filter consists of display text and a pattern separated by '|', which limits the
         // choice to .xml files.
         OpenFileDialog openFileDialog = new OpenFileDialog
         {
            Filter = Resources.ReaderConfigurationFile + "|*.xml",

            InitialDirectory = initialDirectory
         };

         // ShowDialog returns bool?, and only an explicit true assigns the file name, which then
         // triggers CheckFile through the setter.
         if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
         {
            Filename = openFileDialog.FileName;
         }
      }

      /// <summary>
      /// Resets every row and the messages first so that nothing from a previous file remains, then
      /// sets FileOk and Status from the path. An empty path gives an empty status and a
      /// nonexistent file gives FileNotExists. A load failure or a missing root gives
      /// NoValidReaderConfigurationFile.
      /// </summary>
      private void CheckFile()
      {
         ParameterSets.Apply(c =>
         {
            c.Available = false;

            c.Selected = false;

            c.IsBusy = false;

            c.Done = false;

            c.Comment = null;
         });

         Status = null;

         Errors.Clear();

         if (!string.IsNullOrWhiteSpace(_filename))
         {
            if (File.Exists(_filename))
            {
               try
               {
                  XmlDocument xmlDocument = new XmlDocument();

                  xmlDocument.Load(_filename);

                  XmlElement xmlRoot = xmlDocument.DocumentElement;

                  if (xmlRoot != null)
                  {
                     FileOk = true;

                     // Each set that is found is preselected. For example, a root with the
                     // children ParameterSet0 and ParameterSet5 makes rows 0 and 5 available and
                     // selected, while the other six rows stay unavailable.
                     foreach (ParameterSetVisualClass parameterSet in ParameterSets)
                     {
                        XmlNode xmlNode = xmlRoot.SelectSingleNode($"ParameterSet{parameterSet.Number}");

                        if (xmlNode != null)
                        {
                           parameterSet.Available = true;
                           parameterSet.Selected = true;
                           // The comment may be a Comment attribute or a Comment child element.
                           // The attribute wins when both exist, and with neither the Comment
                           // stays null.
                           parameterSet.Comment = xmlNode.Attributes?["Comment"]?.InnerText ?? xmlNode.SelectSingleNode("Comment")?.InnerText;
                        }
                     }
                  }
                  else
                  {
                     Status = Resources.NoValidReaderConfigurationFile;
                     FileOk = false;
                  }
               }
               catch
               {
                  // Reached on any exception from XmlDocument.Load or the lookups, such as
                  // malformed XML. It is shown as an invalid file and is not rethrown.
                  Status = Resources.NoValidReaderConfigurationFile;
                  FileOk = false;
               }
            }
            else
            {
               Status = Resources.FileNotExists;
               FileOk = false;
            }
         }
         else
         {
            Status = string.Empty;
            FileOk = false;
         }
      }

      /// <summary>
      /// Each reader call is checked in three stages: ReaderErrorCode must be RR_ERROR_SUCCESS,
      /// Timeout must be false and, where present, ResultFlag must be RR_SUCCESS. A rejected
      /// ResultFlag from SetParameterByConfigID is only recorded in Errors, and the next parameter
      /// follows. Any other failure sets error and ends the remaining sets. The file is read again
      /// here instead of reusing the document parsed by CheckFile.
      /// </summary>
      private async Task LoadReaderConfigurationAsync()
      {
         // error stops further sets and parameters through the TakeWhile conditions and selects
         // the error summary at the end. anyParameterLoaded records whether the reader accepted at
         // least one value.
         bool error = false;

         bool anyParameterLoaded = false;

         EnableGui = false;

         // The active set is fetched first so that it can be restored after the selected sets have
         // been written. If this call fails, nothing is written at all.
         ResultClass<StructGetActiveParameterSet> resultGetActiveParameterSet = await GetActiveParameterSetTask();

         if (resultGetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
         {
            if (!resultGetActiveParameterSet.Timeout)
            {
               byte currentParameterSet = resultGetActiveParameterSet.ResultData.ParameterSet;

               Status = $"GetActiveParameterSet: {Resources.Successful}";

               try
               {
                  XmlDocument xmlDocument = new XmlDocument();

                  xmlDocument.Load(_filename);

                  XmlElement xmlRoot = xmlDocument.DocumentElement;

                  if (xmlRoot != null)
                  {
                     // The progress denominator is the sum of the child node counts of the
                     // selected sets. For example, sets 0 and 2 selected with 3 and 5 children
                     // give 8, and after the fourth processed child LoadingProgress is 100*4/8 =
                     // 50.
                     int totalParameterCount = ParameterSets.Where(c => c.Selected).Sum(c => xmlRoot.SelectSingleNode($"ParameterSet{c.Number}")?.ChildNodes.Count ?? 0);

                     Errors.Clear();

                     int totalParameterIndex = 0;

                     // Only IsBusy and Done are reset; Selected and Available keep what the user
                     // chose.
                     ParameterSets.Apply(c =>
                     {
                        c.IsBusy = false;

                        c.Done = false;
                     });

                     // TakeWhile is evaluated lazily before each set, so a confirmed cancel or an
                     // error stops the walk before the next set begins.
                     foreach (ParameterSetVisualClass parameterSet in ParameterSets.Where(c => c.Selected).TakeWhile(_ => !_cancel && !error))
                     {
                        // While a cancel question is open the loop polls every 100 ms. A Yes ends
                        // the wait through _cancel, and a No ends it when _pause is cleared.
                        while (_pause && !_cancel)
                        {
                           await Task.Delay(100);
                        }

                        if (!_cancel)
                        {
                           parameterSet.IsBusy = true;

                           XmlNode xmlNode = xmlRoot.SelectSingleNode($"ParameterSet{parameterSet.Number}");

                           if (xmlNode != null)
                           {
                              // SetParameterByConfigIDTask below is given no set number, so the
                              // values go to whichever set is activated here.
                              ResultClass<StructSetActiveParameterSet> resultSetActiveParameterSet = await SetActiveParameterSetTask(parameterSet.Number);

                              if (resultSetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
                              {
                                 if (!resultSetActiveParameterSet.Timeout)
                                 {
                                    if (resultSetActiveParameterSet.ResultData.ResultFlag == tResultFlag.RR_SUCCESS)
                                    {
                                       Status = $"SetActiveParameterSet({parameterSet.Number}): {Resources.Successful}";

                                       // The same lazy TakeWhile stops the parameter walk on error
                                       // or cancel; values already sent stay on the reader and are
                                       // still saved below.
                                       foreach (XmlNode xmlNodeParameter in xmlNode.ChildNodes.Cast<XmlNode>().TakeWhile(_ => !error && !_cancel))
                                       {
                                          while (_pause && !_cancel)
                                          {
                                             await Task.Delay(100);
                                          }

                                          if (!_cancel)
                                          {
                                             // Both stay null unless parsing succeeds. If either
                                             // is null, the element goes to Errors as WrongFormat
                                             // and no reader call is made.
                                             uint? configIDAsDec = null;

                                             uint? configIDValue = null;

                                             // Two element forms are accepted: a Parameter element
                                             // with ID and Value attributes, or an element whose
                                             // name is the config ID with the value as its inner
                                             // text.
                                             if (xmlNodeParameter.Name == "Parameter")
                                             {
                                                string textHelper = xmlNodeParameter.Attributes?["ID"]?.InnerText;

                                                if (textHelper != null)
                                                {
                                                   // Only the lowercase prefix '0x' selects hex, so
                                                   // '0x1A' becomes '1A' and parses to 26. Other text
                                                   // goes through NumberStyles.Number with the
                                                   // invariant culture, which also reads '1,000' as
                                                   // 1000. A negative value or one above the uint range
                                                   // fails and leaves the ID null.
                                                   if (textHelper.StartsWith("0x"))
                                                   {
                                                      if (uint.TryParse(textHelper.Replace("0x", null), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint configIDAsDecHelper))
                                                      {
                                                         configIDAsDec = configIDAsDecHelper;
                                                      }
                                                   }
                                                   else
                                                   {
                                                      if (uint.TryParse(textHelper, NumberStyles.Number, CultureInfo.InvariantCulture, out uint configIDAsDecHelper))
                                                      {
                                                         configIDAsDec = configIDAsDecHelper;
                                                      }
                                                   }

                                                   // Value is read only when an ID attribute exists. It
                                                   // is parsed even if the ID text failed, using the
                                                   // same hex and decimal rules.
                                                   textHelper = xmlNodeParameter.Attributes?["Value"]?.InnerText;

                                                   if (textHelper != null)
                                                   {
                                                      if (textHelper.StartsWith("0x"))
                                                      {
                                                         if (uint.TryParse(textHelper.Replace("0x", null), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint configIDValueHelper))
                                                         {
                                                            configIDValue = configIDValueHelper;
                                                         }
                                                      }
                                                      else
                                                      {
                                                         if (uint.TryParse(textHelper, NumberStyles.Number, CultureInfo.InvariantCulture, out uint configIDValueHelper))
                                                         {
                                                            configIDValue = configIDValueHelper;
                                                         }
                                                      }
                                                   }
                                                }
                                             }
                                             else
                                             {
                                                // The element name is turned into a tConfigId member
                                                // name by replacing 'KSRW_cfgid' with 'CID_', so an
                                                // element named KSRW_cfgidX is looked up as CID_X.
                                                // This Enum.TryParse overload is case-sensitive, and
                                                // a name that matches no member leaves the ID null.
                                                string configIDAsString = xmlNodeParameter.Name.Replace("KSRW_cfgid", "CID_");

                                                string configIDValueAsString = xmlNodeParameter.InnerText;

                                                if (Enum.TryParse(configIDAsString, out tConfigId configID))
                                                {
                                                   configIDAsDec = (uint)configID;
                                                }

                                                if (configIDValueAsString.StartsWith("0x"))
                                                {
                                                   if (uint.TryParse(configIDValueAsString.Replace("0x", null), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint configIDValueHelper))
                                                   {
                                                      configIDValue = configIDValueHelper;
                                                   }
                                                }
                                                else
                                                {
                                                   if (uint.TryParse(configIDValueAsString, NumberStyles.Number, CultureInfo.InvariantCulture, out uint configIDValueHelper))
                                                   {
                                                      configIDValue = configIDValueHelper;
                                                   }
                                                }
                                             }

                                             // The ID is cast back to tConfigId, so a numeric ID
                                             // from the Parameter form does not have to match a
                                             // named member.
                                             if (configIDAsDec.HasValue && configIDValue.HasValue)
                                             {
                                                ResultClass<StructSetParameterByConfigID> resultSetParameterByConfigID = await SetParameterByConfigIDTask((tConfigId)configIDAsDec.Value, configIDValue.Value);

                                                if (resultSetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
                                                {
                                                   if (!resultSetParameterByConfigID.Timeout)
                                                   {
                                                      if (resultSetParameterByConfigID.ResultData.ResultFlag == tResultFlag.RR_SUCCESS)
                                                      {
                                                         // A single accepted value is enough to trigger the
                                                         // message published at the end.
                                                         anyParameterLoaded = true;
                                                      }
                                                      else
                                                      {
                                                         // A rejected value is not fatal: it is listed and
                                                         // the loop continues with the next parameter.
                                                         Errors.Add($"{xmlNodeParameter.OuterXml}: {TranslateResultFlag.Translate(resultSetParameterByConfigID.ResultData.ResultFlag)}");
                                                      }
                                                   }
                                                   else
                                                   {
                                                      // A timeout, unlike a rejected flag, aborts the rest
                                                      // of the run. The status shows the ID as eight hex
                                                      // digits, so 26 appears as 0x0000001A.
                                                      error = true;

                                                      Status = $"SetParameterByConfigID(0x{configIDAsDec:X8}, {configIDValue}): {Resources.Timeout}";

                                                      Errors.Add($"{xmlNodeParameter.OuterXml}: {Resources.Timeout}");
                                                   }
                                                }
                                                else
                                                {
                                                   error = true;

                                                   Status = $"SetParameterByConfigID(0x{configIDAsDec:X8}, {configIDValue}): {TranslateReaderErrorCode.Translate(resultSetParameterByConfigID.ReaderErrorCode)}";

                                                   Errors.Add($"{xmlNodeParameter.OuterXml}: {TranslateReaderErrorCode.Translate(resultSetParameterByConfigID.ReaderErrorCode)}");
                                                }
                                             }
                                             else
                                             {
                                                Errors.Add($"{xmlNodeParameter.OuterXml}: {Resources.WrongFormat}");
                                             }

                                             // Counted for every processed child, including those
                                             // listed as wrong format, so progress reaches 100
                                             // once all children of the selected sets have been
                                             // handled.
                                             totalParameterIndex++;

                                             LoadingProgress = (int)(100.0 * totalParameterIndex / totalParameterCount);
                                          }
                                       }

                                       // The save runs after the parameter loop even when that
                                       // loop ended early through cancel or error, so the values
                                       // already written to this set are persisted.
                                       ResultClass<StructSaveActiveParameterSet> resultSaveActiveParameterSet = await SaveActiveParameterSetTask();

                                       if (resultSaveActiveParameterSet.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
                                       {
                                          if (!resultSaveActiveParameterSet.Timeout)
                                          {
                                             if (resultSaveActiveParameterSet.ResultData.ResultFlag == tResultFlag.RR_SUCCESS)
                                             {
                                                Status = $"SaveActiveParameterSet({parameterSet.Number}): {Resources.Successful}";
                                             }
                                             else
                                             {
                                                error = true;

                                                Status = $"SaveActiveParameterSet({parameterSet.Number}): {TranslateResultFlag.Translate(resultSaveActiveParameterSet.ResultData.ResultFlag)}";
                                             }
                                          }
                                          else
                                          {
                                             error = true;

                                             Status = $"SaveActiveParameterSet({parameterSet.Number}): {Resources.Timeout}";
                                          }
                                       }
                                       else
                                       {
                                          error = true;

                                          Status = $"SaveActiveParameterSet({parameterSet.Number}): {TranslateReaderErrorCode.Translate(resultSaveActiveParameterSet.ReaderErrorCode)}";
                                       }
                                    }
                                    else
                                    {
                                       error = true;

                                       Status = $"SetActiveParameterSet({parameterSet.Number}): {TranslateResultFlag.Translate(resultSetActiveParameterSet.ResultData.ResultFlag)}";
                                    }
                                 }
                                 else
                                 {
                                    error = true;

                                    Status = $"SetActiveParameterSet({parameterSet.Number}): {Resources.Timeout}";
                                 }
                              }
                              else
                              {
                                 error = true;

                                 Status = $"SetActiveParameterSet({parameterSet.Number}): {TranslateReaderErrorCode.Translate(resultSetActiveParameterSet.ReaderErrorCode)}";
                              }
                           }
                           else
                           {
                              // CheckFile found this element but the reloaded file no longer
                              // contains it, for example because the file changed after it was
                              // chosen. This counts as an error.
                              error = true;

                              Status = Resources.NoValidReaderConfigurationFile;
                           }

                           // Done marks the row as completed only when the set finished with
                           // neither an error nor a cancel.
                           parameterSet.IsBusy = false;

                           parameterSet.Done = !_cancel && !error;
                        }
                     }

                     // The originally active set is restored even after a cancel or an error, as
                     // long as the file root was read. A failure here also turns the summary into
                     // the error message.
                     ResultClass<StructSetActiveParameterSet> resultSetNormalActiveParameterSet = await SetActiveParameterSetTask(currentParameterSet);

                     if (resultSetNormalActiveParameterSet.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
                     {
                        if (!resultSetNormalActiveParameterSet.Timeout)
                        {
                           if (resultSetNormalActiveParameterSet.ResultData.ResultFlag == tResultFlag.RR_SUCCESS)
                           {
                              Status = $"SetActiveParameterSet({currentParameterSet}): {Resources.Successful}";
                           }
                           else
                           {
                              error = true;

                              Status = $"SetActiveParameterSet({currentParameterSet}): {TranslateResultFlag.Translate(resultSetNormalActiveParameterSet.ResultData.ResultFlag)}";
                           }
                        }
                        else
                        {
                           error = true;

                           Status = $"SetActiveParameterSet({currentParameterSet}): {Resources.Timeout}";
                        }
                     }
                     else
                     {
                        error = true;

                        Status = $"SetActiveParameterSet({currentParameterSet}): {TranslateReaderErrorCode.Translate(resultSetNormalActiveParameterSet.ReaderErrorCode)}";
                     }
                  }
                  else
                  {
                     // A document without a root element stops the load before any set is touched.
                     error = true;

                     Status = Resources.ACriticalErrorOccurredTheLoadingIsCanceled;
                  }
               }
               catch (Exception exception)
               {
                  // The exception text is shown only briefly, because the summary below overwrites
                  // Status with the critical-error message since error is now true.
                  error = true;

                  Status = exception.ToString();
               }
            }
            else
            {
               error = true;

               Status = $"GetActiveParameterSet: {Resources.Timeout}";
            }
         }
         else
         {
            error = true;

            Status = $"GetActiveParameterSet: {TranslateReaderErrorCode.Translate(resultGetActiveParameterSet.ReaderErrorCode)}";
         }

         // Progress is reset before the summary. Cancel takes precedence over error, so a run that
         // hit both reports the cancellation.
         LoadingProgress = 0;

         if (_cancel)
         {
            Status = Resources.CanceledByUser;

            WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LoadReaderConfigurationFromFile, Resources.CanceledByUser, MessageBoxImage.Hand, MessageBoxButton.OK);

            await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);

            LoadGlowState = GlowState.Error;
         }
         else if (error)
         {
            Status = Resources.ACriticalErrorOccurredTheLoadingIsCanceled;

            WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LoadReaderConfigurationFromFile, Resources.ACriticalErrorOccurredTheLoadingIsCanceled, MessageBoxImage.Hand, MessageBoxButton.OK);

            await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);

            LoadGlowState = GlowState.Error;
         }
         else
         {
            Status = Resources.LoadingDone;

            WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.LoadReaderConfigurationFromFile, Resources.LoadingDone);

            await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null, true);

            LoadGlowState = GlowState.OK;
         }

         // Published whenever the reader accepted at least one value, even if the run ended with a
         // cancel or an error. The message carries no payload.
         if (anyParameterLoaded)
         {
            await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(EnumMessageType.LoadFactoryDefaults, null));
         }

         EnableGui = true;
      }

      /// <summary>
      /// The handler is attached to the fixed ParameterSets rows on activation and detached on
      /// deactivation. This keeps the subscriptions paired, so the rows do not keep notifying a
      /// closed dialog.
      /// </summary>
      protected override async Task OnActivateAsync(CancellationToken cancellationToken)
      {
         await base.OnActivateAsync(cancellationToken);

         ParameterSets.Apply(c => c.PropertyChanged += ParameterSetPropertyChanged);
      }

      protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
      {
         ParameterSets.Apply(c => c.PropertyChanged -= ParameterSetPropertyChanged);

         await base.OnDeactivateAsync(close, cancellationToken);
      }

      /// <summary>
      /// Turns row changes into guard notifications: Selected affects CanLoad, and Available
      /// affects CanSelectAll and CanSelectNone. Other properties need no refresh.
      /// </summary>
      private void ParameterSetPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case nameof(ParameterSetVisualClass.Selected):
               NotifyOfPropertyChange(nameof(CanLoad));
               break;

            case nameof(ParameterSetVisualClass.Available):
               NotifyOfPropertyChange(nameof(CanSelectAll));

               NotifyOfPropertyChange(nameof(CanSelectNone));

               break;
         }
      }
   }
}
