/*
 * Drives two license dialogs: one activates a license by posting product and hardware keys to a
 * remote service, the other releases a license by posting product and release keys. Activation is
 * a chain of steps. CheckActivation fills a shared LicenseManagementJSONClass from the server
 * reply, and a Yes/No dialog may ask for confirmation before DoActivation refreshes that same
 * object. The received license data is then pushed into the injected ILicenseManagement and can
 * also be saved as a PDF. Each step reports failure by writing Error on the shared object, and
 * later steps run only while Error is still null. Both dialogs report progress through Status,
 * IsBusy, IsCloseButtonEnabled and a glow state.
 */
using ReaderStartV3;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using ReaderStartV3.ViewModels.Apps.LicenseManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace ReaderStartV3.ViewModels.Apps.LicenseManagement
{
    /// <summary>
    /// Confirmation dialog shown between the check and the activation steps; ActivateLicense reads
    /// its Yes/No result from ShowDialogAsync to decide whether DoActivation runs.
    /// </summary>
    internal class WindowLicenseManagementActivateMessageViewModel : DialogViewModel<MessageBoxResult>
    {
        /// <summary>
        /// The server's check reply, kept so this dialog can present it.
        /// </summary>
        public WindowLicenseManagementActivateViewModel.LicenseManagementJSONClass LicenseManagementJSON { get; }

        /// <summary>
        /// Yes and No close the dialog through TryClose and hand that result back to the awaiting
        /// caller.
        /// </summary>
        public void Yes()
        {
            TryClose(MessageBoxResult.Yes);
        }
        public void No()
        {
            TryClose(MessageBoxResult.No);
        }

        public WindowLicenseManagementActivateMessageViewModel(WindowLicenseManagementActivateViewModel.LicenseManagementJSONClass licenseManagementJSON)
        {
            LicenseManagementJSON = licenseManagementJSON;
        }
    }

    /// <summary>
    /// NonShared means every import creates a fresh instance, so Status, keys and license data do
    /// not carry over from one opening of the dialog to the next.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowLicenseManagementActivateViewModel : DialogViewModel
    {
        /// <summary>
        /// Static and volatile, so one value is shared by all instances. When true, an HTTP error
        /// shows its own message; otherwise the canceled-by-user text replaces it. ActivateLicense
        /// sets it back to true at the start of each run.
        /// </summary>
        private static volatile bool _showException = true;
        private readonly IDialogManager _dialogManager;
        private bool _isBusy;
        private bool _isCloseButtonEnabled;
        /// <summary>
        /// Target that receives the activated license; assigning it also copies its HardwareKey
        /// into HardwareKey.
        /// </summary>
        private ReaderStartV3LicenseManagement.ILicenseManagement _licenseManagementViewModel;
        private string _productKey;
        private bool _demo;
        private string _hardwareKey;
        private string _comment;
        private string _licenseDataText;
        private uint _licenseData;
        private bool _showLicenseDataText;
        private string _licenseKey;
        private string _status;
        private bool _saveAsPDF;
        private Glow.State.GlowState _activateLicenseGlowState;

        /// <summary>
        /// Maps the service's JSON keys through the DataMember names. One instance is the request
        /// as well as the running state: it is passed through every activation step, which
        /// overwrites it with each reply and records failures in Error. Deserialized instances do
        /// not run the constructor below, because DataContract deserialization creates objects
        /// without calling constructors.
        /// </summary>
        [DataContract]
        internal sealed class LicenseManagementJSONClass
        {
            [DataMember(Name = "result")]
            public bool Result { get; set; }
            [DataMember(Name = "productKey")]
            public string ProductKey { get; set; }
            [DataMember(Name = "hardwareKey")]
            public string HardwareKey { get; set; }
            [DataMember(Name = "comment")]
            public string Comment { get; set; }
            [DataMember(Name = "appName")]
            public string AppName { get; set; }
            [DataMember(Name = "licenseDataText")]
            public string LicenseDataText { get; set; }
            [DataMember(Name = "licenseData")]
            public uint LicenseData { get; set; }
            [DataMember(Name = "licenseKey")]
            public string LicenseKey { get; set; }
            [DataMember(Name = "error")]
            public string Error { get; set; }
            [DataMember(Name = "confirm")]
            public bool Confirm { get; set; }
            [DataMember(Name = "pdf")]
            public bool PDF { get; set; }
            /// <summary>
            /// Used only when ActivateLicense builds the request from the user's input.
            /// </summary>
            public LicenseManagementJSONClass(string productKey, string hardwareKey, string comment)
            {
                ProductKey = productKey;
                HardwareKey = hardwareKey;
                Comment = comment;
            }
        }

        /// <summary>
        /// Picks which endpoint in _phpURLs that GetDataFromPost posts to.
        /// </summary>
        enum PHPAction
        {
            Check,
            Do,
            PDF
        };

        /// <summary>
        /// Step names shown in Status and used as prefixes in Error; for example, a failed check
        /// yields "CheckActivation: " followed by the message.
        /// </summary>
        internal static class States
        {
            internal static string CheckActivation = "CheckActivation";
            internal static string DoActivation = "DoActivation";
            internal static string SetLicenseKey = "SetLicenseKey";
            internal static string ShowPDF = "ShowPDF";
        }

        /// <summary>
        /// Maps each action to its endpoint; an action missing from this table makes
        /// GetDataFromPost return null without posting anything.
        /// </summary>
        private static readonly Dictionary<PHPAction, string> _phpURLs = new Dictionary<PHPAction, string>()
        {
            { PHPAction.Check, "https://licensing.example/licensing/apps/php/CheckActivation.php" },
            { PHPAction.Do, "https://licensing.example/licensing/apps/php/DoActivation.php" },
            { PHPAction.PDF, "https://licensing.example/licensing/apps/php/ShowPDF.php" }
        };

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        public bool IsCloseButtonEnabled
        {
            get { return _isCloseButtonEnabled; }
            set { Set(ref _isCloseButtonEnabled, value); }
        }

        public ReaderStartV3LicenseManagement.ILicenseManagement LicenseManagementViewModel
        {
            get
            {
                return _licenseManagementViewModel;
            }
            set
            {
                // Set returns true only on a real change, so HardwareKey is refreshed only then;
                // assigning null clears HardwareKey through the null-conditional access.
                if (Set(ref _licenseManagementViewModel, value))
                    HardwareKey = _licenseManagementViewModel?.HardwareKey;
            }
        }

        public string ProductKey
        {
            get
            {
                return _productKey;
            }
            set
            {
                // Raises the change for CanActivateLicense so the guard on ActivateLicense is
                // re-evaluated and the activate action enables or disables.
                if (Set(ref _productKey, value))
                    NotifyOfPropertyChange(() => CanActivateLicense);
            }
        }

        public bool Demo
        {
            get
            {
                return _demo;
            }
            set
            {
                // Checking Demo writes the literal "demo" into ProductKey; unchecking sets it to
                // null. That also disables CanActivateLicense through the ProductKey setter.
                if (Set(ref _demo, value))
                    ProductKey = _demo ? "demo" : null;
            }
        }

        public string HardwareKey
        {
            get
            {
                return _hardwareKey;
            }
            set
            {
                if (Set(ref _hardwareKey, value))
                    NotifyOfPropertyChange(() => CanActivateLicense);
            }
        }

        public string Comment
        {
            get { return _comment; }
            set { Set(ref _comment, value); }
        }

        public string LicenseDataText
        {
            get { return _licenseDataText; }
            // ShowLicenseDataText follows whether the text has visible content; for example, null
            // or "  " hides it.
            set { if (Set(ref _licenseDataText, value)) ShowLicenseDataText = !string.IsNullOrWhiteSpace(_licenseDataText); }
        }

        public uint LicenseData
        {
            get { return _licenseData; }
            set { Set(ref _licenseData, value); }
        }

        public bool ShowLicenseDataText
        {
            get { return _showLicenseDataText; }
            set { Set(ref _showLicenseDataText, value); }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { Set(ref _licenseKey, value); }
        }

        public string Status
        {
            get { return _status; }
            set { Set(ref _status, value); }
        }

        public bool SaveAsPDF
        {
            get { return _saveAsPDF; }
            set { Set(ref _saveAsPDF, value); }
        }

        /// <summary>
        /// Guard for ActivateLicense: both keys must be non-blank. ActivateLicense repeats the same
        /// test itself before posting.
        /// </summary>
        public bool CanActivateLicense
        {
            get { return !string.IsNullOrWhiteSpace(_productKey) && !string.IsNullOrWhiteSpace(_hardwareKey); }
        }

        /// <summary>
        /// Runs the whole activation as a UI action. It clears earlier output, then awaits each
        /// step in order, and each step is bracketed by a Status name and IsBusy. Every step writes
        /// failures into the shared object instead of throwing, so the flow reaches the final
        /// status.
        /// </summary>
        public async void ActivateLicense()
        {
            // Closing stays disabled until the end of this method, which re-enables it even when
            // the keys turn out to be blank.
            IsCloseButtonEnabled = false;
            // Clears the previous result so license data from an earlier run does not remain
            // visible if this run fails.
            LicenseDataText = null;
            LicenseData = 0;
            LicenseKey = null;

            if (!string.IsNullOrWhiteSpace(_productKey) && !string.IsNullOrWhiteSpace(_hardwareKey))
            {
                // A null comment is sent as an empty string. From here on, this single object
                // carries the request data in and the reply data out.
                LicenseManagementJSONClass licenseManagementJSON = new LicenseManagementJSONClass(_productKey, _hardwareKey, _comment == null ? string.Empty : _comment);

                // Resets the flag so HTTP errors in this run are shown with their own message.
                _showException = true;

                Status = States.CheckActivation;

                IsBusy = true;

                // CheckActivation catches every exception and writes it into Error, so control
                // always returns here and the checks below decide what happens next.
                await CheckActivation(licenseManagementJSON);

                IsBusy = false;

                // Only a reply with no error, a positive Result and Confirm set leads to the
                // Yes/No dialog and DoActivation; otherwise the check reply itself is judged
                // below.
                if ((licenseManagementJSON != null) && (licenseManagementJSON.Error == null) && licenseManagementJSON.Result && licenseManagementJSON.Confirm)
                {
                    WindowLicenseManagementActivateMessageViewModel windowLicenseManagementActivateMessageViewModel = new WindowLicenseManagementActivateMessageViewModel(licenseManagementJSON);

                    // Any result other than Yes, such as closing the dialog, counts as a refusal.
                    if (await _dialogManager.ShowDialogAsync(windowLicenseManagementActivateMessageViewModel, null) == MessageBoxResult.Yes)
                    {
                        Status = States.DoActivation;

                        IsBusy = true;

                        await DoActivation(licenseManagementJSON);

                        IsBusy = false;
                    }
                    else
                    {
                        // Turns a refusal into an error, so the install block below is skipped and
                        // the else branch shows "DoActivation: " followed by the canceled text.
                        licenseManagementJSON.Error = States.DoActivation + ": " + Resources.CanceledByUser;
                        licenseManagementJSON.Result = false;
                    }
                }

                // License data is applied only when the latest reply is error-free, positive and
                // has PDF set. The latest reply comes from DoActivation if it ran, and from
                // CheckActivation otherwise. For example, a check reply with Result true, Confirm
                // false and PDF true skips the dialog and installs directly.
                if ((licenseManagementJSON != null) && (licenseManagementJSON.Error == null) && licenseManagementJSON.Result && licenseManagementJSON.PDF)
                {
                    LicenseDataText = licenseManagementJSON.LicenseDataText;
                    LicenseData = licenseManagementJSON.LicenseData;
                    LicenseKey = licenseManagementJSON.LicenseKey;

                    // Copies the received values into the injected license manager before awaiting
                    // SetLicenseKey; nothing here captures a failure of that call into Error.
                    if (_licenseManagementViewModel != null)
                    {
                        _licenseManagementViewModel.LicenseDataText = _licenseDataText;
                        _licenseManagementViewModel.LicenseData = _licenseData;
                        _licenseManagementViewModel.LicenseKey = _licenseKey;

                        Status = States.SetLicenseKey;

                        IsBusy = true;

                        await _licenseManagementViewModel.SetLicenseKey();

                        IsBusy = false;
                    }

                    // Saving the PDF is optional and follows SaveAsPDF. If ShowPDF fails it writes
                    // Error, and the test below then reports an error even though the key has
                    // already been set.
                    if (_saveAsPDF)
                    {
                        Status = States.ShowPDF;

                        IsBusy = true;

                        await ShowPDF(licenseManagementJSON);

                        IsBusy = false;
                    }

                    if (licenseManagementJSON.Error == null)
                    {
                        Status = Resources.Successful;

                        ActivateLicenseGlowState = Glow.State.GlowState.OK;
                    }
                    else
                    {
                        Status = licenseManagementJSON.Error;

                        ActivateLicenseGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    // Covers every failure above: an Error from any step, a negative Result, or a
                    // reply without PDF. Status takes Error as it is, which is null when the reply
                    // was only negative.
                    Status = licenseManagementJSON.Error;
                    ActivateLicenseGlowState = Glow.State.GlowState.Error;
                }
            }

            // Runs on every path, including blank keys, and undoes the disable at the start.
            IsCloseButtonEnabled = true;
        }

        public void CloseDialog()
        {
            // Closes without a dialog result.
            TryClose();
        }

        public Glow.State.GlowState ActivateLicenseGlowState
        {
            get { return _activateLicenseGlowState; }
            set { Set(ref _activateLicenseGlowState, value); }
        }

        /// <summary>
        /// MEF supplies the dialog manager used to show the confirmation dialog.
        /// </summary>
        [ImportingConstructor]
        public WindowLicenseManagementActivateViewModel(IDialogManager dialogManager)
        {
            _dialogManager = dialogManager;
        }

        /// <summary>
        /// Posts the values form-encoded to the endpoint for the action and returns the response
        /// body as bytes. It returns null on a non-success status, on an unknown action and on any
        /// exception, because the empty catch swallows them all. Callers therefore see every
        /// transport failure as null and report UnknownError.
        /// </summary>
        private static async Task<byte[]> GetDataFromPost(PHPAction phpAction, Dictionary<string, string> values)
        {
            byte[] responseData = null;

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // TryAddWithoutValidation stores the header value without running the typed
                    // User-Agent parser on it.
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "ReaderStart " + AssemblyInformationClass.Version);

                    using (FormUrlEncodedContent postData = new FormUrlEncodedContent(values))
                    {
                        string phpURL;

                        if (_phpURLs.TryGetValue(phpAction, out phpURL))
                        {
                            using (HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(phpURL, postData))
                            {
                                if (httpResponseMessage.IsSuccessStatusCode)
                                {
                                    responseData = await httpResponseMessage.Content.ReadAsByteArrayAsync();
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }

            return responseData;
        }

        /// <summary>
        /// Deserializes the reply bytes as JSON. Null input gives null. Malformed JSON makes
        /// ReadObject throw a SerializationException, which the callers' general catch turns into
        /// Error.
        /// </summary>
        private static LicenseManagementJSONClass GetClassFromData(ref byte[] data)
        {
            LicenseManagementJSONClass licenseManagementJSON = null;

            if (data != null)
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    licenseManagementJSON = new DataContractJsonSerializer(typeof(LicenseManagementJSONClass)).ReadObject(memoryStream) as LicenseManagementJSONClass;
                }
            }

            return licenseManagementJSON;
        }

        /// <summary>
        /// Asks the service whether the keys can be activated and copies the whole reply into the
        /// passed object, overwriting even the keys; Comment is kept. The method never throws, and
        /// every failure lands in Error with the prefix "CheckActivation: ".
        /// </summary>
        private static async Task CheckActivation(LicenseManagementJSONClass licenseManagementJSON)
        {
            try
            {
                // Only the two keys are sent at this step; the comment goes out only with the PDF
                // request.
                Dictionary<string, string> values = new Dictionary<string, string>()
                {
                    { "productKey", licenseManagementJSON.ProductKey },
                    { "hardwareKey", licenseManagementJSON.HardwareKey }
                };

                byte[] data = await GetDataFromPost(PHPAction.Check, values);

                LicenseManagementJSONClass licenseManagementJSONReceived = GetClassFromData(ref data);

                // A null reply means there was no usable response, such as a non-success status or
                // a swallowed exception, and it is reported as an unknown error.
                if (licenseManagementJSONReceived != null)
                {
                    licenseManagementJSON.Result = licenseManagementJSONReceived.Result;
                    licenseManagementJSON.ProductKey = licenseManagementJSONReceived.ProductKey;
                    licenseManagementJSON.HardwareKey = licenseManagementJSONReceived.HardwareKey;
                    licenseManagementJSON.AppName = licenseManagementJSONReceived.AppName;
                    licenseManagementJSON.LicenseDataText = licenseManagementJSONReceived.LicenseDataText;
                    licenseManagementJSON.LicenseData = licenseManagementJSONReceived.LicenseData;
                    licenseManagementJSON.LicenseKey = licenseManagementJSONReceived.LicenseKey;
                    licenseManagementJSON.Error = licenseManagementJSONReceived.Error;
                    licenseManagementJSON.Confirm = licenseManagementJSONReceived.Confirm;
                    licenseManagementJSON.PDF = licenseManagementJSONReceived.PDF;
                }
                else
                {
                    licenseManagementJSON.Error = States.CheckActivation + ": " + Resources.UnknownError;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                licenseManagementJSON.Error = States.CheckActivation + ": " + (_showException ? httpRequestException.Message : Resources.CanceledByUser);
            }
            catch (Exception exception)
            {
                licenseManagementJSON.Error = States.CheckActivation + ": " + exception.Message;
            }
        }

        /// <summary>
        /// Performs the activation with the same two keys after the user confirms. Copying the
        /// reply and handling errors mirror CheckActivation but use the "DoActivation: " prefix, so
        /// the license fields read afterwards come from this reply.
        /// </summary>
        private static async Task DoActivation(LicenseManagementJSONClass licenseManagementJSON)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>()
                {
                    { "productKey", licenseManagementJSON.ProductKey },
                    { "hardwareKey", licenseManagementJSON.HardwareKey }
                };

                byte[] data = await GetDataFromPost(PHPAction.Do, values);

                LicenseManagementJSONClass licenseManagementJSONReceived = GetClassFromData(ref data);

                if (licenseManagementJSONReceived != null)
                {
                    licenseManagementJSON.Result = licenseManagementJSONReceived.Result;
                    licenseManagementJSON.ProductKey = licenseManagementJSONReceived.ProductKey;
                    licenseManagementJSON.HardwareKey = licenseManagementJSONReceived.HardwareKey;
                    licenseManagementJSON.AppName = licenseManagementJSONReceived.AppName;
                    licenseManagementJSON.LicenseDataText = licenseManagementJSONReceived.LicenseDataText;
                    licenseManagementJSON.LicenseData = licenseManagementJSONReceived.LicenseData;
                    licenseManagementJSON.LicenseKey = licenseManagementJSONReceived.LicenseKey;
                    licenseManagementJSON.Error = licenseManagementJSONReceived.Error;
                    licenseManagementJSON.Confirm = licenseManagementJSONReceived.Confirm;
                    licenseManagementJSON.PDF = licenseManagementJSONReceived.PDF;
                }
                else
                {
                    licenseManagementJSON.Error = States.DoActivation + ": " + Resources.UnknownError;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                licenseManagementJSON.Error = States.DoActivation + ": " + (_showException ? httpRequestException.Message : Resources.CanceledByUser);
            }
            catch (Exception exception)
            {
                licenseManagementJSON.Error = States.DoActivation + ": " + exception.Message;
            }
        }

        /// <summary>
        /// Lets the user choose the target file first; the PDF is requested only when the dialog
        /// returns true. Canceling leaves Error untouched, so the activation still counts as
        /// successful.
        /// </summary>
        private static async Task ShowPDF(LicenseManagementJSONClass licenseManagementJSON)
        {
            try
            {
                // AppName from the server reply names the file; for example, AppName "Viewer"
                // gives the suggested name "License Viewer.pdf".
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "License " + licenseManagementJSON.AppName + "|*.pdf",
                    FileName = "License " + licenseManagementJSON.AppName + ".pdf"
                };

                // ShowDialog returns a nullable bool, so comparing with true treats both null and
                // false as a cancel.
                if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
                {
                    Dictionary<string, string> values = new Dictionary<string, string>()
                    {
                        { "productKey", licenseManagementJSON.ProductKey },
                        { "hardwareKey", licenseManagementJSON.HardwareKey },
                        { "comment", licenseManagementJSON.Comment }
                    };

                    byte[] data = await GetDataFromPost(PHPAction.PDF, values);

                    // The body is treated as a PDF only when its first four ASCII bytes are
                    // "%PDF", the PDF file signature. A shorter body or any other content is
                    // parsed as a JSON error reply instead.
                    if ((data != null) && (data.Length >= 4) && (Encoding.ASCII.GetString(data, 0, 4) == "%PDF"))
                    {
                        File.WriteAllBytes(saveFileDialog.FileName, data);
                    }
                    else
                    {
                        // Null data gives null here, so a missing reply ends as UnknownError. A
                        // JSON reply whose Error is null still leaves Error as the bare "ShowPDF:
                        // " prefix, which the caller treats as a failure.
                        LicenseManagementJSONClass licenseManagementJSONReceived = GetClassFromData(ref data);

                        licenseManagementJSON.Error = States.ShowPDF + ": " + ((licenseManagementJSONReceived != null) ? licenseManagementJSONReceived.Error : Resources.UnknownError);
                    }
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                licenseManagementJSON.Error = States.ShowPDF + ": " + (_showException ? httpRequestException.Message : Resources.CanceledByUser);
            }
            catch (Exception exception)
            {
                licenseManagementJSON.Error = States.ShowPDF + ": " + exception.Message;
            }
        }
    }

    /// <summary>
    /// Release dialog. On activation it reads the release key from the license manager and shows a
    /// hint message. ReleaseLicense then posts the product and release keys to the release endpoint
    /// and shows the outcome.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowLicenseManagementReleaseViewModel : DialogViewModel
    {
        private static volatile bool _showException = true;
        private readonly IDialogManager _dialogManager;
        private bool _isBusy;
        private bool _isCloseButtonEnabled;
        private ReaderStartV3LicenseManagement.ILicenseManagement _licenseManagementViewModel;
        private string _productKey;
        private bool _demo;
        private string _releaseKey;
        private string _status;
        private Glow.State.GlowState _releaseLicenseGlowState;

        /// <summary>
        /// The release reply carries only result and error; the JSON serializer ignores any other
        /// keys.
        /// </summary>
        [DataContract]
        internal sealed class LicenseManagementJSONClass
        {
            [DataMember(Name = "result")]
            public bool Result { get; set; }
            [DataMember(Name = "error")]
            public string Error { get; set; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        public bool IsCloseButtonEnabled
        {
            get { return _isCloseButtonEnabled; }
            set { Set(ref _isCloseButtonEnabled, value); }
        }

        public ReaderStartV3LicenseManagement.ILicenseManagement LicenseManagementViewModel
        {
            get
            {
                return _licenseManagementViewModel;
            }
            set
            {
                // Unlike the activate dialog, assigning the license manager copies no key here;
                // ReleaseKey is fetched in OnActivateAsync instead.
                Set(ref _licenseManagementViewModel, value);
            }
        }

        public string ProductKey
        {
            get
            {
                return _productKey;
            }
            set
            {
                if (Set(ref _productKey, value))
                    NotifyOfPropertyChange(() => CanReleaseLicense);
            }
        }

        public bool Demo
        {
            get
            {
                return _demo;
            }
            set
            {
                // Same demo shortcut as in the activate dialog: checking writes "demo" into
                // ProductKey, and unchecking clears it and with it the guard.
                if (Set(ref _demo, value))
                    ProductKey = _demo ? "demo" : null;
            }
        }

        public string ReleaseKey
        {
            get
            {
                return _releaseKey;
            }
            set
            {
                // Raises the change for CanReleaseLicense so the release action enables once both
                // keys are present.
                if (Set(ref _releaseKey, value))
                    NotifyOfPropertyChange(() => CanReleaseLicense);
            }
        }

        public string Status
        {
            get { return _status; }
            set { Set(ref _status, value); }
        }

        public bool CanReleaseLicense
        {
            get { return !string.IsNullOrWhiteSpace(_productKey) && !string.IsNullOrWhiteSpace(_releaseKey); }
        }

        /// <summary>
        /// Does nothing when either key is blank. Otherwise it locks closing, runs the release and
        /// unlocks again; ReleaseLicenseTask catches every exception, so the unlock is always
        /// reached.
        /// </summary>
        public async void ReleaseLicense()
        {
            if (!string.IsNullOrWhiteSpace(_productKey) && !string.IsNullOrWhiteSpace(_releaseKey))
            {
                IsCloseButtonEnabled = false;

                Status = "DoRelease";
                IsBusy = true;

                await ReleaseLicenseTask(_productKey, _releaseKey);

                IsBusy = false;

                IsCloseButtonEnabled = true;
            }
        }

        /// <summary>
        /// Refuses to close while a request is running, so closing the window during the release
        /// has no effect until IsBusy clears.
        /// </summary>
        public override Task<bool> CanCloseAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            return Task.FromResult(!_isBusy);
        }

        public void CloseDialog()
        {
            TryClose();
        }

        public Glow.State.GlowState ReleaseLicenseGlowState
        {
            get { return _releaseLicenseGlowState; }
            set { Set(ref _releaseLicenseGlowState, value); }
        }

        [ImportingConstructor]
        public WindowLicenseManagementReleaseViewModel(IDialogManager dialogManager)
        {
            _dialogManager = dialogManager;
        }

        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None, meaning the chain and
        /// name checks reported no problem.
        /// </summary>
        private bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            bool isOK = sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

            return isOK;
        }

        /// <summary>
        /// Unlike the activate version, this method has no catch, so exceptions from PostAsync
        /// propagate to ReleaseLicenseTask, which writes them into Status. A non-success status
        /// returns null.
        /// </summary>
        private static async Task<byte[]> GetDataFromPost(Dictionary<string, string> values)
        {
            byte[] responseData = null;

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "ReaderStart " + AssemblyInformationClass.Version);

                using (FormUrlEncodedContent postData = new FormUrlEncodedContent(values))
                {
                    using (HttpResponseMessage httpResponseMessage = await httpClient.PostAsync("https://licensing.example/licensing/apps/php/DoRelease.php", postData))
                    {
                        if (httpResponseMessage?.IsSuccessStatusCode == true)
                        {
                            responseData = await httpResponseMessage.Content.ReadAsByteArrayAsync();
                        }
                    }
                }
            }

            return responseData;
        }

        /// <summary>
        /// Null input gives null; malformed JSON throws, and ReleaseLicenseTask reports that
        /// through its general catch.
        /// </summary>
        private static LicenseManagementJSONClass GetClassFromData(ref byte[] data)
        {
            LicenseManagementJSONClass licenseManagementJSON = null;

            if (data != null)
            {
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    licenseManagementJSON = new DataContractJsonSerializer(typeof(LicenseManagementJSONClass)).ReadObject(memoryStream) as LicenseManagementJSONClass;
                }
            }

            return licenseManagementJSON;
        }

        /// <summary>
        /// Writes the outcome straight into Status and ReleaseLicenseGlowState. A positive Result
        /// gives OK; a negative reply, a missing reply or any exception gives Error with a matching
        /// message.
        /// </summary>
        async Task ReleaseLicenseTask(string productKey, string releaseKey)
        {
            try
            {
                Dictionary<string, string> values = new Dictionary<string, string>()
                {
                    { "productKey", productKey },
                    { "releaseKey", releaseKey }
                };

                byte[] data = await GetDataFromPost(values);

                _showException = true;

                LicenseManagementJSONClass licenseManagementJSON = GetClassFromData(ref data);

                // Null means there was no usable body, for example after a non-success HTTP
                // status, and it is reported as an unknown error.
                if (licenseManagementJSON != null)
                {
                    if (licenseManagementJSON.Result)
                    {
                        Status = Resources.Successful;

                        ReleaseLicenseGlowState = Glow.State.GlowState.OK;
                    }
                    else
                    {
                        Status = licenseManagementJSON.Error;

                        ReleaseLicenseGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    Status = Resources.UnknownError;
                    ReleaseLicenseGlowState = Glow.State.GlowState.Error;
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                // Shows the exception message while _showException is true, and the canceled text
                // otherwise.
                Status = _showException ? httpRequestException.Message : Resources.CanceledByUser;

                ReleaseLicenseGlowState = Glow.State.GlowState.Error;
            }
            catch (Exception exception)
            {
                Status = exception.Message;

                ReleaseLicenseGlowState = Glow.State.GlowState.Error;
            }
        }

        /// <summary>
        /// Each time the dialog activates, it first asks the license manager for the release key,
        /// then shows an informational message box and waits for it to close, and finally sets a
        /// hint status for the user.
        /// </summary>
        protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            if (_licenseManagementViewModel != null)
            {
                await _licenseManagementViewModel.GetReleaseKey();

                // Assigning through the property re-evaluates CanReleaseLicense, so the release
                // action can enable once a product key is also present.
                ReleaseKey = _licenseManagementViewModel.ReleaseKey;
            }

            WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.ReleaseLicense, Resources.PleaseReleaseLicenseOnline);

            await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel, null);

            Status = Resources.PleaseReleaseLicenseOnline;

            ReleaseLicenseGlowState = Glow.State.GlowState.Hint;
        }
    }
}
