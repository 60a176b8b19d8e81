// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// Types of the SDK surface: enums hold the members the program names; where it names one outcome
// several ways the names share one value, success is 0, every other outcome has its own value.
using System;
using System.Linq;

namespace RRU4DotNet
{
    public enum tReaderErrorCode
    {
        SUCCESS = 0, Success = 0, Successful = 0, OK = 0, OKAY = 0, NoError = 0, NO_ERROR = 0, ERR_NO_ERROR = 0, ERROR_NOERROR = 0,
        E_NO_ERROR = 0, EC_OK = 0, HR_OK = 0, RC_OK = 0, RCE_OK = 0, RCE_NO_ERROR = 0, REC_NoError = 0, RRE_OK = 0, RREC_NoError = 0,
        RREC_SUCCESS = 0, RREC_Success = 0, RREC_UNDEFINED = 0, RR_SUCCESS = 0, RR_ERROR_SUCCESS = 0, RR_ERROR_NO_ERROR = 0,
        RRU_OK = 0, RRU_SUCCESS = 0, RRU_ERROR_OK = 0, RRU_ERR_SUCCESS = 0, RRU_ReaderSuccess = 0, RRU4_NO_ERROR = 0, RRU4ERR_SUCCESS = 0,
        RRU4DotNet_ErrorNone = 0, RRU4DotNet_OK = 0, READER_ERR_OK = 0, READERERR_SUCCESS = 0, READER_TRANSACTION_COMPLETED = 0,
        ReaderSuccess = 0, ReaderOKErr = 0, ReaderErrorCodeOk = 0, ReaderErrorCode_NoError = 0, eReaderErrorCode_OK = 0, eReaderNoError = 0,
        rrcNoError = 0, g0_NoError = 0, CMD_NoError = 0, PM_readerErrorCode_NoErrors = 0, SE_COMMAND_SUCCESS = 0, UHF_READER_RSP_OK = 0,
        RCP_V2_OK = 0, RCPROT_GPIO_ERROR_CODE_NONE = 0, RCPROT_IEC18000_ERROR_CODE_NONE = 0, RCPROT_KRAI_ERROR_CODE_NONE = 0, RCP_ERC_NO_ERROR = 0,
        RCP_ERC_COMMUNICATION_ERROR = 1, RCP_ERC_NOT_INITIALIZED, RCP_ERC_NO_MEMORY, RCP_ERC_NO_VALID_HANDLE, RCP_ERC_WRONG_PARAMETERS,
        CommandNotAllowedInCurrentProfile,
    }

