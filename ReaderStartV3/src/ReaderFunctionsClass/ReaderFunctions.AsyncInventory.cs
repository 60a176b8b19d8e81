/*
 * Wraps each asynchronous reader command in a task that returns a ResultClass holding the reader
 * error code, a timeout flag and the reply data. Every method follows the same sequence: wait up
 * to a timeout for that command's own lock, reset the command's reply event, issue the command on
 * a thread-pool thread, and on success wait for the event handler to signal the reply before
 * copying its shared static data. The lock keeps two calls of the same command from resetting or
 * reading each other's event and data. A false Timeout with an unset ResultData means the reader
 * itself returned an error code.
 */
using System;
using System.CodeDom;
using System.IO.Ports;
using System.Threading;
using System.ComponentModel.Design.Serialization;
using System.Threading.Tasks;
// nlog
using NLog;
// rr4api
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System.Windows;
using System.Xml.Serialization;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {

        /// <summary>
        /// Starts an EPC inventory and returns the reply that RRU4DotNetEventHandler stores in
        /// DataASyncGetEPCsSync once it signals EventASyncGetEPCsSync.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncGetEPCsSync>> ASyncGetEPCsTask()
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructASyncGetEPCsSync> result = new ResultClass<RRU4DotNetEventHandler.StructASyncGetEPCsSync>();

            // A false result means another call still held the lock after _timeout; the method
            // then returns at once with Timeout set and no reader call made.
            if (await _aSyncGetEPCsSyncLock.WaitAsync(_timeout))
            {
                try
                {
                // Clearing the event before sending the command ensures a signal left over from an
                // earlier call is not taken as the reply to this one.
                RRU4DotNetEventHandler.EventASyncGetEPCsSync.Reset();

                // The reader call is synchronous, so Task.Run keeps it off the caller's thread;
                // its return code only says whether the command was accepted, not that the reply
                // has arrived.
                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncGetEPCs());

                // On any other code, ResultData stays at its default and Timeout stays false, so
                // callers must check ReaderErrorCode first.
                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    // The reply wait gets its own full _timeout, so one call can take up to about
                    // twice _timeout plus the reader call itself.
                    if (await RRU4DotNetEventHandler.EventASyncGetEPCsSync.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataASyncGetEPCsSync;
                    }
                    else
                    {
                        // The command was accepted but no reply was signalled in time; ResultData
                        // is left unset rather than read from possibly stale shared data.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                    // Releasing in finally keeps an exception from the reader call or either wait
                    // from leaving this command locked for all later callers.
                    _aSyncGetEPCsSyncLock.Release();
                }
            }
            else
            {
                // This is the same flag as a reply timeout, so callers cannot tell a busy lock
                // from a silent reader.
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same sequence as ASyncGetEPCsTask, but for raw EPCs, using _aSyncGetRawEPCsSyncLock,
        /// EventASyncGetRawEPCsSync and DataASyncGetRawEPCsSync.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncGetRawEPCsSync>> ASyncGetRawEPCsTask()
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructASyncGetRawEPCsSync> result = new ResultClass<RRU4DotNetEventHandler.StructASyncGetRawEPCsSync>();

            if (await _aSyncGetRawEPCsSyncLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventASyncGetRawEPCsSync.Reset();

                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncGetRawEPCs());

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventASyncGetRawEPCsSync.WaitAsync(_timeout))
                    {
                        // The data is read from a shared static field, so it is valid only while
                        // this lock is held, which is why the copy happens inside the try.
                        result.ResultData = RRU4DotNetEventHandler.DataASyncGetRawEPCsSync;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _aSyncGetRawEPCsSyncLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same sequence for the tag rate request, with _aSyncGetTagRateLock guarding
        /// EventASyncGetTagRate and DataASyncGetTagRate.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncGetTagRate>> ASyncGetTagRateTask()
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructASyncGetTagRate> result = new ResultClass<RRU4DotNetEventHandler.StructASyncGetTagRate>();

            if (await _aSyncGetTagRateLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventASyncGetTagRate.Reset();

                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncGetTagRate());

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventASyncGetTagRate.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataASyncGetTagRate;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _aSyncGetTagRateLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same sequence for the stop command; it waits on _aSyncStopCommandLock rather than on any
        /// of the inventory locks above.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructASyncStopCommand>> ASyncStopCommandTask()
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructASyncStopCommand> result = new ResultClass<RRU4DotNetEventHandler.StructASyncStopCommand>();

            if (await _aSyncStopCommandLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventASyncStopCommand.Reset();

                result.ReaderErrorCode = await Task.Run(() => _reader.ASyncStopCommand());

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventASyncStopCommand.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataASyncStopCommand;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _aSyncStopCommandLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }

        /// <summary>
        /// Same sequence for clearing the reader's error status, guarded by _clearErrorStatusLock.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructClearErrorStatus>> ClearErrorStatusTask()
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructClearErrorStatus> result = new ResultClass<RRU4DotNetEventHandler.StructClearErrorStatus>();

            if (await _clearErrorStatusLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventClearErrorStatus.Reset();

                result.ReaderErrorCode = await Task.Run(() => _reader.ClearErrorStatus());

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventClearErrorStatus.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataClearErrorStatus;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _clearErrorStatusLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }

        /// <summary>
        /// Same sequence for flashing firmware, except that the timeout is a parameter instead of
        /// _timeout.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructFirmwareUpdateFlash>> FirmwareUpdateFlashTask(int flashTimeout = -1)
        {
            // use clever lock function that may have a timeout.
            // example: https://stackoverflow.com/questions/31138179/asynchronous-locking

            ResultClass<RRU4DotNetEventHandler.StructFirmwareUpdateFlash> result = new ResultClass<RRU4DotNetEventHandler.StructFirmwareUpdateFlash>();

            // -1 is the default meaning no value was given, so the call falls back to
            // _flashTimeout; any other value, including 0, is used as given.
            if (flashTimeout == -1)
            {
                flashTimeout = _flashTimeout;
            }

            if (await _firmwareUpdateFlashLock.WaitAsync(flashTimeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventFirmwareUpdateFlash.Reset();

                result.ReaderErrorCode = await Task.Run(() => _reader.FirmwareUpdateFlash());

                if (result.ReaderErrorCode == tReaderErrorCode.RRU_ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventFirmwareUpdateFlash.WaitAsync(flashTimeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataFirmwareUpdateFlash;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _firmwareUpdateFlashLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            // The result always comes back even on failure; a lock timeout, reply timeout and
            // reader error are told apart only by Timeout, ReaderErrorCode and ResultData.
            return result;

        }

    }

}
