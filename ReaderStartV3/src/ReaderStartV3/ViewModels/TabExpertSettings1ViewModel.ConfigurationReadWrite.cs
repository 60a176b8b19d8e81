/*
 * Loads the expert settings of the connected reader into this view model and writes them back.
 * GetConfigurationTask queries the reader one awaited call at a time: active parameter set, per
 * port power and cable data, multiplex sequence, cutoff times, standard, profile, regulation
 * channel masks, InitialQ and Sel/Session/Target. For each step it publishes a status message
 * through _eventAggregator and fills the bound properties, turning a failed read into null, zero
 * or off. SetConfigurationTask sends the same values back through ReaderFunctions and routes every
 * result through PublishSetResultTask. It saves the active parameter set only when every write was
 * accepted. Both methods end by setting a glow state, and the write side works on the fields the
 * read fills, so the read is the expected first call.
 */
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Enums;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    public partial class TabExpertSettings1ViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region TabExpertSettings1ViewModel
        #region Public
        /// <summary>
        /// Reads every setting in a fixed order and awaits each reader call before starting the
        /// next, so only one request is outstanding at a time. A failed step never aborts the
        /// method. It publishes an Error status, sets timeoutOrErrorOccurred and leaves its
        /// property at a neutral value, and the following steps still run. A maintainer adding a
        /// step should follow the same pattern, or the glow state at the end will not reflect it.
        /// </summary>
        public async Task GetConfigurationTask()
        {
            // Collects the failures of every counted step and is turned into
            // GetConfigurationGlowState at the very end. A failed KRAIGetPortInfo or custom
            // command read never sets it, so those failures do not change the glow. The nested
            // attenuation read does set it.
            bool timeoutOrErrorOccurred = false;
            // Raised up front, before any await, so the view re-reads MoreThanOneAntenna at the
            // start of each load.
            NotifyOfPropertyChange(nameof(MoreThanOneAntenna));

            #region Get Configuration 

            var taskResultGetActiveParameterSet = await ReaderFunctions.GetActiveParameterSetTask();
            ParameterSetClass currentParameterSet = null;
            // The error code is checked before the timeout. This read has no result flag check, so
            // an OKAY code without a timeout counts as success.
            if (taskResultGetActiveParameterSet.ReaderErrorCode != tReaderErrorCode.OKAY)
            {
                timeoutOrErrorOccurred = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetActiveParameterSet: {TranslateReaderErrorCode.Translate(taskResultGetActiveParameterSet.ReaderErrorCode)}", EnumMessageType.Error));
            }
            else if (taskResultGetActiveParameterSet.Timeout)
            {
                timeoutOrErrorOccurred = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetActiveParameterSet: {Resources.Timeout}", EnumMessageType.Error));
            }
            else
            {
                // Looks up the reported set number among the predefined sets. A number with no
                // matching entry gives null, so no set is shown as selected even though the Info
                // success message is still published.
                currentParameterSet = ParameterSetClass.ParameterSets0To7.FirstOrDefault(paramterSet => paramterSet.Value == taskResultGetActiveParameterSet.ResultData.ParameterSet);
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetActiveParameterSet: {ReaderStartV3.Properties.Resources.Successful}", EnumMessageType.Info));
            }

            // Assigned after the branches, so a failed read clears the previous selection to null
            // instead of leaving the old one in place.
            CurrentParameterSet = currentParameterSet;
            taskResultGetActiveParameterSet = null;

            #endregion

            #region Get Output Power and Configuration
            // These three hold the last successfully read raw values and are shared across loop
            // iterations rather than reset per port. If a read for one port fails, that port is
            // given the values read for the previous port, or 0 for the first port.
            byte globalMaxERPPower = 0;
            sbyte globalAntennaGain = 0;
            ushort globalCableLoss = 0;

            List<TabExpertSettings1PortClass> ports = new List<TabExpertSettings1PortClass>();
            // Indexed by PortNumber - 1, so port 1 uses the first entry and port 4 the last.
            tConfigId[] configIDCableLossAndAntennaGain = new tConfigId[]
            {
                tConfigId.ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port1,
                tConfigId.ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port2,
                tConfigId.ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port3,
                tConfigId.ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port4
            };
            // Ports are numbered from 1. One TabExpertSettings1PortClass is built for each port
            // GlobalReader reports, and all reads inside the loop address the reader by that
            // number.
            for (int i = 1; i <= GlobalReader.NumberOfAntennaPorts; i++)
            {

                               var port = new TabExpertSettings1PortClass((byte)(i))
                {
                    PowerUnit = _powerUnit,
                    RadiationUnit = _radiationUnit,
                };
                {
                    // Asks for the antenna attached to this port. Only full success (error code
                    // OKAY, no timeout, result flag OKAY) fills KRAIAntenna. Any other result
                    // publishes nothing, does not set timeoutOrErrorOccurred, leaves KRAIAntenna
                    // unassigned and skips the attenuation read below.
                    var taskResultGetKriaPortInfo = await ReaderFunctions.KRAIGetPortInfoTask(port.PortNumber);
                    if ((taskResultGetKriaPortInfo.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetKriaPortInfo.Timeout && (taskResultGetKriaPortInfo.ResultData.ResultFlag == tResultFlag.OKAY))
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"KRAIGetPortInfo({port.PortNumber}): {Resources.Successful}", EnumMessageType.Info));
                        port.KRAIAntenna = new KRAIAntennaClass(taskResultGetKriaPortInfo.ResultData.AntennaID, taskResultGetKriaPortInfo.ResultData.AntennaCount);

                        // The jumper cable attenuation is read only for an antenna that reports an
                        // internal attenuation and is cascadable. For all other antennas
                        // KRAIJumperCableAttenuationInternal is not assigned by this method.
                        if (port.KRAIAntenna.AttenuationInternal != null && port.KRAIAntenna.Cascadable == true)
                        {
                            // Picks the config ID for this port from the table, e.g. port 2 reads
                            // ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port2.
                            var taskResultGetAttenuationInternal = await ReaderFunctions.GetParameterByConfigIDTask(configIDCableLossAndAntennaGain[port.PortNumber - 1]);
                            // This is the four-way branch used throughout the file. It tests full
                            // success first, then a refusal (result flag not OKAY), then a
                            // timeout, and last any error code other than OKAY. The result flag is
                            // examined only once the error code is OKAY and no timeout occurred.
                            // Every non-success branch sets timeoutOrErrorOccurred and publishes
                            // one Error status naming the config ID.
                            if ((taskResultGetAttenuationInternal.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetAttenuationInternal.Timeout && (taskResultGetAttenuationInternal.ResultData.ResultFlag == tResultFlag.OKAY))
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDCableLossAndAntennaGain[port.PortNumber - 1]}): {Resources.Successful}", EnumMessageType.Info));
                                // Stored as read. This method applies no unit conversion to it,
                                // unlike the power values that are divided by four below.
                                port.KRAIJumperCableAttenuationInternal = taskResultGetAttenuationInternal.ResultData.Value;
                            }
                            else if ((taskResultGetAttenuationInternal.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetAttenuationInternal.Timeout)
                            {
                                timeoutOrErrorOccurred = true;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDCableLossAndAntennaGain[port.PortNumber - 1]}): {TranslateResultFlag.Translate(taskResultGetAttenuationInternal.ResultData.ResultFlag)}", EnumMessageType.Error));
                            }
                            else if ((taskResultGetAttenuationInternal.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetAttenuationInternal.Timeout)
                            {
                                timeoutOrErrorOccurred = true;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDCableLossAndAntennaGain[port.PortNumber - 1]}): {Resources.Timeout}", EnumMessageType.Error));
                            }
                            else
                            {
                                timeoutOrErrorOccurred = true;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({configIDCableLossAndAntennaGain[port.PortNumber - 1]}): {TranslateReaderErrorCode.Translate(taskResultGetAttenuationInternal.ReaderErrorCode)}", EnumMessageType.Error));
                            }
                            taskResultGetAttenuationInternal = null;
                        }
                    }
                }

                {
                    // Reads the ERP power of this port in the reader's raw unit, which is divided
                    // by four before it reaches the port.
                    var taskResultGetERPPower = await ReaderFunctions.GetERPPowerTask(port.PortNumber);
                    if ((taskResultGetERPPower.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetERPPower.Timeout  && (taskResultGetERPPower.ResultData.ResultFlag == tResultFlag.OKAY))
                    {
                        // Kept in the shared variable rather than on the port; the port receives
                        // it as ERPPowerUI only after the other reads of this iteration.
                        globalMaxERPPower = taskResultGetERPPower.ResultData.ERPPower;
                        // A raw power of 0 means the port is not selected, and any other value
                        // means it is. SetConfigurationTask mirrors this by writing 0 for an
                        // unselected port. On a failed read PortSelected is left unassigned.
                        port.PortSelected = (taskResultGetERPPower.ResultData.ERPPower == 0) ? false : true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetERPPower({port.PortNumber}): {Resources.Successful}", EnumMessageType.Info));
                    }
                    else if ((taskResultGetERPPower.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetERPPower.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetERPPower({port.PortNumber}): {TranslateResultFlag.Translate(taskResultGetERPPower.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                    else if ((taskResultGetERPPower.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetERPPower.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetERPPower({port.PortNumber}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                    else
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetERPPower({port.PortNumber}): {TranslateReaderErrorCode.Translate(taskResultGetERPPower.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }

                {
                    // Cable loss is unsigned and antenna gain signed. Both go into the shared
                    // variables and are divided by four like the ERP power.
                    var taskResultGetCableLossAndAntennaGain = await ReaderFunctions.GetCableLossAndAntennaGainTask(port.PortNumber);
                    if ((taskResultGetCableLossAndAntennaGain.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCableLossAndAntennaGain.Timeout && (taskResultGetCableLossAndAntennaGain.ResultData.ResultFlag == tResultFlag.OKAY))
                    {
                        globalCableLoss = taskResultGetCableLossAndAntennaGain.ResultData.CableLoss;
                        globalAntennaGain = taskResultGetCableLossAndAntennaGain.ResultData.AntennaGain;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCableLossAndAntennaGain({port.PortNumber}): {Resources.Successful}", EnumMessageType.Info));
                    }
                    else if ((taskResultGetCableLossAndAntennaGain.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCableLossAndAntennaGain.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCableLossAndAntennaGain({port.PortNumber}): {TranslateResultFlag.Translate(taskResultGetCableLossAndAntennaGain.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                    else if ((taskResultGetCableLossAndAntennaGain.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCableLossAndAntennaGain.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCableLossAndAntennaGain({port.PortNumber}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                    else
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCableLossAndAntennaGain({port.PortNumber}): {TranslateReaderErrorCode.Translate(taskResultGetCableLossAndAntennaGain.ReaderErrorCode)}", EnumMessageType.Error));
                    }
                }

                {
                    // Sends a custom command with code 0x31 and the port number. Only the result
                    // being non-null, the error code and the timeout are checked. A failure is
                    // neither published nor counted in timeoutOrErrorOccurred.
                    var taksResultReaderCustomCommand = await ReaderFunctions.ReaderCustomCommandTask(0x31, port.PortNumber);
                    if ((taksResultReaderCustomCommand != null) && (taksResultReaderCustomCommand.ReaderErrorCode == tReaderErrorCode.OKAY) && !taksResultReaderCustomCommand.Timeout)
                    {
                        var data = taksResultReaderCustomCommand.ResultData.Data;
                        // The reply must hold at least five bytes because bytes 2, 3 and 4 are
                        // read. A shorter or null reply leaves all three limits unassigned.
                        if (data != null && data.Length > 4)
                        {
                            port.MaxERPPowerInternal = taksResultReaderCustomCommand.ResultData.Data[2];
                            port.MaxEndOfCablePowerInternal = taksResultReaderCustomCommand.ResultData.Data[3];
                            port.MaxPortPowerInternal = taksResultReaderCustomCommand.ResultData.Data[4];
                            // A byte of 0xFF is turned into null, so that limit holds no value.
                            // Any other byte, 0 included, is kept as read. For bytes 2 to 4 of
                            // 0xFF, 0x64, 0xFF only MaxEndOfCablePowerInternal keeps a value,
                            // 0x64.
                            if (port.MaxERPPowerInternal != null && port.MaxERPPowerInternal == 0xFF)
                            {
                                port.MaxERPPowerInternal = null;
                            }

                            if (port.MaxEndOfCablePowerInternal != null && port.MaxEndOfCablePowerInternal == 0xFF)
                            {
                                port.MaxEndOfCablePowerInternal = null;
                            }

                            if (port.MaxPortPowerInternal != null && port.MaxPortPowerInternal == 0xFF)
                            {
                                port.MaxPortPowerInternal = null;
                            }


                        }
                    }
                }

                // Copied after the 0xFF mapping, so the backup holds the same value, null
                // included, that the port has at this point.
                port.MaxEndOfCablePowerInternalBackUp = port.MaxEndOfCablePowerInternal;

                // Raw values are quarter steps: an ERP power of 100 becomes 25.0, a gain of -8
                // becomes -2.0 and a cable loss of 6 becomes 1.5. Casting to double before
                // dividing keeps the fraction that integer division would drop.
                port.ERPPowerUI = (double)globalMaxERPPower / 4;
                port.AntennaGainUI = (double)globalAntennaGain / 4;
                port.CableLossUI = (double)globalCableLoss / 4;
                ports.Add(port);
            }

            // Pads the list with null entries up to four, so the collection has at least four
            // entries. Ports beyond the reported count stay null, and SetConfigurationTask skips
            // null entries.
            while (ports.Count < 4)
            {
                ports.Add(null);
            }

            // The whole collection is replaced in one assignment rather than edited item by item,
            // so every port from the previous load is discarded.
            Ports = new BindableCollection<TabExpertSettings1PortClass>(ports);
            ports = null;
            #endregion

            #region Get PortMultiplex Sequence And Exposure Time
            configIDCableLossAndAntennaGain = null;
            {
                // Reads up to eight multiplex slots. data starts with eight (0, off) pairs, so any
                // slot the reader does not report ends up off with exposure time 0, and after a
                // failed read all eight slots do.
                var taskResultGetPortMultiplexSequenceAndExposureTime = await ReaderFunctions.GetPortMultiplexSequenceAndExposureTimeTask();
                (ushort ExposureTimePort, AntennaPortClass PortMultiplexOption)[] data = new (ushort, AntennaPortClass)[] 
        {
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
            (0, AntennaPortClass.AntennaPortOff),
        };

                // As with the other list reads, only the error code and timeout are checked here.
                // There is no refusal branch, so an OKAY code without a timeout always counts as
                // success.
                if ((taskResultGetPortMultiplexSequenceAndExposureTime.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetPortMultiplexSequenceAndExposureTime.Timeout )
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Guards against a list shorter than eight entries. Entries beyond the
                        // eighth are ignored because the loop stops at data.Length.
                        if (taskResultGetPortMultiplexSequenceAndExposureTime.ResultData.PortMultiplexAndExposureTimeList.Length > i)
                        {
                            // Maps the port mask back to a port. Port n has bit n-1, so a mask of
                            // 4 selects the entry with Port 3. The Port > 0 filter keeps entries
                            // with no real port from matching. A mask that matches no single port,
                            // such as 3 with two bits set, falls back to AntennaPortOff.
                            data[i] = (taskResultGetPortMultiplexSequenceAndExposureTime.ResultData.PortMultiplexAndExposureTimeList[i].uwExposureTime,
                                (AntennaPortClass.AntennaPorts1To4Off.FirstOrDefault(port => port.Port > 0 && (tAntennaPortMask)(1 << (port.Port - 1)) == taskResultGetPortMultiplexSequenceAndExposureTime.ResultData.PortMultiplexAndExposureTimeList[i].eAntennaPort) ?? AntennaPortClass.AntennaPortOff));
                        }
                    }
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetPortMultiplexSequenceAndExposureTime: {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetPortMultiplexSequenceAndExposureTime.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetPortMultiplexSequenceAndExposureTime.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetPortMultiplexSequenceAndExposureTime: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetPortMultiplexSequenceAndExposureTime: {TranslateReaderErrorCode.Translate(taskResultGetPortMultiplexSequenceAndExposureTime.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // Assigned even after a failed read, which resets all eight slots to exposure time
                // 0 and off instead of keeping the previous load's sequence.
                PortMultiplexExposureTime0 = data[0].ExposureTimePort;
                PortMultiplexExposureTime1 = data[1].ExposureTimePort;
                PortMultiplexExposureTime2 = data[2].ExposureTimePort;
                PortMultiplexExposureTime3 = data[3].ExposureTimePort;
                PortMultiplexExposureTime4 = data[4].ExposureTimePort;
                PortMultiplexExposureTime5 = data[5].ExposureTimePort;
                PortMultiplexExposureTime6 = data[6].ExposureTimePort;
                PortMultiplexExposureTime7 = data[7].ExposureTimePort;

                PortMultiplex0 = data[0].PortMultiplexOption;
                PortMultiplex1 = data[1].PortMultiplexOption;
                PortMultiplex2 = data[2].PortMultiplexOption;
                PortMultiplex3 = data[3].PortMultiplexOption;
                PortMultiplex4 = data[4].PortMultiplexOption;
                PortMultiplex5 = data[5].PortMultiplexOption;
                PortMultiplex6 = data[6].PortMultiplexOption;
                PortMultiplex7 = data[7].PortMultiplexOption;
                data = null;
            }
            #endregion

            #region Get Cutoff Time Port
            {
                // Each cutoff time is read with its own config ID and the usual four-way branch.
                // temp stays 0 on any failure, so the property is reset rather than kept from an
                // earlier load.
                var taskResultGetCutoffTimePort1 = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort1);
                ushort temp = 0; 
                if ((taskResultGetCutoffTimePort1.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort1.Timeout && (taskResultGetCutoffTimePort1.ResultData.ResultFlag == tResultFlag.OKAY))
                {
                    // The cast keeps only the low 16 bits of Value in the default unchecked
                    // context. A value above 65535 therefore wraps, e.g. 70000 becomes 4464.
                    temp = (ushort)taskResultGetCutoffTimePort1.ResultData.Value;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort1}): {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetCutoffTimePort1.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort1.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort1}): {TranslateResultFlag.Translate(taskResultGetCutoffTimePort1.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
                else if ((taskResultGetCutoffTimePort1.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCutoffTimePort1.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort1}): {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort1}): {TranslateReaderErrorCode.Translate(taskResultGetCutoffTimePort1.ReaderErrorCode)}", EnumMessageType.Error));
                }
                CutoffTimePort1 = temp;
            }
            
            {
                // Same pattern as port 1. Only the config ID, the messages and the target property
                // differ, so a change to one block needs the same change in the other three.
                var taskResultGetCutoffTimePort2 = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort2);
                ushort temp = 0; 
                if ((taskResultGetCutoffTimePort2.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort2.Timeout && (taskResultGetCutoffTimePort2.ResultData.ResultFlag == tResultFlag.OKAY))
                {
                    temp = (ushort)taskResultGetCutoffTimePort2.ResultData.Value;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort2}): {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetCutoffTimePort2.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort2.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort2}): {TranslateResultFlag.Translate(taskResultGetCutoffTimePort2.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
                else if ((taskResultGetCutoffTimePort2.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCutoffTimePort2.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort2}): {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort2}): {TranslateReaderErrorCode.Translate(taskResultGetCutoffTimePort2.ReaderErrorCode)}", EnumMessageType.Error));
                }
                CutoffTimePort2 = temp;
            }

            {
                // Port 3 block, identical in shape to the ones before it, with temp again starting
                // at 0.
                var taskResultGetCutoffTimePort3 = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort3);
                ushort temp = 0; 
                if ((taskResultGetCutoffTimePort3.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort3.Timeout && (taskResultGetCutoffTimePort3.ResultData.ResultFlag == tResultFlag.OKAY))
                {
                    temp = (ushort)taskResultGetCutoffTimePort3.ResultData.Value;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort3}): {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetCutoffTimePort3.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort3.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort3}): {TranslateResultFlag.Translate(taskResultGetCutoffTimePort3.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
                else if ((taskResultGetCutoffTimePort3.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCutoffTimePort3.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort3}): {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort3}): {TranslateReaderErrorCode.Translate(taskResultGetCutoffTimePort3.ReaderErrorCode)}", EnumMessageType.Error));
                }
                CutoffTimePort3 = temp;
            }

            {
                // Port 4 block, the last of the four cutoff reads.
                var taskResultGetCutoffTimePort4 = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.Antenna1_3_Sorting_CutoffTimePort4);
                ushort temp = 0; 
                if ((taskResultGetCutoffTimePort4.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort4.Timeout && (taskResultGetCutoffTimePort4.ResultData.ResultFlag == tResultFlag.OKAY))
                {
                    temp = (ushort)taskResultGetCutoffTimePort4.ResultData.Value;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort4}): {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetCutoffTimePort4.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCutoffTimePort4.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort4}): {TranslateResultFlag.Translate(taskResultGetCutoffTimePort4.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
                else if ((taskResultGetCutoffTimePort4.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCutoffTimePort4.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort4}): {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.Antenna1_3_Sorting_CutoffTimePort4}): {TranslateReaderErrorCode.Translate(taskResultGetCutoffTimePort4.ReaderErrorCode)}", EnumMessageType.Error));
                }
                CutoffTimePort4 = temp;
            }
            #endregion

            #region Communication Standard

            // The offered standards come from GlobalReader only while it is connected, with
            // CommunicationStandardNone placed first. When not connected the list starts empty,
            // and the reader's value can only appear as a placeholder.
            var communicationStandards = new List<CommunicationStandardClass>();
            if (GlobalReader.IsConnected)
            {
                communicationStandards.Add(CommunicationStandardClass.CommunicationStandardNone);
                communicationStandards.AddRange(GlobalReader.CommunicationStandards);
            }

            CommunicationStandards = new BindableCollection<CommunicationStandardClass>(communicationStandards);

            {
                // Read after CommunicationStandards is built, because the lookup below searches
                // that collection.
                var taskResultGetCommunicationStandard = await ReaderFunctions.GetCommunicationStandardTask();
                CommunicationStandardClass temp = null;

                // No result flag check here: an OKAY error code without a timeout is treated as
                // success.
                if ((taskResultGetCommunicationStandard.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetCommunicationStandard.Timeout)
                {
                    // The reader's value is cast to this class's enum and matched by Value. A
                    // match reuses the listed instance, so the selection refers to an item in the
                    // collection.
                    temp = CommunicationStandards.FirstOrDefault(standard => standard.Value == (CommunicationStandardClass.EnumCommunicationStandard)taskResultGetCommunicationStandard.ResultData.CommunicationStandard);

                    if (temp == null)
                    {
                        // A value missing from the list gets a placeholder labelled with the
                        // Unknown text and the raw byte, e.g. the text followed by (9) for 9. It
                        // is added to the collection so the selection refers to an item the list
                        // contains.
                        temp = new CommunicationStandardClass((CommunicationStandardClass.EnumCommunicationStandard)taskResultGetCommunicationStandard.ResultData.CommunicationStandard, $"{Resources.Unknown} ({(byte)taskResultGetCommunicationStandard.ResultData.CommunicationStandard})", null, null);
                        CommunicationStandards.Add(temp);
                    }

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetCommunicationStandard.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetCommunicationStandard.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetCommunicationStandard: {TranslateReaderErrorCode.Translate(taskResultGetCommunicationStandard.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // null after a failed read, which clears the selection.
                CommunicationStandard = temp;
                taskResultGetCommunicationStandard = null;
                temp = null;
            }
            #endregion

            #region Communication Profile

            // Starts empty. When the list read fails it stays empty and CommunicationProfiles
            // becomes an empty collection.
            List<CommunicationProfileClass> profiles = new List<CommunicationProfileClass>();

            {
                var taskResultGetProfileList = await ReaderFunctions.GetProfileListTask();
                if ((taskResultGetProfileList.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetProfileList.Timeout)
                {
                    // Each reported profile keeps its number and description and is constructed
                    // with true, unlike the placeholder created after GetProfile, which gets
                    // false.
                    profiles.AddRange(taskResultGetProfileList.ResultData.ProfileList.Select(profile => new CommunicationProfileClass(profile.ubProfile, profile.sDescription, true)));
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfileList: {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetProfileList.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetProfileList.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfileList: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfileList: {TranslateReaderErrorCode.Translate(taskResultGetProfileList.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // Must be assigned before GetProfile runs, because its lookup searches
                // CommunicationProfiles.
                CommunicationProfiles = new BindableCollection<CommunicationProfileClass>(profiles);
                profiles = null;
            }
            #endregion

            #region Communication Profile Setting

            {
                // Same lookup-or-placeholder pattern as the communication standard, applied to the
                // profile number.
                var taskResultGetProfile = await ReaderFunctions.GetProfileTask();
                CommunicationProfileClass temp = null;

                if ((taskResultGetProfile.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetProfile.Timeout)
                {
                    // Matches on the profile number. A number the list does not contain, which is
                    // every number after a failed list read, gets a placeholder.
                    temp = CommunicationProfiles.FirstOrDefault(profile => profile.Value == taskResultGetProfile.ResultData.ProfileNumber);

                    if (temp == null)
                    {
                        temp = new CommunicationProfileClass(taskResultGetProfile.ResultData.ProfileNumber, $"{Resources.Unknown} ({taskResultGetProfile.ResultData.ProfileNumber})", false);
                        CommunicationProfiles.Add(temp);
                    }

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfile: {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetProfile.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetProfile.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfile: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetProfile: {TranslateReaderErrorCode.Translate(taskResultGetProfile.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // null after a failed read, clearing the selection.
                CommunicationProfile = temp;
                taskResultGetProfile = null;
                temp = null;
            }
            #endregion

            #region ETSI
            {
                // These stay null rather than false after a failed read, so a failed read is not
                // mistaken for every channel being switched off.
                bool? etsiChannel4Selected = default;
                bool? etsiChannel7Selected = default;
                bool? etsiChannel10Selected = default;
                bool? etsiChannel13Selected = default;

                var taskResultGetParameterByConfigID = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.CSP1_ETSI_RegulationChannel);
                if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetParameterByConfigID.Timeout && (taskResultGetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OKAY))
                {
                    // Channel n sits at bit n-1 of the mask: 0x08 is bit 3 for channel 4, 0x40 bit
                    // 6 for 7, 0x200 bit 9 for 10 and 0x1000 bit 12 for 13. A value of 0x248
                    // selects channels 4, 7 and 10 and leaves 13 unselected; all other bits are
                    // ignored.
                    etsiChannel4Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000008) != 0x00000000);
                    etsiChannel7Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000040) != 0x00000000);
                    etsiChannel10Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000200) != 0x00000000);
                    etsiChannel13Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00001000) != 0x00000000);
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_ETSI_RegulationChannel}): {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetParameterByConfigID.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_ETSI_RegulationChannel}): {TranslateResultFlag.Translate(taskResultGetParameterByConfigID.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
                else if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetParameterByConfigID.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_ETSI_RegulationChannel}): {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_ETSI_RegulationChannel}): {TranslateReaderErrorCode.Translate(taskResultGetParameterByConfigID.ReaderErrorCode)}", EnumMessageType.Error));
                }

                ETSIChannel4Selected = etsiChannel4Selected;
                ETSIChannel7Selected = etsiChannel7Selected;
                ETSIChannel10Selected = etsiChannel10Selected;
                ETSIChannel13Selected = etsiChannel13Selected;

                // The Vietnam mask is read only on firmware 3.11.2 or later. On older firmware the
                // Vietnam properties are not assigned at all and keep whatever they held before.
                if (GlobalReader.FirmwareVersion.GreaterEqual_3_11_2)
                {
                    bool? vnChannel1Selected = default;
                    bool? vnChannel2Selected = default;
                    bool? vnChannel3Selected = default;
                    bool? vnChannel4Selected = default;
                    bool? vnChannel5Selected = default;
                    bool? vnChannel6Selected = default;

                    // Reuses the result variable of the ETSI read for this second config read.
                    taskResultGetParameterByConfigID = await ReaderFunctions.GetParameterByConfigIDTask(tConfigId.CSP1_Vietnam_RegulationChannel);
                    if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetParameterByConfigID.Timeout && (taskResultGetParameterByConfigID.ResultData.ResultFlag == tResultFlag.OKAY))
                    {
                        // Here channel n is bit n-1 counted from bit 0, so a value of 0x15 selects
                        // channels 1, 3 and 5 and leaves 2, 4 and 6 unselected.
                        vnChannel1Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000001) != 0x00000000);
                        vnChannel2Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000002) != 0x00000000);
                        vnChannel3Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000004) != 0x00000000);
                        vnChannel4Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000008) != 0x00000000);
                        vnChannel5Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000010) != 0x00000000);
                        vnChannel6Selected = ((taskResultGetParameterByConfigID.ResultData.Value & 0x00000020) != 0x00000000);
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_Vietnam_RegulationChannel}): {Resources.Successful}", EnumMessageType.Info));
                    }
                    else if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetParameterByConfigID.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_Vietnam_RegulationChannel}): {TranslateResultFlag.Translate(taskResultGetParameterByConfigID.ResultData.ResultFlag)}", EnumMessageType.Error));
                    }
                    else if ((taskResultGetParameterByConfigID.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetParameterByConfigID.Timeout)
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_Vietnam_RegulationChannel}): {Resources.Timeout}", EnumMessageType.Error));
                    }
                    else
                    {
                        timeoutOrErrorOccurred = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetParameterByConfigID({tConfigId.CSP1_Vietnam_RegulationChannel}): {TranslateReaderErrorCode.Translate(taskResultGetParameterByConfigID.ReaderErrorCode)}", EnumMessageType.Error));
                    }

                    VietnamChannel1Selected = vnChannel1Selected;
                    VietnamChannel2Selected = vnChannel2Selected;
                    VietnamChannel3Selected = vnChannel3Selected;
                    VietnamChannel4Selected = vnChannel4Selected;
                    VietnamChannel5Selected = vnChannel5Selected;
                    VietnamChannel6Selected = vnChannel6Selected;
                }
            }
            #endregion

            #region Get InitialQ
            {
                InitialQClass temp = null;

                // The list is rebuilt as a copy of the static InitialQs on each load. A
                // placeholder added below changes only this copy, and the next load starts without
                // it.
                InitialQs = new BindableCollection<InitialQClass>(InitialQClass.InitialQs);

                var taskResultGetInitialQ = await ReaderFunctions.GetInitialQTask();
                if ((taskResultGetInitialQ.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetInitialQ.Timeout)
                {
                    // Matched by casting the raw InitialQ to EnumInitialQ. A value without an
                    // entry gets a placeholder labelled with the raw number.
                    temp = InitialQs.FirstOrDefault(initialQ => initialQ.Value == (EnumInitialQ)taskResultGetInitialQ.ResultData.InitialQ);
                    if (temp == null)
                    {
                        temp = new InitialQClass((EnumInitialQ)taskResultGetInitialQ.ResultData.InitialQ, $"{Resources.Unknown} ({taskResultGetInitialQ.ResultData.InitialQ})");
                        InitialQs?.Add(temp);
                    }
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetInitialQ: {Resources.Successful}", EnumMessageType.Info));
                }

                else if ((taskResultGetInitialQ.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetInitialQ.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetInitialQ: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetInitialQ: {TranslateReaderErrorCode.Translate(taskResultGetInitialQ.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // null after a failed read, clearing the selection.
                InitialQ = temp;
                taskResultGetInitialQ = null;
                temp = null;
            }
            #endregion

            #region Get Sel, Session And Target
            {
                SelectClass tempSel = null;
                SessionClass tempSession = null;
                TargetClass tempTarget = null;

                // Three fresh copies of the static lists, built before the read so the lookups and
                // placeholders below work on this load's lists only.
                Sels = new BindableCollection<SelectClass>(SelectClass.Selects);
                Sessions = new BindableCollection<SessionClass>(SessionClass.Sessions);
                Targets = new BindableCollection<TargetClass>(TargetClass.Targets);

                var taskResultGetSelSessionAndTarget = await ReaderFunctions.GetSelSessionAndTargetTask();
                if ((taskResultGetSelSessionAndTarget.ReaderErrorCode == tReaderErrorCode.OKAY) && !taskResultGetSelSessionAndTarget.Timeout)
                {
                    // Each of the three values is matched and, if unknown, given its own
                    // placeholder, independently of the other two. An unknown Session does not
                    // affect how Sel or Target are resolved.
                    tempSel = Sels.FirstOrDefault(sel => sel.Value == (SelectClass.EnumSelect)taskResultGetSelSessionAndTarget.ResultData.Sel);
                    if (tempSel == null)
                    {
                        tempSel = new SelectClass((SelectClass.EnumSelect)taskResultGetSelSessionAndTarget.ResultData.Sel, $"{Resources.Unknown} ({taskResultGetSelSessionAndTarget.ResultData.Sel})");
                        Sels.Add(tempSel);
                    }

                    tempSession = Sessions.FirstOrDefault(session => session.Value == (SessionClass.EnumSession)taskResultGetSelSessionAndTarget.ResultData.Session);
                    if (tempSession == null)
                    {
                        tempSession = new SessionClass((SessionClass.EnumSession)taskResultGetSelSessionAndTarget.ResultData.Session, $"{Resources.Unknown} ({taskResultGetSelSessionAndTarget.ResultData.Session})");
                        Sessions.Add(tempSession);
                    }

                    tempTarget = Targets.FirstOrDefault(target => target.Value == (TargetClass.EnumTarget)taskResultGetSelSessionAndTarget.ResultData.Target);
                    if (tempTarget == null)
                    {
                        tempTarget = new TargetClass((TargetClass.EnumTarget)taskResultGetSelSessionAndTarget.ResultData.Target, $"{Resources.Unknown} ({taskResultGetSelSessionAndTarget.ResultData.Target})");
                        Targets.Add(tempTarget);
                    }

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSelSessionAndTarget: {Resources.Successful}", EnumMessageType.Info));
                }
                else if ((taskResultGetSelSessionAndTarget.ReaderErrorCode == tReaderErrorCode.OKAY) && taskResultGetSelSessionAndTarget.Timeout)
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSelSessionAndTarget: {Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    timeoutOrErrorOccurred = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"GetSelSessionAndTarget: {TranslateReaderErrorCode.Translate(taskResultGetSelSessionAndTarget.ReaderErrorCode)}", EnumMessageType.Error));
                }

                // All three are null after a failed read, because the temporaries are only filled
                // in the success branch.
                Sel = tempSel;
                Session = tempSession;
                Target = tempTarget;
                taskResultGetSelSessionAndTarget = null;
                tempSel = null;
                tempSession = null;
                tempTarget = null;
            }
            #endregion

            #region

            // OK only when no counted step set the flag. The KRAI port info and custom command
            // reads do not affect it.
            GetConfigurationGlowState = (!timeoutOrErrorOccurred) ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
            #endregion
        }

        /// <summary>
        /// Writes back what GetConfigurationTask reads, in the same order: per port ERP power
        /// (0 for an unselected port), cable loss and antenna gain, the multiplex sequence, the
        /// cutoff times, standard, profile, the ETSI and Vietnam channel masks, InitialQ and
        /// Sel/Session/Target. Each step publishes its own status message and one failed step
        /// never stops the steps after it. Only when every step succeeded is the active parameter
        /// set saved.
        /// </summary>
        public async Task SetConfigurationTask()
        {
            // From here on, results are combined with &=. Because & does not short-circuit, each
            // write runs even after ok has turned false; writing ok = ok && ... instead would skip
            // the remaining writes.
            bool ok = true;

            #region Set Output Power and Configuration
            // Null padding entries from the read are skipped, and a null Ports yields an empty
            // sequence, so no port is written then.
            foreach (var port in Ports?.Where(c => c != null) ?? Enumerable.Empty<TabExpertSettings1PortClass>())
            {
                // Power values go back in quarter steps, truncated like the setters do: 20.75 dBm
                // becomes 83.
                var taskResultSetERPPower = await ReaderFunctions.SetERPPowerTask(port.PortNumber, port.PortSelected ? (byte)(4d * port.ERPPowerUI) : (byte)0);
                // portOk combines only the two writes of this port. It drives that port's
                // PortGlowState and is then folded into ok.
                bool portOk = await PublishSetResultTask($"SetERPPower({port.PortNumber})", taskResultSetERPPower.ReaderErrorCode, taskResultSetERPPower.Timeout, taskResultSetERPPower.ResultData.ResultFlag);

                // Null UI values are written as 0. The casts truncate toward zero: a cable loss of
                // 1.6 gives 6 and a gain of -2.3 gives -9.
                var taskResultSetCableLossAndAntennaGain = await ReaderFunctions.SetCableLossAndAntennaGainTask(port.PortNumber, (byte)(4d * port.CableLossUI.GetValueOrDefault()), (sbyte)(4d * port.AntennaGainUI.GetValueOrDefault()));
                portOk &= await PublishSetResultTask($"SetCableLossAndAntennaGain({port.PortNumber})", taskResultSetCableLossAndAntennaGain.ReaderErrorCode, taskResultSetCableLossAndAntennaGain.Timeout, taskResultSetCableLossAndAntennaGain.ResultData.ResultFlag);

                port.PortGlowState = portOk ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
                ok &= portOk;
            }
            #endregion

            #region Set PortMultiplex Sequence And Exposure Time
            {
                // The sequence ends at the first empty or off slot. Each port goes out as its bit
                // of the antenna port mask, port 3 as ap3.
                var portMultiplexAndExposureTimeList = new List<tPortMultiplexAndExposureTimeListEntry>();
                // Pairs each slot with its exposure time through the backing fields, in slot order
                // 0 to 7, the same order the read filled them.
                foreach (var (portMultiplex, exposureTime) in new[]
                {
                    (_portMultiplex0, _portMultiplexExposureTime0), (_portMultiplex1, _portMultiplexExposureTime1),
                    (_portMultiplex2, _portMultiplexExposureTime2), (_portMultiplex3, _portMultiplexExposureTime3),
                    (_portMultiplex4, _portMultiplexExposureTime4), (_portMultiplex5, _portMultiplexExposureTime5),
                    (_portMultiplex6, _portMultiplexExposureTime6), (_portMultiplex7, _portMultiplexExposureTime7),
                })
                {
                    // Slots after the first empty or off one are dropped even if set. With slots
                    // port 1, port 2, off, port 4, only ports 1 and 2 are sent, and an off first
                    // slot sends an empty array.
                    if (portMultiplex == null || portMultiplex.Port <= 0)
                    {
                        break;
                    }
                    // Port 4 becomes mask 1 << 3 = 8, the inverse of the mapping used when
                    // reading.
                    portMultiplexAndExposureTimeList.Add(new tPortMultiplexAndExposureTimeListEntry { eAntennaPort = (tAntennaPortMask)(1 << (portMultiplex.Port - 1)), uwExposureTime = exposureTime });
                }

                var taskResultSetPortMultiplexSequenceAndExposureTime = await ReaderFunctions.SetPortMultiplexSequenceAndExposureTimeTask(portMultiplexAndExposureTimeList.ToArray());
                ok &= await PublishSetResultTask("SetPortMultiplexSequenceAndExposureTime", taskResultSetPortMultiplexSequenceAndExposureTime.ReaderErrorCode, taskResultSetPortMultiplexSequenceAndExposureTime.Timeout, taskResultSetPortMultiplexSequenceAndExposureTime.ResultData.ResultFlag);
            }
            #endregion

            #region Set Cutoff Time Port
            // Writes the four cutoff times from their backing fields, passed as uint through the
            // private wrapper, each with its own status message.
            foreach (var (configID, cutoffTime) in new[]
            {
                (tConfigId.Antenna1_3_Sorting_CutoffTimePort1, _cutoffTimePort1),
                (tConfigId.Antenna1_3_Sorting_CutoffTimePort2, _cutoffTimePort2),
                (tConfigId.Antenna1_3_Sorting_CutoffTimePort3, _cutoffTimePort3),
                (tConfigId.Antenna1_3_Sorting_CutoffTimePort4, _cutoffTimePort4),
            })
            {
                ok &= await SetParameterByConfigIDTask(configID, cutoffTime);
            }
            #endregion

            #region Communication Standard and Profile
            {
                // The status text includes the standard's enum value, so a failing write names the
                // standard it tried to set.
                var taskResultSetCommunicationStandard = await ReaderFunctions.SetCommunicationStandardTask((tCommunicationStandard)_communicationStandard.Value);
                ok &= await PublishSetResultTask($"SetCommunicationStandard({_communicationStandard.Value})", taskResultSetCommunicationStandard.ReaderErrorCode, taskResultSetCommunicationStandard.Timeout, taskResultSetCommunicationStandard.ResultData.ResultFlag);

                // The profile is written after the standard, in the same order the read side uses.
                var taskResultSetProfile = await ReaderFunctions.SetProfileTask(_communicationProfile.Value);
                ok &= await PublishSetResultTask($"SetProfile({_communicationProfile.Value})", taskResultSetProfile.ReaderErrorCode, taskResultSetProfile.Timeout, taskResultSetProfile.ResultData.ResultFlag);
            }
            #endregion

            #region ETSI and Vietnam
            // A mask is written only when all its check boxes are determined; null stands for a
            // failed read, and writing it as 0 would switch every channel off. The bits are the
            // ones GetConfigurationTask reads.
            if (_etsiChannel4Selected.HasValue && _etsiChannel7Selected.HasValue && _etsiChannel10Selected.HasValue && _etsiChannel13Selected.HasValue)
            {
                // For example, channels 4 and 13 checked with 7 and 10 unchecked give 0x1008, and
                // all four checked give 0x1248.
                uint etsiChannels = (_etsiChannel4Selected.Value ? 0x00000008u : 0u)
                                  | (_etsiChannel7Selected.Value ? 0x00000040u : 0u)
                                  | (_etsiChannel10Selected.Value ? 0x00000200u : 0u)
                                  | (_etsiChannel13Selected.Value ? 0x00001000u : 0u);
                ok &= await SetParameterByConfigIDTask(tConfigId.CSP1_ETSI_RegulationChannel, etsiChannels);
            }

            // Same firmware gate as the read, so on older firmware the Vietnam mask is never
            // written. Channels 1, 2 and 6 checked give 0x23.
            if (GlobalReader.FirmwareVersion.GreaterEqual_3_11_2 &&
                _vietnamChannel1Selected.HasValue && _vietnamChannel2Selected.HasValue && _vietnamChannel3Selected.HasValue &&
                _vietnamChannel4Selected.HasValue && _vietnamChannel5Selected.HasValue && _vietnamChannel6Selected.HasValue)
            {
                uint vietnamChannels = (_vietnamChannel1Selected.Value ? 0x00000001u : 0u)
                                     | (_vietnamChannel2Selected.Value ? 0x00000002u : 0u)
                                     | (_vietnamChannel3Selected.Value ? 0x00000004u : 0u)
                                     | (_vietnamChannel4Selected.Value ? 0x00000008u : 0u)
                                     | (_vietnamChannel5Selected.Value ? 0x00000010u : 0u)
                                     | (_vietnamChannel6Selected.Value ? 0x00000020u : 0u);
                ok &= await SetParameterByConfigIDTask(tConfigId.CSP1_Vietnam_RegulationChannel, vietnamChannels);
            }
            #endregion

            #region Set InitialQ, Sel, Session And Target
            {
                // InitialQ, Sel, Session and Target go out as their enum values cast to byte, the
                // reverse of the casts used when reading. The status text repeats those bytes.
                var taskResultSetInitialQ = await ReaderFunctions.SetInitialQTask((byte)_initialQ.Value);
                ok &= await PublishSetResultTask($"SetInitialQ({(byte)_initialQ.Value})", taskResultSetInitialQ.ReaderErrorCode, taskResultSetInitialQ.Timeout, taskResultSetInitialQ.ResultData.ResultFlag);

                var taskResultSetSelSessionAndTarget = await ReaderFunctions.SetSelSessionAndTargetTask((byte)_sel.Value, (byte)_session.Value, (byte)_target.Value);
                ok &= await PublishSetResultTask($"SetSelSessionAndTarget({(byte)_sel.Value}, {(byte)_session.Value}, {(byte)_target.Value})", taskResultSetSelSessionAndTarget.ReaderErrorCode, taskResultSetSelSessionAndTarget.Timeout, taskResultSetSelSessionAndTarget.ResultData.ResultFlag);
            }
            #endregion

            #region Save Active Parameter Set
            // Saved to the non-volatile memory only after every step was accepted, as the other
            // tabs do after their writes.
            if (ok)
            {
                // ok is known to be true here, so plain assignment lets the save result alone
                // decide the final state.
                var taskResultSaveActiveParameterSet = await ReaderFunctions.SaveActiveParameterSetTask();
                ok = await PublishSetResultTask("SaveActiveParameterSet", taskResultSaveActiveParameterSet.ReaderErrorCode, taskResultSaveActiveParameterSet.Timeout, taskResultSaveActiveParameterSet.ResultData.ResultFlag);
            }
            #endregion

            // Error if any counted write or the save failed. When a write failed the save is
            // skipped, and the state is Error as well.
            SetConfigurationGlowState = ok ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        #endregion

        #region Private
        /// <summary>
        /// Sends one config value and reports the result. The status text holds both the config ID
        /// and the decimal value, e.g. SetParameterByConfigID(CSP1_ETSI_RegulationChannel, 4680)
        /// for 0x1248.
        /// </summary>
        private async Task<bool> SetParameterByConfigIDTask(tConfigId configID, uint value)
        {
            var taskResultSetParameterByConfigID = await ReaderFunctions.SetParameterByConfigIDTask(configID, value);
            return await PublishSetResultTask($"SetParameterByConfigID({configID}, {value})", taskResultSetParameterByConfigID.ReaderErrorCode, taskResultSetParameterByConfigID.Timeout, taskResultSetParameterByConfigID.ResultData.ResultFlag);
        }

        /// <summary>
        /// Publishes the outcome of one write step, checked in the order error code, timeout,
        /// result flag, and tells whether the step succeeded.
        /// </summary>
        private async Task<bool> PublishSetResultTask(string command, tReaderErrorCode readerErrorCode, bool timeout, tResultFlag resultFlag)
        {
            // The checks stop at the first problem, so a call with a bad error code reports only
            // that code even if it also timed out. Each failure publishes one Error status and
            // returns false.
            if (readerErrorCode != tReaderErrorCode.OKAY)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{command}: {TranslateReaderErrorCode.Translate(readerErrorCode)}", EnumMessageType.Error));
                return false;
            }
            if (timeout)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{command}: {Resources.Timeout}", EnumMessageType.Error));
                return false;
            }
            if (resultFlag != tResultFlag.OKAY)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{command}: {TranslateResultFlag.Translate(resultFlag)}", EnumMessageType.Error));
                return false;
            }
            // Only a call that passed all three checks reaches this Info message and returns true.
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{command}: {Resources.Successful}", EnumMessageType.Info));
            return true;
        }
        #endregion
        #endregion
    }
}
