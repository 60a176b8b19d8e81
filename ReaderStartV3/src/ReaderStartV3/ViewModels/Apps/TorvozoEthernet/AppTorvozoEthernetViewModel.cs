/*
 * Drives a reader-side app through ReaderFunctions.TorvozoEthernetTask. It reads the app version,
 * the hardware key, the license key and the release key, and it reads or writes a configuration
 * made of a mode, a time-to-read value and a list of priority filter entries. Picking a tab
 * through SelectedIndex, starting the app or activating the view first refreshes AppVersion, then
 * loads that tab's data if the version flag allows it. The configuration travels as XML whose
 * names come from Strings: GetConfigurationTask parses it into Mode, TimeToRead and PrioTags, the
 * entry dialogs change PrioTags locally, and SetConfigurationTask writes everything back. Every
 * reader call reports its outcome on the event aggregator and sets a matching glow state.
 */
namespace ReaderStartV3.ViewModels.Apps.TorvozoEthernet {
    using Caliburn;
    using global::Caliburn.Micro;
    using Classes;
    using Enums;
    using global::ReaderStartV3LicenseManagement;
    using RRU4DotNet;
    using static Glow.State;
    using Helper;
    using Interfaces;
    using MahApps.Metro.Controls;
    using ReaderStartV3.ViewModels.Apps.LicenseManagement;
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using Properties;
    using ReaderFunctionsClass;
    using static ReaderFunctionsClass.ReaderFunctions;
    using System.Xml;
    using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

