/*
 * Collects the results of reader operations so that other code can pick them up. Each handler
 * stores its arguments in the static data object paired with its operation, then releases that
 * operation's event object. The handlers share no state with one another; each touches exactly one
 * Data/Event pair. Every handler writes all of its fields first and calls Release last, so
 * whatever is woken by the release sees a complete result. EPC lists are passed through Copy, and
 * other arrays and the EPC object are rebuilt into new storage, while scalar values and flags are
 * assigned directly.
 */
using System;
using RRU4DotNet;

namespace RRU4DotNetEventHandlerClass
{
	internal static partial class RRU4DotNetEventHandler
	{
		/// <summary>
		/// Records which reader reported the result and its flag in DataSetLicenseKey. Every
		/// handler below that carries only a result flag uses the same two steps, RRU then
		/// ResultFlag, before releasing its event.
		/// </summary>
		private static void ResultHandlerSetLicenseKey(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetLicenseKey.RRU = rru;
			DataSetLicenseKey.ResultFlag = resultFlag;

			// Release comes after both assignments so that whatever waits on EventSetLicenseKey
			// never sees a new RRU with an old flag. Moving it above the stores would let the
			// woken side read fields not yet written.
			EventSetLicenseKey.Release();
		}


		/// <summary>
		/// Same shape as the license-key handler, but with its own Data/Event pair, so results of
		/// the two operations never overwrite each other.
		/// </summary>
		private static void ResultHandlerSetMaxAirCommErrorCount(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetMaxAirCommErrorCount.RRU = rru;
			DataSetMaxAirCommErrorCount.ResultFlag = resultFlag;


			EventSetMaxAirCommErrorCount.Release();
		}


		private static void ResultHandlerSetMode(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetMode.RRU = rru;
			DataSetMode.ResultFlag = resultFlag;

			EventSetMode.Release();
		}


		/// <summary>
		/// Besides the flag, records the configuration ID the result refers to, so the reader of
		/// DataSetParameterByConfigID can match the answer to its request. All three fields are set
		/// before the release.
		/// </summary>
		private static void ResultHandlerSetParameterByConfigID(CRRU4 rru, tResultFlag resultFlag, tConfigId configID)
		{
			DataSetParameterByConfigID.RRU = rru;
			DataSetParameterByConfigID.ResultFlag = resultFlag;
			DataSetParameterByConfigID.ConfigID = configID;


			EventSetParameterByConfigID.Release();
		}


		private static void ResultHandlerSetPortMultiplexSequenceAndExposureTime(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetPortMultiplexSequenceAndExposureTime.RRU = rru;
			DataSetPortMultiplexSequenceAndExposureTime.ResultFlag = resultFlag;

			EventSetPortMultiplexSequenceAndExposureTime.Release();
		}


		/// <summary>
		/// Keeps the port number delivered with the result. The byte is stored as given, with no
		/// range check here.
		/// </summary>
		private static void ResultHandlerSetERPPower(CRRU4 rru, tResultFlag resultFlag, byte port)
		{
			DataSetERPPower.RRU = rru;
			DataSetERPPower.ResultFlag = resultFlag;
			DataSetERPPower.Port = port;


			EventSetERPPower.Release();
		}


		private static void ResultHandlerSetProfile(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetProfile.RRU = rru;
			DataSetProfile.ResultFlag = resultFlag;

			EventSetProfile.Release();
		}


		/// <summary>
		/// The filter byte names the filter the result applies to. DataSetSelectFilterData and
		/// DataSetSelectFilterOnOff are separate objects, so a data result and an on/off result for
		/// the same filter number stay apart.
		/// </summary>
		private static void ResultHandlerSetSelectFilterData(CRRU4 rru, tResultFlag resultFlag, byte filter)
		{
			DataSetSelectFilterData.RRU = rru;
			DataSetSelectFilterData.ResultFlag = resultFlag;
			DataSetSelectFilterData.Filter = filter;

			EventSetSelectFilterData.Release();
		}


