/*
 * Runs five reader commands (software version query, receive power, transmit power, VSWR
 * measurement and saving the active parameter set) as awaitable operations that return a
 * ResultClass. Each method follows the same sequence: take that operation's own lock with a
 * timeout, reset its handler event, run the blocking reader call on the thread pool, then wait for
 * the event and copy the handler's shared data field into the result. Each operation has its own
 * lock, so calls of the same operation are serialized while different operations may overlap.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using RRU4DotNet;

using RRU4DotNetEventHandlerClass;

namespace ReaderFunctionsClass
{
	public static partial class ReaderFunctions
	{
		internal static async Task<ResultClass<RRU4DotNetEventHandler.StructKRAIGetSwVersion>> KRAIGetSwVersionTask()
		{
            ResultClass<RRU4DotNetEventHandler.StructKRAIGetSwVersion> resultObject = new ResultClass<RRU4DotNetEventHandler.StructKRAIGetSwVersion>();

            // Waiting for the lock is bounded by _timeout. If the lock is not obtained in time,
            // the reader is never called and the caller gets Timeout set with no error code or
            // data.
            bool acquiredLock = await _kraiGetSwVersionLock.WaitAsync(_timeout);

            if (acquiredLock)
            {
                try
                {
                // The event is cleared before the command is sent, so a signal left from an
                // earlier call cannot satisfy the wait below and return stale data.
                Reset(RRU4DotNetEventHandler.EventKRAIGetSwVersion);

                // Task.Run keeps the synchronous reader call off the caller's thread. If it
                // throws, the exception propagates after the finally block releases the lock.
                resultObject.ReaderErrorCode = await Task.Run(_reader.KRAIGetSwVersion);

                // On any error code other than E_NO_ERROR, the method skips the wait and returns
                // at once. Timeout stays false and ResultData keeps its default, so callers must
                // check ReaderErrorCode first.
                if (resultObject.ReaderErrorCode == tReaderErrorCode.E_NO_ERROR)
                {
                    // This second wait also uses _timeout, so the worst case is about two timeouts
                    // plus the reader call. For example, with _timeout at 2 seconds, a caller
                    // could wait roughly 4 seconds plus the call time.
                    if (await RRU4DotNetEventHandler.EventKRAIGetSwVersion.WaitAsync(_timeout))
                    {
                        // The data is read from a static field on the handler, and the lock is
                        // still held at this point. That keeps another call of the same operation
                        // from resetting or overwriting it before it is copied.
                        resultObject.ResultData = RRU4DotNetEventHandler.DataKRAIGetSwVersion;
                    }
                    else
                    {
                        // A Timeout here comes with ReaderErrorCode E_NO_ERROR, which tells this
                        // case apart from failing to get the lock.
                        resultObject.Timeout = true;
                    }
                }

                }
                finally
                {
                // Releasing in finally frees the lock even when the reader call throws. Without
                // it, every later call of this operation would time out at the lock.
                _kraiGetSwVersionLock.Release();
                }
            }
            else
            {
                resultObject.Timeout = true;
            }
            return resultObject;
		}

        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructMeasureRxPower>> MeasureRxPowerTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructMeasureRxPower> resultObject = new ResultClass<RRU4DotNetEventHandler.StructMeasureRxPower>();

            bool acquiredLock = await _measureRxPowerLock.WaitAsync(_timeout);

            if (acquiredLock)
            {
                try
                {
                // The reset is done under the lock for the same reason as in KRAIGetSwVersionTask.
                // Only one MeasureRxPower call at a time may own EventMeasureRxPower.
                Reset(RRU4DotNetEventHandler.EventMeasureRxPower);

                resultObject.ReaderErrorCode = await Task.Run(_reader.MeasureRxPower);

                if (resultObject.ReaderErrorCode == tReaderErrorCode.E_NO_ERROR)
                {
                    if (await RRU4DotNetEventHandler.EventMeasureRxPower.WaitAsync(_timeout))
                    {
                        resultObject.ResultData = RRU4DotNetEventHandler.DataMeasureRxPower;
                    }
                    else
                    {
                        resultObject.Timeout = true;
                    }
                }

                }
                finally
                {
                _measureRxPowerLock.Release();
                }
            }
            else
            {
                resultObject.Timeout = true;
            }
            return resultObject;
        }

        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructMeasureTxPower>> MeasureTxPowerTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructMeasureTxPower> resultObject = new ResultClass<RRU4DotNetEventHandler.StructMeasureTxPower>();

            bool acquiredLock = await _measureTxPowerLock.WaitAsync(_timeout);

            if (acquiredLock)
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventMeasureTxPower);

                // The same sequence applies here. Only the reader call, the event and the data
                // field differ.
                resultObject.ReaderErrorCode = await Task.Run(_reader.MeasureTxPower);

                if (resultObject.ReaderErrorCode == tReaderErrorCode.E_NO_ERROR)
                {
                    if (await RRU4DotNetEventHandler.EventMeasureTxPower.WaitAsync(_timeout))
                    {
                        resultObject.ResultData = RRU4DotNetEventHandler.DataMeasureTxPower;
                    }
                    else
                    {
                        resultObject.Timeout = true;
                    }
                }

                }
                finally
                {
                _measureTxPowerLock.Release();
                }
            }
            else
            {
                resultObject.Timeout = true;
            }
            return resultObject;
        }

        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructMeasureVSWR>> MeasureVSWRTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructMeasureVSWR> resultObject = new ResultClass<RRU4DotNetEventHandler.StructMeasureVSWR>();

            bool acquiredLock = await _measureVSWRLock.WaitAsync(_timeout);

            if (acquiredLock)
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventMeasureVSWR);

                // A VSWR failure code ends the method here, without waiting on EventMeasureVSWR.
                resultObject.ReaderErrorCode = await Task.Run(_reader.MeasureVSWR);

                if (resultObject.ReaderErrorCode == tReaderErrorCode.E_NO_ERROR)
                {
                    if (await RRU4DotNetEventHandler.EventMeasureVSWR.WaitAsync(_timeout))
                    {
                        resultObject.ResultData = RRU4DotNetEventHandler.DataMeasureVSWR;
                    }
                    else
                    {
                        resultObject.Timeout = true;
                    }
                }

                }
                finally
                {
                _measureVSWRLock.Release();
                }
            }
            else
            {
                resultObject.Timeout = true;
            }
            return resultObject;
        }

        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet>> SaveActiveParameterSetTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet> resultObject = new ResultClass<RRU4DotNetEventHandler.StructSaveActiveParameterSet>();

            // Saving the parameter set follows the same lock, reset, call and wait sequence. It
            // still returns a result structure from the handler, taken when the event fires.
            bool acquiredLock = await _saveActiveParameterSetLock.WaitAsync(_timeout);

            if (acquiredLock)
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSaveActiveParameterSet);

                resultObject.ReaderErrorCode = await Task.Run(_reader.SaveActiveParameterSet);

                if (resultObject.ReaderErrorCode == tReaderErrorCode.E_NO_ERROR)
                {
                    if (await RRU4DotNetEventHandler.EventSaveActiveParameterSet.WaitAsync(_timeout))
                    {
                        resultObject.ResultData = RRU4DotNetEventHandler.DataSaveActiveParameterSet;
                    }
                    else
                    {
                        resultObject.Timeout = true;
                    }
                }

                }
                finally
                {
                _saveActiveParameterSetLock.Release();
                }
            }
            else
            {
                // Failing to get the lock gives a Timeout result, just as in the other four
                // methods.
                resultObject.Timeout = true;
            }
            return resultObject;
        }

    }
}
