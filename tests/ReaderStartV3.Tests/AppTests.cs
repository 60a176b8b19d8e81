/*
 * Tests the reader's apps end to end, each test connecting through TestReader and calling the app
 * tasks imported from ReaderFunctions with payloads built the way their pages build them. Answers
 * are decoded by the shared helpers Table, Xml, AppVersion and JalteviaLog, and each of them calls
 * AssertAnswered before decoding, so a failed or timed-out command stops the test before any
 * parsing. The tests share the Reader collection, so xUnit runs them one after another, never in
 * parallel with each other. Within a test the commands are awaited in order, because later reads
 * check what earlier writes left in the database, log or configuration.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using RRU4DotNet;
using ReaderHelperClass;
using ReaderFunctionsClass;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The apps on the reader's Linux, reached through their tasks with the frames their pages
    /// build; each answer is read as the page reads it.
    /// </summary>
    [Collection("Reader")]
    public class AppTests
    {
        /// <summary>
        /// A command counts as answered only when three things hold: the transport reports success,
        /// there is no timeout and the app's own result flag is success. Tests that expect a
        /// refusal read ResultFlag directly instead of calling this.
        /// </summary>
        private static void AssertAnswered(AppResultClass result)
        {
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.False(result.Timeout);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultFlag);
        }

        // the access manager page's SQL, sent zero-terminated as the page sends it
        private static Task<AppResultClass> Sql(string sql) => AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(sql + "\0"));

        // rows of cells as the page reads them: rows and columns (uint32), then the cells, the column names first
        private static (uint Rows, uint Columns, string[] Cells) Table(AppResultClass result)
        {
            // The assertion comes first, so an error answer fails on its flag and not with a
            // short-buffer exception from the reads below.
            AssertAnswered(result);
            var data = result.ResultData.AsSpan();
            // Splitting on the NUL terminator yields the header names, then rows times columns
            // values, then one trailing empty string after the last terminator; for example one
            // row of two columns gives Id, Name, 1, Staff and an empty string, five entries.
            return (BinaryPrimitives.ReadUInt32LittleEndian(data), BinaryPrimitives.ReadUInt32LittleEndian(data[4..]), Encoding.UTF8.GetString(data[8..]).Split('\0'));
        }

        private static XmlDocument Xml(AppResultClass result)
        {
            AssertAnswered(result);
            var document = new XmlDocument();
            // LoadXml throws on malformed text, which fails the calling test.
            document.LoadXml(Encoding.UTF8.GetString(result.ResultData));
            return document;
        }

        // major.minor of a version as the pages read it: uint16 fields, little-endian, then build and hash
        private static Version AppVersion(AppResultClass result)
        {
            AssertAnswered(result);
            // The length check keeps the two uint16 reads inside the buffer; only the first four
            // bytes are used here.
            Assert.True(result.ResultData.Length > 9);
            // Major comes from bytes 0 and 1 and minor from bytes 2 and 3, both little-endian; for
            // example 01 00 63 00 gives 1.99.
            return new Version(BinaryPrimitives.ReadUInt16LittleEndian(result.ResultData), BinaryPrimitives.ReadUInt16LittleEndian(result.ResultData.AsSpan(2)));
        }

        // Jaltevia's configuration as its page writes it: one trigger per input
        private static byte[] JalteviaConfig(params byte[] inputs) => TestReader.Document("JalteviaAppConfiguration", writer =>
        {
            // Each input byte becomes one Trigger with the same antenna, inventory time and
            // outputs, so JalteviaConfig(1, 9) writes two triggers that differ only in Input,
            // written as the decimal byte value.
            writer.WriteStartElement("Triggers");
            foreach (var input in inputs)
            {
                writer.WriteStartElement("Trigger");
                writer.WriteElementString("Input", input.ToString());
                writer.WriteElementString("Antenna", "1");
                writer.WriteElementString("InventoryTime", "0");
                writer.WriteElementString("Output1", "1");
                writer.WriteElementString("Output2", "1");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        });

        // Jaltevia's log as its page reads it (ASCII text)
        private static async Task<string> JalteviaLog()
        {
            var result = await JalteviaAppTask(EnumJalteviaApp.GetLog, null, -1, -1);
            AssertAnswered(result);
            // The log text is split into lines by the caller, one entry per line.
            return Encoding.ASCII.GetString(result.ResultData);
        }

        [Fact]
        public async Task AccessManagerKeepsItsAccessDataInItsDatabase()
        {
            TestReader.Connect();

            // The group inserted here is the first row, Id 1, which the tag row below references
            // through IdUserGroup with foreign keys switched on.
            AssertAnswered(await Sql("PRAGMA foreign_keys = ON; INSERT INTO UserGroup (Name) VALUES ('Staff')"));
            // an import of a tag of the group, its name quoted as the page quotes it
            AssertAnswered(await Sql("BEGIN TRANSACTION;PRAGMA foreign_keys = ON; INSERT INTO TagUserGroup (Name, EPC, TID, IdUserGroup) VALUES ('Badge ''A''', '300000000000000000000001', 'E20000012000000000000001', 1);END TRANSACTION;"));
            // The doubled quotes in 'Badge ''A''' are SQL escaping, so the stored name reads back
            // as Badge 'A'.
            var tags = Table(await Sql("SELECT Id, Name, EPC, TID, IdUserGroup FROM TagUserGroup ORDER BY Id"));
            var groups = Table(await Sql("SELECT Id, Name FROM UserGroup ORDER BY Id"));

            Assert.Equal((1u, 5u), (tags.Rows, tags.Columns));
            // Five header names, the five values of the single row, then the empty string left by
            // the final terminator: eleven cells in all.
            Assert.Equal(new[] { "Id", "Name", "EPC", "TID", "IdUserGroup", "1", "Badge 'A'", "300000000000000000000001", "E20000012000000000000001", "1", "" }, tags.Cells);
            Assert.Equal(new[] { "Id", "Name", "1", "Staff", "" }, groups.Cells);
        }

        [Fact]
        public async Task AccessManagerBacksUpAndRestoresItsDatabase()
        {
            TestReader.Connect();
            // Group Staff and a log delay of 30, sent as a little-endian int32, are the state the
            // backup must capture.
            await Sql("PRAGMA foreign_keys = ON; INSERT INTO UserGroup (Name) VALUES ('Staff')");
            await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 30, 0, 0, 0 });

            // The backup's ResultData is handed back unchanged to RestoreDB below.
            var backup = await AccessManagerTask(EnumAccessManager.BackupDB, null);
            // The group is deleted and the delay set to 99 after the backup, so reading Staff and
            // 30 back afterwards shows the restore replaced both.
            await Sql("PRAGMA foreign_keys = ON; DELETE FROM UserGroup WHERE Id = 1");
            await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 99, 0, 0, 0 });
            var restore = await AccessManagerTask(EnumAccessManager.RestoreDB, backup.ResultData);
            var groups = Table(await Sql("SELECT Id, Name FROM UserGroup ORDER BY Id"));
            var logDelay = await AccessManagerTask(EnumAccessManager.GetLogDelay, null);
            // Plain CSV text is offered as a database and must be refused; the last assertion
            // shows the refused restore left the table with its one row.
            var notADatabase = await AccessManagerTask(EnumAccessManager.RestoreDB, Encoding.ASCII.GetBytes("Id;Name\n1;Staff\n"));

            AssertAnswered(backup);
            // The first 16 bytes must be the SQLite file header text, its NUL included.
            Assert.Equal("SQLite format 3\0", Encoding.ASCII.GetString(backup.ResultData, 0, 16));
            AssertAnswered(restore);
            Assert.Equal(new[] { "Id", "Name", "1", "Staff", "" }, groups.Cells);
            Assert.Equal(new byte[] { 30, 0, 0, 0 }, logDelay.ResultData);
            Assert.NotEqual(tResultFlag.SUCCESS, notADatabase.ResultFlag);
            Assert.Equal(1u, Table(await Sql("SELECT Id, Name FROM UserGroup ORDER BY Id")).Rows);
        }

        [Fact]
        public async Task AccessManagerLogsTheTagsItsReadPointsSee()
        {
            TestReader.Connect();
            // the schema version the page reads on load (GetSchemaVersionTask): one row, one column, the value after the column name
            var schema = Table(await AccessManagerTask(EnumAccessManager.ExecuteScalarSQLQuery, "SELECT Value FROM DBInfo WHERE Key=\"SchemaVersion\"\0"u8.ToArray(), -1, -1));
            // Any other shape, or a value that does not parse as an int, falls back to schema
            // version 0, which is then passed to ReadPointAntennaClass.Add.
            int schemaVersion = schema.Rows == 1 && schema.Columns == 1 && int.TryParse(schema.Cells[1], out var version) ? version : 0;
            await Sql("PRAGMA foreign_keys = ON; INSERT INTO UserGroup (Name) VALUES ('Staff')");
            // the first tag of the field, on antenna port 1
            await Sql("PRAGMA foreign_keys = ON; INSERT INTO TagUserGroup (Name, EPC, TID, IdUserGroup) VALUES ('Badge', '300000000000000000000001', '', 1);");
            // AddReadPoint: a new read point (-1), named and timed in its dialog
            await Sql(ReadPointClass.Add(new ReadPointClass(-1, null, 0, false) { Name = "Gate", TimeToRead = 500 }));
            // AddReadPointAntenna refreshes the read points; mirrored: its dialog picks the first row read and antenna port 1
            var points = Table(await Sql(ReadPointClass.Select()));
            // Cells[Columns] is the first cell after the header row, so the first read point's Id
            // and Name sit at indices Columns and Columns + 1.
            var readPoint = new ReadPointClass(int.Parse(points.Cells[points.Columns]), points.Cells[points.Columns + 1]);
            await Sql(ReadPointAntennaClass.Add(new ReadPointAntennaClass(-1, null, null, 0) { ReadPoint = readPoint, AntennaPort = AntennaPortClass.AntennaPort1 }, schemaVersion));
            // BitConverter.GetBytes(true) sends a single byte.
            AssertAnswered(await AccessManagerTask(EnumAccessManager.SetLogEnabled, BitConverter.GetBytes(true)));
            AssertAnswered(await AccessManagerTask(EnumAccessManager.SetLogDelayMode, new byte[] { 1, 0, 0, 0 })); // log after time
            // The delay of 60 is sent as a little-endian int32.
            AssertAnswered(await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 60, 0, 0, 0 }));
            // The window runs from one day before to one day after now, in Unix seconds cast to
            // int.
            int from = (int)DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeSeconds(), to = (int)DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
            // Each bound is split low byte first and from comes before to, eight bytes in all; for
            // example 0x12345678 becomes 78 56 34 12.
            var range = new[] { from, to }.SelectMany(t => new[] { (byte)t, (byte)(t >> 8), (byte)(t >> 16), (byte)(t >> 24) }).ToArray();

            var log = Table(await AccessManagerTask(EnumAccessManager.GetLogByDateTime, range));
            // A second read of the same window must still find exactly one entry.
            var again = Table(await AccessManagerTask(EnumAccessManager.GetLogByDateTime, range));
            await AccessManagerTask(EnumAccessManager.SetLogEnabled, BitConverter.GetBytes(false));
            var enabled = await AccessManagerTask(EnumAccessManager.GetLogEnabled, null);
            // Deleting with the same eight-byte window must leave the window with no rows when
            // read again.
            AssertAnswered(await AccessManagerTask(EnumAccessManager.DeleteLogByDateTime, range));
            var deleted = Table(await AccessManagerTask(EnumAccessManager.GetLogByDateTime, range));

            Assert.Equal((1u, 4u), (log.Rows, log.Columns));
            Assert.Equal(new[] { "Id", "ReadPoint", "Name", "DateTime", "1", "Gate", "Badge" }, log.Cells[..7]);
            // The timestamp cell must parse and lie within a minute of now.
            Assert.InRange(DateTime.Parse(log.Cells[7]), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(1u, again.Rows);
            Assert.False(BitConverter.ToBoolean(enabled.ResultData, 0));
            Assert.Equal(0u, deleted.Rows);
        }

        [Theory]
        [InlineData(EnumIPCClients.AccessManager)]
        [InlineData(EnumIPCClients.TorvozoEthernet)]
        [InlineData(EnumIPCClients.TagBlower)]
        public async Task LicensedAppAnswersTheReaderHardwareKeyAndRefusesEveryLicenseKey(EnumIPCClients app)
        {
            TestReader.Connect();
            // in every licensed app: get hardware key, get, set and release license key, one after the other (TagBlower stands
            // for the apps sent through one shared task: Profinet IO, SJ5511)
            Task<AppResultClass> License(ushort command, byte[] data = null) => app switch
            {
                EnumIPCClients.AccessManager => AccessManagerTask(EnumAccessManager.GetHardwareKey + command, data),
                EnumIPCClients.TorvozoEthernet => TorvozoEthernetTask(EnumTorvozoEthernet.GetHardwareKey + command, data),
                _ => TagBlowerTask(EnumTagBlower.GetHardwareKey + command, data),
            };

            // The set comes before the get, so the get shows that a refused key left nothing
            // stored.
            var hardwareKey = await License(0);
            // The license key is sent as NUL-terminated ASCII.
            var set = await License(2, Encoding.ASCII.GetBytes("ABCD-EFGH-1234\0"));
            var license = await License(1);
            var release = await License(3);

            AssertAnswered(hardwareKey);
            // Every app must report the same hardware key as TagBlower's own GetHardwareKey, as
            // four dash-separated groups of four uppercase hex digits.
            Assert.Equal((await TagBlowerTask(EnumTagBlower.GetHardwareKey)).ResultData, hardwareKey.ResultData);
            Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$", Encoding.ASCII.GetString(hardwareKey.ResultData));
            Assert.Equal(tResultFlag.RCP_ERR_WRONG_LICENSE_KEY, set.ResultFlag);
            Assert.Equal("license key refused", Encoding.ASCII.GetString(set.ResultData));
            AssertAnswered(license);
            // With no key stored the license answer is longer than five bytes and all zero.
            Assert.True(license.ResultData.Length > 5 && license.ResultData.All(b => b == 0), "no key: empty key, key type, license data and type 0");
            AssertAnswered(release);
            Assert.NotEmpty(release.ResultData);
            // Release must answer with data that differs from the hardware key.
            Assert.NotEqual(hardwareKey.ResultData, release.ResultData);
        }

        [Fact]
        public async Task TorvozoEthernetAnswersItsVersionAndKeepsItsConfiguration()
        {
            TestReader.Connect();
            // Mode 2 with TimeToRead 800 and one filter entry; GetConfig must later return these
            // exact bytes, so any reformatting of the XML by the app fails the byte comparison.
            var config = Encoding.UTF8.GetBytes("<TorvozoEthernetConfiguration><Mode TimeToRead=\"800\">2</Mode><FilterEntries><FilterEntry><BitPointer>32</BitPointer>" +
                "<MaskLength>8</MaskLength><MaskData>30</MaskData><Priority>1</Priority><CheckForKeyTag>False</CheckForKeyTag><CompanyID>0</CompanyID></FilterEntry></FilterEntries></TorvozoEthernetConfiguration>");

            var version = AppVersion(await TorvozoEthernetTask(EnumTorvozoEthernet.GetVersion));
            // This read comes before SetConfig, so it checks the configuration the reader holds
            // when the test starts.
            var first = Xml(await TorvozoEthernetTask(EnumTorvozoEthernet.GetConfig)).SelectSingleNode("TorvozoEthernetConfiguration/Mode");
            AssertAnswered(await TorvozoEthernetTask(EnumTorvozoEthernet.SetConfig, config));
            var kept = await TorvozoEthernetTask(EnumTorvozoEthernet.GetConfig);

            Assert.True(version >= new Version(1, 99), $"{version}: the page loads nothing below 1.99");
            // Before the write, the reader must report mode 0 with TimeToRead 500.
            Assert.Equal(("0", "500"), (first.InnerText, first.Attributes["TimeToRead"].Value));
            Assert.Equal(config, kept.ResultData);
        }

        [Fact]
        public async Task TagBlowerKeepsThePortAndDatagramsItsPageWrites()
        {
            TestReader.Connect();
            // Each tuple is element name, On flag and text; GoingText is on but empty and
            // StartText has text but is off, the two ways a text is shown as off.
            var texts = new[] { ("ComingText", true, "+{EPC};{Antenna}"), ("GoingText", true, ""), ("StartText", false, "start") };

            // AppTagBlowerViewModel.SetPortTask and SetDatagramsTask
            var setPort = await TagBlowerTask(EnumTagBlower.SetPort, TestReader.Document("TagBlowerConfiguration", w => w.WriteElementString("Port", "14008")));
            var setDatagrams = await TagBlowerTask(EnumTagBlower.SetDatagrams, TestReader.Document("TagBlowerConfiguration", w =>
            {
                w.WriteStartElement("Datagrams");
                foreach (var (name, on, text) in texts)
                {
                    w.WriteStartElement(name);
                    // bool.ToString writes True or False, which bool.TryParse reads back below.
                    w.WriteAttributeString("On", on.ToString());
                    w.WriteString(text);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }));
            // GetPortTask reads the port as a ushort; GetDatagramsTask shows a text as on only when its flag is on and it has text
            var port = Xml(await TagBlowerTask(EnumTagBlower.GetPort)).SelectSingleNode("TagBlowerConfiguration/Port");
            var datagrams = Xml(await TagBlowerTask(EnumTagBlower.GetDatagrams));
            // A datagram counts as shown on only when its On attribute parses as true and its text
            // is non-empty, which gives the expected pairs (true, the EPC text), (false, empty)
            // and (false, start).
            var shown = texts.Select(t => datagrams.SelectSingleNode("TagBlowerConfiguration/Datagrams/" + t.Item1))
                .Select(n => (bool.TryParse(n.Attributes?["On"]?.Value, out var on) && on && !string.IsNullOrEmpty(n.InnerText), n.InnerText));

            AssertAnswered(setPort);
            AssertAnswered(setDatagrams);
            // The port must parse as the ushort 14008.
            Assert.Equal((true, (ushort)14008), (ushort.TryParse(port.InnerText, out var number), number));
            Assert.Equal(new[] { (true, "+{EPC};{Antenna}"), (false, ""), (false, "start") }, shown);
        }

        [Fact]
        public async Task MoBiLEGarrinoKeepsTheDevicesItsPageWritesUnderTheirHexIDs()
        {
            TestReader.Connect();

            // AppMoBiLEGarrinoViewModel.SetConfigTask: the default device, then each device with its ID as hex of its UTF-8 bytes
            var set = await MoBiLEGarrinoTask(EnumMoBiLEGarrino.SetConfig, TestReader.Document("moBiLEappConfiguration", w =>
            {
                w.WriteStartElement("Default");
                w.WriteStartElement("Device");
                // X6 pads the colour to six hex digits, so 0xFF is written as 0000FF.
                w.WriteElementString("Color", 0xFFu.ToString("X6"));
                w.WriteElementString("Time", "500");
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteStartElement("Devices");
                w.WriteStartElement("Device");
                // The ID is the UTF-8 bytes of the name as uppercase hex pairs; the ü takes two
                // bytes, so Tür 1 is six bytes and twelve hex digits.
                w.WriteElementString("ID", string.Join(null, Encoding.UTF8.GetBytes("Tür 1").Select(c => c.ToString("X2"))));
                w.WriteElementString("Color", 0x00FF00u.ToString("X6"));
                w.WriteElementString("Time", "1500");
                w.WriteEndElement();
                w.WriteEndElement();
            }));
            // GetConfigTask: each child of Devices, its ID back through HexToByteList, the colour as hex, the time as a ushort
            var device = Xml(await MoBiLEGarrinoTask(EnumMoBiLEGarrino.GetConfig, null)).SelectSingleNode("moBiLEappConfiguration/Devices").ChildNodes.Cast<XmlNode>().Single();

            AssertAnswered(set);
            // HexToByteList turns the hex back into bytes, and decoding them as UTF-8 must give
            // the original name, the non-ASCII letter included.
            Assert.Equal("Tür 1", Encoding.UTF8.GetString(device.SelectSingleNode("ID").InnerText.HexToByteList().ToArray()));
            // The colour text is parsed as hex with the invariant culture and must equal 0x00FF00.
            Assert.Equal((true, 0x00FF00u), (uint.TryParse(device.SelectSingleNode("Color").InnerText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var color), color));
            Assert.Equal((true, (ushort)1500), (ushort.TryParse(device.SelectSingleNode("Time").InnerText, out var time), time));
        }

        [Fact]
        public async Task JalteviaLogsEachConfigurationItTakesUntilTheLogIsCleared()
        {
            TestReader.Connect();

            // The log must be empty before the configuration is set.
            var before = await JalteviaLog();
            var set = await JalteviaAppTask(EnumJalteviaApp.SetConfig, JalteviaConfig(1, 9), -1, -1);
            // Empty entries are dropped, so a trailing newline does not count as a line.
            var lines = (await JalteviaLog()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var clear = await JalteviaAppTask(EnumJalteviaApp.ClearLog, null, -1, -1);
            var after = await JalteviaLog();

            Assert.Equal("", before);
            Assert.Equal(tResultFlag.SUCCESS, set.ResultFlag);
            // The configuration with inputs 1 and 9 yields three lines: the count of triggers
            // taken, the wait on input 1 and a no-such-input entry.
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("configuration taken: 2 trigger(s)", lines[0]);
            Assert.EndsWith("waits for input 1", lines[1]);
            Assert.EndsWith("the reader has no such input", lines[2]);
            Assert.Equal(tResultFlag.SUCCESS, clear.ResultFlag);
            // After ClearLog, GetLog must answer with empty text.
            Assert.Equal("", after);
        }
    }
}