    public enum tResultFlag
    {
        SUCCESS = 0, Success = 0, Successful = 0, OK = 0, Ok = 0, OKAY = 0, FLAG_OK = 0, FLAG_SUCCESS = 0, flgSUCCESS = 0, RF_OK = 0,
        RF_SUCCESS = 0, RF_Success = 0, RF_NO_ERROR = 0, RF_ACK = 0, RFO_SUCCESS = 0, RRFC_Success = 0, RRU_OK = 0, RRU_SUCCESS = 0,
        RRU_OPERATION_SUCCESS = 0, RRU4_OK = 0, RRU4ERR_OK = 0, RRU4DOTNET_NO_ERROR = 0, RR_SUCCESS = 0, RR_RESULTFLAG_SUCCESSFUL = 0,
        RESULT_SUCCESS = 0, RESULT_NO_ERROR = 0, RESULT_FINISHED = 0, RESULTFLAG_SUCCESS = 0, ResultOk = 0, ResultFlagOk = 0,
        STATUS_SUCCESS = 0, OPERATION_SUCCESSFUL = 0, PM_resultFlag_NoErrors = 0, RCU_RESULT_OK = 0, RFID_NO_ERROR = 0, SUCCESS_EPC = 0,
        eResultFlag_NoError = 0, eSuccessful = 0, rfSuccessful = 0, g0_NoError = 0, RCP_ERR_NO_ERROR = 0,
        RCP_ERR_ACCESS = 1, RCP_ERR_ANT, RCP_ERR_CRC, RCP_ERR_FIRMWARE_REJECTED, RCP_ERR_MUL, RCP_ERR_NON_SPEC, RCP_ERR_NO_ANT,
        // 8: no (more) tag answered; the reader reports it after the last tag of a round
        RCP_ERR_NO_TAG = 8, RF_NO_TAG_FOUND = 8, RESULT_NO_TAG_FOUND = 8, eResultFlag_NoTransponderFound = 8,
        RCP_ERR_NO_CARRIER = 9, RCP_ERR_NO_DATA, RCP_ERR_NO_FRQ, RCP_ERR_NO_HANDLE, RCP_ERR_NO_LIC, RCP_ERR_NO_PROFILE, RCP_ERR_NO_STD,
        RCP_ERR_OUT_OF_RANGE, RCP_ERR_WRONG_CFM,
        // 18: a running tag access was stopped
        ContinuousReadStopped = 18,
        RCP_ERR_WRONG_LICENSE_KEY = 19, ERROR_ACTION, FLAG_INVALID_IO_CONFIGURATION, RESULT_TAGS_MEMORYBANK_OUTOFRANGE,
        RESULT_TAG_SEARCH_PARTIAL_RESPONSE, RESULT_TRANSMIT_ERROR, RESULT_UNKNOWN_ERROR, eResultFlag_NotSupportedByReader,
    }

    public enum tTagErrorCode
    {
        SUCCESS = 0, ERR_SUCCESS = 0, GET_ACCESS_FAILED_SUCCESS = 0, None = 0, RRU_OK = 0, RRU_SUCCESS = 0, RRU_TAG_SUCCESS = 0,
        TAG_ERR_OK = 0, TAG_NO_ERROR = 0, TagNoError = 0, TagBackscatterNoErrorcode = 0, eNoTagError = 0, eTagErrorCode_NoError = 0,
        tecNoError = 0, RCP_TAG_ERC_NO_ERROR = 0,
        RCP_TAG_ERC_ACCESS_DENIED = 1, RCP_TAG_ERC_CMD_NOT_ENCAPSULATED, RCP_TAG_ERC_CRYPTO_SUITE_ERROR, RCP_TAG_ERC_INSUFFICIENT_POWER,
        RCP_TAG_ERC_INSUFFICIENT_PRIVILEGES, RCP_TAG_ERC_MEMORY_LOCKED, RCP_TAG_ERC_MEMORY_OVERRUN, RCP_TAG_ERC_NON_SPECIFIC_ERROR,
        RCP_TAG_ERC_NOT_SUPPORTED, RCP_TAG_ERC_NO_ANSWER, RCP_TAG_ERC_OTHER_ERROR, RCP_TAG_ERC_RESPONSE_BUFFER_OVERFLOW,
        RCP_TAG_ERC_SECURE_COMM_TIMEOUT, RCP_TAG_ERC_UNSPECIFIED_ERROR, RCP_TAG_ERC_VERIFY_FAILED, WriteDataOverflowOrMemoryLocked,
        WriteDataSuccessWriteVerifyError,
    }

    // Gen2 numbering of the banks
    public enum tTagMemoryBank : byte
    {
        RESERVED = 0, tbRESERVED = 0, MemoryBankRFU = 0,
        MB_EPC = 1, eTagMemoryBank_EPC = 1, MemoryBankEPC = 1,
        MB_TIDorATTRIBUTEFILE = 2, MemoryBankTID = 2, TagMemoryBankTID = 2,
        USER = 3, MB_USER = 3, MemoryBankUser = 3,
    }

