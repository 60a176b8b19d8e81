/*
 * Reads and writes the DNS settings of the connected reader through the RRU4Configurator call and
 * exposes them as bindable properties for a dialog. A read builds a small XML request for the DNS
 * section and sends it with the GetConfig command. It then copies up to three NameServer entries
 * and the Search entry from the XML reply into DNSServer1 to DNSServer3 and Search. A write packs
 * the same four values into zero-terminated ASCII strings, sends them with the SetDNSServer
 * command and reads the settings back if the write succeeded. Each operation sets IsBusy around
 * the call and reports its outcome through Status and a glow state of its own.
 */
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using RRU4DotNet;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ReaderStartV3.ViewModels
{
    [Export(typeof(WindowDNSServerSettingsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowDNSServerSettingsViewModel : DialogViewModel
    {
        #region Properties

        private bool _isBusy = false;
        public bool IsBusy
        {
            // In the designer the getter returns false whatever the backing field holds, so a busy
            // indicator bound to this property stays hidden at design time.
            get => !IsInDesignModeCheck.IsInDesignModeStatic && _isBusy;

            set
            {
                Set(ref _isBusy, value);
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

        private string _dnsServer1 = string.Empty;
        public string DNSServer1
        {
            get => _dnsServer1;

            set
            {
                Set(ref _dnsServer1, value);
            }
        }

        private string _dnsServer2 = string.Empty;
        public string DNSServer2
        {
            get => _dnsServer2;

            set
            {
                Set(ref _dnsServer2, value);
            }
        }

        private string _dnsServer3 = string.Empty;
        public string DNSServer3
        {
            get => _dnsServer3;

            set
            {
                Set(ref _dnsServer3, value);
            }
        }

        private string _search = string.Empty;
        public string Search
        {
            get => _search;

            set
            {
                Set(ref _search, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// UI entry point for the read; IsBusy stays true for the whole round trip to the reader
        /// and is cleared only after GetDNSServerAsync has updated the fields.
        /// </summary>
        public async void GetDNSServer()
        {
            IsBusy = true;
            await GetDNSServerAsync();
            IsBusy = false;
        }

        /// <summary>
        /// After a successful write the settings are read back, so the fields show what the reader
        /// actually stored and not just what was typed.
        /// </summary>
        public async void SetDNSServer()
        {
            IsBusy = true;
            await SetDNSServerAsync();
            // SetDNSServerAsync assigns SetDNSServerGlowState on every branch, so this check
            // reflects the write just made and not an earlier one.
            if (SetDNSServerGlowState == Glow.State.GlowState.OK)
            {
                await GetDNSServerAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Each activation loads the reader's current DNS values before the user edits anything.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            IsBusy = true;
            await GetDNSServerAsync();
            IsBusy = false;
        }

        /// <summary>
        /// The result checks run in a fixed order: reader error code, then timeout, then result
        /// flag, then non-empty reply data, then XML parsing. The first check that fails decides
        /// the Status text and sets GetDNSServerGlowState to Error. The four locals start as null
        /// and are copied to the bound properties at the end on every path, so a failed read clears
        /// the fields instead of leaving earlier values visible.
        /// </summary>
        private async Task GetDNSServerAsync()
        {
            string dnsServer1 = null;
            string dnsServer2 = null;
            string dnsServer3 = null;
            string search = null;
            byte[] sendData;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The request is an XML document whose root RRU4Configuration holds one empty DNS
                // element (a null value writes an empty element), which names the section to
                // return; the output format comes from App.XmlWriterSettingsReader.
                using (XmlWriter xmlWriter = XmlWriter.Create(output: memoryStream, settings: App.XmlWriterSettingsReader))
                {
                    await xmlWriter.WriteStartDocumentAsync();
                    await xmlWriter.WriteStartElementAsync(prefix: null, localName: "RRU4Configuration", ns: null);
                    await xmlWriter.WriteElementStringAsync(prefix: null, localName: "DNS", ns: null, value: null);
                    await xmlWriter.WriteEndElementAsync();
                    await xmlWriter.WriteEndDocumentAsync();
                    await xmlWriter.FlushAsync();
                }
                await memoryStream.FlushAsync();
                // The bytes are taken only after the writer's using block has ended, so everything
                // it buffered is in the stream.
                sendData = memoryStream.ToArray();
            }
            ReaderFunctions.AppResultClass result = await ReaderFunctions.RRU4ConfiguratorTask(
                command: ReaderFunctions.EnumRRU4Configurator.GetConfig,
                data: sendData,
                timeout: -1);

            if(result.ReaderErrorCode == tReaderErrorCode.RREC_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RRU4DOTNET_NO_ERROR)
                    {
                        // An empty or missing reply is reported as NoData instead of being handed
                        // to the XML parser.
                        if (result.ResultData != null && result.ResultData.Length > 0)
                        {
                            try
                            {
                                XmlDocument xmlDocument = new XmlDocument();

                                using (MemoryStream memoryStream = new MemoryStream(buffer: result.ResultData))
                                {
                                    xmlDocument.Load(inStream: memoryStream);

                                    // A reply without the root or without the DNS element leaves
                                    // dns null; then no field is filled, and this call changes
                                    // neither Status nor the glow state.
                                    XmlNode rru4Config = xmlDocument.SelectSingleNode("RRU4Configuration");

                                    XmlNode dns = rru4Config?.SelectSingleNode("DNS");

                                    if (dns != null)
                                    {
                                        XmlNodeList nodeList = dns.SelectNodes("NameServer");
                                        if (nodeList != null)
                                        {
                                            // Only the first three NameServer elements are used,
                                            // in document order; further ones are ignored and
                                            // missing ones leave their field null. For example,
                                            // two NameServer elements fill DNSServer1 and
                                            // DNSServer2 and leave DNSServer3 null.
                                            for (int i = 0; i < nodeList.Count; i++)
                                            {
                                                switch (i)
                                                {
                                                    case 0:
                                                        dnsServer1 = nodeList[i].InnerText;
                                                        break;
                                                    case 1:
                                                        dnsServer2 = nodeList[i].InnerText;
                                                        break;
                                                    case 2:
                                                        dnsServer3 = nodeList[i].InnerText;
                                                        break;
                                                }
                                            }
                                        }

                                        // A missing Search element gives null through the
                                        // null-conditional access.
                                        search = dns.SelectSingleNode("Search")?.InnerText;

                                        Status = $"RRU4Configurator: GetDNSServer: {ReaderStartV3.Properties.Resources.Successful}";
                                        GetDNSServerGlowState = Glow.State.GlowState.OK;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while loading or querying the XML lands here;
                                // locals already filled before the exception are still copied to
                                // the fields below.
                                Status = $"RRU4Configurator: GetDNSServer: {ex.Message}";
                                GetDNSServerGlowState = Glow.State.GlowState.Error;
                            }
                        }
                        else
                        {
                            Status = $"RRU4Configurator: GetDNSServer: {ReaderStartV3.Properties.Resources.NoData}";
                            GetDNSServerGlowState = Glow.State.GlowState.Error;
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: GetDNSServer: {TranslateResultFlag.Translate(result.ResultFlag)}";
                        GetDNSServerGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: GetDNSServer: {ReaderStartV3.Properties.Resources.Timeout}";
                    GetDNSServerGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: GetDNSServer: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                GetDNSServerGlowState = Glow.State.GlowState.Error;
            }

            // Runs on success and on every failure path alike.
            DNSServer1 = dnsServer1;
            DNSServer2 = dnsServer2;
            DNSServer3 = dnsServer3;
            Search = search;
        }

        private async Task SetDNSServerAsync()
        {
            List<byte> data = new List<byte>();

            if (!string.IsNullOrWhiteSpace(_dnsServer1))
            {
                data.AddRange(Encoding.ASCII.GetBytes(_dnsServer1));
            }
            data.Add(0);

            if (!string.IsNullOrWhiteSpace(_dnsServer2))
            {
                data.AddRange(Encoding.ASCII.GetBytes(_dnsServer2));
            }
            data.Add(0);

            if (!string.IsNullOrWhiteSpace(_dnsServer3))
            {
                data.AddRange(Encoding.ASCII.GetBytes(_dnsServer3));
            }
            data.Add(0);

            if (!string.IsNullOrWhiteSpace(_search))
            {
                data.AddRange(Encoding.ASCII.GetBytes(_search));
            }
            data.Add(0);


            // Unlike the read, the reply data is not parsed; the outcome depends only on the error
            // code, the timeout and the result flag, checked in that order.
            ReaderFunctions.AppResultClass result = await ReaderFunctions.RRU4ConfiguratorTask(
                command: ReaderFunctions.EnumRRU4Configurator.SetDNSServer,
                data: data.ToArray(),
                timeout: -1);

            if (result.ReaderErrorCode == tReaderErrorCode.RREC_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RRU4DOTNET_NO_ERROR)
                    {
                        Status = $"RRU4Configurator: SetDNSServer: {ReaderStartV3.Properties.Resources.Successful}";
                        SetDNSServerGlowState = Glow.State.GlowState.OK;
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetDNSServer: {TranslateResultFlag.Translate(result.ResultFlag)}";
                        SetDNSServerGlowState = Glow.State.GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetDNSServer: {ReaderStartV3.Properties.Resources.Timeout}";
                    SetDNSServerGlowState = Glow.State.GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: SetDNSServer: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}";
                SetDNSServerGlowState = Glow.State.GlowState.Error;
            }
        }

        /// <summary>
        /// Closes the dialog through the base class's TryClose.
        /// </summary>
        public void CloseDialog()
        {
            TryClose();
        }

        #endregion

        #region Binding

        /// <summary>
        /// Both glow states start at None, so no OK or Error indication shows until the first read
        /// or write has finished.
        /// </summary>
        private Glow.State.GlowState _getDNSServerGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState GetDNSServerGlowState
        {
            get => _getDNSServerGlowState;

            set
            {
                Set(ref _getDNSServerGlowState, value);
            }
        }

        private Glow.State.GlowState _setDNSServerGlowState = Glow.State.GlowState.None;
        public Glow.State.GlowState SetDNSServerGlowState
        {
            get => _setDNSServerGlowState;

            set
            {
                Set(ref _setDNSServerGlowState, value);
            }
        }

        #endregion
    }
}
