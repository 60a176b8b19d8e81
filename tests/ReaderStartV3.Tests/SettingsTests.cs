using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReaderStartV3.Classes;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderHelperClass;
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
        public async Task ExpertSettings1AreWrittenStepByStepAndReadBackAsThePageShowsThem()
        {
            TestReader.Connect();
            var standard = (await ReaderFunctions.GetCommunicationStandardTask()).ResultData.CommunicationStandard;
            var profile = (await ReaderFunctions.GetProfileListTask()).ResultData.ProfileList.Last().ubProfile;

            // TabExpertSettings1ViewModel.SetConfigurationTask: per port the power in quarter dB (0: port not selected), cable
            // loss and antenna gain; the multiplex sequence as port mask bits; cutoff times; standard and profile; the ETSI
            // channels 4 and 13 and the Vietnam channels 1 and 6 (firmware from 3.11.2 on); InitialQ and Sel/Session/Target
            var flags = new List<tResultFlag>();
            for (byte port = 1; port <= 4; port++)
            {
                flags.Add((await ReaderFunctions.SetERPPowerTask(port, port == 2 ? (byte)0 : (byte)(4d * 27.5))).ResultData.ResultFlag);
                flags.Add((await ReaderFunctions.SetCableLossAndAntennaGainTask(port, (byte)(4d * 1.5), (sbyte)(4d * -2.25))).ResultData.ResultFlag);
            }
            var sequence = new[] { AntennaPortClass.AntennaPort3, AntennaPortClass.AntennaPort1 }
                .Select(p => new tPortMultiplexAndExposureTimeListEntry { eAntennaPort = (tAntennaPortMask)(1 << (p.Port - 1)), uwExposureTime = 200 });
            flags.Add((await ReaderFunctions.SetPortMultiplexSequenceAndExposureTimeTask(sequence.ToArray())).ResultData.ResultFlag);
            foreach (var (configID, value) in new[] { (tConfigId.Antenna1_3_Sorting_CutoffTimePort1, 300u), (tConfigId.Antenna1_3_Sorting_CutoffTimePort2, 0u),
                (tConfigId.Antenna1_3_Sorting_CutoffTimePort3, 0u), (tConfigId.Antenna1_3_Sorting_CutoffTimePort4, 0u) })
                flags.Add((await ReaderFunctions.SetParameterByConfigIDTask(configID, value)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetCommunicationStandardTask(standard)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetProfileTask(profile)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetParameterByConfigIDTask(tConfigId.CSP1_ETSI_RegulationChannel, 0x00000008u | 0x00001000u)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetParameterByConfigIDTask(tConfigId.CSP1_Vietnam_RegulationChannel, 0x00000001u | 0x00000020u)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetInitialQTask(7)).ResultData.ResultFlag);
            flags.Add((await ReaderFunctions.SetSelSessionAndTargetTask(1, 2, 1)).ResultData.ResultFlag);
            // saved only when every step succeeded
            Assert.All(flags, flag => Assert.Equal(tResultFlag.SUCCESS, flag));
            Assert.Equal(tResultFlag.SUCCESS, (await ReaderFunctions.SaveActiveParameterSetTask()).ResultData.ResultFlag);

            // GetConfigurationTask: per port selected (power not 0), the powers divided by 4, and from custom command 0x31
            // the max ERP, end-of-cable and port power in quarter dB (0xFF: no limit)
            var ports = new List<(bool, double, double, double)>();
            for (byte port = 1; port <= 4; port++)
            {
                var power = (await ReaderFunctions.GetERPPowerTask(port)).ResultData.ERPPower;
                var cable = (await ReaderFunctions.GetCableLossAndAntennaGainTask(port)).ResultData;
                Assert.Equal(new byte[] { 132, 0xFF, 132 }, (await ReaderFunctions.ReaderCustomCommandTask(0x31, port)).ResultData.Data[2..5]);
                ports.Add((power != 0, (double)power / 4, (double)cable.CableLoss / 4, (double)cable.AntennaGain / 4));
            }
            var steps = (await ReaderFunctions.GetPortMultiplexSequenceAndExposureTimeTask()).ResultData.PortMultiplexAndExposureTimeList
                .Select(e => (e.uwExposureTime, AntennaPortClass.AntennaPorts1To4Off.FirstOrDefault(p => p.Port > 0 && (tAntennaPortMask)(1 << (p.Port - 1)) == e.eAntennaPort)));
            var cutoff = (await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort1)).ResultData.Value;
            var etsi = (await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.CSP1_ETSI_RegulationChannel)).ResultData.Value;
            var vietnam = (await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.CSP1_Vietnam_RegulationChannel)).ResultData.Value;
            var q = (await ReaderFunctions.GetInitialQTask()).ResultData.InitialQ;
            var sessionAndTarget = (await ReaderFunctions.GetSelSessionAndTargetTask()).ResultData;

            Assert.Equal(new[] { (true, 27.5, 1.5, -2.25), (false, 0, 1.5, -2.25), (true, 27.5, 1.5, -2.25), (true, 27.5, 1.5, -2.25) }, ports);
            Assert.Equal(new[] { ((ushort)200, AntennaPortClass.AntennaPort3), ((ushort)200, AntennaPortClass.AntennaPort1) }, steps);
            Assert.Equal(300u, cutoff);
            Assert.Equal(profile, (await ReaderFunctions.GetProfileTask()).ResultData.ProfileNumber);
            // channel n is bit n - 1
            Assert.Equal(new[] { true, false, false, true }, new[] { 0x8u, 0x40u, 0x200u, 0x1000u }.Select(bit => (etsi & bit) != 0));
            Assert.Equal(new[] { true, false, false, false, false, true }, Enumerable.Range(0, 6).Select(bit => (vietnam & 1u << bit) != 0));
            Assert.Equal((7, 1, 2, 1), (q, sessionAndTarget.Sel, sessionAndTarget.Session, sessionAndTarget.Target));
        }

        [Fact]
        public async Task SelectFilterOnTheEPCNarrowsTheInventoryUntilItIsSwitchedOff()
        {
            TestReader.Connect();
            // TabExpertSettings2ViewModel.SetSelectFilterData: filter 0 asserts (target 4, action 0) the tags whose EPC word 7
            // (bit pointer typed in hex, 16 bits) is the typed mask; the page then reads the filter back
            Task<ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterData>> SetFilter(tOnOffFlag onOff) =>
                ReaderFunctions.SetSelectFilterDataTask(0, onOff, 4, 0, tTagMemoryBank.MB_EPC, Convert.ToUInt32("70", 16), 16, "0002".HexToByteList().ToArray());

            var on = await SetFilter(tOnOffFlag.On);
            var data = (await ReaderFunctions.GetSelectFilterDataTask(0)).ResultData;
            // TabTestGen2FunctionsViewModel's tag scan
            var narrowed = await ReaderFunctions.SyncGetEPCsTask();
            var off = await SetFilter(tOnOffFlag.Off);
            var all = await ReaderFunctions.SyncGetEPCsTask();
            // after connect the filters switched on are counted
            var countedOn = (await ReaderFunctions.GetSelectFilterOnOffTask(0)).ResultData.OnOffFlag;

            Assert.Equal((tResultFlag.SUCCESS, tResultFlag.SUCCESS), (on.ResultData.ResultFlag, off.ResultData.ResultFlag));
            Assert.Equal((tOnOffFlag.On, "0002", "70"), (data.OnOffFlag, data.MaskData.ToList().ByteListToHex(), data.BitPointer.ToString("X")));
            Assert.Equal(TestReader.Epc(2), narrowed.ResultData.EPCList.Single().pEPC);
            Assert.Equal(5, all.ResultData.EPCList.Length);
            Assert.Equal(tOnOffFlag.Off, countedOn);
        }

        [Fact]
        public async Task QueryXYListIsReadBack()
        {
            TestReader.Connect();
            // TabGen2V3ViewModel.SetQueryXY: the grid rows in order (action, memory bank, pointer, length, typed mask hex),
            // a new row's SelType 0, FlxComp 0 and AckData 1 (EPC) kept, the mask text turned into bytes by HexToByteList
            var rows = new[] { ((byte)1, (byte)1, 32u, (byte)8, "30"), ((byte)2, (byte)2, 0u, (byte)8, "E2") };
            var list = rows.Select(r => new tQueryXY { ubAction = r.Item1, ubFlxMemBank = r.Item2, udwFlxPointer = r.Item3, ubFlxLength = r.Item4,
                rgubFlxMask = ReaderHelper.HexToByteList(r.Item5).ToArray(), ubAckData = 1 });

            var set = await ReaderFunctions.SetQueryXYTask(list.ToArray());
            // the parameter set is saved only after the reader accepted the list
            Assert.Equal(tResultFlag.RRU_SUCCESS, set.ResultData.ResultFlag);
            var save = await ReaderFunctions.SaveActiveParameterSetTask();
            // GetQueryXYTask: the rows as the grid shows them, the mask as X2 hex text
            var get = await ReaderFunctions.GetQueryXYTask();
            var read = get.ResultData.QueryXY.Select(q => (q.ubAction, q.ubFlxMemBank, q.udwFlxPointer, q.ubFlxLength,
                string.Join(null, q.rgubFlxMask?.Select(c => c.ToString("X2")) ?? Array.Empty<string>())));

            Assert.Equal((tResultFlag.RRU_SUCCESS, tResultFlag.RRU_SUCCESS), (save.ResultData.ResultFlag, get.ResultData.ResultFlag));
            Assert.Equal(rows, read);
        }

        [Fact]
        public async Task SwitchedOutputsShowInTheIOData()
        {
            TestReader.Connect();
            // GlobalReader: outputs 0 to 7 in list order, as many as NumberOfGPOs of the settings INI (4 without it)
            using var settings = new INIParser((await ReaderFunctions.ReaderCustomCommandTask(16161)).ResultData.Data);
            var outputs = Math.Min(settings.ReadInteger("GPIO", "NumberOfGPOs") ?? 4, 8);

            // TabGPIOFunctionsViewModel.SetOutputOn: I/O card 0, the output's number, the typed duration (0xFFFF: stays on)
            var on0 = await ReaderFunctions.GPIOSetOutputTask(0, 0, ushort.MaxValue);
            var on2 = await ReaderFunctions.GPIOSetOutputTask(0, 2, ushort.MaxValue);
            // GPIOGetIODataTask (card 0): list entry i shows high when bit i of PhysicalOutputs is set
            var io = (await ReaderFunctions.GPIOGetIODataTask(0)).ResultData;
            var high = Enumerable.Range(0, outputs).Select(i => (io.PhysicalOutputs & (1 << i)) == (1 << i));

            Assert.Equal((tResultFlag.FLAG_OK, tResultFlag.FLAG_OK, tResultFlag.FLAG_OK), (on0.ResultData.ResultFlag, on2.ResultData.ResultFlag, io.ResultFlag));
            Assert.Equal(new[] { true, false, true, false, false, false, false, false }, high);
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
    }
}
