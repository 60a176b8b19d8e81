namespace ReaderStartV3.Enums
{
    /// <summary>
    /// Action an add/edit/delete dialog was opened for; member names are also resource keys.
    /// </summary>
    public enum EnumAddEditDelete
    {
        Add,
        Edit,
        Delete
    }

    /// <summary>
    /// Hardware generation of the connected reader, Unknown until it is identified.
    /// </summary>
    public enum EnumReaderGeneration
    {
        Unknown,
        Gen2,
        Gen3,
        Gen4
    }

    /// <summary>
    /// Kind of link the reader is connected through, None while disconnected.
    /// </summary>
    public enum EnumConnectionType
    {
        None,
        Ethernet,
        COM
    }

    /// <summary>
    /// Function value of a reader LED, written to and read from its function config ID.
    /// </summary>
    public enum EnumLEDOutputFunction
    {
        Off,
        On,
        Frequency1Hz,
        Frequency2Hz,
        Frequency4Hz,
        Frequency8Hz,
        RFOn,
        AntennaError,
        TagFound,
        TagOperationSuccess,
        ProtocolAccess,
        KRAIStatus,
        WiFiStatus,
        GSMStatus,
        BluetoothStatus,
        EthernetLinkStatus,
        SetConfig
    }

    /// <summary>
    /// Function value of a GPIO output, written to and read from its function config ID as a byte.
    /// </summary>
    public enum EnumOutputFunction : byte
    {
        Off,
        On,
        Frequency1Hz,
        Frequency2Hz,
        Frequency4Hz,
        Frequency8Hz,
        RFOn,
        AntennaError,
        TagFound,
        TagOperationSuccess,
        ProtocolAccess,
        SetOutput_low,
        SetOutput_high,
        SetOutputPulsed_low,
        SetOutputPulsed_high
    }

    /// <summary>
    /// Function value of an LED on a KRAI antenna, sent to the reader as a byte.
    /// </summary>
    public enum EnumKRAILEDFunction : byte
    {
        Off,
        On,
        RFOn,
        AntennaError,
        TagFound,
        TagOperationSuccess,
        ProtocolAccess
    }

    /// <summary>
    /// Receiver attenuation step; the value is the step number 0 to 31.
    /// </summary>
    public enum EnumRxAttenuation : byte
    {
        RxAttenuation0 = 0,
        RxAttenuation1 = 1,
        RxAttenuation2 = 2,
        RxAttenuation3 = 3,
        RxAttenuation4 = 4,
        RxAttenuation5 = 5,
        RxAttenuation6 = 6,
        RxAttenuation7 = 7,
        RxAttenuation8 = 8,
        RxAttenuation9 = 9,
        RxAttenuation10 = 10,
        RxAttenuation11 = 11,
        RxAttenuation12 = 12,
        RxAttenuation13 = 13,
        RxAttenuation14 = 14,
        RxAttenuation15 = 15,
        RxAttenuation16 = 16,
        RxAttenuation17 = 17,
        RxAttenuation18 = 18,
        RxAttenuation19 = 19,
        RxAttenuation20 = 20,
        RxAttenuation21 = 21,
        RxAttenuation22 = 22,
        RxAttenuation23 = 23,
        RxAttenuation24 = 24,
        RxAttenuation25 = 25,
        RxAttenuation26 = 26,
        RxAttenuation27 = 27,
        RxAttenuation28 = 28,
        RxAttenuation29 = 29,
        RxAttenuation30 = 30,
        RxAttenuation31 = 31
    }

    /// <summary>
    /// Reader error message; the value is its bit number in the reader's error status word.
    /// </summary>
    public enum EnumReaderMessage
    {
        NoFreeChannel,
        AntennaError1,
        AntennaError2,
        AntennaError3,
        AntennaError4,
        AntennaError5,
        AntennaError6,
        AntennaError7,
        AntennaError8,
        ETSIPowerCheckAntenna1,
        ETSIPowerCheckAntenna2,
        ETSIPowerCheckAntenna3,
        ETSIPowerCheckAntenna4,
        ETSIPowerCheckAntenna5,
        ETSIPowerCheckAntenna6,
        ETSIPowerCheckAntenna7,
        ETSIPowerCheckAntenna8,
        KRAIOverCurrent1,
        KRAIOverCurrent2,
        KRAIOverCurrent3,
        KRAIOverCurrent4,
        KRAIOverCurrent5,
        KRAIOverCurrent6,
        KRAIOverCurrent7,
        KRAIOverCurrent8
    }

    /// <summary>
    /// Initial Q of the Gen2 inventory; the value is Q itself, 0 to 15.
    /// </summary>
    public enum EnumInitialQ : byte
    {
        InitialQ0 = 0,
        InitialQ1 = 1,
        InitialQ2 = 2,
        InitialQ3 = 3,
        InitialQ4 = 4,
        InitialQ5 = 5,
        InitialQ6 = 6,
        InitialQ7 = 7,
        InitialQ8 = 8,
        InitialQ9 = 9,
        InitialQ10 = 10,
        InitialQ11 = 11,
        InitialQ12 = 12,
        InitialQ13 = 13,
        InitialQ14 = 14,
        InitialQ15 = 15
    }

    /// <summary>
    /// Serial baud rate; the value is the rate in bits per second.
    /// </summary>
    public enum EnumBaudRates
    {
        BaudRate300Bps = 300,
        BaudRate600Bps = 600,
        BaudRate1200Bps = 1200,
        BaudRate2400Bps = 2400,
        BaudRate4800Bps = 4800,
        BaudRate9600Bps = 9600,
        BaudRate14400Bps = 14400,
        BaudRate19200Bps = 19200,
        BaudRate38400Bps = 38400,
        BaudRate57600Bps = 57600,
        BaudRate115200Bps = 115200,
        BaudRate230400Bps = 230400
    }

    /// <summary>
    /// Serial parity setting.
    /// </summary>
    public enum EnumParity : byte
    {
        ParityNone,
        ParityOdd,
        ParityEven,
        ParityMark,
        ParitySpace
    }

    /// <summary>
    /// Serial data bits setting.
    /// </summary>
    public enum EnumDataBit
    {
        DataBits5,
        DataBits6,
        DataBits7,
        DataBits8
    }

    /// <summary>
    /// Serial stop bits setting.
    /// </summary>
    public enum EnumStopBits : byte
    {
        StopBits1,
        StopBits15,
        StopBits2
    }

    /// <summary>
    /// Serial flow control setting.
    /// </summary>
    public enum EnumFlowControl
    {
        FlowControlNone = 0,
        FlowControlHardware = 1
    }

    /// <summary>
    /// Mode of the Linux module's MPI serial interface, stored as a number in its configuration.
    /// </summary>
    public enum EnumMPIMode
    {
        RS232,
        RS485,
        RS232KBRP,
        RS485KBRP
    }

    /// <summary>
    /// Mode of the Linux module's USB interface, stored as a number in its configuration.
    /// </summary>
    public enum EnumUSBMode
    {
        None,
        Serial,
        SerialKBRP
    }

    /// <summary>
    /// Mode of the reader's status LED.
    /// </summary>
    public enum EnumLEDMode : byte
    {
        LEDModeAuto,
        LEDModeOff,
        LEDModeGreen,
        LEDModeRed,
        LEDModeOrange
    }

    /// <summary>
    /// Gen2 tag memory bank; the value is the Gen2 bank number.
    /// </summary>
    public enum EnumMemoryBank : byte
    {
        MemoryBankRFU = 0,
        MemoryBankEPC = 1,
        MemoryBankTID = 2,
        MemoryBankUser = 3
    }

    /// <summary>
    /// When the AccessManager app writes a log entry for a repeated tag.
    /// </summary>
    public enum EnumLogDelayMode
    {
        LogDelayModeEveryTime,
        LogDelayModeAfterTime
    }

    /// <summary>
    /// DHCP option code (RFC 2132) of a packet from or to a reader without an IP address.
    /// </summary>
    public enum EnumDHCPOption : byte
    {
        SubnetMask = 1,
        Hostname = 12,
        LeaseTime = 51,
        MessageType = 53,
        ServerIdentifier = 54,
        FQDN = 81,
        EndOption = 255
    }

    /// <summary>
    /// Format of data written to a file.
    /// </summary>
    public enum EnumFormat
    {
        Hex
    }

    /// <summary>
    /// Result flag of an app command, mirroring RRU4DotNet.tResultFlag.
    /// </summary>
    public enum EnumResultFlag
    {
        SUCCESS = 0
    }
}
