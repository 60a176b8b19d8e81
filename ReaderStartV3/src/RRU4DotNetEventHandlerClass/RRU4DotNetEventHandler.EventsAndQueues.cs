/*
 * Holds the shared signalling and hand-off state for the static RRU4DotNetEventHandler class: a
 * large set of semaphores, a few payload types that bundle a CRRU4 with result data, a delegate
 * signature, and FIFO queues of those payloads. Every semaphore starts at zero, so a thread that
 * waits on one blocks until other code releases it. The queues are BlockingCollection instances
 * built with the default constructor. That makes them unbounded queues backed by ConcurrentQueue:
 * Add never waits for space, items come out in the order they were added, and Take blocks while
 * the queue is empty. Semaphores and queues are separate objects. A semaphore's count says nothing
 * about how many items a queue holds, so any code that pairs a signal with a queued item must keep
 * that pairing itself.
 */
using System;
using System.Collections.Concurrent;
using RRU4DotNet;

namespace RRU4DotNetEventHandlerClass
{
    static partial class RRU4DotNetEventHandler
    {
        /// <summary>
        /// Each semaphore here is created with a count of zero and no stated maximum, so its limit
        /// is int.MaxValue. A Wait with no timeout blocks until some Release is made; the Wait(int)
        /// and Wait(TimeSpan) overloads return false on timeout instead. Releases made before
        /// anyone waits are not lost but add up. For example, two Release calls followed by three
        /// Waits let two waits through and leave the third blocked. Because the fields are static
        /// readonly, one object serves the whole process, and the reference cannot be replaced to
        /// reset a count.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventASyncBlockEraseAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncBlockEraseAnySync = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// The Sync and ASync variants of one operation are distinct objects. A Release on
        /// EventASyncGetEPCsSync never wakes a thread waiting on EventASyncGetEPCsASync, and the
        /// reverse holds too. Waiter and releaser must therefore use exactly the same field, or the
        /// waiter blocks indefinitely.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventASyncGetEPCsASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncGetEPCsSync = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// No semaphore records which CRRU4 caused a Release. If several reader objects share this
        /// static class, a waiter woken here cannot tell from the semaphore alone which reader
        /// produced the signal. The payload classes below carry an RRU field so that queued data
        /// can be matched to its reader.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventASyncGetTagRate = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncKillAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncKillAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncLockAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncLockAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadDataAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadDataAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadDataUntilEndOfBankAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadDataUntilEndOfBankAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncMultiReadDataAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncMultiReadDataAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadAndAuthenticateAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadAndAuthenticateAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadVarAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadVarAnySync = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Like the others, this starts unsignalled. A Release made while no one is waiting stays
        /// counted and will satisfy the next Wait, even a Wait made much later for a different
        /// request.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventASyncStopCommand = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncWriteDataAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncWriteDataAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncWriteMaskedDataAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncWriteMaskedDataAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventCarrierOnOff = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventCustomCommand = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventFirmwareUpdateFlash = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventFirmwareUpdatePrepare = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventFirmwareUpdateTransmitData = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetActiveParameterSet = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetAntennaList = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetASyncObservedListParameters = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetCableLossAndAntennaGain = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetCommunicationStandardList = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetCommunicationStandard = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetDefaultParameterSet = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetErrorStatus = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Get and Clear of the same kind use separate semaphores, so waiting on one for a reply to
        /// the other never returns. Extra Releases on either one carry over to later Waits.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventClearErrorStatus = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetETSIPortChannelList = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetExtendedResultFlag = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetHwVersion = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetInitialQ = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetLicenseKey = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetMaxAirCommErrorCount = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetMode = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetNoiseValue = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetParameterByConfigID = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetPortMultiplexSequenceAndExposureTime = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetERPPower = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetProfile = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetProfileList = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetSelectFilterData = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetSelectFilterOnOff = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetSelSessionAndTarget = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetSwVersion = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetSwVersionEx = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetTemperature = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetTime = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetUptimeInMilliseconds = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetUptimeInSeconds = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Pairs by name with ListInternalError further down. Releasing this semaphore does not
        /// enqueue anything, and adding to the queue does not release it, so a consumer that waits
        /// here and then calls Take on the queue can still block if the two got out of step.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventInternalError = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventLoadFactoryDefaults = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventMeasureRxPower = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventMeasureTxPower = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventMeasureVSWR = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Pairs by name with ListReaderMessage. As with the internal-error pair, signal count and
        /// queue length are kept independently, and only the code that uses them keeps them in
        /// step.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventMessage = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventOpenNoninventoriedTag = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventOpenNoninventoriedTagAndSJ5511AuthenticateOBU = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventOpenSpecificTag = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventRebootSystem = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSaveActiveParameterSet = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetActiveParameterSet = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetAntenna = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetASyncObservedListParameters = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetCableLossAndAntennaGain = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetCommunicationStandard = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetDefaultParameterSet = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetETSIPortChannelList = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetExtendedResultFlag = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetFrequency = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetInitialQ = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetLicenseKey = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetMaxAirCommErrorCount = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetMode = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetParameterByConfigID = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetPortMultiplexSequenceAndExposureTime = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetERPPower = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetProfile = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetSelectFilterData = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetSelectFilterOnOff = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetSelSessionAndTarget = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetTime = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Release(n) adds n to the count at once. Releasing past int.MaxValue throws
        /// SemaphoreFullException, which is the only upper bound these zero-initialised semaphores
        /// have.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventStartInventory = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// The Any and Specific variants of each synchronous operation are separate semaphores.
        /// Code that releases the Any one does not unblock a waiter on the Specific one, so each
        /// caller must wait on the field matching the operation it started.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventSyncBlockEraseAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncBlockEraseSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncGetEPCs = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncRSSILEDBarSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncKillAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncKillSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncLockAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncLockSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadDataAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadAfterWriteAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadDataUntilEndOfBankAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncMultiReadDataAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadAndAuthenticateAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadVarAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadDataSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadAfterWriteSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadDataUntilEndOfBankSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncMultiReadDataSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadAndAuthenticateSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadVarSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteDataAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteDataSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteEPCToSingleTag = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteMaskedDataAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteMaskedDataSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncAuthenticateAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncAuthenticateSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncAuthenticateAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncAuthenticateAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncUntraceableAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncUntraceableSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncUntraceableAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncUntraceableAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadBufferAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncReadBufferSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadBufferAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncReadBufferAnyASync = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// The transmit-side semaphores follow the same zero-start rule. A thread that waits on one
        /// with no timeout stays blocked if the matching Release is never issued, for instance
        /// because an exception skipped the releasing code.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandAccess = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandACK = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandBlockErase = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandBlockWrite = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandAuthenticate = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxSJ5511AuthenticateOBU = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandCustomCommand = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandKill = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandLock = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandNAK = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandQuery = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandQueryAdjust = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandQueryRep = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandRead = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandReqRN = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandSelect = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventTxGen2CommandWrite = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Each field is readonly only in its reference; the semaphore's count itself changes with
        /// every Wait and Release from any thread. That is safe to do concurrently because
        /// SemaphoreSlim is thread-safe for these calls.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventSelectFrequencyAndSwitchCarrierOn = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetQueryXY = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetQueryXY = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventActivateBuzzer = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// The GPIO operations each get their own semaphore, so several can be outstanding at once
        /// without one reply waking the waiter of another.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventGPIOGetIOData = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOSetOutput = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOAddActionToActionlist = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOClearActionlist = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOAssignInputToActionlist = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOGetActionlist = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGPIOSetActionlist = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetLED = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncBlockPermalockAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncBlockPermalockSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncGetRawEPCsASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncGetRawEPCsSync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncBlockPermalockAnyASync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventASyncBlockPermalockAnySync = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncWriteEPCSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetDeviceSerialNumber = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetDeviceTypeNumber = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventGetLEDMode = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetLEDMode = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// These two semaphores match ListKBRPTInterProcCommDefault and
        /// ListKBRPTInterProcCommRRU4Configurator, which both carry ClassKBRPTInterProcComm items.
        /// Keeping separate queues and signals stops a consumer of one channel from taking items
        /// meant for the other, since the item type alone cannot tell them apart.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventKBRPTInterProcCommDefault = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventKBRPTInterProcCommRRU4Configurator = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventKRAIInitializePort = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventKRAIGetPortInfo = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventKRAISetLED = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventKRAIGetSwVersion = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventDirectBulkGetEPCs = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSetConfigPassword = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventEnterConfigPassword = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Each of the HSM semaphores is independent. Waiting on EventHSMEncrypt is not woken by a
        /// Release on EventHSMDecrypt, and so on, even though the names suggest related operations.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventHSMEncrypt = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMDecrypt = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMGetRandomData = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMGetChallenge = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMAuthenticate = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMSetPublicCertificate = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMSetWrappingKey = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventHSMSetAESKey = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncSJ5511ActivateSecureModeAny = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncSJ5511ActivateSecureModeSpecific = new System.Threading.SemaphoreSlim(0);
        public static readonly System.Threading.SemaphoreSlim EventSyncSJ5511AuthenticateOBUAny = new System.Threading.SemaphoreSlim(0);
        /// <summary>
        /// Last of the semaphores. Every one in the list is built the same way with a zero initial
        /// count, so a newly added one should be too, or its first Wait would pass without any
        /// signal.
        /// </summary>
        public static readonly System.Threading.SemaphoreSlim EventSyncSJ5511AuthenticateOBUSpecific = new System.Threading.SemaphoreSlim(0);

