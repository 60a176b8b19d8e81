using System.Linq;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    [Collection("Reader")]
    public class InventoryTests
    {
        [Fact]
        public async Task BulkInventoryReadsEveryTagOnce()
        {
            var result = await ReaderFunctions.SyncBulkGetEPCsTask(50);

            Assert.False(result.Timeout);
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultData.ResultFlag);
            var epcs = result.ResultData.EPCList.Select(e => e.pEPC.ToString()).ToList();
            Assert.True(epcs.Count > 1);
            Assert.Equal(epcs.Count, epcs.Distinct().Count());
        }
    }
}
