/*
 * Callbacks for Gen2 tag commands, GPIO, LEDs, the buzzer and device queries each store their
 * arguments in a static data holder for their command and then call Release on the event object
 * paired with it. The fields are always written before Release, so code that waits on that event
 * and then reads the holder finds the complete result. Each holder keeps a single result, so a
 * second callback for the same command overwrites the first unless it has already been read. The
 * raw-EPC asynchronous handler differs: it appends each batch to a list rather than overwriting.
 */
using System;
using System.Collections.Concurrent;
using RRU4DotNetEventHandlerClass;
using RRU4DotNet;

namespace RRU4DotNetEventHandlerClass
{
    static partial class RRU4DotNetEventHandler
    {
        #region Event Result Handler

        /// <summary>
        /// The block-erase outcome is stored as four fields (reader, result flag, tag error code,
        /// handle) before the event is released.
        /// </summary>
        private static void ResultHandlerTxGen2CommandBlockErase(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle)
        {
            DataTxGen2CommandBlockErase.RRU = rru;
            DataTxGen2CommandBlockErase.ResultFlag = resultFlag;
            DataTxGen2CommandBlockErase.TagErrorCode = tagErrorCode;
            DataTxGen2CommandBlockErase.Handle = handle;
            EventTxGen2CommandBlockErase.Release();
        }

        /// <summary>
        /// Query, QueryAdjust and QueryRep share this shape but have separate holders and events,
        /// so a waiter for one command is never woken by another's reply.
        /// </summary>
        private static void ResultHandlerTxGen2CommandQuery(CRRU4 rru, tResultFlag resultFlag, ushort rn)
        {
            DataTxGen2CommandQuery.RRU = rru;
            DataTxGen2CommandQuery.ResultFlag = resultFlag;
            DataTxGen2CommandQuery.RN = rn;
            EventTxGen2CommandQuery.Release();
        }

        private static void ResultHandlerTxGen2CommandQueryAdjust(CRRU4 rru, tResultFlag resultFlag, ushort rn)
        {
            DataTxGen2CommandQueryAdjust.RRU = rru;
            DataTxGen2CommandQueryAdjust.ResultFlag = resultFlag;
            DataTxGen2CommandQueryAdjust.RN = rn;
            EventTxGen2CommandQueryAdjust.Release();
        }

        private static void ResultHandlerTxGen2CommandQueryRep(CRRU4 rru, tResultFlag resultFlag, ushort rn)
        {
            DataTxGen2CommandQueryRep.RRU = rru;
            DataTxGen2CommandQueryRep.ResultFlag = resultFlag;
            DataTxGen2CommandQueryRep.RN = rn;
            EventTxGen2CommandQueryRep.Release();
        }

        /// <summary>
        /// The holder gets a fresh array copied from data, so it does not share the caller's
        /// buffer. The copy length comes from data.Length, and dataLength is stored separately as
        /// received. A null data array throws at data.Length before the event is released.
        /// </summary>
        private static void ResultHandlerTxGen2CommandAuthenticate(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort dataLength, Byte[] data)
        {
            DataTxGen2CommandAuthenticate.RRU = rru;
            DataTxGen2CommandAuthenticate.ResultFlag = resultFlag;
            DataTxGen2CommandAuthenticate.TagErrorCode = tagErrorCode;
            DataTxGen2CommandAuthenticate.DataLength = dataLength;
            DataTxGen2CommandAuthenticate.Data = new byte[data.Length];
            Array.Copy(data, DataTxGen2CommandAuthenticate.Data, data.Length);

            EventTxGen2CommandAuthenticate.Release();
        }

        /// <summary>
        /// TC is stored whatever the tag error code is.
        /// </summary>
        private static void ResultHandlerTxSJ5511AuthenticateOBU(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, bool tc, Byte[] ciphertext)
        {
            DataTxSJ5511AuthenticateOBU.RRU = rru;
            DataTxSJ5511AuthenticateOBU.ResultFlag = resultFlag;
            DataTxSJ5511AuthenticateOBU.TagErrorCode = tagErrorCode;
            DataTxSJ5511AuthenticateOBU.TC = tc;

            // Ciphertext is copied only when the tag reported no error. For any other error code
            // the holder's Ciphertext is set to null, so readers must check the error code or test
            // for null before using it.
            if(tagErrorCode == tTagErrorCode.None)
            {
                DataTxSJ5511AuthenticateOBU.Ciphertext = new byte[ciphertext.Length];
                Array.Copy(ciphertext, DataTxSJ5511AuthenticateOBU.Ciphertext, ciphertext.Length);
            }
            else
            {
                DataTxSJ5511AuthenticateOBU.Ciphertext = null;
            }         

            EventTxSJ5511AuthenticateOBU.Release();
        }

