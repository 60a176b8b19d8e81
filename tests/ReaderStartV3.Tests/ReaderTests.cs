using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// The reader-wide jobs: configuration password, licence key, communication standard, time,
    /// spectral scan, direct mode and key provisioning.
    /// </summary>
    [Collection("Reader")]
    public class ReaderTests
    {
        [Fact]
        public async Task ConfigPasswordIsChangedAndThenRequired()
        {
            TestReader.Connect();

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
            var save = await ReaderFunctions.SaveActiveParameterSetTask();
            await ReaderFunctions.SetActiveParameterSetTask(1);
            var otherSet = await ReaderFunctions.GetCommunicationStandardTask();
            await ReaderFunctions.SetActiveParameterSetTask(0);
            var savedSet = await ReaderFunctions.GetCommunicationStandardTask();

            Assert.DoesNotContain(atConnect.ResultData.CommunicationStandard, new[] { tCommunicationStandard.Undefined, tCommunicationStandard.FixSetNotInitialized });
            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (set.ResultData.ResultFlag, save.ResultData.ResultFlag));
            Assert.Equal(atConnect.ResultData.CommunicationStandard, otherSet.ResultData.CommunicationStandard);
            Assert.Equal((tCommunicationStandard)4, savedSet.ResultData.CommunicationStandard);
        }

        [Fact]
        public async Task ReaderTimeIsSet()
        {
            TestReader.Connect();
            var time = (int)new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero).ToUnixTimeSeconds();

            await ReaderFunctions.SetTimeTask(time);
            var get = await ReaderFunctions.GetTimeTask();

            Assert.InRange((long)get.ResultData.Seconds, time, time + 2);
        }

        [Fact]
        public async Task NoiseIsMeasuredOnEachChosenFrequency()
        {
            TestReader.Connect();

            // TabSpectralScanViewModel.Start: scan mode, the port, then per frequency SetFrequency and GetNoiseValue
            var mode = await ReaderFunctions.SetModeTask(tCommandFunctionMode.fmSpectralScan);
            var antenna = await ReaderFunctions.SetAntennaTask(1);
            foreach (var frequency in new uint[] { 865700, 866300, 866900 })
            {
                var set = await ReaderFunctions.SetFrequencyTask(frequency);
                var noise = await ReaderFunctions.GetNoiseValueTask();

                Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (set.ResultData.ResultFlag, noise.ResultData.ResultFlag));
                // the point the scan shows, in dB
                Assert.InRange(noise.ResultData.NoiseLevel / 100.0, -95.0, -75.0);
            }
            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (mode.ResultData.ResultFlag, antenna.ResultData.ResultFlag));
        }

        [Fact]
        public async Task DirectModeRoundOpensEveryTagAndTheOBUAuthenticatesByHandle()
        {
            TestReader.Connect();
            var r96 = RandomNumberGenerator.GetBytes(12);

            // TabDirectModeViewModel: direct mode when the tab opens; AuthenticateOBUTask opens the tags of a round one by one
            // and authenticates each by the handle in its read count
            await ReaderFunctions.SetModeTask(tCommandFunctionMode.CFM_DIRECT_MODE);
            var start = await ReaderFunctions.StartInventoryTask();
            var tags = new List<tEPCListEntry>();
            var answers = new List<tTagErrorCode>();
            var open = await ReaderFunctions.OpenNoninventoriedTagTask(0);
            for (; open.ResultData.ResultFlag == tResultFlag.SUCCESS; open = await ReaderFunctions.OpenNoninventoriedTagTask(0))
                foreach (var tag in open.ResultData.EPCList)
                {
                    answers.Add((await ReaderFunctions.TxSJ5511AuthenticateOBUTask(tag.uwReadCount, false, 0, r96)).ResultData.TagErrorCode);
                    tags.Add(tag);
                }

            Assert.Equal(tResultFlag.SUCCESS, start.ResultData.ResultFlag);
            // the round ends with the last-tag flag
            Assert.Equal(tResultFlag.RCP_ERR_NO_TAG, open.ResultData.ResultFlag);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }.Select(i => TestReader.Epc((ushort)i, i == 3 ? 8 : 6).ToString()), tags.Select(t => t.pEPC.ToString()));
            // only the OBU (tag 5) knows the command
            Assert.Equal(new[] { false, false, false, false, true }, answers.Select(e => e == tTagErrorCode.SUCCESS));
        }

        [Fact]
        public async Task NewWrappingKeyIsNeededForTheNextAESKey()
        {
            TestReader.Connect();
            var newWrappingKey = RandomNumberGenerator.GetBytes(16);
            byte[] wrapped = null, iv = null, aesWrapped = null, aesIv = null, oldAesWrapped = null, oldAesIv = null;
            CRRU4.HSMWrapWrappingKey(tHSMWrappingAlgorithm.UNKNOWN, newWrappingKey, new byte[16], ref wrapped, ref iv);
            CRRU4.HSMWrapAESKey(tHSMWrappingAlgorithm.UNKNOWN, 1, new byte[16], newWrappingKey, ref aesWrapped, ref aesIv);
            CRRU4.HSMWrapAESKey(tHSMWrappingAlgorithm.UNKNOWN, 1, new byte[16], new byte[16], ref oldAesWrapped, ref oldAesIv);

            var changed = await ReaderFunctions.HSMSetWrappingKeyTask(wrapped, iv, tHSMWrappingAlgorithm.UNKNOWN);
            var withOld = await ReaderFunctions.HSMSetAESKeyTask(1, oldAesWrapped, oldAesIv, tHSMWrappingAlgorithm.UNKNOWN);
            var withNew = await ReaderFunctions.HSMSetAESKeyTask(1, aesWrapped, aesIv, tHSMWrappingAlgorithm.UNKNOWN);

            Assert.Equal(tResultFlag.SUCCESS, changed.ResultData.ResultFlag);
            Assert.NotEqual(tResultFlag.SUCCESS, withOld.ResultData.ResultFlag);
            Assert.Equal(tResultFlag.SUCCESS, withNew.ResultData.ResultFlag);
        }
    }
}
