using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Firmware update, error status, antenna modules, security module and tag authentication.
    /// </summary>
    [Collection("Reader")]
    public class DeviceTests
    {
        [Fact]
        public async Task FirmwareIsPreparedTransmittedInBlocksAndFlashed()
        {
            TestReader.Connect();
            var image = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();

            var prepare = await ReaderFunctions.FirmwareUpdatePrepareTask((uint)image.Length, 0x1D0F);
            var first = await ReaderFunctions.FirmwareUpdateTransmitDataTask(image[..256]);
            var second = await ReaderFunctions.FirmwareUpdateTransmitDataTask(image[256..]);
            var flash = await ReaderFunctions.FirmwareUpdateFlashTask();
            var status = await ReaderFunctions.GetErrorStatusTask();

            Assert.All(new[] { prepare.ResultData.ResultFlag, first.ResultData.ResultFlag, second.ResultData.ResultFlag, flash.ResultData.ResultFlag },
                flag => Assert.Equal(tResultFlag.SUCCESS, flag));
            Assert.Equal(0u, status.ResultData.ErrorStatus);
        }

        [Fact]
        public async Task ErrorStatusOfAShortImageIsClearedOnRequest()
        {
            TestReader.Connect();

            await ReaderFunctions.FirmwareUpdatePrepareTask(100, 0);
            await ReaderFunctions.FirmwareUpdateTransmitDataTask(new byte[10]);
            await ReaderFunctions.FirmwareUpdateFlashTask();
            var before = await ReaderFunctions.GetErrorStatusTask();
            await ReaderFunctions.ClearErrorStatusTask();
            var after = await ReaderFunctions.GetErrorStatusTask();

            Assert.NotEqual(0u, before.ResultData.ErrorStatus);
            Assert.Equal(0u, after.ResultData.ErrorStatus);
        }

        [Fact]
        public async Task AntennaModuleIsInitialisedAndItsLEDsSwitched()
        {
            TestReader.Connect();

            var info = await ReaderFunctions.KRAIGetPortInfoTask(1);
            var init = await ReaderFunctions.KRAIInitializePortTask(1);
            var leds = new[] { await ReaderFunctions.KRAISetLEDTask(1, 1, 500), await ReaderFunctions.KRAISetLEDTask(1, 4, 500) };
            var version = await ReaderFunctions.KRAIGetSwVersionTask();

            Assert.Equal(4, info.ResultData.AntennaCount);
            Assert.Equal(tResultFlag.SUCCESS, init.ResultData.ResultFlag);
            Assert.All(leds, led => Assert.Equal(tResultFlag.SUCCESS, led.ResultData.ResultFlag));
            Assert.Equal(tResultFlag.SUCCESS, version.ResultData.ResultFlag);
        }

        [Fact]
        public async Task WrappedAESKeyEncryptsLikeTheKeyItself()
        {
            TestReader.Connect();
            var key = RandomNumberGenerator.GetBytes(16);
            byte[] wrapped = null, iv = null;
            var plaintext = RandomNumberGenerator.GetBytes(32);

            Assert.Equal(tResultFlag.SUCCESS, CRRU4.HSMWrapAESKey(tHSMWrappingAlgorithm.UNKNOWN, 5, key, new byte[16], ref wrapped, ref iv));
            var set = await ReaderFunctions.HSMSetAESKeyTask(5, wrapped, iv, tHSMWrappingAlgorithm.UNKNOWN);
            var encrypted = await ReaderFunctions.HSMEncryptTask(5, tAESMode.tAESMode_ECB, plaintext, null, null);
            var decrypted = await ReaderFunctions.HSMDecryptTask(5, tAESMode.tAESMode_ECB, encrypted.ResultData.Ciphertext, null, null);

            using var aes = Aes.Create();
            aes.Key = key;
            Assert.Equal(tResultFlag.SUCCESS, set.ResultData.ResultFlag);
            Assert.Equal(aes.EncryptEcb(plaintext, PaddingMode.None), encrypted.ResultData.Ciphertext);
            Assert.Equal(plaintext, decrypted.ResultData.Plaintext);
        }

        [Fact]
        public async Task TagAnswersTheAuthenticateChallengeWithItsKey()
        {
            TestReader.Connect();
            var challenge = RandomNumberGenerator.GetBytes(10);
            // TAM1: message type 0, key 0, then the 80-bit challenge; the key of tag 1 is all zeros.
            var message = new byte[] { 0x00, 0x00 }.Concat(challenge).ToArray();

            var result = await ReaderFunctions.SyncAuthenticateSpecificTask(TestReader.Epc(1), 0, 0, (ushort)(message.Length * 8), message);

            var entry = result.ResultData.EPCList.Single();
            using var aes = Aes.Create();
            aes.Key = new byte[16];
            var answer = aes.DecryptEcb(entry.stGen2V2Message.rgubMessage, PaddingMode.None);
            Assert.Equal(tTagErrorCode.SUCCESS, entry.enTagErrorCode);
            Assert.Equal(new byte[] { 0x96, 0xC5 }, answer[..2]);
            Assert.Equal(challenge, answer[6..]);
        }
    }
}