        /// <summary>
        /// RN arrives here as a byte array rather than a ushort. It is copied element by element
        /// into a new array of the same length, so later changes to the incoming buffer do not
        /// affect the stored value.
        /// </summary>
        private static void ResultHandlerTxGen2CommandCustomCommand(CRRU4 rru, tResultFlag resultFlag, byte[] rn)
        {
            DataTxGen2CommandCustomCommand.RRU = rru;
            DataTxGen2CommandCustomCommand.ResultFlag = resultFlag;
            DataTxGen2CommandCustomCommand.RN = new byte[rn.Length];
            Array.Copy(rn, DataTxGen2CommandCustomCommand.RN, rn.Length);
            EventTxGen2CommandCustomCommand.Release();
        }

        /// <summary>
        /// Only the reader and the result flag are reported for the buzzer.
        /// </summary>
        private static void ResultHandlerActivateBuzzer(CRRU4 rru, tResultFlag resultFlag)
        {
            DataActivateBuzzer.RRU = rru;
            DataActivateBuzzer.ResultFlag = resultFlag;
            EventActivateBuzzer.Release();
        }

        /// <summary>
        /// The five 16-bit input and output values are stored exactly as received for the given IO
        /// card, with no masking or conversion.
        /// </summary>
        private static void ResultHandlerGPIOGetIOData(CRRU4 rru, tResultFlag resultFlag, Byte ioCard, UInt16 physicalInputs, UInt16 logicInputs, UInt16 debouncedInputs, UInt16 logicOutputs, UInt16 physicalOutputs)
        {
            DataGPIOGetIOData.RRU = rru;
            DataGPIOGetIOData.ResultFlag = resultFlag;
            DataGPIOGetIOData.IOCard = ioCard;
            DataGPIOGetIOData.PhysicalInputs = physicalInputs;
            DataGPIOGetIOData.LogicInputs = logicInputs;
            DataGPIOGetIOData.DebouncedInputs = debouncedInputs;
            DataGPIOGetIOData.LogicOutputs = logicOutputs;
            DataGPIOGetIOData.PhysicalOutputs = physicalOutputs;
            EventGPIOGetIOData.Release();
        }

        /// <summary>
        /// Each GPIO and action-list handler below follows the same pattern: store the echoed
        /// identifiers (card, output, input, edge or list number) with the result flag, then
        /// release.
        /// </summary>
        private static void ResultHandlerGPIOSetOutput(CRRU4 rru, tResultFlag resultFlag, Byte ioCard, Byte output)
        {
            DataGPIOSetOutput.RRU = rru;
            DataGPIOSetOutput.ResultFlag = resultFlag;
            DataGPIOSetOutput.IOCard = ioCard;
            DataGPIOSetOutput.Output = output;
            EventGPIOSetOutput.Release();
        }

        private static void ResultHandlerGPIOAddActionToActionlist(CRRU4 rru, tResultFlag resultFlag, Byte actionlist)
        {
            DataGPIOAddActionToActionlist.RRU = rru;
            DataGPIOAddActionToActionlist.ResultFlag = resultFlag;
            DataGPIOAddActionToActionlist.Actionlist = actionlist;
            EventGPIOAddActionToActionlist.Release();
        }

        private static void ResultHandlerGPIOClearActionlist(CRRU4 rru, tResultFlag resultFlag, Byte actionlist)
        {
            DataGPIOClearActionlist.RRU = rru;
            DataGPIOClearActionlist.ResultFlag = resultFlag;
            DataGPIOClearActionlist.Actionlist = actionlist;
            EventGPIOClearActionlist.Release();
        }