    /// <summary>
    /// MEF exports this view model under its own type, and NonShared gives each import a fresh
    /// instance, so all state below is per instance.
    /// </summary>
    [Export(typeof(AppTorvozoEthernetViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AppTorvozoEthernetViewModel : AppLicenseManagementClass {
        readonly IEventAggregator _eventAggregator;
        readonly IDialogManager _dialogManager;
        /// <summary>
        /// -1 means no tab has been chosen yet. DoAfterStart and DoOnActivate test it to decide
        /// between setting index 0 and reloading the current tab.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Hides the base class SelectedIndex with new. Set returns true only when the value
        /// actually changes, so assigning the same index again does not reload. The load is started
        /// without being awaited, so the setter returns before the reader calls finish.
        /// </summary>
        public new int SelectedIndex {
            get => _selectedIndex;
            set {
                if (Set(ref _selectedIndex, value)) {
                    SelectedIndexChanged(_selectedIndex);
                }
            }
        }

        /// <summary>
        /// Refreshes AppVersion before loading, because OnActivateByIndex reads
        /// AppVersion.GreaterEqual_1_99_0 and would otherwise see the value from the previous call.
        /// Nothing runs unless IsAlive is true, and IsBusy stays raised across both awaits.
        /// </summary>
        async Task SelectedIndexChanged(int selectedIndex) {
            if (IsAlive == true) {
                IsBusy = true;
                await GetVersionTask();
                await OnActivateByIndex(selectedIndex);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Index 0 loads the hardware key and then the license key, and index 1 loads the
        /// configuration. Any other index, including -1 from DoAfterStop, matches no case and does
        /// nothing.
        /// </summary>
        async Task OnActivateByIndex(int index) {
            switch (index) {
                case 0:
                    // Both tabs gate their reader calls on the version flag that GetVersionTask
                    // has just refreshed. When the flag is false, the tab's properties keep their
                    // previous values.
                    if (AppVersion.GreaterEqual_1_99_0) {
                        await GetHardwareKeyTask();
                        await GetLicenseKeyTask();
                    }
                    break;
                case 1:
                    if (AppVersion.GreaterEqual_1_99_0) {
                        await GetConfigurationTask();
                    }
                    break;
            }
        }

        /// <summary>
        /// Null until a configuration is loaded. It is also null after a load that failed early or
        /// that carried a mode value not found in ModeClass.Modes.
        /// </summary>
        AppTorvozoEthernetViewModel.ModeClass _mode;
        [DataMember]
        public AppTorvozoEthernetViewModel.ModeClass Mode {
            get => _mode;
            set {
                // CanSetConfiguration depends on Mode, so that guard is re-raised whenever Mode
                // changes.
                if (Set(ref _mode, value)) {
                    NotifyOfPropertyChange(nameof(CanSetConfiguration));
                }
            }
        }

        uint _timeToRead;
        [DataMember]
        public uint? TimeToRead {
            get => _timeToRead;
            set => Set(ref _timeToRead, value ?? default);
        }

        /// <summary>
        /// GetConfigurationTask replaces this collection as a whole, while Add, Edit, Delete and
        /// RowSelect change it in place.
        /// </summary>
        BindableCollection<AppTorvozoEthernetViewModel.PrioTagClass> _prioTags = new BindableCollection<PrioTagClass>();
        [DataMember]
        public BindableCollection<AppTorvozoEthernetViewModel.PrioTagClass> PrioTags {
            get => _prioTags;
            set => Set(ref _prioTags, value);
        }

        /// <summary>
        /// This is the selected entry. CanEdit and CanDelete both test it for null, so both guards
        /// are re-raised when it changes.
        /// </summary>
        AppTorvozoEthernetViewModel.PrioTagClass _prioTag;
        public AppTorvozoEthernetViewModel.PrioTagClass PrioTag {
            get => _prioTag;
            set {
                if (Set(ref _prioTag, value)) {
                    NotifyOfPropertyChange(nameof(CanEdit));
                    NotifyOfPropertyChange(nameof(CanDelete));
                }
            }
        }

        /// <summary>
        /// IsBusy stays true while the reader call and the XML parsing run.
        /// </summary>
        public async void GetConfiguration() {
            IsBusy = true;
            await GetConfigurationTask();
            IsBusy = false;
        }

        /// <summary>
        /// Under Caliburn.Micro's Can-prefix convention this property guards SetConfiguration.
        /// SetConfigurationTask dereferences _mode, so a null Mode must keep that action disabled.
        /// </summary>
        public bool CanSetConfiguration => Mode != null;

        public async void SetConfiguration() {
            IsBusy = true;
            await SetConfigurationTask();
            IsBusy = false;
        }

        public async void Add() {
            // A fresh entry starts with bit pointer 32, mask length 0, null mask data, priority 0,
            // no key-tag check and company 0. The same object is added when the dialog returns
            // true, so any changes the dialog makes to it are kept.
            PrioTagClass prioTag = new PrioTagClass(bitPointer: 32, maskLength: 0, maskData: default, priority: 0, checkForKeyTag: false, companyID: 0);
            // The new entry is not in the list yet, so every listed entry's priority goes into
            // the set, whether or not a row is selected.
            AppTorvozoEthernetAddEditPriorityViewModel dialogViewModel = new AppTorvozoEthernetAddEditPriorityViewModel(prioTag, PrioTags.Select(c => c.Priority), EnumAddEditDelete.Add);
            // Only a true dialog result adds the entry. Hint marks a local change, and
            // SetConfigurationTask later replaces it with OK or Error.
            if (await _dialogManager.ShowDialogAsync<bool>(dialogViewModel)) {
                PrioTags.Add(prioTag);
                SetConfigurationGlowState = GlowState.Hint;
            }
        }

        public bool CanEdit => PrioTag != null;

        public async void Edit() {
            // The dialog gets a copy, so cancelling it leaves the listed entry untouched.
            PrioTagClass prioTag = new PrioTagClass(bitPointer: _prioTag.BitPointer, maskLength: _prioTag.MaskLength, maskData: _prioTag.MaskData, priority: _prioTag.Priority, checkForKeyTag: _prioTag.CheckForKeyTag, companyID: _prioTag.CompanyID);
            // The priorities of all other entries are passed. The selected entry's own priority is
            // left out, so an unchanged priority does not appear among them.
            AppTorvozoEthernetAddEditPriorityViewModel dialogViewModel = new AppTorvozoEthernetAddEditPriorityViewModel(prioTag, PrioTags.Where(c => c != _prioTag).Select(c => c.Priority), EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync<bool>(dialogViewModel)) {
                // The copy replaces the original at the same index, which keeps the list order.
                // PrioTag is then pointed at the copy, because the old object is no longer in the
                // list.
                PrioTags[PrioTags.IndexOf(_prioTag)] = prioTag;
                PrioTag = prioTag;
                SetConfigurationGlowState = GlowState.Hint;
            }
        }

        public bool CanDelete => PrioTag != null;

        public async void Delete() {
            // No copy is needed because nothing is edited here, so the original entry is passed
            // with the Delete mode.
            AppTorvozoEthernetAddEditPriorityViewModel dialogViewModel = new AppTorvozoEthernetAddEditPriorityViewModel(_prioTag, PrioTags.Where(c => c != _prioTag).Select(c => c.Priority), EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync<bool>(dialogViewModel)) {
                PrioTags.Remove(_prioTag);
                // Clearing the selection afterwards disables CanEdit and CanDelete again.
                PrioTag = null;
                SetConfigurationGlowState = GlowState.Hint;
            }
        }

        /// <summary>
        /// The five glow states are plain bindable values. Each operation sets OK or Error when it
        /// completes, and local list changes set SetConfigurationGlowState to Hint.
        /// </summary>
        GlowState _getConfigurationGlowState;
        public GlowState GetConfigurationGlowState {
            get => _getConfigurationGlowState;
            set => Set(ref _getConfigurationGlowState, value);
        }

        GlowState _setConfigurationGlowState;
        public GlowState SetConfigurationGlowState {
            get => _setConfigurationGlowState;
            set => Set(ref _setConfigurationGlowState, value);
        }

        GlowState _addGlowState;
        public GlowState AddGlowState {
            get => _addGlowState;
            set => Set(ref _addGlowState, value);
        }

        GlowState _editGlowState;
        public GlowState EditGlowState {
            get => _editGlowState;
            set => Set(ref _editGlowState, value);
        }

        GlowState _deleteGlowState;
        public GlowState DeleteGlowState {
            get => _deleteGlowState;
            set => Set(ref _deleteGlowState, value);
        }

        /// <summary>
        /// GetVersionTask refills this on every tab change, start and activation, and its flags
        /// gate the reader calls in OnActivateByIndex.
        /// </summary>
        public VersionClass AppVersion { get; } = new VersionClass();

        /// <summary>
        /// MEF supplies the event aggregator and the dialog manager through this constructor.
        /// </summary>
        [ImportingConstructor]
        public AppTorvozoEthernetViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager) {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
        }

        async Task GetVersionTask() {
            ushort major = default;
            ushort minor = default;
            ushort patch = default;
            uint build = default;
            string hash = default;
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.GetVersion);
            // Needs a non-null reply with an OK code, no timeout, an OK flag and at least 10
            // bytes. Three 16-bit values and one 32-bit value, all little-endian, fill bytes 0 to
            // 9.
            if (appResult != null && appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK && !appResult.Timeout && appResult.ResultFlag == tResultFlag.RCU_RESULT_OK && appResult.ResultData != null && appResult.ResultData.Length > 9) {
                Span<byte> resultData = appResult.ResultData.AsSpan();
                // Example: the bytes 01 00 02 00 03 00 04 00 00 00 give major 1, minor 2, patch 3
                // and build 4.
                major = BinaryPrimitives.ReadUInt16LittleEndian(resultData.Slice(0));
                minor = BinaryPrimitives.ReadUInt16LittleEndian(resultData.Slice(2));
                patch = BinaryPrimitives.ReadUInt16LittleEndian(resultData.Slice(4));
                build = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(6));
                // Everything from byte 10 onward is ASCII text with trailing NUL padding trimmed.
                // A reply of exactly 10 bytes yields an empty hash.
                hash = Encoding.ASCII.GetString(resultData.Slice(10).ToArray()).TrimEnd('\0');
            }
            // This runs in every case, so a failed or short reply resets the stored version to
            // zeros and a null hash.
            AppVersion.Set(major, minor, patch, build, hash);
        }

        /// <summary>
        /// The parsed values are gathered in locals and assigned to the properties only at the end,
        /// whatever the outcome. A reply that fails before parsing leaves Mode null, TimeToRead 0
        /// and PrioTags empty. An exception during parsing keeps whatever was read before it.
        /// </summary>
        async Task GetConfigurationTask() {
            ModeClass mode = default;
            uint timeToRead = default;
            BindableCollection<PrioTagClass> prioTags = new BindableCollection<PrioTagClass>();
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.GetConfig);
            // The checks run in this order: reader error code, timeout, result flag, then presence
            // of data. The first one that fails decides the status message and sets the Error
            // glow.
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        if (appResult.ResultData != null) {
                            try {
                                using (MemoryStream memoryStream = new MemoryStream(appResult.ResultData)) {
                                    XmlDocument xmlDocument = new XmlDocument();
                                    // The expected shape, using the element names from Strings, is
                                    // <TorvozoEthernetConfiguration><Mode
                                    // TimeToRead="500">2</Mode><FilterEntries><FilterEntry>…</FilterEntry></FilterEntries></TorvozoEthernetConfiguration>.
                                    // Malformed XML throws and is reported by the catch below.
                                    xmlDocument.Load(memoryStream);
                                    XmlNode modeNode = xmlDocument.SelectSingleNode(Strings.TorvozoEthernetConfiguration + "/" + Strings.Mode);
                                    if (modeNode != null) {
                                        // The text must parse as a byte and match a value in
                                        // ModeClass.Modes. "2" gives Mode2, while "7" or "x"
                                        // leaves mode null, which also disables SetConfiguration.
                                        if (byte.TryParse(modeNode.InnerText, out byte modeValue)) {
                                            mode = ModeClass.Modes.FirstOrDefault(c => ((byte)c.Value) == modeValue);
                                        }
                                        // A missing or non-numeric TimeToRead attribute makes
                                        // TryParse yield 0. With the example shape above, the
                                        // result is 500.
                                        uint.TryParse(modeNode.Attributes?[Strings.TimeToRead]?.Value, out timeToRead);
                                    } else {
                                        // With no Mode element at all, the mode falls back to
                                        // Mode0 and TimeToRead stays 0.
                                        mode = ModeClass.Mode0;
                                    }
                                    // A missing FilterEntries element is not an error. PrioTags
                                    // then ends up empty.
                                    XmlNode filterEntriesNode = xmlDocument.SelectSingleNode(Strings.TorvozoEthernetConfiguration + "/" + Strings.FilterEntries);
                                    if (filterEntriesNode != null) {
                                        XmlNodeList filterEntryNodes = filterEntriesNode.SelectNodes(Strings.FilterEntry);
                                        if (filterEntryNodes != null) {
                                            // Each FilterEntry needs BitPointer, MaskLength,
                                            // Priority, CheckForKeyTag and a company element that
                                            // all parse. If any of them fails, that entry is
                                            // skipped without a message and the remaining entries
                                            // are still read.
                                            foreach (XmlNode filterEntryNode in filterEntryNodes) {
                                                uint bitPointer;
                                                if (uint.TryParse(filterEntryNode.SelectSingleNode(Strings.BitPointer)?.InnerText, out bitPointer)) {
                                                    byte maskLength;
                                                    if (byte.TryParse(filterEntryNode.SelectSingleNode(Strings.MaskLength)?.InnerText, out maskLength)) {
                                                        // MaskData is not parsed. It is kept as text and is
                                                        // null when the element is missing.
                                                        string maskData = filterEntryNode.SelectSingleNode(Strings.MaskData)?.InnerText;
                                                        byte priority;
                                                        if (byte.TryParse(filterEntryNode.SelectSingleNode(Strings.Priority)?.InnerText, out priority)) {
                                                            bool checkForKeyTag;
                                                            // bool.TryParse accepts True or False in any letter
                                                            // case, which covers the form that
                                                            // SetConfigurationTask writes.
                                                            if (bool.TryParse(filterEntryNode.SelectSingleNode(Strings.CheckForKeyTag)?.InnerText, out checkForKeyTag)) {
                                                                ushort companyID;
                                                                // The company element is looked up as CompanyID
                                                                // first and, if that is absent, as CompanyId.
                                                                if (ushort.TryParse(filterEntryNode.SelectSingleNode(Strings.CompanyID)?.InnerText ?? filterEntryNode.SelectSingleNode(Strings.CompanyId)?.InnerText, out companyID)) {
                                                                    prioTags.Add(new PrioTagClass(bitPointer: bitPointer, maskLength: maskLength, maskData: maskData, priority: priority, checkForKeyTag: checkForKeyTag, companyID: companyID));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Success is reported even when some entries were skipped.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {Resources.Successful}"));
                                GetConfigurationGlowState = GlowState.OK;
                            } catch (Exception ex) {
                                // Only exceptions from loading or walking the XML land here, and
                                // the exception message becomes the status text.
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {ex.Message}", EnumMessageType.Error));
                                GetConfigurationGlowState = GlowState.Error;
                            }
                        } else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {Resources.NoData}", EnumMessageType.Error));
                            GetConfigurationGlowState = GlowState.Error;
                        }
                    } else {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}", EnumMessageType.Error));
                        GetConfigurationGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {Resources.Timeout}", EnumMessageType.Error));
                    GetConfigurationGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetConfiguration)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                GetConfigurationGlowState = GlowState.Error;
            }
            Mode = mode;
            TimeToRead = timeToRead;
            PrioTags = prioTags;
        }

        /// <summary>
        /// Serialises Mode, TimeToRead and PrioTags into the same XML shape that
        /// GetConfigurationTask reads, then sends the bytes with SetConfig.
        /// </summary>
        async Task SetConfigurationTask() {
            byte[] configurationData;
            using (MemoryStream memoryStream = new MemoryStream()) {
                // The settings come from App.XmlWriterSettingsReader. The writer is disposed
                // before ToArray, so all of its output is in the stream when the bytes are taken.
                using (var xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader)) {
                    await xmlWriter.WriteStartElementAsync(null, Strings.TorvozoEthernetConfiguration, null);
                    await xmlWriter.WriteStartElementAsync(null, Strings.Mode, null);
                    // The attribute has to be written before the element's text content.
                    await xmlWriter.WriteAttributeStringAsync(null, Strings.TimeToRead, null, _timeToRead.ToString());
                    // The mode is written as its numeric value, so Mode2 becomes "2". This line
                    // dereferences _mode, which is why CanSetConfiguration checks Mode for null.
                    await xmlWriter.WriteStringAsync(((byte)_mode.Value).ToString());
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteStartElementAsync(null, Strings.FilterEntries, null);
                    // Entries are written in list order, and the company element is written only
                    // with the CompanyID spelling.
                    foreach (PrioTagClass prioTag in _prioTags) {
                        await xmlWriter.WriteStartElementAsync(null, Strings.FilterEntry, null);
                        await xmlWriter.WriteElementStringAsync(null, Strings.BitPointer, null, prioTag.BitPointer.ToString());
                        await xmlWriter.WriteElementStringAsync(null, Strings.MaskLength, null, prioTag.MaskLength.ToString());
                        await xmlWriter.WriteElementStringAsync(null, Strings.MaskData, null, prioTag.MaskData);
                        await xmlWriter.WriteElementStringAsync(null, Strings.Priority, null, prioTag.Priority.ToString());
                        // bool.ToString gives True or False, which bool.TryParse reads back on the
                        // next load.
                        await xmlWriter.WriteElementStringAsync(null, Strings.CheckForKeyTag, null, prioTag.CheckForKeyTag.ToString());
                        await xmlWriter.WriteElementStringAsync(null, Strings.CompanyID, null, prioTag.CompanyID.ToString());
                        await xmlWriter.WriteEndElementAsync();
                    }
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.FlushAsync();
                }
                await memoryStream.FlushAsync();
                configurationData = memoryStream.ToArray();
            }
            // The XML bytes form the SetConfig payload. The same four-stage result check used by
            // the other reader calls follows.
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.SetConfig, configurationData);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetConfiguration)}: {Resources.Successful}"));
                        SetConfigurationGlowState = GlowState.OK;
                    } else {
                        // When the result flag fails, any reply bytes are decoded as UTF-8 and
                        // appended to the error message. The license methods use ASCII for the
                        // same purpose.
                        string data = null;
                        if (appResult.ResultData?.Length > 0) {
                            data = ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0');
                        }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetConfiguration)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}{data}", EnumMessageType.Error));
                        SetConfigurationGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetConfiguration)}: {Resources.Timeout}", EnumMessageType.Error));
                    SetConfigurationGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetConfiguration)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                SetConfigurationGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// On the first start, setting index 0 goes through the setter and loads that tab. Later
        /// starts keep the stored index, and since Set would see no change, SelectedIndexChanged is
        /// called directly to reload.
        /// </summary>
        public override async Task DoAfterStart() {
            if (_selectedIndex == -1) {
                SelectedIndex = 0;
            } else {
                await SelectedIndexChanged(_selectedIndex);
            }
        }

        /// <summary>
        /// Resetting to -1 makes the next start take the first branch of DoAfterStart. The setter
        /// still starts SelectedIndexChanged(-1), which at most refreshes the version, because -1
        /// matches no case in OnActivateByIndex.
        /// </summary>
        public override Task DoAfterStop() {
            SelectedIndex = -1;
            return base.DoAfterStop();
        }

        /// <summary>
        /// Uses the same branching as DoAfterStart, but only when IsAlive is true.
        /// </summary>
        public override async Task DoOnActivate() {
            if (IsAlive == true) {
                if (_selectedIndex == -1) {
                    SelectedIndex = 0;
                } else {
                    await SelectedIndexChanged(_selectedIndex);
                }
            }
        }

        /// <summary>
        /// These license overrides wrap the private tasks with IsBusy.
        /// </summary>
        public override async Task GetHardwareKey() {
            IsBusy = true;
            await GetHardwareKeyTask();
            IsBusy = false;
        }

        public override async Task GetLicenseKey() {
            IsBusy = true;
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        /// <summary>
        /// After the key is sent, the license data is read back so the properties show what the
        /// reader now holds, whether or not the write succeeded.
        /// </summary>
        public override async Task SetLicenseKey() {
            IsBusy = true;
            await SetLicenseKeyTask();
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        public override async Task GetReleaseKey() {
            IsBusy = true;
            await GetReleaseKeyTask();
            IsBusy = false;
        }

        public override async Task ActivateLicense() {
            // The activation dialog receives this instance as its LicenseManagementViewModel.
            WindowLicenseManagementActivateViewModel activateDialogViewModel = IoC.Get<WindowLicenseManagementActivateViewModel>();
            activateDialogViewModel.LicenseManagementViewModel = this;
            await _dialogManager.ShowDialogAsync(activateDialogViewModel);
        }

        public override async Task ReleaseLicense() {
            // A Yes/No confirmation comes first. Any answer other than Yes ends here without
            // contacting the reader.
            WindowMessageBoxViewModel releaseLicenseMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.ReleaseLicense, $"{Resources.AreYouSureToReleaseLicense}\r\n\r\n{Resources.Continue}?", MessageBoxImage.Exclamation, MessageBoxButton.YesNo);
            if (await _dialogManager.ShowDialogAsync<MessageBoxResult>(releaseLicenseMessageBoxViewModel) == MessageBoxResult.Yes) {
                WindowLicenseManagementReleaseViewModel releaseDialogViewModel = IoC.Get<WindowLicenseManagementReleaseViewModel>();
                releaseDialogViewModel.LicenseManagementViewModel = this;
                await _dialogManager.ShowDialogAsync(releaseDialogViewModel);
            }
        }

        async Task GetHardwareKeyTask() {
            // HardwareKey is assigned in every outcome: the trimmed ASCII reply on success, or
            // null on any failure.
            string hardwareKey = default;
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.GetHardwareKey);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        // An OK result with empty or missing data is still treated as an error and
                        // reported as NoData.
                        if (appResult.ResultData?.Length > 0) {
                            hardwareKey = Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetHardwareKey)}: {Resources.Successful}"));
                            GetHardwareKeyGlowState = GlowState.OK;
                        } else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetHardwareKey)}: {Resources.NoData}", EnumMessageType.Error));
                            GetHardwareKeyGlowState = GlowState.Error;
                        }
                    } else {
                        // When the result flag fails, any reply bytes are read as ASCII text and
                        // appended to the error message.
                        string data = null;
                        if (appResult.ResultData?.Length > 0) {
                            data = ": " + Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                        }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetHardwareKey)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}{data}", EnumMessageType.Error));
                        GetHardwareKeyGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetHardwareKey)}: {Resources.Timeout}", EnumMessageType.Error));
                    GetHardwareKeyGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetHardwareKey)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                GetHardwareKeyGlowState = GlowState.Error;
            }
            HardwareKey = hardwareKey;
        }

        /// <summary>
        /// The reply layout is a NUL-terminated ASCII license key, one byte of key type, a 32-bit
        /// little-endian licenseData, a 32-bit little-endian licenseDataDemo and one byte of
        /// license type. Each field is read only if enough bytes remain. Once one is short,
        /// bytesLeft drops to 0 and the later fields keep their defaults.
        /// </summary>
        async Task GetLicenseKeyTask() {
            string licenseKey = default;
            LicenseKeyType licenseKeyType = default;
            uint licenseData = default;
            uint licenseDataDemo = default;
            // LicenseType starts at None explicitly, while the other fields start at their type's
            // default.
            LicenseType licenseType = LicenseType.None;
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.GetLicenseKey);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        // More than one byte is required, so an OK reply of 0 or 1 byte is
                        // reported as NoData.
                        if (appResult.ResultData?.Length > 1) {
                            int bytesLeft = appResult.ResultData.Length;
                            int offset = default;
                            // Finds the NUL that ends the key. Without one, nothing is parsed and
                            // every field keeps its default, yet success is still reported.
                            int position = Array.IndexOf(appResult.ResultData, (byte)0, offset);
                            if (position != -1) {
                                // Turns the NUL's index into a byte count, measured from offset,
                                // that includes the NUL. Example: "AB\0" gives index 2 and count
                                // 3, so the key is "AB" after trimming and offset moves to 3.
                                position++;
                                position -= offset;
                                licenseKey = Encoding.ASCII.GetString(appResult.ResultData, offset, position).TrimEnd('\0');
                                // bytesLeft and offset advance together after every field, so
                                // offset always points at the next unread byte.
                                bytesLeft -= position;
                                offset += position;
                            } else {
                                // Zeroing bytesLeft makes every later length check fail.
                                bytesLeft = default;
                            }
                            if (bytesLeft >= 1) {
                                // The byte is cast with no range check, so a value outside
                                // LicenseKeyType still comes through as a number.
                                licenseKeyType = (LicenseKeyType)appResult.ResultData[offset];
                                bytesLeft--;
                                offset++;
                            } else {
                                bytesLeft = default;
                            }
                            if (bytesLeft >= 4) {
                                // The bytes are assembled little-endian, so 10 27 00 00 gives
                                // 0x2710, which is 10000.
                                licenseData = appResult.ResultData[offset] | (uint)(appResult.ResultData[offset + 1] << 8) | (uint)(appResult.ResultData[offset + 2] << 16) | (uint)(appResult.ResultData[offset + 3] << 24);
                                bytesLeft -= 4;
                                offset += 4;
                            } else {
                                bytesLeft = default;
                            }
                            if (bytesLeft >= 4) {
                                licenseDataDemo = appResult.ResultData[offset] | (uint)(appResult.ResultData[offset + 1] << 8) | (uint)(appResult.ResultData[offset + 2] << 16) | (uint)(appResult.ResultData[offset + 3] << 24);
                                bytesLeft -= 4;
                                offset += 4;
                            } else {
                                bytesLeft = default;
                            }
                            // The license type needs only one more byte. Offset and bytesLeft are
                            // not advanced here because nothing is read after it.
                            if (bytesLeft >= 1) {
                                licenseType = (LicenseType)appResult.ResultData[offset];
                            }
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetLicenseKey)}: {Resources.Successful}"));
                            GetLicenseKeyGlowState = GlowState.OK;
                        } else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetLicenseKey)}: {Resources.NoData}", EnumMessageType.Error));
                            GetLicenseKeyGlowState = GlowState.Error;
                        }
                    } else {
                        string data = null;
                        if (appResult.ResultData?.Length > 0) {
                            data = ": " + Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                        }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetLicenseKey)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}{data}", EnumMessageType.Error));
                        GetLicenseKeyGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetLicenseKey)}: {Resources.Timeout}", EnumMessageType.Error));
                    GetLicenseKeyGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetLicenseKey)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                GetLicenseKeyGlowState = GlowState.Error;
            }
            // All five properties are overwritten in every outcome, so a failed read resets them
            // to their defaults.
            LicenseKey = licenseKey;
            LicenseKeyType = licenseKeyType;
            LicenseData = licenseData;
            LicenseDataDemo = licenseDataDemo;
            LicenseType = licenseType;
        }

        async Task SetLicenseKeyTask() {
            // The key is sent as ASCII with one trailing zero byte, the same NUL-terminated form
            // that GetLicenseKeyTask parses.
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.SetLicenseKey, Encoding.ASCII.GetBytes($"{LicenseKey}{(char)0}"));
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetLicenseKey)}: {Resources.Successful}"));
                        SetLicenseKeyGlowState = GlowState.OK;
                    } else {
                        string data = null;
                        if (appResult.ResultData?.Length > 0) {
                            data = ": " + Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                        }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetLicenseKey)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}{data}", EnumMessageType.Error));
                        SetLicenseKeyGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetLicenseKey)}: {Resources.Timeout}", EnumMessageType.Error));
                    SetLicenseKeyGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(SetLicenseKey)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                SetLicenseKeyGlowState = GlowState.Error;
            }
        }

        async Task GetReleaseKeyTask() {
            string releaseKey = default;
            // On a non-empty OK reply, the trimmed ASCII text becomes ReleaseKey. ReleaseKey is
            // null after any failure.
            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.TorvozoEthernetTask(EnumTorvozoEthernet.ReleaseLicenseKey);
            if (appResult.ReaderErrorCode == tReaderErrorCode.RRU_OK) {
                if (!appResult.Timeout) {
                    if (appResult.ResultFlag == tResultFlag.RCU_RESULT_OK) {
                        if (appResult.ResultData?.Length > 0) {
                            releaseKey = Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                            // The hardware and license keys are read again so those properties
                            // reflect the reader after this call. Success is reported after these
                            // two reads, whatever their own outcome.
                            await GetHardwareKeyTask();
                            await GetLicenseKeyTask();
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetReleaseKey)}: {Resources.Successful}"));
                            GetReleaseKeyGlowState = GlowState.OK;
                        } else {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetReleaseKey)}: {Resources.NoData}", EnumMessageType.Error));
                            GetReleaseKeyGlowState = GlowState.Error;
                        }
                    } else {
                        string data = null;
                        if (appResult.ResultData?.Length > 0) {
                            data = ": " + Encoding.ASCII.GetString(appResult.ResultData).TrimEnd('\0');
                        }
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetReleaseKey)}: {TranslateResultFlag.Translate(appResult.ResultFlag)}{data}", EnumMessageType.Error));
                        GetReleaseKeyGlowState = GlowState.Error;
                    }
                } else {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetReleaseKey)}: {Resources.Timeout}", EnumMessageType.Error));
                    GetReleaseKeyGlowState = GlowState.Error;
                }
            } else {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {nameof(GetReleaseKey)}: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}", EnumMessageType.Error));
                GetReleaseKeyGlowState = GlowState.Error;
            }
            ReleaseKey = releaseKey;
        }

        /// <summary>
        /// Edits the row that is passed in rather than PrioTag. Like Edit, it works on a copy,
        /// leaves out that row's own priority, and on a true result puts the copy at the row's
        /// index and selects it.
        /// </summary>
        public async void RowSelect(PrioTagClass prioTag) {
            PrioTagClass editPrioTag = new PrioTagClass(bitPointer: prioTag.BitPointer, maskLength: prioTag.MaskLength, maskData: prioTag.MaskData, priority: prioTag.Priority, checkForKeyTag: prioTag.CheckForKeyTag, companyID: prioTag.CompanyID);
            AppTorvozoEthernetAddEditPriorityViewModel dialogViewModel = new AppTorvozoEthernetAddEditPriorityViewModel(editPrioTag, PrioTags.Where(c => c != prioTag).Select(c => c.Priority), EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync<bool>(dialogViewModel)) {
                PrioTags[PrioTags.IndexOf(prioTag)] = editPrioTag;
                PrioTag = editPrioTag;
                SetConfigurationGlowState = GlowState.Hint;
            }
        }

        /// <summary>
        /// Each mode pairs display text in Key with a numeric Value. GetConfigurationTask looks
        /// modes up by value, and equality depends on Value alone.
        /// </summary>
        internal class ModeClass {
            internal enum EnumMode {
                Mode0 = 0,
                Mode1 = 1,
                Mode2 = 2
            }

            public string Key { get; }
            public EnumMode Value { get; }
            public ModeClass(string key, EnumMode value) {
                Key = key;
                Value = value;
            }

            public static ModeClass Mode0 { get; } = new ModeClass("Mode 0 - Only TORVOZO tags are allowed", EnumMode.Mode0);
            public static ModeClass Mode1 { get; } = new ModeClass("Mode 1 - All tags are allowed", EnumMode.Mode1);
            public static ModeClass Mode2 { get; } = new ModeClass("Mode 2 - Get tag by priority", EnumMode.Mode2);
            /// <summary>
            /// Lookups by value in GetConfigurationTask search this list, so a mode is recognised
            /// in a reply only if it appears here.
            /// </summary>
            public static List<ModeClass> Modes { get; } = new List<ModeClass>(3) { Mode0, Mode1, Mode2 };
            #region
            /// <summary>
            /// Equality uses Value alone, so any two ModeClass objects with the same Value are
            /// equal regardless of Key.
            /// </summary>
            protected bool Equals(ModeClass other) => Value == other.Value;

            public override bool Equals(object other) {
                if (other is null) {
                    return false;
                }
                if (ReferenceEquals(this, other)) {
                    return true;
                }
                // The types must match exactly, so an instance of a subclass never equals a
                // ModeClass with the same Value.
                return other.GetType() == GetType() && Equals((ModeClass)other);
            }

            /// <summary>
            /// The hash is the enum's integer value, which stays consistent with the Value-based
            /// equality.
            /// </summary>
            public override int GetHashCode() => (int)Value;
            /// <summary>
            /// These operators call the static object.Equals, which handles null on either side
            /// before reaching the override. That is why Mode != null in CanSetConfiguration works
            /// when Mode is null.
            /// </summary>
            public static bool operator ==(ModeClass left, ModeClass right) => Equals(left, right);
            public static bool operator !=(ModeClass left, ModeClass right) => !Equals(left, right);
            #endregion
        }

        /// <summary>
        /// A bindable filter entry. The constructor sets the backing fields directly, so no change
        /// notifications fire while an entry is built, but each property setter raises one through
        /// Caliburn's Set.
        /// </summary>
        internal class PrioTagClass : PropertyChangedBase {
            public PrioTagClass(uint bitPointer, byte maskLength, string maskData, byte priority, bool checkForKeyTag, ushort companyID) {
                _bitPointer = bitPointer;
                _maskLength = maskLength;
                _maskData = maskData;
                _priority = priority;
                _checkForKeyTag = checkForKeyTag;
                _companyID = companyID;
            }

            uint _bitPointer;
            public uint BitPointer {
                get => _bitPointer;
                set => Set(ref _bitPointer, value);
            }
            byte _maskLength;
            public byte MaskLength {
                get => _maskLength;
                set => Set(ref _maskLength, value);
            }

            string _maskData;
            public string MaskData {
                get => _maskData;
                set => Set(ref _maskData, value);
            }

            byte _priority;
            public byte Priority {
                get => _priority;
                set => Set(ref _priority, value);
            }

            bool _checkForKeyTag;
            public bool CheckForKeyTag {
                get => _checkForKeyTag;
                set => Set(ref _checkForKeyTag, value);
            }

            ushort _companyID;
            public ushort CompanyID {
                get => _companyID;
                set => Set(ref _companyID, value);
            }
        }

        /// <summary>
        /// Each constant equals its own identifier through nameof, so these are the literal XML
        /// element and attribute names. CompanyId is only ever read, as a fallback spelling, and
        /// never written.
        /// </summary>
        private static class Strings {
            internal const string TorvozoEthernetConfiguration = nameof(TorvozoEthernetConfiguration);
            internal const string Mode = nameof(Mode);
            internal const string TimeToRead = nameof(TimeToRead);
            internal const string FilterEntries = nameof(FilterEntries);
            internal const string FilterEntry = nameof(FilterEntry);
            internal const string BitPointer = nameof(BitPointer);
            internal const string MaskLength = nameof(MaskLength);
            internal const string MaskData = nameof(MaskData);
            internal const string Priority = nameof(Priority);
            internal const string CheckForKeyTag = nameof(CheckForKeyTag);
            internal const string CompanyID = nameof(CompanyID);
            internal const string CompanyId = nameof(CompanyId);
        }
    }
}
