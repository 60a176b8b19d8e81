// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The apps on the simulated reader, reached with KBRPTInterProcComm(clientID, frame), frame = command
// code (2 bytes, little-endian) + payload. The answer goes to the KBRPTInterProcComm handler as
// (reader, resultFlag 0, clientID, [code low, code high | 0x80, answer payload...]).
// Every app follows one rule, made to match app-side command enums in which "get X" = N and
// "set X" = N + 1:
//   - a command with a payload keeps it under its code and answers with an empty payload;
//   - a command without a payload answers with the payload last kept under code + 1, else with an
//     empty payload.
// So "get config" (N) returns what the last "set config" (N + 1) sent; each app starts with the
// configuration its page reads (AppDefaults). Unknown clients answer eResultFlag_NotSupportedByReader.
// An app with behaviour of its own answers through AppAnswer: the configurator, the access manager
// (CRRU4.AccessManager.cs), the licence commands of the licensed apps (LicenceAnswer), the binary
// version of TORVOZO Ethernet, the magic words of TagBlower and Jaltevia's log (CRRU4.Jaltevia.cs).
// The versions the program's pages read are binary and answered there (configurator, access manager,
// TORVOZO Ethernet); another app's version command answers with an empty payload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        private static class ReaderAppClientID
        {
            public const ushort Configurator = 1, AccessManager = 2, TorvozoEthernet = 3, TagBlower = 4, ProfinetIO = 5, MoBiLEGarrino = 6, SJ5511 = 7, Jaltevia = 10;
        }

        readonly Dictionary<ushort, Dictionary<ushort, byte[]>> _apps = new ushort[]
        {
            ReaderAppClientID.Configurator, ReaderAppClientID.AccessManager, ReaderAppClientID.TorvozoEthernet, ReaderAppClientID.TagBlower,
            ReaderAppClientID.ProfinetIO, ReaderAppClientID.MoBiLEGarrino, ReaderAppClientID.SJ5511, ReaderAppClientID.Jaltevia
        }.ToDictionary(c => c, c => AppDefaults.Where(d => d.ClientID == c).ToDictionary(d => d.SetCode, d => Encoding.UTF8.GetBytes(d.Xml)));

        // the configuration each app starts with, in the form its page parses, kept under the app's set command
        static readonly (ushort ClientID, ushort SetCode, string Xml)[] AppDefaults =
        [
            (ReaderAppClientID.TorvozoEthernet, 2, "<TorvozoEthernetConfiguration><Mode TimeToRead=\"500\">0</Mode><FilterEntries /></TorvozoEthernetConfiguration>"),
            (ReaderAppClientID.TagBlower, 2, "<TagBlowerConfiguration><Port>14007</Port></TagBlowerConfiguration>"),
            (ReaderAppClientID.TagBlower, 5, "<TagBlowerConfiguration><Datagrams><ComingText On=\"False\" /><GoingText On=\"False\" /><StartText On=\"False\" />" +
                "<HeartbeatText On=\"False\" /><StopText On=\"False\" /></Datagrams></TagBlowerConfiguration>"),
            (ReaderAppClientID.MoBiLEGarrino, 2, "<moBiLEappConfiguration><Default><Device><Color>0000FF</Color><Time>500</Time></Device></Default><Devices /></moBiLEappConfiguration>"),
            (ReaderAppClientID.Jaltevia, JalteviaSetConfig, "<JalteviaAppConfiguration><Triggers /></JalteviaAppConfiguration>"),
        ];

        // the words TagBlower puts into its datagrams (Values type 1: a range, 2: a list of values, 3: no value)
        const string TagBlowerMagicWords = "<TagBlowerConfiguration><Groups>" +
            "<Group Name=\"Tag\"><MagicWord><Word>EPC</Word><Values Type=\"3\" /></MagicWord><MagicWord><Word>Antenna</Word><Values Type=\"3\" /></MagicWord>" +
            "<MagicWord Optional=\"true\"><Word>RSSI</Word><Values Type=\"3\" /></MagicWord></Group>" +
            "<Group Name=\"Time\"><MagicWord><Word>Time</Word><Values Type=\"2\" Default=\"Local\"><Value Id=\"Local\">0</Value><Value Id=\"UTC\">1</Value></Values></MagicWord></Group>" +
            "<Group Name=\"Heartbeat\"><MagicWord Optional=\"true\"><Word>Interval</Word><Values Type=\"1\" Default=\"60\"><Value Id=\"Min\">1</Value><Value Id=\"Max\">3600</Value></Values></MagicWord></Group>" +
            "</Groups></TagBlowerConfiguration>";

        public tReaderErrorCode KBRPTInterProcComm(ushort clientID, byte[] data) => data is not { Length: >= 2 } ? WrongParameters : Reply(() =>
        {
            var code = (ushort)((data[0] | data[1] << 8) & 0x7FFF);
            byte[] header = [(byte)code, (byte)(code >> 8 | 0x80)], payload = data[2..];
            if (!_apps.TryGetValue(clientID, out var kept)) return (ResultFlag.Command_NotSupported, clientID, header);
            if (AppAnswer(clientID, code, payload) is var (flag, own)) return (flag, clientID, [.. header, .. own]);
            if (payload.Length > 0)
            {
                kept[code] = payload;
                return (Done, clientID, header);
            }
            return (Done, clientID, [.. header, .. kept.GetValueOrDefault((ushort)(code + 1), [])]);
        });

        // an app with behaviour of its own answers here (flag, answer payload); null: the common rule above
        (tResultFlag, byte[])? AppAnswer(ushort clientID, ushort code, byte[] payload) => clientID switch
        {
            ReaderAppClientID.Configurator => ConfiguratorAnswer(code, payload),
            _ when LicenceAnswer(clientID, code) is { } licence => licence,
            ReaderAppClientID.AccessManager => AccessManagerAnswer(code, payload),
            ReaderAppClientID.TorvozoEthernet when code == 0 => (Done, AppVersion(2, 0, 0, 1)),
            ReaderAppClientID.TagBlower when code == 3 => (Done, Encoding.UTF8.GetBytes(TagBlowerMagicWords)),
            ReaderAppClientID.Jaltevia => JalteviaAnswer(code, payload),
            _ => null,
        };

        // version of an app as its page reads it: major, minor, patch (uint16), build (uint32), little-endian, then an ASCII hash
        static byte[] AppVersion(ushort major, ushort minor, ushort patch, uint build) =>
            [.. BitConverter.GetBytes(major), .. BitConverter.GetBytes(minor), .. BitConverter.GetBytes(patch), .. BitConverter.GetBytes(build), .. "stand-in"u8];

        // first of the four licence commands (get hardware key, get, set and release licence key) of each licensed app
        static readonly Dictionary<ushort, ushort> LicenceCommands = new()
        {
            [ReaderAppClientID.AccessManager] = 17, [ReaderAppClientID.TorvozoEthernet] = 3, [ReaderAppClientID.TagBlower] = 7,
            [ReaderAppClientID.ProfinetIO] = 2, [ReaderAppClientID.SJ5511] = 1,
        };

        // the reader's hardware key, from its serial number (the one GetDeviceSerialNumber answers)
        static readonly string HardwareKey = Key(SerialNumber);

        static string Key(string text) => string.Join("-", Convert.ToHexString(SHA256.HashData(Encoding.ASCII.GetBytes(text)), 0, 8).Chunk(4).Select(c => new string(c)));

        // Every app refuses every licence key, so it holds none: its licence reads as an empty key
        // (zero-terminated), key type, licence data, demo data and licence type all 0. Its release key
        // comes from the hardware key and the app.
        (tResultFlag, byte[])? LicenceAnswer(ushort clientID, ushort code) => !LicenceCommands.TryGetValue(clientID, out var first) ? null : (code - first) switch
        {
            0 => (Done, Encoding.ASCII.GetBytes(HardwareKey)),
            1 => (Done, new byte[11]),
            2 => (tResultFlag.RCP_ERR_WRONG_LICENSE_KEY, "license key refused"u8.ToArray()),
            3 => (Done, Encoding.ASCII.GetBytes(Key($"{HardwareKey} release {clientID}"))),
            _ => null,
        };
    }
}
