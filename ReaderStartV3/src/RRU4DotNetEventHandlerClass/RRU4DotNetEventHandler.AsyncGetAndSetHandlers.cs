/*
 * Takes the values reported for one reader operation and either stores them in a shared static
 * holder (a Data… object with matching fields) or appends them as a new entry to a shared List…,
 * then calls Release on the matching Event… object. Every handler stores first and releases
 * second, so code woken by that signal finds the values of this notification already in place.
 * Single-holder handlers replace the previous values on every call, while the list-based handlers
 * keep each notification as its own entry in arrival order. Array arguments are copied into fresh
 * arrays, or passed through Copy, before they are stored.
 */
using System;

namespace RRU4DotNetEventHandlerClass
{
    internal static partial class RRU4DotNetEventHandler
    {

        /// <summary>
        /// Handles the EPC-list form of the block-erase notification. All four fields are written
        /// before Release, so code waiting on EventASyncBlockEraseAnyASync finds them set once it
        /// wakes. The next call replaces every field, so a notification that is not read before the
        /// next one arrives is overwritten.
        /// </summary>
        static private void ResultHandlerASyncBlockEraseAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.DataASyncBlockEraseAnyASync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncBlockEraseAnyASync.ComingGoingFlag = comingGoingFlag;
            RRU4DotNetEventHandler.DataASyncBlockEraseAnyASync.ExtendedResultFlag = extendedResultFlag;
            // EPCList is filled through this class's Copy helper rather than by storing the
            // epcList reference directly.
            RRU4DotNetEventHandler.DataASyncBlockEraseAnyASync.EPCList = Copy(epcList);
            RRU4DotNetEventHandler.EventASyncBlockEraseAnyASync.Release();
        }

