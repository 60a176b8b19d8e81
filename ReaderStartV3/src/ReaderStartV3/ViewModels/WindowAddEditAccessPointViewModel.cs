/*
 * Dialog model for adding, editing or deleting a WiFi access point of one network interface. SSID
 * and password are validated as they are set, and OK writes them back into the object passed in.
 * An expandable scan area lists the access points the reader reports. Expanding it or calling
 * RefreshAccessPoints runs RefreshAccessPointsTask, which sends an XML scan request through
 * ReaderFunctions.RRU4ConfiguratorTask and parses the reply. Applying a selected entry copies its
 * SSID into the form, and the error and scan flags drive the Can* guards for the buttons.
 */
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Caliburn;
using System.Windows;
using System;
using System.Collections.Generic;
using ReaderFunctionsClass;
using System.Xml;
using System.IO;
using ReaderStartV3.Globals;
using System.Threading.Tasks;
using RRU4DotNet;
using System.Linq;

namespace ReaderStartV3.ViewModels
{
    internal class WindowAddEditAccessPointViewModel : DialogViewModel<bool>
    {
        #region CTOR
        /// <summary>
        /// CTOR
        /// </summary>
        public WindowAddEditAccessPointViewModel(ApplicationSettings applicationSettings, string interfaceName, LinuxConfigurationWiFiAccessPointClass accessPoint, EnumAddEditDelete addEditDelete)
        {
            _applicationSettings = applicationSettings;
            _interfaceName = interfaceName;
            _accessPoint = accessPoint;
            // Both values go through the property setters, so the validation runs. IsEnabled is
            // set first, so an error is flagged in add or edit mode and never in delete mode.
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            SSID = _accessPoint.SSID;
            Password = _accessPoint.Password;
            // The resource entry named after the mode, such as "Edit", gives the localized title
            // and button text. If no entry exists, the enum name itself is shown.
            Title = ReaderStartV3.Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = ReaderStartV3.Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }
        #endregion

        #region Fields
        private readonly ApplicationSettings _applicationSettings;
        private bool _isBusy;

        private readonly string _interfaceName;
        private readonly LinuxConfigurationWiFiAccessPointClass _accessPoint;

        private string _addEditDeleteButtonText;
        private bool _isExpanded;
        private bool _scanInProgress;
        #endregion

        #region Properties
        public string Title { get; set; }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        private string _ssid;
        public string SSID
        {
            get => _ssid;
            set
            {
                // Set returns false when the value is unchanged, so validation runs only on a real
                // change.
                if (Set(ref _ssid, value))
                {
                    var lenValue = 0;
                    if (_ssid != null)
                    {
                        // The limit counts UTF-8 bytes, not characters. A 20-character SSID
                        // holding two 'é' is 22 bytes and passes, while 32 'é' make 64 bytes and
                        // fail.
                        lenValue = System.Text.Encoding.UTF8.GetBytes(_ssid).Length;
                    }
                    // When the dialog is not enabled, as in delete mode, no error is flagged.
                    SSIDHasError = IsEnabled && ((lenValue < 1) || (lenValue > 32));
                }
            }
        }

