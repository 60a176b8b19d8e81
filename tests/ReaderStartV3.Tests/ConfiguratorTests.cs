/*
 * Drives the reader's configurator command channel end to end and checks what the reader keeps,
 * reports and refuses. Each test first calls TestReader.Connect, then sends EnumRRU4Configurator
 * commands through RRU4ConfiguratorTask. The helpers wrap that call: Answered demands success and
 * returns the result, AssertRefused expects an answer with a non-success flag, Request builds an
 * XML body inside RRU4Configuration, Get parses the answer as XML and Text reads one node from it.
 * Binary answers such as time, uptime and version are read little-endian, and string lists are
 * NUL-separated. The "Reader" collection keeps these tests from running in parallel with others
 * that use the same reader.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using ClassLibrary;
using Helper;
using ReaderStartV3.Classes;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The configurator on the reader's Linux, reached through RRU4ConfiguratorTask with the
    /// requests the view models build; the reader's own clock beside the Linux clock.
    /// </summary>
    [Collection("Reader")]
    public class ConfiguratorTests
    {
        /// <summary>
        /// App identifiers used as given: AccessManagerUUID must be listed after connect and still
        /// be alive after a reboot, while TagBlowerUUID is stopped, started, taken off autostart
        /// and uninstalled.
        /// </summary>
        private const string TagBlowerUUID = "786E42EE-3A8F-4FFE-BA2E-81866302BDC2", AccessManagerUUID = "EC5BD95F-1296-4F94-957F-897219748C9C";

        /// <summary>
        /// A command counts as answered only if all three hold: no transport error code, no timeout
        /// and a SUCCESS flag from the configurator, because each of them can fail on its own.
        /// </summary>
        private static void AssertAnswered(AppResultClass result)
        {
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.False(result.Timeout);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultFlag);
        }

        private static async Task<AppResultClass> Answered(EnumRRU4Configurator command, byte[] data = null)
        {
            var result = await RRU4ConfiguratorTask(command, data);
            AssertAnswered(result);
            return result;
        }

        /// <summary>
        /// A refusal is an answer that arrived in time but carries a flag other than SUCCESS; the
        /// reader error code is deliberately not checked here.
        /// </summary>
        private static async Task AssertRefused(EnumRRU4Configurator command, byte[] data = null)
        {
            var result = await RRU4ConfiguratorTask(command, data);
            Assert.False(result.Timeout);
            Assert.NotEqual(tResultFlag.SUCCESS, result.ResultFlag);
        }

        // a request as the view models write it with App.XmlWriterSettingsReader: <RRU4Configuration> around what write adds
        private static byte[] Request(Action<XmlWriter> write)
        {
            // The inner using has to close before ToArray so the writer flushes its buffer and
            // emits the end tags; reading earlier would give a truncated document.
            // UTF8Encoding(false) leaves out the byte-order mark, so the request begins with the
            // XML declaration.
            using var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("RRU4Configuration");
                write(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return stream.ToArray();
        }

        // the interface query LinuxConfigurationClass writes as text
        private static byte[] InterfaceQuery(string name) => Encoding.ASCII.GetBytes("<RRU4Configuration>\r\n\t<Network>\r\n\t\t<" + name + " />\r\n\t</Network>\r\n</RRU4Configuration>");

        /// <summary>
        /// Loads ResultData as XML after requiring a successful answer, so an answer that is not
        /// XML makes Load throw and fails the test.
        /// </summary>
        private static async Task<XmlDocument> Get(EnumRRU4Configurator command, byte[] query)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream((await Answered(command, query)).ResultData));
            return document;
        }

        /// <summary>
        /// Returns null rather than throwing when the path matches nothing, which lets tests assert
        /// that an element is absent, as the DNS test does for Search.
        /// </summary>
        private static string Text(XmlDocument document, string path) => document.SelectSingleNode(path)?.InnerText;

        private static byte[] Utf8(string text) => Encoding.UTF8.GetBytes(text);

        // (uuid, name, version) records as TabAppManagerViewModel reads them: three NUL-terminated strings each
        private static async Task<List<string[]>> GetAllApps() =>
            Encoding.UTF8.GetString((await Answered(EnumRRU4Configurator.GetAllApps)).ResultData).Split('\0').Chunk(3).Where(r => r.Length == 3).ToList();

        /// <summary>
        /// Sends the UUID NUL-terminated and treats any non-zero first byte of the answer as alive.
        /// </summary>
        private static async Task<bool> IsAppAlive(string uuid) => (await Answered(EnumRRU4Configurator.IsAppAlive, Utf8(uuid + "\0"))).ResultData[0] > 0;

        /// <summary>
        /// Reads the first four answer bytes as unsigned little-endian seconds, the same layout
        /// SetTime is given as an Int32.
        /// </summary>
        private static async Task<uint> GetTime() => BinaryPrimitives.ReadUInt32LittleEndian((await Answered(EnumRRU4Configurator.GetTime)).ResultData);

        private static async Task<string> GetLinuxStatus() => Encoding.UTF8.GetString((await Answered(EnumRRU4Configurator.GetLinuxStatus)).ResultData);

        [Fact]
        public async Task AfterConnectTheLinuxVersionsAppsAndInterfacesAreRead()
        {
            TestReader.Connect();

            // TabConnectionViewModel after connect: GlobalReader.LinuxVersion.Set of the answer without its NULs; the
            // configurator version from its fixed layout (major, minor, patch, build, hash from byte 10)
            var linuxVersion = new VersionClass(Encoding.ASCII.GetString((await Answered(EnumRRU4Configurator.GetLinuxVersion)).ResultData).TrimEnd('\0'));
            // Fixed layout: bytes 0–1 major, 2–3 minor, 4–5 patch, 6–9 build, and from byte 10 on
            // the hash as ASCII. For example, a 12-byte answer yields a two-character hash, and a
            // 10-byte answer yields an empty one.
            var version = (await Answered(EnumRRU4Configurator.GetVersion)).ResultData;
            var configuratorVersion = new VersionClass(BinaryPrimitives.ReadUInt16LittleEndian(version), BinaryPrimitives.ReadUInt16LittleEndian(version.AsSpan(2)),
                BinaryPrimitives.ReadUInt16LittleEndian(version.AsSpan(4)), BinaryPrimitives.ReadUInt32LittleEndian(version.AsSpan(6)), Encoding.ASCII.GetString(version.AsSpan(10)));
            var apps = await GetAllApps();
            // A hand-written query with empty Hostname and Network elements; the reader fills them
            // in, and the order of Network's children is checked below.
            var configuration = await Get(EnumRRU4Configurator.GetConfig, Encoding.ASCII.GetBytes("<RRU4Configuration><Hostname /><Network /></RRU4Configuration>"));
            // WriteElementString with a null value writes an empty element, which asks the reader
            // for that value.
            var kbrpt = await Get(EnumRRU4Configurator.GetConfig, Request(w => { w.WriteStartElement("KBRPT"); w.WriteElementString("BackwardCompatibility", null); w.WriteEndElement(); }));

            // WindowConnectionConfigViewModel writes BackwardCompatibility only from Linux 3.0.4 on
            Assert.True(linuxVersion.GreaterEqual_3_0_4);
            Assert.True(version.Length > 9);
            Assert.Equal("3.1.0", configuratorVersion.MajorMinorPatchHashAsString);
            // Eight apps are expected at connect; the install test counts on this and expects nine
            // after adding one.
            Assert.Equal(8, apps.Count);
            Assert.Contains(apps, a => a[0] == AccessManagerUUID && a[1] == "AccessManager" && a[2] == "1.0.0");
            Assert.Equal("reader", Text(configuration, "RRU4Configuration/Hostname"));
            Assert.Equal(new[] { "eth0", "usb0", "mpi0", "wlan0", "gsm0", "hci0" }, configuration.SelectNodes("RRU4Configuration/Network/*").Cast<XmlNode>().Select(n => n.Name));
            Assert.Equal("0", Text(kbrpt, "RRU4Configuration/KBRPT/BackwardCompatibility"));
        }

        [Fact]
        public async Task InterfaceSettingsAreMergedIntoTheKeptConfiguration()
        {
            TestReader.Connect();

            // Sends only eth0's static IPv4 settings; the assertions below require the reader to
            // merge them into its configuration, keeping the hostname, KeepAliveTime and the IPv6
            // DHCP flag that the request left out.
            await Answered(EnumRRU4Configurator.SetConfig, Request(w =>
            {
                w.WriteStartElement("Network"); w.WriteStartElement("eth0"); w.WriteStartElement("IPv4");
                w.WriteElementString("DHCP", "False"); w.WriteElementString("IPAddress", "10.0.0.5");
                w.WriteElementString("SubnetMask", "255.0.0.0"); w.WriteElementString("Gateway", "10.0.0.1");
                w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            }));
            var general = await Get(EnumRRU4Configurator.GetConfig, Encoding.ASCII.GetBytes("<RRU4Configuration>\r\n\t<Hostname />\r\n\t<Network>\r\n\t\t<eth0 />\r\n\t</Network>\r\n</RRU4Configuration>"));
            // The live interface status must show the new address as well, so the setting is
            // expected to be applied and not only stored.
            var status = await Get(EnumRRU4Configurator.GetInterfaceStatus, InterfaceQuery("eth0"));

            Assert.Equal("reader", Text(general, "RRU4Configuration/Hostname"));
            Assert.Equal("10.0.0.5", Text(general, "RRU4Configuration/Network/eth0/IPv4/IPAddress"));
            Assert.Equal("7200", Text(general, "RRU4Configuration/Network/eth0/IPv4/KeepAliveTime"));
            Assert.Equal("True", Text(general, "RRU4Configuration/Network/eth0/IPv6/DHCP"));
            Assert.Equal("10.0.0.5", Text(status, "RRU4Configuration/Network/eth0/IPv4/IPAddress"));
        }

        [Fact]
        public async Task ConnectionConfigurationIsReadBackWithWhatTheSetLeftOut()
        {
            TestReader.Connect();
            // not securely connected: WindowConnectionConfigViewModel writes only BackwardCompatibility
            await Answered(EnumRRU4Configurator.SetConfig, Request(w => { w.WriteStartElement("KBRPT"); w.WriteElementString("BackwardCompatibility", "1"); w.WriteEndElement(); }));

            var kbrpt = await Get(EnumRRU4Configurator.GetConfig, Request(w =>
            {
                w.WriteStartElement("KBRPT"); w.WriteElementString("SocketListenMode", null); w.WriteElementString("BackwardCompatibility", null); w.WriteEndElement();
            }));

            Assert.Equal("1", Text(kbrpt, "RRU4Configuration/KBRPT/SocketListenMode"));
            Assert.Equal("1", Text(kbrpt, "RRU4Configuration/KBRPT/BackwardCompatibility"));
        }

        [Fact]
        public async Task ReaderTimeIsSet()
        {
            TestReader.Connect();
            // A fixed UTC instant whose Unix seconds stay below int.MaxValue, so the cast keeps
            // the value.
            var time = (int)new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero).ToUnixTimeSeconds();

            await ReaderFunctions.SetTimeTask(time);
            var get = await ReaderFunctions.GetTimeTask();

            // Allows up to two seconds between the set and the read.
            Assert.InRange((long)get.ResultData.Seconds, time, time + 2);
        }

        [Fact]
        public async Task ReaderClockRunsFromTheTimeItWasSetToAndKeepsItsTimeZone()
        {
            TestReader.Connect();
            // Host UTC seconds, taken before the reader's clock is changed; the reader's clock
            // must then lie within −2 to +5 seconds of the host.
            var now = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            var before = await GetTime();
            var buffer = new byte[4];
            // 1 000 000 000 as a little-endian Int32 in four bytes. The read-back must fall within
            // five seconds above it, which shows the clock keeps running from the value it was set
            // to.
            BinaryPrimitives.WriteInt32LittleEndian(buffer, 1_000_000_000);
            await Answered(EnumRRU4Configurator.SetTime, buffer);
            var after = await GetTime();
            await Answered(EnumRRU4Configurator.SetConfig, Request(w => w.WriteElementString("TimeZone", "Europe/Berlin")));
            // Start and end element with nothing between them write an empty <TimeZone />, the
            // same query shape as WriteElementString with null.
            var zone = await Get(EnumRRU4Configurator.GetConfig, Request(w => { w.WriteStartElement("TimeZone"); w.WriteEndElement(); }));

            Assert.InRange(before, now - 2, now + 5);
            Assert.InRange(after, 1_000_000_000u, 1_000_000_005u);
            Assert.Equal("Europe/Berlin", Text(zone, "RRU4Configuration/TimeZone"));
        }

        [Fact]
        public async Task NTPServersAndIntervalAreKeptAndASyncSetsTheClockFromTheFirstServer()
        {
            TestReader.Connect();
            var ntp = Request(w => w.WriteElementString("NTP", null));
            // Four zero bytes set the clock to Unix time 0. The final assertion then shows that
            // the NTP sync brought it back near host time. Before any server is configured, the
            // sync must be refused.
            await Answered(EnumRRU4Configurator.SetTime, new byte[4]);
            await AssertRefused(EnumRRU4Configurator.SetTimeViaNTP);

            await Answered(EnumRRU4Configurator.SetConfig, Request(w =>
            {
                // The first server goes in NTP/Server and further ones into four Servers slots;
                // the null slots become empty elements, which is why the read filters out empty
                // strings.
                w.WriteStartElement("NTP"); w.WriteElementString("Server", "ntp1.lan"); w.WriteStartElement("Servers");
                foreach (var server in new[] { "ntp2.lan", null, null, null }) w.WriteElementString("Server", server);
                w.WriteEndElement(); w.WriteEndElement();
            }));
            // A second set carrying only Interval; the servers from the first set must survive it.
            await Answered(EnumRRU4Configurator.SetConfig, Request(w => { w.WriteStartElement("NTP"); w.WriteElementString("Interval", "600"); w.WriteEndElement(); }));
            var servers = await Get(EnumRRU4Configurator.GetConfig, ntp);
            var sync = await Answered(EnumRRU4Configurator.SetTimeViaNTP);

            Assert.Equal(new[] { "ntp1.lan", "ntp2.lan" }, servers.SelectNodes("RRU4Configuration/NTP/Server | RRU4Configuration/NTP/Servers/Server").Cast<XmlNode>().Select(n => n.InnerText).Where(s => s != ""));
            Assert.Equal("600", Text(servers, "RRU4Configuration/NTP/Interval"));
            // The sync answer names the server it used, NUL-padded; Trim('\0') strips both ends
            // before comparing with the first server.
            Assert.Equal("ntp1.lan", Encoding.ASCII.GetString(sync.ResultData).Trim('\0'));
            Assert.InRange(await GetTime(), (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
        }

        [Fact]
        public async Task DNSServersAreWrittenIntoTheConfiguration()
        {
            TestReader.Connect();
            var dns = Request(w => w.WriteElementString("DNS", null));

            await Answered(EnumRRU4Configurator.SetDNSServer, Encoding.ASCII.GetBytes("9.9.9.9\0\0\0lan\0"));
            var first = await Get(EnumRRU4Configurator.GetConfig, dns);
            await Answered(EnumRRU4Configurator.SetDNSServer, Encoding.ASCII.GetBytes("1.1.1.1\0\08.8.8.8\0\0"));
            var second = await Get(EnumRRU4Configurator.GetConfig, dns);

            Assert.Equal(new[] { "9.9.9.9" }, first.SelectNodes("RRU4Configuration/DNS/NameServer").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal("lan", Text(first, "RRU4Configuration/DNS/Search"));
            Assert.Equal(new[] { "1.1.1.1", "8.8.8.8" }, second.SelectNodes("RRU4Configuration/DNS/NameServer").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Null(Text(second, "RRU4Configuration/DNS/Search"));
        }

        // the steps of WindowChangeLinuxPasswordViewModel for a reader that answers the salt alone
        private static async Task<AppResultClass> ChangeLinuxPassword(string user, string oldPassword, string newPassword)
        {
            // The salt answer is split on '$' with empty parts removed, and exactly one part must
            // remain; "$abc$" gives "abc", while "$1$abc$" leaves two parts and Single throws.
            var salt = Encoding.ASCII.GetString((await Answered(EnumRRU4Configurator.GetSalt, Encoding.ASCII.GetBytes(user + "\0")))
                .ResultData).Split('$', StringSplitOptions.RemoveEmptyEntries).Single();
            // Only the "$1$" method is handled, the one MD5SaltEncrypt produces.
            var method = Encoding.ASCII.GetString((await Answered(EnumRRU4Configurator.GetPasswordHashMethod, Encoding.ASCII.GetBytes(user + "\0"))).ResultData).TrimEnd('\0');
            Assert.Equal("$1$", method);
            // The payload is the user, the new password hashed without a given salt, and the old
            // password hashed with the reader's salt, each NUL-terminated. The result is returned
            // unchecked so callers can expect a refusal.
            return await RRU4ConfiguratorTask(EnumRRU4Configurator.SetPassword, Encoding.ASCII.GetBytes(
                user + "\0" + MD5SaltEncryptionClass.MD5SaltEncrypt(newPassword) + "\0" + MD5SaltEncryptionClass.MD5SaltEncrypt(oldPassword, salt) + "\0"));
        }

        [Fact]
        public async Task LinuxPasswordChangesOnlyWithTheOldOne()
        {
            TestReader.Connect();

            // The order matters because each call sees the password left by the one before: a
            // wrong old password is refused, the right one changes it, the former password then no
            // longer works and the new one does.
            var wrong = await ChangeLinuxPassword("root", "wrong", "n3w");
            var changed = await ChangeLinuxPassword("root", "root", "n3w");
            var oldAgain = await ChangeLinuxPassword("root", "root", "other");
            var newOne = await ChangeLinuxPassword("root", "n3w", "other");

            Assert.NotEqual(tResultFlag.SUCCESS, wrong.ResultFlag);
            AssertAnswered(changed);
            Assert.NotEqual(tResultFlag.SUCCESS, oldAgain.ResultFlag);
            AssertAnswered(newOne);
        }

        [Fact]
        public async Task LogsAreKeptWhileEnabledAndClearedOnRequest()
        {
            TestReader.Connect();
            // WindowLogsViewModel.GetLogEnableTask: asks Log/Enable and the whole Network; the page reads Log/Enable, whether gsm0
            // is there and gsm0's Log/Enable (bool.TryParse, false if missing)
            var query = Request(w =>
            {
                // An empty Network element asks for the whole network section, including whether
                // gsm0 exists.
                w.WriteStartElement("Log"); w.WriteStartElement("Enable"); w.WriteEndElement(); w.WriteEndElement();
                w.WriteStartElement("Network"); w.WriteEndElement();
            });
            async Task<(bool Log, bool GSMAvailable, bool GSMLog)> GetLogEnable()
            {
                var answer = await Get(EnumRRU4Configurator.GetConfig, query);
                // bool.TryParse leaves false when the text is null or unparsable, so a missing
                // element reads as disabled.
                bool.TryParse(Text(answer, "RRU4Configuration/Log/Enable"), out var log);
                bool.TryParse(Text(answer, "RRU4Configuration/Network/gsm0/Log/Enable"), out var gsmLog);
                // GSM is available exactly when a gsm0 node is present in the answer.
                return (log, answer.SelectSingleNode("RRU4Configuration/Network/gsm0") != null, gsmLog);
            }
            // SetLogEnableTask: Log/Enable, and Network/gsm0/Log/Enable when the last read found gsm0; then it reads back
            byte[] SetLogEnableRequest(bool on, bool gsmAvailable, bool gsmOn) => Request(w =>
            {
                w.WriteStartElement("Log"); w.WriteElementString("Enable", on.ToString()); w.WriteEndElement();
                // The gsm0 part is written only if the preceding read found gsm0; otherwise the
                // request sets the global flag alone.
                if (gsmAvailable) { w.WriteStartElement("Network"); w.WriteStartElement("gsm0"); w.WriteStartElement("Log"); w.WriteElementString("Enable", gsmOn.ToString()); w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement(); }
            });

            // This GetTime and the following GetConfig come before ClearOldLogs, so a working
            // clear leaves them out of the log.
            await Answered(EnumRRU4Configurator.GetTime);
            var opened = await GetLogEnable();
            await Answered(EnumRRU4Configurator.ClearOldLogs);
            // unticking LogEnable also unticks GSMLogEnable
            await Answered(EnumRRU4Configurator.SetConfig, SetLogEnableRequest(false, opened.GSMAvailable, false));
            var disabled = await GetLogEnable();
            await Answered(EnumRRU4Configurator.GetTime);
            await Answered(EnumRRU4Configurator.SetConfig, SetLogEnableRequest(true, disabled.GSMAvailable, true));
            var enabled = await GetLogEnable();
            // Only the first entry of the returned tar archive is read; its text holds one command
            // per line.
            var entry = new TarReader(new MemoryStream((await Answered(EnumRRU4Configurator.GetLogs)).ResultData)).GetNextEntry();
            var log = new StreamReader(entry.DataStream).ReadToEnd();

            Assert.Equal((false, true, false), disabled);
            Assert.Equal((true, true, true), enabled);
            // The last space-separated word of each line is the command. Exactly three entries are
            // expected, so nothing before the clear remains and the commands sent while logging
            // was off leave no lines.
            Assert.Equal(new[] { "ClearOldLogs", "SetConfig", "GetConfig" }, log.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')[^1]));
        }

        [Fact]
        public async Task ReaderInformationCopiesTheLinuxStatusAndInterfaceStateIntoItsDetails()
        {
            TestReader.Connect();
            var query = Request(w =>
            {
                w.WriteStartElement("Network"); w.WriteElementString("eth0", null);
                // wlan0 carries a Status="true" attribute in the query, yet its reported status is
                // expected to be "down".
                w.WriteStartElement("wlan0"); w.WriteAttributeString("Status", "true"); w.WriteEndElement();
                w.WriteElementString("hci0", null); w.WriteElementString("gsm0", null); w.WriteEndElement();
            });

            // Four little-endian bytes; a value of at most 60 is expected for a freshly connected
            // reader.
            var uptime = BinaryPrimitives.ReadUInt32LittleEndian((await Answered(EnumRRU4Configurator.GetUptime)).ResultData);
            var details = new StringBuilder();
            using (var writer = XmlWriter.Create(details))
            {
                writer.WriteStartElement("RRU4Status");
                // Each answer is a whole XML document, and WriteNode copies it under RRU4Status,
                // so the Linux status ends up at RRU4Status/LinuxStatus and the interface answer
                // at RRU4Status/RRU4Configuration.
                foreach (var part in new[] { (await Answered(EnumRRU4Configurator.GetLinuxStatus)).ResultData, (await Answered(EnumRRU4Configurator.GetInterfaceStatus, query)).ResultData })
                    writer.WriteNode(XmlReader.Create(new StreamReader(new MemoryStream(part))), false);
                writer.WriteEndElement();
            }
            var saved = new XmlDocument();
            saved.LoadXml(details.ToString());

            Assert.InRange(uptime, 0u, 60u);
            Assert.Equal("reader", Text(saved, "RRU4Status/LinuxStatus/Hostname"));
            Assert.Equal("up", Text(saved, "RRU4Status/RRU4Configuration/Network/eth0/Status"));
            Assert.Equal("192.168.0.100", Text(saved, "RRU4Status/RRU4Configuration/Network/eth0/IPv4/IPAddress"));
            Assert.Equal("down", Text(saved, "RRU4Status/RRU4Configuration/Network/wlan0/Status"));
        }

        [Fact]
        public async Task LinuxUpdateIsSentInBlocksOfItsOwnSizeAndTheFlashEndsWithItsFinalAnswer()
        {
            var reader = TestReader.Connect();
            // 300 000 bytes counting 0..255 repeatedly; in 262 144-byte blocks this gives one full
            // block and a last one of 300 000 − 262 144 = 37 856 bytes.
            var image = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
            var answers = new List<(tResultFlag Flag, byte[] Data)>();
            using var done = new SemaphoreSlim(0);

            // WindowLinuxUpdateViewModel: length and CRC16 of the file, little-endian; over Ethernet blocks of 256 KiB, the
            // last one as long as what is left; the flash by a raw frame, answered by progress texts and a last answer
            // without data; then the Reboot the page asks for
            var header = new byte[6];
            // Header layout: length as a little-endian UInt32 at bytes 0–3, then the CRC16 as a
            // little-endian UInt16 at bytes 4–5.
            BinaryPrimitives.WriteUInt32LittleEndian(header, (uint)image.Length);
            var crc = await new MemoryStream(image).CRC16(16384);
            BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(4), crc);
            await Answered(EnumRRU4Configurator.FirmwareUpdatePrepare, header);
            foreach (var block in image.Chunk(262144))
                await Answered(EnumRRU4Configurator.FirmwareUpdateTransmitData, block);
            // Records every flash answer. Progress texts keep the test waiting; a non-success flag
            // or an answer without data releases it. The handler has to be in place before the
            // frame is sent so that no answer is missed.
            RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = (_, flag, data) => { answers.Add((flag, data)); if (flag != tResultFlag.SUCCESS || data.Length == 0) done.Release(); };
            // The flash is started by a raw KBRPTInterProcComm frame, not through
            // RRU4ConfiguratorTask; its return value only reports the send, and the outcome
            // arrives through the handler.
            var flash = reader.KBRPTInterProcComm(1, new byte[] { 19, 0 });
            // Waits at most 5000 ms; false means no final answer came.
            var ended = await done.WaitAsync(5000);
            // Cleared so that flash answers in later tests are not added to this test's list.
            RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = null;
            await Answered(EnumRRU4Configurator.Reboot, new byte[] { 0x5A, 0xA5 });

            Assert.Equal((tReaderErrorCode.SUCCESS, true), (flash, ended));
            // A failure answer also releases the wait, so the last answer must be SUCCESS with
            // empty data to count as a finished flash.
            Assert.Equal((tResultFlag.SUCCESS, 0), (answers[^1].Flag, answers[^1].Data.Length));
        }

        [Fact]
        public async Task AppIsInstalledInPrepareTransmitAndFlashSteps()
        {
            TestReader.Connect();
            using var file = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the TarWriter is disposed, and
            // disposal writes the end-of-archive marker, so the length and CRC below cover the
            // complete archive.
            using (var tar = new TarWriter(file, leaveOpen: true))
            {
                // The app.info lines set the UUID, name and version that the app list must later
                // show exactly.
                tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "app.info") { DataStream = new MemoryStream(Utf8("UUID=6F1C2A44-0000-4000-8000-000000000001\nName=Gate\nVersion=2.1.0\n")) });
                tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "bin/gate") { DataStream = new MemoryStream(new byte[10000]) });
            }

            // TabAppManagerViewModel.InstallAppTask: prepare with the length and HelperClass.CRC16 of the file (16384-byte reads),
            // little-endian; then WindowInstallAppViewModel over Ethernet: 256 KiB buffers sent with the length read into them,
            // and the flash with a timeout of CommandTimeout (default 10 s) per started MiB
            var header = new byte[6];
            var crc = await new MemoryStream(file.ToArray()).CRC16(16384);
            BinaryPrimitives.WriteUInt32LittleEndian(header, (uint)file.Length);
            BinaryPrimitives.WriteUInt16LittleEndian(header.AsSpan(4), crc);
            await Answered(EnumRRU4Configurator.InstallAppPrepare, header);
            foreach (var block in file.ToArray().Chunk(262144))
                AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppTransmitData, [.. block, .. new byte[262144 - block.Length]], block.Length));
            // The timeout is ⌈length / 1 MiB⌉ × 10 000 ms; this archive is under 1 MiB, so it is 1
            // × 10 000 = 10 000 ms.
            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppFlash, null, 0, (int)Math.Ceiling(1.0 * file.Length / (1024 * 1024)) * 10000));
            var apps = await GetAllApps();

            // The eight apps from connect plus Gate; installing does not start it, so it must not
            // be alive.
            Assert.Equal(9, apps.Count);
            Assert.Contains(apps, a => a.SequenceEqual(new[] { "6F1C2A44-0000-4000-8000-000000000001", "Gate", "2.1.0" }));
            Assert.False(await IsAppAlive("6F1C2A44-0000-4000-8000-000000000001"));
        }

        [Fact]
        public async Task AppsAreStartedStoppedSetToAutostartAndUninstalledOneByOne()
        {
            TestReader.Connect();
            var tagBlower = Utf8(TagBlowerUUID + "\0");

            await Answered(EnumRRU4Configurator.StopApp, tagBlower);
            var stopped = await IsAppAlive(TagBlowerUUID);
            await Answered(EnumRRU4Configurator.StartApp, tagBlower);
            var started = await IsAppAlive(TagBlowerUUID);
            // The UUID with its NUL followed by a flag byte 0; GetAutoStartApp's first answer byte
            // must read back 0.
            await Answered(EnumRRU4Configurator.SetAutoStartApp, [.. tagBlower, 0]);
            var autoStart = (await Answered(EnumRRU4Configurator.GetAutoStartApp, tagBlower)).ResultData[0];
            // After the reboot, the app taken off autostart must be down while AccessManager is
            // running again.
            await Answered(EnumRRU4Configurator.Reboot, new byte[] { 0x5A, 0xA5 });
            var afterReboot = (await IsAppAlive(TagBlowerUUID), await IsAppAlive(AccessManagerUUID));
            // Once uninstalled, the app must be gone from the list, and IsAppAlive for it is
            // refused instead of answering false.
            await Answered(EnumRRU4Configurator.UninstallApp, tagBlower);

            Assert.False(stopped);
            Assert.True(started);
            Assert.Equal(0, autoStart);
            Assert.Equal((false, true), afterReboot);
            Assert.DoesNotContain(await GetAllApps(), a => a[0] == TagBlowerUUID);
            await AssertRefused(EnumRRU4Configurator.IsAppAlive, tagBlower);
        }

        [Fact]
        public async Task FTPServerIsStartedAndStoppedWithTheFlagThePageShowsAsSuccessful()
        {
            TestReader.Connect();

            // WindowMainViewModel.StartFTPServerAsync and StopFTPServerAsync: an answered command with result flag 0 is shown
            // as successful; the reader information window meanwhile shows the Linux status as UTF-8 text
            var start = await RRU4ConfiguratorTask(EnumRRU4Configurator.StartFTPServer);
            var details = await GetLinuxStatus();
            var stop = await RRU4ConfiguratorTask(EnumRRU4Configurator.StopFTPServer);

            // Result flag 0 is compared as an int because the page treats an answered command with
            // flag 0 as successful.
            Assert.All(new[] { start, stop }, result => Assert.Equal((tReaderErrorCode.SUCCESS, false, 0), (result.ReaderErrorCode, result.Timeout, (int)result.ResultFlag)));
            Assert.False(string.IsNullOrWhiteSpace(details));
        }
    }
}
