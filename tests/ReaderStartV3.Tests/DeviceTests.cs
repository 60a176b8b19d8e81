using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Helper;
using RRU4DotNet;
using ReaderStartV3.Classes;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Firmware update, error status, antenna modules, the security module and its keys, and tag
    /// authentication (the SJ5511 OBU in its tab and in a direct mode round).
    /// </summary>
    [Collection("Reader")]
    public class DeviceTests
    {
        [Fact]
        public async Task FirmwareIsPreparedTransmittedInBlocksAndFlashed()
        {
            TestReader.Connect();
            var image = Enumerable.Range(0, 262144 + 600).Select(i => (byte)i).ToArray();
            using var file = new MemoryStream(image);

            // WindowFirmwareUpdateViewModel.FirmwareUpdateAsync: prepare with the length and the file's CRC16 (read in 16 KiB)
            var prepare = await ReaderFunctions.FirmwareUpdatePrepareTask((uint)image.Length, await file.CRC16(16384));
            var steps = new List<(tReaderErrorCode, bool, tResultFlag)> { (prepare.ReaderErrorCode, prepare.Timeout, prepare.ResultData.ResultFlag) };
            // not COM: blocks of 256 KiB, the last one the remainder (the dialog reads them from the file)
            foreach (var block in image.Chunk(262144))
            {
                var sent = await ReaderFunctions.FirmwareUpdateTransmitDataTask(block);
                steps.Add((sent.ReaderErrorCode, sent.Timeout, sent.ResultData.ResultFlag));
            }
            // flash with its 3-minute timeout
            var flash = await ReaderFunctions.FirmwareUpdateFlashTask((int)TimeSpan.FromMinutes(3).TotalMilliseconds);
            steps.Add((flash.ReaderErrorCode, flash.Timeout, flash.ResultData.ResultFlag));

            // each step goes on only with RRU4DotNet_OK, no timeout and RR_RESULTFLAG_SUCCESSFUL
            Assert.All(steps, step => Assert.Equal((tReaderErrorCode.RRU4DotNet_OK, false, tResultFlag.RR_RESULTFLAG_SUCCESSFUL), step));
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

            // TabKRAIViewModel.InitializePortTask: "All" (port 0) initialises every port, then UpdateAllPortAndKRAIAntennasTask reads ports 1 to 4
            var init = await ReaderFunctions.KRAIInitializePortTask((byte)AntennaPortClass.AntennaPortAll.Port);
            var antennas = new List<KRAIAntennaClass>();
            foreach (var port in AntennaPortClass.AntennaPorts1To4)
            {
                // GetKRAIAntennaTask: a module only on an answer without error, built from its ID and antenna count
                var info = await ReaderFunctions.KRAIGetPortInfoTask((byte)port.Value);
                antennas.Add(info.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS && !info.Timeout && info.ResultData.ResultFlag == tResultFlag.RF_OK
                    ? new KRAIAntennaClass(info.ResultData.AntennaID, info.ResultData.AntennaCount) : null);
            }
            // SetLEDOnOffTask on the LED module's port by the 0-based LED index (GetKRAIAntennaLEDConfigTask: LEDClass value i), first and last LED
            var ledModule = antennas.Single(a => a?.LEDable == true);
            var ledPort = (byte)AntennaPortClass.AntennaPorts1To4[antennas.IndexOf(ledModule)].Port;
            var leds = new[] { await ReaderFunctions.KRAISetLEDTask(ledPort, 0, 500), await ReaderFunctions.KRAISetLEDTask(ledPort, (byte)(ledModule.LEDConfig.Count - 1), 500) };

            // the types, and the features GetKRAIAntennaPropertiesTask reads by; port 4 has no module
            Assert.Equal(new KRAIAntennaClass.EnumKRAIType?[] { KRAIAntennaClass.EnumKRAIType.WiRa70, KRAIAntennaClass.EnumKRAIType.SMSH, KRAIAntennaClass.EnumKRAIType.Gen4_ARU, null }, antennas.Select(a => a?.KRAIType));
            Assert.True(antennas[0] is { LEDable: true, Polarizationable: true, LEDConfig.Count: 4 });
            Assert.True(antennas[1] is { Cascadable: true });
            Assert.True(antennas[2] is { Directionable3Way: true });
            Assert.Equal(tResultFlag.RF_OK, init.ResultData.ResultFlag);
            Assert.All(leds, led => Assert.Equal(tResultFlag.RF_OK, led.ResultData.ResultFlag));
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
    }
}
