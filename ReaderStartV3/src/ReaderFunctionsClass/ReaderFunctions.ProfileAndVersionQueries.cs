/*
 * Each method runs one query against the reader and turns its event-driven reply into a single
 * awaitable result. First the method takes a per-query semaphore, waiting at most _timeout. Then
 * it calls Reset on that query's event, sends the request through _reader on a thread-pool thread,
 * and waits up to _timeout for the event. After the event is signalled, the reply is read from the
 * matching Data field that the event handler fills. The semaphores, events, Data fields and
 * _timeout are shared static state of the partial class.
 */
using RRU4DotNetEventHandlerClass;
using RRU4DotNet;
using System;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using static ReaderFunctionsClass.ReaderFunctions;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using System.Threading;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// This function returns the dynamic list of the profiles in reader
        /// </summary>
        /// <returns>a result containing the profile list, the reader error code or the timeout flag</returns>
        internal static async Task<ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetProfileList>> GetProfileListTask()
        {
            // A new result starts with Timeout false and ResultData at its default; each exit path
            // below sets at most one of ReaderErrorCode, ResultData or Timeout beyond that.
            ResultClass<RRU4DotNetEventHandler.StructGetProfileList> result = new ResultClass<RRU4DotNetEventHandler.StructGetProfileList>();
            // The semaphore allows only one profile-list query at a time because the reply event
            // and DataGetProfileList are shared. If the wait runs past _timeout, the method gives
            // up without contacting the reader.
            var semaphoreTaken = await _getProfileListLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    // Reset is called before the request is sent. This way the wait below starts
                    // from a freshly reset event rather than one touched by an earlier request.
                    Reset(EventGetProfileList);
                    // The reader call is synchronous and only returns an error code, so Task.Run
                    // keeps it off the caller's thread. The profile data itself arrives later
                    // through EventGetProfileList.
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetProfileList());
                    // Any code other than RRU4DotNet_ErrorNone is passed back as-is, with Timeout
                    // false and no data, and no wait on the event is made.
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        // The timeout is counted separately from the semaphore wait. A worst-case
                        // call can therefore take about twice _timeout.
                        var eventTriggered = await EventGetProfileList.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            StructGetProfileList dataStructure = DataGetProfileList;
                            // ProfileList is replaced with whatever CopyArray returns for the
                            // handler's list. The result then does not hold the array that the
                            // data field keeps.
                            dataStructure.ProfileList = CopyArray(DataGetProfileList.ProfileList);
                            result.ResultData = dataStructure;
                        }
                        else
                        {
                            // Timeout is set while ReaderErrorCode stays RRU4DotNet_ErrorNone.
                            // Callers must check Timeout before trusting a success code.
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    // The release sits in finally, so an exception from the reader call or the
                    // wait still frees the semaphore. Without it, later queries would time out at
                    // the semaphore.
                    _getProfileListLock.Release();
                }
            }
            else
            {
                // The semaphore could not be taken within _timeout; ReaderErrorCode keeps its
                // default because no request was made.
                result.Timeout = true;
            }
            // Errors are reported through the returned result, but exceptions from the reader call
            // propagate to the caller after the semaphore is released.
            return result;
        }

        /// <summary>
        /// This function returns the details of the current profile in reader.
        /// </summary>
        /// <returns>a result containing the details, the reader error code or the timeout flag</returns>
        internal static async Task<ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructGetProfile>> GetProfileTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetProfile> result = new ResultClass<RRU4DotNetEventHandler.StructGetProfile>();
            // Same sequence as GetProfileListTask, guarded by its own semaphore and event.
            var semaphoreTaken = await _getProfileLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    Reset(EventGetProfile);
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetProfile());
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        var eventTriggered = await EventGetProfile.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            // DataGetProfile is assigned without any CopyArray step, unlike the
                            // profile list.
                            result.ResultData = DataGetProfile;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    _getProfileLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// gets current profile software version
        /// </summary>
        /// <returns></returns>
        internal static async Task<ResultClass<StructGetSwVersion>> GetSwVersion()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetSwVersion> result = new ResultClass<RRU4DotNetEventHandler.StructGetSwVersion>();
            // This semaphore is also taken by GetSwVersionExTask, so the plain and extended
            // version queries wait for each other.
            var semaphoreTaken = await _getSwVersionLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    Reset(EventGetSwVersion);
                    // The request goes out only after Reset; a reply is expected on
                    // EventGetSwVersion, not on the extended event.
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetSwVersion());
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        var eventTriggered = await EventGetSwVersion.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            // DataGetSwVersion is read only after the event fires, so it holds the
                            // reply to this request.
                            result.ResultData = DataGetSwVersion;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    _getSwVersionLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;        }

        /// <summary>
        /// gets current profile extended software version
        /// </summary>
        /// <returns></returns>
        internal static async Task<ResultClass<StructGetSwVersionEx>> GetSwVersionExTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetSwVersionEx> result = new ResultClass<RRU4DotNetEventHandler.StructGetSwVersionEx>();
            // The method takes _getSwVersionLock rather than a lock of its own, which serializes
            // it with GetSwVersion.
            var semaphoreTaken = await _getSwVersionLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    Reset(EventGetSwVersionEx);
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetSwVersionEx());
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        var eventTriggered = await EventGetSwVersionEx.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            // The extended reply comes from DataGetSwVersionEx, which is filled
                            // separately from DataGetSwVersion.
                            result.ResultData = DataGetSwVersionEx;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    _getSwVersionLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// gets current query x y parameters
        /// </summary>
        /// <returns></returns>
        internal static async Task<ResultClass<StructGetQueryXY>> GetQueryXYTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetQueryXY> result = new ResultClass<RRU4DotNetEventHandler.StructGetQueryXY>();
            // The X and Y query has its own semaphore, so it can overlap with the profile and
            // version queries.
            var semaphoreTaken = await _getQueryXYLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    Reset(EventGetQueryXY);
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetQueryXY());
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        var eventTriggered = await EventGetQueryXY.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            // If the event fires, the X and Y values are taken from DataGetQueryXY
                            // just as the handler stored them.
                            result.ResultData = DataGetQueryXY;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    _getQueryXYLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        /// <summary>
        /// gets current Session and Target for filter
        /// </summary>
        /// <returns></returns>
        internal static async Task<ResultClass<StructGetSelSessionAndTarget>> GetSelSessionAndTargetTask()
        {
            ResultClass<RRU4DotNetEventHandler.StructGetSelSessionAndTarget> result = new ResultClass<RRU4DotNetEventHandler.StructGetSelSessionAndTarget>();
            // Session and target reads are serialized by their own semaphore, independent of the
            // other queries here.
            var semaphoreTaken = await _getSelSessionAndTargetLock.WaitAsync(_timeout);
            if (semaphoreTaken)
            {
                try
                {
                    Reset(EventGetSelSessionAndTarget);
                    result.ReaderErrorCode = await Task.Run(() => _reader.GetSelSessionAndTarget());
                    if (result.ReaderErrorCode == tReaderErrorCode.RRU4DotNet_ErrorNone)
                    {
                        var eventTriggered = await EventGetSelSessionAndTarget.WaitAsync(_timeout);
                        if (eventTriggered)
                        {
                            // The stored session and target reply is returned only when the event
                            // arrived before _timeout ran out.
                            result.ResultData = DataGetSelSessionAndTarget;
                        }
                        else
                        {
                            result.Timeout = true;
                        }
                    }
                }
                finally
                {
                    _getSelSessionAndTargetLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            // When ReaderErrorCode is not RRU4DotNet_ErrorNone, ResultData stays at its default,
            // so callers should check both ReaderErrorCode and Timeout before using it.
            return result;
        }
    }
}