        // Declare required structures
        public class ASyncGetEPCsASyncClass
        {
            /// <summary>
            /// Public writable field with no null check in the constructor, so it holds exactly
            /// what the caller passed, null included. Any holder of the object can reassign it
            /// later.
            /// </summary>
            public CRRU4 RRU;
            /// <summary>
            /// Stored as given; no check is made that the value is a defined member of its enum.
            /// </summary>
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            /// <summary>
            /// Filled through Copy(epcList) rather than by taking the argument directly. Because
            /// the field is public and writable, code that later holds the object can still swap in
            /// another array.
            /// </summary>
            public tEPCListEntry[] EPCList;

            /// <summary>
            /// Used as the payload type for several queues: ListASyncGetEPCs,
            /// ListASyncWriteDataAny, ListASyncWriteMaskedDataAny,
            /// ListASyncReadDataUntilEndOfBankAny, ListASyncMultiReadDataAny and
            /// ListASyncReadAndAuthenticateAny. The object holds no tag naming its operation, so a
            /// consumer knows what an item means only from the queue it took it from.
            /// </summary>
            public ASyncGetEPCsASyncClass(CRRU4 rru, tComingGoingFlag comingGoingFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList) {
                RRU = rru;
                ComingGoingFlag = comingGoingFlag;
                ExtendedResultFlag = extendedResultFlag;
                EPCList = Copy(epcList);
            }
        }

