using System.Linq;
using System.Threading.Tasks;
using RRU4DotNet;
using ReaderFunctionsClass;
using Xunit;

namespace ReaderStartV3.Tests
{
    /// <summary>
    /// Reader settings by their get/set pairs: what is set comes back from the matching get.
    /// </summary>
    [Collection("Reader")]
    public class SettingsTests
    {
        [Fact]
        public async Task PowerIsKeptPerAntennaPort()
        {
            TestReader.Connect();

            await ReaderFunctions.SetERPPowerTask(1, 27);
            await ReaderFunctions.SetERPPowerTask(2, 30);
            var port1 = await ReaderFunctions.GetERPPowerTask(1);
            var port2 = await ReaderFunctions.GetERPPowerTask(2);

            Assert.Equal(27, port1.ResultData.ERPPower);
            Assert.Equal(30, port2.ResultData.ERPPower);
        }

        [Fact]
        public async Task ProfileFromTheProfileListIsSetAndReadBack()
        {
            TestReader.Connect();

            var list = await ReaderFunctions.GetProfileListTask();
            var profile = list.ResultData.ProfileList.Last().ubProfile;
            var set = await ReaderFunctions.SetProfileTask(profile);
            var get = await ReaderFunctions.GetProfileTask();

            Assert.True(list.ResultData.ProfileList.Length > 1);
            Assert.Equal(tResultFlag.SUCCESS, set.ResultData.ResultFlag);
            Assert.Equal(profile, get.ResultData.ProfileNumber);
        }

        [Fact]
        public async Task InitialQAndSessionAndTargetAreReadBack()
        {
            TestReader.Connect();

            await ReaderFunctions.SetInitialQTask(7);
            await ReaderFunctions.SetSelSessionAndTargetTask(1, 2, 1);
            var q = await ReaderFunctions.GetInitialQTask();
            var sessionAndTarget = await ReaderFunctions.GetSelSessionAndTargetTask();

            Assert.Equal(7, q.ResultData.InitialQ);
            Assert.Equal((1, 2, 1), (sessionAndTarget.ResultData.Sel, sessionAndTarget.ResultData.Session, sessionAndTarget.ResultData.Target));
        }

        [Fact]
        public async Task SelectFilterOnTheEPCNarrowsTheInventory()
        {
            TestReader.Connect();

            // Filter 0: assert the tags whose EPC word 7 (bit 112, 16 bits) is 0x0002.
            await ReaderFunctions.SetSelectFilterDataTask(0, tOnOffFlag.OOF_ON, 4, 0, tTagMemoryBank.MB_EPC, 112, 16, new byte[] { 0x00, 0x02 });
            var data = await ReaderFunctions.GetSelectFilterDataTask(0);
            var inventory = await ReaderFunctions.SyncBulkGetEPCsTask(20);
            await ReaderFunctions.SetSelectFilterOnOffTask(0, tOnOffFlag.OOF_OFF);
            var off = await ReaderFunctions.GetSelectFilterOnOffTask(0);

            Assert.Equal(new byte[] { 0x00, 0x02 }, data.ResultData.MaskData);
            Assert.Equal(TestReader.Epc(2), inventory.ResultData.EPCList.Single().pEPC);
            Assert.Equal(tOnOffFlag.OOF_OFF, off.ResultData.OnOffFlag);
        }

        [Fact]
        public async Task QueryXYListIsReadBack()
        {
            TestReader.Connect();
            var list = new[]
            {
                new tQueryXY { ubAction = 1, ubFlxMemBank = 1, udwFlxPointer = 32, ubFlxLength = 8, rgubFlxMask = new byte[] { 0x30 } },
                new tQueryXY { ubAction = 2, ubFlxMemBank = 2, udwFlxPointer = 0, ubFlxLength = 8, rgubFlxMask = new byte[] { 0xE2 } },
            };

            await ReaderFunctions.SetQueryXYTask(list);
            var get = await ReaderFunctions.GetQueryXYTask();

            Assert.Equal(2, get.ResultData.QueryXY.Length);
            Assert.Equal(new byte[] { 0xE2 }, get.ResultData.QueryXY[1].rgubFlxMask);
        }

        [Fact]
        public async Task SwitchedOutputsShowInTheIOData()
        {
            TestReader.Connect();

            await ReaderFunctions.GPIOSetOutputTask(0, 0, ushort.MaxValue);
            await ReaderFunctions.GPIOSetOutputTask(0, 2, ushort.MaxValue);
            var io = await ReaderFunctions.GPIOGetIODataTask(0);

            Assert.Equal(0b101, io.ResultData.LogicOutputs);
        }

        [Fact]
        public async Task ActionListKeepsItsActionsInOrder()
        {
            TestReader.Connect();
            var actions = new[] { new byte[] { 0x10, 0x00, 1 }, new byte[] { 0x11, 0x00, 2, 3 } };

            await ReaderFunctions.GPIOSetActionlistTask(3, actions);
            await ReaderFunctions.GPIOAddActionToActionlistTask(3, new byte[] { 0x12, 0x00 });
            var get = await ReaderFunctions.GPIOGetActionlistTask(3);

            Assert.Equal(new[] { actions[0], actions[1], new byte[] { 0x12, 0x00 } }, get.ResultData.Actions);
        }

        [Fact]
        public async Task ParametersAndLEDFunctionsAreKeptPerConfigId()
        {
            TestReader.Connect();
            // The LED tab keeps each LED's function under TAG_IDLE_LED + LED number.
            var secondLED = (tConfigId)((uint)tConfigId.TAG_IDLE_LED + 1);

            await ReaderFunctions.SetParameterByConfigIDTask(tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q, 9);
            await ReaderFunctions.SetParameterByConfigIDTask(secondLED, 4);
            var q = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q);
            var led = await ReaderFunctions.GetParameterByConfigIDTask(secondLED);

            Assert.Equal(9u, q.ResultData.Value);
            Assert.Equal(4u, led.ResultData.Value);
        }

        [Fact]
        public async Task SavedParameterSetComesBackWhenActivatedAgain()
        {
            TestReader.Connect();

            await ReaderFunctions.SetActiveParameterSetTask(1);
            await ReaderFunctions.SetInitialQTask(3);
            await ReaderFunctions.SaveActiveParameterSetTask();
            await ReaderFunctions.SetActiveParameterSetTask(2);
            var otherQ = await ReaderFunctions.GetInitialQTask();
            await ReaderFunctions.SetActiveParameterSetTask(1);
            var active = await ReaderFunctions.GetActiveParameterSetTask();
            var savedQ = await ReaderFunctions.GetInitialQTask();

            Assert.NotEqual(3, otherQ.ResultData.InitialQ);
            Assert.Equal(1, active.ResultData.ParameterSet);
            Assert.Equal(3, savedQ.ResultData.InitialQ);
        }
    }
}
