// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The apps on the simulated reader, reached with KBRPTInterProcComm(clientID, frame), frame = command
// code (2 bytes, little-endian) + payload. The answer goes to the KBRPTInterProcComm handler as
// (reader, resultFlag 0, clientID, [code low, code high | 0x80, answer payload...]).
// Every app follows one rule, made to match app-side command enums in which "get X" = N and
// "set X" = N + 1:
//   - a command with a payload keeps it under its code and answers with an empty payload;
//   - a command without a payload answers with the app's version text if it is a version command
//     (code 0 of every app; configurator also 1 and 8; access manager also 6), else with the payload
//     last kept under code + 1, else with an empty payload.
// So "get config" (N) returns what the last "set config" (N + 1) sent. Unknown clients answer
// eResultFlag_NotSupportedByReader. An app with behaviour of its own answers through AppAnswer.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RRU4DotNet
{
    public static class ReaderAppClientID
    {
        public const ushort Configurator = 1, AccessManager = 2, TorvozoEthernet = 3, TagBlower = 4, ProfinetIO = 5, MoBiLEGarrino = 6, SJ5511 = 7, Jaltevia = 10;
    }

    public partial class CRRU4
    {
        readonly Dictionary<ushort, Dictionary<ushort, byte[]>> _apps = new ushort[]
        {
            ReaderAppClientID.Configurator, ReaderAppClientID.AccessManager, ReaderAppClientID.TorvozoEthernet, ReaderAppClientID.TagBlower,
            ReaderAppClientID.ProfinetIO, ReaderAppClientID.MoBiLEGarrino, ReaderAppClientID.SJ5511, ReaderAppClientID.Jaltevia
        }.ToDictionary(c => c, _ => new Dictionary<ushort, byte[]>());

        static bool IsVersionCommand(ushort clientID, ushort code) => code == 0
            || (clientID == ReaderAppClientID.Configurator && code is 1 or 8) || (clientID == ReaderAppClientID.AccessManager && code == 6);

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
            byte[] answer = IsVersionCommand(clientID, code) ? Encoding.ASCII.GetBytes("1.0.0") : kept.GetValueOrDefault((ushort)(code + 1), []);
            return (Done, clientID, [.. header, .. answer]);
        });

        // an app with behaviour of its own answers here (flag, answer payload); null: the common rule above
        (tResultFlag, byte[])? AppAnswer(ushort clientID, ushort code, byte[] payload) => clientID switch
        {
            ReaderAppClientID.Configurator => ConfiguratorAnswer(code, payload),
            _ => null,
        };
    }
}
