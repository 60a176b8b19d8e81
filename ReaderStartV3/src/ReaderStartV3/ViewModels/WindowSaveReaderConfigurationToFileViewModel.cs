/*
 * Runs a dialog that saves the reader's configuration to an XML file. The user ticks any of eight
 * parameter sets, numbered 0 to 7, and Save asks for a file name. SaveReaderConfigurationAsync
 * then remembers the active set, makes each selected set active in turn, reads every tConfigId
 * value sorted by name and writes it out, and finally restores the remembered set. The _isBusy,
 * _pause and _cancel fields are shared between that running save and the CancelSave and
 * CloseDialog handlers. Those handlers pause the save while a confirmation question is open and
 * can stop it before its next reader request.
 */
using Caliburn.Micro;
using static Glow.State;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// With the NonShared policy MEF builds a fresh instance for each import, so selections,
    /// progress, status and glow states start from their defaults each time the dialog is obtained.
    /// </summary>
    [Export(typeof(WindowSaveReaderConfigurationToFileViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [SuppressMessage("Style", "IDE0060:Nicht verwendete Parameter entfernen", Justification = "<Ausstehend>")]
    internal class WindowSaveReaderConfigurationToFileViewModel
        : DialogViewModel
    {
        private readonly IDialogManager _dialogManager;
        private readonly IGlobalReader _globalReader;

        /// <summary>
        /// MEF supplies the dialog manager and the reader through this constructor. Because it is
        /// private, code outside the class cannot create an instance directly.
        /// </summary>
        [ImportingConstructor]
        private WindowSaveReaderConfigurationToFileViewModel(IDialogManager dialogManager, IGlobalReader globalReader)
        {
            _dialogManager = dialogManager;
            _globalReader = globalReader;
        }

        private bool _isBusy;
        /// <summary>
        /// Every Can* guard below reads _isBusy, so a change here re-raises all five. Without those
        /// notifications the bound buttons would keep their old enabled state.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (Set(ref _isBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanSelectAll));
                    NotifyOfPropertyChange(nameof(CanSelectNone));
                    NotifyOfPropertyChange(nameof(CanSave));
                    NotifyOfPropertyChange(nameof(CanCancelSave));
                    NotifyOfPropertyChange(nameof(CanCloseDialog));
                }
            }
        }

        /// <summary>
        /// The save loops poll this flag every 100 ms. CancelSave and CloseDialog set it while
        /// their Yes/No question is open, so no new reader request starts until the user answers.
        /// </summary>
        private bool _pause;
        public bool Pause
        {
            get => _pause;
            set => Set(ref _pause, value);
        }

        private bool _cancel;
        /// <summary>
        /// Once this flag is true, the TakeWhile checks in the save loops stop before the next set
        /// or parameter. It also disables CancelSave, and while a save is running it disables
        /// CloseDialog, so the two guards are re-raised.
        /// </summary>
        public bool Cancel
        {
            get => _cancel;
            set
            {
                if (Set(ref _cancel, value))
                {
                    NotifyOfPropertyChange(nameof(CanCancelSave));
                    NotifyOfPropertyChange(nameof(CanCloseDialog));
                }
            }
        }

        /// <summary>
        /// This starts true and is false only while SaveReaderConfigurationAsync runs.
        /// </summary>
        private bool _enableGui = true;
        public bool EnableGui
        {
            get => _enableGui;
            set => Set(ref _enableGui, value);
        }

        /// <summary>
        /// Holds a percentage from 0 to 100 that the parameter loop computes, and it is reset to 0
        /// when a run ends.
        /// </summary>
        private int _savingProgress;
        public int SavingProgress
        {
            get => _savingProgress;
            set => Set(ref _savingProgress, value);
        }

        private string _status;
        public string Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        /// <summary>
        /// These glow states give feedback after an action. OK is set after select all or none,
        /// after a confirmed cancel and after a successful save, and Error after a cancelled or
        /// failed save.
        /// </summary>
        private GlowState _selectAllGlowState;
        public GlowState SelectAllGlowState
        {
            get => _selectAllGlowState;
            set => Set(ref _selectAllGlowState, value);
        }
        private GlowState _selectNoneGlowState;
        public GlowState SelectNoneGlowState
        {
            get => _selectNoneGlowState;
            set => Set(ref _selectNoneGlowState, value);
        }
        private GlowState _saveGlowState;
        public GlowState SaveGlowState
        {
            get => _saveGlowState;
            set => Set(ref _saveGlowState, value);
        }
        private GlowState _cancelGlowState;
        public GlowState CancelGlowState
        {
            get => _cancelGlowState;
            set => Set(ref _cancelGlowState, value);
        }

        /// <summary>
        /// Represents one row per parameter set. Number is fixed, Selected and Comment come from
        /// the user, and the save loop sets IsBusy while it reads the set and Done afterwards.
        /// </summary>
        public class ParameterSetVisualClass
            : PropertyChangedBase
        {
            public ParameterSetVisualClass(byte number)
            {
                Number = number;
            }

            public byte Number { get; }

            private bool _selected;
            public bool Selected
            {
                get => _selected;
                set => Set(ref _selected, value);
            }

            private string _comment;
            public string Comment
            {
                get => _comment;
                set => Set(ref _comment, value);
            }

            private bool _isBusy;
            public bool IsBusy
            {
                get => _isBusy;
                set => Set(ref _isBusy, value);
            }

            private bool _done;
            public bool Done
            {
                get => _done;
                set => Set(ref _done, value);
            }
        }

        /// <summary>
        /// The row numbers 0 to 7 are passed to SetActiveParameterSetTask and also become the
        /// element names ParameterSet0 to ParameterSet7.
        /// </summary>
        public ObservableCollection<ParameterSetVisualClass> ParameterSets { get; } = new()
        {
            new ParameterSetVisualClass(0),
            new ParameterSetVisualClass(1),
            new ParameterSetVisualClass(2),
            new ParameterSetVisualClass(3),
            new ParameterSetVisualClass(4),
            new ParameterSetVisualClass(5),
            new ParameterSetVisualClass(6),
            new ParameterSetVisualClass(7),
        };

        public bool CanSelectAll => !_isBusy;
        public void SelectAll()
        {
            ParameterSets.Apply(c => c.Selected = true);

            SelectAllGlowState = GlowState.OK;
        }

        public bool CanSelectNone => !_isBusy;
        public void SelectNone()
        {
            ParameterSets.Apply(c => c.Selected = false);

            SelectNoneGlowState = GlowState.OK;
        }

        /// <summary>
        /// Save needs at least one ticked set. Ticking a box does not change the collection, so
        /// ParameterSetPropertyChanged re-raises this guard instead.
        /// </summary>
        public bool CanSave => !_isBusy
                           && ParameterSets.Any(c => c.Selected);

        /// <summary>
        /// Caliburn calls this as an async void action. If the serial number is null, empty or
        /// whitespace, the file name prefix becomes Reader. Cancelling the file dialog (a null or
        /// false result) leaves all state untouched.
        /// </summary>
        public async void Save()
        {
            string fileNamePrefix = string.IsNullOrWhiteSpace(_globalReader.SerialNumber) ? "Reader" : _globalReader.SerialNumber;
            string filename = $"{fileNamePrefix}_Config".ReplaceInvalidChars('_');

            SaveFileDialog saveFileDialog = new()
            {
                FileName = filename,
                Filter = $"{Resources.ReaderConfigurationFile}|*.xml",
            };
            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                IsBusy = true;

                // Pause and Cancel keep their values from the previous run, so they are cleared
                // here. Otherwise a run cancelled earlier would stop at its first TakeWhile check.
                Pause = false;
                Cancel = false;

                await SaveReaderConfigurationAsync(saveFileDialog.FileName);

                // This runs only after the whole save, including its closing message box, has
                // finished, and it re-enables the guarded buttons.
                IsBusy = false;
            }
        }

        /// <summary>
        /// This is offered only during a save that has not yet been cancelled.
        /// </summary>
        public bool CanCancelSave => _isBusy
                                 && !_cancel;
        /// <summary>
        /// Pausing first holds the save loop at its next check while the question is shown. A
        /// reader request already in progress still finishes. Pause is cleared on either answer, so
        /// No simply resumes the save.
        /// </summary>
        public async void CancelSave()
        {
            Pause = true;

            WindowMessageBoxViewModel model = new(Resources.AreYouSureToCancelSaving, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
            MessageBoxResult result = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);
            if (result == MessageBoxResult.Yes)
            {
                Cancel = true;

                CancelGlowState = GlowState.OK;
            }

            Pause = false;
        }

        /// <summary>
        /// When idle, the dialog can close. During a save it stays enabled until a cancel is
        /// confirmed. While busy, CloseDialog only asks to cancel and leaves the window open, and
        /// TryClose runs only when idle.
        /// </summary>
        public bool CanCloseDialog => !_isBusy
                                   || !_cancel;
        public async void CloseDialog()
        {
            if (_isBusy)
            {
                Pause = true;

                WindowMessageBoxViewModel model = new(Resources.AreYouSureToCancelSaving, null, MessageBoxImage.Question, MessageBoxButton.YesNo);
                MessageBoxResult result = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);
                if (result == MessageBoxResult.Yes)
                    Cancel = true;

                Pause = false;
            }
            else TryClose();
        }

        /// <summary>
        /// Each row is subscribed here and unsubscribed in OnDeactivateAsync, so ticking a set
        /// updates CanSave only while the dialog is active.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            ParameterSets.Apply(c => c.PropertyChanged += ParameterSetPropertyChanged);

            return Task.CompletedTask;
        }
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ParameterSets.Apply(c => c.PropertyChanged -= ParameterSetPropertyChanged);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only changes to Selected matter here. IsBusy, Done and Comment changes do not affect any
        /// guard.
        /// </summary>
        private void ParameterSetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ParameterSetVisualClass.Selected):
                    {
                        NotifyOfPropertyChange(nameof(CanSave));
                        break;
                    }
            }
        }

        /// <summary>
        /// Every reader call is checked through ReaderErrorCode, then Timeout, and for the set and
        /// get calls also ResultFlag. A failure sets error and stores the failing step in Status.
        /// If the first query fails, no file is created. Once the query succeeds, the restore
        /// further down runs after a normal end, a cancel, an error or an exception.
        /// </summary>
        private async Task SaveReaderConfigurationAsync(string filename)
        {
            bool error = false;

            EnableGui = false;

            byte currentParameterSet;
            var taskResultGetActiveParameterSet = await ReaderFunctionsClass.ReaderFunctions.GetActiveParameterSetTask();
            if (taskResultGetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.OK)
            {
                if (!taskResultGetActiveParameterSet.Timeout)
                {
                    currentParameterSet = taskResultGetActiveParameterSet.ResultData.ParameterSet;
                    Status = $"GetActiveParameterSet: {Resources.Successful}";
                    try
                    {
                        // XmlWriter.Create creates or overwrites the chosen file. XmlWriter's
                        // Async methods throw unless its settings enable asynchronous use, so
                        // these calls depend on App.XmlWriterSettingsUser.
                        using (XmlWriter xmlWriter = XmlWriter.Create(filename, App.XmlWriterSettingsUser))
                        {
                            await xmlWriter.WriteStartElementAsync(null, "RFIDReaderConfiguration", null);
                            await xmlWriter.WriteElementStringAsync(null, "FirmwareVersion", null, _globalReader.FirmwareVersion.MajorMinorPatchHashAsString);

                            // The total counts every enum value once for each ticked set. For
                            // example, 40 values and 3 ticked sets give 120, and after 60 reads
                            // the progress is 100*60/120 = 50. The division happens only inside
                            // the loop, which does not run when no set is ticked.
                            int totalParameterCount = Enum.GetValues(typeof(tConfigId)).Length * ParameterSets.Count(c => c.Selected);
                            int totalParameterIndex = 0;

                            // All rows are reset, including unticked ones, so busy and done marks
                            // from an earlier run disappear.
                            ParameterSets.Apply(c =>
                            {
                                c.IsBusy = false; c.Done = false;
                            });

                            // TakeWhile is evaluated lazily before each element. A cancel or an
                            // error during one set therefore prevents the next set from starting.
                            foreach (ParameterSetVisualClass parameterSet in ParameterSets.Where(c => c.Selected)
                                                                                          .TakeWhile(_ => !_cancel
                                                                                                       && !error))
                            {
                                while (_pause
                                    && !_cancel)
                                {
                                    await Task.Delay(100);
                                }
                                // Cancel is checked again because it may have been set while the
                                // loop was paused.
                                if (!_cancel)
                                {
                                    parameterSet.IsBusy = true;

                                    // The read call below takes only a config ID, so each set is
                                    // made active before its parameters are read.
                                    var taskResultSetActiveParameterSet = await ReaderFunctionsClass.ReaderFunctions.SetActiveParameterSetTask(parameterSet.Number);
                                    if (taskResultSetActiveParameterSet.ReaderErrorCode == tReaderErrorCode.OK)
                                    {
                                        if (!taskResultSetActiveParameterSet.Timeout)
                                        {
                                            if (taskResultSetActiveParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                                            {
                                                Status = $"SetActiveParameterSet({parameterSet.Number}): {Resources.Successful}";

                                                await xmlWriter.WriteStartElementAsync(null, $"ParameterSet{parameterSet.Number}", null);
                                                // A null comment is written as an empty attribute.
                                                await xmlWriter.WriteAttributeStringAsync(null, "Comment", null, parameterSet.Comment ?? string.Empty);

                                                // Sorting by enum name lists the parameters
                                                // alphabetically in each set, whatever their numeric
                                                // IDs are.
                                                foreach (tConfigId configID in Enum.GetValues(typeof(tConfigId)).Cast<tConfigId>()
                                                                                                                .OrderBy(c => c.ToString())
                                                                                                                .TakeWhile(_ => !_cancel
                                                                                                                             && !error))
                                                {
                                                    while (_pause
                                                        && !_cancel)
                                                    {
                                                        await Task.Delay(100);
                                                    }
                                                    if (!_cancel)
                                                    {
                                                        // An error code or a timeout stops the save. A
                                                        // ResultFlag other than OK skips that parameter
                                                        // without writing an element and without setting
                                                        // error.
                                                        var taskResultGetParameterByConfigID = await ReaderFunctionsClass.ReaderFunctions.GetParameterByConfigIDTask(configID);
                                                        if (taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OK)
                                                        {
                                                            if (!taskResultGetParameterByConfigID.Timeout)
                                                            {
                                                                if (taskResultGetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OK)
                                                                {
                                                                    await xmlWriter.WriteStartElementAsync(null, "Parameter", null);
                                                                    await xmlWriter.WriteAttributeStringAsync(null, "Name", null, configID.ToString());
                                                                    // X8 pads the ID to eight uppercase hex digits, so
                                                                    // ID 26 is written as 0x0000001A. The value is
                                                                    // formatted with the invariant culture so the file
                                                                    // does not depend on the user's locale.
                                                                    await xmlWriter.WriteAttributeStringAsync(null, "ID", null, $"0x{(uint)configID:X8}");
                                                                    await xmlWriter.WriteAttributeStringAsync(null, "Value", null, taskResultGetParameterByConfigID.ResultData.Value.ToString(CultureInfo.InvariantCulture));
                                                                    await xmlWriter.WriteEndElementAsync();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                error = true;
                                                                Status = $"GetParameterByConfigID({configID}): {Resources.Timeout}";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            error = true;
                                                            Status = $"GetParameterByConfigID({configID}): {taskResultGetParameterByConfigID.ReaderErrorCode.Translate()}";
                                                        }

                                                        // Skipped and failed parameters are counted too, so
                                                        // progress reaches 100 only when every set is read
                                                        // in full.
                                                        totalParameterIndex++;
                                                        SavingProgress = (int)(100.0 * totalParameterIndex / totalParameterCount);
                                                    }
                                                }

                                                // This closes ParameterSetN even when the inner loop
                                                // stopped early because of a cancel or an error.
                                                await xmlWriter.WriteEndElementAsync();
                                            }
                                            else
                                            {
                                                error = true;
                                                Status = $"SetActiveParameterSet({parameterSet.Number}): {taskResultSetActiveParameterSet.ResultData.ResultFlag.Translate()}";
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
                                        Status = $"SetActiveParameterSet({parameterSet.Number}): {taskResultSetActiveParameterSet.ReaderErrorCode.Translate()}";
                                    }

                                    // The row is marked Done whether the set succeeded or failed.
                                    parameterSet.IsBusy = false;
                                    parameterSet.Done = true;
                                }
                            }

                            await xmlWriter.FlushAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from creating or writing the file, or from a reader call
                        // inside the using block, is reported in a message box. The restore below
                        // still runs afterwards.
                        error = true;
                        Status = ex.Message;

                        WindowMessageBoxViewModel model = new(Resources.SaveReaderConfigurationToFile, ex.Message, MessageBoxImage.Error, MessageBoxButton.OK);
                        _ = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);
                    }

                    // This switches the reader back to the set that was active before saving, so
                    // the save leaves the reader's active set as it found it whenever this call
                    // succeeds.
                    var taskResultRestoreActiveParameterSet = await ReaderFunctionsClass.ReaderFunctions.SetActiveParameterSetTask(currentParameterSet);
                    if (taskResultRestoreActiveParameterSet.ReaderErrorCode == tReaderErrorCode.OK)
                    {
                        if (!taskResultRestoreActiveParameterSet.Timeout)
                        {
                            if (taskResultRestoreActiveParameterSet.ResultData.ResultFlag == tResultFlag.OK)
                            {
                                // After a failed step the status keeps that step for the error
                                // report.
                                if (!error)
                                    Status = $"SetActiveParameterSet({currentParameterSet}): {Resources.Successful}";
                            }
                            else
                            {
                                // A failed restore overwrites any earlier status, because it is
                                // the latest failing step.
                                error = true;
                                Status = $"SetActiveParameterSet({currentParameterSet}): {taskResultRestoreActiveParameterSet.ResultData.ResultFlag.Translate()}";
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
                        Status = $"SetActiveParameterSet({currentParameterSet}): {taskResultRestoreActiveParameterSet.ReaderErrorCode.Translate()}";
                    }
                }
                else
                {
                    // If the initial query times out or fails, nothing has been switched, so there
                    // is nothing to restore and no file is written.
                    error = true;
                    Status = $"GetActiveParameterSet: {Resources.Timeout}";
                }
            }
            else
            {
                error = true;
                Status = $"GetActiveParameterSet: {taskResultGetActiveParameterSet.ReaderErrorCode.Translate()}";
            }

            // Progress resets here before any of the three outcomes is reported.
            SavingProgress = 0;
            // Cancel takes precedence over error when choosing the final message. The error
            // glow invites another save attempt.
            if (_cancel)
            {
                Status = Resources.CanceledByUser;

                WindowMessageBoxViewModel model = new(Resources.SaveReaderConfigurationToFile, Resources.CanceledByUser, MessageBoxImage.Error, MessageBoxButton.OK);
                _ = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);

                SaveGlowState = GlowState.Error;
            }
            else
            if (error)
            {
                // _status still holds the specific failing step set earlier; the generic message
                // is assigned only after the dialog has shown it.
                WindowMessageBoxViewModel model = new(Resources.SaveReaderConfigurationToFile, _status, MessageBoxImage.Error, MessageBoxButton.OK);
                _ = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);

                Status = Resources.ACriticalErrorOccurredTheSavingIsCanceled;

                SaveGlowState = GlowState.Error;
            }
            else
            {
                // Only this path, with no cancel and no error, sets the OK glow.
                Status = Resources.SavingDone;

                WindowMessageBoxViewModel model = new(Resources.SaveReaderConfigurationToFile, Resources.SavingDone);
                _ = await _dialogManager.ShowDialogAsync<MessageBoxResult>(model, closeOnDisconnect: true);

                SaveGlowState = GlowState.OK;
            }

            // The GUI is re-enabled after the closing message box has been dismissed.
            EnableGui = true;
        }
    }
}
