/*
 * Reads and edits a reader device's clock and NTP settings in a dialog, sending every request
 * through RRU4ConfiguratorTask. The public parameterless methods are the UI commands: each sets
 * IsBusy, awaits one private worker and clears IsBusy, and some workers follow a successful write
 * with a read-back. Every worker checks the reply in the same order (reader error code, then
 * timeout, then result flag, then data) and reports through the shared Status text and its own
 * GlowState property. The server list and the interval travel as small XML documents under an
 * RRU4Configuration root using GetConfig and SetConfig, while the clock uses the GetTime and
 * SetTimeViaNTP commands. On activation the dialog loads time, servers and interval one after
 * another.
 */
using Caliburn.Micro;
using static Glow.State;
using ReaderStartV3;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// MEF exports this view model, and the NonShared policy makes it create a new instance for
    /// each import, so the server fields, interval and glow states start at their default values
    /// each time the dialog is built.
    /// </summary>
    [Export(typeof(WindowNTPSettingsViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowNTPSettingsViewModel : DialogViewModel
    {
        /// <summary>
        /// Read only for CommandTimeout, which SetTimeViaNTPAsync scales by the number of
        /// configured servers to size its timeout.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Set to true at the start of each command and of activation, and back to false once that
        /// work has been awaited, so it reflects whether a device request started here is still
        /// running.
        /// </summary>
        private bool _isBusy;
        public IGlobalReader GlobalReader { get; }
        public bool IsBusy { get => _isBusy; set => Set(ref _isBusy, value); }

        /// <summary>
        /// Shared by all operations, so the last message written wins: a write followed by an
        /// automatic read-back ends showing the read's message, not the write's.
        /// </summary>
        private string _status;
        public string Status { get => _status; set => Set(ref _status, value); }

        /// <summary>
        /// Left null whenever the last GetTimeAsync failed, because that method assigns it on every
        /// path from a local that starts as null.
        /// </summary>
        private string _timeAsString;
        public string TimeAsString { get => _timeAsString; set => Set(ref _timeAsString, value); }

        private string _server1;
        public string Server1 { get => _server1; set => Set(ref _server1, value); }
        /// <summary>
        /// Tri-state result of the last NTP sync for Server1. Null means not known: it is cleared
        /// when a sync starts, and it stays null if the reported name matched no field. True marks
        /// the server the device reported. False marks a field checked before the matching one, or
        /// every field after a failed sync. Server2Success to Server5Success work the same way.
        /// </summary>
        private bool? _server1Success;
        public bool? Server1Success { get => _server1Success; set => Set(ref _server1Success, value); }

        private string _server2;
        public string Server2 { get => _server2; set => Set(ref _server2, value); }
        private bool? _server2Success;
        public bool? Server2Success { get => _server2Success; set => Set(ref _server2Success, value); }

        private string _server3;
        public string Server3 { get => _server3; set => Set(ref _server3, value); }
        private bool? _server3Success;
        public bool? Server3Success { get => _server3Success; set => Set(ref _server3Success, value); }

        private string _server4;
        public string Server4 { get => _server4; set => Set(ref _server4, value); }
        private bool? _server4Success;
        public bool? Server4Success { get => _server4Success; set => Set(ref _server4Success, value); }

        private string _server5;
        public string Server5 { get => _server5; set => Set(ref _server5, value); }
        private bool? _server5Success;
        public bool? Server5Success { get => _server5Success; set => Set(ref _server5Success, value); }

        /// <summary>
        /// Stored as a plain uint. The setter turns a null from the binding into 0 through
        /// GetValueOrDefault, so the getter never returns null; clearing the field therefore sets
        /// the interval to 0, and SetNTPIntervalAsync would send "0".
        /// </summary>
        private uint _interval;
        public uint? Interval { get => _interval; set => Set(ref _interval, value.GetValueOrDefault()); }

        /// <summary>
        /// Each operation has its own glow state, set to OK or Error only by the worker of the same
        /// name. The others keep their last value, so several indicators can show results from
        /// different runs at the same time.
        /// </summary>
        private GlowState _getTimeGlowState;
        public GlowState GetTimeGlowState
        {
            get => _getTimeGlowState;
            set => Set(ref _getTimeGlowState, value);
        }

        private GlowState _setTimeViaNTPGlowState;
        public GlowState SetTimeViaNTPGlowState
        {
            get => _setTimeViaNTPGlowState;
            set => Set(ref _setTimeViaNTPGlowState, value);
        }

        private GlowState _getNTPServersGlowState;
        public GlowState GetNTPServersGlowState
        {
            get => _getNTPServersGlowState;
            set => Set(ref _getNTPServersGlowState, value);
        }

        private GlowState _setNTPServersGlowState;
        public GlowState SetNTPServersGlowState
        {
            get => _setNTPServersGlowState;
            set => Set(ref _setNTPServersGlowState, value);
        }

        private GlowState _getNTPIntervalGlowState;
        public GlowState GetNTPIntervalGlowState
        {
            get => _getNTPIntervalGlowState;
            set => Set(ref _getNTPIntervalGlowState, value);
        }

        private GlowState _setNTPIntervalGlowState;
        public GlowState SetNTPIntervalGlowState
        {
            get => _setNTPIntervalGlowState;
            set => Set(ref _setNTPIntervalGlowState, value);
        }

        /// <summary>
        /// MEF calls this constructor and supplies both imports.
        /// </summary>
        [ImportingConstructor]
        private WindowNTPSettingsViewModel(ApplicationSettings applicationSettings, IGlobalReader globalReader)
        {
            _applicationSettings = applicationSettings;
            GlobalReader = globalReader;
        }

        /// <summary>
        /// Every await in this class uses ConfigureAwait(true), so continuations resume on the
        /// captured context. As a result, the line that clears IsBusy and every property set inside
        /// the workers run on the same context that started the command.
        /// </summary>
        public async void GetTime()
        {
            IsBusy = true;
            await GetTimeAsync().ConfigureAwait(true);
            IsBusy = false;
        }

        /// <summary>
        /// SetTimeViaNTPAsync refreshes the clock display itself after a successful sync, so this
        /// command issues no read of its own.
        /// </summary>
        public async void SetTimeViaNTP()
        {
            IsBusy = true;
            await SetTimeViaNTPAsync().ConfigureAwait(true);
            IsBusy = false;
        }

        /// <summary>
        /// Rebuilds Server1 to Server5 from the device, which overwrites any unsaved edits in those
        /// fields.
        /// </summary>
        public async void GetNTPServers()
        {
            IsBusy = true;
            await GetNTPServersAsync().ConfigureAwait(true);
            IsBusy = false;
        }

        public async void SetNTPServers()
        {
            IsBusy = true;
            await SetNTPServersAsync().ConfigureAwait(true);
            // Reads the list back only after a successful write, because the device result is what
            // gets shown.
            // Empty entries drop out and later entries move up into the free fields.
            if (SetNTPServersGlowState == GlowState.OK)
            {
                await GetNTPServersAsync().ConfigureAwait(true);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Replaces Interval with the device's value, or with 0 if the read fails.
        /// </summary>
        public async void GetNTPInterval()
        {
            IsBusy = true;
            await GetNTPIntervalAsync().ConfigureAwait(true);
            IsBusy = false;
        }

        /// <summary>
        /// SetNTPIntervalAsync reads the interval back itself after a successful write.
        /// </summary>
        public async void SetNTPInterval()
        {
            IsBusy = true;
            await SetNTPIntervalAsync().ConfigureAwait(true);
            IsBusy = false;
        }


        /// <summary>
        /// Requests the device clock without a payload and shows it as local time text. The reply's
        /// first four bytes are taken as a little-endian count of seconds since 1970-01-01, and any
        /// further bytes are ignored.
        /// </summary>
        private async Task GetTimeAsync()
        {
            string? timeAsString = null;
            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetTime, null).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        // The 32-bit read below needs at least four bytes. A shorter reply, or a
                        // null ResultData (where null > 3 is false), is reported as NoData.
                        if (appResult.ResultData?.Length > 3)
                        {
                            Status = $"RRU4Configurator: GetTime: {Resources.Successful}";
                            GetTimeGlowState = GlowState.OK;

                            // Example: the bytes 10 0E 00 00 give 0x0E10 = 3600 seconds, so
                            // dateTime becomes 1970-01-01 01:00.
                            uint timeStamp = BinaryPrimitives.ReadUInt32LittleEndian(appResult.ResultData);
                            var dateTime = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(timeStamp);
                            // The base DateTime has Kind Unspecified, which ToLocalTime treats as
                            // UTC. The device seconds are therefore read as UTC and shifted into
                            // the machine's time zone.
                            dateTime = dateTime.ToLocalTime();
                            // Resources.Culture picks the date format; when it is null, ToString
                            // falls back to the current culture.
                            timeAsString = dateTime.ToString(Resources.Culture);
                        }
                        else
                        {
                            Status = $"RRU4Configurator: GetTime: {Resources.NoData}";
                            GetTimeGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: GetTime: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        GetTimeGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: GetTime: {Resources.Timeout}";
                    GetTimeGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: GetTime: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                GetTimeGlowState = GlowState.Error;
            }

            // Assigned on every path, so a failed read clears the previously shown time instead of
            // leaving it on screen.
            TimeAsString = timeAsString;
        }

        /// <summary>
        /// Triggers a device-side NTP sync and marks which server field the device reports having
        /// used. The five flags are reset to null first, so results from an earlier sync are not
        /// shown while this one runs.
        /// </summary>
        private async Task SetTimeViaNTPAsync()
        {
            var error = true;
            Server1Success = null;
            Server2Success = null;
            Server3Success = null;
            Server4Success = null;
            Server5Success = null;

            // This list is read only to size the timeout. Blank names are removed, so its count is
            // the number of configured servers, and a failed read yields an empty list.
            var ntpServers = await GetNTPServersRawAsync().ConfigureAwait(true);

            // The timeout grows with the server count as (count + 1) × CommandTimeout. For
            // example, 3 servers and a CommandTimeout of 2000 give 4 × 2000 = 8000 in
            // CommandTimeout's unit. If the list could not be read, a count of 0 gives one
            // CommandTimeout.
            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.SetTimeViaNTP, null, 0, (ntpServers.Count + 1) * _applicationSettings.CommandTimeout).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        // Cleared only once the device reports success. Every other path leaves it
                        // true, which triggers the block at the end.
                        error = false;

                        if (appResult.ResultData is { Length: > 0 })
                        {
                            // The reply holds the name of the server used, as ASCII. NUL padding
                            // is trimmed from both ends before the comparison.
                            string server = Encoding.ASCII.GetString(appResult.ResultData).Trim('\0');
                            // The name is compared with the dialog's field values, not with the
                            // list read above, using ordinal case-sensitive string.Equals. The
                            // checks run in order, and each later match overwrites the flags
                            // before it. A name equal to Server3 gives false, false, true, null,
                            // null. If the same name sits in Server1 and Server3, Server1 ends as
                            // false. A name matching no field leaves all five flags null even
                            // though Status reports success.
                            if (_server1?.Equals(server) == true)
                            {
                                Server1Success = true;
                            }
                            if (_server2?.Equals(server) == true)
                            {
                                Server1Success = false;
                                Server2Success = true;
                            }
                            if (_server3?.Equals(server) == true)
                            {
                                Server1Success = false;
                                Server2Success = false;
                                Server3Success = true;
                            }
                            if (_server4?.Equals(server) == true)
                            {
                                Server1Success = false;
                                Server2Success = false;
                                Server3Success = false;
                                Server4Success = true;
                            }
                            if (_server5?.Equals(server) == true)
                            {
                                Server1Success = false;
                                Server2Success = false;
                                Server3Success = false;
                                Server4Success = false;
                                Server5Success = true;
                            }

                            Status = $"RRU4Configurator: SetTimeViaNTP: {Resources.Successful} ({server})";
                        }
                        else
                        {
                            Status = $"RRU4Configurator: SetTimeViaNTP: {Resources.Successful}";
                        }

                        SetTimeViaNTPGlowState = GlowState.OK;
                        // Refreshes the shown clock after the sync. This also overwrites Status
                        // with GetTime's message and updates GetTimeGlowState.
                        await GetTimeAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetTimeViaNTP: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        SetTimeViaNTPGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetTimeViaNTP: {Resources.Timeout}";
                    SetTimeViaNTPGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: SetTimeViaNTP: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                SetTimeViaNTPGlowState = GlowState.Error;
            }

            // Any failure path marks all five fields false, so a failed sync shows every server as
            // unsuccessful rather than unknown.
            if (error)
            {
                Server1Success = false;
                Server2Success = false;
                Server3Success = false;
                Server4Success = false;
                Server5Success = false;
            }
        }

        /// <summary>
        /// Asks for the NTP section by sending an RRU4Configuration root that contains an empty NTP
        /// element, then flattens the reply into Server1 to Server5.
        /// </summary>
        private async Task GetNTPServersAsync()
        {
            var servers = new List<string?>();

            byte[] data;
            // The writer is flushed and disposed by the inner using before ToArray copies the
            // stream, so the payload bytes are complete.
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, App.XmlWriterSettingsReader))
                {
                    await writer.WriteStartDocumentAsync().ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "RRU4Configuration", null).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "NTP", null, null).ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndDocumentAsync().ConfigureAwait(true);
                    await writer.FlushAsync().ConfigureAwait(true);
                }
                await ms.FlushAsync().ConfigureAwait(true);
                data = ms.ToArray();
            }

            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetConfig, data).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        if (appResult.ResultData is { Length: > 0 })
                        {
                            try
                            {
                                var resultDoc = new XmlDocument();
                                using (var stream = new MemoryStream(appResult.ResultData))
                                {
                                    resultDoc.Load(stream);

                                    // In the reply, the first server is NTP/Server and the rest
                                    // are Server children of NTP/Servers. The first server is
                                    // added first so it keeps position 0. A missing Server node
                                    // adds null, which is removed below.
                                    servers.Add(resultDoc.SelectSingleNode("RRU4Configuration/NTP/Server")?.InnerText);
                                    var serverNodes = resultDoc.SelectSingleNode("RRU4Configuration/NTP/Servers")?.ChildNodes;
                                    if (serverNodes != null)
                                    {
                                        // Children are filtered by element name, so any other
                                        // child nodes of Servers are skipped.
                                        servers.AddRange(serverNodes
                                            .Cast<XmlNode>()
                                            .Where(static c => c.Name == "Server")
                                            .Select(static c => c.InnerText));
                                    }
                                }

                                Status = $"RRU4Configurator: GetNTPServer: {Resources.Successful}";
                                GetNTPServersGlowState = GlowState.OK;
                            }
                            catch (Exception ex)
                            {
                                // Malformed XML ends up here. Status shows the exception text, and
                                // the list keeps only what was added before the failure.
                                Status = $"RRU4Configurator: GetNTPServer: {ex.Message}";
                                GetNTPServersGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            Status = $"RRU4Configurator: GetNTPServer: {Resources.NoData}";
                            GetNTPServersGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: GetNTPServer: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        GetNTPServersGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: GetNTPServer: {Resources.Timeout}";
                    GetNTPServersGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: GetNTPServer: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                GetNTPServersGlowState = GlowState.Error;
            }

            // Runs on every path. Blank or missing entries are removed and the rest shift up, and
            // after a failure the list is empty, which clears all five fields. Example: Server "a"
            // and Servers "", "b" give [a, b], so Server1 = a, Server2 = b and the rest are null.
            // Entries beyond the fifth are dropped.
            servers.RemoveAll(string.IsNullOrWhiteSpace);

            Server1 = servers.ElementAtOrDefault(0);
            Server2 = servers.ElementAtOrDefault(1);
            Server3 = servers.ElementAtOrDefault(2);
            Server4 = servers.ElementAtOrDefault(3);
            Server5 = servers.ElementAtOrDefault(4);
        }

        /// <summary>
        /// Writes the five fields back in the layout GetNTPServersAsync reads. Blank fields are
        /// removed first; the first remaining name goes to NTP/Server and the next four go to
        /// Server elements inside NTP/Servers. Positions with no name get null from
        /// ElementAtOrDefault and are written as empty Server elements. Example: "a", "", "b",
        /// null, "c" becomes [a, b, c], giving Server a and Servers b, c, empty, empty.
        /// </summary>
        private async Task SetNTPServersAsync()
        {
            var servers = new List<string?>() { _server1, _server2, _server3, _server4, _server5 };
            servers.RemoveAll(string.IsNullOrWhiteSpace);

            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, App.XmlWriterSettingsReader))
                {
                    await writer.WriteStartDocumentAsync().ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "RRU4Configuration", null).ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "NTP", null).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Server", null, servers.ElementAtOrDefault(0)).ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "Servers", null).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Server", null, servers.ElementAtOrDefault(1)).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Server", null, servers.ElementAtOrDefault(2)).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Server", null, servers.ElementAtOrDefault(3)).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Server", null, servers.ElementAtOrDefault(4)).ConfigureAwait(true);
                    // These three closes end Servers, NTP and the root, matching the three start
                    // elements opened above.
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndDocumentAsync().ConfigureAwait(true);
                    await writer.FlushAsync().ConfigureAwait(true);
                }
                await ms.FlushAsync().ConfigureAwait(true);
                data = ms.ToArray();
            }

            // This method only sets Status and its glow state. The list is read back by the
            // SetNTPServers command, and only after an OK.
            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.SetConfig, data).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        Status = $"RRU4Configurator: SetNTPServer: {Resources.Successful}";
                        SetNTPServersGlowState = GlowState.OK;
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetNTPServer: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        SetNTPServersGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetNTPServer: {Resources.Timeout}";
                    SetNTPServersGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: SetNTPServer: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                SetNTPServersGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Requests NTP/Interval and stores the device value in Interval. The local starts at 0,
        /// and TryParse also sets it to 0 when parsing fails, so every failure path leaves Interval
        /// at 0.
        /// </summary>
        private async Task GetNTPIntervalAsync()
        {
            uint interval = 0;

            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, App.XmlWriterSettingsReader))
                {
                    await writer.WriteStartDocumentAsync().ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "RRU4Configuration", null).ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "NTP", null).ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "Interval", null).ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndDocumentAsync().ConfigureAwait(true);
                    await writer.FlushAsync().ConfigureAwait(true);
                }
                await ms.FlushAsync().ConfigureAwait(true);
                data = ms.ToArray();
            }

            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetConfig, data).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        if (appResult.ResultData is { Length: > 0 })
                        {
                            try
                            {
                                var resultDoc = new XmlDocument();
                                using (var stream = new MemoryStream(appResult.ResultData))
                                {
                                    resultDoc.Load(stream);
                                    // Walks root, NTP and Interval in turn. Any missing node
                                    // yields null, which uint.TryParse rejects just like text that
                                    // is non-numeric, negative or above 4294967295; all of these
                                    // are reported as InvalidData.
                                    if (uint.TryParse(resultDoc.SelectSingleNode("RRU4Configuration")?.SelectSingleNode("NTP")?.SelectSingleNode("Interval")?.InnerText, out interval))
                                    {
                                        Status = $"RRU4Configurator: GetNTPInterval: {Resources.Successful}";
                                        GetNTPIntervalGlowState = GlowState.OK;
                                    }
                                    else
                                    {
                                        Status = $"RRU4Configurator: GetNTPInterval: {Resources.InvalidData}";
                                        GetNTPIntervalGlowState = GlowState.Error;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Status = $"RRU4Configurator: GetNTPInterval: {ex.Message}";
                                GetNTPIntervalGlowState = GlowState.Error;
                            }
                        }
                        else
                        {
                            Status = $"RRU4Configurator: GetNTPInterval: {Resources.NoData}";
                            GetNTPIntervalGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        Status = $"RRU4Configurator: GetNTPInterval: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        GetNTPIntervalGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: GetNTPInterval: {Resources.Timeout}";
                    GetNTPIntervalGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: GetNTPInterval: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                GetNTPIntervalGlowState = GlowState.Error;
            }

            // Assigned on every path, so a failed read replaces the displayed value with 0.
            Interval = interval;
        }

        /// <summary>
        /// Sends the current interval as decimal text in NTP/Interval, then reads it back after an
        /// OK. Status therefore ends with GetNTPInterval's message, and Interval shows what the
        /// device holds.
        /// </summary>
        private async Task SetNTPIntervalAsync()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, App.XmlWriterSettingsReader))
                {
                    await writer.WriteStartDocumentAsync().ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "RRU4Configuration", null).ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "NTP", null).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "Interval", null, _interval.ToString()).ConfigureAwait(true);
                    // WriteElementStringAsync already wrote the whole Interval element, so only
                    // two closes are needed here, for NTP and the root.
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndDocumentAsync().ConfigureAwait(true);
                    await writer.FlushAsync().ConfigureAwait(true);
                }
                await ms.FlushAsync().ConfigureAwait(true);
                data = ms.ToArray();
            }

            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.SetConfig, data).ConfigureAwait(true);
            if (appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS)
            {
                if (appResult.Timeout == false)
                {
                    if (appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS)
                    {
                        Status = $"RRU4Configurator: SetNTPInterval: {Resources.Successful}";
                        SetNTPIntervalGlowState = GlowState.OK;
                        await GetNTPIntervalAsync().ConfigureAwait(true);
                    }
                    else
                    {
                        Status = $"RRU4Configurator: SetNTPInterval: {TranslateResultFlag.Translate(appResult.ResultFlag)}";
                        SetNTPIntervalGlowState = GlowState.Error;
                    }
                }
                else
                {
                    Status = $"RRU4Configurator: SetNTPInterval: {Resources.Timeout}";
                    SetNTPIntervalGlowState = GlowState.Error;
                }
            }
            else
            {
                Status = $"RRU4Configurator: SetNTPInterval: {TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)}";
                SetNTPIntervalGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Uses the same request and parsing as GetNTPServersAsync, but it is static, sets no
        /// properties and ignores parse errors. It returns the names found with blanks removed, or
        /// an empty list if the reply was not a success. In this class only SetTimeViaNTPAsync
        /// calls it, to count servers.
        /// </summary>
        private static async Task<List<string?>> GetNTPServersRawAsync()
        {
            var getServers = new List<string?>();

            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(ms, App.XmlWriterSettingsReader))
                {
                    await writer.WriteStartDocumentAsync().ConfigureAwait(true);
                    await writer.WriteStartElementAsync(null, "RRU4Configuration", null).ConfigureAwait(true);
                    await writer.WriteElementStringAsync(null, "NTP", null, null).ConfigureAwait(true);
                    await writer.WriteEndElementAsync().ConfigureAwait(true);
                    await writer.WriteEndDocumentAsync().ConfigureAwait(true);
                    await writer.FlushAsync().ConfigureAwait(true);
                }
                await ms.FlushAsync().ConfigureAwait(true);
                data = ms.ToArray();
            }

            var appResult = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetConfig, data).ConfigureAwait(true);
            // All five conditions must hold before the reply is parsed. Otherwise the list stays
            // empty.
            if (appResult != null && appResult.ReaderErrorCode == tReaderErrorCode.SE_COMMAND_SUCCESS &&
                appResult.Timeout == false && appResult.ResultFlag == tResultFlag.RESULTFLAG_SUCCESS && appResult.ResultData is { Length: > 0 })
            {
                try
                {
                    var resultDoc = new XmlDocument();
                    using (var stream = new MemoryStream(appResult.ResultData))
                    {
                        resultDoc.Load(stream);

                        getServers.Add(resultDoc.SelectSingleNode("RRU4Configuration/NTP/Server")?.InnerText);
                        var serverNodes = resultDoc.SelectSingleNode("RRU4Configuration/NTP/Servers")?.ChildNodes;
                        if (serverNodes != null)
                        {
                            getServers.AddRange(serverNodes
                                .Cast<XmlNode>()
                                .Where(static c => c.Name == "Server")
                                .Select(static c => c.InnerText));
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            getServers.RemoveAll(string.IsNullOrWhiteSpace);
            return getServers;
        }

        public void CloseDialog()
        {
            // Closing is delegated to the inherited TryClose.
            TryClose();
        }

        /// <summary>
        /// Loads the clock, the server list and the interval in sequence under a single IsBusy
        /// span. Each request is awaited before the next, so the requests never overlap, and Status
        /// ends with the interval read's message.
        /// </summary>
        protected override async Task OnActivateAsync(CancellationToken cancellationToken)
        {
            IsBusy = true;
            await GetTimeAsync().ConfigureAwait(true);
            await GetNTPServersAsync().ConfigureAwait(true);
            await GetNTPIntervalAsync().ConfigureAwait(true);
            IsBusy = false;
        }
    }
}
