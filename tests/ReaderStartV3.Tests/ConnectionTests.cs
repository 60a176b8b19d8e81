using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Connecting with the reads after connect, the reader search, which stays inside
    /// the simulator, and a reader without an address.
    /// </summary>
    [Collection("Reader")]
    public class ConnectionTests
    {
        [Fact]
        public async Task ReadsAfterConnectDescribeAGen4ReaderWithFourPorts()
        {
            TestReader.Connect();

            // TabConnectionViewModel.DoAfterConnectTask, then GlobalReader.RefreshINIDataTask
            var mode = await ReaderFunctions.SetModeTask(tCommandFunctionMode.Command);
            var type = await ReaderFunctions.GetDeviceTypeNumberTask();
            var swVersion = await ReaderFunctions.GetSwVersionExTask();
            var ini = await ReaderFunctions.ReaderCustomCommandTask(16161);
            var license = await ReaderFunctions.GetLicenseKeyTask();
            var global = await ReaderFunctions.ReaderCustomCommandTask(16167);

            Assert.Equal(tReaderErrorCode.SUCCESS, mode.ReaderErrorCode);
            // the whole type number, else the part before the first hyphen
            var number = type.ResultData.TypeNumber;
            var readerType = ReaderTypeClass.ReaderTypes.FirstOrDefault(c => c.TypeNumber == number)
                             ?? ReaderTypeClass.ReaderTypes.FirstOrDefault(c => c.TypeNumber == Regex.Replace(number, "-.*", string.Empty));
            Assert.Equal(EnumReaderGeneration.Gen4, readerType?.ReaderGeneration);
            Assert.True(readerType.HasGen4LED);
            // the firmware version without build; below 3.0.0 a warning flyout would open
            var firmware = new VersionClass();
            firmware.Set(swVersion.ResultData.High, swVersion.ResultData.Low, swVersion.ResultData.Sub, 0, swVersion.ResultData.Hash);
            Assert.False(firmware.Less_3_0_0);
            Assert.True(firmware.GreaterEqual_3_11_2);
            // the settings INI gives the serial number, ports, frequency ranges and I/O counts
            using var settings = new INIParser(ini.ResultData.Data);
            Assert.Equal("SIM00000001", settings.ReadString("global", "ReaderSerialNumber"));
            Assert.Equal(4, settings.ReadInteger("AntennaPorts", "NumberOfAntennaPorts"));
            Assert.Equal((1, 840000, 960000), (settings.ReadInteger("FrequencySupport", "NumberOfFrequencyRanges"),
                settings.ReadInteger("FrequencySupport", "Range1StartFrequency"), settings.ReadInteger("FrequencySupport", "Range1StopFrequency")));
            Assert.Equal((4, 8), (settings.ReadInteger("GPIO", "NumberOfGPIs"), settings.ReadInteger("GPIO", "NumberOfGPOs")));
            // no licence: its INI leaves the port count and sets no power limit
            using var licence = new INIParser(license.ResultData.LicenseKey);
            Assert.Null(licence.ReadInteger("AntennaPorts", "NumberOfAntennaPorts"));
            Assert.Null(licence.ReadInteger("AntennaPorts", "PortPowerLimit"));
            // the global INI (status byte 0, then the text) may only narrow the count
            Assert.Equal(0, global.ResultData.Data[0]);
            using var narrowing = new INIParser(global.ResultData.Data[1..]);
            Assert.Equal(4, narrowing.ReadInteger("AntennaPorts", "NumberOfAntennaPorts"));
        }

        [Fact]
        public async Task SearchListsTheReaderAtAnAddressItConnectsTo()
        {
            var found = new TaskCompletionSource<tFoundReaderIP>(TaskCreationOptions.RunContinuationsAsynchronously);
            CRRU4.SetResultHandlerFoundReaderIP(foundReader => found.TrySetResult(foundReader));
            var reader = new CRRU4();

            // FlyoutSearchForReaderViewModel: each found reader becomes a SearchForReaderClass row
            var start = CRRU4.StartSearchReaderIP();
            var row = new SearchForReaderClass(await found.Task.WaitAsync(TimeSpan.FromSeconds(5)), null, null, null);
            CRRU4.StopSearchReaderIP();
            CRRU4.SetResultHandlerFoundReaderIP(null);
            // the row's IPv4 address goes to the connection tab, which connects and reads the settings INI
            var error = 0;
            var config = new tCommunicationConfigData
            {
                enCommunicationType = tCommunicationType.Ethernet,
                stEthernet = new tCommunicationConfigData.tStructEthernet { uwPort = 0, udwKeepAliveTime = 2000, sNetworkName = row.IPAddrAsString },
            };
            var connect = reader.ConnectReaderEx(config, ref error);
            RRU4DotNetEventHandler.InitializeResultHandler(reader);
            ReaderFunctions.SetReaderInstance(reader);
            ReaderFunctions.SetTimeout(5000);
            using var settings = new INIParser((await ReaderFunctions.ReaderCustomCommandTask(16161)).ResultData.Data);

            Assert.Equal(tReaderErrorCode.SUCCESS, start);
            Assert.Equal("02:00:00:52:55:01", row.MACAddressAsString);
            Assert.Equal(("127.0.0.1", "::1", ""), (row.IPAddrAsString, row.IPv6Addr1AsString, row.IPv6Addr2AsString));
            // the flyout asks "can't connect - continue?" only for CONNECTABLE_FAILED
            Assert.NotEqual(tConnectable.CONNECTABLE_FAILED, row.Connectable);
            Assert.Equal(tReaderErrorCode.SUCCESS, connect);
            Assert.Equal(row.SerialNumber, settings.ReadString("global", "ReaderSerialNumber"));
        }

        [Fact]
        public void ReaderWithoutAddressIsListedByTheMACAndHostNameOfItsDHCPRequest()
        {
            // DHCPProvider: a DHCPDISCOVER on port 67 becomes a ReaderWithoutIPAddressClass row
            var request = new byte[240];
            request[0] = 1; request[1] = 1; request[2] = 6;
            new byte[] { 0x02, 0x00, 0x00, 0x52, 0x55, 0x02 }.CopyTo(request, 28);
            new byte[] { 99, 130, 83, 99 }.CopyTo(request, 236);
            // message type DISCOVER, a pad byte, then the host name
            byte[] options = [53, 1, 1, 0, 12, 8, .. System.Text.Encoding.ASCII.GetBytes("reader02"), 255];

            var row = new ReaderWithoutIPAddressClass([.. request, .. options], null);

            Assert.Equal("02:00:00:52:55:02", row.MACAddressAsString);
            Assert.Equal("reader02", row.Name);
            Assert.Equal(new byte[] { 1 }, row.Options[EnumDHCPOption.MessageType]);
        }
    }
}
