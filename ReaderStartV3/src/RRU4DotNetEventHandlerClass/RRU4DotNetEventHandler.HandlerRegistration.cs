/*
 * Binds a fixed set of static callback methods to an RRU4DotNet.CRRU4 reader, one setter call per
 * result kind. A caller passes a reader to InitializeResultHandler. That method calls the setters
 * one after another, and each static ResultHandler... method named in a call is turned into a
 * delegate for the reader to hold. The handlers are static members of this class, so nothing here
 * is kept per reader, and every reader passed in receives exactly the same callbacks. Most setters
 * take one method. A few take a pair, named ...Sync and ...ASync, and those pairs are the places
 * where argument order matters.
 */
namespace RRU4DotNetEventHandlerClass
{
    internal static partial class RRU4DotNetEventHandler
    {

        /// <summary>
        /// Assign handler methods
        /// </summary>
        public static void InitializeResultHandler(RRU4DotNet.CRRU4 reader)
        {
            // A null reader throws NullReferenceException here, before anything is registered. If
            // any later setter throws, the calls above it have already taken effect and the ones
            // below it never run, so the reader is left with only part of the set. In every
            // two-argument call in this method, the ...Sync method comes first and the ...ASync
            // method second. C# arguments are positional, so that position, not the method name,
            // decides which slot each method fills.
            reader.SetResultHandlerASyncBlockEraseAny(ResultHandlerASyncBlockEraseAnySync, ResultHandlerASyncBlockEraseAnyASync);
            reader.SetResultHandlerASyncGetEPCs(ResultHandlerASyncGetEPCsSync, ResultHandlerASyncGetEPCsASync);
            // Unlike its neighbours, this setter receives a single method with no Sync or ASync
            // suffix. The ASyncStopCommand registration a few lines below is the only other
            // single-method call in this run.
            reader.SetResultHandlerASyncGetTagRate(ResultHandlerASyncGetTagRate);
            reader.SetResultHandlerASyncKillAny(ResultHandlerASyncKillAnySync, ResultHandlerASyncKillAnyASync);
            reader.SetResultHandlerASyncLockAny(ResultHandlerASyncLockAnySync, ResultHandlerASyncLockAnyASync);
            reader.SetResultHandlerASyncReadDataAny(ResultHandlerASyncReadDataAnySync, ResultHandlerASyncReadDataAnyASync);
            reader.SetResultHandlerASyncReadDataUntilEndOfBankAny(ResultHandlerASyncReadDataUntilEndOfBankAnySync, ResultHandlerASyncReadDataUntilEndOfBankAnyASync);
            reader.SetResultHandlerASyncMultiReadDataAny(ResultHandlerASyncMultiReadDataAnySync, ResultHandlerASyncMultiReadDataAnyASync);
            reader.SetResultHandlerASyncReadAndAuthenticateAny(ResultHandlerASyncReadAndAuthenticateAnySync, ResultHandlerASyncReadAndAuthenticateAnyASync);
            reader.SetResultHandlerASyncReadVarAny(ResultHandlerASyncReadVarAnySync, ResultHandlerASyncReadVarAnyASync);
            reader.SetResultHandlerASyncStopCommand(ResultHandlerASyncStopCommand);
            reader.SetResultHandlerASyncWriteDataAny(ResultHandlerASyncWriteDataAnySync, ResultHandlerASyncWriteDataAnyASync);
            reader.SetResultHandlerASyncWriteMaskedDataAny(ResultHandlerASyncWriteMaskedDataAnySync, ResultHandlerASyncWriteMaskedDataAnyASync);
            // From here on, every registration passes one method, except five pairs further down:
            // ASyncGetRawEPCs, ASyncBlockPermalockAny, ASyncAuthenticateAny, ASyncUntraceableAny
            // and ASyncReadBufferAny.
            reader.SetResultHandlerCarrierOnOff(ResultHandlerCarrierOnOff);
            reader.SetResultHandlerReaderCustomCommand(ResultHandlerReaderCustomCommand);
            reader.SetResultHandlerFirmwareUpdateFlash(ResultHandlerFirmwareUpdateFlash);
            reader.SetResultHandlerFirmwareUpdatePrepare(ResultHandlerFirmwareUpdatePrepare);
            reader.SetResultHandlerFirmwareUpdateTransmitData(ResultHandlerFirmwareUpdateTransmitData);
            // Many settings get a getter here and a separate setter further down, such as
            // GetActiveParameterSet with SetActiveParameterSet, or GetInitialQ with SetInitialQ.
            // Each side is its own method, so editing one handler leaves its counterpart
            // unchanged.
            reader.SetResultHandlerGetActiveParameterSet(ResultHandlerGetActiveParameterSet);
            reader.SetResultHandlerGetAntennaList(ResultHandlerGetAntennaList);
            reader.SetResultHandlerGetASyncObservedListParameters(ResultHandlerGetASyncObservedListParameters);
            reader.SetResultHandlerGetCableLossAndAntennaGain(ResultHandlerGetCableLossAndAntennaGain);
            reader.SetResultHandlerGetCommunicationStandardList(ResultHandlerGetCommunicationStandardList);
            reader.SetResultHandlerGetCommunicationStandard(ResultHandlerGetCommunicationStandard);
            reader.SetResultHandlerGetDefaultParameterSet(ResultHandlerGetDefaultParameterSet);
            reader.SetResultHandlerGetErrorStatus(ResultHandlerGetErrorStatus);
            reader.SetResultHandlerClearErrorStatus(ResultHandlerClearErrorStatus);
            reader.SetResultHandlerGetETSIPortChannelList(ResultHandlerGetETSIPortChannelList);
            reader.SetResultHandlerGetExtendedResultFlag(ResultHandlerGetExtendedResultFlag);
            reader.SetResultHandlerGetHwVersion(ResultHandlerGetHwVersion);
            reader.SetResultHandlerGetInitialQ(ResultHandlerGetInitialQ);
            reader.SetResultHandlerGetLicenseKey(ResultHandlerGetLicenseKey);
            reader.SetResultHandlerGetMaxAirCommErrorCount(ResultHandlerGetMaxAirCommErrorCount);
            reader.SetResultHandlerGetMode(ResultHandlerGetMode);
            reader.SetResultHandlerGetNoiseValue(ResultHandlerGetNoiseValue);
            // The setter is spelled ...ByConfigId, but the handler passed to it is
            // ResultHandlerGetParameterByConfigID. C# is case-sensitive, so the handler's spelling
            // must be kept exactly as it is here.
            reader.SetResultHandlerGetParameterByConfigId(ResultHandlerGetParameterByConfigID);
            reader.SetResultHandlerGetPortMultiplexSequenceAndExposureTime(ResultHandlerGetPortMultiplexSequenceAndExposureTime);
            reader.SetResultHandlerGetERPPower(ResultHandlerGetERPPower);
            reader.SetResultHandlerGetProfile(ResultHandlerGetProfile);
            reader.SetResultHandlerGetProfileList(ResultHandlerGetProfileList);
            reader.SetResultHandlerGetSelectFilterData(ResultHandlerGetSelectFilterData);
            reader.SetResultHandlerGetSelectFilterOnOff(ResultHandlerGetSelectFilterOnOff);
            reader.SetResultHandlerGetSelSessionAndTarget(ResultHandlerGetSelSessionAndTarget);
            reader.SetResultHandlerGetSwVersion(ResultHandlerGetSwVersion);
            reader.SetResultHandlerGetSwVersionEx(ResultHandlerGetSwVersionEx);
            reader.SetResultHandlerGetTemperature(ResultHandlerGetTemperature);
            reader.SetResultHandlerGetTime(ResultHandlerGetTime);
            reader.SetResultHandlerGetUptimeInMilliseconds(ResultHandlerGetUptimeInMilliseconds);
            reader.SetResultHandlerGetUptimeInSeconds(ResultHandlerGetUptimeInSeconds);
            reader.SetResultHandlerInternalError(ResultHandlerInternalError);
            reader.SetResultHandlerLoadFactoryDefaults(ResultHandlerLoadFactoryDefaults);
            reader.SetResultHandlerMeasureRxPower(ResultHandlerMeasureRxPower);
            reader.SetResultHandlerMeasureTxPower(ResultHandlerMeasureTxPower);
            reader.SetResultHandlerMeasureVSWR(ResultHandlerMeasureVSWR);
            reader.SetResultHandlerMessage(ResultHandlerMessage);
            reader.SetResultHandlerOpenNoninventoriedTag(ResultHandlerOpenNoninventoriedTag);
            reader.SetResultHandlerOpenNoninventoriedTagAndSJ5511AuthenticateOBU(ResultHandlerOpenNoninventoriedTagAndSJ5511AuthenticateOBU);
            reader.SetResultHandlerOpenSpecificTag(ResultHandlerOpenSpecificTag);
            reader.SetResultHandlerRebootSystem(ResultHandlerRebootSystem);
            reader.SetResultHandlerSaveActiveParameterSet(ResultHandlerSaveActiveParameterSet);
            reader.SetResultHandlerSetActiveParameterSet(ResultHandlerSetActiveParameterSet);
            reader.SetResultHandlerSetAntenna(ResultHandlerSetAntenna);
            reader.SetResultHandlerSetASyncObservedListParameters(ResultHandlerSetASyncObservedListParameters);
            reader.SetResultHandlerSetCableLossAndAntennaGain(ResultHandlerSetCableLossAndAntennaGain);
            reader.SetResultHandlerSetCommunicationStandard(ResultHandlerSetCommunicationStandard);
            reader.SetResultHandlerSetDefaultParameterSet(ResultHandlerSetDefaultParameterSet);
            reader.SetResultHandlerSetETSIPortChannelList(ResultHandlerSetETSIPortChannelList);
            reader.SetResultHandlerSetExtendedResultFlag(ResultHandlerSetExtendedResultFlag);
            reader.SetResultHandlerSetFrequency(ResultHandlerSetFrequency);
            reader.SetResultHandlerSetInitialQ(ResultHandlerSetInitialQ);
            reader.SetResultHandlerSetLicenseKey(ResultHandlerSetLicenseKey);
            reader.SetResultHandlerSetMaxAirCommErrorCount(ResultHandlerSetMaxAirCommErrorCount);
            reader.SetResultHandlerSetMode(ResultHandlerSetMode);
            // This line has the same Id/ID spelling difference as the getter: the setter ends in
            // ConfigId and the handler ends in ConfigID.
            reader.SetResultHandlerSetParameterByConfigId(ResultHandlerSetParameterByConfigID);
            reader.SetResultHandlerSetPortMultiplexSequenceAndExposureTime(ResultHandlerSetPortMultiplexSequenceAndExposureTime);
            reader.SetResultHandlerSetERPPower(ResultHandlerSetERPPower);
            reader.SetResultHandlerSetProfile(ResultHandlerSetProfile);
            reader.SetResultHandlerSetSelectFilterData(ResultHandlerSetSelectFilterData);
            reader.SetResultHandlerSetSelectFilterOnOff(ResultHandlerSetSelectFilterOnOff);
            reader.SetResultHandlerSetSelSessionAndTarget(ResultHandlerSetSelSessionAndTarget);
            reader.SetResultHandlerSetTime(ResultHandlerSetTime);
            // StartInventory has one handler and no Sync/ASync pair, unlike the ASync tag
            // operations registered at the top of the method.
            reader.SetResultHandlerStartInventory(ResultHandlerStartInventory);
            reader.SetResultHandlerSyncBlockEraseAny(ResultHandlerSyncBlockEraseAny);
            reader.SetResultHandlerSyncBlockEraseSpecific(ResultHandlerSyncBlockEraseSpecific);
            // Two setters share one method here: SyncBulkGetEPCs and SyncGetEPCs both receive
            // ResultHandlerSyncGetEPCs. A change to that method affects both kinds of result.
            // Splitting them means giving this line its own handler.
            reader.SetResultHandlerSyncBulkGetEPCs(ResultHandlerSyncGetEPCs);
            reader.SetResultHandlerSyncGetEPCs(ResultHandlerSyncGetEPCs);
            // The setter spells its name RSSILedBar and the handler spells it RSSILEDBar. Both
            // spellings must be kept as they stand.
            reader.SetResultHandlerSyncRSSILedBarSpecific(ResultHandlerSyncRSSILEDBarSpecific);
            reader.SetResultHandlerSyncKillAny(ResultHandlerSyncKillAny);
            reader.SetResultHandlerSyncKillSpecific(ResultHandlerSyncKillSpecific);
            reader.SetResultHandlerSyncLockAny(ResultHandlerSyncLockAny);
            reader.SetResultHandlerSyncLockSpecific(ResultHandlerSyncLockSpecific);
            // The Sync tag operations come in Any and Specific variants, each bound to its own
            // method. ReadData, for example, uses ResultHandlerSyncReadDataAny and
            // ResultHandlerSyncReadDataSpecific. A change meant for both variants has to be made
            // in each method.
            reader.SetResultHandlerSyncReadDataAny(ResultHandlerSyncReadDataAny);
            reader.SetResultHandlerSyncReadAfterWriteAny(ResultHandlerSyncReadAfterWriteAny);
            reader.SetResultHandlerSyncReadDataUntilEndOfBankAny(ResultHandlerSyncReadDataUntilEndOfBankAny);
            reader.SetResultHandlerSyncMultiReadDataAny(ResultHandlerSyncMultiReadDataAny);
            reader.SetResultHandlerSyncReadAndAuthenticateAny(ResultHandlerSyncReadAndAuthenticateAny);
            reader.SetResultHandlerSyncReadVarAny(ResultHandlerSyncReadVarAny);
            reader.SetResultHandlerSyncReadDataSpecific(ResultHandlerSyncReadDataSpecific);
            reader.SetResultHandlerSyncReadAfterWriteSpecific(ResultHandlerSyncReadAfterWriteSpecific);
            reader.SetResultHandlerSyncReadDataUntilEndOfBankSpecific(ResultHandlerSyncReadDataUntilEndOfBankSpecific);
            reader.SetResultHandlerSyncMultiReadDataSpecific(ResultHandlerSyncMultiReadDataSpecific);
            reader.SetResultHandlerSyncReadAndAuthenticateSpecific(ResultHandlerSyncReadAndAuthenticateSpecific);
            reader.SetResultHandlerSyncReadVarSpecific(ResultHandlerSyncReadVarSpecific);
            reader.SetResultHandlerSyncWriteDataAny(ResultHandlerSyncWriteDataAny);
            reader.SetResultHandlerSyncWriteDataSpecific(ResultHandlerSyncWriteDataSpecific);
            // WriteEPCToSingleTag has a handler separate from SyncWriteEPCSpecific, which is
            // registered much further down. The two do not share code through this registration.
            reader.SetResultHandlerSyncWriteEPCToSingleTag(ResultHandlerSyncWriteEPCToSingleTag);
            reader.SetResultHandlerSyncWriteMaskedDataAny(ResultHandlerSyncWriteMaskedDataAny);
            reader.SetResultHandlerSyncWriteMaskedDataSpecific(ResultHandlerSyncWriteMaskedDataSpecific);
            // Each TxGen2Command setter in this run gets its own method, one per command name.
            // TxSJ5511AuthenticateOBU sits inside the run but keeps its own name and its own
            // method.
            reader.SetResultHandlerTxGen2CommandAccess(ResultHandlerTxGen2CommandAccess);
            reader.SetResultHandlerTxGen2CommandACK(ResultHandlerTxGen2CommandACK);
            reader.SetResultHandlerTxGen2CommandBlockErase(ResultHandlerTxGen2CommandBlockErase);
            reader.SetResultHandlerTxGen2CommandBlockWrite(ResultHandlerTxGen2CommandBlockWrite);
            reader.SetResultHandlerTxGen2CommandAuthenticate(ResultHandlerTxGen2CommandAuthenticate);
            reader.SetResultHandlerTxSJ5511AuthenticateOBU(ResultHandlerTxSJ5511AuthenticateOBU);
            reader.SetResultHandlerTxGen2CommandCustomCommand(ResultHandlerTxGen2CommandCustomCommand);
            reader.SetResultHandlerTxGen2CommandKill(ResultHandlerTxGen2CommandKill);
            reader.SetResultHandlerTxGen2CommandLock(ResultHandlerTxGen2CommandLock);
            reader.SetResultHandlerTxGen2CommandNAK(ResultHandlerTxGen2CommandNAK);
            reader.SetResultHandlerTxGen2CommandQuery(ResultHandlerTxGen2CommandQuery);
            reader.SetResultHandlerTxGen2CommandQueryAdjust(ResultHandlerTxGen2CommandQueryAdjust);
            reader.SetResultHandlerTxGen2CommandQueryRep(ResultHandlerTxGen2CommandQueryRep);
            reader.SetResultHandlerTxGen2CommandRead(ResultHandlerTxGen2CommandRead);
            reader.SetResultHandlerTxGen2CommandReqRN(ResultHandlerTxGen2CommandReqRN);
            reader.SetResultHandlerTxGen2CommandSelect(ResultHandlerTxGen2CommandSelect);
            reader.SetResultHandlerTxGen2CommandWrite(ResultHandlerTxGen2CommandWrite);
            // SelectFrequencyAndSwitchCarrierOn has a handler separate from the CarrierOnOff
            // registration near the top, so the two kinds of result reach different methods.
            reader.SetResultHandlerSelectFrequencyAndSwitchCarrierOn(ResultHandlerSelectFrequencyAndSwitchCarrierOn);
            reader.SetResultHandlerGetQueryXY(ResultHandlerGetQueryXY);
            reader.SetResultHandlerSetQueryXY(ResultHandlerSetQueryXY);
            reader.SetResultHandlerActivateBuzzer(ResultHandlerActivateBuzzer);
            // Seven GPIO setters follow, and each is bound to its own handler. GPIOGetActionlist
            // and GPIOSetActionlist use separate methods, as do GPIOAddActionToActionlist and
            // GPIOClearActionlist.
            reader.SetResultHandlerGPIOGetIOData(ResultHandlerGPIOGetIOData);
            reader.SetResultHandlerGPIOSetOutput(ResultHandlerGPIOSetOutput);
            reader.SetResultHandlerGPIOAddActionToActionlist(ResultHandlerGPIOAddActionToActionlist);
            reader.SetResultHandlerGPIOClearActionlist(ResultHandlerGPIOClearActionlist);
            reader.SetResultHandlerGPIOAssignInputToActionlist(ResultHandlerGPIOAssignInputToActionlist);
            reader.SetResultHandlerGPIOGetActionlist(ResultHandlerGPIOGetActionlist);
            reader.SetResultHandlerGPIOSetActionlist(ResultHandlerGPIOSetActionlist);
            reader.SetResultHandlerSetLED(ResultHandlerSetLED);
            // BlockPermalock ends up with four methods: SyncBlockPermalockAny and
            // SyncBlockPermalockSpecific here, then the Sync/ASync pair a few lines below.
            // Authenticate, Untraceable and ReadBuffer follow the same pattern of four methods
            // further down.
            reader.SetResultHandlerSyncBlockPermalockAny(ResultHandlerSyncBlockPermalockAny);
            reader.SetResultHandlerSyncBlockPermalockSpecific(ResultHandlerSyncBlockPermalockSpecific);
            // GetRawEPCs has its own Sync/ASync pair, separate from the ASyncGetEPCs pair at the
            // top of the method.
            reader.SetResultHandlerASyncGetRawEPCs(ResultHandlerASyncGetRawEPCsSync, ResultHandlerASyncGetRawEPCsASync);
            reader.SetResultHandlerASyncBlockPermalockAny(ResultHandlerASyncBlockPermalockAnySync, ResultHandlerASyncBlockPermalockAnyASync);
            // SyncWriteEPCSpecific is registered here, apart from the other Specific write
            // handlers, and it binds a method distinct from ResultHandlerSyncWriteEPCToSingleTag.
            reader.SetResultHandlerSyncWriteEPCSpecific(ResultHandlerSyncWriteEPCSpecific);
            reader.SetResultHandlerGetDeviceSerialNumber(ResultHandlerGetDeviceSerialNumber);
            reader.SetResultHandlerGetDeviceTypeNumber(ResultHandlerGetDeviceTypeNumber);
            // GetLEDMode and SetLEDMode are separate from the SetLED handler registered above.
            // Mode and LED results therefore reach different methods.
            reader.SetResultHandlerGetLEDMode(ResultHandlerGetLEDMode);
            reader.SetResultHandlerSetLEDMode(ResultHandlerSetLEDMode);
            // KBRPTInterProcComm and the four KRAI setters after it each bind their own method.
            // KRAISetLED and KRAIGetSwVersion are distinct from the SetLED and GetSwVersion
            // handlers registered earlier, and do not replace them.
            reader.SetResultHandlerKBRPTInterProcComm(ResultHandlerKBRPTInterProcComm);
            reader.SetResultHandlerKRAIInitializePort(ResultHandlerKRAIInitializePort);
            reader.SetResultHandlerKRAIGetPortInfo(ResultHandlerKRAIGetPortInfo);
            reader.SetResultHandlerKRAISetLED(ResultHandlerKRAISetLED);
            reader.SetResultHandlerKRAIGetSwVersion(ResultHandlerKRAIGetSwVersion);
            // DirectBulkGetEPCs gets its own method. It does not reuse ResultHandlerSyncGetEPCs,
            // which serves the SyncBulkGetEPCs setter.
            reader.SetResultHandlerDirectBulkGetEPCs(ResultHandlerDirectBulkGetEPCs);
            // SetConfigPassword and EnterConfigPassword are registered with separate methods, one
            // each.
            reader.SetResultHandlerSetConfigPassword(ResultHandlerSetConfigPassword);
            reader.SetResultHandlerEnterConfigPassword(ResultHandlerEnterConfigPassword);
            // Authenticate follows the BlockPermalock pattern: a SyncAny method, a SyncSpecific
            // method and an ASync pair, four methods in all. Untraceable and ReadBuffer repeat
            // this in the lines below.
            reader.SetResultHandlerSyncAuthenticateAny(ResultHandlerSyncAuthenticateAny);
            reader.SetResultHandlerSyncAuthenticateSpecific(ResultHandlerSyncAuthenticateSpecific);
            reader.SetResultHandlerASyncAuthenticateAny(ResultHandlerASyncAuthenticateAnySync, ResultHandlerASyncAuthenticateAnyASync);
            reader.SetResultHandlerSyncUntraceableAny(ResultHandlerSyncUntraceableAny);
            reader.SetResultHandlerSyncUntraceableSpecific(ResultHandlerSyncUntraceableSpecific);
            reader.SetResultHandlerASyncUntraceableAny(ResultHandlerASyncUntraceableAnySync, ResultHandlerASyncUntraceableAnyASync);
            reader.SetResultHandlerSyncReadBufferAny(ResultHandlerSyncReadBufferAny);
            reader.SetResultHandlerSyncReadBufferSpecific(ResultHandlerSyncReadBufferSpecific);
            reader.SetResultHandlerASyncReadBufferAny(ResultHandlerASyncReadBufferAnySync, ResultHandlerASyncReadBufferAnyASync);
            // Eight HSM setters follow, each bound to its own method. HSMAuthenticate is separate
            // from the tag-level SyncAuthenticate and ASyncAuthenticate handlers above.
            reader.SetResultHandlerHSMEncrypt(ResultHandlerHSMEncrypt);
            reader.SetResultHandlerHSMDecrypt(ResultHandlerHSMDecrypt);
            reader.SetResultHandlerHSMGetRandomData(ResultHandlerHSMGetRandomData);
            reader.SetResultHandlerHSMGetChallenge(ResultHandlerHSMGetChallenge);
            reader.SetResultHandlerHSMAuthenticate(ResultHandlerHSMAuthenticate);
            reader.SetResultHandlerHSMSetPublicCertificate(ResultHandlerHSMSetPublicCertificate);
            reader.SetResultHandlerHSMSetWrappingKey(ResultHandlerHSMSetWrappingKey);
            reader.SetResultHandlerHSMSetAESKey(ResultHandlerHSMSetAESKey);
            // SJ5511 results are spread across several methods. AuthenticateOBU alone reaches four
            // of them: the Any and Specific handlers here, TxSJ5511AuthenticateOBU, and
            // OpenNoninventoriedTagAndSJ5511AuthenticateOBU.
            reader.SetResultHandlerSyncSJ5511ActivateSecureModeAny(ResultHandlerSyncSJ5511ActivateSecureModeAny);
            reader.SetResultHandlerSyncSJ5511ActivateSecureModeSpecific(ResultHandlerSyncSJ5511ActivateSecureModeSpecific);
            reader.SetResultHandlerSyncSJ5511AuthenticateOBUAny(ResultHandlerSyncSJ5511AuthenticateOBUAny);
            // When this call returns without an exception, every setter in the method has been
            // called once on this reader. The method keeps no record of which readers it has seen,
            // so nothing here stops it from being run again on the same reader.
            reader.SetResultHandlerSyncSJ5511AuthenticateOBUSpecific(ResultHandlerSyncSJ5511AuthenticateOBUSpecific);
        }
    }
}
