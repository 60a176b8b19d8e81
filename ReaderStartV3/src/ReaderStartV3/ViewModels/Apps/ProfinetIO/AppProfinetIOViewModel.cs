/*
 * Reads, writes and releases the licence of the ProfinetIO reader app and shows the results as
 * bindable properties. Each public override sets IsBusy around one or more private tasks. Each
 * task sends one EnumProfinetIO command through ProfinetIOTask and checks the reply in a fixed
 * order: reader error code, then timeout, then result flag, then data. It then sets that
 * operation's glow state, publishes a status message on the event aggregator and stores the parsed
 * value, or the default value when a check fails. SetLicenseKey and a successful release re-read
 * the licence afterwards, so the properties show what the reader holds. Activate and release open
 * dialogs that are handed this instance.
 */
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using ReaderStartV3LicenseManagement;
using System;
using System.ComponentModel.Composition;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using ReaderStartV3.ViewModels.Apps.LicenseManagement;
using Caliburn.Micro;
using Glow;
using ReaderFunctionsClass;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.ViewModels.Apps.ProfinetIO
{
    /// <summary>
    /// NonShared makes the container create a new instance for each import instead of reusing one.
    /// </summary>
    [Export(typeof(AppProfinetIOViewModel)), PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AppProfinetIOViewModel : AppLicenseManagementClass
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogManager _dialogManager;

        /// <summary>
        /// GetHardwareKey
        /// </summary>
        public override async Task GetHardwareKey()
        {
            IsBusy = true;
            await GetHardwareKeyTask();
            IsBusy = false;
        }

        /// <summary>
        /// GetLicenseKey
        /// </summary>
        public override async Task GetLicenseKey()
        {
            IsBusy = true;
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        /// <summary>
        /// SetLicenseKey
        /// </summary>
        public override async Task SetLicenseKey()
        {
            IsBusy = true;
            await SetLicenseKeyTask();
            // The licence is read back even when the write failed, so the shown key is always the
            // reader's own value and not the text the user typed.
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
            // The dialog gets this instance through LicenseManagementViewModel before it is shown.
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
            // Only a Yes answer opens the release dialog; any other result returns without
            // contacting the reader.
            if (await _dialogManager.ShowDialogAsync(messageBox) == MessageBoxResult.Yes)
            {
                WindowLicenseManagementReleaseViewModel release = IoC.Get<WindowLicenseManagementReleaseViewModel>();
                release.LicenseManagementViewModel = this;
                await _dialogManager.ShowDialogAsync(release);
            }
        }

        [ImportingConstructor]
        public AppProfinetIOViewModel
        (
            IEventAggregator eventAggregator,
            IDialogManager dialogManager
        )
        {
            _eventAggregator = eventAggregator;
            _dialogManager = dialogManager;
        }

        public override async Task DoAfterStart()
        {
            IsBusy = true;
            // The hardware key is read before the licence key; both run one after the other under
            // a single IsBusy span.
            await GetHardwareKeyTask();
            await GetLicenseKeyTask();
            IsBusy = false;
        }

        public override async Task DoOnActivate()
        {
            // IsAlive is a nullable bool, and both null and false skip the refresh on activation.
            if (IsAlive != null)
            {
                if ((bool)IsAlive)
                {
                    IsBusy = true;
                    await GetHardwareKeyTask();
                    await GetLicenseKeyTask();
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// GetHardwareKeyTask
        /// </summary>
        private async Task GetHardwareKeyTask()
        {
            // Starts as null, so every failure branch leaves HardwareKey null when it is assigned
            // at the end.
            string hardwareKey = null;
            AppResultClass result = await ProfinetIOTask(EnumProfinetIO.GetHardwareKey);
            if (result.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == RRU4DotNet.tResultFlag.OK)
                    {
                        if (result.ResultData != null && result.ResultData.Length > 0)
                        {
                            // Trailing NUL bytes are trimmed, so the bytes 'A','B',0,0 give "AB".
                            hardwareKey = (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0);
                            GetHardwareKeyGlowState = Glow.State.GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetHardwareKey: " + Resources.Successful, EnumMessageType.Info));
                        }
                        else
                        {
                            GetHardwareKeyGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetHardwareKey: " + Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        GetHardwareKeyGlowState = Glow.State.GlowState.Error;
                        // For a non-OK result flag, any data the reader returned is shown as ASCII
                        // text in place of the translated flag.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetHardwareKey: " + ((result.ResultData != null && result.ResultData.Length > 0) ? (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0) : TranslateResultFlag.Translate(result.ResultFlag)), EnumMessageType.Error));
                    }
                }
                else
                {
                    GetHardwareKeyGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetHardwareKey: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                GetHardwareKeyGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetHardwareKey: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
            }
            HardwareKey = hardwareKey;
        }

        /// <summary>
        /// GetLicenseKeyTask
        /// </summary>
        private async Task GetLicenseKeyTask()
        {
            // These defaults stay in place for any field the reply does not supply, and for every
            // field when a check fails.
            string LicenseKey = null;
            LicenseKeyType licenseKeyType = 0;
            uint LicenseDataDemo = 0, LicenseData = 0;
            LicenseType LicenseType = ReaderStartV3LicenseManagement.LicenseType.None;
            AppResultClass result = await ProfinetIOTask(EnumProfinetIO.GetLicenseKey);
            if (result.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == RRU4DotNet.tResultFlag.OK)
                    {
                        // A null array makes the lifted comparison false, which leads to the
                        // NoData branch; at least 6 bytes are needed to parse.
                        if (result.ResultData?.Length > 5)
                        {
                            // licensedata counts the bytes not yet read and index is the next read
                            // position. Once a field lacks bytes, licensedata becomes 0, so every
                            // later field is skipped and keeps its default. Example: "K1",0 + 1
                            // type byte + 4 + 4 + 1 = 13 bytes fills all five fields.
                            int licensedata = result.ResultData.Length;
                            int index = 0;
                            // The key ends at the first NUL byte; "K1",0 gives index0 = 2.
                            int index0 = Array.IndexOf(result.ResultData, (byte)0, index);
                            if (index0 != -1)
                            {
                                // index0 turns into the key length including its terminator (3 in
                                // the example); subtracting index has no effect while index is 0.
                                index0++;
                                index0 -= index;
                                // The terminator is read and then trimmed, so the key is "K1" and
                                // the next field starts at index 3.
                                LicenseKey = Encoding.ASCII.GetString(result.ResultData, index, index0).TrimEnd((Char)0);
                                licensedata -= index0;
                                index += index0;
                            }
                            else
                            {
                                // With no terminator, no field is parsed at all, yet the glow
                                // state below is still set to OK.
                                licensedata = 0;
                            }
                            if (licensedata >= 1)
                            {
                                // One byte is cast directly to the enum, and its value is not
                                // range-checked.
                                licenseKeyType = (LicenseKeyType)result.ResultData[index];
                                licensedata--;
                                index++;
                            }
                            else
                            {
                                licensedata = 0;
                            }
                            if (licensedata >= 4)
                            {
                                // Four bytes are read little-endian, e.g. 0x01,0x02,0x00,0x00
                                // gives 0x0201 = 513.
                                LicenseData = result.ResultData[index]
                                    | (uint)(result.ResultData[index + 1] << 8)
                                    | (uint)(result.ResultData[index + 2] << 16)
                                    | (uint)(result.ResultData[index + 3] << 24);
                                licensedata -= 4;
                                index += 4;
                            }
                            else
                            {
                                licensedata = 0;
                            }
                            if (licensedata >= 4)
                            {
                                // The demo value uses the same little-endian layout and comes
                                // directly after LicenseData.
                                LicenseDataDemo = result.ResultData[index]
                                    | (uint)(result.ResultData[index + 1] << 8)
                                    | (uint)(result.ResultData[index + 2] << 16)
                                    | (uint)(result.ResultData[index + 3] << 24);
                                licensedata -= 4;
                                index += 4;
                            }
                            else
                            {
                                licensedata = 0;
                            }
                            if (licensedata >= 1)
                            {
                                // The licence type is the last field read; any bytes after it are
                                // ignored.
                                LicenseType = (LicenseType)result.ResultData[index];
                            }
                            // OK is reported once the length check passes, even if only some of
                            // the fields could be parsed.
                            GetLicenseKeyGlowState = Glow.State.GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetLicenseKey: " + Resources.Successful, EnumMessageType.Info));
                        }
                        else
                        {
                            GetLicenseKeyGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetLicenseKey: " + Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        GetLicenseKeyGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetLicenseKey: " + ((result.ResultData != null && result.ResultData.Length > 0) ? (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0) : TranslateResultFlag.Translate(result.ResultFlag)), EnumMessageType.Error));
                    }
                }
                else
                {
                    GetLicenseKeyGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetLicenseKey: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                GetLicenseKeyGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetLicenseKey: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
            }
            // "this." is needed because the locals have the same names as the properties.
            this.LicenseKey = LicenseKey;
            this.LicenseKeyType = licenseKeyType;
            this.LicenseDataDemo = LicenseDataDemo;
            this.LicenseData = LicenseData;
            this.LicenseType = LicenseType;
        }

        /// <summary>
        /// SetLicenseKeyTask
        /// </summary>
        private async Task SetLicenseKeyTask()
        {
            // The current LicenseKey property is sent with a NUL terminator appended; a null key
            // becomes the empty string, so only the single NUL byte is sent.
            AppResultClass result = await ProfinetIOTask(EnumProfinetIO.SetLicenseKey, Encoding.ASCII.GetBytes($"{LicenseKey}\0"));
            if (result.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == RRU4DotNet.tResultFlag.OK)
                    {
                        SetLicenseKeyGlowState = Glow.State.GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": SetLicenseKey: " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        SetLicenseKeyGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": SetLicenseKey: " + ((result.ResultData != null && result.ResultData.Length > 0) ? (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0) : TranslateResultFlag.Translate(result.ResultFlag)), EnumMessageType.Error));
                    }
                }
                else
                {
                    SetLicenseKeyGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": SetLicenseKey: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                SetLicenseKeyGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": SetLicenseKey: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// GetReleaseKeyTask
        /// </summary>
        private async Task GetReleaseKeyTask()
        {
            // Starts as null, so ReleaseKey is cleared whenever the release fails or returns no
            // data.
            string releaseKey = null;
            AppResultClass result = await ProfinetIOTask(EnumProfinetIO.ReleaseLicenseKey);
            if (result.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == RRU4DotNet.tResultFlag.OK)
                    {
                        if (result.ResultData != null && result.ResultData.Length > 0)
                        {
                            releaseKey = (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0);
                            GetReleaseKeyGlowState = Glow.State.GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetReleaseKey: " + Resources.Successful, EnumMessageType.Info));
                            // Only a successful release that returns data refreshes the hardware
                            // and licence keys, so the properties show the reader's state after
                            // release.
                            await GetHardwareKeyTask();
                            await GetLicenseKeyTask();
                        }
                        else
                        {
                            GetReleaseKeyGlowState = Glow.State.GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetReleaseKey: " + Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        GetReleaseKeyGlowState = Glow.State.GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetReleaseKey: " + ((result.ResultData != null && result.ResultData.Length > 0) ? (Encoding.ASCII.GetString(result.ResultData)).TrimEnd((Char)0) : TranslateResultFlag.Translate(result.ResultFlag)), EnumMessageType.Error));
                    }
                }
                else
                {
                    GetReleaseKeyGlowState = Glow.State.GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetReleaseKey: " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                GetReleaseKeyGlowState = Glow.State.GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": GetReleaseKey: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), EnumMessageType.Error));
            }
            // Assigned after all branches, so a failed attempt overwrites any earlier release key
            // with null.
            ReleaseKey = releaseKey;
        }
    }
}
