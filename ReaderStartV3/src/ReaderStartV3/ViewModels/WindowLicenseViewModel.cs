/*
 * Backs a dialog that shows, saves and loads the licence key of the connected reader. The
 * constructor sets MaxPortPower from the reader's port power limit or, when no limit is set, from
 * the largest of its six transmitter maxima. Turning ShowDetails on fetches the key in the
 * background and shows it trimmed at its end marker. Saving asks for a file name and writes a key
 * fetched fresh from the reader, and loading reads a text file and sends its content to the
 * reader. Each operation reports through Status, its own glow state and a StatusDataClass message
 * on the event aggregator, and a successful load also publishes LicenseKeyChangedInternal.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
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
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    [Export(typeof(WindowLicenseViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowLicenseViewModel : DialogViewModel
    {
        #region Export / Import

        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Called by MEF composition with the imported services. MaxPortPower takes PortPowerLimit
        /// when it has a value; otherwise it takes the largest of the six values Tx40MaxPortPower
        /// to Tx133MaxPortPower, converted from int to double. For example, maxima of 30, 27, 24,
        /// 33, 30 and 27 give 33.
        /// </summary>
        [ImportingConstructor]
        private WindowLicenseViewModel(
            IGlobalReader globalReader,
            IEventAggregator eventAggregator,
            IDialogManager dialogManager,
            ApplicationSettings applicationSettings)
        {
            GlobalReader = globalReader;
            if (GlobalReader.PortPowerLimit.HasValue)
            {
                MaxPortPower = GlobalReader.PortPowerLimit.Value;
            }
            else
            {
                MaxPortPower = new List<int>
                {
                  GlobalReader.Tx40MaxPortPower,
                  GlobalReader.Tx80MaxPortPower,
                  GlobalReader.Tx160MaxPortPower,
                  GlobalReader.Tx50MaxPortPower,
                  GlobalReader.Tx66MaxPortPower,
                  GlobalReader.Tx133MaxPortPower,
                }.Max();
            }

            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
            _applicationSettings = applicationSettings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shared reader state, read by the constructor and by the file name built in
        /// SaveLicenseToFileTask.
        /// </summary>
        public IGlobalReader GlobalReader { get; }

        private bool _isBusy = false;
        public bool IsBusy
        {
            get => _isBusy;

            set
            {
                Set(ref _isBusy, value);
            }
        }

        private bool _showDetails = false;
        public bool ShowDetails
        {
            get => _showDetails;

            set
            {
                // Nothing below runs when Set returns false.
                if (Set(ref _showDetails, value))
                {
                    if (_showDetails)
                    {
                        // The fetch is started on the thread pool and is not awaited, so the
                        // setter returns at once; IsBusy and License are then assigned from that
                        // background task.
                        _ = Task.Run(async () =>
                        {
                            IsBusy = true;
                            await GetLicenseTask();
                            IsBusy = false;
                        });
                    }
                    else
                    {
                        // Hiding the details drops the shown key text; it is fetched again the
                        // next time ShowDetails becomes true.
                        License = null;
                    }
                }
            }
        }

        private string _status;
        public string Status
        {
            get => _status;

            set
            {
                Set(ref _status, value);
            }
        }

        private string _license;
        public string License
        {
            get => _license;

            set
            {
                Set(ref _license, value);
            }
        }

        private double _maxPortPower;
        public double MaxPortPower
        {
            get => _maxPortPower;

            set
            {
                Set(ref _maxPortPower, value);
            }
        }

        #endregion

        #region Methods

        public void CloseDialog()
        {
            TryClose();
        }

        /// <summary>
        /// Manual refresh of the shown key; IsBusy covers the whole fetch.
        /// </summary>
        public async void GetLicense()
        {
            IsBusy = true;
            await GetLicenseTask();
            IsBusy = false;
        }

        /// <summary>
        /// The two file commands leave IsBusy to the task methods, which set it only after a file
        /// has been chosen, so it stays false while the file dialog is open.
        /// </summary>
        public async void SaveLicenseToFile()
        {
            await SaveLicenseToFileTask();
        }

        public async void LoadLicenseFromFile()
        {
            await LoadLicenseFromFileTask();
        }

        #endregion

        #region Binding

        private Glow.State.GlowState _saveLicenseToFileGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState SaveLicenseToFileGlowState
        {
            get => _saveLicenseToFileGlowState;

            set
            {
                Set(ref _saveLicenseToFileGlowState, value);
            }
        }

        private Glow.State.GlowState _loadLicenseFromFileGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState LoadLicenseFromFileGlowState
        {
            get => _loadLicenseFromFileGlowState;

            set
            {
                Set(ref _loadLicenseFromFileGlowState, value);
            }
        }

        /// <summary>
        /// Set by GetLicenseTask, whichever path calls it: ShowDetails, GetLicense or a successful
        /// load.
        /// </summary>
        private Glow.State.GlowState _getLicenseGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState GetLicenseGlowState
        {
            get => _getLicenseGlowState;

            set
            {
                Set(ref _getLicenseGlowState, value);
            }
        }

        private Glow.State.GlowState _setLicenseGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState SetLicenseGlowState
        {
            get => _setLicenseGlowState;

            set
            {
                Set(ref _setLicenseGlowState, value);
            }
        }

        #endregion

        #region ReaderFunctions

        /// <summary>
        /// The proposed name is the serial number followed by "_Lic", or "Reader_Lic" when the
        /// serial number is null, empty or whitespace; characters rejected by ReplaceInvalidChars
        /// become '_'.
        /// </summary>
        private async Task SaveLicenseToFileTask()
        {
            string fileName = $"{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? "Reader" : GlobalReader.SerialNumber)}_Lic";

            fileName = fileName.ReplaceInvalidChars(replacement: '_');

            DialogSaveFileViewModel dialogSaveFileViewModel = IoC.Get<DialogSaveFileViewModel>();
            dialogSaveFileViewModel.Filter = "License file|*.txt";
            dialogSaveFileViewModel.InitialFileName = fileName;
            dialogSaveFileViewModel.Title = ReaderStartV3.Properties.Resources.SaveLicenseToFile;

            // A null result means the dialog returned no file; the method then ends without
            // contacting the reader and without changing Status or IsBusy.
            string file = await _dialogManager.ShowDialogAsync(dialogSaveFileViewModel);
            if (file != null)
            {
                IsBusy = true;

                // The key written to the file is fetched from the reader at this point, not taken
                // from the License property, and it is written in full without the trimming that
                // GetLicenseTask applies. Success here means no reader error and no timeout.
                ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetLicenseKey> result = await ReaderFunctions.GetLicenseKeyTask();
                if (result.ReaderErrorCode == tReaderErrorCode.RREC_SUCCESS)
                {
                    if(!result.Timeout)
                    {
                        try
                        {
                            // File.CreateText creates or overwrites the chosen file; any exception
                            // from creating or writing it is reported by the catch below instead
                            // of escaping.
                            using (StreamWriter fileStream = File.CreateText(path: file))
                            {
                                await fileStream.WriteAsync(result.ResultData.LicenseKey);
                                await fileStream.FlushAsync();
                            }

                            Status = $"{ReaderStartV3.Properties.Resources.SaveLicenseToFile}: {ReaderStartV3.Properties.Resources.Successful}";
                            SaveLicenseToFileGlowState = Glow.State.GlowState.OK;
                            // Besides the dialog's own Status, the same text goes to every other
                            // subscriber of the event aggregator, as Info on success and as Error
                            // on each failure path.
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Info));
                        }
                        catch (Exception ex)
                        {
                            Status = $"{ReaderStartV3.Properties.Resources.SaveLicenseToFile}: {ex.Message}";
                            SaveLicenseToFileGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        Status = $"{ReaderStartV3.Properties.Resources.SaveLicenseToFile}: {ReaderStartV3.Properties.Resources.Timeout}";
                        SaveLicenseToFileGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                    }
                }
                else
                {
                    Status = $"{ReaderStartV3.Properties.Resources.SaveLicenseToFile}: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                    SaveLicenseToFileGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// If reading the file throws, license stays null and the reader is never contacted. An
        /// empty file still gives a non-null empty string, which is sent to the reader like any
        /// other content.
        /// </summary>
        private async Task LoadLicenseFromFileTask()
        {
            DialogLoadFileViewModel dialogLoadFileViewModel = IoC.Get<DialogLoadFileViewModel>();
            dialogLoadFileViewModel.Filter = "License file|*.txt";
            dialogLoadFileViewModel.Title = ReaderStartV3.Properties.Resources.LoadLicenseFromFile;

            string file = await _dialogManager.ShowDialogAsync(dialogLoadFileViewModel);
            if (file != null)
            {
                string license = null;

                try
                {
                    using (StreamReader fileStream = File.OpenText(path: file))
                    {
                        // The whole file content is sent unchanged, including any line breaks or
                        // trailing text.
                        license = await fileStream.ReadToEndAsync();
                    }
                }
                catch (Exception ex)
                {
                    Status = $"{ReaderStartV3.Properties.Resources.LoadLicenseFromFile}: {ex.Message}";
                    LoadLicenseFromFileGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                }

                if (license != null)
                {
                    IsBusy = true;

                    ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetLicenseKey> result =
                        await ReaderFunctions.SetLicenseKeyTask(licenseKey: license);

                    if (result.ReaderErrorCode == tReaderErrorCode.RREC_SUCCESS)
                    {
                        if(!result.Timeout)
                        {
                            // Unlike the save and get paths, acceptance here also requires the
                            // result flag inside ResultData to report no error.
                            if (result.ResultData.ResultFlag == tResultFlag.RRU4DOTNET_NO_ERROR)
                            {
                                Status = $"{ReaderStartV3.Properties.Resources.LoadLicenseFromFile}: {ReaderStartV3.Properties.Resources.Successful}";
                                LoadLicenseFromFileGlowState = Glow.State.GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Info));

                                // Reads _showDetails directly; when the details are visible, the
                                // shown key is refreshed to the one just stored, and otherwise
                                // License stays null.
                                if (_showDetails)
                                {
                                    await GetLicenseTask();
                                }

                                // This notification is sent only after the reader has accepted the
                                // new key; GlobalReader reloads the licence data and then tells the
                                // other parts of the program (LicenseKeyChanged).
                                await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(ReaderStartV3.Caliburn.EnumMessageType.LicenseKeyChangedInternal));
                            }
                            else
                            {
                                Status = $"{ReaderStartV3.Properties.Resources.LoadLicenseFromFile}: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}";
                                LoadLicenseFromFileGlowState = Glow.State.GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            Status = $"{ReaderStartV3.Properties.Resources.LoadLicenseFromFile}: {ReaderStartV3.Properties.Resources.Timeout}";
                            LoadLicenseFromFileGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        Status = $"{ReaderStartV3.Properties.Resources.LoadLicenseFromFile}: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                        LoadLicenseFromFileGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                    }

                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Fetches the key and cuts it just after the end marker, keeping the marker itself. The
        /// marker is 20 characters long, so if it starts at index 100 the result keeps the first
        /// 120 characters; when the marker is absent the key is kept whole. License is assigned on
        /// every path, so a failed fetch clears the shown text to null.
        /// </summary>
        private async Task GetLicenseTask()
        {
            string license = null;

            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetLicenseKey> result = await ReaderFunctions.GetLicenseKeyTask();
            if (result.ReaderErrorCode == tReaderErrorCode.RREC_SUCCESS)
            {
                if(!result.Timeout)
                {
                    license = result.ResultData.LicenseKey;
                    int index = license.IndexOf(";--- END LICENSE ---", StringComparison.InvariantCulture);
                    if (index != -1)
                    {
                        index += ";--- END LICENSE ---".Length;
                        license = license.Remove(index);
                    }

                    Status = $"GetLicense: {ReaderStartV3.Properties.Resources.Successful}";
                    GetLicenseGlowState = Glow.State.GlowState.OK;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Info));
                }
                else
                {
                    Status = $"GetLicense: {ReaderStartV3.Properties.Resources.Timeout}";
                    GetLicenseGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
                }
            }
            else
            {
                Status = $"GetLicense: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                GetLicenseGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Status, messageType: EnumMessageType.Error));
            }

            License = license;
        }

        #endregion
    }
}
