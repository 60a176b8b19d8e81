/*
 * Wraps each of the reader's asynchronous commands (setting the time, the license key, firmware
 * update steps, bulk EPC reads, tag authenticate/read/untraceable operations) as an awaitable call
 * that returns a ResultClass. Every method follows the same sequence: wait for that operation's
 * own lock, reset that operation's completion event, run the blocking _reader call on the thread
 * pool, and, if it returns NO_ERROR, wait for the event and copy the matching shared Data field
 * into the result. The lock stays held until the event is signalled or the wait times out. This
 * keeps a second call of the same method from resetting the event or overwriting the Data field
 * while the first call is still waiting. A result can end in one of four states: lock timeout,
 * reader error code, event timeout after NO_ERROR, or data.
 */
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Threading;
using System.Threading.Tasks;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Sets the reader's time to the given value and returns the reader's reply. This is the
        /// template the other methods in this partial class repeat with their own lock, event and
        /// Data field.
        /// </summary>
        internal static async Task<ResultClass<StructSetTime>> SetTimeTask(int time)
        {
            var result = new ResultClass<StructSetTime>();

            // Waits up to _timeout for this operation's lock. A concurrent SetTimeTask holds it
            // until its own event wait ends, so a second caller may time out here without reaching
            // the reader.
            if (await _setTimeLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset before the command is sent, not after. A signal left over
                // from an earlier call therefore cannot satisfy the wait below, and a reply that
                // arrives right after the command cannot be erased.
                Reset(EventSetTime);
                // Task.Run moves the blocking reader call onto a thread-pool thread so the
                // awaiting caller is not blocked. If the call throws, the exception surfaces at
                // this await and the finally block still releases the lock.
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SetTime(time); });
                // Any code other than NO_ERROR is returned as is, with Timeout left untouched and
                // no ResultData copied. The caller tells reader errors apart from timeouts by
                // checking ReaderErrorCode first.
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    // NO_ERROR only means the command was accepted. The actual reply arrives later
                    // through EventSetTime, which must be signalled within _timeout.
                    if (await EventSetTime.WaitAsync(_timeout))
                    {
                        // DataSetTime is shared static state. It is read only after the event
                        // fires, so it holds the reply to this command.
                        result.ResultData = DataSetTime;
                    }
                    else
                    {
                        // This case is NO_ERROR together with Timeout true: the reader accepted
                        // the command, but no reply arrived in time.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                // Released on every path that acquired the lock, including exceptions. Otherwise
                // every later SetTimeTask would time out at the lock.
                _setTimeLock.Release();
                }
            }
            else
            {
                // The lock was never acquired, so the reader was not called and this method never
                // assigns ReaderErrorCode.
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the license key string unchanged to the reader and waits for the reply in
        /// DataSetLicenseKey. It uses the same lock, reset, call, wait sequence as SetTimeTask.
        /// </summary>
        internal static async Task<ResultClass<StructSetLicenseKey>> SetLicenseKeyTask(string licenseKey)
        {
            var result = new ResultClass<StructSetLicenseKey>();

            if (await _setLicenseKeyLock.WaitAsync(_timeout))
            {
                try
                {
                // Resetting before the call ensures only a reply to this command can complete the
                // wait.
                Reset(EventSetLicenseKey);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SetLicenseKey(licenseKey); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSetLicenseKey.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSetLicenseKey;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setLicenseKeyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Starts a firmware update by passing the length and CRC unchanged to the reader; this
        /// method computes neither value. The reply comes through EventFirmwareUpdatePrepare into
        /// DataFirmwareUpdatePrepare.
        /// </summary>
        internal static async Task<ResultClass<StructFirmwareUpdatePrepare>> FirmwareUpdatePrepareTask(uint length, ushort crc)
        {
            var result = new ResultClass<StructFirmwareUpdatePrepare>();

            if (await _firmwareUpdatePrepareLock.WaitAsync(_timeout))
            {
                try
                {
                // Any earlier signal is cleared before the prepare command goes out.
                Reset(EventFirmwareUpdatePrepare);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.FirmwareUpdatePrepare(length, crc); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventFirmwareUpdatePrepare.WaitAsync(_timeout))
                    {
                        result.ResultData = DataFirmwareUpdatePrepare;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _firmwareUpdatePrepareLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sends one block of firmware data and waits for that block's reply. The array is handed
        /// to the reader as given, with no length or null check here.
        /// </summary>
        internal static async Task<ResultClass<StructFirmwareUpdateTransmitData>> FirmwareUpdateTransmitDataTask(byte[] data)
        {
            var result = new ResultClass<StructFirmwareUpdateTransmitData>();

            if (await _firmwareUpdateTransmitDataLock.WaitAsync(_timeout))
            {
                // Here the event reset comes before the try block instead of inside it; the
                // remaining sequence matches the other methods.
                Reset(EventFirmwareUpdateTransmitData);
                try
                {
                    result.ReaderErrorCode = await Task.Run(() => { return _reader.FirmwareUpdateTransmitData(data); });
                    if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                    {
                        if (await EventFirmwareUpdateTransmitData.WaitAsync(_timeout))
                        {
                            result.ResultData = DataFirmwareUpdateTransmitData;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }

                }
                finally
                {
                    // Releasing this lock lets the next transmit call proceed.
                    _firmwareUpdateTransmitDataLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Runs a bulk EPC read for the given time. Both waits are stretched by that time, because
        /// the reader is expected to keep reading for that period before it replies.
        /// </summary>
        internal static async Task<ResultClass<StructSyncGetEPCs>> SyncBulkGetEPCsTask(ushort time)
        {
            var result = new ResultClass<StructSyncGetEPCs>();

            // The lock wait allows time plus _timeout, in the same units as _timeout. For example,
            // time = 2000 and _timeout = 1000 allow 3000 here, so a caller queued behind another
            // bulk read can outlast that read's duration.
            if (await _syncGetEPCsLock.WaitAsync(time + _timeout))
            {
                try
                {
                Reset(EventSyncGetEPCs);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncBulkGetEPCs(time); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    // The same sum applies here. With 2000 and 1000, the reply has 3000 to arrive
                    // before Timeout is set, whereas a plain _timeout would expire before a
                    // 2000-long read could finish.
                    if (await EventSyncGetEPCs.WaitAsync(time + _timeout))
                    {
                        result.ResultData = DataSyncGetEPCs;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncGetEPCsLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the RSSI LED bar command for one EPC with the given control flag and port, and
        /// returns the reply from DataSyncRSSILEDBarSpecific.
        /// </summary>
        internal static async Task<ResultClass<StructSyncRSSILEDBarSpecific>> SyncRSSILedBarSpecificTask(CEPC epc, tRSSILedBarControlFlag rssiLEDBarControlFlag, byte port)
        {
            var result = new ResultClass<StructSyncRSSILEDBarSpecific>();

            if (await _syncRSSILEDBarSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // Clearing the event first ties the upcoming signal to this command.
                Reset(EventSyncRSSILEDBarSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncRSSILedBarSpecific(epc, rssiLEDBarControlFlag, port); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncRSSILEDBarSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncRSSILEDBarSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncRSSILEDBarSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Runs an authenticate command against one EPC, passing password, csi, messageLength and
        /// message unchanged. This method does not check messageLength against the array's length.
        /// </summary>
        internal static async Task<ResultClass<StructSyncAuthenticateSpecific>> SyncAuthenticateSpecificTask(CEPC epc, uint password, byte csi, ushort messageLength, byte[] message)
        {
            var result = new ResultClass<StructSyncAuthenticateSpecific>();

            if (await _syncAuthenticateSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset before the command, as in the other methods.
                Reset(EventSyncAuthenticateSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncAuthenticateSpecific(epc, password, csi, messageLength, message); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncAuthenticateSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncAuthenticateSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncAuthenticateSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same as SyncAuthenticateSpecificTask but without an EPC. It uses its own lock, event and
        /// Data field, so its calls are serialized only against other SyncAuthenticateAnyTask
        /// calls.
        /// </summary>
        internal async static Task<ResultClass<StructSyncAuthenticateAny>> SyncAuthenticateAnyTask(uint password, byte csi, ushort messageLength, byte[] message)
        {
            var result = new ResultClass<StructSyncAuthenticateAny>();

            if (await _syncAuthenticateAnyLock.WaitAsync(_timeout))
            {
                try
                {
                // Stale signals are cleared before the reader call.
                Reset(EventSyncAuthenticateAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncAuthenticateAny(password, csi, messageLength, message); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncAuthenticateAny.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncAuthenticateAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncAuthenticateAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sends the untraceable command for one EPC with the given password, u, memory-bank
        /// settings and range, all passed through as received. The reply is taken from
        /// DataSyncUntraceableSpecific.
        /// </summary>
        internal static async Task<ResultClass<StructSyncUntraceableSpecific>> SyncUntraceableSpecificTask(CEPC epc, uint password, bool u, byte memoryBankEPC, byte memoryBankTID, bool memoryBankUser, byte range)
        {
            var result = new ResultClass<StructSyncUntraceableSpecific>();

            if (await _syncUntraceableSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The reset has to come before the call so a reply cannot be missed.
                Reset(EventSyncUntraceableSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncUntraceableSpecific(epc, password, u, memoryBankEPC, memoryBankTID, memoryBankUser, range); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncUntraceableSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncUntraceableSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncUntraceableSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads wordCount words from the given memory bank, starting at pointer, without naming an
        /// EPC. The words arrive in DataSyncReadDataAny once the event fires.
        /// </summary>
        internal static async Task<ResultClass<StructSyncReadDataAny>> SyncReadDataAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<StructSyncReadDataAny>();

            if (await _syncReadDataAnyLock.WaitAsync(_timeout))
            {
                try
                {
                // Any earlier signal is cleared before the read is sent.
                Reset(EventSyncReadDataAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadDataAny(password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncReadDataAny.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncReadDataAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncReadDataAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same read as SyncReadDataAnyTask, but addressed to one EPC. It uses separate lock, event
        /// and Data fields.
        /// </summary>
        internal static async Task<ResultClass<StructSyncReadDataSpecific>> SyncReadDataSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<StructSyncReadDataSpecific>();

            if (await _syncReadDataSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset ahead of the call.
                Reset(EventSyncReadDataSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadDataSpecific(epc, password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncReadDataSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncReadDataSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncReadDataSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads from one EPC's memory bank starting at pointer. All five arguments are forwarded
        /// unchanged, and the reply is taken from DataSyncReadDataUntilEndOfBankSpecific.
        /// </summary>
        internal static async Task<ResultClass<StructSyncReadDataUntilEndOfBankSpecific>> SyncReadDataUntilEndOfBankSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<StructSyncReadDataUntilEndOfBankSpecific>();

            if (await _syncReadDataUntilEndOfBankSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The reset comes first, so the following wait sees only this command's reply.
                Reset(EventSyncReadDataUntilEndOfBankSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadDataUntilEndOfBankSpecific(epc, password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncReadDataUntilEndOfBankSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncReadDataUntilEndOfBankSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncReadDataUntilEndOfBankSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Sends several read requests for one EPC in a single reader call, passing the
        /// multiReadDataCall array as given. The combined reply comes back in
        /// DataSyncMultiReadDataSpecific.
        /// </summary>
        internal static async Task<ResultClass<StructSyncMultiReadDataSpecific>> SyncMultiReadDataSpecificTask(CEPC epc, uint password, tMultiReadDataCall[] multiReadDataCall)
        {
            var result = new ResultClass<StructSyncMultiReadDataSpecific>();

            if (await _syncMultiReadDataSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // Stale signals are cleared before the call.
                Reset(EventSyncMultiReadDataSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncMultiReadDataSpecific(epc, password, multiReadDataCall); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncMultiReadDataSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncMultiReadDataSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncMultiReadDataSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Combines a memory read and an authenticate step for one EPC in one reader command. It
        /// waits once on one event and returns one combined reply.
        /// </summary>
        internal static async Task<ResultClass<StructSyncReadAndAuthenticateSpecific>> SyncReadAndAuthenticateSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount, byte csi, ushort messageLength, byte[] message)
        {
            var result = new ResultClass<StructSyncReadAndAuthenticateSpecific>();

            if (await _syncReadAndAuthenticateSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset before the combined command is sent.
                Reset(EventSyncReadAndAuthenticateSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadAndAuthenticateSpecific(epc, password, memoryBank, pointer, wordCount, csi, messageLength, message); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncReadAndAuthenticateSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncReadAndAuthenticateSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncReadAndAuthenticateSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Reads wordCount words from the given memory bank at pointer, from any tag, and returns
        /// DataSyncReadVarAny. It is shaped like SyncReadDataAnyTask but uses its own lock, event
        /// and Data field.
        /// </summary>
        internal static async Task<ResultClass<StructSyncReadVarAny>> SyncReadVarAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<StructSyncReadVarAny>();

            if (await _syncReadVarAnyLock.WaitAsync(_timeout))
            {
                try
                {
                // Any earlier signal is cleared before the read is sent.
                Reset(EventSyncReadVarAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadVarAny(password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.NO_ERROR)
                {
                    if (await EventSyncReadVarAny.WaitAsync(_timeout))
                    {
                        result.ResultData = DataSyncReadVarAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _syncReadVarAnyLock.Release();
                }
            }
            else
            {
                // The lock was not acquired within _timeout, so no read was attempted.
                result.Timeout = true;
            }

            return result;
        }
    }
}
