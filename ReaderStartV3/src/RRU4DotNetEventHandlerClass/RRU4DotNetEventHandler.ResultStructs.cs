/*
 * Declares the result structs, one per reader command. They are nested inside the static partial
 * RRU4DotNetEventHandler class, so code refers to them as RRU4DotNetEventHandler.StructName. Every
 * struct starts with a CRRU4 field named RRU and then adds the fields for that command. Most
 * structs also hold a tResultFlag, but plain readings such as temperature, versions, uptime in
 * milliseconds and the Measure values do not. The structs hold data only, with no constructors,
 * methods or checks, so an instance contains exactly what the code that fills it assigns.
 */
using System;
using RRU4DotNet;

namespace RRU4DotNetEventHandlerClass
{
    static partial class RRU4DotNetEventHandler
    {
		#region Public Structs

		/// <summary>
		/// First of the AnySync shape: a tResultFlag plus a tStartStopHeartbeatFlag, with no tag
		/// list. Every StructASync struct whose name ends in AnySync has these same three fields,
		/// and so do StructASyncGetEPCsSync and StructASyncGetRawEPCsSync. Changing one of them
		/// without the others breaks that uniformity.
		/// </summary>
		public struct StructASyncAuthenticateAnySync
        {
            /// <summary>
            /// RRU is a reference field, so a default-initialized struct (new StructX(), a fresh
            /// array element or an unassigned field) holds null here until something assigns it.
            /// The same applies to RRU in every struct below.
            /// </summary>
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        /// <summary>
        /// First of the AnyASync shape: ComingGoingFlag and an ExtendedResultFlag of the mask type
        /// take the place of the plain result flag and heartbeat flag, and tag data travels in
        /// EPCList. All eight structs ending in AnyASync share exactly these four fields.
        /// </summary>
        public struct StructASyncBlockEraseAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            /// <summary>
            /// Arrays are reference types, so copying this struct copies only the array reference.
            /// Both copies then share the same tEPCListEntry elements, and a change made through
            /// one is visible through the other. A default instance holds null here, not an empty
            /// array.
            /// </summary>
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncBlockEraseAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncBlockPermalockAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncBlockPermalockAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        /// <summary>
        /// Has the same three fields as the AnySync structs even though the name has no Any, and
        /// carries no EPC list of its own.
        /// </summary>
        public struct StructASyncGetEPCsSync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncGetRawEPCsSync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        /// <summary>
        /// Unlike the other ASync structs, this one carries a numeric payload. TagRate is a UInt16,
        /// so it ranges from 0 to 65535 and cannot be negative.
        /// </summary>
        public struct StructASyncGetTagRate
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public UInt16 TagRate;
        }

        public struct StructASyncKillAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncKillAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncLockAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncLockAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncMultiReadDataAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncReadAndAuthenticateAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncReadBufferAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncReadBufferAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncReadDataAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncReadDataAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncReadDataUntilEndOfBankAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncReadVarAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncReadVarAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        /// <summary>
        /// Holds only RRU and the result flag, without the heartbeat flag or EPC list the other
        /// ASync structs carry.
        /// </summary>
        public struct StructASyncStopCommand
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructASyncUntraceableAnyASync
        {
            public CRRU4 RRU;
            public tComingGoingFlag ComingGoingFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructASyncUntraceableAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncWriteDataAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        public struct StructASyncWriteMaskedDataAnySync
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tStartStopHeartbeatFlag StartStopHeartbeatFlag;
        }

        /// <summary>
        /// Uses the plain acknowledgement shape, RRU plus a tResultFlag. Many structs below repeat
        /// it exactly, including CarrierOnOff, ClearErrorStatus, the FirmwareUpdate steps, several
        /// HSM structs and most Set structs.
        /// </summary>
        public struct StructActivateBuzzer
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructCarrierOnOff
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructClearErrorStatus
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// Has the same four fields as the StructSync structs (flag, extended flag mask, EPC list)
        /// even though its name has no Sync.
        /// </summary>
        public struct StructDirectBulkGetEPCs
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// The result carries only the flag; no password value comes back in it.
        /// </summary>
        public struct StructEnterConfigPassword
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// The three firmware update structs have identical fields but are distinct types. One
        /// cannot be assigned to another, so the compiler keeps the prepare, transmit and flash
        /// results apart.
        /// </summary>
        public struct StructFirmwareUpdateFlash
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructFirmwareUpdatePrepare
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructFirmwareUpdateTransmitData
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// Actionlist is a single byte, 0 to 255, and is the only payload besides the flag. The
        /// Clear and Set actionlist structs below use the same field.
        /// </summary>
        public struct StructGPIOAddActionToActionlist
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Actionlist;
        }

