/*
 * Holds one public static field for each Struct-prefixed type and a second run of fields of type
 * AppDelegate, and declares no methods. Each Struct-typed field is named Data followed by its type
 * name with the Struct prefix dropped, so the matching field for a new type can be found or added
 * by that pattern. Because every field is static, there is one slot per field for the whole
 * process, and whatever stores into a field last is what every later reader sees. No field has an
 * initializer, so each starts at its type's default value until some code assigns it. Nothing here
 * locks or orders access, so callers that write on one thread and read on another must arrange
 * that themselves.
 */
using RRU4DotNet;

namespace RRU4DotNetEventHandlerClass
{
    static partial class RRU4DotNetEventHandler
    {
        /// <summary>
        /// Until assigned, each of these fields holds its type's default value: null for a
        /// reference type, or every member zeroed for a struct. If a Struct type is a value type,
        /// copying the field into a local copies the data, so changing the local leaves the static
        /// field as it was. Writing through the field itself, as in DataX.Member = v, changes the
        /// shared slot directly because these are fields, not properties.
        /// </summary>
        public static StructASyncBlockEraseAnyASync DataASyncBlockEraseAnyASync; 
		/// <summary>
		/// The AnyASync and AnySync variants of one operation are separate fields of separate
		/// types. Storing into one never changes the other, so code that reads results must read
		/// the variant that was actually written.
		/// </summary>
		public static StructASyncBlockEraseAnySync DataASyncBlockEraseAnySync;
		public static StructASyncGetEPCsSync DataASyncGetEPCsSync;
		public static StructASyncGetTagRate DataASyncGetTagRate;
		public static StructASyncKillAnyASync DataASyncKillAnyASync;
		public static StructASyncKillAnySync DataASyncKillAnySync;
		public static StructASyncLockAnyASync DataASyncLockAnyASync;
		public static StructASyncLockAnySync DataASyncLockAnySync;
		public static StructASyncReadDataAnyASync DataASyncReadDataAnyASync;
		public static StructASyncReadDataAnySync DataASyncReadDataAnySync;
		public static StructASyncReadDataUntilEndOfBankAnySync DataASyncReadDataUntilEndOfBankAnySync;
		public static StructASyncMultiReadDataAnySync DataASyncMultiReadDataAnySync;
		public static StructASyncReadAndAuthenticateAnySync DataASyncReadAndAuthenticateAnySync;
		public static StructASyncReadVarAnyASync DataASyncReadVarAnyASync;
		public static StructASyncReadVarAnySync DataASyncReadVarAnySync;
		/// <summary>
		/// This field is of its own type and is not tied to any of the ASync fields above, so
		/// assigning it clears or resets none of them.
		/// </summary>
		public static StructASyncStopCommand DataASyncStopCommand;
		public static StructASyncWriteDataAnySync DataASyncWriteDataAnySync;
		public static StructASyncWriteMaskedDataAnySync DataASyncWriteMaskedDataAnySync;
		/// <summary>
		/// Field order has no effect at run time, because no field has an initializer that could
		/// depend on an earlier one.
		/// </summary>
		public static StructCarrierOnOff DataCarrierOnOff;
		public static StructReaderCustomCommand DataReaderCustomCommand;
		public static StructFirmwareUpdateFlash DataFirmwareUpdateFlash;
		public static StructFirmwareUpdatePrepare DataFirmwareUpdatePrepare;
		public static StructFirmwareUpdateTransmitData DataFirmwareUpdateTransmitData;
		/// <summary>
		/// This run of Get-named fields mostly has Set-named counterparts further down, such as
		/// DataGetMode and DataSetMode. Each pair uses two distinct types and two slots, so storing
		/// a Set result does not refresh the matching Get field.
		/// </summary>
		public static StructGetActiveParameterSet DataGetActiveParameterSet;
		public static StructGetAntennaList DataGetAntennaList;
		public static StructGetASyncObservedListParameters DataGetASyncObservedListParameters;
		public static StructGetCableLossAndAntennaGain DataGetCableLossAndAntennaGain;
		public static StructGetCommunicationStandardList DataGetCommunicationStandardList;
		public static StructGetCommunicationStandard DataGetCommunicationStandard;
		public static StructGetDefaultParameterSet DataGetDefaultParameterSet;
		
