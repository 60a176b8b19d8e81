using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// One reader for all tests, joined to the reader library as GlobalReader joins it, and
    /// connected to an address on this machine.
    /// </summary>
    public sealed class ReaderFixture
    {
        public CRRU4 Reader { get; } = new CRRU4();

        public ReaderFixture()
        {
            RRU4DotNetEventHandler.InitializeResultHandler(Reader);
            ReaderFunctions.SetReaderInstance(Reader);
            var error = 0;
            var config = new tCommunicationConfigData
            {
                enCommunicationType = tCommunicationType.Ethernet,
                stEthernet = new tCommunicationConfigData.tStructEthernet { sNetworkName = "127.0.0.1", uwPort = 10001 },
            };
            Assert.Equal(tReaderErrorCode.SUCCESS, Reader.ConnectReaderEx(config, ref error));
        }
    }

    [CollectionDefinition("Reader")]
    public sealed class ReaderCollection : ICollectionFixture<ReaderFixture>
    {
    }
}