        /// <summary>
        /// This starts as true, so OK stays disabled until the SSID setter computes a result. An
        /// initial SSID equal to the field's null default is no change, so it leaves the flag true.
        /// </summary>
        private bool _ssidHasError = true;
        public bool SSIDHasError
        {
            get => _ssidHasError;
            set
            {
                if (Set(ref _ssidHasError, value))
                {
                    // CanOK reads both error fields, so the view must be told to re-query it
                    // whenever either flag changes.
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                if (Set(ref _password, value))
                {
                    // Password rules: null is an error and an empty string is allowed. Any other
                    // password must be 8 to 63 characters, so 7 or 64 characters are flagged while
                    // 8 and 63 pass. Unlike the SSID, length is counted in characters.
                    PasswordHasError = IsEnabled && ((_password == null) || ((_password.Length > 0) && (_password.Length < 8)) || (_password.Length > 63));
                }
            }
        }

        /// <summary>
        /// This starts as false, so a password that never passes through its setter does not block
        /// OK.
        /// </summary>
        private bool _passwordHasError;
        public bool PasswordHasError
        {
            get => _passwordHasError;
            set
            {
                if (Set(ref _passwordHasError, value))
                {
                    NotifyOfPropertyChange(nameof(CanOK));
                }
            }
        }

        public string AddEditDeleteButtonText
        {
            get => _addEditDeleteButtonText;
            set => Set(ref _addEditDeleteButtonText, value);
        }

        public bool IsEnabled { get; set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (Set(ref _isExpanded, value))
                {
                    // Expanding starts a scan on a thread-pool task unless one is already running,
                    // and the finally block clears IsBusy even if the scan throws. Collapsing
                    // drops the list and the selection, which also disables ApplyScanAccessPoint.
                    if (_isExpanded)
                    {
                        if (!_scanInProgress)
                        {
                            _ = Task.Run(async () =>
                            {
                                IsBusy = true;
                                try
                                {
                                    await RefreshAccessPointsTask();
                                }
                                finally
                                {
                                    IsBusy = false;
                                }
                            });
                        }
                    }
                    else
                    {
                        ScanAccessPoints = null;
                        ScanAccessPoint = null;
                    }
                }
            }
        }

        public bool ScanInProgress
        {
            get => _scanInProgress;
            set
            {
                if (Set(ref _scanInProgress, value))
                {
                    NotifyOfPropertyChange(nameof(CanRefreshAccessPoints));
                }
            }
        }

        private List<LinuxConfigurationWiFiAccessPointClass> _scanAccessPoints;
        public List<LinuxConfigurationWiFiAccessPointClass> ScanAccessPoints
        {
            get => _scanAccessPoints;
            set => Set(ref _scanAccessPoints, value);
        }

        private LinuxConfigurationWiFiAccessPointClass _scanAccessPoint;
        public LinuxConfigurationWiFiAccessPointClass ScanAccessPoint
        {
            get => _scanAccessPoint;
            set
            {
                if (Set(ref _scanAccessPoint, value))
                {
                    NotifyOfPropertyChange(nameof(CanApplyScanAccessPoint));
                }
            }
        }
        #endregion

        #region Commands

        public bool CanOK => !_ssidHasError && !_passwordHasError;

        public void OK()
        {
            // Only here are the edited values copied into the caller's object. Cancel closes
            // without touching it.
            _accessPoint.SSID = _ssid;
            _accessPoint.Password = _password;
            TryClose(true);
        }
        public void Cancel()
        {
            TryClose(false);
        }

        public bool CanApplyScanAccessPoint => _scanAccessPoint != null;

        public void ApplyScanAccessPoint()
        {
            if (_scanAccessPoint != null)
            {
                // The value goes through the SSID setter, so it is validated, and the password is
                // kept. Collapsing afterwards clears the scan list.
                SSID = _scanAccessPoint.SSID;
            }
            IsExpanded = false;
        }

        public bool CanRefreshAccessPoints => !_scanInProgress;

        /// <summary>
        /// While ScanInProgress is set, CanRefreshAccessPoints is false, so the button cannot start
        /// a second scan during this one.
        /// </summary>
        public async void RefreshAccessPoints()
        {
            IsBusy = true;
            await RefreshAccessPointsTask();
            IsBusy = false;
        }

        private Glow.State.GlowState _refreshAccessPointsGlowState;
        public Glow.State.GlowState RefreshAccessPointsGlowState
        {
            get => _refreshAccessPointsGlowState;
            set => Set(ref _refreshAccessPointsGlowState, value);
        }
        #endregion


