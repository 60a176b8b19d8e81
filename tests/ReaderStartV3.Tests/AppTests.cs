using System.Text;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The apps on the reader's Linux, reached through their tasks; each keeps what it is sent.
    /// </summary>
    [Collection("Reader")]
    public class AppTests
    {
        private static readonly byte[] Config = Encoding.ASCII.GetBytes("<RRU4Configuration><Network><eth0 DHCP=\"1\" /></Network></RRU4Configuration>");

        private static void AssertAnswered(AppResultClass result)
        {
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.False(result.Timeout);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultFlag);
        }

        [Fact]
        public async Task AccessManagerKeepsItsLogDelay()
        {
            TestReader.Connect();

            AssertAnswered(await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 30, 0, 0, 0 }));
            var get = await AccessManagerTask(EnumAccessManager.GetLogDelay);

            Assert.Equal(new byte[] { 30, 0, 0, 0 }, get.ResultData);
        }

        [Fact]
        public async Task AccessManagerAnswersItsSchemaQuery()
        {
            TestReader.Connect();

            var result = await AccessManagerTask(EnumAccessManager.ExecuteScalarSQLQuery, Encoding.UTF8.GetBytes("SELECT Value FROM DBInfo WHERE Key=\"SchemaVersion\"\0"), -1, 1000);

            AssertAnswered(result);
        }

        [Fact]
        public async Task TorvozoEthernetKeepsItsConfiguration()
        {
            TestReader.Connect();

            AssertAnswered(await TorvozoEthernetTask(EnumTorvozoEthernet.SetConfig, Config));
            var get = await TorvozoEthernetTask(EnumTorvozoEthernet.GetConfig);

            Assert.Equal(Config, get.ResultData);
        }

        [Fact]
        public async Task JalteviaKeepsItsConfiguration()
        {
            TestReader.Connect();

            AssertAnswered(await JalteviaAppTask(EnumJalteviaApp.SetConfig, Config));
            var get = await JalteviaAppTask(EnumJalteviaApp.GetConfig);

            Assert.Equal(Config, get.ResultData);
        }

        [Fact]
        public async Task TagBlowerKeepsItsPort()
        {
            TestReader.Connect();

            AssertAnswered(await TagBlowerTask(EnumTagBlower.SetPort, new byte[] { 0x1F, 0x90 }));
            var get = await TagBlowerTask(EnumTagBlower.GetPort);

            Assert.Equal(new byte[] { 0x1F, 0x90 }, get.ResultData);
        }

        [Fact]
        public async Task ProfinetIOAnswersWithItsVersion()
        {
            TestReader.Connect();

            var get = await ProfinetIOTask(EnumProfinetIO.GetVersion);

            AssertAnswered(get);
            Assert.NotEmpty(get.ResultData);
        }

        [Fact]
        public async Task MoBiLEGarrinoKeepsItsConfiguration()
        {
            TestReader.Connect();

            AssertAnswered(await MoBiLEGarrinoTask(EnumMoBiLEGarrino.SetConfig, Config));
            var get = await MoBiLEGarrinoTask(EnumMoBiLEGarrino.GetConfig);

            Assert.Equal(Config, get.ResultData);
        }
    }
}
