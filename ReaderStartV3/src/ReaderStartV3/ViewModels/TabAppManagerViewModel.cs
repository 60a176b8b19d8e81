/*
 * Backs the app manager tab: it lists the apps installed on a connected reader and lets the user
 * install, start, stop, uninstall and set autostart for them, each through an RRU4ConfiguratorTask
 * command keyed by the app's zero-terminated UUID. Most ribbon actions close the property pane,
 * raise IsBusy, await a private task and then clear IsBusy. Those tasks report each outcome as a
 * status message on the event aggregator and, for list, install, start, stop and uninstall, as a
 * glow state. GetAllAppsTask rebuilds the Apps list, maps each UUID to an app view model from the
 * IoC container and restores the earlier selection. Selecting an app through App reads its alive
 * and autostart state and moves the activation hooks from the old app to the new one. Tab
 * activation reloads the list while connected, and a disconnect message drops the list and re-arms
 * the one-time version check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel;
using Caliburn.Micro;
using NLog;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Caliburn;
using ReaderStartV3.ViewModels.Apps.AccessManager;
using ReaderStartV3.ViewModels.Apps.TorvozoEthernet;
using ReaderStartV3.ViewModels.Apps.SJ5511;
using ReaderStartV3.ViewModels.Apps.TagBlower;
using ReaderStartV3.ViewModels.Apps.ProfinetIO;
using ReaderStartV3.ViewModels.Apps.CrossTalk;
using ReaderStartV3.ViewModels.Apps.MoBiLEGarrino;
using ReaderStartV3.ViewModels.Apps.JalteviaApp;
using ReaderStartV3.ViewModels.Apps.Unknown;
using ReaderStartV3.OEM;
using static Glow.State;
using ReaderStartV3Contracts;
using ReaderFunctionsClass;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels;

#region AppManager ViewModel

/// <summary>
/// Exported to MEF under the base type TabViewModelClass, so it is found among the tabs rather than
/// by its own type; IHandle lets the event aggregator deliver CaliburnMessageClass messages to
/// HandleAsync.
/// </summary>
[Export(typeof(TabViewModelClass))]
internal class TabAppManagerViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
{
    #region Private Properties

    readonly IEventAggregator _eventAggregator;
    readonly IDialogManager _dialogManager;
    readonly ApplicationSettings _applicationSettings;
    private bool _isBusy;
    /// <summary>
    /// Backing list for Apps. It is null before the first load and after a disconnect.
    /// GetAllAppsTask replaces it as a whole rather than editing it in place, so the bound view
    /// gets a new list.
    /// </summary>
    private List<IAppContract> _apps;
    /// <summary>
    /// Currently selected app. Every Can* guard and every ribbon action works on this field, and it
    /// only changes through Set inside the App setter, which keeps the PropertyChanged hook on
    /// exactly the selected app.
    /// </summary>
    private IAppContract _app;
    private bool _isPaneOpen;
    /// <summary>
    /// One glow state per ribbon command; the matching task sets each to OK or Error after the
    /// reader answers.
    /// </summary>
    private Glow.State.GlowState _getAllAppsGlowState;
    private Glow.State.GlowState _installAppGlowState;
    private Glow.State.GlowState _startAppGlowState;
    private Glow.State.GlowState _stopAppGlowState;
    private Glow.State.GlowState _uninstallAppGlowState;
    /// <summary>
    /// True at start and again after ReaderDisconnected. CheckAllAppsVersionTask clears it, so that
    /// method republishes the versions only once per connection.
    /// </summary>
    private bool _doCheckAllAppsVersion = true;

    #endregion

    #region Import

    [ImportingConstructor]
    public TabAppManagerViewModel(IEventAggregator eventAggregator,
                                  IDialogManager dialogManager,
                                  ApplicationSettings applicationSettings,
                                  IGlobalReader globalReader,
                                  OEMSettings oemSettings)
    {
        _eventAggregator = eventAggregator;
        // Subscribing on the UI thread makes HandleAsync, which sets the bound App and Apps
        // properties, run on the UI thread.
        _eventAggregator.SubscribeOnUIThread(this);
        _dialogManager = dialogManager;
        _applicationSettings = applicationSettings;

        GlobalReader = globalReader;
        OEMSettings = oemSettings;
    }

    #endregion

    #region Public Properties
    /// <summary>
    /// Shared reader state. HasLinuxModule gates the list request, IsConnected gates the activation
    /// and deactivation work, and its Apps collection is refilled on each reload.
    /// </summary>
    public IGlobalReader GlobalReader
    {
        get;
    }

    public OEMSettings OEMSettings
    {
        get;
    }

    /// <summary>
    /// The tab title is a fixed literal; only the abbreviation comes from the localized resources.
    /// </summary>
    public override string DisplayName { get => @"AppManager"; }
    public override string Abbreviation { get => Properties.Resources.AbbreviationAppManager; }

    /// <summary>
    /// Busy flag of the tab itself, raised by the ribbon actions around reader commands. The Can*
    /// guards read the selected app's own IsBusy, not this one.
    /// </summary>
    public override bool IsBusy
    {
        get => _isBusy;
        set => Set(ref _isBusy, value);
    }

    public List<IAppContract> Apps
    {
        get => _apps;
        set => Set(ref _apps, value);
    }

    /// <summary>
    /// Every assignment closes the pane, even an unchanged one. Only when Set reports a change does
    /// the setter start ChangeSelectedItem. That call is not awaited, so the setter returns before
    /// the reader is queried. It then moves the PropertyChanged handler from the old app to the new
    /// one.
    /// </summary>
    public IAppContract App
    {
        get => _app;
        set
        {
            // remember old item
            IAppContract deactivate = _app;

            // and close property pane
            IsPaneOpen = false;

            // and set new value
            if (Set(ref _app, value))
            {
                // and do OnDeactivate / OnActivate

                // deactivate
                // also need IsAlive and Autostart
                _ = ChangeSelectedItem(deactivate, value);

                // old item may not implement events, hack
                if (deactivate is PropertyChangedBase pcbOld)
                    pcbOld.PropertyChanged -= OnPropertyChanged;

                // item should implement events
                if (_app is PropertyChangedBase pcbNew)
                    pcbNew.PropertyChanged += OnPropertyChanged;

                // Caliburn.Micro ties a CanX property to the enabled state of action X, so every
                // guard that reads _app must be re-raised after the selection changes.
                NotifyOfPropertyChange(nameof(CanStartApp));
                NotifyOfPropertyChange(nameof(CanStopApp));
                NotifyOfPropertyChange(nameof(CanUninstallApp));
                NotifyOfPropertyChange(nameof(CanSetAutoStartApp));
            }
        }
    }

    /// <summary>
    /// Runs a selection change in a fixed order. It first reads IsAlive and AutoStart of the new
    /// app from the reader, then calls DoOnDeactivate on the old app, then DoOnActivate on the new
    /// one. Either side may be null, as when the list is cleared or on the first selection, and
    /// that side is then skipped.
    /// </summary>
    private static async Task ChangeSelectedItem(IAppContract deactivate, IAppContract activate)
    {
        await CheckIsAliveAndAutoStart(activate);

        if (deactivate != null)
            await deactivate.DoOnDeactivate();

        if (activate != null)
            await activate.DoOnActivate();
    }

    /// <summary>
    /// The App setter closes the pane on every selection, and most ribbon actions also close it, so
    /// it does not stay open across a selection change.
    /// </summary>
    public bool IsPaneOpen
    {
        get => _isPaneOpen;
        set => Set(ref _isPaneOpen, value);
    }

    /// <summary>
    /// Hooked only onto the selected app. It reacts to that app's IsBusy, which the start, stop and
    /// uninstall guards test, and ignores every other property. CanSetAutoStartApp is left alone
    /// because it depends only on _app being non-null.
    /// </summary>
    void OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if (propertyChangedEventArgs.PropertyName == nameof(IsBusy))
        {
            NotifyOfPropertyChange(nameof(CanStartApp));
            NotifyOfPropertyChange(nameof(CanStopApp));
            NotifyOfPropertyChange(nameof(CanUninstallApp));
        }
    }

    #endregion

    #region BottomSheet functions

    /// <summary>
    /// Reads the alive and autostart state of one app with two reader calls, each sending the UUID
    /// as a zero-terminated UTF-8 string. A value is set only from a reply with no reader error, no
    /// timeout, an OK flag and at least one data byte. Any other reply writes null, so a failed
    /// query shows as unknown rather than keeping the old value. A null appContract does nothing,
    /// and no status messages are published here.
    /// </summary>
    static async Task CheckIsAliveAndAutoStart(IAppContract appContract)
    {
        if (appContract != null)
        {
            bool? isAlive = null;
            bool? autoStart = null;

            var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.IsAppAlive, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

            if (rru4ConfiguratorData != null &&
                rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED &&
                !rru4ConfiguratorData.Timeout &&
                rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK &&
                rru4ConfiguratorData.ResultData != null && rru4ConfiguratorData.ResultData.Length > 0)
            {
                // Only the first byte counts: 0x02 gives true, 0x00 gives false, and later bytes
                // are ignored.
                isAlive = rru4ConfiguratorData.ResultData[0] > 0;
            }

            appContract.IsAlive = isAlive;

            rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetAutoStartApp, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

            if (rru4ConfiguratorData != null &&
                rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED &&
                !rru4ConfiguratorData.Timeout &&
                rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK &&
                rru4ConfiguratorData.ResultData != null && rru4ConfiguratorData.ResultData.Length > 0)
            {
                autoStart = rru4ConfiguratorData.ResultData[0] > 0;
            }

            appContract.AutoStart = autoStart;
        }
    }
    #endregion

    #region Ribbon functions

    /// <summary>
    /// Refreshes the list with IsBusy raised for the whole reload, which also reselects the
    /// previously selected app when it is still present.
    /// </summary>
    public async void GetAllApps()
    {
        IsPaneOpen = false;

        IsBusy = true;

        await GetAllAppsTask();

        IsBusy = false;
    }

    /// <summary>
    /// Lets the user pick an .app or .tar file and installs it; a cancelled dialog, with a false or
    /// null result, does nothing. InstallAppTask manages IsBusy and its own dialogs while it talks
    /// to the reader, so here IsBusy only covers the reload that picks up the new app.
    /// </summary>
    public async void InstallApp()
    {
        IsPaneOpen = false;

        var openFileDialog = new OpenFileDialog
        {
            Filter = $"{Properties.Resources.AppFile}|*.app;*.tar"
        };

        // Passing the main window as owner makes the file dialog modal to it.
        var result = openFileDialog.ShowDialog(Application.Current.MainWindow);

        if (result.HasValue && result.Value)
        {
            await InstallAppTask(openFileDialog.FileName);

            IsBusy = true;

            // Update Apps
            await GetAllAppsTask();

            IsBusy = false;
        }
    }

    /// <summary>
    /// Start, stop and uninstall need a selected app that is not busy; the property pattern is
    /// false for a null _app.
    /// </summary>
    public bool CanStartApp => _app is { IsBusy: false };

    public async void StartApp()
    {
        IsPaneOpen = false;

        if (_app != null)
        {
            IsBusy = true;

            await StartAppTask(_app);

            IsBusy = false;
        }
    }

    public bool CanStopApp => _app is { IsBusy: false };

    public async void StopApp()
    {
        IsPaneOpen = false;

        if (_app != null)
        {
            IsBusy = true;

            await StopAppTask(_app);

            IsBusy = false;
        }
    }

    public bool CanUninstallApp => _app is { IsBusy: false };

    public async void UninstallApp()
    {
        IsPaneOpen = false;

        if (_app != null)
        {
            // ask user
            var dialog = new WindowMessageBoxViewModel($"{Properties.Resources.UninstallApp} \"{_app.Name}\"?", Properties.Resources.AreYouSure, MessageBoxImage.Question, MessageBoxButton.YesNo);
            var result = await _dialogManager.ShowDialogAsync<MessageBoxResult>(dialog, null, true);

            if (result == MessageBoxResult.Yes)
            {
                IsBusy = true;

                await UninstallAppTask(_app);
                await GetAllAppsTask();

                IsBusy = false;
            }
        }
    }

    public bool CanSetAutoStartApp => _app != null;

    /// <summary>
    /// Sends the selected app's current AutoStart value to the reader and then reads it back, so
    /// the shown value follows what the reader reports. If the read-back fails, AutoStart becomes
    /// null. Nothing is sent while AutoStart is null. Unlike the other actions, this one leaves the
    /// property pane open.
    /// </summary>
    public async void SetAutoStartApp()
    {
        if (_app?.AutoStart != null)
        {
            IsBusy = true;

            await SetAutoStartAppTask(_app, (bool)_app.AutoStart);
            await GetAutoStartAppTask(_app);

            IsBusy = false;
        }
    }

    #endregion

    #region Glow properties

    /// <summary>
    /// Bound glow states for the list, install, start, stop and uninstall commands; autostart has
    /// no glow state.
    /// </summary>
    public GlowState GetAllAppsGlowState
    {
        get => _getAllAppsGlowState;
        set => Set(ref _getAllAppsGlowState, value);
    }

    public GlowState InstallAppGlowState
    {
        get => _installAppGlowState;
        set => Set(ref _installAppGlowState, value);
    }

    public GlowState StartAppGlowState
    {
        get => _startAppGlowState;
        set => Set(ref _startAppGlowState, value);
    }

    public GlowState StopAppGlowState
    {
        get => _stopAppGlowState;
        set => Set(ref _stopAppGlowState, value);
    }

    public GlowState UninstallAppGlowState
    {
        get => _uninstallAppGlowState;
        set => Set(ref _uninstallAppGlowState, value);
    }

    #endregion

    #region Helper functions

    /// <summary>
    /// Rebuilds the app list from the reader. It saves the selected UUID and clears App first,
    /// which deactivates the old app and unhooks its handler before the list changes. Each entry in
    /// the GetAllApps reply becomes an app view model chosen by UUID, is announced with an
    /// UpdateEventClass and is copied into GlobalReader.Apps. Without a Linux module no command is
    /// sent and the list ends up empty.
    /// </summary>
    async Task GetAllAppsTask()
    {
        // keep old selection
        string oldUUID = _app?.UUID;

        App = null;

        // Collected locally and assigned to Apps only at the end, so the bound list is replaced
        // once with the sorted and checked result.
        var apps = new List<IAppContract>();

        if (GlobalReader.HasLinuxModule)
        {
            // Cleared before the request, so after a failed request it stays empty instead of
            // keeping earlier entries.
            GlobalReader.Apps.Clear();

            var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetAllApps, null, -1, -1);

            // The checks run in order: reader error code, then timeout, then result flag. The
            // first one that fails decides the status text and sets the glow to Error.
            if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
            {
                if (!rru4ConfiguratorData.Timeout)
                {
                    if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                    {
                        if (rru4ConfiguratorData.ResultData is { Length: > 0 })
                        {
                            // index is the start of the current entry and length counts the bytes
                            // not yet parsed. Each entry is three zero-terminated UTF-8 strings:
                            // UUID, name and version. The loop ends when length reaches zero or a
                            // branch sets it to zero.
                            int index = 0;
                            int length = rru4ConfiguratorData.ResultData.Length;
                            while (length > 0)
                            {
                                int indexOfUUID = index;
                                // Each field ends at the next zero byte at or after its start;
                                // adding one steps past that terminator to the start of the next
                                // field.
                                int indexOfName = Array.IndexOf(rru4ConfiguratorData.ResultData, (byte)0, indexOfUUID) + 1;
                                if (indexOfName != -1)
                                {
                                    int indexOfVersion = Array.IndexOf(rru4ConfiguratorData.ResultData, (byte)0, indexOfName) + 1;
                                    if (indexOfVersion != -1)
                                    {
                                        int indexOfNext = Array.IndexOf(rru4ConfiguratorData.ResultData, (byte)0, indexOfVersion) + 1;
                                        if (indexOfNext != -1)
                                        {
                                            // Counts leave out the terminators. For the UUID of
                                            // "A\0B\0C\0", the count is 2 - 0 - 1 = 1 byte.
                                            string uuid = System.Text.Encoding.UTF8.GetString(rru4ConfiguratorData.ResultData, indexOfUUID, indexOfName - indexOfUUID - 1);
                                            string name = System.Text.Encoding.UTF8.GetString(rru4ConfiguratorData.ResultData, indexOfName, indexOfVersion - indexOfName - 1);
                                            string version = System.Text.Encoding.UTF8.GetString(rru4ConfiguratorData.ResultData, indexOfVersion, indexOfNext - indexOfVersion - 1);

                                            // Known UUIDs map to a dedicated view model type taken
                                            // from the IoC container. Any other UUID gets the
                                            // unknown-app view model, so every entry is listed. A
                                            // string switch compares exactly, so case matters.
                                            IAppContract iAppContract = uuid switch
                                            {
                                                "EC5BD95F-1296-4F94-957F-897219748C9C" => IoC.Get<AppAccessManagerViewModel>(),      // AccessManager
                                                "156EF677-B2BF-47A2-BB18-81455695A742" => IoC.Get<AppTorvozoEthernetViewModel>(),    // TORVOZO Ethernet
                                                "786E42EE-3A8F-4FFE-BA2E-81866302BDC2" => IoC.Get<AppTagBlowerViewModel>(),          // TagBlower
                                                "D93F7187-7A5B-47D1-AA1D-9B68E10445AF" => IoC.Get<AppProfinetIOViewModel>(),         // Profinet
                                                "E0D8AB77-1A0C-4605-AA46-22E538AE1451" => IoC.Get<AppCrossTalkViewModel>(),          // CrossTalk
                                                "BB329CD6-B256-4C32-AD43-7484F2FBAE3D" => IoC.Get<AppSJ5511ViewModel>(),             // SJ5511
                                                "A58E5500-B1E0-4E1C-A0D7-D64A298AE992" => IoC.Get<AppMoBiLEGarrinoViewModel>(),        // MoBiLE Garrino
                                                "415E7710-D14E-472F-98D2-BD994D98D836" => IoC.Get<JalteviaAppViewModel>(),            // Jaltevia
                                                _ => IoC.Get<AppUnknownViewModel>(),
                                            };

                                            // Only the CrossTalk view model gets ForceEnableView;
                                            // every other type keeps its own value.
                                            if (iAppContract is AppCrossTalkViewModel)
                                                iAppContract.ForceEnableView = true;

                                            // Identity comes from the reply and is written onto
                                            // the resolved instance; this is how the unknown-app
                                            // view model gets a name and version.
                                            iAppContract.UUID = uuid;
                                            iAppContract.Name = name;
                                            iAppContract.Version = version;

                                            apps.Add(iAppContract);

                                            // Published for each entry during every reload;
                                            // CheckAllAppsVersionTask sends the same message once
                                            // more per connection.
                                            await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(uuid, name, new VersionClass(version)));

                                            GlobalReader.Apps.Add((uuid, name, version));

                                            // Example: entry "A\0B\0C\0" at index 0 gives
                                            // indexOfName 2, indexOfVersion 4, indexOfNext 6. The
                                            // next entry then starts at 6, right after the third
                                            // terminator, and length drops by 6.
                                            index = indexOfNext;
                                            length -= indexOfNext - indexOfUUID;
                                        }
                                        else
                                            length = 0;
                                    }
                                    else
                                        length = 0;
                                }
                                else
                                    length = 0;
                            }
                        }

                        // Success is reported whenever the flag is OK, even when ResultData was
                        // empty and no app was added.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAllApps: " + Properties.Resources.Successful, EnumMessageType.Info));

                        GetAllAppsGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAllApps: " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                        GetAllAppsGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAllApps: " + Properties.Resources.Timeout, EnumMessageType.Error));
                    GetAllAppsGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAllApps: " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
                GetAllAppsGlowState = GlowState.Error;
            }

            // Sorting by name with the invariant culture makes the order independent of the user's
            // locale. The selection restore below goes by UUID, so it does not depend on this
            // order.
            apps.Sort((first, second) => string.Compare(first.Name, second.Name, StringComparison.InvariantCulture));

            // Each app is then asked whether it is alive, one request at a time with its own
            // Timeout. IsAlive is written only from a reply with data. On any failure it keeps the
            // value the instance already had, and an error status naming the app is published.
            foreach (var app in apps)
            {
                rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.IsAppAlive, System.Text.Encoding.UTF8.GetBytes($"{app.UUID}\0"), -1, app.Timeout);

                if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
                {
                    if (!rru4ConfiguratorData.Timeout)
                    {
                        if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                        {
                            if (rru4ConfiguratorData.ResultData is { Length: > 0 })
                            {
                                // BitConverter.ToBoolean reads the byte at offset 0 and gives true
                                // for any non-zero value, the same rule as ResultData[0] > 0
                                // elsewhere.
                                app.IsAlive = BitConverter.ToBoolean(rru4ConfiguratorData.ResultData, 0);

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: IsAppAlive " + app.Name + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: IsAppAlive " + app.Name + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: IsAppAlive " + app.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: IsAppAlive " + app.Name + ": " + Properties.Resources.Timeout, EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: IsAppAlive " + app.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
                }
            }
        }

        // Assigned even when no module is present, giving an empty list rather than null.
        Apps = apps;

        // Reselects the app with the saved UUID. If that app is gone or nothing was selected, the
        // first app after sorting is taken, and an empty list leaves App null. Setting App here
        // starts the alive and autostart queries for that app.
        App = Apps.FirstOrDefault(c => c.UUID == oldUUID) ?? Apps.FirstOrDefault();
    }

    /// <summary>
    /// Republishes UpdateEventClass for every listed app, but only on the first call after
    /// construction or after a disconnect, because the flag is cleared before the loop. If _apps is
    /// null at that moment, the flag is still cleared and nothing is sent until the next
    /// disconnect.
    /// </summary>
    async Task CheckAllAppsVersionTask()
    {
        if (_doCheckAllAppsVersion)
        {
            _doCheckAllAppsVersion = false;

            if (_apps is not null)
            {
                foreach (var app in _apps)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new UpdateEventClass(app.UUID, app.Name, new VersionClass(app.Version)));
                }
            }
        }
    }

    /// <summary>
    /// Installs a file in one of two ways. It first sends InstallAppPrepare with the file length
    /// and a CRC16 of its content. If the reader accepts, WindowInstallAppViewModel does the
    /// transfer and returns an error flag and an info text. Otherwise the whole file is read into
    /// memory and sent in a single InstallApp command. Both ways end with a message box, a status
    /// message and InstallAppGlowState.
    /// </summary>
    async Task InstallAppTask(string filename)
    {
        try
        {
            bool installApp = false;

            var fileInfo = new System.IO.FileInfo(filename);
            // The cast keeps the low 32 bits of the length, the width of the length field sent
            // below.
            uint fileLength = (uint)fileInfo.Length;

            IsBusy = true;

            using (var fileStream = fileInfo.OpenRead())
            {
                // The CRC is taken over the opened stream. The stream is disposed when this block
                // ends, before any dialog opens or the file is read again.
                ushort CRC = await global::Helper.HelperClass.CRC16(fileStream, 16384);

                // Six bytes: the length in little-endian order, then the CRC in little-endian
                // order. For example, length 0x00012345 with CRC 0xBEEF gives 45 23 01 00 EF BE.
                var data = new byte[4 + 2];

                data[0] = (byte)(fileLength >> (8 * 0));
                data[1] = (byte)(fileLength >> (8 * 1));
                data[2] = (byte)(fileLength >> (8 * 2));
                data[3] = (byte)(fileLength >> (8 * 3));

                data[4] = (byte)(CRC >> (8 * 0));
                data[5] = (byte)(CRC >> (8 * 1));

                var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.InstallAppPrepare, data, -1, -1);

                // Only an OK reply without reader error or timeout selects the dialog path. Any
                // other reply, including a null one, falls through to the single-command install.
                if (rru4ConfiguratorData is { ReaderErrorCode: RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED, Timeout: false, ResultFlag: RRU4DotNet.tResultFlag.RRU_OK })
                    installApp = true;
            }

            IsBusy = false;

            if (installApp)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: InstallAppPrepare: " + Properties.Resources.Successful, EnumMessageType.Info));

                // Windows
                var dialogViewModel = IoC.Get<WindowInstallAppViewModel>();
                dialogViewModel.Filename = filename; 
                // The returned tuple decides the message box icon, the status type and the glow
                // state below.
                var (error, info) = await _dialogManager.ShowDialogAsync<(bool, string)>(dialogViewModel, null, true);

                var dialog = new WindowMessageBoxViewModel(Properties.Resources.InstallApp, info, error ? MessageBoxImage.Error : MessageBoxImage.Information, MessageBoxButton.OK);
                await _dialogManager.ShowDialogAsync<MessageBoxResult>(dialog, null, true);

                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, error ? EnumMessageType.Error : EnumMessageType.Info));

                InstallAppGlowState = error ? GlowState.Error : GlowState.OK;
            }
            else
            {
                IsBusy = true;

                var fileData = System.IO.File.ReadAllBytes(filename);

                var length = fileData.Length;
                // The timeout grows with file size, one CommandTimeout per started MiB. A
                // 2,500,000-byte file is about 2.38 MiB, which rounds up to 3, so the call gets 3
                // × CommandTimeout.
                var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.InstallApp, fileData, -1, (int)Math.Ceiling(1.0 * length / 1024 / 1024) * _applicationSettings.CommandTimeout);

                bool error;
                string info;

                if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
                {
                    if (!rru4ConfiguratorData.Timeout)
                    {
                        if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                        {
                            error = false;
                            info = Properties.Resources.Successful;
                        }
                        else
                        {
                            // A failed flag may come with reply bytes that hold a message. They
                            // are decoded as ASCII and trailing zero bytes are trimmed before the
                            // text is appended.
                            error = true;
                            info = Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag);

                            // if there is an error message: add it to result
                            if (rru4ConfiguratorData.ResultData is { Length: > 0 })
                                info += " (" + System.Text.Encoding.ASCII.GetString(rru4ConfiguratorData.ResultData).TrimEnd('\0') + ")";
                        }
                    }
                    else
                    {
                        error = true;
                        info = Properties.Resources.Timeout;
                    }
                }
                else
                {
                    error = true;
                    info = Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode);
                }

                IsBusy = false;

                var dialog = new WindowMessageBoxViewModel(Properties.Resources.InstallApp, info, error ? MessageBoxImage.Error : MessageBoxImage.Information, MessageBoxButton.OK);
                await _dialogManager.ShowDialogAsync<MessageBoxResult>(dialog, null, true);

                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: InstallApp: " + info, error ? EnumMessageType.Error : EnumMessageType.Info));

                InstallAppGlowState = error ? GlowState.Error : GlowState.OK;
            }
        }
        catch (Exception exception)
        {
            // Reset here because the exception can come from inside either busy section. Any
            // exception, such as an unreadable file, is reported in a dialog and marks the glow as
            // Error.
            IsBusy = false;

            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));

            var messageBoxDialog = new WindowMessageBoxViewModel(exception);
            await _dialogManager.ShowDialogAsync<MessageBoxResult>(messageBoxDialog, null, true);

            InstallAppGlowState = GlowState.Error;
        }
    }

    /// <summary>
    /// Starts one app by UUID, sets StartAppGlowState from the reply and publishes a status. Only
    /// after a successful start does it read IsAlive again, writing null if that read fails, and
    /// then call the app's DoAfterStart hook. A failed start leaves IsAlive untouched and skips the
    /// hook.
    /// </summary>
    async Task StartAppTask(IAppContract appContract)
    {
        // Comm: Max appContract.Timeout seconds
        bool ok = false;

        var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.StartApp, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

        if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
        {
            if (!rru4ConfiguratorData.Timeout)
            {
                if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                {
                    ok = true;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StartApp: " + appContract.Name + ": " + Properties.Resources.Successful, EnumMessageType.Info));

                    StartAppGlowState = GlowState.OK;
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StartApp: " + appContract.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                    StartAppGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StartApp: " + appContract.Name + ": " + Properties.Resources.Timeout, EnumMessageType.Error));
                StartAppGlowState = GlowState.Error;
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StartApp: " + appContract.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
            StartAppGlowState = GlowState.Error;
        }

        if (ok)
        {
            rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.IsAppAlive, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

            if (rru4ConfiguratorData is { ReaderErrorCode: RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED, Timeout: false, ResultFlag: RRU4DotNet.tResultFlag.RRU_OK } && rru4ConfiguratorData.ResultData is { Length: > 0 })
                appContract.IsAlive = BitConverter.ToBoolean(rru4ConfiguratorData.ResultData, 0);
            else
                appContract.IsAlive = null;

            await appContract.DoAfterStart();
        }
    }

    /// <summary>
    /// Works like StartAppTask, with one difference: DoBeforeStop runs before the command, whether
    /// or not the stop then succeeds. DoAfterStop runs only after a successful stop and the IsAlive
    /// read.
    /// </summary>
    async Task StopAppTask(IAppContract appContract)
    {
        // Comm: Max appContract.Timeout seconds

        bool ok = false;

        await appContract.DoBeforeStop();

        var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.StopApp, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

        if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
        {
            if (!rru4ConfiguratorData.Timeout)
            {
                if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                {
                    ok = true;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StopApp: " + appContract.Name + ": " + Properties.Resources.Successful, EnumMessageType.Info));

                    StopAppGlowState = GlowState.OK;
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StopApp: " + appContract.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                    StopAppGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StopApp: " + appContract.Name + ": " + Properties.Resources.Timeout, EnumMessageType.Error));
                StopAppGlowState = GlowState.Error;
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: StopApp: " + appContract.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
            StopAppGlowState = GlowState.Error;
        }

        if (ok)
        {
            rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.IsAppAlive, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

            if (rru4ConfiguratorData is { ReaderErrorCode: RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED, Timeout: false, ResultFlag: RRU4DotNet.tResultFlag.RRU_OK } && rru4ConfiguratorData.ResultData is { Length: > 0 })
                appContract.IsAlive = BitConverter.ToBoolean(rru4ConfiguratorData.ResultData, 0);
            else
                appContract.IsAlive = null;

            await appContract.DoAfterStop();
        }
    }

    /// <summary>
    /// Uninstalls one app by UUID. On success it clears App, which runs the setter and deactivates
    /// the removed app; on failure the selection stays. The result is shown in a message box and a
    /// status message. UninstallApp then reloads the list, which selects the first app because no
    /// UUID is saved.
    /// </summary>
    async Task UninstallAppTask(IAppContract appContract)
    {
        // Comm: Max appContract.Timeout seconds

        var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.UninstallApp, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

        string info;
        bool error;

        if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
        {
            if (!rru4ConfiguratorData.Timeout)
            {
                if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                {
                    info = "RRU4Configurator: UninstallApp: " + appContract.Name + ": " + Properties.Resources.Successful;
                    error = false;

                    // uninstall OK: Set to null
                    App = null;
                }
                else
                {
                    info = "RRU4Configurator: UninstallApp: " + appContract.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag);
                    error = true;
                }
            }
            else
            {
                info = "RRU4Configurator: UninstallApp: " + appContract.Name + ": " + Properties.Resources.Timeout;
                error = true;
            }
        }
        else
        {
            info = "RRU4Configurator: UninstallApp: " + appContract.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode);
            error = true;
        }

        var dialog = new WindowMessageBoxViewModel(Properties.Resources.UninstallApp, info, error ? MessageBoxImage.Error : MessageBoxImage.Information, MessageBoxButton.OK);
        await _dialogManager.ShowDialogAsync<MessageBoxResult>(dialog, null, true);

        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(info, error ? EnumMessageType.Error : EnumMessageType.Info));

        UninstallAppGlowState = error ? GlowState.Error : GlowState.OK;
    }

    /// <summary>
    /// Reads AutoStart for one app and publishes a status for each outcome. The local value starts
    /// as null and is set only from a reply with data. Any failure therefore writes null, which
    /// marks the value as unknown and stops SetAutoStartApp from sending it until a later read
    /// succeeds.
    /// </summary>
    async Task GetAutoStartAppTask(IAppContract appContract)
    {
        bool? autoStart = null;

        var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetAutoStartApp, System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0"), -1, appContract.Timeout);

        if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
        {
            if (!rru4ConfiguratorData.Timeout)
            {
                if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                {
                    if (rru4ConfiguratorData.ResultData is { Length: > 0 })
                    {
                        autoStart = rru4ConfiguratorData.ResultData[0] > 0;

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAutoStartApp: " + appContract.Name + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAutoStartApp " + appContract.Name + ": " + Properties.Resources.NoData, EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAutoStartApp: " + appContract.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAutoStartApp: " + appContract.Name + ": " + Properties.Resources.Timeout, EnumMessageType.Error));
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: GetAutoStartApp: " + appContract.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
        }

        appContract.AutoStart = autoStart;
    }

    /// <summary>
    /// The payload is the UUID as zero-terminated UTF-8 plus one flag byte; for example, UUID "AB"
    /// with autoStart true gives 41 42 00 01. Only a status message reports the outcome, and the
    /// caller reads the value back afterwards.
    /// </summary>
    async Task SetAutoStartAppTask(IAppContract appContract, bool autoStart)
    {
        var data = System.Text.Encoding.UTF8.GetBytes($"{appContract.UUID}\0");
        Array.Resize(ref data, data.Length + 1);
        data[data.Length - 1] = (byte)(autoStart ? 1 : 0);
        var rru4ConfiguratorData = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.SetAutoStartApp, data, -1, appContract.Timeout);

        if (rru4ConfiguratorData.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.RREC_UNDEFINED)
        {
            if (!rru4ConfiguratorData.Timeout)
            {
                if (rru4ConfiguratorData.ResultFlag == RRU4DotNet.tResultFlag.RRU_OK)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: SetAutoStartApp: " + appContract.Name + ": " + Properties.Resources.Successful, EnumMessageType.Info));
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: SetAutoStartApp: " + appContract.Name + ": " + Helper.TranslateResultFlag.Translate(rru4ConfiguratorData.ResultFlag), EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: SetAutoStartApp: " + appContract.Name + ": " + Properties.Resources.Timeout, EnumMessageType.Error));
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("RRU4Configurator: SetAutoStartApp: " + appContract.Name + ": " + Helper.TranslateReaderErrorCode.Translate(rru4ConfiguratorData.ReaderErrorCode), EnumMessageType.Error));
        }
    }

    #endregion

    #region Screen activation methods

    /// <summary>
    /// While connected, activation reloads the list and then runs the once-per-connection version
    /// check, so the check sees the fresh list. When not connected nothing is loaded and the list
    /// keeps its previous value.
    /// </summary>
    protected override async Task OnActivateAsync(CancellationToken cancellationToken)
    {
        await base.OnActivateAsync(cancellationToken);

        if (GlobalReader.IsConnected)
        {
            IsBusy = true;

            // Update Apps

            await GetAllAppsTask();

            await CheckAllAppsVersionTask();

            IsBusy = false;
        }
    }

    /// <summary>
    /// Closes the pane and, while connected, lets the selected app run its deactivate hook before
    /// the base deactivation. The selection is kept, and the next activation reloads the list
    /// anyway.
    /// </summary>
    protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        IsPaneOpen = false;

        if (GlobalReader.IsConnected)
        {
            if(_app != null)
                await _app.DoOnDeactivate();
        }

        await base.OnDeactivateAsync(close, cancellationToken);
    }

    #endregion

    #region Interface ICaliburnMessageHandler

    /// <summary>
    /// Only ReaderDisconnected is handled. The selected app's deactivate hook is started without
    /// awaiting, the selection and list are cleared, and the version check is re-armed for the next
    /// connection. The returned task is always already completed.
    /// </summary>
    public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
    {
        switch (caliburnMessage.MessageType)
        {
            case ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                _ = _app?.DoOnDeactivate();
                
                App = null;
                Apps = null;
                _doCheckAllAppsVersion = true;
                break;
        }
        return Task.CompletedTask;
    }

    #endregion
}

#endregion
