/*
 * Wraps reader commands for select filters, GPIO action lists, inputs and outputs, the buzzer, the
 * carrier, frequency and antenna as awaitable calls that each return a ResultClass. Every method
 * follows one sequence: take its own lock within _timeout, reset the matching event in
 * RRU4DotNetEventHandler, send the command through _reader on the thread pool, and, only when the
 * reader reports no error, wait up to _timeout again for that event and read the reply from the
 * handler's static data field. Those events and data fields are shared state, so the per-command
 * lock keeps two calls of the same command from running at once. Timeout is set both when the lock
 * cannot be taken and when the reply never arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

using RRU4DotNet;
using RRU4DotNetEventHandlerClass;



namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        #region GetParameterByConfigIDTask
        /// <summary>
        /// Reads one configuration parameter chosen by configID; its steps are the pattern the
        /// later methods here repeat, so the notes on this method apply to each of them as well.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID>> GetParameterByConfigIDTask(tConfigId configID)
        {
            // The result starts at its defaults, so after a reader error ResultData is never
            // assigned and Timeout stays false; callers should test ReaderErrorCode and Timeout
            // before they trust ResultData.
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetParameterByConfigID>();
            // A false return means the lock was not obtained within _timeout, and the method
            // returns without touching the reader or the event. With a _timeout of two seconds, a
            // caller can wait two seconds here, two more for the reply, plus however long the
            // reader call itself takes, since that call has no limit of its own.
            if (await _getParameterByConfigIDLock.WaitAsync(_timeout))
            {
                // The try starts only after the lock is held, so the finally below releases once
                // for each successful wait and never for a lock that was not taken.
                try
                {
                // The event is reset before the command is sent; resetting it afterwards could
                // clear a reply the handler signals quickly, and skipping it could let a signal
                // left over from an earlier call satisfy the wait below with old data.
                Reset(RRU4DotNetEventHandler.EventGetParameterByConfigID);
                // The blocking reader call runs on the thread pool so the awaiting caller is not
                // held; an exception it throws surfaces at this await and leaves the method after
                // the finally has released the lock.
                result.ReaderErrorCode = await Task.Run(() => _reader.GetParameterByConfigId(configID));

                // The reply is awaited only when the command was accepted; any other error code is
                // returned as it is, with no data and Timeout false.
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    // The reply comes separately from the call's return code, through the
                    // handler's event, so a second _timeout applies here.
                    if (await RRU4DotNetEventHandler.EventGetParameterByConfigID.WaitAsync(_timeout))
                    {
                        // The value is read from a static field shared by all callers; the lock
                        // still held here keeps a second call of this command from sending a
                        // request whose reply could replace the field before it is read.
                        result.ResultData = RRU4DotNetEventHandler.DataGetParameterByConfigID;
                    }
                    else
                    {
                        // Here the command was accepted but no reply came in time, so
                        // ReaderErrorCode reads NoError while ResultData holds nothing; Timeout
                        // must be checked alongside the error code.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                // Release's return value is not needed and is discarded; doing this in finally
                // frees the lock for the next caller even when the reader call throws.
                _ = _getParameterByConfigIDLock.Release();
                }
            }
            else
            {
                // Lock timeout and reply timeout set the same flag, so the result alone does not
                // show whether the reader was ever contacted.
                result.Timeout = true;
            }
            return result;
        }
        #endregion GetParameterByConfigIDTask

        #region GetSelectFilterDataTask
        /// <summary>
        /// Reads the stored settings of the select filter at index selectFilter.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetSelectFilterData>> GetSelectFilterDataTask(byte selectFilter)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetSelectFilterData>();
            // Each command owns a separate lock, so this call does not wait for a
            // SetSelectFilterData in progress; only calls of the same command are serialized.
            if (await _getSelectFilterDataLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGetSelectFilterData);
                result.ReaderErrorCode = await Task.Run(() => _reader.GetSelectFilterData(selectFilter));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGetSelectFilterData.WaitAsync(_timeout))
                    {
                        // res takes the handler's reply before its mask is replaced below.
                        var res = RRU4DotNetEventHandler.DataGetSelectFilterData;
                        // Unlike the other methods here, the mask array is passed through
                        // CopyArray before being handed back, rather than returned as the
                        // handler's field holds it.
                        res.MaskData = CopyArray(RRU4DotNetEventHandler.DataGetSelectFilterData.MaskData);
                        result.ResultData = res;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _getSelectFilterDataLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GetSelectFilterDataTask

        #region SetSelectFilterDataTask
        /// <summary>
        /// Writes a select filter's whole definition in one command; all eight arguments, including
        /// maskData and maskBitLength, are forwarded unchanged and this method checks none of them,
        /// so the reader's error code is the only report of a rejected value.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterData>> SetSelectFilterDataTask(byte selectFilter, tOnOffFlag onOffFlag, byte target, byte action, tTagMemoryBank memoryBank, uint bitPointer, byte maskBitLength, byte[] maskData)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterData>();
            if (await _setSelectFilterDataLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventSetSelectFilterData);
                // The lambda captures the arguments, including the maskData reference, and the
                // thread-pool call reads them when it runs.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetSelectFilterData(selectFilter, onOffFlag, target, action, memoryBank, bitPointer, maskBitLength, maskData));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSetSelectFilterData.WaitAsync(_timeout))
                    {
                        // The reply structure is returned as read; it is the handler's
                        // acknowledgement of the write, not a read-back of the filter.
                        result.ResultData = RRU4DotNetEventHandler.DataSetSelectFilterData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _setSelectFilterDataLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion SetSelectFilterDataTask

        #region GetSelectFilterOnOffTask
        /// <summary>
        /// Reads whether the select filter at index selectFilter is switched on.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetSelectFilterOnOff>> GetSelectFilterOnOffTask(byte selectFilter)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetSelectFilterOnOff>();
            if (await _getSelectFilterOnOffLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGetSelectFilterOnOff);
                // Only the filter index is sent; the reply carries the state and arrives through
                // EventGetSelectFilterOnOff.
                result.ReaderErrorCode = await Task.Run(() => _reader.GetSelectFilterOnOff(selectFilter));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGetSelectFilterOnOff.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGetSelectFilterOnOff;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _getSelectFilterOnOffLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GetSelectFilterOnOffTask

        #region SetSelectFilterOnOffTask
        /// <summary>
        /// Switches the select filter at index selectFilter on or off without changing its stored
        /// definition, as only the index and onOffFlag are sent.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterOnOff>> SetSelectFilterOnOffTask(byte selectFilter, tOnOffFlag onOffFlag)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetSelectFilterOnOff>();
            if (await _setSelectFilterOnOffLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventSetSelectFilterOnOff);
                result.ReaderErrorCode = await Task.Run(() => _reader.SetSelectFilterOnOff(selectFilter, onOffFlag));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSetSelectFilterOnOff.WaitAsync(_timeout))
                    {
                        // A reply here confirms that the reader handled the switch; the result
                        // holds the handler's data as it stood when the event was signalled.
                        result.ResultData = RRU4DotNetEventHandler.DataSetSelectFilterOnOff;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _setSelectFilterOnOffLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion SetSelectFilterOnOffTask

        #region GPIOAddActionToActionlistTask
        /// <summary>
        /// Appends the bytes in action to the GPIO action list numbered actionlist; the array is
        /// forwarded as given, with no length check here.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGPIOAddActionToActionlist>> GPIOAddActionToActionlistTask(byte actionlist, byte[] action)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGPIOAddActionToActionlist>();
            if (await _gpioAddActionToActionlistLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGPIOAddActionToActionlist);
                // The action array is read by the reader call on the thread pool, so a caller
                // changing it before this await completes could change what is sent.
                result.ReaderErrorCode = await Task.Run(() => _reader.GPIOAddActionToActionlist(actionlist, action));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOAddActionToActionlist.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOAddActionToActionlist;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _gpioAddActionToActionlistLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GPIOAddActionToActionlistTask

        #region GPIOClearActionlistTask
        /// <summary>
        /// Empties the GPIO action list numbered actionlist through a single reader command.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGPIOClearActionlist>> GPIOClearActionlistTask(byte actionlist)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGPIOClearActionlist>();
            if (await _gpioClearActionlistLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGPIOClearActionlist);
                result.ReaderErrorCode = await Task.Run(() => _reader.GPIOClearActionlist(actionlist));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOClearActionlist.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOClearActionlist;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _gpioClearActionlistLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GPIOClearActionlistTask

        #region GPIOAssignInputToActionlistTask
        /// <summary>
        /// Links the given input on ioCard, for the given edge, to an action list; all four bytes
        /// are forwarded unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGPIOAssignInputToActionlist>> GPIOAssignInputToActionlistTask(byte ioCard, byte input, byte edge, byte actionlist)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGPIOAssignInputToActionlist>();
            if (await _gpioAssignInputToActionlistLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGPIOAssignInputToActionlist);
                // The call's return code only reports whether the command was accepted; the
                // outcome comes later through EventGPIOAssignInputToActionlist.
                result.ReaderErrorCode = await Task.Run(() => _reader.GPIOAssignInputToActionlist(ioCard, input, edge, actionlist));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOAssignInputToActionlist.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOAssignInputToActionlist;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _gpioAssignInputToActionlistLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GPIOAssignInputToActionlistTask

        #region ActivateBuzzerTask
        /// <summary>
        /// Sounds the buzzer, passing duration unchanged to the reader; the method returns when the
        /// reader's reply event is signalled or _timeout passes.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructActivateBuzzer>> ActivateBuzzerTask(ushort duration)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructActivateBuzzer>();
            if (await _activateBuzzerLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventActivateBuzzer);
                // A zero or maximum duration is not treated specially here; its meaning is left to
                // the reader.
                result.ReaderErrorCode = await Task.Run(() => _reader.ActivateBuzzer(duration));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventActivateBuzzer.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataActivateBuzzer;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _activateBuzzerLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion ActivateBuzzerTask

        #region GPIOSetOutputTask
        /// <summary>
        /// Drives one output on ioCard, forwarding output and duration unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGPIOSetOutput>> GPIOSetOutputTask(byte ioCard, byte output, ushort duration)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGPIOSetOutput>();
            if (await _gpioSetOutputLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGPIOSetOutput);
                result.ReaderErrorCode = await Task.Run(() => _reader.GPIOSetOutput(ioCard, output, duration));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOSetOutput.WaitAsync(_timeout))
                    {
                        // The result holds the reply that signalled EventGPIOSetOutput, read from
                        // the handler's shared field.
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOSetOutput;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _gpioSetOutputLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GPIOSetOutputTask

        #region GPIOGetIODataTask
        /// <summary>
        /// Reads the input and output data of one IO card through the same lock, send and wait
        /// sequence.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGPIOGetIOData>> GPIOGetIODataTask(byte ioCard)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGPIOGetIOData>();
            if (await _gpioGetIODataLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventGPIOGetIOData);
                result.ReaderErrorCode = await Task.Run(() => _reader.GPIOGetIOData(ioCard));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventGPIOGetIOData.WaitAsync(_timeout))
                    {
                        // The handler's data is returned as it stands when the event is signalled;
                        // no array inside it is copied here, unlike GetSelectFilterDataTask.
                        result.ResultData = RRU4DotNetEventHandler.DataGPIOGetIOData;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _gpioGetIODataLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion GPIOGetIODataTask

        #region CarrierOnOffTask
        /// <summary>
        /// Turns the reader's carrier on or off according to onOffFlag.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructCarrierOnOff>> CarrierOnOffTask(tOnOffFlag onOffFlag)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructCarrierOnOff>();
            if (await _carrierOnOffLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventCarrierOnOff);
                result.ReaderErrorCode = await Task.Run(() => _reader.CarrierOnOff(onOffFlag));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventCarrierOnOff.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataCarrierOnOff;
                    }
                    else
                    {
                        // After a reply timeout the reader may still have applied the command, so
                        // the carrier state is not known from this result.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _carrierOnOffLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion CarrierOnOffTask

        #region SetFrequencyTask
        /// <summary>
        /// Sets the reader frequency; the uint value is forwarded without conversion or range
        /// check.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetFrequency>> SetFrequencyTask(uint frequency)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetFrequency>();
            if (await _setFrequencyLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventSetFrequency);
                result.ReaderErrorCode = await Task.Run(() => _reader.SetFrequency(frequency));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSetFrequency.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetFrequency;
                    }
                    else
                    {
                        // As with every command here, a late reply after this timeout still
                        // signals the event, and the next call clears it with its reset before
                        // sending.
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _setFrequencyLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
        #endregion SetFrequencyTask

        #region SetAntennaTask
        /// <summary>
        /// Selects the antenna given by the antenna byte; the value is forwarded unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetAntenna>> SetAntennaTask(byte antenna)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetAntenna>();
            if (await _setAntennaLock.WaitAsync(_timeout))
            {
                try
                {

                Reset(RRU4DotNetEventHandler.EventSetAntenna);
                result.ReaderErrorCode = await Task.Run(() => _reader.SetAntenna(antenna));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderErrorCode_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSetAntenna.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetAntenna;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _ = _setAntennaLock.Release();
                }
            }
            else
            {
                // Reached when another SetAntennaTask call kept the lock for longer than _timeout.
                result.Timeout = true;
            }
            return result;
        }
        #endregion SetAntennaTask


    }
}