        /// <summary>
        /// Same shape as ASyncGetEPCsASyncClass minus the ComingGoingFlag field, and queued only on
        /// ListASyncGetRawEPCs. A consumer reading raw entries therefore has no coming or going
        /// flag to inspect.
        /// </summary>
        public class ASyncGetRawEPCsASyncClass
        {
            public CRRU4 RRU;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;

            /// <summary>
            /// Performs no validation; whatever reader, flag mask and list the caller supplies are
            /// stored, with the list passed through Copy first.
            /// </summary>
            public ASyncGetRawEPCsASyncClass(CRRU4 rru, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
            {
                RRU = rru;
                ExtendedResultFlag = extendedResultFlag;
                EPCList = Copy(epcList);
            }
        }

        /// <summary>
        /// Payload for ListInternalError, tying an internal error value to the reader it came from.
        /// Both fields are public and writable after construction.
        /// </summary>
        public class InternalErrorClass {
            public CRRU4 RRU;
            public tInternalError InternalError;

            /// <summary>
            /// Stores both arguments unchecked, so a null rru is kept as null.
            /// </summary>
            public InternalErrorClass(CRRU4 rru, tInternalError internalError) {
                RRU = rru;
                InternalError = internalError;
            }
        }

        /// <summary>
        /// Payload for ListReaderMessage, carrying one reader message together with the reader that
        /// produced it.
        /// </summary>
        public class ReaderMessageClass
        {
            public CRRU4 RRU;
            /// <summary>
            /// Kept as an unsigned 32-bit value exactly as supplied; nothing here converts or
            /// interprets it.
            /// </summary>
            public UInt32 Timestamp;
            /// <summary>
            /// A raw byte rather than an enum, so any value from 0 to 255 is stored without a range
            /// check.
            /// </summary>
            public byte MessageType;
            public tErrorMessageId ErrorMessageID;
            public tComingGoingFlag ComingGoingFlag;

