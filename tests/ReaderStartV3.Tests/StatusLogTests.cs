/*
 * Checks that the log folder can change between entries: the NLog global value PathToLogFile is
 * pointed at one temp folder and then another, and each PermaLogStatus entry must land as exactly
 * one CSV line in the file of the folder set when it was logged.
 */
using System.IO;
using System.Linq;
using NLog;
using ReaderStartV3.Log;
using Xunit;

namespace ReaderStartV3.Tests
{
    public class StatusLogTests
    {
        // WindowMainViewModel names the log folder of the moment, then logs each status entry through StaticLogger
        // under "PermaLogStatus"; the program's NLog.config writes them as CSV lines to PermaLogStatus.csv there
        [Fact]
        public void StatusEntriesGoAsCsvLinesToPermaLogStatusInTheLogFolderOfTheMoment()
        {
            string first = Directory.CreateTempSubdirectory().FullName, second = Directory.CreateTempSubdirectory().FullName;
            GlobalDiagnosticsContext.Set("PathToLogFile", first);
            StaticLogger.Log(StaticLogger.EnumLogLevel.Error, "PermaLogStatus", "GetErrorStatus: Timeout; \"1\"");
            GlobalDiagnosticsContext.Set("PathToLogFile", second);
            StaticLogger.Log(StaticLogger.EnumLogLevel.Info, "PermaLogStatus", "Connected");
            StaticLogger.Log(StaticLogger.EnumLogLevel.Info, "ReaderStartV3.Other", "no status entry");
            // Flushing makes sure the file targets have written everything before the files are
            // read back.
            LogManager.Flush();

            string[] Lines(string folder)
            {
                // FileShare.ReadWrite lets the open succeed while the logging target may still
                // hold the file open for writing.
                using var file = new FileStream(Path.Combine(folder, "PermaLogStatus.csv"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // Splitting on \n and trimming \r accepts both line endings, and
                // RemoveEmptyEntries drops the empty piece after the final newline.
                return new StreamReader(file).ReadToEnd().Split('\n', System.StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
            }
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d+;Error;""GetErrorStatus: Timeout; """"1""""""$", Assert.Single(Lines(first)));
            // Assert.Single here also shows that the ReaderStartV3.Other entry did not go into
            // this file.
            Assert.EndsWith(";Info;Connected", Assert.Single(Lines(second)));
        }
    }
}
