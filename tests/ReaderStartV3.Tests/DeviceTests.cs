using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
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
        public async Task AntennaModulesAreFoundPerPortAndTheirLEDsSwitchedByIndex()
        {
            TestReader.Connect();

            // TabKRAIViewModel: port info of ports 1 to 4, "All" (port 0) initialises every port, LEDs by 0-based index
            var infos = new List<(int Type, tResultFlag Flag)>();
            for (byte port = 1; port <= 4; port++)
            {
                var info = await ReaderFunctions.KRAIGetPortInfoTask(port);
                infos.Add((info.ResultData.AntennaID >> 6, info.ResultData.ResultFlag));
            }
            var init = await ReaderFunctions.KRAIInitializePortTask(0);
            var leds = new[] { await ReaderFunctions.KRAISetLEDTask(1, 0, 500), await ReaderFunctions.KRAISetLEDTask(1, 3, 500) };

            // KRAIAntennaClass: type = ID bits 15-6; (10 << 6) | 0 has LEDs and polarisation, (10 << 6) | 1 is cascadable, (11 << 6) | 5 has a 3-way direction
            Assert.Equal(new[] { ((10 << 6) | 0, tResultFlag.SUCCESS), ((10 << 6) | 1, tResultFlag.SUCCESS), ((11 << 6) | 5, tResultFlag.SUCCESS), (0, tResultFlag.RCP_ERR_NO_ANT) }, infos);
            Assert.Equal(tResultFlag.SUCCESS, init.ResultData.ResultFlag);
            Assert.All(leds, led => Assert.Equal(tResultFlag.SUCCESS, led.ResultData.ResultFlag));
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

        [Fact]
        public async Task EPCBankReadToItsEndIsShortEnoughForKeyDiversification()
        {
            TestReader.Connect();
            var epc = TestReader.Epc(3, 8);

            // TabAuthenticateViewModel.GetEPCAsDiversificationData: the words from word 0 to the end of the EPC bank as hex
            var read = await ReaderFunctions.SyncReadDataUntilEndOfBankSpecificTask(epc, 0, tTagMemoryBank.MB_EPC, 0, 255);
            var text = string.Join(null, read.ResultData.EPCList.Single().rguwData.Select(c => c.ToString("X4")));

            // CRC, PC of an 8-word EPC, the EPC; TabHSMViewModel takes fewer than 62 hex digits
            Assert.Equal("4000" + epc.ToString(), text[4..]);
            Assert.InRange(text.Length, 1, 61);
        }

        [Fact]
        public async Task OBUAnswersTheChallengeWithItsKeyWhichSecureModeThenHides()
        {
            TestReader.Connect();
            var obu = TestReader.Epc(5);
            var r96 = RandomNumberGenerator.GetBytes(12);

            // TabSJ5511ViewModel: GetKey (8 reserved words), AuthenticateOBU, ActivateKey
            var key = await ReaderFunctions.SyncReadDataSpecificTask(obu, 0, tTagMemoryBank.RESERVED, 0, 8);
            var authenticate = await ReaderFunctions.SyncSJ5511AuthenticateOBUSpecificTask(obu, 0, false, 0, r96);
            var secure = await ReaderFunctions.SyncSJ5511ActivateSecureModeSpecificTask(obu, 0, 0);
            var keyInSecureMode = await ReaderFunctions.SyncReadDataSpecificTask(obu, 0, tTagMemoryBank.RESERVED, 0, 8);

            // decrypted with the key: R96A, RN16A, RFU24, OBUID40, DATA64, R96B, RN16B
            using var aes = Aes.Create();
            aes.Key = key.ResultData.EPCList.Single().rguwData.SelectMany(w => new[] { (byte)(w >> 8), (byte)w }).ToArray();
            var clear = aes.DecryptEcb(authenticate.ResultData.EPCList.Single().pstSJ5511Data.rgubCiphertext, PaddingMode.None);
            Assert.Equal(r96, clear[..6].Concat(clear[24..30]));
            Assert.Equal("OBU05", Encoding.ASCII.GetString(clear[11..16]));
            Assert.Equal(tTagErrorCode.SUCCESS, secure.ResultData.EPCList.Single().enTagErrorCode);
            Assert.Equal(tTagErrorCode.RCP_TAG_ERC_MEMORY_LOCKED, keyInSecureMode.ResultData.EPCList.Single().enTagErrorCode);
        }
    }
}
