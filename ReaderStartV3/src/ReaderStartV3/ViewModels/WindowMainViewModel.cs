/*
 * Main window view model that hosts the tab view models, a filtered status log, a language menu,
 * the reader maintenance dialogs and an update notifier. It subscribes on the UI thread to four
 * message kinds through the event aggregator. Status entries are time-stamped, stored, capped and
 * written to a log. Caliburn messages change the title or react to reader events, flyouts are
 * shown one per type, and version reports are compared with the update list fetched from the
 * server. CheckForUpdatesTask loads that list into _updates and then publishes version events for
 * the application and for the connected reader; these come back to HandleAsync(UpdateEventClass),
 * which fills the two available-update lists that the update flyout shows. Closing is intercepted
 * once so the tab, the reader connection and the subscription are released before the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows;
using System.Xml;
using Caliburn.Micro;
using MahApps.Metro.Controls.Dialogs;
using RRU4DotNet;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.OEM;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    // ReSharper disable once RedundantExtendsListEntry
    [Export(typeof(WindowMainViewModel))]
    public sealed class WindowMainViewModel : Screen,
                                              IHandle<CaliburnMessageClass>,
                                              IHandle<StatusDataClass>,
                                              IHandle<FlyoutBaseViewModel>,
                                              IHandle<UpdateEventClass>
    {
        /// <summary>
        /// Thirty-two bytes, the length of a SHA-256 digest. ShowPasswordBox compares the digest of
        /// the entered password byte by byte with this array and with _servicePasswordHash, and a
        /// match with either one is accepted.
        /// </summary>
        private static readonly byte[] _dmPasswordHash = new byte[32];
        private static readonly byte[] _servicePasswordHash = new byte[32];
        private readonly IDialogCoordinator _dialogCoordinator;
        private readonly IDialogManager _dialogManager;
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Busy flags behind the Caliburn guard properties CanLoadRFIDConfigurationDefaults and
        /// CanReaderErrorStatus, so each of those actions is disabled while it runs.
        /// </summary>
        private bool _loadRFIDConfigurationDefaultsIsBusy;
        private bool _getReaderErrorStatusIsBusy;
        private bool _newUpdatesAvailable;
        /// <summary>
        /// Set while the login dialog is open, so a second call of ShowPasswordBox during that time
        /// does nothing instead of opening another dialog.
        /// </summary>
        private bool _passwordBoxShowing;
        private TabViewModelClass _selectedItem;
        private bool _isPaneOpen;
        /// <summary>
        /// Wraps _status so StatusView can hide entries by message type without removing them from
        /// the collection that is copied, saved and capped.
        /// </summary>
        private readonly CollectionViewSource _statusCollectionViewSource;
        private string _title = "ReaderStart v4";
        public IGlobalReader GlobalReader { get; }
        public OEMSettings OEMSettings { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public List<TabViewModelClass> Items { get; }
        public List<MenuItemLanguageClass> Languages { get; } = new List<MenuItemLanguageClass>();
        public BindableCollection<FlyoutBaseViewModel> FlyoutViewModels { get; } = new BindableCollection<FlyoutBaseViewModel>();
        /// <summary>
        /// Every status entry received, already prefixed with time and type; HandleAsync keeps it
        /// at no more than 10000 entries by dropping the oldest.
        /// </summary>
        private readonly BindableCollection<StatusDataClass> _status = new BindableCollection<StatusDataClass>();
        /// <summary>
        /// Update entries parsed from the server document. Each one is unique by Name and
        /// FileRemote and collects every Update ID that lists it.
        /// </summary>
        private readonly List<UpdateClass> _updates = new List<UpdateClass>();
        /// <summary>
        /// True until the first close attempt. OnClosing uses it to cancel that attempt, clean up,
        /// and then let the second attempt through.
        /// </summary>
        private bool _cleanUpBeforeClose = true;
        /// <summary>
        /// Server updates newer than the running application, kept apart from the per-reader list
        /// so that a reader disconnect clears only the per-reader one.
        /// </summary>
        private readonly List<UpdateClass> _availableUpdatesPerReaderStart = new List<UpdateClass>();
        private readonly List<UpdateClass> _availableUpdatesPerReader = new List<UpdateClass>();

        [ImportingConstructor]
        public WindowMainViewModel(IEventAggregator eventAggregator,
                                   IDialogManager dialogManager,
                                   IDialogCoordinator dialogCoordinator,
                                   IGlobalReader globalReader,
                                   OEMSettings oemSettings,
                                   ApplicationSettings applicationSettings,
                                   [ImportMany] IEnumerable<TabViewModelClass> items)
        {
            _eventAggregator = eventAggregator;
            // Handlers run on the UI thread, so they may change bound collections such as _status
            // and FlyoutViewModels directly.
            _eventAggregator.SubscribeOnUIThread(this);

            _dialogManager = dialogManager;
            _dialogCoordinator = dialogCoordinator;
            GlobalReader = globalReader;
            OEMSettings = oemSettings;

            ApplicationSettings = applicationSettings;
            // Changing one of the visibility flags re-runs the status filter (see
            // ApplicationSettingsPropertyChanged).
            ApplicationSettings.PropertyChanged += ApplicationSettingsPropertyChanged;

            _statusCollectionViewSource = new CollectionViewSource
            {
                Source = _status
            };

            // Error, Info, Going and Warning entries are hidden only while their flag is off, with
            // Going sharing ShowStatusInfo; Debug and DebugError are always hidden. When a
            // when-guard is false the switch falls through to return true, so a Warning entry with
            // ShowStatusWarning on stays visible. Objects that are not a StatusDataClass are
            // hidden.
            StatusView.Filter = item =>
            {
                if (item is StatusDataClass status)
                {
                    switch (status.MessageType)
                    {
                        case EnumMessageType.Error when !ApplicationSettings.ShowStatusError:
                        case EnumMessageType.Info when !ApplicationSettings.ShowStatusInfo:
                        case EnumMessageType.Going when !ApplicationSettings.ShowStatusInfo:
                        case EnumMessageType.Warning when !ApplicationSettings.ShowStatusWarning:
                        case EnumMessageType.Debug:
                        case EnumMessageType.DebugError:
                            return false;
                    }

                    return true;
                }

                return false;
            };

            // Tabs are ordered by their runtime type through TabViewModelComparer. Assigning the
            // first one goes through the SelectedItem setter, which also activates it.
            Items = items.OrderBy(c => c.GetType(), new TabViewModelComparer()).ToList();
            SelectedItem = Items.FirstOrDefault();

            // LCID 1033 is English (United States). It is always the first menu entry, so it
            // becomes the fallback when the saved LCID matches nothing.
            var englishUs = new CultureInfo(1033);
            Languages.Add(new MenuItemLanguageClass(englishUs));

            var localAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (localAssemblyPath is not null)
            {
                try
                {
                    // Each subfolder that holds a "readerstart v4.resources.dll" satellite
                    // assembly adds a language named after the folder. A folder name that is not a
                    // culture raises CultureNotFoundException and that folder is skipped; any
                    // other failure ends the whole scan and breaks into an attached debugger.
                    foreach (var dir in Directory.EnumerateDirectories(localAssemblyPath))
                    {
                        try
                        {
                            if (Directory.EnumerateFiles(dir,
                                                         "readerstart v4.resources.dll",
                                                         SearchOption.TopDirectoryOnly)
                                         .Any())
                            {
                                var culture = CultureInfo.GetCultureInfo(Path.GetFileName(dir));

                                Languages.Add(new MenuItemLanguageClass(culture));
                            }
                        }
                        catch (CultureNotFoundException)
                        {
                        }
                    }
                }
                catch
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }

            // Checks the language saved in settings. If the saved LCID has no matching menu entry,
            // for example because its resource folder is gone, the first entry, English, is
            // checked.
            var language = Languages.FirstOrDefault(c => c.LCID == ApplicationSettings.LCID) ??
                           Languages.FirstOrDefault();

            if (language is not null)
            {
                language.IsChecked = true;
            }
        }

        /// <summary>
        /// The update check is started without being awaited, so activation completes at once and
        /// the flyout or status entry appears later.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            CheckForUpdatesTask();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Downloads the update XML and rebuilds _updates. The root holds "Update" elements with an
        /// ID attribute; their children are named after EnumUpdateType values and carry Version,
        /// SHA256 and Size attributes, with the file as inner text. Any exception, including a body
        /// that is not XML, is swallowed and leaves whatever was added before it.
        /// </summary>
        private async Task GetUpdatesFromServerTask()
        {
            var updateUrls = new[]
                          {
                                  UpdateClass.RootURL + "Update"
                          };

            // Cleared before the download, so a failed request leaves no stale entries from an
            // earlier check.
            _updates.Clear();

            foreach (var docPath in updateUrls)
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        // Sends the application version in the User-Agent header of each request.
                        client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", $"ReaderStart {AssemblyInformationClass.Version}");

                        using (var response = await client.GetAsync(docPath))
                        {
                            // A response other than 200 OK parses nothing, and the loop goes on to
                            // the next URL.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync()))
                                {
                                    var xmlRootDocument = new XmlDocument();
                                    xmlRootDocument.Load(reader);

                                    // SelectNodes("Update") matches only direct children of the
                                    // root element.
                                    var xmlRootUpdateNodeList = xmlRootDocument.DocumentElement?.SelectNodes("Update");

                                    if (xmlRootUpdateNodeList is not null)
                                    {
                                        foreach (var xmlRootUpdateNode in xmlRootUpdateNodeList.Cast<XmlNode>())
                                        {
                                            if (xmlRootUpdateNode?.Attributes is not null)
                                            {
                                                var id = xmlRootUpdateNode.Attributes["ID"]?.Value;

                                                // An Update element without a nonblank ID is skipped
                                                // entirely, because matching against reader IDs in
                                                // HandleAsync(UpdateEventClass) depends on it.
                                                if (!string.IsNullOrWhiteSpace(id))
                                                {
                                                    foreach (var xmlUpdateNode in xmlRootUpdateNode.ChildNodes.Cast<XmlNode>())
                                                    {
                                                        // The child element's name must parse as an
                                                        // EnumUpdateType value (for example <Firmware>);
                                                        // elements whose name matches no value are skipped.
                                                        if (xmlUpdateNode?.Attributes is not null &&
                                                            Enum.TryParse(xmlUpdateNode.Name, out UpdateClass.EnumUpdateType updateType))
                                                        {
                                                            string name;

                                                            // Firmware, Linux and ReaderStart get fixed names,
                                                            // the same names CheckForUpdatesTask publishes. App
                                                            // entries take their Name attribute. A continue
                                                            // inside this switch moves on to the next child
                                                            // element.
                                                            switch (updateType)
                                                            {
                                                                case UpdateClass.EnumUpdateType.Firmware:
                                                                    name = "Firmware";
                                                                    break;
                                                                case UpdateClass.EnumUpdateType.Linux:
                                                                    name = "Linux";
                                                                    break;
                                                                case UpdateClass.EnumUpdateType.ReaderStart:
                                                                    name = "ReaderStart";
                                                                    break;
                                                                case UpdateClass.EnumUpdateType.App:
                                                                    name = xmlUpdateNode.Attributes["Name"]?.Value;

                                                                    if (string.IsNullOrWhiteSpace(name))
                                                                    {
                                                                        continue;
                                                                    }

                                                                    break;
                                                                default:
                                                                    continue;
                                                            }

                                                            var version = xmlUpdateNode.Attributes["Version"]?.Value;
                                                            var sha256 = xmlUpdateNode.Attributes["SHA256"]?.Value;
                                                            var size = xmlUpdateNode.Attributes["Size"]?.Value;
                                                            var file = xmlUpdateNode.InnerText;

                                                            // All four values must be nonblank, and Size must be
                                                            // plain digits because NumberStyles.None allows no
                                                            // sign, spaces or separators: "2048" is accepted,
                                                            // while "2,048" or " 2048" drops the entry.
                                                            if (!string.IsNullOrWhiteSpace(version) &&
                                                                !string.IsNullOrWhiteSpace(sha256) &&
                                                                !string.IsNullOrWhiteSpace(size) &&
                                                                !string.IsNullOrWhiteSpace(file) &&
                                                                long.TryParse(size, NumberStyles.None, CultureInfo.InvariantCulture, out var sizeLong))
                                                            {
                                                                // The same Name and file listed under several Update
                                                                // IDs reuse one UpdateClass. Version, size and hash
                                                                // come from the first occurrence, and only the ID
                                                                // list grows. Example: a Firmware file listed under
                                                                // IDs A and B gives one entry with IDs [A, B].
                                                                var update = _updates.FirstOrDefault(c => c.Name == name && c.FileRemote == file) ??
                                                                             new UpdateClass(name, new VersionClass(version), file, sizeLong, sha256, updateType);

                                                                if (!_updates.Contains(update))
                                                                {
                                                                    _updates.Add(update);
                                                                }

                                                                if (!update.IDs.Contains(id))
                                                                {
                                                                    update.IDs.Add(id);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // Once a document has been read, the URL loop ends. Later
                                        // URLs are tried only if an earlier one failed or returned
                                        // a non-OK status.
                                        break;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }

        /// <summary>
        /// Only the three status visibility flags refresh the view; other setting changes are
        /// ignored here.
        /// </summary>
        private void ApplicationSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ApplicationSettings.ShowStatusInfo):
                case nameof(ApplicationSettings.ShowStatusError):
                case nameof(ApplicationSettings.ShowStatusWarning):
                    StatusView.Refresh();
                    break;
            }
        }

        /// <summary>
        /// Shows a password-only login dialog. It is async void because it is bound as a UI action,
        /// so nothing awaits it.
        /// </summary>
        public async void ShowPasswordBox()
        {
            if (!_passwordBoxShowing)
            {
                _passwordBoxShowing = true;

                // ShowLoginAsync gives null when the dialog is cancelled, and then nothing is
                // checked.
                LoginDialogData userData = await _dialogCoordinator.ShowLoginAsync(this,
                                                                                   Properties.Resources.Password,
                                                                                   Properties.Resources.EnterPassword,
                                                                                   new LoginDialogSettings
                                                                                   {
                                                                                           AffirmativeButtonText = Properties.Resources.OK,
                                                                                           NegativeButtonText    = Properties.Resources.Cancel,
                                                                                           EnablePasswordPreview = true,
                                                                                           ShouldHideUsername    = true,
                                                                                           PasswordWatermark     = null
                                                                                   });

                if (userData is not null)
                {
                    try
                    {
                        using (var sha256Managed = new SHA256Managed())
                        {
                            // Hashes the bytes from Encoding.Default, so for non-ASCII characters
                            // the digest depends on that encoding.
                            var hash = sha256Managed.ComputeHash(Encoding.Default.GetBytes(userData.Password));

                            // A match with either stored hash publishes DirectModePasswordEntered
                            // for other subscribers. A mismatch produces no message.
                            if (hash.SequenceEqual(_dmPasswordHash) || hash.SequenceEqual(_servicePasswordHash))
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.DirectModePasswordEntered));
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }

                // Reset after every outcome, including cancel and a caught exception, so the
                // dialog can be opened again.
                _passwordBoxShowing = false;
            }
        }

        /// <summary>
        /// Moves the check mark to the chosen menu entry and saves its LCID. A restart prompt
        /// appears only when the chosen entry is a different object from the one checked before.
        /// </summary>
        public async void LanguageSelect(MenuItemLanguageClass newLanguage)
        {
            var oldLanguage = Languages.FirstOrDefault(c => c.IsChecked);

            if (oldLanguage is not null)
            {
                oldLanguage.IsChecked = false;
            }

            if (newLanguage is not null)
            {
                newLanguage.IsChecked = true;
                ApplicationSettings.LCID = newLanguage.LCID;
            }

            // Choosing the already checked language skips the prompt, because both references
            // point to the same entry.
            if (!ReferenceEquals(oldLanguage, newLanguage))
            {
                var dialogResult = await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ReaderStartV3.Properties.Resources.PleaseRestartTheProgramToApplyChanges,
                                                                                                      null,
                                                                                                      MessageBoxImage.Question,
                                                                                                      MessageBoxButton.YesNo),
                                                                        null,
                                                                        false);

                if (dialogResult == MessageBoxResult.Yes)
                {
                    // Restart starts a new instance and asks this one to shut down. The saved LCID
                    // is read again by the next instance's constructor, which checks the matching
                    // menu entry.
                    System.Windows.Forms.Application.Restart();

                    CloseWindow();
                }
            }
        }

        /// <summary>
        /// TryCloseAsync is not awaited, so callers continue before the close finishes.
        /// </summary>
        public void CloseWindow()
        {
            TryCloseAsync();
        }

        public void About()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowAboutViewModel>(), null, false);
        }

        public void ReaderInfo()
        {
            // These menu actions resolve each dialog view model from IoC and pass it to
            // ShowDialogAsync without awaiting the returned task.
            _dialogManager.ShowDialogAsync(IoC.Get<WindowReaderInformationViewModel>());
        }

        public void FirmwareUpdate()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowFirmwareUpdateViewModel>());
        }

        public void LicenseKey()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowLicenseViewModel>());
        }

        /// <summary>
        /// Marks the selected tab busy while ClearErrorStatusTask runs. The result is checked in
        /// order: reader error code, then timeout, then result flag. The first level that fails
        /// decides the message; no error, no timeout and flag 0 gives "ClearErrorStatus:
        /// Successful" as Info.
        /// </summary>
        public async void ClearErrorStatus()
        {
            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = true;
            }

            var retVal = await ReaderFunctions.ClearErrorStatusTask();

            if (retVal.ReaderErrorCode == tReaderErrorCode.NoError)
            {
                if (retVal.Timeout == false)
                {
                    if (retVal.ResultData.ResultFlag == 0)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("ClearErrorStatus: " + ReaderStartV3.Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("ClearErrorStatus: " + TranslateResultFlag.Translate(retVal.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("ClearErrorStatus: " + ReaderStartV3.Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("ClearErrorStatus: " + TranslateReaderErrorCode.Translate(retVal.ReaderErrorCode), EnumMessageType.Error));
            }

            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = false;
            }
        }

        /// <summary>
        /// Caliburn guard for the LoadRFIDConfigurationDefaults action, matched by the "Can"
        /// prefix; it is false while defaults are loading.
        /// </summary>
        public bool CanLoadRFIDConfigurationDefaults => !_loadRFIDConfigurationDefaultsIsBusy;

        public bool LoadRFIDConfigurationDefaultsIsBusy
        {
            get => _loadRFIDConfigurationDefaultsIsBusy;
            set
            {
                // Set returns true only when the value actually changed, so the guard is
                // re-notified only then.
                if (Set(ref _loadRFIDConfigurationDefaultsIsBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanLoadRFIDConfigurationDefaults));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first. The busy flag is raised only after Yes, so declining never
        /// toggles the guard. The guard stays false until LoadRFIDConfigurationDefaultsAsync
        /// returns, and that includes its result dialog.
        /// </summary>
        public async void LoadRFIDConfigurationDefaults()
        {
            var dialogResult = await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(Properties.Resources.AreYouSureToLoadRFIDConfigurationDefaults,
                                                                                                  null,
                                                                                                  MessageBoxImage.Question,
                                                                                                  MessageBoxButton.YesNo));

            if (dialogResult == MessageBoxResult.Yes)
            {
                LoadRFIDConfigurationDefaultsIsBusy = true;
                await LoadRFIDConfigurationDefaultsAsync();
                LoadRFIDConfigurationDefaultsIsBusy = false;
            }
        }

        /// <summary>
        /// Guard for the ReaderErrorStatus action method; its name follows the method, not the
        /// GetReaderErrorStatusIsBusy property.
        /// </summary>
        public bool CanReaderErrorStatus => !_getReaderErrorStatusIsBusy;

        public bool GetReaderErrorStatusIsBusy
        {
            get => _getReaderErrorStatusIsBusy;
            set
            {
                if (Set(ref _getReaderErrorStatusIsBusy, value))
                {
                    NotifyOfPropertyChange(nameof(CanReaderErrorStatus));
                }
            }
        }

        public async void ReaderErrorStatus()
        {
            // Disables the action while the read and any resulting dialog are in progress, then
            // enables it again.
            GetReaderErrorStatusIsBusy = true;
            await GetReaderErrorStatusAsync();
            GetReaderErrorStatusIsBusy = false;
        }

        public async void CheckForUpdates()
        {
            await CheckForUpdatesTask();
        }

        private async Task CheckForUpdatesTask()
        {
            // Both available lists are emptied before the fetch. The ReaderStart event published
            // below always triggers UpdateFlyoutAndStatusBar, so offers that no longer apply
            // disappear from the flyout.
            _availableUpdatesPerReaderStart.Clear();
            _availableUpdatesPerReader.Clear();

            await GetUpdatesFromServerTask();

            // Publish this Software
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            var version = assemblyName.Version;

            // ToString(4) gives a four-part version such as 4.1.0.0. PublishOnCurrentThreadAsync
            // runs HandleAsync(UpdateEventClass) on this thread before the next line.
            await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(UpdateEventClass.ReaderStartUUID, "ReaderStart", new VersionClass(version.ToString(4))));

            // Check for Reader Apps
            if (GlobalReader.IsConnected)
            {
                // Firmware
                await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(GlobalReader.TypeNumber, "Firmware", GlobalReader.FirmwareVersion));

                // Linux
                await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(GlobalReader.TypeNumber, "Linux", GlobalReader.LinuxVersion));
                
                // Apps
                foreach (var (id, name, appVersion) in GlobalReader.Apps)
                {
                    // Each app the reader reports is published with its own ID, so an App update
                    // matches by app ID rather than by the reader type number.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(id, name, new VersionClass(appVersion)));
                }
            }

            // Reached whether or not the server list could be loaded, because
            // GetUpdatesFromServerTask catches its own exceptions.
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.CheckForUpdates + ": " + Properties.Resources.Successful, EnumMessageType.Info));
        }

        public void OpenSourceLicenseInformation()
        {
            // The open-source licence texts are those of the About dialog.
            _dialogManager.ShowDialogAsync(IoC.Get<WindowAboutViewModel>(), null, false);
        }

        public void SaveReaderConfigurationToFile()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowSaveReaderConfigurationToFileViewModel>());
        }

        public void LoadReaderConfigurationFromFile()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowLoadReaderConfigurationFromFileViewModel>());
        }

        public void ResetLayout()
        {
            // Resets the window layout through the settings object; nothing here asks for
            // confirmation.
            ApplicationSettings.LoadDefaultLayout();
        }

        public void DataAndTimeSettings()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowDateTimeSettingsViewModel>());
        }

        public void ChangeLinuxPassword()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowChangeLinuxPasswordViewModel>());
        }

        public async void StartFTPServer()
        {
            await StartFTPServerAsync();
        }

        public async void StopFTPServer()
        {
            await StopFTPServerAsync();
        }

        public void LinuxUpdate()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowLinuxUpdateViewModel>());
        }

        public void ConnectionConfig()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowConnectionConfigViewModel>());
        }

        public void NTPSettings()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowNTPSettingsViewModel>());
        }

        public void DNSServerSettings()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowDNSServerSettingsViewModel>());
        }

        public void Logs()
        {
            _dialogManager.ShowDialogAsync(IoC.Get<WindowLogsViewModel>());
        }

        public void ChangePathToLogFile()
        {
            // The folder picker starts at the current log path. Only OK changes the setting, and
            // the new path applies from the next status entry logged.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog
                             {
                                     Description = Properties.Resources.ChangePathToLogFile,
                                     SelectedPath = ApplicationSettings.PathToLogFile
                             })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ApplicationSettings.PathToLogFile = dlg.SelectedPath;
                }
            }
        }

        /// <summary>
        /// View over _status with the filter set in the constructor; the status list binds to this
        /// view, not to the raw collection.
        /// </summary>
        public ICollectionView StatusView => _statusCollectionViewSource.View;

        public void ClearStatus()
        {
            // Removes every entry, hidden ones included. Entries already written to the log file
            // are not affected.
            _status.Clear();
        }

        /// <summary>
        /// Copies all messages, hidden ones included, joined by newlines.
        /// </summary>
        public async void CopyStatusToClipboard()
        {
            var success = false;
            string err = null;

            // Up to 10 attempts 100 ms apart, about one second at worst, because Clipboard.SetText
            // can throw while another process holds the clipboard. Only the last error is
            // reported, and only if every attempt failed.
            for (var i = 0; i < 10 && !success; i++)
            {
                try
                {
                    Clipboard.SetText(string.Join(Environment.NewLine, _status.Select(c => c.Message)));

                    success = true;
                }
                catch (Exception ex)
                {
                    err = ex.Message;

                    await Task.Delay(100);
                }
            }

            if (err is not null && (!success))
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(err, EnumMessageType.Error));
            }
        }

        public async void SaveStatusToFile()
        {
            await SaveStatusToFileTask();
        }

        public async void OpenPermaLogStatusFile()
        {
            await OpenPermaLogStatusFileTask();
        }

        /// <summary>
        /// Loads factory defaults on the reader with the selected tab marked busy. The
        /// LoadFactoryDefaults message is published only on success, so subscribers react only to a
        /// completed reset. The outcome goes both to the status log and to a message box.
        /// </summary>
        private async Task LoadRFIDConfigurationDefaultsAsync()
        {
            var ok = false;

            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = true;
            }

            var result = await ReaderFunctions.LoadFactoryDefaultsAsync(true, 0);
            string info;

            if (result.ReaderErrorCode == tReaderErrorCode.NoError)
            {
                if (!result.Timeout)
                {
                    if (result.ResultData.ResultFlag == 0)
                    {
                        ok = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new CaliburnMessageClass(Caliburn.EnumMessageType.LoadFactoryDefaults));
                        info = ReaderStartV3.Properties.Resources.Successful;
                    }
                    else
                    {
                        info = TranslateResultFlag.Translate(result.ResultData.ResultFlag);
                    }
                }
                else
                {
                    info = ReaderStartV3.Properties.Resources.Timeout;
                }
            }
            else
            {
                info = TranslateReaderErrorCode.Translate(result.ReaderErrorCode);
            }

            // The busy flag is cleared before the status entry and the result dialog, so the tab
            // is usable again while the user reads the result.
            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = false;
            }

            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("LoadFactoryDefaults: " + info, ok ? EnumMessageType.Info : EnumMessageType.Error));

            await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ReaderStartV3.Properties.Resources.LoadFactoryDefaults,
                                                                               info,
                                                                               ok ? MessageBoxImage.Information : MessageBoxImage.Error,
                                                                               MessageBoxButton.OK));
        }

        /// <summary>
        /// Reads the reader's 32-bit error status word. The read itself is reported first, then
        /// either "no error" or one status entry per set bit, followed by a dialog listing them
        /// all.
        /// </summary>
        private async Task GetReaderErrorStatusAsync()
        {
            var taskResult = await ReaderFunctions.GetErrorStatusTask();

            if (taskResult.ReaderErrorCode == tReaderErrorCode.NoError)
            {
                if (!taskResult.Timeout)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetErrorStatus: " + ReaderStartV3.Properties.Resources.Successful, EnumMessageType.Info));

                    // Zero means no bit is set, so a single info entry and a plain dialog are
                    // shown.
                    if (taskResult.ResultData.ErrorStatus == 0)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ReaderStartV3.Properties.Resources.ReaderErrorStatus + ": " + ReaderStartV3.Properties.Resources.NoError, EnumMessageType.Info));
                        await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ReaderStartV3.Properties.Resources.ReaderErrorStatus, ReaderStartV3.Properties.Resources.NoError));
                    }
                    else
                    {
                        var info = new StringBuilder();

                        // Each of the 32 bits is tested. Example: ErrorStatus 5 (binary 101) gives
                        // bits 0 and 2, so two status entries and two dialog lines.
                        for (var errorBit = 0; errorBit < 32; errorBit++)
                        {
                            // Shifting 1u keeps the mask unsigned, so bit 31 gives 0x80000000 and
                            // not a negative int.
                            if ((taskResult.ResultData.ErrorStatus & (1u << errorBit)) != 0)
                            {
                                // A bit is named only if its index is a defined EnumReaderMessage
                                // value and ReaderMessages has an entry with that value. Otherwise
                                // it is reported as an unknown error; the status entry includes
                                // the bit number, but the dialog line does not.
                                var readerMessage = Enum.IsDefined(typeof(EnumReaderMessage), errorBit)
                                                            ? ReaderMessageClass.ReaderMessages.FirstOrDefault(c => (int)c.Value == errorBit)
                                                            : null;

                                if (readerMessage is not null)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ReaderStartV3.Properties.Resources.ReaderErrorStatus + ": " + readerMessage.Key, EnumMessageType.Error));
                                    info.AppendLine(readerMessage.Key);
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ReaderStartV3.Properties.Resources.ReaderErrorStatus}: {ReaderStartV3.Properties.Resources.UnknownError}: {errorBit}", EnumMessageType.Error));
                                    info.AppendLine(ReaderStartV3.Properties.Resources.UnknownError);
                                }
                            }
                        }

                        await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ReaderStartV3.Properties.Resources.ReaderErrorStatus,
                                                                                           info.ToString(),
                                                                                           MessageBoxImage.Hand,
                                                                                           MessageBoxButton.OK));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetErrorStatus: " + ReaderStartV3.Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("GetErrorStatus: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Same three-level check as the other reader commands, but the result flag is read
        /// directly from the result rather than from ResultData.
        /// </summary>
        private async Task StartFTPServerAsync()
        {
            var ok = false;

            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = true;
            }

            var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.StartFTPServer);
            string info;

            if (result.ReaderErrorCode == tReaderErrorCode.NoError)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == 0)
                    {
                        ok = true;
                        info = ReaderStartV3.Properties.Resources.Successful;
                    }
                    else
                    {
                        info = TranslateResultFlag.Translate(result.ResultFlag);
                    }
                }
                else
                {
                    info = ReaderStartV3.Properties.Resources.Timeout;
                }
            }
            else
            {
                info = TranslateReaderErrorCode.Translate(result.ReaderErrorCode);
            }

            // Busy is cleared before reporting, so the tab is free while the result dialog is
            // open.
            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = false;
            }

            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StartFTPServer: " + info, ok ? EnumMessageType.Info : EnumMessageType.Error));

            await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel("RRU4Configurator: StartFTPServer",
                                                                               info,
                                                                               ok ? MessageBoxImage.Information : MessageBoxImage.Error,
                                                                               MessageBoxButton.OK));
        }

        /// <summary>
        /// Mirror of StartFTPServerAsync with the StopFTPServer command and its own status prefix.
        /// </summary>
        private async Task StopFTPServerAsync()
        {
            var ok = false;

            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = true;
            }

            var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.StopFTPServer);
            string info;

            if (result.ReaderErrorCode == tReaderErrorCode.NoError)
            {
                if (result.Timeout == false)
                {
                    if (result.ResultFlag == 0)
                    {
                        ok = true;
                        info = ReaderStartV3.Properties.Resources.Successful;
                    }
                    else
                    {
                        info = TranslateResultFlag.Translate(result.ResultFlag);
                    }
                }
                else
                {
                    info = ReaderStartV3.Properties.Resources.Timeout;
                }
            }
            else
            {
                info = TranslateReaderErrorCode.Translate(result.ReaderErrorCode);
            }

            if (_selectedItem is not null)
            {
                _selectedItem.IsBusy = false;
            }

            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StopFTPServer: " + info, ok ? EnumMessageType.Info : EnumMessageType.Error));

            await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel("RRU4Configurator: StopFTPServer",
                                                                               info,
                                                                               ok ? MessageBoxImage.Information : MessageBoxImage.Error,
                                                                               MessageBoxButton.OK));
        }

        private async Task OpenPermaLogStatusFileTask()
        {
            // Uses the same folder the status logging writes PermaLogStatus.csv to, falling back
            // to the root path when no log path is set.
            var fileName = Path.Combine(ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root, "PermaLogStatus.csv");

            // ExecuteFile reports failure by returning an exception rather than throwing; the
            // error goes to the status log and to a message box.
            var exception = FileHandling.ExecuteFile(fileName, true);

            if (exception is not null)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));
                await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(exception));
            }
        }

        private async Task SaveStatusToFileTask()
        {
            // The default name is the serial number, or "Reader" when none is known, plus "_Log",
            // passed through ReplaceInvalidChars with '_'. Example: an empty serial gives
            // "Reader_Log".
            var initFilename = ((string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? "Reader" : GlobalReader.SerialNumber) + "_Log").ReplaceInvalidChars('_', false);

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                                 {
                                         FileName = initFilename,
                                         Filter = @"TXT|*.txt"
                                 };

            // ShowDialog returns a nullable bool; only true writes the file, while cancel or null
            // does nothing.
            var result = saveFileDialog.ShowDialog(Application.Current.MainWindow);

            if (result == true)
            {
                Exception ex;

                try
                {
                    // Writes the unfiltered messages, prefixes included. WriteAllLines returns an
                    // exception on failure, and thrown ones are caught too, so both take the same
                    // error path below.
                    ex = FileHandling.WriteAllLines(saveFileDialog.FileName, _status.Select(status => status.Message));
                }
                catch (Exception ex2)
                {
                    ex = ex2;
                }

                if (ex is not null)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ex));
                }
                else
                {
                    await _dialogManager.ShowDialogAsync(new WindowMessageBoxViewModel(ReaderStartV3.Properties.Resources.SavingDone));
                }
            }
        }

        /// <summary>
        /// Formats an incoming status entry, stores it for the status view and writes the raw
        /// message to the log.
        /// </summary>
        public async Task HandleAsync(StatusDataClass message, CancellationToken cancellationToken)
        {
            var statusText = message.Message;
            var dataType = message.MessageType;
            var datetime = DateTime.Now;

            // With ShowNoTagAsWarning on, a message containing the NoTag text or "TagsFound: 0"
            // becomes a Warning, so ShowStatusWarning then decides whether it is visible.
            if (ApplicationSettings.ShowNoTagAsWarning)
            {
                if (statusText.Contains(ReaderStartV3.Properties.Resources.NoTag) || statusText.Contains(ReaderStartV3.Properties.Resources.TagsFound + ": 0"))
                {
                    dataType = EnumMessageType.Warning;
                }
            }

            // The prefix is the time in "T" format for Resources.Culture plus a type label.
            // Example: an Info entry at 14:05:09 in a 24-hour culture becomes "14:05:09: Info:
            // text". Unknown types keep the text unchanged.
            statusText = dataType switch
                         {
                                 EnumMessageType.Error => datetime.ToString("T", Properties.Resources.Culture) + ": " + ReaderStartV3.Properties.Resources.Error + ": " + statusText,
                                 EnumMessageType.Info => datetime.ToString("T", Properties.Resources.Culture) + ": " + ReaderStartV3.Properties.Resources.Info + ": " + statusText,
                                 EnumMessageType.Going => datetime.ToString("T", Properties.Resources.Culture) + ": " + ReaderStartV3.Properties.Resources.Info + ": " + statusText,
                                 EnumMessageType.Warning => datetime.ToString("T", Properties.Resources.Culture) + ": " + ReaderStartV3.Properties.Resources.Warning + ": " + statusText,
                                 EnumMessageType.Debug => datetime.ToString("T", Properties.Resources.Culture) + ": " + "Debug: " + statusText,
                                 EnumMessageType.DebugError => datetime.ToString("T", Properties.Resources.Culture) + ": " + "DebugError: " + statusText,
                                 _ => statusText
                         };

            // A new StatusDataClass is stored, so the message sent by the publisher is left
            // unformatted.
            _status.Add(new StatusDataClass(statusText, dataType));

            // Every entry also goes to PermaLogStatus.csv in the log folder of the moment (NLog.config).
            NLog.GlobalDiagnosticsContext.Set("PathToLogFile", ApplicationSettings.PathToLogFile ?? GlobalStrings.Paths.Root);
            // The logger gets the original message without the prefix. Error and DebugError map to
            // Error, Warning to Warn, Debug to Debug, and everything else, including Going, to
            // Info. The path context is set before every write, so a changed log folder applies to
            // the next entry.
            Log.StaticLogger.Log(dataType switch
                                 {
                                         EnumMessageType.Error or EnumMessageType.DebugError => Log.StaticLogger.EnumLogLevel.Error,
                                         EnumMessageType.Warning => Log.StaticLogger.EnumLogLevel.Warn,
                                         EnumMessageType.Debug => Log.StaticLogger.EnumLogLevel.Debug,
                                         _ => Log.StaticLogger.EnumLogLevel.Info
                                 }, "PermaLogStatus", message.Message);

            // The entry that makes the count 10001 removes index 0, so the collection stays at
            // 10000.
            if (_status.Count > 10000)
            {
                _status.RemoveAt(0);
            }
        }

        /// <summary>
        /// The first call cancels the close and runs the cleanup. CloseWindow at the end triggers a
        /// second call, which passes because the flag is already false.
        /// </summary>
        public async void OnClosing(CancelEventArgs cancelEventArgs)
        {
            cancelEventArgs.Cancel = _cleanUpBeforeClose;

            if (_cleanUpBeforeClose)
            {
                _cleanUpBeforeClose = false;

                // The selected tab is deactivated with close set to true and a 1000 ms token.
                var selectedItem = _selectedItem as IDeactivate;

                if (selectedItem is not null)
                {
                    using (var tokenSource = new CancellationTokenSource(1000))
                    {
                        await selectedItem.DeactivateAsync(true, tokenSource.Token);
                    }
                }

                // Analyze Connected Reader
                if (GlobalReader.IsConnected)
                {
                    // The SetMode result handler is removed, then the reader is switched to
                    // Command mode on a pool thread and disconnected.
                    GlobalReader.Reader.SetResultHandlerSetMode(null);

                    using (var tokenSource = new CancellationTokenSource(1000))
                    {
                        await Task.Run(() =>
                                       {
                                           // The SetMode return value is discarded; closing
                                           // continues whatever the reader answers.
                                           var _ = GlobalReader.Reader.SetMode(tCommandFunctionMode.Command);
                                       },
                                       tokenSource.Token);
                    }

                    GlobalReader.Reader.DisconnectReader();
                }

                // Unsubscribed before the final close so no further messages reach this view
                // model.
                _eventAggregator.Unsubscribe(this);
                CloseWindow();
            }
        }

        /// <summary>
        /// Handles the message asynchronously.
        /// </summary>
        /// <param name="caliburnMessage">The message.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                case Caliburn.EnumMessageType.UpdateWindowTitle:
                {
                    // Same base text as the initial _title. A nonempty message text is appended as
                    // " - text"; null, a non-string or an empty string leaves just the base title.
                    var title = new StringBuilder("ReaderStart v4");
                    var messageWindowTitle = caliburnMessage.MessageObject as string;

                    if ((messageWindowTitle is not null) &&
                        (messageWindowTitle.Length > 0))
                    {
                        title.Append($" - {messageWindowTitle}");
                    }

                    Title = title.ToString();
                }

                    break;
                case Caliburn.EnumMessageType.ReaderDisconnected:
                    // Only the reader-specific offers are dropped; ReaderStart offers still apply
                    // to the running application.
                    _availableUpdatesPerReader.Clear();
                    UpdateFlyoutAndStatusBar();

                    break;
                case Caliburn.EnumMessageType.NoCommunicationStandard:
                    // The dialog lists the standards the connected reader offers. A null result
                    // from the dialog sends nothing to the reader.
                    var dialogSelectCommunicationStandardViewModel = IoC.Get<DialogSelectCommunicationStandardViewModel>();
                    dialogSelectCommunicationStandardViewModel.CommunicationStandards = GlobalReader.CommunicationStandards;

                    var communicationStandard = await _dialogManager.ShowDialogAsync<CommunicationStandardClass>(dialogSelectCommunicationStandardViewModel);

                    if (communicationStandard is not null)
                    {
                        // The chosen entry's Value is cast to the reader library's
                        // tCommunicationStandard.
                        var commResult = await ReaderFunctions.SetCommunicationStandardTask((tCommunicationStandard)communicationStandard.Value);

                        if (commResult.ReaderErrorCode == tReaderErrorCode.NoError)
                        {
                            if (!commResult.Timeout)
                            {
                                if (commResult.ResultData.ResultFlag == 0)
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetCommunicationStandard({communicationStandard.Value}): {ReaderStartV3.Properties.Resources.Successful}",
                                                                                                           EnumMessageType.Info),
                                                                                       cancellationToken);

                                    // SaveActiveParameterSet runs only after
                                    // SetCommunicationStandard succeeded, and each step reports
                                    // its own status entry.
                                    var saveParametersResult = await ReaderFunctions.SaveActiveParameterSetTask();

                                    if (saveParametersResult.ReaderErrorCode == tReaderErrorCode.NoError)
                                    {
                                        if (!saveParametersResult.Timeout)
                                        {
                                            if (saveParametersResult.ResultData.ResultFlag == 0)
                                            {
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SaveActiveParameterSet: {ReaderStartV3.Properties.Resources.Successful}",
                                                                                                                       EnumMessageType.Info),
                                                                                                   cancellationToken);
                                            }
                                            else
                                            {
                                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SaveActiveParameterSet: {TranslateResultFlag.Translate(saveParametersResult.ResultData.ResultFlag)}",
                                                                                                                       EnumMessageType.Error),
                                                                                                   cancellationToken);
                                            }
                                        }
                                        else
                                        {
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SaveActiveParameterSet: {ReaderStartV3.Properties.Resources.Timeout}", EnumMessageType.Error),
                                                                                               cancellationToken);
                                        }
                                    }
                                    else
                                    {
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SaveActiveParameterSet: {TranslateReaderErrorCode.Translate(saveParametersResult.ReaderErrorCode)}",
                                                                                                               EnumMessageType.Error),
                                                                                           cancellationToken);
                                    }
                                }
                                else
                                {
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SetCommunicationStandard({communicationStandard.Value}): {TranslateResultFlag.Translate(commResult.ResultData.ResultFlag)}",
                                                                                                           EnumMessageType.Error),
                                                                                       cancellationToken);
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SetCommunicationStandard({communicationStandard.Value}): {ReaderStartV3.Properties.Resources.Timeout}", EnumMessageType.Error),
                                                                                   cancellationToken);
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($@"SetCommunicationStandard({communicationStandard.Value}): {TranslateReaderErrorCode.Translate(commResult.ReaderErrorCode)}",
                                                                                                   EnumMessageType.Error),
                                                                               cancellationToken);
                        }
                    }

                    break;
            }
        }

        public Task HandleAsync(FlyoutBaseViewModel flyoutViewModel, CancellationToken cancellationToken)
        {
            // Keeps at most one flyout per concrete type: an existing one of the same type is
            // closed and removed before the new one is added and opened.
            var flyout = FlyoutViewModels.FirstOrDefault(c => c.GetType() == flyoutViewModel.GetType());

            if (flyout is not null)
            {
                flyout.IsOpen = false;
                FlyoutViewModels.Remove(flyout);
            }

            FlyoutViewModels.Add(flyoutViewModel);

            flyoutViewModel.IsOpen = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Matches a reported version against the server list and files a newer update into the
        /// matching available list, or removes an update that is no longer newer.
        /// </summary>
        public Task HandleAsync(UpdateEventClass updateEvent, CancellationToken cancellationToken)
        {
            var updateEventID = updateEvent.ID ?? string.Empty;
            // Cuts the ID at its first hyphen. Example: "ABC-12" becomes "ABC", while an ID
            // without a hyphen stays unchanged.
            var updateEventIDClean = Regex.Replace(updateEventID, @"-.*", string.Empty);

            // Tried in order: exact ID with name, stripped ID with name, exact ID alone, stripped
            // ID alone. Names are compared ignoring case. An empty ID matches only an update
            // listing an empty ID.
            var update = _updates.FirstOrDefault(c => c.IDs.Contains(updateEventID) && string.Equals(c.Name, updateEvent.Name, StringComparison.InvariantCultureIgnoreCase)) ??
                         _updates.FirstOrDefault(c => c.IDs.Contains(updateEventIDClean) && string.Equals(c.Name, updateEvent.Name, StringComparison.InvariantCultureIgnoreCase)) ??
                         _updates.FirstOrDefault(c => c.IDs.Contains(updateEventID)) ??
                         _updates.FirstOrDefault(c => c.IDs.Contains(updateEventIDClean));

            if (update is not null)
            {
                // Only a strictly newer server version is offered. Example: server 2.1 against
                // reported 2.0 adds the update, while 2.0 against 2.0 removes it.
                if (update.Version > updateEvent.Version)
                {
                    switch (update.UpdateType)
                    {
                        case UpdateClass.EnumUpdateType.ReaderStart:
                            if (!_availableUpdatesPerReaderStart.Contains(update))
                            {
                                _availableUpdatesPerReaderStart.Add(update);
                            }

                            break;
                        case UpdateClass.EnumUpdateType.Firmware:
                        case UpdateClass.EnumUpdateType.Linux:
                        case UpdateClass.EnumUpdateType.App:
                            if (!_availableUpdatesPerReader.Contains(update))
                            {
                                _availableUpdatesPerReader.Add(update);
                            }

                            break;
                    }
                }
                else
                {
                    switch (update.UpdateType)
                    {
                        case UpdateClass.EnumUpdateType.ReaderStart:
                            _availableUpdatesPerReaderStart.Remove(update);
                            break;
                        case UpdateClass.EnumUpdateType.Firmware:
                        case UpdateClass.EnumUpdateType.Linux:
                        case UpdateClass.EnumUpdateType.App:
                            _availableUpdatesPerReader.Remove(update);
                            break;
                    }
                }
            }
            
            // Runs even when nothing matched, so the flyout and indicator always reflect the
            // current lists.
            UpdateFlyoutAndStatusBar();

            return Task.CompletedTask;
        }

        private void UpdateFlyoutAndStatusBar()
        {
            // Synchronises the update flyout's two lists with the available lists in place,
            // keeping entries that are still valid instead of rebuilding the lists.
            var flyout = IoC.Get<FlyoutUpdateViewModel>();

            // ToList materialises the difference before RemoveRange changes PerReaderStart, which
            // the lazy Except query reads.
            flyout.PerReaderStart.RemoveRange(flyout.PerReaderStart.Except(_availableUpdatesPerReaderStart).ToList());
            flyout.PerReaderStart.AddRange(_availableUpdatesPerReaderStart.Except(flyout.PerReaderStart));

            flyout.PerReader.RemoveRange(flyout.PerReader.Except(_availableUpdatesPerReader).ToList());
            flyout.PerReader.AddRange(_availableUpdatesPerReader.Except(flyout.PerReader));
            
            var newUpdatesAvailable = _availableUpdatesPerReaderStart.Any() || _availableUpdatesPerReader.Any();

            if (newUpdatesAvailable)
            {
                if (flyout.IsOpen == false)
                {
                    // Publishing the flyout reaches HandleAsync(FlyoutBaseViewModel), which adds
                    // and opens it. This is skipped when the flyout is already open.
                    _eventAggregator.PublishOnCurrentThreadAsync(flyout);
                }
            }
            else
            {
                flyout.IsOpen = false;
            }

            // Drives the status bar indicator that shows whether any update is on offer.
            NewUpdatesAvailable = newUpdatesAvailable;
        }

        public void CopySelectedStatus(StatusDataClass selectedStatus)
        {
            // A null selection or a null message copies nothing. A clipboard failure becomes an
            // error entry instead of an exception.
            var text = selectedStatus?.Message;

            if (text is not null)
            {
                try
                {
                    Clipboard.SetText(text);
                }
                catch (Exception ex)
                {
                    _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));
                }
            }
        }

        public bool NewUpdatesAvailable
        {
            get => _newUpdatesAvailable;
            set => Set(ref _newUpdatesAvailable, value);
        }

        public bool IsPaneOpen
        {
            get => _isPaneOpen;
            set => Set(ref _isPaneOpen, value);
        }

        /// <summary>
        /// The setter closes the pane, then deactivates the old tab and activates the new one
        /// before storing. The call must come before Set so it still receives the old value.
        /// Setting the same tab again deactivates and reactivates it.
        /// </summary>
        public TabViewModelClass SelectedItem
        {
            get => _selectedItem;
            set
            {
                IsPaneOpen = false;
                ChangeSelectedItem(_selectedItem, value);
                Set(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// Deactivates with close set to false, then activates. The two steps run in sequence, so
        /// the new tab starts only after the old one has been deactivated; a null on either side
        /// skips that step.
        /// </summary>
        private static async Task ChangeSelectedItem(IDeactivate deactivate, IActivate activate)
        {
            if (deactivate is not null)
            {
                await deactivate.DeactivateAsync(false, default);
            }

            if (activate is not null)
            {
                await activate.ActivateAsync();
            }
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }
    }
}
