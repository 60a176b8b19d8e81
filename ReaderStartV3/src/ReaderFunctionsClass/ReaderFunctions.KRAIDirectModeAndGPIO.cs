/*
 * Each method runs one reader command as an awaitable request and response, returning a
 * ResultClass that holds the reader error code, the reply data and a Timeout flag. Every method
 * follows the same order: it takes that command's own lock, resets that command's reply event in
 * RRU4DotNetEventHandler, runs the blocking _reader call on the thread pool, then waits on the
 * event only if the call returned its success code. Reply data is read from a static Data field of
 * the handler, so the per-command lock keeps two calls of the same command from sharing one event
 * and one data slot. Commands with different locks can still run at the same time.
 */
using System;
using System.Threading.Tasks;
using RRU4DotNetEventHandlerClass;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using RRU4DotNet;
using static RRU4DotNet.CRRU4;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        #region Task Functions
        /// <summary>
        /// Sends the port-initialize command and waits for the reader's reply. There are three
        /// outcomes. If the lock is not gained within _timeout, only Timeout is set and the reader
        /// is never called. If the call returns a non-success code, that code is returned with
        /// Timeout false and no ResultData. If the reply event is not signalled within _timeout
        /// after a successful call, the code is success but Timeout is true.
        /// </summary>
        internal static async Task<ResultClass<StructKRAIInitializePort>> KRAIInitializePortTask(byte port)
        {
            ResultClass<StructKRAIInitializePort> result = new ResultClass<StructKRAIInitializePort>();
            // The awaited WaitAsync yields a bool. False means another call of this same command
            // still held the lock when _timeout ran out.
            if (await _kraiInitializePortLock.WaitAsync(_timeout))
            {
                // The try begins only after the lock is held. That way the finally releases it
                // once, and only when it was actually taken.
                try
                {
                // The event is reset before the command is sent. Otherwise a signal left over from
                // an earlier reply, for example one that came in after that call had already timed
                // out, would let the wait below finish at once with stale data.
                Reset(RRU4DotNetEventHandler.EventKRAIInitializePort);
                // The reader call blocks, so Task.Run moves it off the caller's thread. Any
                // exception it throws comes back out of this await, skips the remaining steps, and
                // still passes through the finally below.
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.KRAIInitializePort(port);
                });
                // Only a success code means a reply is expected. Any other code is returned as is,
                // without waiting for the event.
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_KRAI_ERROR_CODE_NONE)
                {
                    // This second wait gets a fresh _timeout of its own. In the worst case, the
                    // method can take about two _timeout periods plus the time the reader call
                    // takes.
                    if (await RRU4DotNetEventHandler.EventKRAIInitializePort.WaitAsync(_timeout))
                    {
                        // The value is read from the handler's shared static field right after the
                        // signal. The lock held here keeps another call of this command from
                        // resetting and refilling that field in the meantime.
                        result.ResultData = RRU4DotNetEventHandler.DataKRAIInitializePort;
                    }
                    else
                    {
                        // In this case Timeout is set while ReaderErrorCode still holds the
                        // success code. Callers must check Timeout as well as the code to know
                        // whether ResultData is set.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                // Releasing here lets the next waiting call of this command go ahead. It runs on
                // success, on timeout and when the reader call throws.
                _kraiInitializePortLock.Release();
                }
            }
            else
            {
                // The lock could not be taken, so the reader was never called. Timeout alone tells
                // the caller that nothing was sent.
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same lock, reset, call and wait sequence as KRAIInitializePortTask, but for the
        /// port-information query. It uses its own lock and event, so it can overlap an initialize
        /// call on another lock.
        /// </summary>
        internal static async Task<ResultClass<StructKRAIGetPortInfo>> KRAIGetPortInfoTask(byte port)
        {
            ResultClass<StructKRAIGetPortInfo> result = new ResultClass<StructKRAIGetPortInfo>();
            if (await _kraiGetPortInfoLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventKRAIGetPortInfo);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.KRAIGetPortInfo(port);
                });
                // For KRAI commands, success is checked against the KRAI error-code set. The
                // IEC18000 and GPIO methods further down each compare against their own group's
                // success constant.
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_KRAI_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventKRAIGetPortInfo.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataKRAIGetPortInfo;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _kraiGetPortInfoLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Forwards port, led and time to the reader unchanged; none of them is checked here. The
        /// reply is the KRAISetLED data the handler stores once the reader confirms.
        /// </summary>
        internal static async Task<ResultClass<StructKRAISetLED>> KRAISetLEDTask(byte port, byte led, ushort time)
        {
            ResultClass<StructKRAISetLED> result = new ResultClass<StructKRAISetLED>();
            if (await _kraiSetLEDLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventKRAISetLED);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.KRAISetLED(port, led, time);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_KRAI_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventKRAISetLED.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataKRAISetLED;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _kraiSetLEDLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Sends the open command for the given CEPC tag. From here on, success is judged with the
        /// IEC18000 error-code constant instead of the KRAI one.
        /// </summary>
        internal static async Task<ResultClass<StructOpenSpecificTag>> OpenSpecificTagTask(CEPC tag)
        {
            ResultClass<StructOpenSpecificTag> result = new ResultClass<StructOpenSpecificTag>();
            if (await _openSpecificTagLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventOpenSpecificTag);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.OpenSpecificTag(tag);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventOpenSpecificTag.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataOpenSpecificTag;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _openSpecificTagLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Passes flag straight to OpenNoninventoriedTag. The shape of the result matches the
        /// methods above: a success code with no event within _timeout gives Timeout true and no
        /// data.
        /// </summary>
        internal static async Task<ResultClass<StructOpenNoninventoriedTag>> OpenNoninventoriedTagTask(byte flag)
        {
            ResultClass<StructOpenNoninventoriedTag> result = new ResultClass<StructOpenNoninventoriedTag>();
            if (await _openNoninventoriedTagLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventOpenNoninventoriedTag);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.OpenNoninventoriedTag(flag);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventOpenNoninventoriedTag.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataOpenNoninventoriedTag;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _openNoninventoriedTagLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Forwards all four arguments, including the r96 array, to the reader unchanged. Its lock
        /// and event are separate from OpenNoninventoriedTagTask, so the two commands do not block
        /// each other.
        /// </summary>
        internal static async Task<ResultClass<StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU>> OpenNoninventoriedTagAndSJ5511AuthenticateOBUTask(byte flag, bool tc, byte rfu, byte[] r96)
        {
            ResultClass<StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU> result = new ResultClass<StructOpenNoninventoriedTagAndSJ5511AuthenticateOBU>();
            if (await _openNoninventoriedTagAndSJ5511AuthenticateOBULock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventOpenNoninventoriedTagAndSJ5511AuthenticateOBU);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.OpenNoninventoriedTagAndSJ5511AuthenticateOBU(flag, tc, rfu, r96);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventOpenNoninventoriedTagAndSJ5511AuthenticateOBU.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataOpenNoninventoriedTagAndSJ5511AuthenticateOBU;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _openNoninventoriedTagAndSJ5511AuthenticateOBULock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// This is the only method here whose waits scale with an argument. Both the lock wait and
        /// the reply wait use timeToRead + _timeout. For example, timeToRead 2000 and _timeout 1000
        /// allow up to 3000 for each wait, in _timeout's units.
        /// </summary>
        internal static async Task<ResultClass<StructDirectBulkGetEPCs>> DirectBulkGetEPCsTask(ushort timeToRead)
        {
            ResultClass<StructDirectBulkGetEPCs> result = new ResultClass<StructDirectBulkGetEPCs>();
            // The lock wait is stretched too, because a call already holding this lock may itself
            // be busy for its own read time. In that case a plain _timeout could run out before
            // that call finishes.
            if (await _directBulkGetEPCsLock.WaitAsync(timeToRead + _timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventDirectBulkGetEPCs);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.DirectBulkGetEPCs(timeToRead);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    // The reply comes only after the read window plus processing, so the wait adds
                    // timeToRead to _timeout. Each wait is given its own full allowance.
                    if (await RRU4DotNetEventHandler.EventDirectBulkGetEPCs.WaitAsync(timeToRead + _timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataDirectBulkGetEPCs;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _directBulkGetEPCsLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Passes the current and new password strings to the reader as given. Nothing is stored or
        /// changed locally; the result only reports the reader's code and reply.
        /// </summary>
        internal static async Task<ResultClass<StructSetConfigPassword>> SetConfigPasswordTask(string password, string newPassword)
        {
            ResultClass<StructSetConfigPassword> result = new ResultClass<StructSetConfigPassword>();
            if (await _setConfigPasswordLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetConfigPassword);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SetConfigPassword(password, newPassword);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSetConfigPassword.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetConfigPassword;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _setConfigPasswordLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Forwards the password string to EnterConfigPassword and returns the handler's reply
        /// data. It uses the same success and timeout rules as SetConfigPasswordTask.
        /// </summary>
        internal static async Task<ResultClass<StructEnterConfigPassword>> EnterConfigPasswordTask(string password)
        {
            ResultClass<StructEnterConfigPassword> result = new ResultClass<StructEnterConfigPassword>();
            if (await _enterConfigPasswordLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventEnterConfigPassword);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.EnterConfigPassword(password);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventEnterConfigPassword.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataEnterConfigPassword;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _enterConfigPasswordLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Requests the action list with the given number. Success is judged against the GPIO
        /// error-code constant.
        /// </summary>
        internal static async Task<ResultClass<StructGPIOGetActionlist>> GPIOGetActionlistTask(byte actionlist)
        {
            ResultClass<StructGPIOGetActionlist> result = new ResultClass<StructGPIOGetActionlist>();
            if (await _gpioGetActionlistLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGPIOGetActionlist);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.GPIOGetActionlist(actionlist);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_GPIO_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOGetActionlist.WaitAsync(_timeout))
                    {
                        // This is the only method that does not hand over the handler's data
                        // exactly as read. Its Actions field is replaced with the value CopyArray
                        // returns before the data is put into the result.
                        StructGPIOGetActionlist data = DataGPIOGetActionlist;
                        data.Actions = CopyArray(DataGPIOGetActionlist.Actions);
                        result.ResultData = data;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _gpioGetActionlistLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Passes the jagged actions array to the reader unchanged; its shape is not checked here.
        /// The confirmation data comes back through the GPIOSetActionlist event.
        /// </summary>
        internal static async Task<ResultClass<StructGPIOSetActionlist>> GPIOSetActionlistTask(byte actionlist, byte[][] actions)
        {
            ResultClass<StructGPIOSetActionlist> result = new ResultClass<StructGPIOSetActionlist>();
            if (await _gpioSetActionlistLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGPIOSetActionlist);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.GPIOSetActionlist(actionlist, actions);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_GPIO_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOSetActionlist.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOSetActionlist;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _gpioSetActionlistLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Forwards ledNumber and duration and judges success with the GPIO constant. It differs
        /// from KRAISetLEDTask, which takes a port and is judged with the KRAI constant.
        /// </summary>
        internal static async Task<ResultClass<StructSetLED>> SetLEDTask(byte ledNumber, ushort duration)
        {
            ResultClass<StructSetLED> result = new ResultClass<StructSetLED>();
            if (await _setLEDLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetLED);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SetLED(ledNumber, duration);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_GPIO_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSetLED.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetLED;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _setLEDLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Passes password, readLock, memoryBank, blockPointer and mask through to the reader
        /// unchanged. It uses the same lock, reset, call and wait sequence, judged with the
        /// IEC18000 success constant.
        /// </summary>
        internal static async Task<ResultClass<StructSyncBlockPermalockAny>> SyncBlockPermalockAnyTask(uint password, byte readLock, tTagMemoryBank memoryBank, uint blockPointer, ushort[] mask)
        {
            ResultClass<StructSyncBlockPermalockAny> result = new ResultClass<StructSyncBlockPermalockAny>();
            if (await _syncBlockPermalockAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncBlockPermalockAny);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SyncBlockPermalockAny(password, readLock, memoryBank, blockPointer, mask);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSyncBlockPermalockAny.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncBlockPermalockAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncBlockPermalockAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Same as SyncBlockPermalockAnyTask, but with a CEPC epc first. Its own lock and event
        /// mean the two variants do not block each other.
        /// </summary>
        internal static async Task<ResultClass<StructSyncBlockPermalockSpecific>> SyncBlockPermalockSpecificTask(CEPC epc, uint password, byte readLock, tTagMemoryBank memoryBank, uint blockPointer, ushort[] mask)
        {
            ResultClass<StructSyncBlockPermalockSpecific> result = new ResultClass<StructSyncBlockPermalockSpecific>();
            if (await _syncBlockPermalockSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncBlockPermalockSpecific);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SyncBlockPermalockSpecific(epc, password, readLock, memoryBank, blockPointer, mask);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSyncBlockPermalockSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncBlockPermalockSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncBlockPermalockSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Sends the kill command with password and recommissioningBits. A success code followed by
        /// a missed event gives Timeout true with no ResultData.
        /// </summary>
        internal static async Task<ResultClass<StructSyncKillAny>> SyncKillAnyTask(uint password, byte recommissioningBits)
        {
            ResultClass<StructSyncKillAny> result = new ResultClass<StructSyncKillAny>();
            if (await _syncKillAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncKillAny);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SyncKillAny(password, recommissioningBits);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSyncKillAny.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncKillAny;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncKillAnyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }

        /// <summary>
        /// Like SyncKillAnyTask but with an epc argument. It keeps its own lock, event and Data
        /// field in the handler.
        /// </summary>
        internal static async Task<ResultClass<StructSyncKillSpecific>> SyncKillSpecificTask(CEPC epc, uint password, byte recommissioningBits)
        {
            ResultClass<StructSyncKillSpecific> result = new ResultClass<StructSyncKillSpecific>();
            if (await _syncKillSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncKillSpecific);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SyncKillSpecific(epc, password, recommissioningBits);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCPROT_IEC18000_ERROR_CODE_NONE)
                {
                    if (await RRU4DotNetEventHandler.EventSyncKillSpecific.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSyncKillSpecific;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _syncKillSpecificLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            // ResultData is set only on the path where the call succeeded and the event arrived in
            // time. On every other path it keeps the value ResultClass gave it at construction.
            return result;
        }
        #endregion
    }
}
