/*
 * Sends requests to a reader through the shared _reader object and turns the reader's later
 * replies into awaitable results. Each method first takes its own SemaphoreSlim with a timeout, so
 * only one call of that method runs at a time. It then runs the reader call on the thread pool
 * and, if the reader returns NoError, waits for a reply signal tied to RRU4DotNetEventHandler. The
 * two ASync methods read the reply from static data fields of that handler. AccessManagerTask and
 * TorvozoEthernetTask install a per-call callback in a static handler slot, send a command frame
 * through KBRPTInterProcComm, and clear the slot afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RRU4DotNetEventHandlerClass;
using RRU4DotNet;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Runs a multi-read through _reader and waits for its reply event. ResultData is filled
        /// only when the reader returned NoError and the event came within _timeout. If the reader
        /// returns any other code, that code is the only outcome: no wait happens and this method
        /// does not set Timeout.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncMultiReadDataAnySync>> ASyncMultiReadDataAnyTask(uint password, tMultiReadDataCall[] multiReadDataCall)
        {
            ResultClass<RRU4DotNetEventHandler.StructASyncMultiReadDataAnySync> result = new ResultClass<RRU4DotNetEventHandler.StructASyncMultiReadDataAnySync>();
            // The lock is held for the whole exchange because the reply arrives in the single
            // static DataASyncMultiReadDataAnySync field, which overlapping calls would share. The
            // same _timeout bounds this wait and the reply wait below, so a call can last about
            // twice _timeout plus the reader call itself.
            bool isLocked = await _aSyncMultiReadDataAnySyncLock.WaitAsync(_timeout);
            if (isLocked)
            {
                try
                {
                // Reset is applied to the reply event before the reader call, not after it. A
                // reply may be signalled as soon as the request is issued, and this order keeps
                // that signal for the wait below.
                Reset(RRU4DotNetEventHandler.EventASyncMultiReadDataAnySync);
                // Task.Run moves the reader call to the thread pool, so the awaiting caller is not
                // held while it runs. The code treats NoError only as the go-ahead to wait; the
                // data itself comes later through the handler.
                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncMultiReadDataAny(password, multiReadDataCall));
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // WaitAsync returns false instead of throwing when _timeout runs out, which
                    // becomes the Timeout flag below.
                    bool isSuccess = await RRU4DotNetEventHandler.EventASyncMultiReadDataAnySync.WaitAsync(_timeout);
                    if (isSuccess)
                    {
                        // The shared static field is read while this method's lock is still held.
                        // Another call of this method therefore cannot start a new read and
                        // replace the value first.
                        result.ResultData = RRU4DotNetEventHandler.DataASyncMultiReadDataAnySync;
                    }
                    else
                    {
                        // The reader accepted the request, but no reply event came in time.
                        // ResultData is left unset by this method.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                    // The release is in finally so an exception from Reset, the reader call or the
                    // wait cannot leave the lock taken. A lock left taken would make every later
                    // call fail its lock wait and report Timeout.
                    _aSyncMultiReadDataAnySyncLock.Release();
                }
            }
            else
            {
                // The lock was not obtained within _timeout, so the reader is never called.
                // Timeout alone does not tell this case apart from a reply timeout.
                result.Timeout = true;
            }
            // This is the single exit for all paths. Callers need to check ReaderErrorCode and
            // Timeout before trusting ResultData.
            return result;
        }

        /// <summary>
        /// Follows the same pattern as ASyncMultiReadDataAnyTask for a read-and-authenticate
        /// request, with the result taken from DataASyncReadAndAuthenticateAnySync. This method has
        /// its own lock, so it may overlap a multi-read; only calls of this same method are
        /// serialized.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncReadAndAuthenticateAnySync>> ASyncReadAndAuthenticateAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount, byte csi, ushort messageLength, byte[] message)
        {
            ResultClass<RRU4DotNetEventHandler.StructASyncReadAndAuthenticateAnySync> result = new ResultClass<RRU4DotNetEventHandler.StructASyncReadAndAuthenticateAnySync>();
            // This lock is separate from the multi-read lock because each operation has its own
            // static event and data field.
            bool isLocked = await _aSyncReadAndAuthenticateAnySyncLock.WaitAsync(_timeout);
            if (isLocked)
            {
                try
                {
                // The event is reset before the request goes out, for the same ordering reason as
                // in the multi-read method.
                Reset(RRU4DotNetEventHandler.EventASyncReadAndAuthenticateAnySync);
                // All arguments are passed to the reader unchanged on the thread pool. Only a
                // NoError return leads to waiting for the reply event.
                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncReadAndAuthenticateAny(password, memoryBank, pointer, wordCount, csi, messageLength, message));
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // A false result means the reader accepted the request but sent no reply
                    // within _timeout.
                    bool isSuccess = await RRU4DotNetEventHandler.EventASyncReadAndAuthenticateAnySync.WaitAsync(_timeout);
                    if (isSuccess)
                    {
                        // The data is read while the lock is held, so a concurrent call of this
                        // method cannot replace it first.
                        result.ResultData = RRU4DotNetEventHandler.DataASyncReadAndAuthenticateAnySync;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                    _aSyncReadAndAuthenticateAnySyncLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            // Timeout is set both when the lock wait fails and when the reply wait fails;
            // ReaderErrorCode tells the two apart only if the lock was obtained.
            return result;
        }

        /// <summary>
        /// Sends one access-manager command over the reader's inter-process channel and waits for
        /// the matching reply callback. The frame is the 16-bit command value in two bytes,
        /// followed by an optional payload. The reply flag and the reply data are stored on the
        /// returned AppResultClass. The timeout argument bounds both the lock wait and the reply
        /// wait.
        /// </summary>
        public static async Task<AppResultClass> AccessManagerTask(EnumAccessManager command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            AppResultClass result = new AppResultClass();
            // A caller's -1 means "use _timeout" here, although SemaphoreSlim.WaitAsync would
            // treat -1 as an unbounded wait. Any other negative value reaches WaitAsync unchanged,
            // and WaitAsync throws ArgumentOutOfRangeException for it.
            if (timeout == -1)
            {
                timeout = _timeout;
            }
            // Only one access-manager exchange runs at a time. The callback slots are static, so a
            // concurrent call with the same command would replace the first call's callback.
            bool isLocked = await _accessManagerSemaphoreSlim.WaitAsync(timeout);
            if (isLocked)
            {
                try
                {
                    // This per-call semaphore starts at count 0, so the wait below blocks until
                    // the installed callback calls Release. It is captured by the callback lambda
                    // together with result.
                    SemaphoreSlim semaphoreSlim = new SemaphoreSlim(0);
                    // The low byte goes first, then the high byte, and only the low 16 bits of the
                    // enum value are sent. For example, a command value of 0x0102 starts the frame
                    // with 0x02, 0x01.
                    byte[] accessManagerData = new byte[] { (byte)command, (byte)((ushort)command >> 8) };
                    // If data is given and dataLength is left at -1, the whole array is sent.
                    if (data != null && dataLength == -1)
                    {
                        dataLength = data.Length;
                    }
                    // The payload is appended only when 0 < dataLength <= data.Length; otherwise
                    // the frame stays at the two command bytes, with no error. For example, with 5
                    // bytes of data and dataLength -1, the length becomes 5, the frame grows from
                    // 2 to 7 bytes, and data lands at offsets 2 to 6. A dataLength of 3 sends only
                    // the first 3 bytes; a dataLength of 8 sends none.
                    if (data != null && dataLength > 0 && dataLength <= data.Length)
                    {
                        // Array.Resize puts the existing elements into a new, larger array, so the
                        // two command bytes stay at offsets 0 and 1. The payload is then copied in
                        // starting at offset 2.
                        Array.Resize(ref accessManagerData, accessManagerData.Length + dataLength);
                        Array.Copy(data, 0, accessManagerData, 2, dataLength);
                    }
                    // The callback is installed before the request is sent, because the reply can
                    // arrive as soon as KBRPTInterProcComm is issued. Each callback stores the
                    // reply flag and the value of CopyArray on the reply bytes, then releases the
                    // local semaphore. A command with no case here is still sent, but nothing
                    // releases that semaphore, so a NoError send ends with Timeout.
                    switch (command)
                    {
                        case EnumAccessManager.SQLVersion:
                            // Every case has the same body and differs only in which static slot
                            // it fills. Adding a command needs a case here and a matching case in
                            // the clearing switch below.
                            RRU4DotNetEventHandler.AccessManagerSQLVersion = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SQLTableCommand:
                            RRU4DotNetEventHandler.AccessManagerSQLTableCommand = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.BackupDB:
                            RRU4DotNetEventHandler.AccessManagerBackupDB = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.RestoreDB:
                            RRU4DotNetEventHandler.AccessManagerRestoreDB = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLicenseKeyOld:
                            RRU4DotNetEventHandler.AccessManagerGetLicenseKeyOld = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetLicenseKeyOld:
                            RRU4DotNetEventHandler.AccessManagerSetLicenseKeyOld = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetVersion:
                            RRU4DotNetEventHandler.AccessManagerGetVersion = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLogByDateTime:
                            RRU4DotNetEventHandler.AccessManagerGetLogByDateTime = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.DeleteLogByDateTime:
                            RRU4DotNetEventHandler.AccessManagerDeleteLogByDateTime = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLogEnabled:
                            RRU4DotNetEventHandler.AccessManagerGetLogEnabled = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetLogEnabled:
                            RRU4DotNetEventHandler.AccessManagerSetLogEnabled = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLogDelay:
                            RRU4DotNetEventHandler.AccessManagerGetLogDelay = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetLogDelay:
                            RRU4DotNetEventHandler.AccessManagerSetLogDelay = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLogDelayMode:
                            RRU4DotNetEventHandler.AccessManagerGetLogDelayMode = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetLogDelayMode:
                            RRU4DotNetEventHandler.AccessManagerSetLogDelayMode = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetHeartbeat:
                            RRU4DotNetEventHandler.AccessManagerGetHeartbeat = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetHeartbeat:
                            RRU4DotNetEventHandler.AccessManagerSetHeartbeat = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetHardwareKey:
                            RRU4DotNetEventHandler.AccessManagerGetHardwareKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.GetLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerGetLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.SetLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerSetLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumAccessManager.ReleaseLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerReleaseLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                    }
                    // The frame is sent on the thread pool, tagged with the AccessManager client
                    // id. The returned code only decides whether to wait; ResultFlag and
                    // ResultData are written by the callback alone.
                    result.ReaderErrorCode = await Task.Run(() => _reader.KBRPTInterProcComm((ushort)EnumIPCClients.AccessManager, accessManagerData));
                    // On any code other than NoError there is no wait, so this method does not set
                    // Timeout. The callback may still be cleared before any reply comes.
                    if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                    {
                        // This waits for the callback's Release with the same timeout used for the
                        // lock. A false result marks a reply timeout.
                        if (!await semaphoreSlim.WaitAsync(timeout))
                        {
                            result.Timeout = true;
                        }
                    }
                    // The slot filled above is cleared whether the reply came or not. Afterwards
                    // the handler no longer points at this call's result and semaphore, and the
                    // next call installs its own callback.
                    switch (command)
                    {
                        case EnumAccessManager.SQLVersion:
                            RRU4DotNetEventHandler.AccessManagerSQLVersion = null;
                            break;
                        case EnumAccessManager.SQLTableCommand:
                            RRU4DotNetEventHandler.AccessManagerSQLTableCommand = null;
                            break;
                        case EnumAccessManager.BackupDB:
                            RRU4DotNetEventHandler.AccessManagerBackupDB = null;
                            break;
                        case EnumAccessManager.RestoreDB:
                            RRU4DotNetEventHandler.AccessManagerRestoreDB = null;
                            break;
                        case EnumAccessManager.GetLicenseKeyOld:
                            RRU4DotNetEventHandler.AccessManagerGetLicenseKeyOld = null;
                            break;
                        case EnumAccessManager.SetLicenseKeyOld:
                            RRU4DotNetEventHandler.AccessManagerSetLicenseKeyOld = null;
                            break;
                        case EnumAccessManager.GetVersion:
                            RRU4DotNetEventHandler.AccessManagerGetVersion = null;
                            break;
                        case EnumAccessManager.GetLogByDateTime:
                            RRU4DotNetEventHandler.AccessManagerGetLogByDateTime = null;
                            break;
                        case EnumAccessManager.DeleteLogByDateTime:
                            RRU4DotNetEventHandler.AccessManagerDeleteLogByDateTime = null;
                            break;
                        case EnumAccessManager.GetLogEnabled:
                            RRU4DotNetEventHandler.AccessManagerGetLogEnabled = null;
                            break;
                        case EnumAccessManager.SetLogEnabled:
                            RRU4DotNetEventHandler.AccessManagerSetLogEnabled = null;
                            break;
                        case EnumAccessManager.GetLogDelay:
                            RRU4DotNetEventHandler.AccessManagerGetLogDelay = null;
                            break;
                        case EnumAccessManager.SetLogDelay:
                            RRU4DotNetEventHandler.AccessManagerSetLogDelay = null;
                            break;
                        case EnumAccessManager.GetLogDelayMode:
                            RRU4DotNetEventHandler.AccessManagerGetLogDelayMode = null;
                            break;
                        case EnumAccessManager.SetLogDelayMode:
                            RRU4DotNetEventHandler.AccessManagerSetLogDelayMode = null;
                            break;
                        case EnumAccessManager.GetHeartbeat:
                            RRU4DotNetEventHandler.AccessManagerGetHeartbeat = null;
                            break;
                        case EnumAccessManager.SetHeartbeat:
                            RRU4DotNetEventHandler.AccessManagerSetHeartbeat = null;
                            break;
                        case EnumAccessManager.GetHardwareKey:
                            RRU4DotNetEventHandler.AccessManagerGetHardwareKey = null;
                            break;
                        case EnumAccessManager.GetLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerGetLicenseKey = null;
                            break;
                        case EnumAccessManager.SetLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerSetLicenseKey = null;
                            break;
                        case EnumAccessManager.ReleaseLicenseKey:
                            RRU4DotNetEventHandler.AccessManagerReleaseLicenseKey = null;
                            break;
                    }
                    // The local semaphore is disposed only after its callback slot has been
                    // cleared.
                    semaphoreSlim.Dispose();
                }
                finally
                {
                    // The release is in finally so an exception inside the exchange cannot leave
                    // the lock taken. A lock left taken would make all later access-manager calls
                    // report Timeout.
                    _accessManagerSemaphoreSlim.Release();
                }
            }
            else
            {
                // The lock wait timed out: no callback is installed and nothing is sent.
                result.Timeout = true;
            }
            // ResultFlag and ResultData are meaningful only when ReaderErrorCode is NoError and
            // Timeout was not set.
            return result;
        }

        /// <summary>
        /// Performs the same exchange as AccessManagerTask for the TorvozoEthernet client. It uses
        /// the same two-byte framing, payload rules and timeout handling, but its own lock and its
        /// own set of static callback slots. Because locks and slots differ, a call here can
        /// overlap an access-manager call.
        /// </summary>
        public static async Task<AppResultClass> TorvozoEthernetTask(EnumTorvozoEthernet command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            AppResultClass result = new AppResultClass();
            // As in AccessManagerTask, -1 is replaced by _timeout before any wait.
            if (timeout == -1)
            {
                timeout = _timeout;
            }
            // This lock serializes TorvozoEthernet calls so that two calls never share a static
            // callback slot.
            bool isLocked = await _torvozoEthernetSemaphoreSlim.WaitAsync(timeout);
            if (isLocked)
            {
                try
                {
                    // The semaphore starts at count 0; only the callback installed below releases
                    // it.
                    SemaphoreSlim semaphoreSlim = new SemaphoreSlim(0);
                    // Framing works the same as for the access manager: for example, a command
                    // value of 0x0203 gives the bytes 0x03, 0x02.
                    byte[] torvozoEthernetData = new byte[] { (byte)command, (byte)((ushort)command >> 8) };
                    if (data != null && dataLength == -1)
                    {
                        dataLength = data.Length;
                    }
                    // For example, 4 bytes of data with dataLength -1 give a 6-byte frame; a
                    // dataLength of 0, or one above data.Length, sends only the two command bytes.
                    if (data != null && dataLength > 0 && dataLength <= data.Length)
                    {
                        Array.Resize(ref torvozoEthernetData, torvozoEthernetData.Length + dataLength);
                        Array.Copy(data, 0, torvozoEthernetData, 2, dataLength);
                    }
                    // Callbacks are installed before the send so an early reply is not lost. A
                    // command without a case here is sent, but the wait below can only end in
                    // Timeout.
                    switch (command)
                    {
                        case EnumTorvozoEthernet.GetVersion:
                            RRU4DotNetEventHandler.TorvozoEthernetGetVersion = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.GetConfig:
                            RRU4DotNetEventHandler.TorvozoEthernetGetConfig = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.SetConfig:
                            RRU4DotNetEventHandler.TorvozoEthernetSetConfig = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.GetHardwareKey:
                            RRU4DotNetEventHandler.TorvozoEthernetGetHardwareKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.GetLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetGetLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.SetLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetSetLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                        case EnumTorvozoEthernet.ReleaseLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetReleaseLicenseKey = (CRRU4 _, tResultFlag resultFlag, byte[] resultData) =>
                            {
                                result.ResultFlag = resultFlag;
                                result.ResultData = CopyArray(resultData);
                                semaphoreSlim.Release();
                            };
                            break;
                    }
                    // The same reader channel is used, tagged with the TorvozoEthernet client id
                    // instead of AccessManager.
                    result.ReaderErrorCode = await Task.Run(() => _reader.KBRPTInterProcComm((ushort)EnumIPCClients.TorvozoEthernet, torvozoEthernetData));
                    if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                    {
                        // A false result means the reply callback did not run within timeout after
                        // a NoError send.
                        if (!await semaphoreSlim.WaitAsync(timeout))
                        {
                            result.Timeout = true;
                        }
                    }
                    // The slot is cleared even after a timeout, so the handler stops pointing at
                    // this call's result and semaphore. Each case here must match a case in the
                    // install switch above.
                    switch (command)
                    {
                        case EnumTorvozoEthernet.GetVersion:
                            RRU4DotNetEventHandler.TorvozoEthernetGetVersion = null;
                            break;
                        case EnumTorvozoEthernet.GetConfig:
                            RRU4DotNetEventHandler.TorvozoEthernetGetConfig = null;
                            break;
                        case EnumTorvozoEthernet.SetConfig:
                            RRU4DotNetEventHandler.TorvozoEthernetSetConfig = null;
                            break;
                        case EnumTorvozoEthernet.GetHardwareKey:
                            RRU4DotNetEventHandler.TorvozoEthernetGetHardwareKey = null;
                            break;
                        case EnumTorvozoEthernet.GetLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetGetLicenseKey = null;
                            break;
                        case EnumTorvozoEthernet.SetLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetSetLicenseKey = null;
                            break;
                        case EnumTorvozoEthernet.ReleaseLicenseKey:
                            RRU4DotNetEventHandler.TorvozoEthernetReleaseLicenseKey = null;
                            break;
                    }
                    // The semaphore is disposed only after its slot has been cleared.
                    semaphoreSlim.Dispose();
                }
                finally
                {
                    // The release is in finally so later TorvozoEthernet calls are not blocked
                    // after an exception.
                    _torvozoEthernetSemaphoreSlim.Release();
                }
            }
            else
            {
                // The lock was not obtained in time; nothing is sent and ReaderErrorCode is not
                // set by this method.
                result.Timeout = true;
            }
            // As with the other methods, Timeout covers both the lock wait and the reply wait.
            return result;
        }
    }
}