    public enum tOnOffFlag : byte { OOF_OFF = 0, Off = 0, OOF_ON = 1, On = 1 }
    public enum tStartStopHeartbeatFlag : byte { RCP_FLAG_START = 1, RCP_FLAG_STOP = 2, STOP = 2, RCP_FLAG_HEARBEAT = 3, HEARTBEAT = 3 }
    public enum tComingGoingFlag : byte { GOING = 0, COMING = 1, FlagSet = 1, DATACHANGING = 2 }
    public enum tCommandFunctionMode : byte { CFM_BASIC_MODE = 0, Command = 0, fmReader = 0, CFM_DIRECT_MODE = 1, fmSpectralScan = 2 }
    public enum tCommunicationStandard : byte { Undefined = 0, FixSetNotInitialized = 1 }
    public enum tCommunicationType { Ethernet, COM }
    public enum tUartStopBits { Bit1 }
    public enum tUartParity { No }
    public enum tUartFlowControl { FlowControlNone, FlowControlHardware }
    public enum tAESMode : byte { tAESMode_ECB, tAESMode_CBC }
    public enum tHSMWrappingAlgorithm : byte { UNKNOWN }
    public enum tHSMDiversifyAlgorithm : byte { HSMCODEDiversifyAES }
    public enum tInternalError { Reader_Communication_Error = 1, Reader_Communication_Lost }
    public enum tConnectable { CONNECTABLE_FAILED, CONNECTABLE_OK }
    [Flags] public enum tAntennaPortMask : byte { ap1 = 1, ap2 = 2, ap3 = 4, ap4 = 8 }
    public enum tLEDMode : byte { }
    public enum tRSSILedBarControlFlag : byte { }
    public enum tErrorMessageId : ushort { }
    public enum eRRU4Configurator : ushort { GetConfig, SetConfig, GetInterfaceStatus, SetInterfaceStatus }

    // codes of the commands that can stand in a GPIO action list (first two bytes of an action, little-endian)
    public enum tCommandId : ushort { CMD_SetLED = 0x0101, CMD_ActivateBuzzer, CMD_GPIOSetOutput, CMD_ASyncGetEPCs, CMD_ASyncStopCommand }

    [Flags]
    public enum tExtendedResultFlagMask : uint
    {
        EXTFLAG_NONE = 0, ERF_SELECT_EPC_IDENTIFIER_PORT = 1, ERF_IPJ_USE_SL_COMMAND = 2, EXTENDED_RESULT_FLAG_ADDITIONAL_HEARTBEAT = 4,
        EXTENDED_RESULT_FLAG_CONFIDENCE_TAGPHASE = 8, eExtendedResultFlagMask_PhaseInformationMask = 8, EXTENDED_RESULT_FLAG_FREQUENCY = 0x10,
        EXTENDED_RESULT_FLAG_SINGULATION_INFO = 0x20, EXTENDED_RESULT_FLAG_USER_MEM_INFO = 0x40, eExtendedResultFlagMask_RSSIMask = 0x80,
    }

    // the group of a config id is in bits 12-15
    public enum tConfigIdGroup : uint
    {
        Global = 0x0000, RFInterface = 0x1000, TagComm = 0x2000, ObservedList = 0x3000, HostComm = 0x4000, ETSI = 0x5000,
        CommStandard = 0x6000, KRAI = 0x7000, GPIO = 0x8000, LED = 0x9000, Reserved = 0xF000,
    }

