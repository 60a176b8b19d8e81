/*
 * Wraps five reader queries (active and default parameter sets, antenna list, communication
 * standard list and communication standard) as awaitable calls that return a ResultClass. Each
 * method takes its own lock, waiting at most _timeout, and resets the matching
 * RRU4DotNetEventHandler event. It then runs the blocking reader call on the thread pool and, on
 * READER_TRANSACTION_COMPLETED, waits up to _timeout again for that event before copying the
 * handler's static Data field into ResultData. Because that data is shared static state, the
 * per-query lock stops two calls of the same query from overlapping.
 */
using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Get active antenna parameterset async
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet>> GetActiveParameterSetTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet> retClass = new ResultClass<RRU4DotNetEventHandler.StructGetActiveParameterSet>();
            // If another call of this query still holds the lock after _timeout, this call returns
            // with Timeout set, makes no reader call and leaves ReaderErrorCode at its default.
            if (await _getActiveParameterSetLock.WaitAsync(_timeout))
            {
                try
                {
                // The reset happens before the request is sent, so the wait below is meant to see
                // only a signal raised after this request.
                Reset(RRU4DotNetEventHandler.EventGetActiveParameterSet);
                // Task.Run keeps the blocking reader call off the caller's thread; the data itself
                // is read later from the handler once the event fires.
                retClass.ReaderErrorCode = await Task.Run(_reader.GetActiveParameterSet);
                // Any other code is returned with Timeout false and no data, so a rejected request
                // is told apart from a timeout by ReaderErrorCode.
                if (retClass.ReaderErrorCode == tReaderErrorCode.READER_TRANSACTION_COMPLETED)
                {
                    // This second wait can add another full _timeout: if _timeout were 2 seconds,
                    // a lock freed after 1.9 seconds plus an answer that never comes gives nearly
                    // 4 seconds before Timeout is set.
                    if (await RRU4DotNetEventHandler.EventGetActiveParameterSet.WaitAsync(_timeout))
                        retClass.ResultData = RRU4DotNetEventHandler.DataGetActiveParameterSet;
                    else
                        retClass.Timeout = true;
                }
                }
                finally
                {
                // Release is in a finally block, so an exception from the reader call or the wait
                // does not leave this lock held for later calls.
                _getActiveParameterSetLock.Release();
                }
            }
            else
                retClass.Timeout = true;
            // Timeouts and reader errors come back inside this object rather than as exceptions.
            return retClass;
        }
        /// <summary>
        /// Get antenna list asnc
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetAntennaList>> GetAntennaListTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetAntennaList> retClass = new ResultClass<RRU4DotNetEventHandler.StructGetAntennaList>();
            // This query has its own lock, so antenna list calls never wait behind parameter set
            // calls.
            if (await _getAntennaListLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetAntennaList);
                retClass.ReaderErrorCode = await Task.Run(_reader.GetAntennaList);
                if (retClass.ReaderErrorCode == tReaderErrorCode.READER_TRANSACTION_COMPLETED)
                {
                    // DataGetAntennaList is read only after the event fires, so the value copied
                    // belongs to this request and not an earlier one.
                    if (await RRU4DotNetEventHandler.EventGetAntennaList.WaitAsync(_timeout))
                        retClass.ResultData = RRU4DotNetEventHandler.DataGetAntennaList;
                    else
                        retClass.Timeout = true;
                }
                }
                finally
                {
                _getAntennaListLock.Release();
                }
            }
            else
                retClass.Timeout = true;
            // A default ReaderErrorCode with Timeout true means the lock wait ran out;
            // READER_TRANSACTION_COMPLETED with Timeout true means the event never arrived.
            return retClass;
        }
        /// <summary>
        /// Get communication standard list async
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandardList>> GetCommunicationStandardListTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandardList> retClass = new ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandardList>();
            // The communication standard list and the single communication standard use separate
            // locks and separate events.
            if (await _getCommunicationStandardListLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetCommunicationStandardList);
                retClass.ReaderErrorCode = await Task.Run(_reader.GetCommunicationStandardList);
                if (retClass.ReaderErrorCode == tReaderErrorCode.READER_TRANSACTION_COMPLETED)
                {
                    // Without this wait, DataGetCommunicationStandardList could still hold the
                    // result of a previous query.
                    if (await RRU4DotNetEventHandler.EventGetCommunicationStandardList.WaitAsync(_timeout))
                        retClass.ResultData = RRU4DotNetEventHandler.DataGetCommunicationStandardList;
                    else
                        retClass.Timeout = true;
                }
                }
                finally
                {
                _getCommunicationStandardListLock.Release();
                }
            }
            else
                retClass.Timeout = true;
            return retClass;
        }
        /// <summary>
        /// Get communication standard async
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandard>> GetCommunicationStandardTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandard> retClass = new ResultClass<RRU4DotNetEventHandler.StructGetCommunicationStandard>();
            // Same lock-then-event order as the methods above; only the lock, event and data field
            // differ.
            if (await _getCommunicationStandardLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetCommunicationStandard);
                retClass.ReaderErrorCode = await Task.Run(_reader.GetCommunicationStandard);
                if (retClass.ReaderErrorCode == tReaderErrorCode.READER_TRANSACTION_COMPLETED)
                {
                    // ResultData stays at its default when this wait runs out.
                    if (await RRU4DotNetEventHandler.EventGetCommunicationStandard.WaitAsync(_timeout))
                        retClass.ResultData = RRU4DotNetEventHandler.DataGetCommunicationStandard;
                    else
                        retClass.Timeout = true;
                }
                }
                finally
                {
                _getCommunicationStandardLock.Release();
                }
            }
            else
                retClass.Timeout = true;
            return retClass;
        }
        /// <summary>
        /// Get default parameterset async
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetDefaultParameterSet>> GetDefaultParameterSetTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetDefaultParameterSet> retClass = new ResultClass<RRU4DotNetEventHandler.StructGetDefaultParameterSet>();
            // The default parameter set has a lock separate from the active parameter set, so both
            // can be queried at the same time.
            if (await _getDefaultParameterSetLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetDefaultParameterSet);
                retClass.ReaderErrorCode = await Task.Run(_reader.GetDefaultParameterSet);
                if (retClass.ReaderErrorCode == tReaderErrorCode.READER_TRANSACTION_COMPLETED)
                {
                    // DataGetDefaultParameterSet is copied only after the event signals this
                    // request's answer.
                    if (await RRU4DotNetEventHandler.EventGetDefaultParameterSet.WaitAsync(_timeout))
                        retClass.ResultData = RRU4DotNetEventHandler.DataGetDefaultParameterSet;
                    else
                        retClass.Timeout = true;
                }
                }
                finally
                {
                _getDefaultParameterSetLock.Release();
                }
            }
            else
                retClass.Timeout = true;
            // The caller checks ReaderErrorCode and Timeout before using ResultData, which is only
            // filled on full success.
            return retClass;
        }
    }
}