        private static void ResultHandlerGPIOAssignInputToActionlist(CRRU4 rru, tResultFlag resultFlag, Byte ioCard, Byte input, Byte edge)
        {
            DataGPIOAssignInputToActionlist.RRU = rru;
            DataGPIOAssignInputToActionlist.ResultFlag = resultFlag;
            DataGPIOAssignInputToActionlist.IOCard = ioCard;
            DataGPIOAssignInputToActionlist.Input = input;
            DataGPIOAssignInputToActionlist.Edge = edge;
            EventGPIOAssignInputToActionlist.Release();
        }

        /// <summary>
        /// Copies the jagged array deeply: a new outer array, then a new inner array for each
        /// action. For example, three actions of four bytes each yield three new four-byte arrays.
        /// An empty actions array gives an empty Actions array, and the event is still released.
        /// </summary>
        private static void ResultHandlerGPIOGetActionlist(CRRU4 rru, tResultFlag resultFlag, Byte actionlist, Byte[][] actions)
        {
            DataGPIOGetActionlist.RRU = rru;
            DataGPIOGetActionlist.ResultFlag = resultFlag;
            DataGPIOGetActionlist.Actionlist = actionlist;
            DataGPIOGetActionlist.Actions = new byte[actions.Length][];
            // Each inner array is sized from its own length, so actions of different lengths are
            // kept intact.
            for (int i = 0; i < actions.Length; i++)
            {
                DataGPIOGetActionlist.Actions[i] = new byte[actions[i].Length];
                Array.Copy(actions[i], DataGPIOGetActionlist.Actions[i], actions[i].Length);
            }
            EventGPIOGetActionlist.Release();
        }

        private static void ResultHandlerGPIOSetActionlist(CRRU4 rru, tResultFlag resultFlag, Byte actionlist)
        {
            DataGPIOSetActionlist.RRU = rru;
            DataGPIOSetActionlist.ResultFlag = resultFlag;
            DataGPIOSetActionlist.Actionlist = actionlist;
            EventGPIOSetActionlist.Release();
        }

        /// <summary>
        /// The holder records which LED number the reply was for.
        /// </summary>
        private static void ResultHandlerSetLED(CRRU4 rru, tResultFlag resultFlag, Byte ledNumber)
        {
            DataSetLED.RRU = rru;
            DataSetLED.ResultFlag = resultFlag;
            DataSetLED.LEDNumber = ledNumber;
            EventSetLED.Release();
        }

        /// <summary>
        /// The EPC list is stored through the class's Copy helper rather than by keeping the
        /// caller's array reference.
        /// </summary>
        private static void ResultHandlerSyncBlockPermalockAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncBlockPermalockAny.RRU = rru;
            DataSyncBlockPermalockAny.ResultFlag = resultFlag;
            DataSyncBlockPermalockAny.ExtendedResultFlag = extendedResultFlag;
            DataSyncBlockPermalockAny.EPCList = Copy(epcList);
            EventSyncBlockPermalockAny.Release();
        }