        /// <summary>
        /// IOCard, Input and Edge are each one byte. Despite the struct name, there is no
        /// Actionlist field here.
        /// </summary>
        public struct StructGPIOAssignInputToActionlist
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte IOCard;
            public byte Input;
            public byte Edge;
        }

        public struct StructGPIOClearActionlist
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Actionlist;
        }

        public struct StructGPIOGetActionlist
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Actionlist;
            /// <summary>
            /// A jagged array: each inner byte[] has its own length and can be null independently
            /// of the others. The outer array itself is null in a default instance.
            /// </summary>
            public byte[][] Actions;
        }

        /// <summary>
        /// Holds five separate 16-bit values for one IOCard: physical, logic and debounced inputs,
        /// and logic and physical outputs. Each value ranges from 0 to 65535.
        /// </summary>
        public struct StructGPIOGetIOData
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte IOCard;
            public UInt16 PhysicalInputs;
            public UInt16 LogicInputs;
            public UInt16 DebouncedInputs;
            public UInt16 LogicOutputs;
            public UInt16 PhysicalOutputs;
        }

        public struct StructGPIOSetActionlist
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Actionlist;
        }

        public struct StructGPIOSetOutput
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte IOCard;
            public byte Output;
        }

        /// <summary>
        /// Has no result flag, only three byte counts, each 0 to 255. The matching Set struct
        /// further down returns only a flag and does not echo these values.
        /// </summary>
        public struct StructGetASyncObservedListParameters
        {
            public CRRU4 RRU;
            public byte ObservedGlimpsedTimeoutCount;
            public byte ObservedThresholdCount;
            public byte ObservedTimeoutCount;
        }

        public struct StructGetActiveParameterSet
        {
            public CRRU4 RRU;
            public byte ParameterSet;
        }

        public struct StructGetAntennaList
        {
            public CRRU4 RRU;
            /// <summary>
            /// A single byte, so this mask has room for eight bits.
            /// </summary>
            public byte AntennaPortMask;
        }

        public struct StructGetCableLossAndAntennaGain
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
            public byte CableLoss;
            /// <summary>
            /// CableLoss is an unsigned byte (0 to 255), while AntennaGain is an SByte (-128 to
            /// 127). Only the gain can therefore hold a negative value.
            /// </summary>
            public SByte AntennaGain;
        }

        public struct StructGetCommunicationStandard
        {
            public CRRU4 RRU;
            public tCommunicationStandard CommunicationStandard;
        }

        public struct StructGetCommunicationStandardList
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// The list length is not fixed; callers read it from the array, which is null in a
            /// default instance.
            /// </summary>
            public tCommunicationStandard[] CommunicationStandardList;
        }

        public struct StructGetDefaultParameterSet
        {
            public CRRU4 RRU;
            public byte ParameterSet;
        }

        /// <summary>
        /// String fields default to null, not to an empty string, when the struct is
        /// default-initialized. The same holds for every String field in this file.
        /// </summary>
        public struct StructGetDeviceSerialNumber
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public String SerialNumber;
            public String Revision;
        }

        public struct StructGetDeviceTypeNumber
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public String TypeNumber;
        }

        public struct StructGetERPPower
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
            public byte ERPPower;
        }

        public struct StructGetETSIPortChannelList
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
            /// <summary>
            /// The channel list is returned together with the Port it belongs to. Its length comes
            /// from the array, not from a separate count field.
            /// </summary>
            public byte[] ChannelList;
        }

        public struct StructGetErrorStatus
        {
            public CRRU4 RRU;
            /// <summary>
            /// A single uint, so up to 32 bits of status fit in it.
            /// </summary>
            public uint ErrorStatus;
        }

        public struct StructGetExtendedResultFlag
        {
            public CRRU4 RRU;
            public tExtendedResultFlagMask ExtendedResultFlag;
        }

        public struct StructGetHwVersion
        {
            public CRRU4 RRU;
            public String CPUDescription;
            public String PADescription;
            /// <summary>
            /// The name ModulDesciptionList is used as spelled. It is a string array, so it can
            /// hold any number of entries, including none, and is null by default.
            /// </summary>
            public String[] ModulDesciptionList;
        }

        public struct StructGetInitialQ
        {
            public CRRU4 RRU;
            public byte InitialQ;
        }

        public struct StructGetLEDMode
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tLEDMode LEDMode;
        }

        public struct StructGetLicenseKey
        {
            public CRRU4 RRU;
            public String LicenseKey;
        }

        public struct StructGetMaxAirCommErrorCount
        {
            public CRRU4 RRU;
            public byte MaxAirCommErrorCount;
        }

        public struct StructGetMode
        {
            public CRRU4 RRU;
            public tCommandFunctionMode CommandFunctionMode;
        }

        public struct StructGetNoiseValue
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte NoiseValue;
            /// <summary>
            /// NoiseValue is an unsigned byte, while NoiseLevel is a signed Int16 ranging from
            /// -32768 to 32767. Only NoiseLevel can be negative.
            /// </summary>
            public Int16 NoiseLevel;
        }

        public struct StructGetParameterByConfigID
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tConfigId ConfigID;
            /// <summary>
            /// Whatever item ConfigID names, its value travels as an unsigned 32-bit number, 0 to
            /// 4294967295.
            /// </summary>
            public uint Value;
        }

        public struct StructGetPortMultiplexSequenceAndExposureTime
        {
            public CRRU4 RRU;
            /// <summary>
            /// The only payload is the array of entries. There is no separate count and no result
            /// flag.
            /// </summary>
            public tPortMultiplexAndExposureTimeListEntry[] PortMultiplexAndExposureTimeList;
        }

        public struct StructGetProfile
        {
            public CRRU4 RRU;
            public byte ProfileNumber;
        }

        public struct StructGetProfileList
        {
            public CRRU4 RRU;
            public tProfileListEntry[] ProfileList;
        }

        public struct StructGetQueryXY
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tQueryXY[] QueryXY;
        }

        /// <summary>
        /// Sel, Session and Target are three independent bytes. The Set counterpart returns only a
        /// flag.
        /// </summary>
        public struct StructGetSelSessionAndTarget
        {
            public CRRU4 RRU;
            public byte Sel;
            public byte Session;
            public byte Target;
        }

        public struct StructGetSelectFilterData
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Filter;
            public tOnOffFlag OnOffFlag;
            public byte Target;
            public byte Action;
            public tTagMemoryBank TagMemoryBank;
            /// <summary>
            /// BitPointer is a uint, so its range reaches far past MaskBitLength's maximum of 255.
            /// </summary>
            public uint BitPointer;
            /// <summary>
            /// No field ties MaskBitLength to MaskData.Length, so the two are set independently. A
            /// byte length tops out at 255 bits, while the array can be any size.
            /// </summary>
            public byte MaskBitLength;
            public byte[] MaskData;
        }

        public struct StructGetSelectFilterOnOff
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Filter;
            public tOnOffFlag OnOffFlag;
        }

        /// <summary>
        /// High, Low and Sub are UInt16 values and Build is a uint. The Ex variant below keeps the
        /// first three and replaces Build with a String Hash.
        /// </summary>
        public struct StructGetSwVersion
        {
            public CRRU4 RRU;
            public UInt16 High;
            public UInt16 Low;
            public UInt16 Sub;
            public uint Build;
        }

        public struct StructGetSwVersionEx
        {
            public CRRU4 RRU;
            public UInt16 High;
            public UInt16 Low;
            public UInt16 Sub;
            public String Hash;
        }

        public struct StructGetTemperature
        {
            public CRRU4 RRU;
            /// <summary>
            /// Temperature is a signed Int16, so values below zero fit, down to -32768.
            /// </summary>
            public Int16 Temperature;
        }

        public struct StructGetTime
        {
            public CRRU4 RRU;
            public uint Seconds;
        }

        /// <summary>
        /// Has no result flag, unlike the seconds variant below.
        /// </summary>
        public struct StructGetUptimeInMilliseconds
        {
            public CRRU4 RRU;
            /// <summary>
            /// The uint maximum, 4294967295 milliseconds, is 4294967.295 seconds, about 49.7 days.
            /// Longer uptimes cannot be represented in this field.
            /// </summary>
            public uint MilliSeconds;
        }

        public struct StructGetUptimeInSeconds
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// The same uint holds up to 4294967295 seconds, about 136 years, so the seconds
            /// variant has far more headroom than the milliseconds one.
            /// </summary>
            public uint Seconds;
        }

        public struct StructHSMAuthenticate
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructHSMDecrypt
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// Plaintext and Ciphertext below are byte arrays whose length comes from the array
            /// itself. Both are null in a default instance.
            /// </summary>
            public byte[] Plaintext;
        }

        public struct StructHSMEncrypt
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte[] Ciphertext;
        }

        public struct StructHSMGetChallenge
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte[] Challenge;
        }

        public struct StructHSMGetRandomData
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte[] RandomData;
        }

        public struct StructHSMSetAESKey
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructHSMSetPublicCertificate
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructHSMSetWrappingKey
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// Port and AntennaCount are bytes, while AntennaID is wider at UInt16 (0 to 65535).
        /// </summary>
        public struct StructKRAIGetPortInfo
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
            public UInt16 AntennaID;
            public byte AntennaCount;
        }

        /// <summary>
        /// Unlike StructGetSwVersion, this struct carries a result flag and names its parts Major,
        /// Minor and Patch, with a uint Build.
        /// </summary>
        public struct StructKRAIGetSwVersion
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public UInt16 Major;
            public UInt16 Minor;
            public UInt16 Patch;
            public uint Build;
        }

        public struct StructKRAIInitializePort
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
        }

        public struct StructKRAISetLED
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
            public byte LEDNumber;
        }

        public struct StructLoadFactoryDefaults
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// The Measure structs hold one single-precision float and no result flag, so the value
        /// keeps about seven significant decimal digits.
        /// </summary>
        public struct StructMeasureRxPower
        {
            public CRRU4 RRU;
            public float Value;
        }

        public struct StructMeasureTxPower
        {
            public CRRU4 RRU;
            public float Value;
        }

        public struct StructMeasureVSWR
        {
            public CRRU4 RRU;
            public float Value;
        }

        /// <summary>
        /// This struct and the two Open structs after it use the four-field Sync shape (flag,
        /// extended flag mask, EPC list).
        /// </summary>
        public struct StructOpenNoninventoriedTag
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructOpenSpecificTag
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// The only struct that returns a ResultCommandID (ushort, 0 to 65535) and raw Data bytes.
        /// It has no result flag, and interpreting Data is left to whoever reads it.
        /// </summary>
        public struct StructReaderCustomCommand
        {
            public CRRU4 RRU;
            public ushort ResultCommandID;
            public byte[] Data;
        }

        public struct StructRebootSystem
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSaveActiveParameterSet
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// Returns the Frequency as a uint and ChannelTime as a UInt16 alongside the flag.
        /// </summary>
        public struct StructSelectFrequencyAndSwitchCarrierOn
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public uint Frequency;
            public UInt16 ChannelTime;
        }

        /// <summary>
        /// Carries only the flag and does not echo the three observed-list counts that
        /// StructGetASyncObservedListParameters holds.
        /// </summary>
        public struct StructSetASyncObservedListParameters
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetActiveParameterSet
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetAntenna
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// Carries the port number alongside the flag, so results for different ports stay
        /// distinguishable. StructSetERPPower and StructSetETSIPortChannelList do the same.
        /// </summary>
        public struct StructSetCableLossAndAntennaGain
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
        }

        public struct StructSetCommunicationStandard
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetConfigPassword
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetDefaultParameterSet
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetERPPower
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
        }

        public struct StructSetETSIPortChannelList
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Port;
        }

        public struct StructSetExtendedResultFlag
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetFrequency
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetInitialQ
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// LEDNumber is the only payload besides the flag. StructKRAISetLED additionally carries
        /// the Port.
        /// </summary>
        public struct StructSetLED
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte LEDNumber;
        }

        public struct StructSetLEDMode
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetLicenseKey
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetMaxAirCommErrorCount
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetMode
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetParameterByConfigID
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// Echoes the ConfigID but, unlike the Get counterpart, carries no Value.
            /// </summary>
            public tConfigId ConfigID;
        }

        public struct StructSetPortMultiplexSequenceAndExposureTime
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetProfile
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetQueryXY
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetSelSessionAndTarget
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructSetSelectFilterData
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// Returns the Filter index so that results for different filters stay distinguishable.
            /// StructSetSelectFilterOnOff does the same.
            /// </summary>
            public byte Filter;
        }

        public struct StructSetSelectFilterOnOff
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public byte Filter;
        }

        public struct StructSetTime
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        public struct StructStartInventory
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
        }

        /// <summary>
        /// First of the Sync shape: result flag, extended flag mask and EPC list. Every StructSync
        /// struct down to the end of the file has exactly these four fields.
        /// </summary>
        public struct StructSyncAuthenticateAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            /// <summary>
            /// Typed as tExtendedResultFlagMask, the same type the AnyASync and Open structs use
            /// for this field.
            /// </summary>
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncAuthenticateSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Each Any struct and its Specific partner have identical fields. Only the type name tells
        /// their results apart.
        /// </summary>
        public struct StructSyncBlockEraseAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncBlockEraseSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncBlockPermalockAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncBlockPermalockSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Has no Any or Specific suffix but keeps the same four fields.
        /// </summary>
        public struct StructSyncGetEPCs
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncKillAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncKillSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncLockAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncLockSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncMultiReadDataAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncMultiReadDataSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// This Specific struct has no Any counterpart among these structs.
        /// </summary>
        public struct StructSyncRSSILEDBarSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadAfterWriteAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadAfterWriteSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadAndAuthenticateAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        public struct StructSyncReadAndAuthenticateSpecific
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

        /// <summary>
        /// Has no Specific counterpart among these structs. Its fields match the other Sync structs
        /// exactly.
        /// </summary>
        public struct StructSyncReadBufferAny
        {
            public CRRU4 RRU;
            public tResultFlag ResultFlag;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tEPCListEntry[] EPCList;
        }

		#endregion
	}
}