    public enum tConfigId : uint
    {
        CONFIG_ID_RF_INTERFACE_RX_BYPASS_ENABLE = 0x1000, CONFIG_ID_RF_INTERFACE_RX_PREAMP_ENABLE, CONFIG_SELFINTERFERENCECANCELLATIONENABLEINIT,
        CONFIG_SELFJAMMERCANCELLATIONENABLE, ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port1, ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port2,
        ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port3, ERPLimitAndPreservedTable_CableLossAndAntennaGain_Port4,
        CONFIG_ID_TAG_COMM_COMMUNICATION_AUTO_Q = 0x2000, CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE, CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE_SRM_1,
        CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE_SRM_2, CONFIG_ID_TAG_COMM_INITIAL_Q, CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_1,
        CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_2, CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_3, CONFIG_ID_TAG_COMM_INVENTORY_CUTOFF_TIME_4,
        CONFIG_ID_TAG_COMM_TRANSMIT_GET_EPCS_PRE_SELECT, CONFIG_ID_TAG_COMM_TRANSMIT_SELECT_IF_NO_FILTER_IS_ON, CONFIG_SELECTTRANSMITIF_NOFILTER_ON,
        Antenna1_3_Sorting_CutoffTimePort1, Antenna1_3_Sorting_CutoffTimePort2, Antenna1_3_Sorting_CutoffTimePort3, Antenna1_3_Sorting_CutoffTimePort4,
        CSP1_ETSI_RegulationChannel = 0x6000, CSP1_Vietnam_RegulationChannel,
        KRAI1AntennaProperty = 0x7000, KRAI1jumpercableCableLoss, KRAI2AntennaProperty, KRAI2LED1Function, KRAI2LED1TimeToSwitchOff, KRAI2LED2Function,
        KRAI2LED2TimeToSwitchOff, KRAI2LED3Function, KRAI2LED3TimeToSwitchOff, KRAI2LED4Function, KRAI2LED4TimeToSwitchOff, KRAI2jumpercableCableLoss,
        KRAI3AntennaProperty, KRAI3LED1Function, KRAI3LED1TimeToSwitchOff, KRAI3LED2Function, KRAI3LED2TimeToSwitchOff, KRAI3LED3Function,
        KRAI3LED3TimeToSwitchOff, KRAI3LED4Function, KRAI3LED4TimeToSwitchOff, KRAI3jumpercableCableLoss, KRAI4AntennaProperty, KRAI4LED1Function,
        KRAI4LED1TimeToSwitchOff, KRAI4LED2Function, KRAI4LED2TimeToSwitchOff, KRAI4LED3Function, KRAI4LED3TimeToSwitchOff, KRAI4LED4Function,
        KRAI4LED4TimeToSwitchOff, KRAI4jumpercableCableLoss, KRAILED1Function, KRAILED1TimeToSwitchOff, KRAILED2Function, KRAILED2TimeToSwitchOff,
        KRAILED3Function, KRAILED3TimeToSwitchOff, KRAILED4Function, KRAILED4TimeToSwitchOff,
        CONFIGID_GPIO0_LED_COLOR = 0x8000, CONFIGID_GPIO0_LED_FIRST_PORT, CONFIGID_GPIO0_LED_FUNCTION, CONFIGID_GPIO0_LED_LAST_PORT, CONFIGID_GPIO0_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO1_LED_COLOR, CONFIGID_GPIO1_LED_FIRST_PORT, CONFIGID_GPIO1_LED_FUNCTION, CONFIGID_GPIO1_LED_LAST_PORT, CONFIGID_GPIO1_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO2_LED_COLOR, CONFIGID_GPIO2_LED_FIRST_PORT, CONFIGID_GPIO2_LED_FUNCTION, CONFIGID_GPIO2_LED_LAST_PORT, CONFIGID_GPIO2_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO3_LED_COLOR, CONFIGID_GPIO3_LED_FIRST_PORT, CONFIGID_GPIO3_LED_FUNCTION, CONFIGID_GPIO3_LED_LAST_PORT, CONFIGID_GPIO3_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO4_LED_COLOR, CONFIGID_GPIO4_LED_FIRST_PORT, CONFIGID_GPIO4_LED_FUNCTION, CONFIGID_GPIO4_LED_LAST_PORT, CONFIGID_GPIO4_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO5_LED_COLOR, CONFIGID_GPIO5_LED_FIRST_PORT, CONFIGID_GPIO5_LED_FUNCTION, CONFIGID_GPIO5_LED_LAST_PORT, CONFIGID_GPIO5_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO6_LED_COLOR, CONFIGID_GPIO6_LED_FIRST_PORT, CONFIGID_GPIO6_LED_FUNCTION, CONFIGID_GPIO6_LED_LAST_PORT, CONFIGID_GPIO6_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO7_LED_COLOR, CONFIGID_GPIO7_LED_FIRST_PORT, CONFIGID_GPIO7_LED_FUNCTION, CONFIGID_GPIO7_LED_LAST_PORT, CONFIGID_GPIO7_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO8_LED_COLOR, CONFIGID_GPIO8_LED_FIRST_PORT, CONFIGID_GPIO8_LED_FUNCTION, CONFIGID_GPIO8_LED_LAST_PORT, CONFIGID_GPIO8_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO9_LED_COLOR, CONFIGID_GPIO9_LED_FIRST_PORT, CONFIGID_GPIO9_LED_FUNCTION, CONFIGID_GPIO9_LED_LAST_PORT, CONFIGID_GPIO9_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO10_LED_COLOR, CONFIGID_GPIO10_LED_FIRST_PORT, CONFIGID_GPIO10_LED_FUNCTION, CONFIGID_GPIO10_LED_LAST_PORT, CONFIGID_GPIO10_LED_TIME_TO_SWITCH_OFF,
        CONFIGID_GPIO11_LED_COLOR, CONFIGID_GPIO11_LED_FIRST_PORT, CONFIGID_GPIO11_LED_FUNCTION, CONFIGID_GPIO11_LED_LAST_PORT, CONFIGID_GPIO11_LED_TIME_TO_SWITCH_OFF,
        // GPIO settings the program reaches through its name Tag (values of an output + 0..7 follow each other)
        GPIO0_STATE = 0x8100, GPIO1_STATE, GPIO2_STATE, GPIO3_STATE, GPIO4_STATE, GPIO5_STATE, GPIO6_STATE, GPIO7_STATE, GPIO8_STATE,
        GPIO9_STATE, GPIO10_STATE, GPIO11_STATE, GPIO12_STATE, GPIO13_STATE, GPIO14_STATE, GPIO15_STATE,
        GPIO0_CNTL = 0x8110, GPIO1_CNTL, GPIO2_CNTL, GPIO3_CNTL, GPIO4_CNTL, GPIO5_CNTL, GPIO6_CNTL, GPIO7_CNTL, GPIO8_CNTL,
        GPIO9_CNTL, GPIO10_CNTL, GPIO11_CNTL, GPIO12_CNTL, GPIO13_CNTL, GPIO14_CNTL, GPIO15_CNTL,
        TAG_REQ_TBUSYLED_NOLINK = 0x8120, TAG_REQ_TBUSYLED_LINK = 0x8128, TAG_IDLE_LED = 0x8130,
        TS_LED_PWM = 0x9000,
    }

