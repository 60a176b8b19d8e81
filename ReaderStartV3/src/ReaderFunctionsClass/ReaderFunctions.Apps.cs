namespace ReaderFunctionsClass
{
    using RRU4DotNet;
    using RRU4DotNetEventHandlerClass;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public static partial class ReaderFunctions
    {
        /// <summary>
        /// The KBRPTInterProcComm channel of each application on the reader.
        /// </summary>
        public enum EnumIPCClients : ushort
        {
            /// <summary>
            /// These numbers are the channel ids passed to KBRPTInterProcComm, so they must match
            /// the reader side; renumbering one sends its frames to a different application. No
            /// member uses 8 or 9.
            /// </summary>
            RRU4Configurator = 1,
            AccessManager = 2,
            TorvozoEthernet = 3,
            TagBlower = 4,
            ProfinetIO = 5,
            MoBiLEGarrino = 6,
            SJ5511 = 7,
            JalteviaApp = 10,
        }

        /// <summary>
        /// Command codes of the configurator; FirmwareUpdateFlash is 19.
        /// </summary>
        public enum EnumRRU4Configurator : ushort
        {
            /// <summary>
            /// Each member's ordinal is the command code written into the frame header, so new
            /// members may only be appended; inserting one in the middle shifts the code of every
            /// later member.
            /// </summary>
            GetLinuxVersion, GetKernelVersion, GetConfig, SetConfig, GetSalt, SetPassword, StartFTPServer, StopFTPServer,
            GetVersion, GetAllApps, InstallApp, UninstallApp, StartApp, StopApp, GetAutoStartApp, SetAutoStartApp, IsAppAlive,
            FirmwareUpdatePrepare, FirmwareUpdateTransmitData, FirmwareUpdateFlash, Reboot, GetSecureConnectionStatus,
            SetSecureConnectionStatus, GetTime, SetTime, SetTimeViaNTP, GetNTPServer, SetNTPServer, GetNTPInterval, SetNTPInterval,
            GetUptime, GetTemperature, GetDNSServer, SetDNSServer, GetLinuxStatus, InstallAppPrepare, InstallAppTransmitData,
            InstallAppFlash, GetInterfaceStatus, SetInterfaceStatus, GetPasswordHashMethod, GetLogs, ClearOldLogs,
            GSMFirmwareUpdatePrepare, GSMFirmwareUpdateTransmitData, GSMFirmwareUpdateFlash, GSMGetRadioBands, GSMSetRadioBands,
            GetDisabledUARTPort, SetDisabledUARTPort,
        }

        public enum EnumAccessManager : ushort
        {
            /// <summary>
            /// ExecuteScalarSQLQuery shares value 1 with SQLTableCommand, so both send the same
            /// code. A switch cannot list both as separate cases, and ToString on that value may
            /// return either name.
            /// </summary>
            SQLVersion, SQLTableCommand, BackupDB, RestoreDB, GetLicenseKeyOld, SetLicenseKeyOld, GetVersion, GetLogByDateTime,
            DeleteLogByDateTime, GetLogEnabled, SetLogEnabled, GetLogDelay, SetLogDelay, GetLogDelayMode, SetLogDelayMode,
            GetHeartbeat, SetHeartbeat, GetHardwareKey, GetLicenseKey, SetLicenseKey, ReleaseLicenseKey,
            // the schema-version query is a table command whose answer is one row of one column
            ExecuteScalarSQLQuery = SQLTableCommand,
        }

        public enum EnumTorvozoEthernet : ushort
        {
            /// <summary>
            /// The append-only rule for ordinals applies to this enum and to those below.
            /// </summary>
            GetVersion, GetConfig, SetConfig, GetHardwareKey, GetLicenseKey, SetLicenseKey, ReleaseLicenseKey,
        }

        public enum EnumTagBlower : ushort
        {
            GetVersion, GetPort, SetPort, GetMagicWords, GetDatagrams, SetDatagrams, GetStatus, GetHardwareKey, GetLicenseKey,
            SetLicenseKey, ReleaseLicenseKey,
        }

        public enum EnumProfinetIO : ushort
        {
            GetVersion, GetStackStatus, GetHardwareKey, GetLicenseKey, SetLicenseKey, ReleaseLicenseKey,
        }

        public enum EnumSJ5511 : ushort
        {
            GetVersion, GetHardwareKey, GetLicenseKey, SetLicenseKey, ReleaseLicenseKey,
        }

        public enum EnumMoBiLEGarrino : ushort
        {
            GetVersion, GetConfig, SetConfig,
        }

        public enum EnumJalteviaApp : ushort
        {
            GetVersion, GetConfig, SetConfig, GetLog, ClearLog,
        }

        /// <summary>
        /// The Gen2 test commands whose names the test page shows in its status lines.
        /// </summary>
        public enum TestGen2FunctionsList
        {
            SyncReadDataUntilEndOfBankAny, SyncReadDataUntilEndOfBankSpecific,
        }

        /// <summary>
        /// Single synchronous inventory; same pattern as SyncBulkGetEPCsTask with the normal timeout.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncGetEPCs>> SyncGetEPCsTask()
        {
            // The result is created before the lock wait; on a lock timeout it comes back with
            // only Timeout set and no inventory started.
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncGetEPCs>();
            // _timeout bounds both the lock wait and the event wait, so one call can last about
            // twice that value plus the time of the inventory itself.
            if (await _syncGetEPCsLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncGetEPCs);
                result.ReaderErrorCode = await Task.Run(_reader.SyncGetEPCs);
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    // DataSyncGetEPCs is read only after the event fired; on an event timeout
                    // ResultData stays unset. With any code other than NO_ERROR the call returns
                    // at once, without waiting and with Timeout false.
                    if (await RRU4DotNetEventHandler.EventSyncGetEPCs.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncGetEPCs;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _syncGetEPCsLock.Release();
                }
            }
            else
                result.Timeout = true;
            return result;
        }

        /// <summary>
        /// Sends one TagBlower command and waits for its reply, with the rules of JalteviaAppTask.
        /// </summary>
        public static Task<AppResultClass> TagBlowerTask(EnumTagBlower command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            // A command without a case maps to a null slot. The frame is still sent, and a
            // successful send then waits the full timeout and returns Timeout true. Every current
            // member has a case, so this happens only for a value cast from outside the enum.
            Action<RRU4DotNetEventHandler.AppDelegate> slot = command switch
            {
                EnumTagBlower.GetVersion => d => RRU4DotNetEventHandler.TagBlowerGetVersion = d,
                EnumTagBlower.GetPort => d => RRU4DotNetEventHandler.TagBlowerGetPort = d,
                EnumTagBlower.SetPort => d => RRU4DotNetEventHandler.TagBlowerSetPort = d,
                EnumTagBlower.GetMagicWords => d => RRU4DotNetEventHandler.TagBlowerGetMagicWords = d,
                EnumTagBlower.GetDatagrams => d => RRU4DotNetEventHandler.TagBlowerGetDatagrams = d,
                EnumTagBlower.SetDatagrams => d => RRU4DotNetEventHandler.TagBlowerSetDatagrams = d,
                EnumTagBlower.GetStatus => d => RRU4DotNetEventHandler.TagBlowerGetStatus = d,
                EnumTagBlower.GetHardwareKey => d => RRU4DotNetEventHandler.TagBlowerGetHardwareKey = d,
                EnumTagBlower.GetLicenseKey => d => RRU4DotNetEventHandler.TagBlowerGetLicenseKey = d,
                EnumTagBlower.SetLicenseKey => d => RRU4DotNetEventHandler.TagBlowerSetLicenseKey = d,
                EnumTagBlower.ReleaseLicenseKey => d => RRU4DotNetEventHandler.TagBlowerReleaseLicenseKey = d,
                _ => null,
            };
            // Commands that share a gate run one at a time. Each wrapper passes its own gate field
            // and its own channel number.
            return AppTask(_tagBlowerSemaphoreSlim, EnumIPCClients.TagBlower, (ushort)command, slot, data, dataLength, timeout);
        }

        /// <summary>
        /// Sends one Profinet IO command and waits for its reply, with the rules of JalteviaAppTask.
        /// </summary>
        public static Task<AppResultClass> ProfinetIOTask(EnumProfinetIO command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            Action<RRU4DotNetEventHandler.AppDelegate> slot = command switch
            {
                EnumProfinetIO.GetVersion => d => RRU4DotNetEventHandler.ProfinetIOGetVersion = d,
                EnumProfinetIO.GetStackStatus => d => RRU4DotNetEventHandler.ProfinetIOGetStackStatus = d,
                EnumProfinetIO.GetHardwareKey => d => RRU4DotNetEventHandler.ProfinetIOGetHardwareKey = d,
                EnumProfinetIO.GetLicenseKey => d => RRU4DotNetEventHandler.ProfinetIOGetLicenseKey = d,
                EnumProfinetIO.SetLicenseKey => d => RRU4DotNetEventHandler.ProfinetIOSetLicenseKey = d,
                EnumProfinetIO.ReleaseLicenseKey => d => RRU4DotNetEventHandler.ProfinetIOReleaseLicenseKey = d,
                _ => null,
            };
            return AppTask(_profinetIOSemaphoreSlim, EnumIPCClients.ProfinetIO, (ushort)command, slot, data, dataLength, timeout);
        }

        /// <summary>
        /// Sends one MoBiLE Garrino command and waits for its reply, with the rules of JalteviaAppTask.
        /// </summary>
        public static Task<AppResultClass> MoBiLEGarrinoTask(EnumMoBiLEGarrino command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            Action<RRU4DotNetEventHandler.AppDelegate> slot = command switch
            {
                EnumMoBiLEGarrino.GetVersion => d => RRU4DotNetEventHandler.MoBiLEGarrinoGetVersion = d,
                EnumMoBiLEGarrino.GetConfig => d => RRU4DotNetEventHandler.MoBiLEGarrinoGetConfig = d,
                EnumMoBiLEGarrino.SetConfig => d => RRU4DotNetEventHandler.MoBiLEGarrinoSetConfig = d,
                _ => null,
            };
            return AppTask(_moBiLEGarrinoSemaphoreSlim, EnumIPCClients.MoBiLEGarrino, (ushort)command, slot, data, dataLength, timeout);
        }

        /// <summary>
        /// Sends one SJ5511 command and waits for its reply, with the rules of JalteviaAppTask.
        /// </summary>
        public static Task<AppResultClass> SJ5511Task(EnumSJ5511 command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            Action<RRU4DotNetEventHandler.AppDelegate> slot = command switch
            {
                EnumSJ5511.GetVersion => d => RRU4DotNetEventHandler.SJ5511GetVersion = d,
                EnumSJ5511.GetHardwareKey => d => RRU4DotNetEventHandler.SJ5511GetHardwareKey = d,
                EnumSJ5511.GetLicenseKey => d => RRU4DotNetEventHandler.SJ5511GetLicenseKey = d,
                EnumSJ5511.SetLicenseKey => d => RRU4DotNetEventHandler.SJ5511SetLicenseKey = d,
                EnumSJ5511.ReleaseLicenseKey => d => RRU4DotNetEventHandler.SJ5511ReleaseLicenseKey = d,
                _ => null,
            };
            return AppTask(_sj5511SemaphoreSlim, EnumIPCClients.SJ5511, (ushort)command, slot, data, dataLength, timeout);
        }

        /// <summary>
        /// The frame, gate, timeout and handler rules of JalteviaAppTask, for an application whose
        /// reply slot is set through slot (null for a command without a slot).
        /// </summary>
        private static async Task<AppResultClass> AppTask(SemaphoreSlim gate, EnumIPCClients client, ushort command, Action<RRU4DotNetEventHandler.AppDelegate> slot, byte[] data, int dataLength, int timeout)
        {
            AppResultClass appResult = new AppResultClass();
            // -1 selects _timeout; the same value bounds the gate wait and the reply wait.
            if (timeout == -1)
                timeout = _timeout;
            if (await gate.WaitAsync(timeout))
            {
                try
                {
                    // Created per call and starting at 0, so only this call's callback can end the
                    // reply wait.
                    var semaphore = new SemaphoreSlim(0);
                    // Low byte first: SetPort, code 2, gives { 0x02, 0x00 }, and a code of 0x0102
                    // would give { 0x02, 0x01 }.
                    byte[] frame = new byte[2] { (byte)command, (byte)(command >> 8) };
                    if ((data != null) && (dataLength == -1))
                        dataLength = data.Length;
                    // A length of zero, a negative other than -1, or one beyond data.Length sends
                    // only the 2-byte header, with no error raised.
                    if ((data != null) && (dataLength > 0) && (dataLength <= data.Length))
                    {
                        Array.Resize(ref frame, frame.Length + dataLength);
                        Array.Copy(data, 0, frame, 2, dataLength);
                    }
                    // The callback is installed before the send so an immediate reply still finds
                    // it. It stores the flag and data before Release, so both are visible once the
                    // wait returns.
                    slot?.Invoke((_, resultFlag, resultData) => { appResult.ResultFlag = resultFlag; appResult.ResultData = CopyArray(resultData); semaphore.Release(); });
                    appResult.ReaderErrorCode = await Task.Run(() => _reader.KBRPTInterProcComm((ushort)client, frame));
                    // Only CMD_NoError waits for a reply; any other code returns at once with
                    // Timeout false and no reply data.
                    if (appResult.ReaderErrorCode == tReaderErrorCode.CMD_NoError)
                        if (!await semaphore.WaitAsync(timeout))
                            appResult.Timeout = true;
                    // The slot is cleared after the wait, also after a timeout, so a reply
                    // arriving from here on no longer writes into this result. The semaphore is
                    // disposed only after that, so the removed delegate was the last holder of it.
                    slot?.Invoke(null);
                    semaphore.Dispose();
                }
                finally
                {
                    gate.Release();
                }
            }
            else
                appResult.Timeout = true;
            return appResult;
        }
    }
}
