using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Connecting (J1) with the reads after connect, the reader search (J2) and the factory reset by
    /// MAC (J4). The search and the broadcast stay inside the simulator.
    /// </summary>
    [Collection("Reader")]
    public class ConnectionTests
    {
        // as TabConnectionViewModel.ConnectETHTask builds it: the address as typed, the port IsIPAddressValid took from it
        static tCommunicationConfigData Ethernet(string typed, ushort port) => new()
        {
            enCommunicationType = tCommunicationType.Ethernet,
            stEthernet = new tCommunicationConfigData.tStructEthernet { uwPort = port, udwKeepAliveTime = 2000, sNetworkName = typed },
        };

        [Fact]
        public void AddressOfThisMachineConnectsWithOrWithoutAPort()
        {
            foreach (var (typed, port) in new (string, ushort)[] { ("127.0.0.1:10001", 10001), ("[::1]:10001", 10001), ("::1", 0) })
            {
                var reader = new CRRU4();
                var error = 0;
                Assert.Equal(tReaderErrorCode.SUCCESS, reader.ConnectReaderEx(Ethernet(typed, port), ref error));
                Assert.Equal(tReaderErrorCode.SUCCESS, reader.DisconnectReader());
            }
            var unknown = 0;
            Assert.NotEqual(tReaderErrorCode.SUCCESS, new CRRU4().ConnectReaderEx(Ethernet("reader.invalid", 10001), ref unknown));
            Assert.Equal(11001, unknown);
        }

        [Fact]
        public async Task ReadsAfterConnectDescribeAGen4ReaderWithFourPorts()
        {
            TestReader.Connect();

            var type = await ReaderFunctions.GetDeviceTypeNumberTask();
            var serial = await ReaderFunctions.GetDeviceSerialNumber();
            var ini = await ReaderFunctions.ReaderCustomCommandTask(16161);
            var global = await ReaderFunctions.ReaderCustomCommandTask(16167);
            var limits = await ReaderFunctions.ReaderCustomCommandTask(0x31, 2);

            // DoAfterConnectTask: the whole type number, else the part before the first hyphen
            var number = type.ResultData.TypeNumber;
            var readerType = ReaderTypeClass.ReaderTypes.FirstOrDefault(c => c.TypeNumber == number)
                             ?? ReaderTypeClass.ReaderTypes.FirstOrDefault(c => c.TypeNumber == Regex.Replace(number, "-.*", string.Empty));
            Assert.Equal(EnumReaderGeneration.Gen4, readerType?.ReaderGeneration);
            Assert.True(readerType.HasGen4LED);
            // GlobalReader.RefreshINIDataTask
            using var settings = new INIParser(ini.ResultData.Data);
            Assert.Equal(4, settings.ReadInteger("AntennaPorts", "NumberOfAntennaPorts"));
            Assert.Equal(serial.ResultData.SerialNumber, settings.ReadString("global", "ReaderSerialNumber"));
            Assert.Equal((1, 840000, 960000), (settings.ReadInteger("FrequencySupport", "NumberOfFrequencyRanges"),
                settings.ReadInteger("FrequencySupport", "Range1StartFrequency"), settings.ReadInteger("FrequencySupport", "Range1StopFrequency")));
            Assert.Equal((4, 8), (settings.ReadInteger("GPIO", "NumberOfGPIs"), settings.ReadInteger("GPIO", "NumberOfGPOs")));
            Assert.Equal(0, global.ResultData.Data[0]);
            using var narrowing = new INIParser(global.ResultData.Data[1..]);
            Assert.Equal(4, narrowing.ReadInteger("AntennaPorts", "NumberOfAntennaPorts"));
            // TabExpertSettings1ViewModel: bytes 2-4 are the max ERP, end-of-cable and port power in quarter dB, 0xFF no limit
            Assert.Equal(new byte[] { 132, 0xFF, 132 }, limits.ResultData.Data[2..5]);
        }

        [Fact]
        public async Task SearchFindsTheReaderAtAnAddressItConnectsTo()
        {
            TestReader.Connect();
            var found = new TaskCompletionSource<tFoundReaderIP>(TaskCreationOptions.RunContinuationsAsynchronously);
            CRRU4.SetResultHandlerFoundReaderIP(reader => found.TrySetResult(reader));

            var start = CRRU4.StartSearchReaderIP();
            var reader = await found.Task.WaitAsync(TimeSpan.FromSeconds(5));
            CRRU4.StopSearchReaderIP();
            CRRU4.SetResultHandlerFoundReaderIP(null);

            // the flyout asks "can't connect - continue?" only for CONNECTABLE_FAILED, then hands the address to J1
            var error = 0;
            Assert.Equal(tReaderErrorCode.SUCCESS, start);
            Assert.Equal(6, reader.rgubMACAddress.Length);
            Assert.NotEqual(tConnectable.CONNECTABLE_FAILED, reader.enConnectable);
            Assert.Equal(tReaderErrorCode.SUCCESS, new CRRU4().ConnectReaderEx(Ethernet(new IPAddress(reader.rgubIPAddr).ToString(), 0), ref error));
        }

        [Fact]
        public async Task FactoryDefaultBroadcastResetsTheReaderWithThatMACWhichThenReboots()
        {
            TestReader.Connect();
            await ReaderFunctions.SetInitialQTask(9);
            await ReaderFunctions.SaveActiveParameterSetTask();
            var found = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            var answered = new TaskCompletionSource<(byte, byte[])>(TaskCreationOptions.RunContinuationsAsynchronously);
            var foundAgain = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            CRRU4.SetResultHandlerSendFactoryDefaultBroadcast((resultFlag, scrambledMAC, info) => answered.TrySetResult((resultFlag, scrambledMAC)));

            // WindowSetReaderToFactoryDefaultsViewModel: find the MAC, send a copy of it, compare the answer with what the send left
            CRRU4.SetResultHandlerFoundReaderIP(reader => found.TrySetResult(reader.rgubMACAddress));
            CRRU4.StartSearchReaderIP();
            var scrambledMACAddress = (byte[])(await found.Task.WaitAsync(TimeSpan.FromSeconds(5))).Clone();
            CRRU4.SendFactoryDefaultBroadcast(ref scrambledMACAddress);
            var (result, answerMAC) = await answered.Task.WaitAsync(TimeSpan.FromSeconds(5));
            CRRU4.SetResultHandlerFoundReaderIP(_ => foundAgain.TrySetResult());
            CRRU4.StartSearchReaderIP();
            var awayWhileRebooting = await Task.WhenAny(foundAgain.Task, Task.Delay(1000)) != foundAgain.Task;
            var q = await ReaderFunctions.GetInitialQTask();
            CRRU4.SetResultHandlerFoundReaderIP(null);
            CRRU4.SetResultHandlerSendFactoryDefaultBroadcast(null);

            Assert.Equal(0, result);
            Assert.Equal(scrambledMACAddress, answerMAC);
            Assert.True(awayWhileRebooting);
            Assert.Equal(4, q.ResultData.InitialQ);
        }
    }
}
