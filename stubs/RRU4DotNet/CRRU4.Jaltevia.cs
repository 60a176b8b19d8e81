// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The Jaltevia app on the simulated reader's Linux (KBRPTInterProcComm client 10; 0 version, 1 get config,
// 2 set config, 3 get log, 4 clear log). Its configuration (JalteviaAppConfiguration/Triggers, each trigger
// Input, Antenna, InventoryTime, Output1, Output2) follows the common rule of CRRU4.Apps.cs; one that is not
// XML is refused. It keeps a log of its own, ASCII lines (Linux clock) as its page shows them: one for each
// configuration it takes and one for each of its triggers. A trigger runs when its input (1-4) goes on; no
// input of the simulated reader ever does (GPIOGetIOData reports them off), so no trigger runs and each
// line says what its trigger waits for. Get log answers the lines, clear log empties them.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        const ushort JalteviaSetConfig = 2, JalteviaGetLog = 3, JalteviaClearLog = 4;

        readonly List<string> _jalteviaLog = [];

        // (flag, answer payload) of a Jaltevia command; null: the common rule
        (tResultFlag, byte[])? JalteviaAnswer(ushort code, byte[] payload) => code switch
        {
            JalteviaSetConfig when payload.Length > 0 => TakeJalteviaConfig(payload),
            JalteviaGetLog => Answer(Encoding.ASCII.GetBytes(string.Concat(_jalteviaLog.Select(l => l + "\n")))),
            JalteviaClearLog => Act(_jalteviaLog.Clear),
            _ => null,
        };

        // logs a configuration that is XML and leaves keeping it to the common rule (null); refuses one that is not
        (tResultFlag, byte[])? TakeJalteviaConfig(byte[] payload)
        {
            XmlDocument config;
            try { config = Xml(payload); }
            catch (XmlException e) { return Refused(e.Message); }
            var time = $"{LinuxTime:yyyy-MM-dd HH:mm:ss}";
            var triggers = config.SelectNodes("JalteviaAppConfiguration/Triggers/*").OfType<XmlElement>().ToList();
            _jalteviaLog.Add($"{time} configuration taken: {triggers.Count} trigger(s)");
            _jalteviaLog.AddRange(triggers.Select((t, i) =>
            {
                string Value(string name) => t[name]?.InnerText;
                var waits = byte.TryParse(Value("Input"), out var input) && input is >= 1 and <= Inputs ? $"waits for input {input}" : "never runs: the reader has no such input";
                return $"{time} trigger {i + 1} (input {Value("Input")}, antenna {Value("Antenna")}, inventory time {Value("InventoryTime")}, outputs {Value("Output1")} and {Value("Output2")}) {waits}";
            }));
            return null;
        }
    }
}
