/*
 * Each test pins one rule by steering the reader or its handlers: an unconnected reader, a removed
 * result handler, a slow handler hit by two calls at once, app payloads whose data length differs
 * from the array, and an app reply sent through the inter-process channel.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The rules every reader command rests on: error codes, timeouts, the per-command lock, the
    /// app frames and the routing of app replies.
    /// </summary>
    [Collection("Reader")]
    public class RuleTests
    {
        [Fact]
        public async Task ReaderErrorCodeReturnsAtOnceWithoutWaiting()
        {
            // A fresh CRRU4 is never connected and gets the 5 s timeout. Both calls must fail with
            // an error code, not a timeout, well under 2000 ms, so neither waited for an answer.
            var reader = new CRRU4();
            RRU4DotNetEventHandler.InitializeResultHandler(reader);
            ReaderFunctions.SetReaderInstance(reader);
            ReaderFunctions.SetTimeout(5000);
            var watch = Stopwatch.StartNew();

            var command = await ReaderFunctions.GetModeTask();
            var app = await AccessManagerTask(EnumAccessManager.GetVersion);

            Assert.True(watch.ElapsedMilliseconds < 2000);
            Assert.NotEqual(tReaderErrorCode.SUCCESS, command.ReaderErrorCode);
            Assert.False(command.Timeout);
            Assert.NotEqual(tReaderErrorCode.SUCCESS, app.ReaderErrorCode);
            Assert.False(app.Timeout);
        }

        [Fact]
        public async Task CommandWithoutAnswerEndsInTimeout()
        {
            var reader = TestReader.Connect();
            ReaderFunctions.SetTimeout(200);
            // With no handler for GetInitialQ no answer arrives: the command is sent without error
            // but ends with Timeout true after 200 ms.
            reader.SetResultHandlerGetInitialQ(null);

            var result = await ReaderFunctions.GetInitialQTask();

            Assert.Equal(tReaderErrorCode.SUCCESS, result.ReaderErrorCode);
            Assert.True(result.Timeout);
        }

        [Fact]
        public async Task SameCommandRunsOneAtATime()
        {
            var reader = TestReader.Connect();
            var answers = 0;
            // Each answer takes 150 ms; calls that overlapped would finish together after 150 ms.
            reader.SetResultHandlerGetMode((rru, mode) =>
            {
                Thread.Sleep(150);
                RRU4DotNetEventHandler.DataGetMode.CommandFunctionMode = (tCommandFunctionMode)Interlocked.Increment(ref answers);
                RRU4DotNetEventHandler.EventGetMode.Release();
            });
            var watch = Stopwatch.StartNew();

            // Run one after the other, the calls take at least 2 × 150 = 300 ms; 290 leaves room
            // for timer slack. Results 1 and 2 show that each caller read its own answer from the
            // shared DataGetMode.
            var results = await Task.WhenAll(ReaderFunctions.GetModeTask(), ReaderFunctions.GetModeTask());

            Assert.True(watch.ElapsedMilliseconds >= 290);
            Assert.All(results, r => Assert.False(r.Timeout));
            Assert.Equal(new[] { 1, 2 }, results.Select(r => (int)r.ResultData.CommandFunctionMode).OrderBy(m => m));
        }

        [Fact]
        public async Task AppPayloadIsCutToDataLengthAndDroppedBeyondTheData()
        {
            TestReader.Connect();

            // Data length 4 sends only the first four bytes, so the trailing 9, 9 never reach the
            // reader.
            await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 30, 0, 0, 0, 9, 9 }, 4);
            var cut = await AccessManagerTask(EnumAccessManager.GetLogDelay);
            // Here length 6 exceeds the four bytes given, so the payload is dropped, not padded.
            var dropped = await AccessManagerTask(EnumAccessManager.SetLogDelay, new byte[] { 5, 6, 7, 8 }, 6);
            var kept = await AccessManagerTask(EnumAccessManager.GetLogDelay);

            Assert.Equal(new byte[] { 30, 0, 0, 0 }, cut.ResultData);
            // a set without its 4 bytes is refused
            Assert.NotEqual(tResultFlag.SUCCESS, dropped.ResultFlag);
            // The refused set leaves the first value in place.
            Assert.Equal(new byte[] { 30, 0, 0, 0 }, kept.ResultData);
        }

        [Fact]
        public async Task AppReplyReachesOnlyTheSlotOfItsClientAndCommand()
        {
            var reader = TestReader.Connect();
            byte[] torvozo = null, jaltevia = null;
            using var answered = new SemaphoreSlim(0);
            // Only the TorvozoEthernet handler releases the semaphore. The Jaltevia one just
            // records its data, which must stay null.
            RRU4DotNetEventHandler.TorvozoEthernetGetConfig = (_, _, data) => { torvozo = data; answered.Release(); };
            RRU4DotNetEventHandler.JalteviaAppGetConfig = (_, _, data) => jaltevia = data;
            try
            {
                await TorvozoEthernetTask(EnumTorvozoEthernet.SetConfig, new byte[] { 9, 8, 7 });
                // A raw frame to the TorvozoEthernet client carries command byte GetConfig, then
                // 0. Its reply must reach TorvozoEthernetGetConfig and no other slot.
                reader.KBRPTInterProcComm((ushort)EnumIPCClients.TorvozoEthernet, new byte[] { (byte)EnumTorvozoEthernet.GetConfig, 0 });

                Assert.True(await answered.WaitAsync(2000));
                Assert.Equal(new byte[] { 9, 8, 7 }, torvozo);
                Assert.Null(jaltevia);
            }
            finally
            {
                // The handlers are static, so both are reset even when an assert fails.
                RRU4DotNetEventHandler.TorvozoEthernetGetConfig = null;
                RRU4DotNetEventHandler.JalteviaAppGetConfig = null;
            }
        }
    }
}
