/*
 * Wraps calls on one shared reader object in awaitable tasks that return a ResultClass holding the
 * reader's error code, a timeout flag and the response data. Each command method takes its own
 * lock, resets the matching event on RRU4DotNetEventHandler, and runs the blocking reader call on
 * the thread pool. If that call returns RCE_OK, it waits for the event and then reads the response
 * from the handler's static data field. The reader is shared static state set through
 * SetReaderInstance, which must be called before any task runs, and the timeout bounds both the
 * lock wait and the event wait. Where a response holds arrays, the result gets new arrays made by
 * the CopyArray extensions.
 */
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Starts null, and the task methods dereference it inside Task.Run. A task run before
        /// SetReaderInstance therefore faults with a NullReferenceException, which surfaces at the
        /// caller's await after the finally block has released the lock.
        /// </summary>
        private static CRRU4 _reader = null;

        /// <summary>
        /// Sets the shared reader that all task methods send their commands through.
        /// </summary>
        public static void SetReaderInstance(CRRU4 reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Set timeout in ms
        /// </summary>
        /// <param name="timeout"></param>
        public static void SetTimeout(int timeout)
        {
            // Read on each call, as the limit for getting the command's lock and again for waiting
            // on the response event, so one call can block for about twice this value plus the
            // reader call time. For example, 2000 allows up to 2000 ms for the lock and another
            // 2000 ms for the response.
            _timeout = timeout;
        }

        /// <summary>
        /// Set flash timeout in ms
        /// </summary>
        /// <param name="flashTimeout"></param>
        public static void SetFlashTimeout(int flashTimeout)
        {
            _flashTimeout = flashTimeout;
        }

        #region Get Function

        #endregion

        #region Set Function

        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetMode>> SetModeTask(tCommandFunctionMode commandFunctionMode)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetMode> result = new ResultClass<RRU4DotNetEventHandler.StructSetMode>();

            // The per-command lock serializes callers of SetMode, so two calls cannot reset or
            // consume the same shared event and data field at once. Failing to get it within
            // _timeout reports Timeout without making any reader call.
            if (await _setModeLock.WaitAsync(_timeout))
            {
                try
                {
                // Reset comes before the reader call, not after, so a response signalled while the
                // call is still running is not lost. It also stops a signal left over from an
                // earlier call from ending the wait early.
                RRU4DotNetEventHandler.EventSetMode.Reset();
                // The reader call blocks, so it runs on the thread pool to keep the caller's
                // context free. Its return code only says whether the command was accepted; the
                // response arrives later through the event.
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SetMode(commandFunctionMode);
                });
                // Any code other than RCE_OK is returned with no wait, leaving ResultData unset
                // and Timeout false. Callers must therefore check ReaderErrorCode as well as
                // Timeout.
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    // Timeout here means the command was accepted but no response came within
                    // _timeout; ResultData stays unset.
                    if (await RRU4DotNetEventHandler.EventSetMode.WaitAsync(_timeout))
                    {
                        // The lock only keeps out other callers of this method, so this reads
                        // whatever the handler last stored for SetMode.
                        result.ResultData = RRU4DotNetEventHandler.DataSetMode;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                // Released in finally so an exception from the reader call still frees the lock.
                // This runs only when the wait succeeded, so the lock is never released without
                // having been taken.
                _setModeLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #endregion

        #region Get and Set Function


        /// <summary>
        /// Same reset, call and wait sequence as SetModeTask, but with its own lock and event, so
        /// it can run at the same time as a SetMode call.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet>> SetActiveParameterSetTask(byte parameterSet)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet> result = new ResultClass<RRU4DotNetEventHandler.StructSetActiveParameterSet>();

            if (await _setActiveParameterSetLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventSetActiveParameterSet.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SetActiveParameterSet(parameterSet);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventSetActiveParameterSet.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetActiveParameterSet;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setActiveParameterSetLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #endregion

        #region Set Function

        #endregion

        #region Get Function

        #endregion

        #region Get Function

        #endregion

        #region Reboot

        /// <summary>
        /// Sends the bytes through ReaderCustomCommand with command code 68 instead of
        /// RebootSystem, yet still resets and waits on the reboot event and reads the reboot data
        /// field. It shares _rebootSystemLock with the ushort overload, so the two never run at the
        /// same time.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructRebootSystem>> RebootSystemTask(byte[] data)
        {
            ResultClass<RRU4DotNetEventHandler.StructRebootSystem> result = new ResultClass<RRU4DotNetEventHandler.StructRebootSystem>();

            if (await _rebootSystemLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventRebootSystem.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.ReaderCustomCommand(68, data);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventRebootSystem.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataRebootSystem;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _rebootSystemLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Uses the reader's RebootSystem call with the given value. Otherwise it matches the
        /// byte[] overload, sharing the same lock, event and data field.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructRebootSystem>> RebootSystemTask(ushort data)
        {
            ResultClass<RRU4DotNetEventHandler.StructRebootSystem> result = new ResultClass<RRU4DotNetEventHandler.StructRebootSystem>();

            if (await _rebootSystemLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventRebootSystem.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.RebootSystem(data);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventRebootSystem.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataRebootSystem;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _rebootSystemLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #endregion

        #region Custom Command

        /// <summary>
        /// Passes null as the parameter array and keeps the default timeout.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructReaderCustomCommand>> ReaderCustomCommandTask(ushort customCommand)
        {
            return await ReaderCustomCommandTask(customCommand, null);
        }

        /// <summary>
        /// Wraps the single byte in a one-element array, so a parameter of 5 is sent as { 5 }.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructReaderCustomCommand>> ReaderCustomCommandTask(ushort customCommand, byte parameter)
        {
            return await ReaderCustomCommandTask(customCommand, new byte[] { parameter });
        }

        /// <summary>
        /// When given, the timeout replaces _timeout for both the lock wait and the response wait,
        /// for this call only.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructReaderCustomCommand>> ReaderCustomCommandTask(ushort customCommand, byte[] parameter, int timeout = -1)
        {
            ResultClass<RRU4DotNetEventHandler.StructReaderCustomCommand> result = new ResultClass<RRU4DotNetEventHandler.StructReaderCustomCommand>();

            // -1 stands for using the shared timeout, so it cannot request anything else through
            // this parameter; any other value goes straight to both waits.
            if (timeout == -1)
            {
                timeout = _timeout;
            }

            // All custom commands share one lock and one event whatever the command code, so
            // different custom commands run one after another rather than together.
            if (await _readerCustomCommandLock.WaitAsync(timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventCustomCommand.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.ReaderCustomCommand(customCommand, parameter);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventCustomCommand.WaitAsync(timeout))
                    {
                        // The result's Data is replaced with a new array filled by CopyArray, so
                        // the caller does not share the array object held in the handler's field.
                        // A null Data becomes an empty array.
                        RRU4DotNetEventHandler.StructReaderCustomCommand resultData = RRU4DotNetEventHandler.DataReaderCustomCommand;
                        resultData.Data = RRU4DotNetEventHandler.DataReaderCustomCommand.Data.CopyArray();
                        result.ResultData = resultData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _readerCustomCommandLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #region Copy Array

        /// <summary>
        /// Returns a new array of the same length holding the same bytes. Null input gives a
        /// zero-length array rather than null, so callers can read Length without a null check.
        /// </summary>
        static byte[] CopyArray(this byte[] source)
        {
            int length = source != null ? source.Length : 0;
            byte[] result = new byte[length];
            if (source != null && length > 0)
            {
                Array.Copy(source, result, length);
            }
            return result;
        }

        /// <summary>
        /// Same as the byte overload but for profile entries; Array.Copy copies each element as
        /// stored, so only the outer array is new.
        /// </summary>
        static RRU4DotNet.tProfileListEntry[] CopyArray(this RRU4DotNet.tProfileListEntry[] source)
        {
            int length = source != null ? source.Length : 0;
            RRU4DotNet.tProfileListEntry[] result = new RRU4DotNet.tProfileListEntry[length];
            if (source != null && length > 0)
            {
                Array.Copy(source, result, length);
            }
            return result;
        }

        /// <summary>
        /// Copies two levels: a new outer array, plus a new inner array for each row, with each
        /// null row turned into an empty one. For example, { null, { 1, 2 } } becomes { {}, { 1, 2
        /// } } and shares no array with the source.
        /// </summary>
        static byte[][] CopyArray(this byte[][] source)
        {
            int length = source != null ? source.Length : 0;
            byte[][] result = new byte[length][];
            if (source != null && length > 0)
            {
                for (int i = 0; i < source.Length; i++)
                {
                    // length, already used to size the outer array, is reused here for each row's
                    // own size.
                    length = source[i] != null ? source[i].Length : 0;

                    result[i] = new byte[length];
                    if (source[i] != null && length > 0)
                    {
                        Array.Copy(source[i], result[i], result[i].Length);
                    }
                }
            }
            return result;
        }
        #endregion
        #endregion

        #region Gen2 Command

        /// <summary>
        /// Passes handle, csi, messageLength and message to the reader unchanged; messageLength is
        /// not checked against the message array here.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandAuthenticate>> TxGen2CommandAuthenticateTask(ushort handle, byte csi, ushort messageLength, byte[] message)
        {
            ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandAuthenticate> result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandAuthenticate>();

            if (await _txGen2CommandAuthenticateLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventTxGen2CommandAuthenticate.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.TxGen2CommandAuthenticate(handle, csi, messageLength, message);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandAuthenticate.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructTxGen2CommandAuthenticate resultData = RRU4DotNetEventHandler.DataTxGen2CommandAuthenticate;
                        resultData.DataLength = RRU4DotNetEventHandler.DataTxGen2CommandAuthenticate.DataLength;
                        // Only Data is given a new array; the other fields are taken as read from
                        // the handler's field.
                        resultData.Data = RRU4DotNetEventHandler.DataTxGen2CommandAuthenticate.Data.CopyArray();
                        result.ResultData = resultData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _txGen2CommandAuthenticateLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Same sequence under its own lock and event. In the result, Ciphertext gets a new array
        /// through CopyArray, while the other fields are taken as read from the handler.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxSJ5511AuthenticateOBU>> TxSJ5511AuthenticateOBUTask(ushort handle, bool tc, byte rfu, byte[] r96)
        {
            ResultClass<RRU4DotNetEventHandler.StructTxSJ5511AuthenticateOBU> result = new ResultClass<RRU4DotNetEventHandler.StructTxSJ5511AuthenticateOBU>();

            if (await _txSJ5511AuthenticateOBULock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventTxSJ5511AuthenticateOBU.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.TxSJ5511AuthenticateOBU(handle, tc, rfu, r96);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventTxSJ5511AuthenticateOBU.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructTxSJ5511AuthenticateOBU resultData = RRU4DotNetEventHandler.DataTxSJ5511AuthenticateOBU;
                        resultData.TC = RRU4DotNetEventHandler.DataTxSJ5511AuthenticateOBU.TC;
                        resultData.Ciphertext = RRU4DotNetEventHandler.DataTxSJ5511AuthenticateOBU.Ciphertext.CopyArray();
                        result.ResultData = resultData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _txSJ5511AuthenticateOBULock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// The bit counts and flag register go to the reader unchanged. Of the response, only RN is
        /// copied into a new array.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandCustomCommand>> TxGen2CommandCustomCommandTask(byte txBitCount, byte[] txData, byte rxBitCount, byte flagRegister)
        {
            ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandCustomCommand> result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandCustomCommand>();

            if (await _txGen2CommandCustomCommandLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventTxGen2CommandCustomCommand.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.TxGen2CommandCustomCommand(txBitCount, txData, rxBitCount, flagRegister);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandCustomCommand.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructTxGen2CommandCustomCommand resultData = RRU4DotNetEventHandler.DataTxGen2CommandCustomCommand;
                        resultData.RN = RRU4DotNetEventHandler.DataTxGen2CommandCustomCommand.RN.CopyArray();
                        result.ResultData = resultData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _txGen2CommandCustomCommandLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #endregion

        #region Get and Set Function

        /// <summary>
        /// Reads the power for one port; the response is taken from the handler's field as it is,
        /// with no array copying.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetERPPower>> GetERPPowerTask(byte port)
        {
            ResultClass<RRU4DotNetEventHandler.StructGetERPPower> result = new ResultClass<RRU4DotNetEventHandler.StructGetERPPower>();

            if (await _getERPPowerLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventGetERPPower.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.GetERPPower(port);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventGetERPPower.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetERPPower;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _getERPPowerLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Has its own lock, separate from GetERPPowerTask, so a get and a set can be outstanding
        /// together, each waiting only on its own event.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetERPPower>> SetERPPowerTask(byte port, byte power)
        {
            ResultClass<RRU4DotNetEventHandler.StructSetERPPower> result = new ResultClass<RRU4DotNetEventHandler.StructSetERPPower>();

            if (await _setERPPowerLock.WaitAsync(_timeout))
            {
                try
                {
                RRU4DotNetEventHandler.EventSetERPPower.Reset();
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.SetERPPower(port, power);
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RCE_OK)
                {
                    if (await RRU4DotNetEventHandler.EventSetERPPower.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetERPPower;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setERPPowerLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        #endregion
    }
}
