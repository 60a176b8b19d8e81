using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using ReaderStartV3LicenseManagement;
using System;
using System.Buffers.Binary;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ReaderStartV3.ViewModels.Apps.LicenseManagement;
using Caliburn.Micro;
using static Glow.State;
using static ReaderFunctionsClass.ReaderFunctions;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.SJ5511
{
    /// <summary>
    /// Page of the SJ5511 app: its licence (hardware key, licence key, release key), exchanged
    /// through the SJ5511 channel in the same way as the Profinet IO page. NonShared gives each
    /// import its own instance.
    /// </summary>
    [Export(typeof(AppSJ5511ViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AppSJ5511ViewModel : AppLicenseManagementClass
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;

        public override async Task GetHardwareKey()
        {
            IsBusy = true;
            await GetHardwareKeyTask();
            IsBusy = false;
        }

        public override async Task GetLicenseKey()
        {
            IsBusy = true;
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        public override async Task SetLicenseKey()
        {
            IsBusy = true;
            await SetLicenseKeyTask();
            // Read back, so the shown licence is the reader's, whether or not the write succeeded.
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        public override async Task GetReleaseKey()
        {
            IsBusy = true;
            await GetReleaseKeyTask();
            IsBusy = false;
        }

        public override async Task ActivateLicense()
        {
            WindowLicenseManagementActivateViewModel activate = IoC.Get<WindowLicenseManagementActivateViewModel>();
            activate.LicenseManagementViewModel = this;
            await _dialogManager.ShowDialogAsync(activate);
        }

        public override async Task ReleaseLicense()
        {
            WindowMessageBoxViewModel messageBox = new WindowMessageBoxViewModel(
                        Resources.ReleaseLicense,
                        Resources.AreYouSureToReleaseLicense + Environment.NewLine + Environment.NewLine + Resources.Continue + "?",
                        MessageBoxImage.Exclamation,
                        MessageBoxButton.YesNo);
            if (await _dialogManager.ShowDialogAsync(messageBox) == MessageBoxResult.Yes)
            {
                WindowLicenseManagementReleaseViewModel release = IoC.Get<WindowLicenseManagementReleaseViewModel>();
                release.LicenseManagementViewModel = this;
                await _dialogManager.ShowDialogAsync(release);
            }
        }

        [ImportingConstructor]
        public AppSJ5511ViewModel(IEventAggregator eventAggregator, IDialogManager dialogManager)
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
        }

        public override async Task DoAfterStart()
        {
            IsBusy = true;
            await GetHardwareKeyTask();
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        public override async Task DoOnActivate()
        {
            // The keys are read only when the app is known to run.
            if (IsAlive == true)
            {
                IsBusy = true;
                await GetHardwareKeyTask();
                await GetLicenseKeyTask();
                IsBusy = false;
            }
        }

        private async Task GetHardwareKeyTask()
        {
            AppResultClass result = await SJ5511Task(EnumSJ5511.GetHardwareKey);
            bool ok = await CheckResultTask(nameof(GetHardwareKey), result, 1);
            GetHardwareKeyGlowState = ok ? GlowState.OK : GlowState.Error;
            // A failure clears the key rather than showing an earlier one.
            HardwareKey = ok ? Encoding.ASCII.GetString(result.ResultData).TrimEnd('\0') : null;
        }

        /// <summary>
        /// The reply is a zero-terminated ASCII key, then the key type byte, the licence data and
        /// the demo data (32 bits each, little-endian) and the licence type byte; a missing field
        /// leaves it and every later field at its default.
        /// </summary>
        private async Task GetLicenseKeyTask()
        {
            string licenseKey = null;
            LicenseKeyType licenseKeyType = 0;
            uint licenseData = 0, licenseDataDemo = 0;
            LicenseType licenseType = LicenseType.None;
            AppResultClass result = await SJ5511Task(EnumSJ5511.GetLicenseKey);
            bool ok = await CheckResultTask(nameof(GetLicenseKey), result, 6);
            if (ok)
            {
                byte[] data = result.ResultData;
                int index = Array.IndexOf(data, (byte)0);
                if (index != -1)
                {
                    licenseKey = Encoding.ASCII.GetString(data, 0, index);
                    index++;
                    if (data.Length - index >= 1)
                    {
                        licenseKeyType = (LicenseKeyType)data[index++];
                        if (data.Length - index >= 4)
                        {
                            licenseData = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(index));
                            index += 4;
                            if (data.Length - index >= 4)
                            {
                                licenseDataDemo = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(index));
                                index += 4;
                                if (data.Length - index >= 1)
                                {
                                    licenseType = (LicenseType)data[index];
                                }
                            }
                        }
                    }
                }
            }
            GetLicenseKeyGlowState = ok ? GlowState.OK : GlowState.Error;
            // Written on failure too, so a failed read clears the shown licence.
            LicenseKey = licenseKey;
            LicenseKeyType = licenseKeyType;
            LicenseData = licenseData;
            LicenseDataDemo = licenseDataDemo;
            LicenseType = licenseType;
        }

        private async Task SetLicenseKeyTask()
        {
            // Sent zero-terminated, the form GetLicenseKeyTask reads back.
            AppResultClass result = await SJ5511Task(EnumSJ5511.SetLicenseKey, Encoding.ASCII.GetBytes($"{LicenseKey}\0"));
            SetLicenseKeyGlowState = await CheckResultTask(nameof(SetLicenseKey), result, 0) ? GlowState.OK : GlowState.Error;
        }

        private async Task GetReleaseKeyTask()
        {
            string releaseKey = null;
            AppResultClass result = await SJ5511Task(EnumSJ5511.ReleaseLicenseKey);
            if (await CheckResultTask(nameof(GetReleaseKey), result, 1))
            {
                releaseKey = Encoding.ASCII.GetString(result.ResultData).TrimEnd('\0');
                GetReleaseKeyGlowState = GlowState.OK;
                // The release changes the reader's licence state, so both keys are read again.
                await GetHardwareKeyTask();
                await GetLicenseKeyTask();
            }
            else
            {
                GetReleaseKeyGlowState = GlowState.Error;
            }
            ReleaseKey = releaseKey;
        }

        /// <summary>
        /// Checks a reply in order (reader error code, timeout, result flag, at least minLength data
        /// bytes) and publishes the outcome; a failing result flag shows the text the app sent, if
        /// any, instead of the translated flag.
        /// </summary>
        private async Task<bool> CheckResultTask(string function, AppResultClass result, int minLength)
        {
            string error;
            if (result.ReaderErrorCode != RRU4DotNet.tReaderErrorCode.SUCCESS)
                error = TranslateReaderErrorCode.Translate(result.ReaderErrorCode);
            else if (result.Timeout)
                error = Resources.Timeout;
            else if (result.ResultFlag != RRU4DotNet.tResultFlag.OK)
                error = result.ResultData?.Length > 0 ? Encoding.ASCII.GetString(result.ResultData).TrimEnd('\0') : TranslateResultFlag.Translate(result.ResultFlag);
            else if ((result.ResultData?.Length ?? 0) < minLength)
                error = Resources.NoData;
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {function}: {Resources.Successful}", EnumMessageType.Info));
                return true;
            }
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: {function}: {error}", EnumMessageType.Error));
            return false;
        }
    }
}
