using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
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
        public async Task ActionListIsWrittenReadBackAndAssignedToAnInputEdge()
        {
            TestReader.Connect();
            // TabGPIOFunctionsViewModel: actions as its XML gives them (command id low byte first, then the parameters),
            // written whole, read back, and assigned to input 1 on the rising edge (255)
            var actions = new[] { new byte[] { 0x01, 0x01, 0x00, 0xE8, 0x03 }, new byte[] { 0x03, 0x01, 0x00, 0x02, 0xF4, 0x01 } };

            var set = await ReaderFunctions.GPIOSetActionlistTask(3, actions);
            var get = await ReaderFunctions.GPIOGetActionlistTask(3);
            var assign = await ReaderFunctions.GPIOAssignInputToActionlistTask(0, 1, 255, 3);

            Assert.Equal(tResultFlag.SUCCESS, set.ResultData.ResultFlag);
            Assert.Equal(actions, get.ResultData.Actions);
            // ActionListActionClass names each action by its command id
            Assert.Equal(new[] { "CMD_SetLED", "CMD_GPIOSetOutput" }, get.ResultData.Actions.Select(a => Enum.GetName(typeof(tCommandId), a[0] | a[1] << 8)));
            Assert.Equal(tResultFlag.SUCCESS, assign.ResultData.ResultFlag);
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
        public async Task ParameterSetIsCopiedIdByIdAndComesBackWhenActivatedAgain()
        {
            TestReader.Connect();
            await ReaderFunctions.SetActiveParameterSetTask(1);
            await ReaderFunctions.SetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort1, 300);
            await ReaderFunctions.SaveActiveParameterSetTask();

            // TabExpertSettings2ViewModel.CopyParameterTask: every tConfigId of the source into a dictionary, then into the target, saved
            var values = new Dictionary<tConfigId, uint>();
            foreach (tConfigId configID in Enum.GetValues(typeof(tConfigId)))
                if (await ReaderFunctions.GetParameterByConfigIDTask(configID) is var get && get.ResultData.ResultFlag == tResultFlag.OK)
                    values.Add(configID, get.ResultData.Value);
            await ReaderFunctions.SetActiveParameterSetTask(2);
            foreach (var (configID, value) in values)
                await ReaderFunctions.SetParameterByConfigIDTask(configID, value);
            await ReaderFunctions.SaveActiveParameterSetTask();
            await ReaderFunctions.SetActiveParameterSetTask(0);
            var other = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort1);
            await ReaderFunctions.SetActiveParameterSetTask(2);
            var active = await ReaderFunctions.GetActiveParameterSetTask();
            var copied = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort1);

            Assert.Equal(0u, other.ResultData.Value);
            Assert.Equal(2, active.ResultData.ParameterSet);
            Assert.Equal(300u, copied.ResultData.Value);
        }

        [Fact]
        public async Task RFIDFactoryDefaultsResetEveryParameterSet()
        {
            TestReader.Connect();
            foreach (byte set in new byte[] { 2, 0 })
            {
                await ReaderFunctions.SetActiveParameterSetTask(set);
                await ReaderFunctions.SetInitialQTask(9);
                await ReaderFunctions.SaveActiveParameterSetTask();
            }

            // WindowMainViewModel.LoadRFIDConfigurationDefaultsAsync
            var load = await ReaderFunctions.LoadFactoryDefaultsAsync(true, 0);
            var activeQ = await ReaderFunctions.GetInitialQTask();
            await ReaderFunctions.SetActiveParameterSetTask(2);
            var otherQ = await ReaderFunctions.GetInitialQTask();

            Assert.Equal(tResultFlag.SUCCESS, load.ResultData.ResultFlag);
            Assert.Equal((4, 4), (activeQ.ResultData.InitialQ, otherQ.ResultData.InitialQ));
        }

        [Fact]
        public void BasicReadingExpertCheckboxesPassTheConfigIdsTheirViewModelHandles()
        {
            var xaml = File.ReadAllText(Path.Combine(Root(), "002_ReaderStartV3/src/ReaderStartV3/Views/TabBasicReadingView.xaml"));

            var ids = Regex.Matches(xaml, @"SetParameterByConfigID\((\d+)\)").Select(m => (tConfigId)uint.Parse(m.Groups[1].Value));

            // TabBasicReadingViewModel.SetParameterByConfigID handles these three; any other id only shows "Unknown"
            Assert.Equal(new[] { tConfigId.CONFIG_SELECTTRANSMITIF_NOFILTER_ON, tConfigId.CONFIG_SELFINTERFERENCECANCELLATIONENABLEINIT, tConfigId.CONFIG_SELFJAMMERCANCELLATIONENABLE }, ids);
        }

        static string Root([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "../.."));
    }
}
