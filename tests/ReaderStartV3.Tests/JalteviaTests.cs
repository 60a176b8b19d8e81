using System;
using System.Text;
using System.Threading.Tasks;
using RRU4DotNet;
using Xunit;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Jaltevia's log, through JalteviaAppTask with the frames its page builds, read as the page
    /// reads it (ASCII text).
    /// </summary>
    [Collection("Reader")]
    public class JalteviaTests
    {
        // the configuration as the page writes it: one trigger per input
        private static byte[] Config(params byte[] inputs) => TestReader.Document("JalteviaAppConfiguration", writer =>
        {
            writer.WriteStartElement("Triggers");
            foreach (var input in inputs)
            {
                writer.WriteStartElement("Trigger");
                writer.WriteElementString("Input", input.ToString());
                writer.WriteElementString("Antenna", "1");
                writer.WriteElementString("InventoryTime", "0");
                writer.WriteElementString("Output1", "1");
                writer.WriteElementString("Output2", "1");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        });

        private static async Task<string> Log()
        {
            var result = await JalteviaAppTask(EnumJalteviaApp.GetLog, null, -1, -1);
            Assert.Equal((tReaderErrorCode.SUCCESS, false, tResultFlag.SUCCESS), (result.ReaderErrorCode, result.Timeout, result.ResultFlag));
            return Encoding.ASCII.GetString(result.ResultData);
        }

        [Fact]
        public async Task JalteviaLogsEachConfigurationItTakesUntilTheLogIsCleared()
        {
            TestReader.Connect();

            var before = await Log();
            var set = await JalteviaAppTask(EnumJalteviaApp.SetConfig, Config(1, 9), -1, -1);
            var lines = (await Log()).Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var clear = await JalteviaAppTask(EnumJalteviaApp.ClearLog, null, -1, -1);
            var after = await Log();

            Assert.Equal("", before);
            Assert.Equal(tResultFlag.SUCCESS, set.ResultFlag);
            Assert.Equal(3, lines.Length);
            Assert.EndsWith("configuration taken: 2 trigger(s)", lines[0]);
            Assert.EndsWith("waits for input 1", lines[1]);
            Assert.EndsWith("the reader has no such input", lines[2]);
            Assert.Equal(tResultFlag.SUCCESS, clear.ResultFlag);
            Assert.Equal("", after);
        }
    }
}
