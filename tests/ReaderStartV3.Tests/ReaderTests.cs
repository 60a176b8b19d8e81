using System;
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
        public async Task LicenseKeySetIsReadBack()
        {
            TestReader.Connect();

            await ReaderFunctions.SetLicenseKeyTask("ABCD-EFGH-1234");
            var get = await ReaderFunctions.GetLicenseKeyTask();

            Assert.Equal("ABCD-EFGH-1234", get.ResultData.LicenseKey);
        }

        [Fact]
        public async Task CommunicationStandardFromTheListIsSet()
        {
            TestReader.Connect();

            var list = await ReaderFunctions.GetCommunicationStandardListTask();
            var standard = list.ResultData.CommunicationStandardList.Last();
            await ReaderFunctions.SetCommunicationStandardTask(standard);
            var get = await ReaderFunctions.GetCommunicationStandardTask();

            Assert.Equal(standard, get.ResultData.CommunicationStandard);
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

            foreach (var frequency in new uint[] { 865700, 866300, 866900 })
            {
                var set = await ReaderFunctions.SetFrequencyTask(frequency);
                var noise = await ReaderFunctions.GetNoiseValueTask();

                Assert.Equal(tResultFlag.SUCCESS, set.ResultData.ResultFlag);
                Assert.Equal(tResultFlag.SUCCESS, noise.ResultData.ResultFlag);
                Assert.InRange(noise.ResultData.NoiseLevel, (short)-100, (short)-50);
            }
        }

        [Fact]
        public async Task DirectModeOpensATagAndReadsItsTIDByHandle()
        {
            TestReader.Connect();

            var basic = await ReaderFunctions.OpenSpecificTagTask(TestReader.Epc(1));
            await ReaderFunctions.SetModeTask(tCommandFunctionMode.CFM_DIRECT_MODE);
            var open = await ReaderFunctions.OpenSpecificTagTask(TestReader.Epc(1));
            var read = await ReaderFunctions.TxGen2CommandReadTask(open.ResultData.EPCList.Single().uwReadCount, tTagMemoryBank.MB_TIDorATTRIBUTEFILE, 0, 2);

            Assert.NotEqual(tResultFlag.SUCCESS, basic.ResultData.ResultFlag);
            Assert.Equal(tResultFlag.SUCCESS, open.ResultData.ResultFlag);
            Assert.Equal(new ushort[] { 0xE200, 0x0001 }, read.ResultData.Data);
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
