/*
 * Sends one configurator command to the reader over an inter-process channel and waits for the
 * matching reply event. RRU4ConfiguratorTask first takes the shared _rru4ConfiguratorSemaphoreSlim
 * and builds a frame of two command bytes plus an optional payload. It then installs a callback in
 * the one handler slot of RRU4DotNetEventHandler that belongs to the command, sends the frame
 * through _reader.KBRPTInterProcComm, and waits on a private semaphore that the callback releases.
 * Afterwards it clears that slot, disposes the private semaphore, releases the shared one and
 * returns everything in one AppResultClass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RRU4DotNet;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Returns an AppResultClass in one of three shapes. If the shared lock is not won in time,
        /// Timeout is true and nothing was sent. If sending fails, ReaderErrorCode is non-default
        /// and there is no wait for a reply. Otherwise it holds the reply's ResultFlag and
        /// ResultData, with Timeout true if no reply came within timeout milliseconds. A dataLength
        /// of -1 means all of data, and a timeout of -1 means the class-wide _timeout. The same
        /// timeout bounds the lock wait and the reply wait separately, so a call can take up to
        /// about twice that value.
        /// </summary>
        public static async Task<AppResultClass> RRU4ConfiguratorTask(EnumRRU4Configurator command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            // One result object is created up front because the reply callbacks below capture it
            // and write into it from whatever thread raises the event; the method returns this
            // same instance on every path.
            var result = new AppResultClass();
            // Only exactly -1 is replaced by _timeout; any other value, including 0, goes straight
            // to WaitAsync. With 0 both waits merely test their semaphore and return at once, so a
            // reply that has not already arrived counts as a timeout.
            if (timeout == -1) timeout = _timeout;
            // The shared semaphore is held for the whole exchange, from installing the callback to
            // clearing it. If it is not acquired in time, the method returns before the try block,
            // so the finally below never releases a semaphore this call did not take.
            if (!await _rru4ConfiguratorSemaphoreSlim.WaitAsync(timeout))
            {
                // Timeout set here, with ResultFlag, ResultData and ReaderErrorCode left at their
                // defaults, means no frame was sent at all.
                result.Timeout = true;
                return result;
            }
            // Everything after the lock is won sits in try so that the shared semaphore is
            // released even when building the frame, sending or waiting throws.
            try
            {
                // Private per-call semaphore with an initial count of 0: the WaitAsync after
                // sending blocks until the reply callback calls Release. Each call gets its own
                // instance, so a Release meant for one exchange cannot wake another call's wait.
                var semaphoreSlim = new SemaphoreSlim(0);

                // The frame header is the command value as two bytes, low byte first. For a
                // command whose value is 0x0102 the array starts { 0x02, 0x01 }. Casting to ushort
                // before the shift keeps only the low 16 bits of the enum value.
                var rru4ConfiguratorData = new[] { (byte)command, (byte)((ushort)command >> 8) };
                // When data is given without a length, its whole length is used; an explicit
                // length, including 0, is kept as given and checked on the next line.
                if (data != null && dataLength == -1) dataLength = data.Length;
                // A payload is appended only when data exists and 0 < dataLength <= data.Length. A
                // length of 0, a negative value, or one longer than data leaves the frame at its
                // two header bytes, and no error is reported. Example: 10 bytes of data with
                // dataLength 4 gives a 6-byte frame, the two command bytes followed by data[0] to
                // data[3].
                if (data != null && dataLength > 0 && dataLength <= data.Length)
                {
                    // Array.Resize copies the two header bytes into the new, longer array, so only
                    // the tail has to be filled.
                    Array.Resize(ref rru4ConfiguratorData, rru4ConfiguratorData.Length + dataLength);
                    // The payload starts at index 2, directly after the command bytes, and is
                    // always taken from the start of data, never from an offset.
                    Array.Copy(data, 0, rru4ConfiguratorData, 2, dataLength);
                }

                // Installs the reply callback for exactly the command being sent. This happens
                // before the frame goes out, so a reply that arrives quickly already finds this
                // call's callback. Each case assigns with =, replacing whatever delegate the slot
                // held. A command value that no case matches installs nothing, so nothing can
                // release semaphoreSlim, and a successful send then ends in Timeout true after the
                // full wait.
                switch (command)
                {
                    case EnumRRU4Configurator.GetLinuxVersion:
                        // Every callback in this switch has the same body. It ignores its first
                        // argument, stores the reply flag, stores the result of CopyArray on the
                        // reply bytes, then releases the per-call semaphore. Both stores come
                        // before Release, so once the reply wait returns true the result already
                        // holds both values.
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLinuxVersion = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            // ResultData is whatever CopyArray returns for the event's buffer;
                            // this method does not interpret the bytes for any command and hands
                            // them back as they are.
                            result.ResultData = CopyArray(resultData);
                            // Release is the only way the reply wait can succeed. A second event
                            // of the same kind, arriving before the slot is cleared, raises the
                            // count again with no waiter left to take it.
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetKernelVersion:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetKernelVersion = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetConfig:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetConfig = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    // A Set command reaches the reader only through the payload appended above.
                    // Its callback is no different from a Get command's, because parsing the reply
                    // is left entirely to the caller.
                    case EnumRRU4Configurator.SetConfig:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetConfig = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetSalt:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetSalt = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetPassword:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetPassword = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.StartFTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStartFTPServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.StopFTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStopFTPServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetVersion:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetVersion = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetAllApps:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetAllApps = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.InstallApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.UninstallApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorUninstallApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.StartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStartApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.StopApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStopApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetAutoStartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetAutoStartApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetAutoStartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetAutoStartApp = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.IsAppAlive:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorIsAppAlive = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    // Each step of this update sequence, including the two cases that follow, is a
                    // separate call of this method. The shared lock is released between calls, so
                    // a command from another caller can run between two steps unless the caller
                    // serialises the sequence itself.
                    case EnumRRU4Configurator.FirmwareUpdatePrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdatePrepare = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.FirmwareUpdateTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateTransmitData = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.FirmwareUpdateFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    // This callback is handled like every other; the result carries a reply only
                    // if the matching event is raised within timeout after a successful send.
                    case EnumRRU4Configurator.Reboot:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorReboot = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetSecureConnectionStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetSecureConnectionStatus = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetSecureConnectionStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetSecureConnectionStatus = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetTime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetTime = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetTime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetTime = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetTimeViaNTP:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetTimeViaNTP = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetNTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetNTPServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetNTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetNTPServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetNTPInterval:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetNTPInterval = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetNTPInterval:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetNTPInterval = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetUptime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetUptime = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetTemperature:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetTemperature = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetDNSServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetDNSServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetDNSServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetDNSServer = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetLinuxStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLinuxStatus = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    // Like the firmware steps, the three install steps here and below are separate
                    // calls, each holding the shared lock only for its own exchange.
                    case EnumRRU4Configurator.InstallAppPrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppPrepare = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.InstallAppTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppTransmitData = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.InstallAppFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppFlash = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetInterfaceStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetInterfaceStatus = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetInterfaceStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetInterfaceStatus = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetPasswordHashMethod:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetPasswordHashMethod = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetLogs:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLogs = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.ClearOldLogs:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorClearOldLogs = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    // These three steps follow the same pattern as the other update sequences: one
                    // frame and one reply per call, with no state carried between calls.
                    case EnumRRU4Configurator.GSMFirmwareUpdatePrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdatePrepare = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GSMFirmwareUpdateTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdateTransmitData = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GSMFirmwareUpdateFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdateFlash = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GSMGetRadioBands:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMGetRadioBands = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GSMSetRadioBands:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMSetRadioBands = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.GetDisabledUARTPort:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetDisabledUARTPort = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                    case EnumRRU4Configurator.SetDisabledUARTPort:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetDisabledUARTPort = (_, resultFlag, resultData) =>
                        {
                            result.ResultFlag = resultFlag;
                            result.ResultData = CopyArray(resultData);
                            semaphoreSlim.Release();
                        };
                        break;
                }

                // Sends the frame, tagged with the RRU4Configurator client number from
                // EnumIPCClients, through _reader.KBRPTInterProcComm. Task.Run runs the call on a
                // thread-pool thread, so the caller's thread is not held while it runs. The
                // returned error code is stored whatever its value.
                result.ReaderErrorCode = await Task.Run(() => _reader.KBRPTInterProcComm((ushort)EnumIPCClients.RRU4Configurator, rru4ConfiguratorData));
                // Only the default error code counts as a successful send and leads to a wait for
                // the reply. For any other code Timeout stays false and the method goes straight
                // to clearing the slot. WaitAsync returning false, meaning no Release came within
                // the time, becomes Timeout true, while ResultFlag and ResultData keep their
                // defaults.
                if (result.ReaderErrorCode == default(tReaderErrorCode)) result.Timeout = !await semaphoreSlim.WaitAsync(timeout);

                // Removes the callback from the same slot that was filled before sending, on every
                // path that reaches here: reply received, reply timed out, or send failed. After
                // this, a later event of that kind no longer writes into this call's result or
                // releases a semaphore that is about to be disposed. The cases mirror the first
                // switch one for one, so a command added to one switch needs the same case in the
                // other, or its slot keeps a stale callback.
                switch (command)
                {
                    case EnumRRU4Configurator.GetLinuxVersion:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLinuxVersion = null;
                        break;
                    case EnumRRU4Configurator.GetKernelVersion:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetKernelVersion = null;
                        break;
                    case EnumRRU4Configurator.GetConfig:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetConfig = null;
                        break;
                    case EnumRRU4Configurator.SetConfig:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetConfig = null;
                        break;
                    case EnumRRU4Configurator.GetSalt:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetSalt = null;
                        break;
                    case EnumRRU4Configurator.SetPassword:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetPassword = null;
                        break;
                    case EnumRRU4Configurator.StartFTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStartFTPServer = null;
                        break;
                    case EnumRRU4Configurator.StopFTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStopFTPServer = null;
                        break;
                    case EnumRRU4Configurator.GetVersion:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetVersion = null;
                        break;
                    case EnumRRU4Configurator.GetAllApps:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetAllApps = null;
                        break;
                    case EnumRRU4Configurator.InstallApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallApp = null;
                        break;
                    case EnumRRU4Configurator.UninstallApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorUninstallApp = null;
                        break;
                    case EnumRRU4Configurator.StartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStartApp = null;
                        break;
                    case EnumRRU4Configurator.StopApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorStopApp = null;
                        break;
                    case EnumRRU4Configurator.GetAutoStartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetAutoStartApp = null;
                        break;
                    case EnumRRU4Configurator.SetAutoStartApp:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetAutoStartApp = null;
                        break;
                    case EnumRRU4Configurator.IsAppAlive:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorIsAppAlive = null;
                        break;
                    // Clearing is per slot, so clearing the slot for one update step leaves the
                    // slots of the other steps as they were.
                    case EnumRRU4Configurator.FirmwareUpdatePrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdatePrepare = null;
                        break;
                    case EnumRRU4Configurator.FirmwareUpdateTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateTransmitData = null;
                        break;
                    case EnumRRU4Configurator.FirmwareUpdateFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorFirmwareUpdateFlash = null;
                        break;
                    case EnumRRU4Configurator.Reboot:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorReboot = null;
                        break;
                    case EnumRRU4Configurator.GetSecureConnectionStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetSecureConnectionStatus = null;
                        break;
                    case EnumRRU4Configurator.SetSecureConnectionStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetSecureConnectionStatus = null;
                        break;
                    case EnumRRU4Configurator.GetTime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetTime = null;
                        break;
                    case EnumRRU4Configurator.SetTime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetTime = null;
                        break;
                    case EnumRRU4Configurator.SetTimeViaNTP:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetTimeViaNTP = null;
                        break;
                    case EnumRRU4Configurator.GetNTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetNTPServer = null;
                        break;
                    case EnumRRU4Configurator.SetNTPServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetNTPServer = null;
                        break;
                    case EnumRRU4Configurator.GetNTPInterval:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetNTPInterval = null;
                        break;
                    case EnumRRU4Configurator.SetNTPInterval:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetNTPInterval = null;
                        break;
                    case EnumRRU4Configurator.GetUptime:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetUptime = null;
                        break;
                    case EnumRRU4Configurator.GetTemperature:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetTemperature = null;
                        break;
                    case EnumRRU4Configurator.GetDNSServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetDNSServer = null;
                        break;
                    case EnumRRU4Configurator.SetDNSServer:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetDNSServer = null;
                        break;
                    case EnumRRU4Configurator.GetLinuxStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLinuxStatus = null;
                        break;
                    case EnumRRU4Configurator.InstallAppPrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppPrepare = null;
                        break;
                    case EnumRRU4Configurator.InstallAppTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppTransmitData = null;
                        break;
                    case EnumRRU4Configurator.InstallAppFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorInstallAppFlash = null;
                        break;
                    case EnumRRU4Configurator.GetInterfaceStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetInterfaceStatus = null;
                        break;
                    case EnumRRU4Configurator.SetInterfaceStatus:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetInterfaceStatus = null;
                        break;
                    case EnumRRU4Configurator.GetPasswordHashMethod:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetPasswordHashMethod = null;
                        break;
                    case EnumRRU4Configurator.GetLogs:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetLogs = null;
                        break;
                    case EnumRRU4Configurator.ClearOldLogs:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorClearOldLogs = null;
                        break;
                    case EnumRRU4Configurator.GSMFirmwareUpdatePrepare:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdatePrepare = null;
                        break;
                    case EnumRRU4Configurator.GSMFirmwareUpdateTransmitData:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdateTransmitData = null;
                        break;
                    case EnumRRU4Configurator.GSMFirmwareUpdateFlash:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMFirmwareUpdateFlash = null;
                        break;
                    case EnumRRU4Configurator.GSMGetRadioBands:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMGetRadioBands = null;
                        break;
                    case EnumRRU4Configurator.GSMSetRadioBands:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGSMSetRadioBands = null;
                        break;
                    case EnumRRU4Configurator.GetDisabledUARTPort:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorGetDisabledUARTPort = null;
                        break;
                    case EnumRRU4Configurator.SetDisabledUARTPort:
                        RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler.RRU4ConfiguratorSetDisabledUARTPort = null;
                        break;
                }

                // Disposed only after the slot has been cleared, so the callback that captured
                // this semaphore is no longer installed in the handler when disposal happens.
                semaphoreSlim.Dispose();
            }
            finally
            {
                // Runs on every exit from the try, including exceptions, so the next caller
                // waiting on the shared semaphore can proceed. It is reached only after the lock
                // was acquired above.
                _rru4ConfiguratorSemaphoreSlim.Release();
            }

            // The same object is returned after a reply, a failed send or a timeout. Read Timeout
            // and ReaderErrorCode before relying on ResultFlag and ResultData, since those keep
            // their defaults when no reply was stored.
            return result;
        }
    }
}
