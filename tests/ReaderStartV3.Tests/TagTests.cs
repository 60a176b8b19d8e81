using System.Linq;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderHelperClass;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    [Collection("Reader")]
    public class TagTests
    {
        [Fact]
        public async Task BulkInventoryReadsEveryTagOnce()
        {
            TestReader.Connect();

            var result = await ReaderFunctions.SyncBulkGetEPCsTask(50);

            Assert.False(result.Timeout);
            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.Equal(tResultFlag.SUCCESS, result.ResultData.ResultFlag);
            var epcs = result.ResultData.EPCList.Select(e => e.pEPC.ToString()).ToList();
            Assert.Equal(5, epcs.Count);
            Assert.Equal(epcs.Count, epcs.Distinct().Count());
        }

        [Fact]
        public async Task UserMemoryWrittenToTwoTagsIsReadBackFromEach()
        {
            TestReader.Connect();
            var first = TestReader.Epc(1);
            var third = TestReader.Epc(3, 8);

            var write1 = await ReaderFunctions.SyncWriteDataSpecificTask(first, 0, tTagMemoryBank.MB_USER, 0, new ushort[] { 0x1234, 0x5678 });
            var write3 = await ReaderFunctions.SyncWriteDataSpecificTask(third, 0, tTagMemoryBank.MB_USER, 0, new ushort[] { 0xCAFE, 0xBEEF });
            var read = await ReaderFunctions.SyncReadDataAnyTask(0, tTagMemoryBank.MB_USER, 0, 2);

            Assert.Equal(tTagErrorCode.SUCCESS, write1.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(tTagErrorCode.SUCCESS, write3.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(new ushort[] { 0x1234, 0x5678 }, read.ResultData.EPCList.Single(e => e.pEPC == first).rguwData);
            Assert.Equal(new ushort[] { 0xCAFE, 0xBEEF }, read.ResultData.EPCList.Single(e => e.pEPC == third).rguwData);
        }

        [Fact]
        public async Task LockedEPCIsWrittenOnlyWithTheAccessPassword()
        {
            TestReader.Connect();
            var fourth = TestReader.Epc(4);
            const uint accessPassword = 0x12345678;

            // Gen2 lock payload: EPC mask bits 15-14 = 10, EPC action bits 5-4 = 10 (write needs the password).
            var locked = await ReaderFunctions.SyncLockSpecificTask(fourth, accessPassword, 0x8020);
            var withoutPassword = await ReaderFunctions.SyncWriteDataSpecificTask(fourth, 0, tTagMemoryBank.MB_EPC, 2, new ushort[] { 0x3100 });
            var withPassword = await ReaderFunctions.SyncWriteDataSpecificTask(fourth, accessPassword, tTagMemoryBank.MB_EPC, 2, new ushort[] { 0x3100 });

            Assert.Equal(tTagErrorCode.SUCCESS, locked.ResultData.EPCList.Single().enTagErrorCode);
            Assert.NotEqual(tTagErrorCode.SUCCESS, withoutPassword.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(tTagErrorCode.SUCCESS, withPassword.ResultData.EPCList.Single().enTagErrorCode);
        }

        [Fact]
        public async Task KilledTagLeavesTheField()
        {
            TestReader.Connect();
            var third = TestReader.Epc(3, 8);

            var wrong = await ReaderFunctions.SyncKillSpecificTask(third, 0x11111111, 0);
            var killed = await ReaderFunctions.SyncKillSpecificTask(third, 0x0BADC0DE, 0);
            var inventory = await ReaderFunctions.SyncBulkGetEPCsTask(20);

            Assert.NotEqual(tTagErrorCode.SUCCESS, wrong.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(tTagErrorCode.SUCCESS, killed.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(4, inventory.ResultData.EPCList.Length);
            Assert.DoesNotContain(inventory.ResultData.EPCList, e => e.pEPC == third);
        }
    
        [Fact]
        public async Task WrittenEPCReadsAsTypedAndAutoIncrementCountsUpItsLastWord()
        {
            TestReader.Connect();
            const string typed = "30000000000000000000FFFF";
            // TabTestGen2FunctionsViewModel: the typed EPC is parsed last word first
            var newEPC = new CEPC(typed.HexToUshortList(true).ToArray());

            var write = await ReaderFunctions.SyncWriteEPCSpecificTask(TestReader.Epc(1), 0, newEPC);
            var inventory = await ReaderFunctions.SyncBulkGetEPCsTask(20);
            var firstWord = await ReaderFunctions.SyncReadDataSpecificTask(newEPC, 0, tTagMemoryBank.MB_EPC, 2, 1);
            // IncrementEPC: word 0 up, carrying into the next; the field then shows ToString()
            for (var i = 0; i < newEPC.GetEPCWordLength(); i++)
                if (++newEPC.GetEPC()[i] != 0) break;

            Assert.Equal(tTagErrorCode.SUCCESS, write.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Contains(inventory.ResultData.EPCList, e => e.pEPC.ToString() == typed);
            Assert.Equal(new ushort[] { 0x3000 }, firstWord.ResultData.EPCList.Single().rguwData);
            Assert.Equal("300000000000000000010000", newEPC.ToString());
        }

        [Fact]
        public async Task TagScanReadsTheRSSIAndPhaseOfOneTag()
        {
            TestReader.Connect();
            var target = tExtendedResultFlagMask.eExtendedResultFlagMask_PhaseInformationMask | tExtendedResultFlagMask.eExtendedResultFlagMask_RSSIMask;

            // TabTagScanViewModel.TagScanTask: phase and RSSI switched on if missing, then one-word EPC reads of the tag
            var flags = (await ReaderFunctions.GetExtendedResultFlagTask()).ResultData.ExtendedResultFlag;
            if (!flags.HasFlag(target)) await ReaderFunctions.SetExtendedResultFlagTask(flags | target);
            var reads = new[] { await ReaderFunctions.SyncReadDataSpecificTask(TestReader.Epc(1), 0, tTagMemoryBank.eTagMemoryBank_EPC, 0, 1),
                                await ReaderFunctions.SyncReadDataSpecificTask(TestReader.Epc(1), 0, tTagMemoryBank.eTagMemoryBank_EPC, 0, 1) };

            // the scan plots ubRSSI and shows the phase (0-1799 for a full turn) as phase / -5 degrees
            Assert.All(reads, r =>
            {
                var entry = r.ResultData.EPCList.Single();
                Assert.Equal(tTagErrorCode.SUCCESS, entry.enTagErrorCode);
                Assert.InRange(entry.ubRSSI, 60, 90);
                Assert.InRange(entry.uwTagPhase / -5, -359, -1);
            });
        }
    }
}
