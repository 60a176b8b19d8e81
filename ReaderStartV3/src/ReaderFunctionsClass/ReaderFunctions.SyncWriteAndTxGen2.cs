/*
 * Wraps reader commands that report in two steps: a return code from the blocking _reader call,
 * then an answer delivered later through a matching event and data field on
 * RRU4DotNetEventHandler. Every method takes its operation's own lock within _timeout, resets that
 * operation's event, runs the reader call on the thread pool and, only on ReaderOKErr, waits up to
 * _timeout for the event before copying the matching data field. The outcome is returned in a
 * ResultClass as reader code, answer data or the Timeout flag. The event and data field are static
 * and shared, so the per-operation lock keeps two calls of one operation from consuming each
 * other's answer.
 */
using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System.Threading;
using ReaderFunctionsClass;
using System;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Sends a read to the tag matching epc, passing password, memoryBank, pointer and
        /// wordCount to the reader unchanged; no argument is checked here.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncReadVarSpecific>> SyncReadVarSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            // A fresh result per call; ResultData and Timeout are assigned only on the paths
            // below, so a rejected command comes back without data and with Timeout not set.
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncReadVarSpecific>();
            // The same _timeout bounds this lock wait and the later event wait, so with a _timeout
            // of 2 seconds a caller can wait about 4 seconds plus the reader call itself. Each
            // operation has its own lock, so these wrappers do not stop, say, a read and a write
            // from overlapping.
            if (await _syncReadVarSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset before the command goes out; done after the reader call, it
                // could clear a signal for an answer that had already arrived.
                Reset(RRU4DotNetEventHandler.EventSyncReadVarSpecific);
                // The reader call is synchronous, so it runs on the thread pool to keep the
                // awaiting caller's thread free until the reader returns its code.
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadVarSpecific(epc, password, memoryBank, pointer, wordCount); });
                // Any other code means the reader refused the command, so no answer is awaited and
                // the call returns at once instead of sitting out the full _timeout.
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    // The answer comes separately through the event handler; the wait yields false
                    // if it has not arrived within _timeout.
                    if (await RRU4DotNetEventHandler.EventSyncReadVarSpecific.WaitAsync(_timeout))
                    {
                        // Read from the handler's static field right after the signal; holding the
                        // lock here keeps another call of this operation from resetting the event
                        // and issuing a new command in between.
                        result.ResultData = RRU4DotNetEventHandler.DataSyncReadVarSpecific;
                    }
                    else
                    {
                        // Accepted but unanswered: ReaderErrorCode is ReaderOKErr and Timeout is
                        // true, which tells this case apart from a refused command.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                    // The lock is released on the reject, answer and timeout paths, and also when
                    // the reader call or the event wait throws.
                    _syncReadVarSpecificLock.Release();
                }
            }
            else
            {
                // The lock was not obtained, so the reader was never called; ReaderErrorCode is
                // not assigned on this path and keeps whatever ResultClass starts with, so callers
                // should check Timeout first.
                result.Timeout = true;
            }
            // Refused or unanswered commands come back as a result, while exceptions from the
            // reader call or the event wait are not caught and reach the caller instead.
            return result;
        }
        /// <summary>
        /// Same sequence as the read above, writing data to memoryBank at pointer on the tag
        /// matching epc; the data array reference is captured by the lambda and handed to the
        /// reader.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific>> SyncWriteDataSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, ushort[] data)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific>();
            // _syncWriteDataSpecificLock serializes only this write; its event and data field are
            // not touched by the other wrappers shown here.
            if (await _syncWriteDataSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteDataSpecific);
                // The returned code only tells whether the reader accepted the write; the answer
                // data, if any, arrives through EventSyncWriteDataSpecific.
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncWriteDataSpecific(epc, password, memoryBank, pointer, data); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncWriteDataSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteDataSpecific;
                    }
                    else
                    {
                        // The write was accepted but no answer arrived within _timeout, so the
                        // caller cannot tell from this result whether the tag was changed.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                // Released in finally; a lock left held would make every later call of this write
                // fail its lock wait and report Timeout.
                _syncWriteDataSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Unlike the specific variant below, no epc is passed: the reader receives only password,
        /// memoryBank, pointer and data.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncReadAfterWriteAny>> SyncReadAfterWriteAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, ushort[] data)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncReadAfterWriteAny>();
            if (await _syncReadAfterWriteAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncReadAfterWriteAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadAfterWriteAny(password, memoryBank, pointer, data); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    // Waits on the Any variant's own event, so an answer for
                    // SyncReadAfterWriteSpecificTask cannot complete this call.
                    if (await RRU4DotNetEventHandler.EventSyncReadAfterWriteAny.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncReadAfterWriteAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncReadAfterWriteAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Same arguments as SyncReadAfterWriteAnyTask plus epc; its own lock, event and data field
        /// keep the two methods independent of each other.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncReadAfterWriteSpecific>> SyncReadAfterWriteSpecificTask(CEPC epc, uint password, tTagMemoryBank memoryBank, uint pointer, ushort[] data)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncReadAfterWriteSpecific>();
            if (await _syncReadAfterWriteSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncReadAfterWriteSpecific);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadAfterWriteSpecific(epc, password, memoryBank, pointer, data); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncReadAfterWriteSpecific.WaitAsync(_timeout))
                    {
                        // The data read here comes from DataSyncReadAfterWriteSpecific only; the
                        // Any variant's field is never consulted.
                        result.ResultData = RRU4DotNetEventHandler.DataSyncReadAfterWriteSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncReadAfterWriteSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Takes only epc and password; no memory bank, pointer or data reach the reader from this
        /// wrapper.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCToSingleTag>> SyncWriteEPCToSingleTagTask(CEPC epc, uint password)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCToSingleTag>();
            if (await _syncWriteEPCToSingleTagLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteEPCToSingleTag);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncWriteEPCToSingleTag(epc, password); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncWriteEPCToSingleTag.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteEPCToSingleTag;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncWriteEPCToSingleTagLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Both epc and newEPC have the type CEPC, so the argument order at the reader call must
        /// stay epc, password, newEPC; swapping them would still compile.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCSpecific>> SyncWriteEPCSpecificTask(CEPC epc, uint password, CEPC newEPC)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCSpecific>();
            if (await _syncWriteEPCSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteEPCSpecific);
                // The lambda captures newEPC by reference, so the reader receives the object the
                // caller passed.
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncWriteEPCSpecific(epc, password, newEPC); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncWriteEPCSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteEPCSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncWriteEPCSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Addresses the target by handle rather than epc and writes the data array to memoryBank
        /// at pointer.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandBlockWrite>> TxGen2CommandBlockWriteTask(ushort handle, tTagMemoryBank memoryBank, uint pointer, ushort[] data)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandBlockWrite>();
            if (await _txGen2CommandBlockWriteLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventTxGen2CommandBlockWrite);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.TxGen2CommandBlockWrite(handle, memoryBank, pointer, data); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    // As elsewhere, the event is awaited only after a ReaderOKErr return, so a
                    // refused block write returns without any wait.
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandBlockWrite.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataTxGen2CommandBlockWrite;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _txGen2CommandBlockWriteLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Single-word counterpart of the block write: data is one ushort, not an array.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandWrite>> TxGen2CommandWriteTask(ushort handle, tTagMemoryBank memoryBank, uint pointer, ushort data)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandWrite>();
            if (await _txGen2CommandWriteLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventTxGen2CommandWrite);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.TxGen2CommandWrite(handle, memoryBank, pointer, data); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandWrite.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataTxGen2CommandWrite;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _txGen2CommandWriteLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Takes only handle, which is passed to the reader unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandReqRN>> TxGen2CommandReqRNTask(ushort handle)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandReqRN>();
            if (await _txGen2CommandReqRNLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventTxGen2CommandReqRN);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.TxGen2CommandReqRN(handle); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandReqRN.WaitAsync(_timeout))
                    {
                        // The returned data is whatever DataTxGen2CommandReqRN holds once the
                        // event is seen; this wrapper does not inspect it.
                        result.ResultData = RRU4DotNetEventHandler.DataTxGen2CommandReqRN;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _txGen2CommandReqRNLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// The bank parameter is named tagMemoryBank here but reaches the reader in the same
        /// position as memoryBank does in the other reads.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandRead>> TxGen2CommandReadTask(ushort handle, tTagMemoryBank tagMemoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandRead>();
            if (await _txGen2CommandReadLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventTxGen2CommandRead);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.TxGen2CommandRead(handle, tagMemoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandRead.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataTxGen2CommandRead;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _txGen2CommandReadLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Passes password, memoryBank, pointer and wordCount; no epc is given, so no particular
        /// tag is named by this wrapper.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncReadDataUntilEndOfBankAny>> SyncReadDataUntilEndOfBankAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncReadDataUntilEndOfBankAny>();
            if (await _syncReadDataUntilEndOfBankAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncReadDataUntilEndOfBankAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadDataUntilEndOfBankAny(password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    // One event wait covers the whole answer, so however much the reader returns,
                    // it must arrive within a single _timeout.
                    if (await RRU4DotNetEventHandler.EventSyncReadDataUntilEndOfBankAny.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncReadDataUntilEndOfBankAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncReadDataUntilEndOfBankAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// The whole multiReadDataCall array goes out in one reader call and is answered by one
        /// event, so the batch shares a single _timeout for its answer.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncMultiReadDataAny>> SyncMultiReadDataAnyTask(uint password, tMultiReadDataCall[] multiReadDataCall)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncMultiReadDataAny>();
            if (await _syncMultiReadDataAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncMultiReadDataAny);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncMultiReadDataAny(password, multiReadDataCall); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncMultiReadDataAny.WaitAsync(_timeout))
                    {
                        // A single data value is returned for the whole batch; splitting it into
                        // per-entry results is left to the caller.
                        result.ResultData = RRU4DotNetEventHandler.DataSyncMultiReadDataAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncMultiReadDataAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// messageLength and message are passed separately, and nothing here compares messageLength
        /// with message.Length; the reader receives both as given.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncReadAndAuthenticateAny>> SyncReadAndAuthenticateAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount, byte csi, ushort messageLength, byte[] message)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncReadAndAuthenticateAny>();
            if (await _syncReadAndAuthenticateAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncReadAndAuthenticateAny);
                // All seven arguments are captured by the lambda and forwarded in the same order
                // as the parameters.
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SyncReadAndAuthenticateAny(password, memoryBank, pointer, wordCount, csi, messageLength, message); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSyncReadAndAuthenticateAny.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncReadAndAuthenticateAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncReadAndAuthenticateAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// Even this setting is confirmed through EventSetLEDMode rather than by the return code
        /// alone, so an accepted call still waits up to _timeout for the answer.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetLEDMode>> SetLEDModeTask(tLEDMode ledMode)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetLEDMode>();
            if (await _setLEDModeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetLEDMode);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.SetLEDMode(ledMode); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventSetLEDMode.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetLEDMode;
                    }
                    else
                    {
                        // The reader accepted ledMode but no answer came within _timeout; this
                        // wrapper does not check whether the mode took effect.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _setLEDModeLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// The reader method is ASyncReadDataUntilEndOfBankAny, yet this wrapper handles it like
        /// the others: it awaits EventASyncReadDataUntilEndOfBankAnySync and returns a single
        /// answer per call.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncReadDataUntilEndOfBankAnySync>> ASyncReadDataUntilEndOfBankAnyTask(uint password, tTagMemoryBank memoryBank, uint pointer, byte wordCount)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructASyncReadDataUntilEndOfBankAnySync>();
            if (await _aSyncReadDataUntilEndOfBankAnySyncLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventASyncReadDataUntilEndOfBankAnySync);
                result.ReaderErrorCode = await Task.Run(() => { return _reader.ASyncReadDataUntilEndOfBankAny(password, memoryBank, pointer, wordCount); });
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderOKErr)
                {
                    if (await RRU4DotNetEventHandler.EventASyncReadDataUntilEndOfBankAnySync.WaitAsync(_timeout))
                    {
                        // Only the value held in the data field when the event is observed is
                        // returned; anything the handler stores afterwards is not seen by this
                        // call.
                        result.ResultData = RRU4DotNetEventHandler.DataASyncReadDataUntilEndOfBankAnySync;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _aSyncReadDataUntilEndOfBankAnySyncLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            // Like every method here, returns one result on each non-throwing path: refused,
            // answered, answer timeout, or lock timeout.
            return result;
        }
    }
}