        /// <summary>
        /// Same steps as the "any" variant, but written to the holder and event for the
        /// specific-tag command.
        /// </summary>
        private static void ResultHandlerSyncBlockPermalockSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncBlockPermalockSpecific.RRU = rru;
            DataSyncBlockPermalockSpecific.ResultFlag = resultFlag;
            DataSyncBlockPermalockSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncBlockPermalockSpecific.EPCList = Copy(epcList);
            EventSyncBlockPermalockSpecific.Release();
        }

        /// <summary>
        /// Unlike the other handlers, this one adds a new entry to ListASyncGetRawEPCs for each
        /// callback, so batches collect until a reader removes them. Each Release therefore matches
        /// one added entry. The epcList is passed to the entry's constructor directly, not through
        /// Copy.
        /// </summary>
        private static void ResultHandlerASyncGetRawEPCsASync(CRRU4 rru, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            ListASyncGetRawEPCs.Add(new ASyncGetRawEPCsASyncClass(rru, extendedResultFlag, epcList));
            EventASyncGetRawEPCsASync.Release();
        }

        /// <summary>
        /// The synchronous half of the raw-EPC command reports only the result flag and a
        /// start/stop/heartbeat flag. The EPC data itself arrives through the asynchronous handler
        /// above.
        /// </summary>
        private static void ResultHandlerASyncGetRawEPCsSync(CRRU4 rru, tResultFlag resultFlag, tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            DataASyncGetRawEPCsSync.RRU = rru;
            DataASyncGetRawEPCsSync.ResultFlag = resultFlag;
            DataASyncGetRawEPCsSync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            EventASyncGetRawEPCsSync.Release();
        }

        /// <summary>
        /// In contrast to the raw-EPC handler, asynchronous block-permalock results overwrite a
        /// single holder. A second batch that arrives before the first is read replaces it.
        /// </summary>
        private static void ResultHandlerASyncBlockPermalockAnyASync(CRRU4 rru, tComingGoingFlag comingGoingFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataASyncBlockPermalockAnyASync.RRU = rru;
            DataASyncBlockPermalockAnyASync.ComingGoingFlag = comingGoingFlag;
            DataASyncBlockPermalockAnyASync.ExtendedResultFlag = extendedResultFlag;
            DataASyncBlockPermalockAnyASync.EPCList = Copy(epcList);
            EventASyncBlockPermalockAnyASync.Release();
        }

        /// <summary>
        /// Carries the status flags for the block-permalock asynchronous run, separate from its
        /// data callbacks.
        /// </summary>
        private static void ResultHandlerASyncBlockPermalockAnySync(CRRU4 rru, tResultFlag resultFlag, tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            DataASyncBlockPermalockAnySync.RRU = rru;
            DataASyncBlockPermalockAnySync.ResultFlag = resultFlag;
            DataASyncBlockPermalockAnySync.StartStopHeartbeatFlag = startStopHeartbeatFlag;
            EventASyncBlockPermalockAnySync.Release();
        }

        /// <summary>
        /// The EPC list goes through Copy, as in the other synchronous EPC handlers.
        /// </summary>
        private static void ResultHandlerSyncWriteEPCSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
        {
            DataSyncWriteEPCSpecific.RRU = rru;
            DataSyncWriteEPCSpecific.ResultFlag = resultFlag;
            DataSyncWriteEPCSpecific.ExtendedResultFlag = extendedResultFlag;
            DataSyncWriteEPCSpecific.EPCList = Copy(epcList);
            EventSyncWriteEPCSpecific.Release();
        }

        /// <summary>
        /// Strings are immutable in .NET, so storing the references needs no copy, unlike the byte
        /// arrays above.
        /// </summary>
        private static void ResultHandlerGetDeviceSerialNumber(CRRU4 rru, tResultFlag resultFlag, string serialNumber, string revision)
        {
            DataGetDeviceSerialNumber.RRU = rru;
            DataGetDeviceSerialNumber.ResultFlag = resultFlag;
            DataGetDeviceSerialNumber.SerialNumber = serialNumber;
            DataGetDeviceSerialNumber.Revision = revision;
            EventGetDeviceSerialNumber.Release();
        }

        private static void ResultHandlerGetDeviceTypeNumber(CRRU4 rru, tResultFlag resultFlag, string typeNumber)
        {
            DataGetDeviceTypeNumber.RRU = rru;
            DataGetDeviceTypeNumber.ResultFlag = resultFlag;
            DataGetDeviceTypeNumber.TypeNumber = typeNumber;
            EventGetDeviceTypeNumber.Release();
        }

        /// <summary>
        /// The LED mode is stored as the enum value received.
        /// </summary>
        private static void ResultHandlerGetLEDMode(CRRU4 rru, tResultFlag resultFlag, tLEDMode ledMode)
        {
            DataGetLEDMode.RRU = rru;
            DataGetLEDMode.ResultFlag = resultFlag;
            DataGetLEDMode.LEDMode = ledMode;
            EventGetLEDMode.Release();
        }

        /// <summary>
        /// Setting the LED mode returns only a result flag, so the holder gets just the reader and
        /// that flag.
        /// </summary>
        private static void ResultHandlerSetLEDMode(CRRU4 rru, tResultFlag resultFlag)
        {
            DataSetLEDMode.RRU = rru;
            DataSetLEDMode.ResultFlag = resultFlag;
            EventSetLEDMode.Release();
        }

        #endregion
    }
}
