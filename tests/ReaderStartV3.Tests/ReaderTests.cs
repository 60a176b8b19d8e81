/*
 * Each test connects, runs one reader-wide job through ReaderFunctions and checks both the result
 * flags and what a later read returns, so a set is judged by its effect. Tests in the "Reader"
 * collection do not run in parallel with one another, so they never share the reader at the same
 * time.
 */
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The reader-wide jobs: configuration password, licence key, communication standard and
    /// spectral scan.
    /// </summary>
    [Collection("Reader")]
    public class ReaderTests
    {
        [Fact]
        public async Task ConfigPasswordIsChangedAndThenRequired()
        {
            TestReader.Connect();

            // The empty string is passed as the old password. The two entries after it must come
            // in this order, a wrong one first, to show that the new password is then demanded.
            var change = await ReaderFunctions.SetConfigPasswordTask("", "expert");
            var wrong = await ReaderFunctions.EnterConfigPasswordTask("guess");
            var right = await ReaderFunctions.EnterConfigPasswordTask("expert");

            Assert.Equal(tResultFlag.SUCCESS, change.ResultData.ResultFlag);
            Assert.NotEqual(tResultFlag.SUCCESS, wrong.ResultData.ResultFlag);
            Assert.Equal(tResultFlag.SUCCESS, right.ResultData.ResultFlag);
        }

        [Fact]
        public async Task LicenseKeyIsRefusedAndTheLicenceStaysEmpty()
        {
            TestReader.Connect();

            // WindowLicenseViewModel.LoadLicenseFromFileTask sends the file's text as it is
            var set = await ReaderFunctions.SetLicenseKeyTask(licenseKey: "ABCD-EFGH-1234");
            var get = await ReaderFunctions.GetLicenseKeyTask();

            Assert.Equal(tResultFlag.RCP_ERR_WRONG_LICENSE_KEY, set.ResultData.ResultFlag);
            Assert.Equal("", get.ResultData.LicenseKey);
        }

        [Fact]
        public async Task CommunicationStandardChosenAfterConnectIsSavedWithTheParameterSet()
        {
            TestReader.Connect();

            // DoAfterConnectTask asks for a standard only when the reader has none
            var atConnect = await ReaderFunctions.GetCommunicationStandardTask();
            // WindowMainViewModel: the chosen standard (value 4 of CommunicationStandardClass, FCC), then the active set is saved
            var set = await ReaderFunctions.SetCommunicationStandardTask((tCommunicationStandard)4);
            // Set 1 is read to show that the standard stays within its own parameter set. Set 0 is
            // then activated again and must give back the saved 4.
            var save = await ReaderFunctions.SaveActiveParameterSetTask();
            await ReaderFunctions.SetActiveParameterSetTask(1);
            var otherSet = await ReaderFunctions.GetCommunicationStandardTask();
            await ReaderFunctions.SetActiveParameterSetTask(0);
            var savedSet = await ReaderFunctions.GetCommunicationStandardTask();

            // The standard at connect is already a defined one, so the connect prompt would not
            // appear.
            Assert.DoesNotContain(atConnect.ResultData.CommunicationStandard, new[] { tCommunicationStandard.Undefined, tCommunicationStandard.FixSetNotInitialized });
            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (set.ResultData.ResultFlag, save.ResultData.ResultFlag));
            Assert.Equal(atConnect.ResultData.CommunicationStandard, otherSet.ResultData.CommunicationStandard);
            Assert.Equal((tCommunicationStandard)4, savedSet.ResultData.CommunicationStandard);
        }

        [Fact]
        public async Task NoiseIsMeasuredOnEachChosenFrequency()
        {
            TestReader.Connect();

            // TabSpectralScanViewModel.Start: scan mode, the port, then per frequency SetFrequency and GetNoiseValue
            var mode = await ReaderFunctions.SetModeTask(tCommandFunctionMode.fmSpectralScan);
            // Port 1 is chosen once before the loop; only the frequency changes per step.
            var antenna = await ReaderFunctions.SetAntennaTask(1);
            foreach (var frequency in new uint[] { 865700, 866300, 866900 })
            {
                // Each noise reading follows its own SetFrequency, which pairs every level with
                // one frequency.
                var set = await ReaderFunctions.SetFrequencyTask(frequency);
                var noise = await ReaderFunctions.GetNoiseValueTask();

                Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (set.ResultData.ResultFlag, noise.ResultData.ResultFlag));
                // the point the scan shows, in dB
                Assert.InRange(noise.ResultData.NoiseLevel / 100.0, -95.0, -75.0);
            }
            // The mode and port flags are checked only after the loop, so a failing frequency step
            // is reported first.
            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (mode.ResultData.ResultFlag, antenna.ResultData.ResultFlag));
        }
    }
}