		private static void ResultHandlerSetSelectFilterOnOff(CRRU4 rru, tResultFlag resultFlag, byte filter)
		{
			DataSetSelectFilterOnOff.RRU = rru;
			DataSetSelectFilterOnOff.ResultFlag = resultFlag;
			DataSetSelectFilterOnOff.Filter = filter;

			EventSetSelectFilterOnOff.Release();
		}


		private static void ResultHandlerSetSelSessionAndTarget(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetSelSessionAndTarget.RRU = rru;
			DataSetSelSessionAndTarget.ResultFlag = resultFlag;

			EventSetSelSessionAndTarget.Release();
		}


		/// <summary>
		/// If two SetTime results arrive before the first is read, the second overwrites RRU and
		/// ResultFlag and the earlier values are lost; this holds for every handler here.
		/// </summary>
		private static void ResultHandlerSetTime(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetTime.RRU = rru;
			DataSetTime.ResultFlag = resultFlag;

			EventSetTime.Release();
		}


		/// <summary>
		/// First of the handlers that also carry an extended result flag mask and a list of EPC
		/// entries. They store four fields in the same order before releasing.
		/// </summary>
		private static void ResultHandlerSyncBlockEraseAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncBlockEraseAny.RRU = rru;
			DataSyncBlockEraseAny.ResultFlag = resultFlag;
			DataSyncBlockEraseAny.ExtendedResultFlag = extendedResultFlag;
			// EPCList is assigned whatever Copy returns for this argument, not the epcList
			// reference itself; every EPC-list handler below does the same.
			DataSyncBlockEraseAny.EPCList = Copy(epcList);


			EventSyncBlockEraseAny.Release();
		}


		private static void ResultHandlerSyncBlockEraseSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncBlockEraseSpecific.RRU = rru;
			DataSyncBlockEraseSpecific.ResultFlag = resultFlag;
			DataSyncBlockEraseSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncBlockEraseSpecific.EPCList = Copy(epcList);