    // the words last word first (as the program keeps them); the text shows them first word first
    public class CEPC
    {
        readonly ushort[] _epc;
        public CEPC(ushort[] epc) => _epc = epc ?? [];
        // the array itself: changing it changes the EPC
        public ushort[] GetEPC() => _epc;
        public byte GetEPCWordLength() => (byte)_epc.Length;
        public string ToString(string delimiter) => string.Join(delimiter, _epc.Reverse().Select(w => w.ToString("X4")));
        public override string ToString() => ToString("");
        public bool Compare(CEPC other) => other is not null && _epc.AsSpan().SequenceEqual(other._epc);
        public override bool Equals(object obj) => Compare(obj as CEPC);
        public override int GetHashCode() => ToString().GetHashCode();
        public static bool operator ==(CEPC a, CEPC b) => a is null ? b is null : a.Compare(b);
        public static bool operator !=(CEPC a, CEPC b) => !(a == b);
    }

    public struct tGen2V2Message { public uint udwMessageLength; public byte[] rgubMessage; }
    public struct tMultiReadDataResult { public tTagErrorCode enTagErrorCode; public ushort[] rguwData; }
    public class tSJ5511Data { public byte bExecutionStatus, bTransmissionCounter; public byte[] rgubCiphertext; }

    public struct tEPCListEntry
    {
        public CEPC pEPC;
        public byte ubPort, ubRSSI, ubCountWords, ubMoreWords;
        public short swRSSIdBmValue;
        public uint udwFrequency;
        public ushort uwTagPhase, uwReadCount;
        public ushort[] rguwPC, rguwData;
        public tTagErrorCode enTagErrorCode;
        public tGen2V2Message stGen2V2Message;
        public tSJ5511Data pstSJ5511Data;
        public tMultiReadDataResult[] rgstMultiReadDataResult;
    }

