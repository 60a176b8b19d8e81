/*
 * Queries the reader device for identification and status values and turns each asynchronous reply
 * into one awaitable result. Every method follows the same sequence. It acquires its own lock
 * within _timeout, passes its event to Reset, and sends the command on a thread-pool thread. Only
 * if the reader accepts the command does it wait up to _timeout for the event handler's signal and
 * then copy the handler's stored data. The reply data lives in shared static fields of the event
 * handler class, so the per-query lock keeps two callers of the same query from waiting on one
 * event and one field.
 */
using System;
using System.Threading.Tasks;
using RRU4DotNet;
using NLog;
using RRU4DotNetEventHandlerClass;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// The result's ReaderErrorCode comes from the reader call. ResultData is set only when the
        /// reply event arrives in time. Timeout is true when either the lock wait or the reply wait
        /// runs out. A rejected command leaves ResultData at its default and Timeout false, so
        /// callers must check ReaderErrorCode before using the data.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetDeviceSerialNumber>>
            GetDeviceSerialNumber()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetDeviceSerialNumber>();

            // The same _timeout bounds both this lock wait and the later reply wait, so one call
            // can take up to twice _timeout plus the time of the reader call itself.
            if (await _getDeviceSerialNumberLock.WaitAsync(_timeout))
            {
                try
                {
                // The event goes to Reset before the command is sent. Done after the call, it
                // could race with a reply that the event handler signals quickly.
                Reset(RRU4DotNetEventHandler.EventGetDeviceSerialNumber);

                // Task.Run keeps a blocking driver call off the caller's thread while the method
                // awaits it.
                result.ReaderErrorCode = await Task.Run(() => _reader.GetDeviceSerialNumber());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    // Only an accepted command is waited on. Otherwise no reply is expected, and
                    // the method returns with just the error code.
                    if (await RRU4DotNetEventHandler.EventGetDeviceSerialNumber.WaitAsync(_timeout))
                    {
                        // The field is read only after the event is signaled. It is shared across
                        // calls, so reading it earlier could return data from a previous query.
                        result.ResultData = RRU4DotNetEventHandler.DataGetDeviceSerialNumber;
                    }
                    else
                    {
                        // The lock was held but no reply came within _timeout, so ReaderErrorCode
                        // stays ERROR_NOERROR while Timeout is true.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                // Release sits in finally so an exception from the reader call or the waits does
                // not leave the lock held and block every later call of this query.
                _getDeviceSerialNumberLock.Release();
                }
            }
            else
            {
                // The lock was not acquired, so no command is sent and ReaderErrorCode keeps its
                // default value.
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same sequence as GetDeviceSerialNumber, but guarded by its own lock, so it never waits
        /// on the other queries' locks.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetDeviceTypeNumber>>
            GetDeviceTypeNumberTask()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetDeviceTypeNumber>();

            if (await _getDeviceTypeNumberLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetDeviceTypeNumber);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetDeviceTypeNumber());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    if (await RRU4DotNetEventHandler.EventGetDeviceTypeNumber.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetDeviceTypeNumber;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _getDeviceTypeNumberLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same flow as the queries above. The reply data comes from DataGetErrorStatus once
        /// EventGetErrorStatus is signaled.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetErrorStatus>>
            GetErrorStatusTask()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetErrorStatus>();
            if (await _getErrorStatusLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetErrorStatus);
                result.ReaderErrorCode = await Task.Run(() => _reader.GetErrorStatus());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    if (await RRU4DotNetEventHandler.EventGetErrorStatus.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetErrorStatus;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _getErrorStatusLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same flow again. A timeout here, as elsewhere, can mean either a busy lock or a missing
        /// reply, and ReaderErrorCode tells them apart only through its default value.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetExtendedResultFlag>>
            GetExtendedResultFlagTask()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetExtendedResultFlag>();

            if (await _getExtendedResultFlagLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetExtendedResultFlag);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetExtendedResultFlag());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    if (await RRU4DotNetEventHandler.EventGetExtendedResultFlag.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetExtendedResultFlag;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _getExtendedResultFlagLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same lock, reset, send and wait sequence, using the hardware-version event and data
        /// field.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetHwVersion>>
            GetHwVersion()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetHwVersion>();

            if (await _getHwVersionLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetHwVersion);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetHwVersion());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    if (await RRU4DotNetEventHandler.EventGetHwVersion.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetHwVersion;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _getHwVersionLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same sequence for the initial Q value, with its own lock, event and shared data field.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetInitialQ>>
            GetInitialQTask()
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetInitialQ>();
            if (await _getInitialQLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetInitialQ);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetInitialQ());
                if (result.ReaderErrorCode == tReaderErrorCode.ERROR_NOERROR)
                {
                    if (await RRU4DotNetEventHandler.EventGetInitialQ.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetInitialQ;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _getInitialQLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
    }
}
