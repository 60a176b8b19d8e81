/*
 * Tests reader operations through the awaitable ReaderFunctions wrappers, each test first
 * connecting a new reader with TestReader.Connect so the static reader instance and handlers point
 * at it. Tags are addressed by the EPCs TestReader.Epc builds, and results are checked through
 * their result flag or the per-tag enTagErrorCode in ResultData.EPCList. Several tests change tag
 * state (lock, kill, EPC write), and the asserted counts, five rows in a bulk round and four tags
 * after a kill, depend on the tags present when each test runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ReaderStartV3.Classes;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderHelperClass;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Runs with the other tests that set the static reader instance and handlers, so they never
    /// run at the same time.
    /// </summary>
    [Collection("Reader")]
    public class TagTests
    {
        [Fact]
        public async Task BulkReadingRoundListsEveryTagOnceWithTheFieldsItSwitchedOn()
        {
            var reader = TestReader.Connect();
            var wanted = tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_ADDITIONAL_HEARTBEAT | tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_CONFIDENCE_TAGPHASE |
                         tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_FREQUENCY | tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_SINGULATION_INFO |
                         tExtendedResultFlagMask.EXTENDED_RESULT_FLAG_USER_MEM_INFO;
            // RunContinuationsAsynchronously keeps the code after the await from running inline on
            // the library's callback thread when TrySetResult is called.
            var round = new TaskCompletionSource<(tResultFlag, tEPCListEntry[])>(TaskCreationOptions.RunContinuationsAsynchronously);

            // TabBasicReadingViewModel.SyncGetEPCsTask with bulk reading: the extended fields switched on if missing, its own
            // handler on the reader, the bulk command; at the end the old mask and the library's handler are put back
            var old = (await ReaderFunctions.GetExtendedResultFlagTask()).ResultData.ExtendedResultFlag;
            var widen = await ReaderFunctions.SetExtendedResultFlagTask(old | wanted);
            // TrySetResult, not SetResult, so a second callback for the same round does not throw.
            reader.SetResultHandlerSyncBulkGetEPCs((_, flag, _, list) => round.TrySetResult((flag, list)));
            var bulk = reader.SyncBulkGetEPCs(50);
            // A five-second WaitAsync makes a missing callback fail with a TimeoutException
            // instead of hanging the test.
            var (resultFlag, list) = await round.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // Mask and handler are put back before the asserts, so a failed assertion still leaves
            // the reader as it was.
            var restore = await ReaderFunctions.SetExtendedResultFlagTask(old);
            reader.SetResultHandlerSyncBulkGetEPCs(RRU4DotNetEventHandler.ResultHandlerSyncGetEPCs);
            var after = (await ReaderFunctions.GetExtendedResultFlagTask()).ResultData.ExtendedResultFlag;

            // HasFlag is true only if every wanted bit is already set, so this shows the widening
            // really changed the mask.
            Assert.False(old.HasFlag(wanted));
            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (widen.ResultData.ResultFlag, restore.ResultData.ResultFlag));
            Assert.Equal((tReaderErrorCode.SUCCESS, tResultFlag.SUCCESS), (bulk, resultFlag));
            // a row per port byte, EPC and PC bit 0x100; frequency in kHz, shown divided by 1000
            Assert.Equal(5, list.Select(e => (e.ubPort, e.pEPC.ToString(), (e.rguwPC[0] & 0x100) > 0)).Distinct().Count());
            // Five distinct keys over five rows means no tag appeared twice in the round.
            Assert.Equal(5, list.Length);
            // For example, a udwFrequency of 865700 kHz becomes 865.7, which is inside the 840 to
            // 960 range.
            Assert.All(list, e => Assert.InRange(e.udwFrequency / 1000.0, 840.0, 960.0));
            Assert.Equal(old, after);
        }

        [Fact]
        public async Task UserMemoryWrittenToTwoTagsIsReadBackFromEach()
        {
            TestReader.Connect();
            var first = TestReader.Epc(1);
            // Epc(1) is 3000 0000 0000 0000 0000 0001, and Epc(3, 8) is eight words with 0003 at
            // the sixth and eighth positions.
            var third = TestReader.Epc(3, 8);

            var write1 = await ReaderFunctions.SyncWriteDataSpecificTask(first, 0, tTagMemoryBank.MB_USER, 0, new ushort[] { 0x1234, 0x5678 });
            var write3 = await ReaderFunctions.SyncWriteDataSpecificTask(third, 0, tTagMemoryBank.MB_USER, 0, new ushort[] { 0xCAFE, 0xBEEF });
            // Reads two user-memory words from every tag that answers, so each expected value is
            // picked out by comparing the EPC with ==.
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

            // TabTestGen2FunctionsViewModel.LockSpecificTask: the five lock settings ORed, here the EPC bank writeable with the password
            var lockParam = (uint)LockKillPasswordClass.NoChange.Value | (uint)LockAccessPasswordClass.NoChange.Value |
                            (uint)LockEPCMemoryBankClass.WriteablePassword.Value | (uint)LockTIDMemoryBankClass.NoChange.Value | (uint)LockUserMemoryBankClass.NoChange.Value;
            var locked = await ReaderFunctions.SyncLockSpecificTask(fourth, accessPassword, lockParam);
            // Access password 0 must fail once the EPC bank needs the password; word 2 of the EPC
            // bank is the first EPC word, after the CRC and PC words.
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

            // A wrong kill password must be refused before the right one is tried.
            var wrong = await ReaderFunctions.SyncKillSpecificTask(third, 0x11111111, 0);
            var killed = await ReaderFunctions.SyncKillSpecificTask(third, 0x0BADC0DE, 0);
            var inventory = await ReaderFunctions.SyncGetEPCsTask();

            Assert.NotEqual(tTagErrorCode.SUCCESS, wrong.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(tTagErrorCode.SUCCESS, killed.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(4, inventory.ResultData.EPCList.Length);
            Assert.DoesNotContain(inventory.ResultData.EPCList, e => e.pEPC == third);
        }

        [Fact]
        public async Task WrittenEPCReadsAsTyped()
        {
            TestReader.Connect();
            const string typed = "30000000000000000000FFFF";
            // TabTestGen2FunctionsViewModel: the typed EPC is parsed last word first
            var newEPC = new CEPC(typed.HexToUshortList(true).ToArray());

            var write = await ReaderFunctions.SyncWriteEPCSpecificTask(TestReader.Epc(1), 0, newEPC);
            // the tab's tag scan, then a one-word read of the written tag
            var inventory = await ReaderFunctions.SyncGetEPCsTask();
            // One word read from word 2 of the EPC bank gives the first typed word, 0x3000,
            // showing the word order was not reversed on the tag.
            var firstWord = await ReaderFunctions.SyncReadDataSpecificTask(newEPC, 0, tTagMemoryBank.MB_EPC, 2, 1);

            Assert.Equal(tTagErrorCode.SUCCESS, write.ResultData.EPCList.Single().enTagErrorCode);
            // Comparing ToString with the typed text shows that CEPC prints its words in typed
            // order, even though it stores them last word first.
            Assert.Contains(inventory.ResultData.EPCList, e => e.pEPC.ToString() == typed);
            Assert.Equal(new ushort[] { 0x3000 }, firstWord.ResultData.EPCList.Single().rguwData);
        }

        [Fact]
        public async Task TagScanReadsTheRSSIAndPhaseOfOneTag()
        {
            TestReader.Connect();
            var target = tExtendedResultFlagMask.eExtendedResultFlagMask_PhaseInformationMask | tExtendedResultFlagMask.eExtendedResultFlagMask_RSSIMask;

            // TabTagScanViewModel.TagScanTask: phase and RSSI switched on if missing, then one-word EPC reads of the tag
            var flags = (await ReaderFunctions.GetExtendedResultFlagTask()).ResultData.ExtendedResultFlag;
            // The mask is widened only when a bit is missing and, unlike in the bulk test, it is
            // not put back afterwards.
            if (!flags.HasFlag(target)) await ReaderFunctions.SetExtendedResultFlagTask(flags | target);
            var reads = new[] { await ReaderFunctions.SyncReadDataSpecificTask(TestReader.Epc(1), 0, tTagMemoryBank.eTagMemoryBank_EPC, 0, 1),
                                await ReaderFunctions.SyncReadDataSpecificTask(TestReader.Epc(1), 0, tTagMemoryBank.eTagMemoryBank_EPC, 0, 1) };

            // the scan plots ubRSSI and shows the phase (0-1799 for a full turn) as phase / -5 degrees
            Assert.All(reads, r =>
            {
                var entry = r.ResultData.EPCList.Single();
                Assert.Equal(tTagErrorCode.SUCCESS, entry.enTagErrorCode);
                Assert.InRange(entry.ubRSSI, 60, 90);
                // Integer division truncates toward zero: a phase of 900 gives -180, and 1799
                // gives -359, while 0 to 4 give 0, so a phase under 5 fails.
                Assert.InRange(entry.uwTagPhase / -5, -359, -1);
            });
        }
    }
}
