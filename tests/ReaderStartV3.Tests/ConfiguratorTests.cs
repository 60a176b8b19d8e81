using System.Text;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The configurator on the reader's Linux, reached through RRU4ConfiguratorTask.
    /// </summary>
    [Collection("Reader")]
    public class ConfiguratorTests
    {
        private static readonly byte[] Config = Encoding.ASCII.GetBytes("<RRU4Configuration><Network><eth0 DHCP=\"1\" /></Network></RRU4Configuration>");

        private static void AssertAnswered(AppResultClass result)
        {
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.False(result.Timeout);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultFlag);
        }

        [Fact]
        public async Task ConfiguratorReturnsTheConfigurationItWasSent()
        {
            TestReader.Connect();

            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.SetConfig, Config));
            var get = await RRU4ConfiguratorTask(EnumRRU4Configurator.GetConfig);

            AssertAnswered(get);
            Assert.Equal(Config, get.ResultData);
        }

        [Fact]
        public async Task AppIsInstalledInPrepareTransmitAndFlashSteps()
        {
            TestReader.Connect();

            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppPrepare, new byte[] { 0, 4, 0, 0, 0x0F, 0x1D }));
            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppTransmitData, new byte[512]));
            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppTransmitData, new byte[512]));
            AssertAnswered(await RRU4ConfiguratorTask(EnumRRU4Configurator.InstallAppFlash));
        }
    }
}
