// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The custom commands that describe the simulated reader: 16161 its settings INI, 16167 the global INI
// (status byte 0, then the text), 0x31 the power limits of a port, 0x3F24 the received power. Every other
// custom command is not supported: its answer (the ReaderCustomCommand handler takes the command and data, no
// result flag) is the one status byte eResultFlag_NotSupportedByReader.
using System.Buffers.Binary;
using System.Linq;
using System.Text;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        const ushort SettingsIni = 16161, GlobalIni = 16167, PortLimits = 0x31, ReceivedPower = 0x3F24;
        // quarter dB; 0xFF: no limit
        const byte MaxErpPower = 132, MaxEndOfCablePower = 0xFF, MaxPortPower = 132;

        byte[] CustomAnswer(ushort customCommand, byte[] data) => customCommand switch
        {
            SettingsIni => Encoding.ASCII.GetBytes(Ini()),
            GlobalIni => [0, .. Encoding.ASCII.GetBytes($"[AntennaPorts]\nNumberOfAntennaPorts={Ports}\n")],
            PortLimits => data.Length > 0 && IsPort(data[0]) ? [data[0], 0, MaxErpPower, MaxEndOfCablePower, MaxPortPower] : [],
            ReceivedPower => LittleEndian(RxPower()),
            _ => [(byte)ResultFlag.Command_NotSupported],
        };

        static byte[] LittleEndian(float value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            return bytes;
        }

        // max port power in dBm
        string Ini() => $"""
            [global]
            ReaderTypeNumber={TypeNumber}
            ReaderSerialNumber={SerialNumber}
            EmbeddedComputerPresent=1
            [IdentityNumber]
            IdentityNumber=1
            [AntennaPorts]
            NumberOfAntennaPorts={Ports}
            [GPIO]
            NumberOfGPIs={Inputs}
            NumberOfGPOs={Outputs}
            [RFTuning]
            SJCPresent=1
            AICPresent=0
            TMNPresent=0
            [FrequencySupport]
            NumberOfFrequencyRanges=1
            Range1StartFrequency=840000
            Range1StopFrequency=960000
            {string.Concat(new[] { "Tx40k", "Tx80k", "Tx160k", "Tx50k", "Tx66k", "Tx133k" }.Select(s => $"[{s}]\nNumberOfListEntries=1\nEntry1MaxPortPower={MaxPortPower / 4}\n"))}
            {string.Concat(Enumerable.Range(1, Ports).Select(p => $"[AntennaPort{p}]\nKRAIId={(Modules.TryGetValue((byte)p, out var m) ? m.Id : 0)}\nMaxPortPower={MaxPortPower / 4}\nCableLoss={_activeSettings.CableLoss[p]}\nAntennaGain={_activeSettings.Gain[p]}\n"))}
            [Mobile]
            Type=0
            [WLAN]
            Type=0
            [GNSS]
            Type=0
            [HSM]
            Type=1
            [LED]
            NumberOfLEDs=4
            [USB]
            Type=1
            [MPI]
            Type=0

            """;
    }
}