        /// <summary>
        /// The result-flag form of the same operation carries a result flag and a
        /// start/stop/heartbeat flag instead of an EPC list. It fills the separate
        /// DataASyncBlockEraseAnySync holder and releases its own event, so the two kinds of
        /// notification never overwrite each other.
        /// </summary>
        static private void ResultHandlerASyncBlockEraseAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncBlockEraseAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncBlockEraseAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncBlockEraseAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncBlockEraseAnySync.Release();
        }

        /// <summary>
        /// Unlike the single-holder handlers, each call appends a new ASyncGetEPCsASyncClass entry
        /// to ListASyncGetEPCs. Several EPC notifications that arrive before the consumer runs are
        /// therefore all kept in order. Release is called once per appended entry, so three
        /// notifications give three entries and three releases.
        /// </summary>
        public static void ResultHandlerASyncGetEPCsASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            // The entry is added before Release, so a consumer woken by this signal finds the
            // entry already in the list.
            RRU4DotNetEventHandler.ListASyncGetEPCs.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncGetEPCsASync.Release();
        }

        /// <summary>
        /// Public, like its EPC-list counterpart. It stores the result flag and
        /// start/stop/heartbeat flag of the get-EPCs operation in DataASyncGetEPCsSync and then
        /// signals EventASyncGetEPCsSync, which is separate from the list-based event.
        /// </summary>
        public static void ResultHandlerASyncGetEPCsSync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncGetEPCsSync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncGetEPCsSync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncGetEPCsSync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncGetEPCsSync.Release();
        }

        /// <summary>
        /// Stores the reported tag rate together with its result flag. The rate arrives as a
        /// ushort, so stored values range from 0 to 65535.
        /// </summary>
        static private void ResultHandlerASyncGetTagRate(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, ushort tagRate)
        {
            RRU4DotNetEventHandler.DataASyncGetTagRate.RRU = rru;
            RRU4DotNetEventHandler.DataASyncGetTagRate.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncGetTagRate.TagRate = tagRate;
            RRU4DotNetEventHandler.EventASyncGetTagRate.Release();
        }

        /// <summary>
        /// Follows the same single-holder pattern as the block-erase pair. The kill operation's
        /// EPC-list notification replaces whatever DataASyncKillAnyASync held before.
        /// </summary>
        static private void ResultHandlerASyncKillAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.DataASyncKillAnyASync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncKillAnyASync.ComingGoingFlag = comingGoingFlag;
            RRU4DotNetEventHandler.DataASyncKillAnyASync.ExtendedResultFlag = extendedResultFlag;
            RRU4DotNetEventHandler.DataASyncKillAnyASync.EPCList = Copy(epcList);
            RRU4DotNetEventHandler.EventASyncKillAnyASync.Release();
        }

        /// <summary>
        /// This result-flag form of the kill operation has its own holder and event, kept apart
        /// from the EPC-list form above.
        /// </summary>
        static private void ResultHandlerASyncKillAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncKillAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncKillAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncKillAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncKillAnySync.Release();
        }

        /// <summary>
        /// The lock operation's EPC-list notification goes to DataASyncLockAnyASync, with the list
        /// passed through Copy like the erase and kill handlers.
        /// </summary>
        static private void ResultHandlerASyncLockAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.DataASyncLockAnyASync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncLockAnyASync.ComingGoingFlag = comingGoingFlag;
            RRU4DotNetEventHandler.DataASyncLockAnyASync.ExtendedResultFlag = extendedResultFlag;
            RRU4DotNetEventHandler.DataASyncLockAnyASync.EPCList = Copy(epcList);
            RRU4DotNetEventHandler.EventASyncLockAnyASync.Release();
        }

        /// <summary>
        /// This result-flag form of the lock operation stores its two flags and signals
        /// EventASyncLockAnySync.
        /// </summary>
        static private void ResultHandlerASyncLockAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncLockAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncLockAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncLockAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncLockAnySync.Release();
        }

        /// <summary>
        /// Internal rather than private. It uses the single-holder pattern, so only the most recent
        /// read-data EPC-list notification is kept.
        /// </summary>
        static internal void ResultHandlerASyncReadDataAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.DataASyncReadDataAnyASync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadDataAnyASync.ComingGoingFlag = comingGoingFlag;
            RRU4DotNetEventHandler.DataASyncReadDataAnyASync.ExtendedResultFlag = extendedResultFlag;
            RRU4DotNetEventHandler.DataASyncReadDataAnyASync.EPCList = Copy(epcList);
            RRU4DotNetEventHandler.EventASyncReadDataAnyASync.Release();
        }

        /// <summary>
        /// This result-flag form of the read-data operation is also internal. It has a holder and
        /// event separate from the EPC-list form.
        /// </summary>
        static internal void ResultHandlerASyncReadDataAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncReadDataAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadDataAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncReadDataAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncReadDataAnySync.Release();
        }

        /// <summary>
        /// Uses the list pattern with the same ASyncGetEPCsASyncClass entry type as get-EPCs. Each
        /// read-until-end-of-bank notification becomes its own entry in
        /// ListASyncReadDataUntilEndOfBankAny instead of replacing the previous one.
        /// </summary>
        static internal void ResultHandlerASyncReadDataUntilEndOfBankAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.ListASyncReadDataUntilEndOfBankAny.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncReadDataUntilEndOfBankAnyASync.Release();
        }

        /// <summary>
        /// Stores the result and start/stop/heartbeat flags of the read-until-end-of-bank operation
        /// in their own holder.
        /// </summary>
        static internal void ResultHandlerASyncReadDataUntilEndOfBankAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncReadDataUntilEndOfBankAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadDataUntilEndOfBankAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncReadDataUntilEndOfBankAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncReadDataUntilEndOfBankAnySync.Release();
        }

        /// <summary>
        /// Multi-read notifications are queued as separate entries in ListASyncMultiReadDataAny.
        /// There is one Release per entry.
        /// </summary>
        static internal void ResultHandlerASyncMultiReadDataAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.ListASyncMultiReadDataAny.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncMultiReadDataAnyASync.Release();
        }

        /// <summary>
        /// This result-flag form of multi-read uses a single holder, so only its latest values are
        /// kept.
        /// </summary>
        static internal void ResultHandlerASyncMultiReadDataAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncMultiReadDataAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncMultiReadDataAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncMultiReadDataAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncMultiReadDataAnySync.Release();
        }

        /// <summary>
        /// Read-and-authenticate notifications are appended to ListASyncReadAndAuthenticateAny
        /// using the same entry type as the other list handlers.
        /// </summary>
        static internal void ResultHandlerASyncReadAndAuthenticateAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.ListASyncReadAndAuthenticateAny.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncReadAndAuthenticateAnyASync.Release();
        }

        /// <summary>
        /// This result-flag form of read-and-authenticate stores its two flags in
        /// DataASyncReadAndAuthenticateAnySync.
        /// </summary>
        static internal void ResultHandlerASyncReadAndAuthenticateAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncReadAndAuthenticateAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadAndAuthenticateAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncReadAndAuthenticateAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncReadAndAuthenticateAnySync.Release();
        }

        /// <summary>
        /// The read-var EPC-list notification uses the single-holder pattern with Copy, like
        /// read-data, so a later call replaces all four fields.
        /// </summary>
        static internal void ResultHandlerASyncReadVarAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.DataASyncReadVarAnyASync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadVarAnyASync.ComingGoingFlag = comingGoingFlag;
            RRU4DotNetEventHandler.DataASyncReadVarAnyASync.ExtendedResultFlag = extendedResultFlag;
            RRU4DotNetEventHandler.DataASyncReadVarAnyASync.EPCList = Copy(epcList);
            RRU4DotNetEventHandler.EventASyncReadVarAnyASync.Release();
        }

        /// <summary>
        /// Result-flag form of read-var; the holder and event are separate from the EPC-list form.
        /// </summary>
        static internal void ResultHandlerASyncReadVarAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncReadVarAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncReadVarAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncReadVarAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncReadVarAnySync.Release();
        }

        /// <summary>
        /// The stop command reports only a result flag, so its holder receives just the reader and
        /// that flag.
        /// </summary>
        static private void ResultHandlerASyncStopCommand(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataASyncStopCommand.RRU = rru;
            RRU4DotNetEventHandler.DataASyncStopCommand.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventASyncStopCommand.Release();
        }

        /// <summary>
        /// For write-data, the result-flag form uses a single holder, while the EPC-list form below
        /// uses a list.
        /// </summary>
        static private void ResultHandlerASyncWriteDataAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncWriteDataAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncWriteDataAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncWriteDataAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncWriteDataAnySync.Release();
        }

        /// <summary>
        /// Each write-data EPC-list notification is appended to ListASyncWriteDataAny, so none is
        /// overwritten before the consumer reads it.
        /// </summary>
        static private void ResultHandlerASyncWriteDataAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.ListASyncWriteDataAny.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncWriteDataAnyASync.Release();
        }

        /// <summary>
        /// Result-flag form of masked write, stored in DataASyncWriteMaskedDataAnySync.
        /// </summary>
        static private void ResultHandlerASyncWriteMaskedDataAnySync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            RRU4DotNetEventHandler.DataASyncWriteMaskedDataAnySync.RRU = rru;
            RRU4DotNetEventHandler.DataASyncWriteMaskedDataAnySync.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataASyncWriteMaskedDataAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            RRU4DotNetEventHandler.EventASyncWriteMaskedDataAnySync.Release();
        }

        /// <summary>
        /// Masked-write EPC-list notifications are queued in ListASyncWriteMaskedDataAny, one entry
        /// and one Release per call.
        /// </summary>
        static private void ResultHandlerASyncWriteMaskedDataAnyASync(RRU4DotNet.CRRU4 rru, RRU4DotNet.tComingGoingFlag comingGoingFlag, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag, RRU4DotNet.tEPCListEntry[] epcList)
        {
            RRU4DotNetEventHandler.ListASyncWriteMaskedDataAny.Add(new ASyncGetEPCsASyncClass(rru, comingGoingFlag, extendedResultFlag, epcList));
            RRU4DotNetEventHandler.EventASyncWriteMaskedDataAnyASync.Release();
        }

        /// <summary>
        /// Flash, prepare and transmit-data results each have their own holder and event, so the
        /// result of one firmware-update step cannot replace another step's result.
        /// </summary>
        static private void ResultHandlerFirmwareUpdateFlash(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataFirmwareUpdateFlash.RRU = rru;
            RRU4DotNetEventHandler.DataFirmwareUpdateFlash.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventFirmwareUpdateFlash.Release();
        }

        /// <summary>
        /// Stores the result flag reported for the prepare step.
        /// </summary>
        static private void ResultHandlerFirmwareUpdatePrepare(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataFirmwareUpdatePrepare.RRU = rru;
            RRU4DotNetEventHandler.DataFirmwareUpdatePrepare.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventFirmwareUpdatePrepare.Release();
        }

        /// <summary>
        /// Stores the result flag reported for the transmit-data step.
        /// </summary>
        static private void ResultHandlerFirmwareUpdateTransmitData(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataFirmwareUpdateTransmitData.RRU = rru;
            RRU4DotNetEventHandler.DataFirmwareUpdateTransmitData.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventFirmwareUpdateTransmitData.Release();
        }

        /// <summary>
        /// Stores the active parameter set number as a byte, with values from 0 to 255.
        /// </summary>
        static private void ResultHandlerGetActiveParameterSet(RRU4DotNet.CRRU4 rru, byte parameterSet)
        {
            RRU4DotNetEventHandler.DataGetActiveParameterSet.RRU = rru;
            RRU4DotNetEventHandler.DataGetActiveParameterSet.ParameterSet = parameterSet;
            RRU4DotNetEventHandler.EventGetActiveParameterSet.Release();
        }

        /// <summary>
        /// The three observed-list counts arrive as bytes and are stored in fields of the same
        /// names. Each count ranges from 0 to 255.
        /// </summary>
        static private void ResultHandlerGetASyncObservedListParameters(RRU4DotNet.CRRU4 rru, byte observedGlimpsedTimeoutCount, byte observedThresholdCount, byte observedTimeoutCount)
        {
            RRU4DotNetEventHandler.DataGetASyncObservedListParameters.RRU = rru;
            RRU4DotNetEventHandler.DataGetASyncObservedListParameters.ObservedGlimpsedTimeoutCount = observedGlimpsedTimeoutCount; ;
            RRU4DotNetEventHandler.DataGetASyncObservedListParameters.ObservedThresholdCount = observedThresholdCount;
            RRU4DotNetEventHandler.DataGetASyncObservedListParameters.ObservedTimeoutCount = observedTimeoutCount;
            RRU4DotNetEventHandler.EventGetASyncObservedListParameters.Release();
        }

        /// <summary>
        /// Antenna gain arrives as an sbyte, from -128 to 127, so negative gains are kept. Cable
        /// loss is an unsigned byte, from 0 to 255. The port is stored alongside them, so the
        /// holder records which port these values came from.
        /// </summary>
        static private void ResultHandlerGetCableLossAndAntennaGain(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte port, byte cableLoss, sbyte sbAntennaGain)
        {
            RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain.RRU = rru;
            RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain.Port = port;
            RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain.CableLoss = cableLoss;
            RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain.AntennaGain = sbAntennaGain;
            RRU4DotNetEventHandler.EventGetCableLossAndAntennaGain.Release();
        }

        /// <summary>
        /// Stores the result flag and a copy of the communication standard list. The holder gets
        /// its own array of the same length, so later changes to slots in the caller's array do not
        /// appear in it. For example, a three-element list yields a new three-element array. A null
        /// list throws at .Length before Release, so in that case the event is not signalled.
        /// </summary>
        static private void ResultHandlerGetCommunicationStandardList(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tCommunicationStandard[] communicationStandardList)
        {
            RRU4DotNetEventHandler.DataGetCommunicationStandardList.RRU = rru;
            RRU4DotNetEventHandler.DataGetCommunicationStandardList.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetCommunicationStandardList.CommunicationStandardList = new RRU4DotNet.tCommunicationStandard[communicationStandardList.Length];
            // An empty list gives a zero-length array, and Array.Copy copies nothing, so the event
            // is still signalled.
            Array.Copy(communicationStandardList, RRU4DotNetEventHandler.DataGetCommunicationStandardList.CommunicationStandardList, communicationStandardList.Length);
            RRU4DotNetEventHandler.EventGetCommunicationStandardList.Release();
        }

        /// <summary>
        /// Stores the single current communication standard; no array is involved here.
        /// </summary>
        static private void ResultHandlerGetCommunicationStandard(RRU4DotNet.CRRU4 rru, RRU4DotNet.tCommunicationStandard communicationStandard)
        {
            RRU4DotNetEventHandler.DataGetCommunicationStandard.RRU = rru;
            RRU4DotNetEventHandler.DataGetCommunicationStandard.CommunicationStandard = communicationStandard;
            RRU4DotNetEventHandler.EventGetCommunicationStandard.Release();
        }

        /// <summary>
        /// Stores the default parameter set number as a byte.
        /// </summary>
        static private void ResultHandlerGetDefaultParameterSet(RRU4DotNet.CRRU4 rru, byte parameterSet)
        {
            RRU4DotNetEventHandler.DataGetDefaultParameterSet.RRU = rru;
            RRU4DotNetEventHandler.DataGetDefaultParameterSet.ParameterSet = parameterSet;
            RRU4DotNetEventHandler.EventGetDefaultParameterSet.Release();
        }

        /// <summary>
        /// The error status is kept as the full uint exactly as received; no bits are interpreted
        /// here.
        /// </summary>
        static private void ResultHandlerGetErrorStatus(RRU4DotNet.CRRU4 rru, uint errorStatus)
        {
            RRU4DotNetEventHandler.DataGetErrorStatus.RRU = rru;
            RRU4DotNetEventHandler.DataGetErrorStatus.ErrorStatus = errorStatus;
            RRU4DotNetEventHandler.EventGetErrorStatus.Release();
        }

        /// <summary>
        /// Clearing the error status reports only a result flag.
        /// </summary>
        static private void ResultHandlerClearErrorStatus(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataClearErrorStatus.RRU = rru;
            RRU4DotNetEventHandler.DataClearErrorStatus.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventClearErrorStatus.Release();
        }

        /// <summary>
        /// Stores the per-port channel list by allocating a new byte array of channelList.Length
        /// and copying into it. The port is stored with it so the list can be tied to its port. An
        /// empty list gives an empty array.
        /// </summary>
        static private void ResultHandlerGetETSIPortChannelList(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte port, byte[] channelList)
        {
            RRU4DotNetEventHandler.DataGetETSIPortChannelList.RRU = rru;
            RRU4DotNetEventHandler.DataGetETSIPortChannelList.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetETSIPortChannelList.Port = port;
            RRU4DotNetEventHandler.DataGetETSIPortChannelList.ChannelList = new byte[channelList.Length];
            Array.Copy(channelList, RRU4DotNetEventHandler.DataGetETSIPortChannelList.ChannelList, channelList.Length);
            RRU4DotNetEventHandler.EventGetETSIPortChannelList.Release();
        }

        /// <summary>
        /// Stores the extended result flag mask as received.
        /// </summary>
        static private void ResultHandlerGetExtendedResultFlag(RRU4DotNet.CRRU4 rru, RRU4DotNet.tExtendedResultFlagMask extendedResultFlag)
        {
            RRU4DotNetEventHandler.DataGetExtendedResultFlag.RRU = rru;
            RRU4DotNetEventHandler.DataGetExtendedResultFlag.ExtendedResultFlag = extendedResultFlag;
            RRU4DotNetEventHandler.EventGetExtendedResultFlag.Release();
        }

        /// <summary>
        /// The CPU and PA descriptions are stored as received. The module description list is
        /// copied into a fresh array, and because strings are immutable, the copied references
        /// cannot be changed through the caller's array. A null list throws at .Length before the
        /// event is released.
        /// </summary>
        static private void ResultHandlerGetHwVersion(RRU4DotNet.CRRU4 rru, string cpuDescription, string paDescription, string[] modulDesciptionList)
        {
            RRU4DotNetEventHandler.DataGetHwVersion.RRU = rru;
            RRU4DotNetEventHandler.DataGetHwVersion.CPUDescription = cpuDescription;
            RRU4DotNetEventHandler.DataGetHwVersion.PADescription = paDescription;
            RRU4DotNetEventHandler.DataGetHwVersion.ModulDesciptionList = new string[modulDesciptionList.Length];
            Array.Copy(modulDesciptionList, RRU4DotNetEventHandler.DataGetHwVersion.ModulDesciptionList, modulDesciptionList.Length);
            RRU4DotNetEventHandler.EventGetHwVersion.Release();
        }

        /// <summary>
        /// Stores the initial Q value as a byte.
        /// </summary>
        static private void ResultHandlerGetInitialQ(RRU4DotNet.CRRU4 rru, byte initialQ)
        {
            RRU4DotNetEventHandler.DataGetInitialQ.RRU = rru;
            RRU4DotNetEventHandler.DataGetInitialQ.InitialQ = initialQ;
            RRU4DotNetEventHandler.EventGetInitialQ.Release();
        }

        /// <summary>
        /// The license key string is stored as the same reference, without copying.
        /// </summary>
        static private void ResultHandlerGetLicenseKey(RRU4DotNet.CRRU4 rru, string licenseKey)
        {
            RRU4DotNetEventHandler.DataGetLicenseKey.RRU = rru;
            RRU4DotNetEventHandler.DataGetLicenseKey.LicenseKey = licenseKey;
            RRU4DotNetEventHandler.EventGetLicenseKey.Release();
        }

        /// <summary>
        /// Stores the maximum air communication error count as a byte, from 0 to 255.
        /// </summary>
        static private void ResultHandlerGetMaxAirCommErrorCount(RRU4DotNet.CRRU4 rru, byte maxAirCommErrorCount)
        {
            RRU4DotNetEventHandler.DataGetMaxAirCommErrorCount.RRU = rru;
            RRU4DotNetEventHandler.DataGetMaxAirCommErrorCount.MaxAirCommErrorCount = maxAirCommErrorCount;
            RRU4DotNetEventHandler.EventGetMaxAirCommErrorCount.Release();
        }

        /// <summary>
        /// Stores the reported command function mode.
        /// </summary>
        static private void ResultHandlerGetMode(RRU4DotNet.CRRU4 rru, RRU4DotNet.tCommandFunctionMode commandFunctionMode)
        {
            RRU4DotNetEventHandler.DataGetMode.RRU = rru;
            RRU4DotNetEventHandler.DataGetMode.CommandFunctionMode = commandFunctionMode;
            RRU4DotNetEventHandler.EventGetMode.Release();
        }

        /// <summary>
        /// The config ID is stored together with its value, so the holder records which parameter
        /// the UInt32 value belongs to.
        /// </summary>
        static private void ResultHandlerGetParameterByConfigID(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, RRU4DotNet.tConfigId configID, UInt32 value)
        {
            RRU4DotNetEventHandler.DataGetParameterByConfigID.RRU = rru;
            RRU4DotNetEventHandler.DataGetParameterByConfigID.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetParameterByConfigID.ConfigID = configID;
            RRU4DotNetEventHandler.DataGetParameterByConfigID.Value = value;
            RRU4DotNetEventHandler.EventGetParameterByConfigID.Release();
        }

        /// <summary>
        /// The port multiplex and exposure time entries are copied into a new array of the same
        /// length, so the holder does not share the caller's array instance.
        /// </summary>
        static private void ResultHandlerGetPortMultiplexSequenceAndExposureTime(RRU4DotNet.CRRU4 rru, RRU4DotNet.tPortMultiplexAndExposureTimeListEntry[] portMultiplexAndExposureTimeList)
        {
            RRU4DotNetEventHandler.DataGetPortMultiplexSequenceAndExposureTime.RRU = rru;
            RRU4DotNetEventHandler.DataGetPortMultiplexSequenceAndExposureTime.PortMultiplexAndExposureTimeList = new RRU4DotNet.tPortMultiplexAndExposureTimeListEntry[portMultiplexAndExposureTimeList.Length];
            Array.Copy(portMultiplexAndExposureTimeList, RRU4DotNetEventHandler.DataGetPortMultiplexSequenceAndExposureTime.PortMultiplexAndExposureTimeList, portMultiplexAndExposureTimeList.Length);
            RRU4DotNetEventHandler.EventGetPortMultiplexSequenceAndExposureTime.Release();
        }

        /// <summary>
        /// Stores the ERP power for one port, with the port number and result flag. Both port and
        /// power are bytes.
        /// </summary>
        static private void ResultHandlerGetERPPower(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte port, byte erpPower)
        {
            RRU4DotNetEventHandler.DataGetERPPower.RRU = rru;
            RRU4DotNetEventHandler.DataGetERPPower.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetERPPower.Port = port;
            RRU4DotNetEventHandler.DataGetERPPower.ERPPower = erpPower;
            RRU4DotNetEventHandler.EventGetERPPower.Release();
        }

        /// <summary>
        /// Stores the current profile number.
        /// </summary>
        static private void ResultHandlerGetProfile(RRU4DotNet.CRRU4 rru, byte profileNumber)
        {
            RRU4DotNetEventHandler.DataGetProfile.RRU = rru;
            RRU4DotNetEventHandler.DataGetProfile.ProfileNumber = profileNumber;
            RRU4DotNetEventHandler.EventGetProfile.Release();
        }

        /// <summary>
        /// The profile list is copied slot by slot into a freshly allocated array of the same
        /// length before the event is released.
        /// </summary>
        static private void ResultHandlerGetProfileList(RRU4DotNet.CRRU4 rru, RRU4DotNet.tProfileListEntry[] profileList)
        {
            RRU4DotNetEventHandler.DataGetProfileList.RRU = rru;
            RRU4DotNetEventHandler.DataGetProfileList.ProfileList = new RRU4DotNet.tProfileListEntry[profileList.Length];
            Array.Copy(profileList, RRU4DotNetEventHandler.DataGetProfileList.ProfileList, profileList.Length);
            RRU4DotNetEventHandler.EventGetProfileList.Release();
        }

        /// <summary>
        /// Stores all ten values of one select filter. Only MaskData is an array; it gets a fresh
        /// copy whose length comes from maskData.Length, not from MaskBitLength. The two are not
        /// checked against each other here.
        /// </summary>
        static private void ResultHandlerGetSelectFilterData(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte filter, RRU4DotNet.tOnOffFlag onOffFlag, byte target, byte action, RRU4DotNet.tTagMemoryBank tagMemoryBank, UInt32 bitPointer, byte maskBitLength, byte[] maskData)
        {
            RRU4DotNetEventHandler.DataGetSelectFilterData.RRU = rru;
            RRU4DotNetEventHandler.DataGetSelectFilterData.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetSelectFilterData.Filter = filter;
            RRU4DotNetEventHandler.DataGetSelectFilterData.OnOffFlag = onOffFlag;
            RRU4DotNetEventHandler.DataGetSelectFilterData.Target = target;
            RRU4DotNetEventHandler.DataGetSelectFilterData.Action = action;
            RRU4DotNetEventHandler.DataGetSelectFilterData.TagMemoryBank = tagMemoryBank;
            RRU4DotNetEventHandler.DataGetSelectFilterData.BitPointer = bitPointer;
            RRU4DotNetEventHandler.DataGetSelectFilterData.MaskBitLength = maskBitLength;
            RRU4DotNetEventHandler.DataGetSelectFilterData.MaskData = new byte[maskData.Length];
            Array.Copy(maskData, RRU4DotNetEventHandler.DataGetSelectFilterData.MaskData, maskData.Length);
            RRU4DotNetEventHandler.EventGetSelectFilterData.Release();
        }

        /// <summary>
        /// Stores the on/off state of one filter, together with the filter number and result flag.
        /// </summary>
        static private void ResultHandlerGetSelectFilterOnOff(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte filter, RRU4DotNet.tOnOffFlag onOffFlag)
        {
            RRU4DotNetEventHandler.DataGetSelectFilterOnOff.RRU = rru;
            RRU4DotNetEventHandler.DataGetSelectFilterOnOff.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetSelectFilterOnOff.Filter = filter;
            RRU4DotNetEventHandler.DataGetSelectFilterOnOff.OnOffFlag = onOffFlag;
            RRU4DotNetEventHandler.EventGetSelectFilterOnOff.Release();
        }

        /// <summary>
        /// Stores the sel, session and target values as three separate bytes.
        /// </summary>
        static private void ResultHandlerGetSelSessionAndTarget(RRU4DotNet.CRRU4 rru, byte sel, byte session, byte target)
        {
            RRU4DotNetEventHandler.DataGetSelSessionAndTarget.RRU = rru;
            RRU4DotNetEventHandler.DataGetSelSessionAndTarget.Sel = sel;
            RRU4DotNetEventHandler.DataGetSelSessionAndTarget.Session = session;
            RRU4DotNetEventHandler.DataGetSelSessionAndTarget.Target = target;
            RRU4DotNetEventHandler.EventGetSelSessionAndTarget.Release();
        }

        /// <summary>
        /// Stores the version as three UInt16 parts plus a UInt32 build number.
        /// </summary>
        static private void ResultHandlerGetSwVersion(RRU4DotNet.CRRU4 rru, UInt16 high, UInt16 low, UInt16 sub, UInt32 build)
        {
            RRU4DotNetEventHandler.DataGetSwVersion.RRU = rru;
            RRU4DotNetEventHandler.DataGetSwVersion.High = high;
            RRU4DotNetEventHandler.DataGetSwVersion.Low = low;
            RRU4DotNetEventHandler.DataGetSwVersion.Sub = sub;
            RRU4DotNetEventHandler.DataGetSwVersion.Build = build;
            RRU4DotNetEventHandler.EventGetSwVersion.Release();
        }

        /// <summary>
        /// Takes the same three version parts as ResultHandlerGetSwVersion, but a hash string
        /// replaces the build number.
        /// </summary>
        static private void ResultHandlerGetSwVersionEx(RRU4DotNet.CRRU4 rru, UInt16 high, UInt16 low, UInt16 sub, string hash)
        {
            RRU4DotNetEventHandler.DataGetSwVersionEx.RRU = rru;
            RRU4DotNetEventHandler.DataGetSwVersionEx.High = high;
            RRU4DotNetEventHandler.DataGetSwVersionEx.Low = low;
            RRU4DotNetEventHandler.DataGetSwVersionEx.Sub = sub;
            RRU4DotNetEventHandler.DataGetSwVersionEx.Hash = hash;
            RRU4DotNetEventHandler.EventGetSwVersionEx.Release();
        }

        /// <summary>
        /// The temperature is a signed Int16, so negative readings are stored as negative values.
        /// </summary>
        static private void ResultHandlerGetTemperature(RRU4DotNet.CRRU4 rru, Int16 temperature)
        {
            RRU4DotNetEventHandler.DataGetTemperature.RRU = rru;
            RRU4DotNetEventHandler.DataGetTemperature.Temperature = temperature;
            RRU4DotNetEventHandler.EventGetTemperature.Release();
        }

        /// <summary>
        /// Seconds arrives as an Int32, but the holder field is a UInt32.
        /// </summary>
        static private void ResultHandlerGetTime(RRU4DotNet.CRRU4 rru, Int32 seconds)
        {
            RRU4DotNetEventHandler.DataGetTime.RRU = rru;
            // In the default unchecked context, the cast keeps the bit pattern. 100 stays 100,
            // while -1 becomes 4294967295.
            RRU4DotNetEventHandler.DataGetTime.Seconds = (UInt32)seconds;
            RRU4DotNetEventHandler.EventGetTime.Release();
        }

        /// <summary>
        /// Uptime in milliseconds is stored as a UInt32 with no result flag.
        /// </summary>
        static private void ResultHandlerGetUptimeInMilliseconds(RRU4DotNet.CRRU4 rru, UInt32 milliSeconds)
        {
            RRU4DotNetEventHandler.DataGetUptimeInMilliseconds.RRU = rru;
            RRU4DotNetEventHandler.DataGetUptimeInMilliseconds.MilliSeconds = milliSeconds;
            RRU4DotNetEventHandler.EventGetUptimeInMilliseconds.Release();
        }

        /// <summary>
        /// Uptime in seconds comes with a result flag, unlike the millisecond variant.
        /// </summary>
        static private void ResultHandlerGetUptimeInSeconds(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, UInt32 seconds)
        {
            RRU4DotNetEventHandler.DataGetUptimeInSeconds.RRU = rru;
            RRU4DotNetEventHandler.DataGetUptimeInSeconds.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataGetUptimeInSeconds.Seconds = seconds;
            RRU4DotNetEventHandler.EventGetUptimeInSeconds.Release();
        }

        /// <summary>
        /// Each internal error becomes its own InternalErrorClass entry in ListInternalError, with
        /// one Release per entry. Repeated errors arriving before the consumer runs are therefore
        /// all kept.
        /// </summary>
        static private void ResultHandlerInternalError(RRU4DotNet.CRRU4 rru, RRU4DotNet.tInternalError internalError)
        {
            RRU4DotNetEventHandler.ListInternalError.Add(new InternalErrorClass(rru, internalError));
            RRU4DotNetEventHandler.EventInternalError.Release();
        }

        static private void ResultHandlerLoadFactoryDefaults(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataLoadFactoryDefaults.RRU = rru;
            RRU4DotNetEventHandler.DataLoadFactoryDefaults.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventLoadFactoryDefaults.Release();
        }

        /// <summary>
        /// Reader messages are queued in ListReaderMessage. Each entry keeps its timestamp, message
        /// type, error message ID and coming/going flag together.
        /// </summary>
        static private void ResultHandlerMessage(RRU4DotNet.CRRU4 rru, UInt32 timestamp, byte messageType, RRU4DotNet.tErrorMessageId errorMessageID, RRU4DotNet.tComingGoingFlag comingGoingFlag)
        {
            RRU4DotNetEventHandler.ListReaderMessage.Add(new ReaderMessageClass(rru, timestamp, messageType, errorMessageID, comingGoingFlag));
            RRU4DotNetEventHandler.EventMessage.Release();
        }

        /// <summary>
        /// The reboot request reports only a result flag.
        /// </summary>
        static private void ResultHandlerRebootSystem(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataRebootSystem.RRU = rru;
            RRU4DotNetEventHandler.DataRebootSystem.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventRebootSystem.Release();
        }

        /// <summary>
        /// Saving the active parameter set reports only a result flag.
        /// </summary>
        static private void ResultHandlerSaveActiveParameterSet(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSaveActiveParameterSet.RRU = rru;
            RRU4DotNetEventHandler.DataSaveActiveParameterSet.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSaveActiveParameterSet.Release();
        }

        /// <summary>
        /// Set operations report only their outcome, so this and the following set handlers store
        /// the reader and a result flag, plus a port where the setting is per port.
        /// </summary>
        static private void ResultHandlerSetActiveParameterSet(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetActiveParameterSet.RRU = rru;
            RRU4DotNetEventHandler.DataSetActiveParameterSet.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetActiveParameterSet.Release();
        }

        /// <summary>
        /// Stores the result of setting the three observed-list counts.
        /// </summary>
        static private void ResultHandlerSetASyncObservedListParameters(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetASyncObservedListParameters.RRU = rru;
            RRU4DotNetEventHandler.DataSetASyncObservedListParameters.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetASyncObservedListParameters.Release();
        }

        /// <summary>
        /// The cable loss and antenna gain setting is per port, so the port is stored with the
        /// result flag.
        /// </summary>
        static private void ResultHandlerSetCableLossAndAntennaGain(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte port)
        {
            RRU4DotNetEventHandler.DataSetCableLossAndAntennaGain.RRU = rru;
            RRU4DotNetEventHandler.DataSetCableLossAndAntennaGain.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataSetCableLossAndAntennaGain.Port = port;
            RRU4DotNetEventHandler.EventSetCableLossAndAntennaGain.Release();
        }

        /// <summary>
        /// Stores the result of changing the communication standard.
        /// </summary>
        static private void ResultHandlerSetCommunicationStandard(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetCommunicationStandard.RRU = rru;
            RRU4DotNetEventHandler.DataSetCommunicationStandard.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetCommunicationStandard.Release();
        }

        /// <summary>
        /// Stores the result of setting the default parameter set.
        /// </summary>
        static private void ResultHandlerSetDefaultParameterSet(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetDefaultParameterSet.RRU = rru;
            RRU4DotNetEventHandler.DataSetDefaultParameterSet.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetDefaultParameterSet.Release();
        }

        /// <summary>
        /// The ETSI channel list setting is per port, so the port is stored with the result flag.
        /// </summary>
        static private void ResultHandlerSetETSIPortChannelList(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag, byte port)
        {
            RRU4DotNetEventHandler.DataSetETSIPortChannelList.RRU = rru;
            RRU4DotNetEventHandler.DataSetETSIPortChannelList.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.DataSetETSIPortChannelList.Port = port;
            RRU4DotNetEventHandler.EventSetETSIPortChannelList.Release();
        }

        /// <summary>
        /// Stores the result of setting the extended result flag mask.
        /// </summary>
        static private void ResultHandlerSetExtendedResultFlag(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetExtendedResultFlag.RRU = rru;
            RRU4DotNetEventHandler.DataSetExtendedResultFlag.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetExtendedResultFlag.Release();
        }

        /// <summary>
        /// Stores the result of setting the initial Q value and signals EventSetInitialQ.
        /// </summary>
        static private void ResultHandlerSetInitialQ(RRU4DotNet.CRRU4 rru, RRU4DotNet.tResultFlag resultFlag)
        {
            RRU4DotNetEventHandler.DataSetInitialQ.RRU = rru;
            RRU4DotNetEventHandler.DataSetInitialQ.ResultFlag = resultFlag;
            RRU4DotNetEventHandler.EventSetInitialQ.Release();
        }
    }
}