		/// <summary>
		/// The get and clear fields for error status are independent, so assigning
		/// DataClearErrorStatus leaves whatever DataGetErrorStatus last held in place.
		/// </summary>
		public static StructGetErrorStatus DataGetErrorStatus;
		public static StructClearErrorStatus DataClearErrorStatus;
		
		public static StructGetETSIPortChannelList DataGetETSIPortChannelList;
		public static StructGetExtendedResultFlag DataGetExtendedResultFlag;
		public static StructGetHwVersion DataGetHwVersion;
		public static StructGetInitialQ DataGetInitialQ;
		public static StructGetLicenseKey DataGetLicenseKey;
		public static StructGetMaxAirCommErrorCount DataGetMaxAirCommErrorCount;
		public static StructGetMode DataGetMode;
		public static StructGetNoiseValue DataGetNoiseValue;
		public static StructGetParameterByConfigID DataGetParameterByConfigID;
		public static StructGetPortMultiplexSequenceAndExposureTime DataGetPortMultiplexSequenceAndExposureTime;
		public static StructGetERPPower DataGetERPPower;
		public static StructGetProfile DataGetProfile;
		public static StructGetProfileList DataGetProfileList;
		public static StructGetSelectFilterData DataGetSelectFilterData;
		public static StructGetSelectFilterOnOff DataGetSelectFilterOnOff;
		public static StructGetSelSessionAndTarget DataGetSelSessionAndTarget;
		public static StructGetSwVersion DataGetSwVersion;
		/// <summary>
		/// DataGetSwVersion and DataGetSwVersionEx have different types, so a value stored in one
		/// is never visible through the other.
		/// </summary>
		public static StructGetSwVersionEx DataGetSwVersionEx;
		public static StructGetTemperature DataGetTemperature;
		public static StructGetTime DataGetTime;
		/// <summary>
		/// Uptime in milliseconds and uptime in seconds are kept in two separate fields of
		/// different types, with no code here that converts one into the other or keeps them
		/// consistent.
		/// </summary>
		public static StructGetUptimeInMilliseconds DataGetUptimeInMilliseconds;
		public static StructGetUptimeInSeconds DataGetUptimeInSeconds;
		public static StructLoadFactoryDefaults DataLoadFactoryDefaults;
		public static StructMeasureRxPower DataMeasureRxPower;
		public static StructMeasureTxPower DataMeasureTxPower;
		public static StructMeasureVSWR DataMeasureVSWR;
		public static StructOpenNoninventoriedTag DataOpenNoninventoriedTag;
		public static StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU;
		public static StructOpenSpecificTag DataOpenSpecificTag;
		public static StructRebootSystem DataRebootSystem;
		public static StructSaveActiveParameterSet DataSaveActiveParameterSet;
		/// <summary>
		/// The Set-named fields start here. Like the Get-named ones, each holds only the last value
		/// written to it.
		/// </summary>
		public static StructSetActiveParameterSet DataSetActiveParameterSet;
		public static StructSetAntenna DataSetAntenna;
		public static StructSetASyncObservedListParameters DataSetASyncObservedListParameters;
		public static StructSetCableLossAndAntennaGain DataSetCableLossAndAntennaGain;
		public static StructSetCommunicationStandard DataSetCommunicationStandard;
		public static StructSetDefaultParameterSet DataSetDefaultParameterSet;
		public static StructSetETSIPortChannelList DataSetETSIPortChannelList;
		public static StructSetExtendedResultFlag DataSetExtendedResultFlag;
		public static StructSetFrequency DataSetFrequency;
		public static StructSetInitialQ DataSetInitialQ;
		public static StructSetLicenseKey DataSetLicenseKey;
		public static StructSetMaxAirCommErrorCount DataSetMaxAirCommErrorCount;
		public static StructSetMode DataSetMode;
		public static StructSetParameterByConfigID DataSetParameterByConfigID;
		public static StructSetPortMultiplexSequenceAndExposureTime DataSetPortMultiplexSequenceAndExposureTime;
		public static StructSetERPPower DataSetERPPower;
		public static StructSetProfile DataSetProfile;
		public static StructSetSelectFilterData DataSetSelectFilterData;
		public static StructSetSelectFilterOnOff DataSetSelectFilterOnOff;
		public static StructSetSelSessionAndTarget DataSetSelSessionAndTarget;
		public static StructSetTime DataSetTime;
		/// <summary>
		/// The fields from here on mostly come in Any and Specific pairs with distinct types, for
		/// example DataSyncReadDataAny and DataSyncReadDataSpecific. Each side of a pair has its
		/// own slot.
		/// </summary>
		public static StructStartInventory DataStartInventory;
		public static StructSyncBlockEraseAny DataSyncBlockEraseAny;
		public static StructSyncBlockEraseSpecific DataSyncBlockEraseSpecific;
		public static StructSyncGetEPCs DataSyncGetEPCs;
        public static StructSyncRSSILEDBarSpecific DataSyncRSSILEDBarSpecific;
        public static StructSyncKillAny DataSyncKillAny;
		public static StructSyncKillSpecific DataSyncKillSpecific;
		public static StructSyncLockAny DataSyncLockAny;
		public static StructSyncLockSpecific DataSyncLockSpecific;
		public static StructSyncReadDataAny DataSyncReadDataAny;
		/// <summary>
		/// The ReadAfterWrite fields are separate from the plain ReadData and WriteData fields, so
		/// a combined result is stored here and not in either of those.
		/// </summary>
		public static StructSyncReadAfterWriteAny DataSyncReadAfterWriteAny;
		public static StructSyncReadDataUntilEndOfBankAny DataSyncReadDataUntilEndOfBankAny;
		public static StructSyncMultiReadDataAny DataSyncMultiReadDataAny;
		public static StructSyncReadAndAuthenticateAny DataSyncReadAndAuthenticateAny;
		public static StructSyncReadVarAny DataSyncReadVarAny;
		public static StructSyncReadDataSpecific DataSyncReadDataSpecific;
		public static StructSyncReadAfterWriteSpecific DataSyncReadAfterWriteSpecific;
		public static StructSyncReadDataUntilEndOfBankSpecific DataSyncReadDataUntilEndOfBankSpecific;
		public static StructSyncMultiReadDataSpecific DataSyncMultiReadDataSpecific;
		public static StructSyncReadAndAuthenticateSpecific DataSyncReadAndAuthenticateSpecific;
		public static StructSyncReadVarSpecific DataSyncReadVarSpecific;
		public static StructSyncWriteDataAny DataSyncWriteDataAny;
        public static StructSyncWriteDataSpecific DataSyncWriteDataSpecific;
        /// <summary>
        /// DataSyncWriteEPCToSingleTag and DataSyncWriteEPCSpecific, declared further down, are
        /// different fields of different types even though both names mention writing an EPC.
        /// </summary>
        public static StructSyncWriteEPCToSingleTag DataSyncWriteEPCToSingleTag;
        public static StructSyncWriteMaskedDataAny DataSyncWriteMaskedDataAny;
        public static StructSyncWriteMaskedDataSpecific DataSyncWriteMaskedDataSpecific;
        /// <summary>
        /// One field per TxGen2Command type, each named after its type by the same Data-prefix rule
        /// as the rest.
        /// </summary>
        public static StructTxGen2CommandAccess DataTxGen2CommandAccess;
		public static StructTxGen2CommandACK DataTxGen2CommandACK;
		public static StructTxGen2CommandBlockErase DataTxGen2CommandBlockErase;
		public static StructTxGen2CommandBlockWrite DataTxGen2CommandBlockWrite;
		public static StructTxGen2CommandAuthenticate DataTxGen2CommandAuthenticate;
		/// <summary>
		/// DataTxSJ5511AuthenticateOBU breaks the TxGen2Command naming run but still follows the
		/// Data-plus-type-name rule.
		/// </summary>
		public static StructTxSJ5511AuthenticateOBU DataTxSJ5511AuthenticateOBU;
		public static StructTxGen2CommandCustomCommand DataTxGen2CommandCustomCommand;
		public static StructTxGen2CommandKill DataTxGen2CommandKill;
		public static StructTxGen2CommandLock DataTxGen2CommandLock;
		public static StructTxGen2CommandNAK DataTxGen2CommandNAK;
		public static StructTxGen2CommandQuery DataTxGen2CommandQuery;
		public static StructTxGen2CommandQueryAdjust DataTxGen2CommandQueryAdjust;
		public static StructTxGen2CommandQueryRep DataTxGen2CommandQueryRep;
		public static StructTxGen2CommandRead DataTxGen2CommandRead;
		public static StructTxGen2CommandReqRN DataTxGen2CommandReqRN;
		public static StructTxGen2CommandSelect DataTxGen2CommandSelect;
		public static StructTxGen2CommandWrite DataTxGen2CommandWrite;
		/// <summary>
		/// These fields sit between command groups in no enforced order, and their position in the
		/// list has no effect at run time.
		/// </summary>
		public static StructSelectFrequencyAndSwitchCarrierOn DataSelectFrequencyAndSwitchCarrierOn;
		public static StructGetQueryXY DataGetQueryXY;
		public static StructSetQueryXY DataSetQueryXY;
		public static StructActivateBuzzer DataActivateBuzzer;
		/// <summary>
		/// Every GPIO operation has its own field and type, including each actionlist step: add,
		/// clear, assign, get and set. Storing a set or clear result does not change what
		/// DataGPIOGetActionlist holds.
		/// </summary>
		public static StructGPIOGetIOData DataGPIOGetIOData;
		public static StructGPIOSetOutput DataGPIOSetOutput;
		public static StructGPIOAddActionToActionlist DataGPIOAddActionToActionlist;
		public static StructGPIOClearActionlist DataGPIOClearActionlist;
		public static StructGPIOAssignInputToActionlist DataGPIOAssignInputToActionlist;
		public static StructGPIOGetActionlist DataGPIOGetActionlist;
		public static StructGPIOSetActionlist DataGPIOSetActionlist;
		/// <summary>
		/// DataSetLED and DataSetLEDMode, declared further down, are separate slots with separate
		/// types, and DataKRAISetLED is a third, unrelated one.
		/// </summary>
		public static StructSetLED DataSetLED;
		public static StructSyncBlockPermalockAny DataSyncBlockPermalockAny;
		public static StructSyncBlockPermalockSpecific DataSyncBlockPermalockSpecific;
        /// <summary>
        /// This later block mixes ASync, Sync and Get fields. Their place after the GPIO group has
        /// no meaning beyond declaration order.
        /// </summary>
        public static StructASyncGetRawEPCsSync DataASyncGetRawEPCsSync;
        public static StructASyncBlockPermalockAnyASync DataASyncBlockPermalockAnyASync;
        public static StructASyncBlockPermalockAnySync DataASyncBlockPermalockAnySync;
        public static StructSyncWriteEPCSpecific DataSyncWriteEPCSpecific;
        public static StructGetDeviceSerialNumber DataGetDeviceSerialNumber;
        public static StructGetDeviceTypeNumber DataGetDeviceTypeNumber;
        public static StructGetLEDMode DataGetLEDMode;
        public static StructSetLEDMode DataSetLEDMode;
        /// <summary>
        /// The KRAI-prefixed fields are named after their types by the same rule, with the prefix
        /// left as it stands.
        /// </summary>
        public static StructKRAIInitializePort DataKRAIInitializePort;
        public static StructKRAIGetPortInfo DataKRAIGetPortInfo;
        public static StructKRAISetLED DataKRAISetLED;
        public static StructKRAIGetSwVersion DataKRAIGetSwVersion;
        public static StructDirectBulkGetEPCs DataDirectBulkGetEPCs;
        /// <summary>
        /// Setting and entering the config password are kept in two fields of two types, so neither
        /// stores into the other.
        /// </summary>
        public static StructSetConfigPassword DataSetConfigPassword;
        public static StructEnterConfigPassword DataEnterConfigPassword;
        /// <summary>
        /// Each authenticate, untraceable and read-buffer operation appears in four forms, Sync
        /// Any, Sync Specific, ASync AnySync and ASync AnyASync. That gives four independent slots
        /// per operation.
        /// </summary>
        public static StructSyncAuthenticateAny DataSyncAuthenticateAny;
        public static StructSyncAuthenticateSpecific DataSyncAuthenticateSpecific;
        public static StructASyncAuthenticateAnySync DataASyncAuthenticateAnySync;
        public static StructASyncAuthenticateAnyASync DataASyncAuthenticateAnyASync;
        public static StructSyncUntraceableAny DataSyncUntraceableAny;
        public static StructSyncUntraceableSpecific DataSyncUntraceableSpecific;
        public static StructASyncUntraceableAnySync DataASyncUntraceableAnySync;
        public static StructASyncUntraceableAnyASync DataASyncUntraceableAnyASync;
        public static StructSyncReadBufferAny DataSyncReadBufferAny;
        public static StructSyncReadBufferSpecific DataSyncReadBufferSpecific;
        public static StructASyncReadBufferAnySync DataASyncReadBufferAnySync;
        public static StructASyncReadBufferAnyASync DataASyncReadBufferAnyASync;
        /// <summary>
        /// One field per HSM-prefixed type. Like every field here, each is public and static, so
        /// any code in the program can overwrite it.
        /// </summary>
        public static StructHSMEncrypt DataHSMEncrypt;
        public static StructHSMDecrypt DataHSMDecrypt;
        public static StructHSMGetRandomData DataHSMGetRandomData;
        public static StructHSMGetChallenge DataHSMGetChallenge;
        public static StructHSMAuthenticate DataHSMAuthenticate;
        public static StructHSMSetPublicCertificate DataHSMSetPublicCertificate;
        public static StructHSMSetWrappingKey DataHSMSetWrappingKey;
        public static StructHSMSetAESKey DataHSMSetAESKey;
        /// <summary>
        /// The SJ5511 fields come as Any and Specific pairs. They are distinct from
        /// DataTxSJ5511AuthenticateOBU and from DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU
        /// declared above.
        /// </summary>
        public static StructSyncSJ5511ActivateSecureModeAny DataSyncSJ5511ActivateSecureModeAny;
        public static StructSyncSJ5511ActivateSecureModeSpecific DataSyncSJ5511ActivateSecureModeSpecific;
        public static StructSyncSJ5511AuthenticateOBUAny DataSyncSJ5511AuthenticateOBUAny;
        public static StructSyncSJ5511AuthenticateOBUSpecific DataSyncSJ5511AuthenticateOBUSpecific;
        /// <summary>
        /// From here on, every field has the single type AppDelegate and is named by a prefix plus
        /// an operation, not by the Data rule. Because all of them share one type, the compiler
        /// will not object if a value meant for one field is assigned to another.
        /// </summary>
        public static AppDelegate RRU4ConfiguratorGetLinuxVersion;
        public static AppDelegate RRU4ConfiguratorGetKernelVersion;
        public static AppDelegate RRU4ConfiguratorGetConfig;
        public static AppDelegate RRU4ConfiguratorSetConfig;
        public static AppDelegate RRU4ConfiguratorGetSalt;
        public static AppDelegate RRU4ConfiguratorSetPassword;
        public static AppDelegate RRU4ConfiguratorStartFTPServer;
        public static AppDelegate RRU4ConfiguratorStopFTPServer;
        public static AppDelegate RRU4ConfiguratorGetVersion;
        public static AppDelegate RRU4ConfiguratorGetAllApps;
        public static AppDelegate RRU4ConfiguratorInstallApp;
        public static AppDelegate RRU4ConfiguratorUninstallApp;
        public static AppDelegate RRU4ConfiguratorStartApp;
        public static AppDelegate RRU4ConfiguratorStopApp;
        public static AppDelegate RRU4ConfiguratorGetAutoStartApp;
        public static AppDelegate RRU4ConfiguratorSetAutoStartApp;
        public static AppDelegate RRU4ConfiguratorIsAppAlive;
        /// <summary>
        /// The prepare, transmit-data and flash fields form a three-step set. They are distinct
        /// from DataFirmwareUpdatePrepare, DataFirmwareUpdateTransmitData and
        /// DataFirmwareUpdateFlash above, which have Struct types.
        /// </summary>
        public static AppDelegate RRU4ConfiguratorFirmwareUpdatePrepare;
        public static AppDelegate RRU4ConfiguratorFirmwareUpdateTransmitData;
        public static AppDelegate RRU4ConfiguratorFirmwareUpdateFlash;
        public static AppDelegate RRU4ConfiguratorReboot;
        public static AppDelegate RRU4ConfiguratorGetSecureConnectionStatus;
        public static AppDelegate RRU4ConfiguratorSetSecureConnectionStatus;
        public static AppDelegate RRU4ConfiguratorGetTime;
        public static AppDelegate RRU4ConfiguratorSetTime;
        /// <summary>
        /// SetTime and SetTimeViaNTP are two separate fields, and the NTP server and NTP interval
        /// each have their own get and set pair.
        /// </summary>
        public static AppDelegate RRU4ConfiguratorSetTimeViaNTP;
        public static AppDelegate RRU4ConfiguratorGetNTPServer;
        public static AppDelegate RRU4ConfiguratorSetNTPServer;
        public static AppDelegate RRU4ConfiguratorGetNTPInterval;
        public static AppDelegate RRU4ConfiguratorSetNTPInterval;
        public static AppDelegate RRU4ConfiguratorGetUptime;
        public static AppDelegate RRU4ConfiguratorGetTemperature;
        public static AppDelegate RRU4ConfiguratorGetDNSServer;
        public static AppDelegate RRU4ConfiguratorSetDNSServer;
        public static AppDelegate RRU4ConfiguratorGetLinuxStatus;
        /// <summary>
        /// The install-app steps use the same three-part split as firmware update:
        /// InstallAppPrepare, InstallAppTransmitData and InstallAppFlash. They are separate from
        /// the single InstallApp field above.
        /// </summary>
        public static AppDelegate RRU4ConfiguratorInstallAppPrepare;
        public static AppDelegate RRU4ConfiguratorInstallAppTransmitData;
        public static AppDelegate RRU4ConfiguratorInstallAppFlash;
        public static AppDelegate RRU4ConfiguratorGetInterfaceStatus;
        public static AppDelegate RRU4ConfiguratorSetInterfaceStatus;
        public static AppDelegate RRU4ConfiguratorGetPasswordHashMethod;
        public static AppDelegate RRU4ConfiguratorGetLogs;
        public static AppDelegate RRU4ConfiguratorClearOldLogs;
        /// <summary>
        /// The GSM firmware fields repeat the prepare, transmit-data and flash split under their
        /// own names, so they share no slot with the configurator firmware fields above.
        /// </summary>
        public static AppDelegate RRU4ConfiguratorGSMFirmwareUpdatePrepare;
        public static AppDelegate RRU4ConfiguratorGSMFirmwareUpdateTransmitData;
        public static AppDelegate RRU4ConfiguratorGSMFirmwareUpdateFlash;
        public static AppDelegate RRU4ConfiguratorGSMGetRadioBands;
        public static AppDelegate RRU4ConfiguratorGSMSetRadioBands;
        public static AppDelegate RRU4ConfiguratorGetDisabledUARTPort;
        public static AppDelegate RRU4ConfiguratorSetDisabledUARTPort;
        /// <summary>
        /// The fields from here on are grouped by name prefix. Each prefix group declares its own
        /// hardware-key and license-key fields, none shared across groups.
        /// </summary>
        public static AppDelegate AccessManagerSQLVersion;
        public static AppDelegate AccessManagerSQLTableCommand;
        public static AppDelegate AccessManagerBackupDB;
        public static AppDelegate AccessManagerRestoreDB;
        /// <summary>
        /// The Old-suffixed license-key fields and the unsuffixed GetLicenseKey and SetLicenseKey
        /// further down are four independent fields.
        /// </summary>
        public static AppDelegate AccessManagerGetLicenseKeyOld;
        public static AppDelegate AccessManagerSetLicenseKeyOld;
        public static AppDelegate AccessManagerGetVersion;
        public static AppDelegate AccessManagerGetLogByDateTime;
        public static AppDelegate AccessManagerDeleteLogByDateTime;
        public static AppDelegate AccessManagerGetLogEnabled;
        public static AppDelegate AccessManagerSetLogEnabled;
        public static AppDelegate AccessManagerGetLogDelay;
        public static AppDelegate AccessManagerSetLogDelay;
        public static AppDelegate AccessManagerGetLogDelayMode;
        public static AppDelegate AccessManagerSetLogDelayMode;
        public static AppDelegate AccessManagerGetHeartbeat;
        public static AppDelegate AccessManagerSetHeartbeat;
        public static AppDelegate AccessManagerGetHardwareKey;
        public static AppDelegate AccessManagerGetLicenseKey;
        public static AppDelegate AccessManagerSetLicenseKey;
        public static AppDelegate AccessManagerReleaseLicenseKey;
        /// <summary>
        /// Each remaining prefix group repeats the same shape: a GetVersion field, sometimes config
        /// or port fields, and the hardware-key, license-key and release fields. Every field has
        /// its own slot.
        /// </summary>
        public static AppDelegate TorvozoEthernetGetVersion;
        public static AppDelegate TorvozoEthernetGetConfig;
        public static AppDelegate TorvozoEthernetSetConfig;
        public static AppDelegate TorvozoEthernetGetHardwareKey;
        public static AppDelegate TorvozoEthernetGetLicenseKey;
        public static AppDelegate TorvozoEthernetSetLicenseKey;
        public static AppDelegate TorvozoEthernetReleaseLicenseKey;
        public static AppDelegate TagBlowerGetVersion;
        public static AppDelegate TagBlowerGetPort;
        public static AppDelegate TagBlowerSetPort;
        public static AppDelegate TagBlowerGetMagicWords;
        public static AppDelegate TagBlowerGetDatagrams;
        public static AppDelegate TagBlowerSetDatagrams;
        public static AppDelegate TagBlowerGetStatus;
        public static AppDelegate TagBlowerGetHardwareKey;
        public static AppDelegate TagBlowerGetLicenseKey;
        public static AppDelegate TagBlowerSetLicenseKey;
        public static AppDelegate TagBlowerReleaseLicenseKey;
        public static AppDelegate ProfinetIOGetVersion;
        public static AppDelegate ProfinetIOGetStackStatus;
        public static AppDelegate ProfinetIOGetHardwareKey;
        public static AppDelegate ProfinetIOGetLicenseKey;
        public static AppDelegate ProfinetIOSetLicenseKey;
        public static AppDelegate ProfinetIOReleaseLicenseKey;
        public static AppDelegate SJ5511GetVersion;
        public static AppDelegate SJ5511GetHardwareKey;
        public static AppDelegate SJ5511GetLicenseKey;
        public static AppDelegate SJ5511SetLicenseKey;
        public static AppDelegate SJ5511ReleaseLicenseKey;
        /// <summary>
        /// These two trailing groups declare version and config fields, plus log fields in the last
        /// group, but no license-key fields.
        /// </summary>
        public static AppDelegate MoBiLEGarrinoGetVersion;
        public static AppDelegate MoBiLEGarrinoGetConfig;
        public static AppDelegate MoBiLEGarrinoSetConfig;
        public static AppDelegate JalteviaAppGetVersion;
        public static AppDelegate JalteviaAppGetConfig;
        public static AppDelegate JalteviaAppSetConfig;
        public static AppDelegate JalteviaAppGetLog;
        /// <summary>
        /// This is the last field. Nothing in the class touches any of these fields after declaring
        /// them, so every read and write happens in code outside these declarations.
        /// </summary>
        public static AppDelegate JalteviaAppClearLog;
    }
}