			EventSyncBlockEraseSpecific.Release();
		}


		/// <summary>
		/// Declared public, unlike the private handlers, so other code in the assembly can invoke
		/// it directly. Because the class is internal, it is still not reachable from outside the
		/// assembly.
		/// </summary>
		public static void ResultHandlerSyncGetEPCs(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncGetEPCs.RRU = rru;
			DataSyncGetEPCs.ResultFlag = resultFlag;
			DataSyncGetEPCs.ExtendedResultFlag = extendedResultFlag;
			DataSyncGetEPCs.EPCList = Copy(epcList);

			EventSyncGetEPCs.Release();
		}

		/// <summary>
		/// Also carries an EPC list, but has its own pair, so its result never lands in
		/// DataSyncGetEPCs.
		/// </summary>
		public static void ResultHandlerSyncRSSILEDBarSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncRSSILEDBarSpecific.RRU = rru;
			DataSyncRSSILEDBarSpecific.ResultFlag = resultFlag;
			DataSyncRSSILEDBarSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncRSSILEDBarSpecific.EPCList = Copy(epcList);

			EventSyncRSSILEDBarSpecific.Release();
		}



		/// <summary>
		/// Kill, Lock, Erase and Write results all store the EPC list next to the overall flag and
		/// the extended mask, so the waiter receives all three together.
		/// </summary>
		private static void ResultHandlerSyncKillAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncKillAny.RRU = rru;
			DataSyncKillAny.ResultFlag = resultFlag;
			DataSyncKillAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncKillAny.EPCList = Copy(epcList);


			EventSyncKillAny.Release();
		}


		private static void ResultHandlerSyncKillSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncKillSpecific.RRU = rru;
			DataSyncKillSpecific.ResultFlag = resultFlag;
			DataSyncKillSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncKillSpecific.EPCList = Copy(epcList);


			EventSyncKillSpecific.Release();
		}


		private static void ResultHandlerSyncLockAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncLockAny.RRU = rru;
			DataSyncLockAny.ResultFlag = resultFlag;
			DataSyncLockAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncLockAny.EPCList = Copy(epcList);

			EventSyncLockAny.Release();
		}


		private static void ResultHandlerSyncLockSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncLockSpecific.RRU = rru;
			DataSyncLockSpecific.ResultFlag = resultFlag;
			DataSyncLockSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncLockSpecific.EPCList = Copy(epcList);


			EventSyncLockSpecific.Release();
		}

		/// <summary>
		/// The Any and Specific variants of each operation, such as this one and
		/// ResultHandlerSyncReadDataSpecific, write to different Data objects and release different
		/// events. One can therefore never wake a waiter of the other.
		/// </summary>
		public static void ResultHandlerSyncReadDataAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadDataAny.RRU = rru;
			DataSyncReadDataAny.ResultFlag = resultFlag;
			DataSyncReadDataAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadDataAny.EPCList = Copy(epcList);

			EventSyncReadDataAny.Release();
		}

		public static void ResultHandlerSyncReadAfterWriteAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadAfterWriteAny.RRU = rru;
			DataSyncReadAfterWriteAny.ResultFlag = resultFlag;
			DataSyncReadAfterWriteAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadAfterWriteAny.EPCList = Copy(epcList);

			EventSyncReadAfterWriteAny.Release();
		}


		public static void ResultHandlerSyncReadDataUntilEndOfBankAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadDataUntilEndOfBankAny.RRU = rru;
			DataSyncReadDataUntilEndOfBankAny.ResultFlag = resultFlag;
			DataSyncReadDataUntilEndOfBankAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadDataUntilEndOfBankAny.EPCList = Copy(epcList);

			EventSyncReadDataUntilEndOfBankAny.Release();
		}


		public static void ResultHandlerSyncMultiReadDataAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncMultiReadDataAny.RRU = rru;
			DataSyncMultiReadDataAny.ResultFlag = resultFlag;
			DataSyncMultiReadDataAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncMultiReadDataAny.EPCList = Copy(epcList);

			EventSyncMultiReadDataAny.Release();
		}



		public static void ResultHandlerSyncReadAndAuthenticateAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadAndAuthenticateAny.RRU = rru;
			DataSyncReadAndAuthenticateAny.ResultFlag = resultFlag;
			DataSyncReadAndAuthenticateAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadAndAuthenticateAny.EPCList = Copy(epcList);

			EventSyncReadAndAuthenticateAny.Release();
		}


		public static void ResultHandlerSyncReadVarAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadVarAny.RRU = rru;
			DataSyncReadVarAny.ResultFlag = resultFlag;
			DataSyncReadVarAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadVarAny.EPCList = Copy(epcList);

			EventSyncReadVarAny.Release();
		}



		/// <summary>
		/// Internal rather than private, so other classes in the assembly may call it. The body is
		/// the same store-then-release sequence.
		/// </summary>
		internal static void ResultHandlerSyncReadDataSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadDataSpecific.RRU = rru;
			DataSyncReadDataSpecific.ResultFlag = resultFlag;
			DataSyncReadDataSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadDataSpecific.EPCList = Copy(epcList);

			EventSyncReadDataSpecific.Release();
		}


		internal static void ResultHandlerSyncReadAfterWriteSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadAfterWriteSpecific.RRU = rru;
			DataSyncReadAfterWriteSpecific.ResultFlag = resultFlag;
			DataSyncReadAfterWriteSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadAfterWriteSpecific.EPCList = Copy(epcList);

			EventSyncReadAfterWriteSpecific.Release();
		}



		private static void ResultHandlerSyncReadDataUntilEndOfBankSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadDataUntilEndOfBankSpecific.RRU = rru;
			DataSyncReadDataUntilEndOfBankSpecific.ResultFlag = resultFlag;
			DataSyncReadDataUntilEndOfBankSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadDataUntilEndOfBankSpecific.EPCList = Copy(epcList);


			EventSyncReadDataUntilEndOfBankSpecific.Release();
		}


		private static void ResultHandlerSyncMultiReadDataSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncMultiReadDataSpecific.RRU = rru;
			DataSyncMultiReadDataSpecific.ResultFlag = resultFlag;
			DataSyncMultiReadDataSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncMultiReadDataSpecific.EPCList = Copy(epcList);


			EventSyncMultiReadDataSpecific.Release();
		}



		private static void ResultHandlerSyncReadAndAuthenticateSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadAndAuthenticateSpecific.RRU = rru;
			DataSyncReadAndAuthenticateSpecific.ResultFlag = resultFlag;
			DataSyncReadAndAuthenticateSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadAndAuthenticateSpecific.EPCList = Copy(epcList);

			EventSyncReadAndAuthenticateSpecific.Release();
		}


		internal static void ResultHandlerSyncReadVarSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncReadVarSpecific.RRU = rru;
			DataSyncReadVarSpecific.ResultFlag = resultFlag;
			DataSyncReadVarSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncReadVarSpecific.EPCList = Copy(epcList);

			EventSyncReadVarSpecific.Release();
		}



		private static void ResultHandlerSyncWriteDataAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncWriteDataAny.RRU = rru;
			DataSyncWriteDataAny.ResultFlag = resultFlag;
			DataSyncWriteDataAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncWriteDataAny.EPCList = Copy(epcList);


			EventSyncWriteDataAny.Release();
		}


		private static void ResultHandlerSyncWriteDataSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncWriteDataSpecific.RRU = rru;
			DataSyncWriteDataSpecific.ResultFlag = resultFlag;
			DataSyncWriteDataSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncWriteDataSpecific.EPCList = Copy(epcList);


			EventSyncWriteDataSpecific.Release();
		}



		/// <summary>
		/// Handled exactly like the other EPC-list results; the list is passed to Copy as received,
		/// with no check on how many entries it has.
		/// </summary>
		private static void ResultHandlerSyncWriteEPCToSingleTag(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncWriteEPCToSingleTag.RRU = rru;
			DataSyncWriteEPCToSingleTag.ResultFlag = resultFlag;
			DataSyncWriteEPCToSingleTag.ExtendedResultFlag = extendedResultFlag;
			DataSyncWriteEPCToSingleTag.EPCList = Copy(epcList);


			EventSyncWriteEPCToSingleTag.Release();
		}


		private static void ResultHandlerSyncWriteMaskedDataAny(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncWriteMaskedDataAny.RRU = rru;
			DataSyncWriteMaskedDataAny.ResultFlag = resultFlag;
			DataSyncWriteMaskedDataAny.ExtendedResultFlag = extendedResultFlag;
			DataSyncWriteMaskedDataAny.EPCList = Copy(epcList);


			EventSyncWriteMaskedDataAny.Release();
		}


		private static void ResultHandlerSyncWriteMaskedDataSpecific(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataSyncWriteMaskedDataSpecific.RRU = rru;
			DataSyncWriteMaskedDataSpecific.ResultFlag = resultFlag;
			DataSyncWriteMaskedDataSpecific.ExtendedResultFlag = extendedResultFlag;
			DataSyncWriteMaskedDataSpecific.EPCList = Copy(epcList);


			EventSyncWriteMaskedDataSpecific.Release();
		}



		/// <summary>
		/// Carries no result flag. The only payload is the antenna port mask byte, stored
		/// unchanged; working out which ports it marks is left to the code that waits on
		/// EventGetAntennaList.
		/// </summary>
		private static void ResultHandlerGetAntennaList(CRRU4 rru, byte antennaPortMask)
		{
			DataGetAntennaList.RRU = rru;
			DataGetAntennaList.AntennaPortMask = antennaPortMask;

			EventGetAntennaList.Release();
		}




		private static void ResultHandlerSetAntenna(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetAntenna.RRU = rru;
			DataSetAntenna.ResultFlag = resultFlag;

			EventSetAntenna.Release();
		}


		private static void ResultHandlerSetFrequency(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetFrequency.RRU = rru;
			DataSetFrequency.ResultFlag = resultFlag;

			EventSetFrequency.Release();
		}


		/// <summary>
		/// Stores both the byte noise value and the signed 16-bit noise level. They arrive as
		/// separate arguments and are kept as given, without converting one into the other.
		/// </summary>
		private static void ResultHandlerGetNoiseValue(CRRU4 rru, tResultFlag resultFlag, byte noiseValue, short noiseLevel)
		{
			DataGetNoiseValue.RRU = rru;
			DataGetNoiseValue.ResultFlag = resultFlag;
			DataGetNoiseValue.NoiseValue = noiseValue;
			DataGetNoiseValue.NoiseLevel = noiseLevel;


			EventGetNoiseValue.Release();
		}



		private static void ResultHandlerCarrierOnOff(CRRU4 rru, tResultFlag resultFlag)
		{
			DataCarrierOnOff.RRU = rru;
			DataCarrierOnOff.ResultFlag = resultFlag;

			EventCarrierOnOff.Release();
		}


		/// <summary>
		/// Also has no result flag; the result is identified by its command ID. The payload bytes
		/// are duplicated into a new array of the same length, so later changes to the caller's
		/// data array do not show up in DataReaderCustomCommand.Data.
		/// </summary>
		private static void ResultHandlerReaderCustomCommand(CRRU4 rru, ushort resultCommandID, byte[] data)
		{
			DataReaderCustomCommand.RRU = rru;
			DataReaderCustomCommand.ResultCommandID = resultCommandID;

			// data.Length is read here, so a null data argument throws after RRU and
			// ResultCommandID were already updated, and EventCustomCommand is never released.
			DataReaderCustomCommand.Data = new byte[data.Length];
			Array.Copy(data, DataReaderCustomCommand.Data, data.Length);

			// The event is named EventCustomCommand but pairs with DataReaderCustomCommand.
			EventCustomCommand.Release();
		}



		/// <summary>
		/// Each of the three measurement handlers stores a single float and no flag. The value
		/// passes through untouched, with no scaling or rounding.
		/// </summary>
		private static void ResultHandlerMeasureTxPower(CRRU4 rru, float value)
		{
			DataMeasureTxPower.RRU = rru;
			DataMeasureTxPower.Value = value;

			EventMeasureTxPower.Release();
		}


		private static void ResultHandlerMeasureRxPower(CRRU4 rru, float value)
		{
			DataMeasureRxPower.RRU = rru;
			DataMeasureRxPower.Value = value;

			EventMeasureRxPower.Release();
		}



		private static void ResultHandlerMeasureVSWR(CRRU4 rru, float value)
		{
			DataMeasureVSWR.RRU = rru;
			DataMeasureVSWR.Value = value;

			EventMeasureVSWR.Release();
		}


		private static void ResultHandlerStartInventory(CRRU4 rru, tResultFlag resultFlag)
		{
			DataStartInventory.RRU = rru;
			DataStartInventory.ResultFlag = resultFlag;

			EventStartInventory.Release();
		}


		/// <summary>
		/// Opening a tag reports through the same flag, extended mask and EPC list fields as the
		/// synchronous tag operations above.
		/// </summary>
		private static void ResultHandlerOpenNoninventoriedTag(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataOpenNoninventoriedTag.RRU = rru;
			DataOpenNoninventoriedTag.ResultFlag = resultFlag;
			DataOpenNoninventoriedTag.ExtendedResultFlag = extendedResultFlag;
			DataOpenNoninventoriedTag.EPCList = Copy(epcList);

			EventOpenNoninventoriedTag.Release();
		}


		private static void ResultHandlerOpenNoninventoriedTagAndSJ5511AuthenticateOBU(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU.RRU = rru;
			DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ResultFlag = resultFlag;
			DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU.ExtendedResultFlag = extendedResultFlag;
			DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU.EPCList = Copy(epcList);


			EventOpenNoninventoriedTagAndSJ5511AuthenticateOBU.Release();
		}


		private static void ResultHandlerOpenSpecificTag(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList)
		{
			DataOpenSpecificTag.RRU = rru;
			DataOpenSpecificTag.ResultFlag = resultFlag;
			DataOpenSpecificTag.ExtendedResultFlag = extendedResultFlag;
			DataOpenSpecificTag.EPCList = Copy(epcList);

			EventOpenSpecificTag.Release();
		}


		/// <summary>
		/// The select command result carries only the flag; the NAK handler further down is handled
		/// the same way.
		/// </summary>
		private static void ResultHandlerTxGen2CommandSelect(CRRU4 rru, tResultFlag resultFlag)
		{
			DataTxGen2CommandSelect.RRU = rru;
			DataTxGen2CommandSelect.ResultFlag = resultFlag;

			EventTxGen2CommandSelect.Release();
		}



		/// <summary>
		/// Both the PC words and the EPC are duplicated. The EPC is rebuilt as a new CEPC from what
		/// epc.GetEPC() returns, and the PC array is copied with Array.Copy into a fresh array.
		/// </summary>
		private static void ResultHandlerTxGen2CommandACK(CRRU4 rru, tResultFlag resultFlag, ushort[] pc, CEPC epc)
		{
			DataTxGen2CommandACK.RRU = rru;
			DataTxGen2CommandACK.ResultFlag = resultFlag;
			// A null epc throws here, leaving RRU and ResultFlag updated, PC still holding the
			// previous result, and the event not released.
			DataTxGen2CommandACK.EPC = new CEPC(epc.GetEPC());

			DataTxGen2CommandACK.PC = new ushort[pc.Length];
			Array.Copy(pc, DataTxGen2CommandACK.PC, pc.Length);

			EventTxGen2CommandACK.Release();
		}


		/// <summary>
		/// Keeps the frequency and channel time that came with the result alongside the flag. Both
		/// are stored as received.
		/// </summary>
		private static void ResultHandlerSelectFrequencyAndSwitchCarrierOn(CRRU4 rru, tResultFlag resultFlag, uint frequency, ushort channelTime)
		{
			DataSelectFrequencyAndSwitchCarrierOn.RRU = rru;
			DataSelectFrequencyAndSwitchCarrierOn.ResultFlag = resultFlag;
			DataSelectFrequencyAndSwitchCarrierOn.Frequency = frequency;
			DataSelectFrequencyAndSwitchCarrierOn.ChannelTime = channelTime;

			EventSelectFrequencyAndSwitchCarrierOn.Release();
		}


		/// <summary>
		/// The QueryXY entries go into a new array of equal length. Array.Copy duplicates each
		/// element, which copies the data itself for a value type but only the reference for a
		/// reference type.
		/// </summary>
		private static void ResultHandlerGetQueryXY(CRRU4 rru, tResultFlag resultFlag, tQueryXY[] queryXY)
		{
			DataGetQueryXY.RRU = rru;
			DataGetQueryXY.ResultFlag = resultFlag;
			DataGetQueryXY.QueryXY = new tQueryXY[queryXY.Length];

			Array.Copy(queryXY, DataGetQueryXY.QueryXY, queryXY.Length);

			EventGetQueryXY.Release();
		}


		private static void ResultHandlerSetQueryXY(CRRU4 rru, tResultFlag resultFlag)
		{
			DataSetQueryXY.RRU = rru;
			DataSetQueryXY.ResultFlag = resultFlag;

			EventSetQueryXY.Release();
		}


		private static void ResultHandlerTxGen2CommandNAK(CRRU4 rru, tResultFlag resultFlag)
		{
			DataTxGen2CommandNAK.RRU = rru;
			DataTxGen2CommandNAK.ResultFlag = resultFlag;

			EventTxGen2CommandNAK.Release();
		}


		/// <summary>
		/// The random number returned with the ReqRN result is kept in RN for the waiting side.
		/// </summary>
		private static void ResultHandlerTxGen2CommandReqRN(CRRU4 rru, tResultFlag resultFlag, ushort rn)
		{
			DataTxGen2CommandReqRN.RRU = rru;
			DataTxGen2CommandReqRN.ResultFlag = resultFlag;
			DataTxGen2CommandReqRN.RN = rn;


			EventTxGen2CommandReqRN.Release();
		}


		/// <summary>
		/// Stores the handle delivered with the Access result. The Read, Write, Kill, Lock and
		/// BlockWrite handlers below also store a handle and a tag error code next to the flag.
		/// </summary>
		private static void ResultHandlerTxGen2CommandAccess(CRRU4 rru, tResultFlag resultFlag, ushort handle)
		{
			DataTxGen2CommandAccess.RRU = rru;
			DataTxGen2CommandAccess.ResultFlag = resultFlag;
			DataTxGen2CommandAccess.Handle = handle;


			EventTxGen2CommandAccess.Release();
		}


		/// <summary>
		/// Read is the only handle-based handler that carries a payload. The words read are copied
		/// into a new ushort array; an empty array yields an empty copy, and a null one throws
		/// before the release.
		/// </summary>
		private static void ResultHandlerTxGen2CommandRead(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle, ushort[] data)
		{
			DataTxGen2CommandRead.RRU = rru;
			DataTxGen2CommandRead.ResultFlag = resultFlag;
			DataTxGen2CommandRead.TagErrorCode = tagErrorCode;
			DataTxGen2CommandRead.Handle = handle;

			DataTxGen2CommandRead.Data = new ushort[data.Length];
			Array.Copy(data, DataTxGen2CommandRead.Data, data.Length);


			EventTxGen2CommandRead.Release();
		}


		/// <summary>
		/// Write, Kill, Lock and BlockWrite share one shape: flag, tag error code and handle are
		/// written in that order, then the release.
		/// </summary>
		private static void ResultHandlerTxGen2CommandWrite(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle)
		{
			DataTxGen2CommandWrite.RRU = rru;
			DataTxGen2CommandWrite.ResultFlag = resultFlag;
			DataTxGen2CommandWrite.TagErrorCode = tagErrorCode;
			DataTxGen2CommandWrite.Handle = handle;

			EventTxGen2CommandWrite.Release();
		}


		private static void ResultHandlerTxGen2CommandKill(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle)
		{
			DataTxGen2CommandKill.RRU = rru;
			DataTxGen2CommandKill.ResultFlag = resultFlag;
			DataTxGen2CommandKill.TagErrorCode = tagErrorCode;
			DataTxGen2CommandKill.Handle = handle;

			EventTxGen2CommandKill.Release();
		}


		private static void ResultHandlerTxGen2CommandLock(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle)
		{
			DataTxGen2CommandLock.RRU = rru;
			DataTxGen2CommandLock.ResultFlag = resultFlag;
			DataTxGen2CommandLock.TagErrorCode = tagErrorCode;
			DataTxGen2CommandLock.Handle = handle;


			EventTxGen2CommandLock.Release();
		}


		/// <summary>
		/// Last handler in the set. Like the others, it releases EventTxGen2CommandBlockWrite only
		/// after all four fields are in place.
		/// </summary>
		private static void ResultHandlerTxGen2CommandBlockWrite(CRRU4 rru, tResultFlag resultFlag, tTagErrorCode tagErrorCode, ushort handle)
		{
			DataTxGen2CommandBlockWrite.RRU = rru;
			DataTxGen2CommandBlockWrite.ResultFlag = resultFlag;
			DataTxGen2CommandBlockWrite.TagErrorCode = tagErrorCode;
			DataTxGen2CommandBlockWrite.Handle = handle;

			EventTxGen2CommandBlockWrite.Release();
		}
	}
}