    // one read of a multi-read: bank, first word, word count
    public struct tMultiReadDataCall { public tTagMemoryBank enMemoryBank; public uint udwPointer; public byte ubWordCount; }

    public struct tQueryXY
    {
        public byte ubAction, ubSelType, ubFlxComp, ubFlxMemBank, ubFlxLength, ubAckData;
        public ushort uwFastMask;
        public uint udwFlxPointer;
        public bool bFlx, bFlxTruncate;
        public byte[] rgubFlxMask;
    }

    public class tProfileListEntry { public byte ubProfile; public string sDescription; }
    public struct tPortMultiplexAndExposureTimeListEntry { public tAntennaPortMask eAntennaPort; public ushort uwExposureTime; }
    public class tFoundReaderIP
    {
        public byte[] rgubMACAddress, rgubIPAddr, rgubIPv6Addr1, rgubIPv6Addr2;
        public tConnectable enConnectable, enIPv6Connectable1, enIPv6Connectable2;
        public string sHostname, sSerialNumber, sInterface;
    }

    public class tCommunicationConfigData
    {
        public tCommunicationType enCommunicationType;
        public tStructSerial stSerial;
        public tStructEthernet stEthernet;

        public struct tStructSerial
        {
            public byte ubPort;
            public uint udwBaudRate;
            public tUartStopBits enUartStopBits;
            public tUartParity enUartParity;
            public tUartFlowControl enUartFlowControl;
        }

        public struct tStructEthernet
        {
            public ushort uwPort;
            public uint udwKeepAliveTime;
            public string sSSHUser, sSSHAuth, sNetworkName;
        }
    }

    // handler shapes: the reader, then the answer
    public delegate void ResultHandler<A>(CRRU4 rru, A a);
    public delegate void ResultHandler<A, B>(CRRU4 rru, A a, B b);
    public delegate void ResultHandler<A, B, C>(CRRU4 rru, A a, B b, C c);
    public delegate void ResultHandler<A, B, C, D>(CRRU4 rru, A a, B b, C c, D d);
    public delegate void ResultHandler<A, B, C, D, E>(CRRU4 rru, A a, B b, C c, D d, E e);
    public delegate void ResultHandler<A, B, C, D, E, F, G>(CRRU4 rru, A a, B b, C c, D d, E e, F f, G g);
    public delegate void ResultHandler<A, B, C, D, E, F, G, H, I>(CRRU4 rru, A a, B b, C c, D d, E e, F f, G g, H h, I i);
    public delegate void FlagHandler(CRRU4 rru, tResultFlag resultFlag);
    public delegate void TagHandler(CRRU4 rru, tResultFlag resultFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList);
    public delegate void SyncHandler(CRRU4 rru, tResultFlag resultFlag, tStartStopHeartbeatFlag startStopHeartbeatFlag);
    public delegate void ASyncHandler(CRRU4 rru, tComingGoingFlag comingGoingFlag, tExtendedResultFlagMask extendedResultFlag, tEPCListEntry[] epcList);
    public delegate void FoundReaderIPHandler(tFoundReaderIP foundReaderIP);
    public delegate void FactoryDefaultBroadcastHandler(byte resultFlag, byte[] scrambledMAC, string info);
}
