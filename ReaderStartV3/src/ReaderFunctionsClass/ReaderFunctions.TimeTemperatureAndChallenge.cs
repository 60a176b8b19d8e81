/*
 * Wraps five reader queries as awaitable calls that each return a ResultClass: temperature, time,
 * uptime in milliseconds, uptime in seconds and an HSM challenge. Each method takes its own
 * semaphore, resets the matching event on RRU4DotNetEventHandler, runs the blocking _reader call
 * on the thread pool, and only when that call reports SUCCESS waits for the event before reading
 * the handler's static data field. The same _timeout bounds both the semaphore wait and the event
 * wait, so one call can wait up to about twice that long. Timeout is set when either wait fails.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Security.Authentication;
using System.Runtime.Remoting;

using System.Security.Cryptography.X509Certificates;

using RRU4DotNet;
using NLog;

using RRU4DotNetEventHandlerClass;
using System.Threading;
using System.Windows;


namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Result starts with default fields, so a caller must check ReaderErrorCode as well as
        /// Timeout: a non-SUCCESS code leaves ResultData unset and Timeout false.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetTemperature>> GetTemperatureTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetTemperature> Result = new();

            // The per-function semaphore keeps two concurrent callers from sharing one event and
            // one data field; if it is not taken within _timeout, the reader is never called and
            // only Timeout is set.
            if (await _getTemperatureLock.WaitAsync(_timeout))
            {
                // Reset is called before the reader request is issued; calling it after the
                // request could clear a reply that had already arrived, leaving the wait below to
                // time out.
                Reset(RRU4DotNetEventHandler.EventGetTemperature);
                try
                {

                // Task.Run keeps the synchronous reader call off the calling thread; the reading
                // itself is not returned here but read from the handler's field once the event is
                // signalled.
                Result.ReaderErrorCode  = await Task.Run(_reader.GetTemperature);

                if (Result.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    // The handler's field is read only after the event is signalled within
                    // _timeout, so a late reply leaves ResultData default.
                    if (await RRU4DotNetEventHandler.EventGetTemperature.WaitAsync(_timeout))
                        Result.ResultData   = RRU4DotNetEventHandler.DataGetTemperature;
                    else
                        Result.Timeout      = true;
                }
            
                }
                finally
                {
                // The release runs even if the reader call or the wait throws, so this
                // function's semaphore is not left held for later callers.
                _getTemperatureLock.Release();
                }
            }
            else
                Result.Timeout        = true;
            // Example: the lock is taken, the reader returns SUCCESS and the event is not
            // signalled in time, giving ReaderErrorCode SUCCESS, Timeout true and ResultData
            // default.
            return Result;
        }


        /// <summary>
        /// Same sequence as GetTemperatureTask for the reader's time, except that Reset sits inside
        /// the try, so the semaphore is released even if Reset throws.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetTime>> GetTimeTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetTime> Result = new();

            if (await _getTimeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetTime);

                Result.ReaderErrorCode  = await Task.Run(_reader.GetTime);

                if (Result.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    if (await RRU4DotNetEventHandler.EventGetTime.WaitAsync(_timeout))
                        Result.ResultData   = RRU4DotNetEventHandler.DataGetTime;
                    else
                        Result.Timeout      = true;
                }
            
                }
                finally
                {
                _getTimeLock.Release();
                }
            }
            else
                Result.Timeout        = true;
            return Result;
        }


        /// <summary>
        /// Same lock, reset, call and wait sequence for uptime in milliseconds, with its own
        /// semaphore and event so it does not block the other getters.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetUptimeInMilliseconds>> GetUptimeInMillisecondsTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetUptimeInMilliseconds> Result = new();

            if (await _getUptimeInMillisecondsLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetUptimeInMilliseconds);

                Result.ReaderErrorCode  = await Task.Run(_reader.GetUptimeInMilliseconds);

                if (Result.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    if (await RRU4DotNetEventHandler.EventGetUptimeInMilliseconds.WaitAsync(_timeout))
                        Result.ResultData   = RRU4DotNetEventHandler.DataGetUptimeInMilliseconds;
                    else
                        Result.Timeout      = true;
                }
            
                }
                finally
                {
                _getUptimeInMillisecondsLock.Release();
                }
            }
            else
                Result.Timeout        = true;
            return Result;
        }


        /// <summary>
        /// Uptime in seconds uses a semaphore and event separate from the millisecond getter, so
        /// the two queries can be in flight at once.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetUptimeInSeconds>> GetUptimeInSecondsTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetUptimeInSeconds> Result = new();

            if (await _getUptimeInSecondsLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetUptimeInSeconds);

                Result.ReaderErrorCode  = await Task.Run(_reader.GetUptimeInSeconds);

                if (Result.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    if (await RRU4DotNetEventHandler.EventGetUptimeInSeconds.WaitAsync(_timeout))
                        Result.ResultData   = RRU4DotNetEventHandler.DataGetUptimeInSeconds;
                    else
                        Result.Timeout      = true;
                }
            
                }
                finally
                {
                _getUptimeInSecondsLock.Release();
                }
            }
            else
                Result.Timeout        = true;
            return Result;
        }


        /// <summary>
        /// Follows the same lock, reset, call and wait sequence under _hsmGetChallengeLock; only
        /// the step that builds ResultData differs.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMGetChallenge>> HSMGetChallengeTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMGetChallenge> Result = new();

            if (await _hsmGetChallengeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMGetChallenge);

                Result.ReaderErrorCode  = await Task.Run(_reader.HSMGetChallenge);

                if (Result.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    if (await RRU4DotNetEventHandler.EventHSMGetChallenge.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructHSMGetChallenge resultData                     = RRU4DotNetEventHandler.DataHSMGetChallenge;
                                                                    // This is the only getter that replaces a field
                                                                    // after reading the handler data: the result's
                                                                    // Challenge is set from CopyArray instead of being
                                                                    // taken straight from the handler's shared
                                                                    // DataHSMGetChallenge.
                                                                    resultData.Challenge    = CopyArray(RRU4DotNetEventHandler.DataHSMGetChallenge.Challenge);
                        Result.ResultData                                                                       = resultData;
                    }
                    else
                        Result.Timeout      = true;
                }
            
                }
                finally
                {
                _hsmGetChallengeLock.Release();
                }
            }
            else
                Result.Timeout        = true;
            return Result;
        }


    }
}