        /// <summary>
        /// Builds a request whose RRU4Configuration/Network element holds one element named after
        /// the interface, with Scan set to True and ScanTime 10000. It sends this as a
        /// GetInterfaceStatus command and reads the AccessPoints node of the reply. When the method
        /// runs to its end, ScanAccessPoints is replaced by the sorted result, which is empty if
        /// anything failed.
        /// </summary>
        private async Task RefreshAccessPointsTask()
        {
            var scanAccessPoints = new List<LinuxConfigurationWiFiAccessPointClass>();

            ScanInProgress = true;
            var data = new byte[] { };
            using (var memoryStream = new MemoryStream())
            {
                using (var xmlWriter = XmlWriter.Create(memoryStream, App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();

                    await xmlWriter.WriteStartElementAsync(null, "RRU4Configuration", null);
                    await xmlWriter.WriteStartElementAsync(null, "Network", null);
                    await xmlWriter.WriteStartElementAsync(null, $"{_interfaceName}", null);
                    await xmlWriter.WriteAttributeStringAsync(null, "Scan", null, bool.TrueString);
                    await xmlWriter.WriteAttributeStringAsync(null, "ScanTime", null, "10000");
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndElementAsync();

                    await xmlWriter.WriteEndDocumentAsync();
                    await xmlWriter.FlushAsync();
                }
                await memoryStream.FlushAsync();
                data = memoryStream.ToArray();
            }

            // The wait allowed is the 10000 scan time plus the configured command timeout, for
            // example 10000 + 3000 = 13000. This lets the reader finish scanning before the
            // command times out.
            var result = await ReaderFunctions.RRU4ConfiguratorTask(ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus, data, -1, 10000 + _applicationSettings.CommandTimeout);
            // A null result, a reader error, a timeout or a failed result flag each leave the list
            // empty and set the glow to Error.
            if (result != null && result.ReaderErrorCode == tReaderErrorCode.RRU_ERROR_OK && !result.Timeout && result.ResultFlag == tResultFlag.RRU_OK)
            {
                if (result.ResultData != null)
                {
                    using (var memoryStream = new MemoryStream(result.ResultData))
                    {
                        try
                        {
                            var xmlDocument = new XmlDocument();
                            xmlDocument.Load(memoryStream);
                            var xmlNodeAccessPoints = xmlDocument
                                .SelectSingleNode("RRU4Configuration")
                                ?.SelectSingleNode("Network")
                                ?.SelectSingleNode(_interfaceName)
                                ?.SelectSingleNode("AccessPoints");
                            if (xmlNodeAccessPoints != null)
                            {
                                // Each child of AccessPoints becomes one entry. A missing or
                                // unparsable field gives null for SSID and MAC, false for
                                // Encrypted and 0 for the numbers, so a bad node is still kept as
                                // an entry.
                                foreach (XmlNode xmlNodeAccessPoint in xmlNodeAccessPoints)
                                {
                                    {
                                        var ssid = xmlNodeAccessPoint.SelectSingleNode("SSID")?.InnerText;
                                        var mac = xmlNodeAccessPoint.SelectSingleNode("MAC")?.InnerText;
                                        _ = Boolean.TryParse(xmlNodeAccessPoint.SelectSingleNode("Encrypted")?.InnerText, out var isEncrypted);
                                        _ = int.TryParse(xmlNodeAccessPoint.SelectSingleNode("Quality")?.InnerText, out var quality);
                                        _ = int.TryParse(xmlNodeAccessPoint.SelectSingleNode("Channel")?.InnerText, out var channel);
                                        _ = int.TryParse(xmlNodeAccessPoint.SelectSingleNode("Frequency")?.InnerText, out var frequency);
                                        scanAccessPoints.Add(new LinuxConfigurationWiFiAccessPointClass()
                                        {
                                            SSID = ssid,
                                            MAC = mac,
                                            Encrypted = isEncrypted,
                                            Quality = quality,
                                            Channel = channel,
                                            Frequency = frequency
                                        });
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Schlucken
                            RefreshAccessPointsGlowState = Glow.State.GlowState.Error;
                        }
                    }
                }
                else
                {
                    RefreshAccessPointsGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                RefreshAccessPointsGlowState = Glow.State.GlowState.Error;
            }

            // OrderBy uses the default string comparison, so entries without an SSID come first.
            // Assigning through the property raises the change notification for the view.
            ScanAccessPoints = scanAccessPoints.OrderBy(c => c.SSID).ToList();
            // This is cleared last, so CanRefreshAccessPoints re-enables only after the list is
            // published.
            ScanInProgress = false;
        }
    }
}