            /// <summary>
            /// Copies all five arguments straight into the public fields with no validation.
            /// </summary>
            public ReaderMessageClass(CRRU4 rru, UInt32 timestamp, byte messageType, tErrorMessageId errorMessageID, tComingGoingFlag comingGoingFlag) {
                RRU = rru;
                Timestamp = timestamp;
                MessageType = messageType;
                ErrorMessageID = errorMessageID;
                ComingGoingFlag = comingGoingFlag;
            }
        }

        /// <summary>
        /// Payload for the two KBRPT inter-process queues. Unlike the classes above, its members
        /// are get-only auto-properties set only in the constructor, so after construction none can
        /// be pointed at a different object. The contents of the Data array can still be changed in
        /// place by any holder.
        /// </summary>
        public class ClassKBRPTInterProcComm
        {
            /// <summary>
            /// No null check is made. A null data argument throws NullReferenceException when
            /// data.Length is read, after RRU, ResultFlag and ClientID have been assigned, and the
            /// object is never returned to the caller.
            /// </summary>
            public ClassKBRPTInterProcComm(CRRU4 rru, tResultFlag resultFlag, UInt16 clientID, byte[] data) {
                RRU = rru;
                ResultFlag = resultFlag;
                ClientID = clientID;
                // Allocates a new array and copies into it, so later writes to the caller's buffer
                // do not show up in an item already queued. For example, a 12-byte input gives a
                // separate 12-byte Data; an empty input gives a zero-length Data.
                Data = new byte[data.Length];
                System.Array.Copy(data, Data, data.Length);
            }
            /// <summary>
            /// Declared after the constructor. In C# member order does not matter, so the
            /// constructor's assignments are valid.
            /// </summary>
            public CRRU4 RRU { get; }
            public tResultFlag ResultFlag { get; }
            public UInt16 ClientID { get; }
            public byte[] Data { get; }
        }

        // Declare required delegates
        public delegate void AppDelegate(CRRU4 rru, tResultFlag resultFlag, byte[] data);

        // Declare content
        // ASyncGetEPCsASync
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncGetEPCs = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // ASyncGetRawEPCsASync
        public static BlockingCollection<ASyncGetRawEPCsASyncClass> ListASyncGetRawEPCs = new BlockingCollection<ASyncGetRawEPCsASyncClass>();
        // ASyncWriteDataAny
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncWriteDataAny = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // ASyncWriteMaskedDataAny
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncWriteMaskedDataAny = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // InternalError
        public static BlockingCollection<InternalErrorClass> ListInternalError = new BlockingCollection<InternalErrorClass>();
        // ReaderMessage
        public static BlockingCollection<ReaderMessageClass> ListReaderMessage = new BlockingCollection<ReaderMessageClass>();
        // ASyncReadDataUntilEndOfBankAny
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncReadDataUntilEndOfBankAny = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // ASyncMultiReadDataAny
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncMultiReadDataAny = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // ASyncReadAndAuthenticateAny
        public static BlockingCollection<ASyncGetEPCsASyncClass> ListASyncReadAndAuthenticateAny = new BlockingCollection<ASyncGetEPCsASyncClass>();
        // KBRPTInterProcCommDefault
        public static BlockingCollection<ClassKBRPTInterProcComm> ListKBRPTInterProcCommDefault = new BlockingCollection<ClassKBRPTInterProcComm>();
        // KBRPTInterProcCommRRU4Configurator
        public static BlockingCollection<ClassKBRPTInterProcComm> ListKBRPTInterProcCommRRU4Configurator = new BlockingCollection<ClassKBRPTInterProcComm>();

        /// <summary>
        /// A value type with the same four fields as ASyncGetEPCsASyncClass but no constructor.
        /// default(StructASyncAuthenticateAnyASync) has null RRU and EPCList and zero-valued flag
        /// fields. Assigning the struct copies the array reference, not the array, so two copies
        /// share one EPCList. Nothing here passes the list through Copy as the class constructors
        /// do.
        /// </summary>
        public struct StructASyncAuthenticateAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            /// <summary>
            /// Public like every field in the struct. Setting it on a copy, such as a value read
            /// out of a collection or returned from a method, changes only that copy and not the
            /// original.
            /// </summary>
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }
    }
}
