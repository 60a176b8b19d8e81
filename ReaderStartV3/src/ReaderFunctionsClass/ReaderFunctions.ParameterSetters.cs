/*
 * Wraps reader parameter commands as awaitable calls that each return a ResultClass. These cover
 * factory defaults, profile, config-ID parameters, default parameter set, extended result flags,
 * cable loss and antenna gain, ETSI channel lists, port multiplexing, communication standard,
 * initial Q, and sel, session and target. Every method takes its own lock within _timeout, clears
 * its event in RRU4DotNetEventHandler, and runs the blocking _reader call on the thread pool. Only
 * on ReaderSuccess does it wait for the handler to signal that event and then read the handler's
 * matching static Data field. Timeout is set both when the lock can't be taken and when the event
 * isn't signaled in time. A separate lock per method keeps two calls of the same kind from sharing
 * one event and one data field at once.
 */
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.Threading.Tasks;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Passes allParameterSets and parameterSet to the reader exactly as given; nothing here
        /// decides how parameterSet is treated when allParameterSets is true.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructLoadFactoryDefaults>> LoadFactoryDefaultsAsync(bool allParameterSets, byte parameterSet)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructLoadFactoryDefaults>();

            // Waits at most _timeout for this method's lock; a false return means the lock stayed
            // unavailable, so the method returns at once with Timeout set and never contacts the
            // reader.
            if (await _loadFactoryDefaultsLock.WaitAsync(_timeout))
            {
                try
                {
                // Clearing the event before sending the command matters. A signal left over from
                // an earlier call, whose confirmation arrived after that call had already timed
                // out, would otherwise satisfy the wait below at once and hand back the earlier
                // call's data.
                Reset(RRU4DotNetEventHandler.EventLoadFactoryDefaults);

                // Task.Run keeps the blocking reader call off the caller's thread; the returned
                // code only says whether the command was accepted, and the data is taken later
                // from the event handler.
                result.ReaderErrorCode = await Task.Run(() => _reader.LoadFactoryDefaults(allParameterSets, parameterSet));

                // On any code other than ReaderSuccess no confirmation is awaited, so ResultData
                // keeps its default and Timeout stays false; callers must check ReaderErrorCode
                // before trusting ResultData.
                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    // The same _timeout bounds this second wait, so one call can take about twice
                    // _timeout plus the time of the reader call itself.
                    if (await RRU4DotNetEventHandler.EventLoadFactoryDefaults.WaitAsync(_timeout))
                    {
                        // DataLoadFactoryDefaults is a static field shared by every caller;
                        // reading it while the lock is still held stops another call of this
                        // method from overwriting it first.
                        result.ResultData = RRU4DotNetEventHandler.DataLoadFactoryDefaults;
                    }
                    else
                    {
                        // In this case ReaderErrorCode is ReaderSuccess yet Timeout is true: the
                        // reader accepted the command but its confirmation did not arrive within
                        // _timeout.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                // Release runs only on the branch where the lock was acquired, so a failed wait
                // never releases; the finally also runs if the reader call throws, and that
                // exception still reaches the caller.
                _loadFactoryDefaultsLock.Release();
                }
            }
            else
            {
                // The reader is never called on this path, so ReaderErrorCode keeps whatever value
                // a new ResultClass starts with.
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// Follows the same lock, reset, send and confirm sequence with _setProfileLock,
        /// EventSetProfile and DataSetProfile.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetProfile>> SetProfileTask(byte profile)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetProfile>();

            if (await _setProfileLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetProfile);

                // No range check is made on the profile byte here; it goes to the reader
                // unchanged.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetProfile(profile));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetProfile.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetProfile;
                    }
                    else
                    {
                        // The command was accepted but unconfirmed, so the caller cannot tell from
                        // this result whether the profile actually changed.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setProfileLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// configID chooses which reader parameter receives value; both are forwarded unchanged,
        /// and the confirmation is read from DataSetParameterByConfigID.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID>> SetParameterByConfigIDTask(tConfigId configID, uint value)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetParameterByConfigID>();

            if (await _setParameterByConfigIDLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetParameterByConfigID);

                // The lambda captures configID and value and runs on a thread-pool thread while
                // this method awaits it.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetParameterByConfigId(configID, value));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetParameterByConfigID.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetParameterByConfigID;
                    }
                    else
                    {
                        // A late confirmation will leave EventSetParameterByConfigID set until the
                        // next call of this method resets it.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setParameterByConfigIDLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// Same sequence using _setDefaultParameterSetLock and EventSetDefaultParameterSet;
        /// parameterSet is forwarded without a range check.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetDefaultParameterSet>> SetDefaultParameterSetTask(byte parameterSet)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetDefaultParameterSet>();

            if (await _setDefaultParameterSetLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetDefaultParameterSet);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetDefaultParameterSet(parameterSet));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetDefaultParameterSet.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetDefaultParameterSet;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                // Each method releases only its own lock, so a slow call here never blocks the
                // other methods, which use different locks and events.
                _setDefaultParameterSetLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// The mask value is forwarded as given; combining flags is left to the caller building
        /// tExtendedResultFlagMask.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetExtendedResultFlag>> SetExtendedResultFlagTask(tExtendedResultFlagMask extendedResultFlag)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetExtendedResultFlag>();

            if (await _setExtendedResultFlagLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetExtendedResultFlag);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetExtendedResultFlag(extendedResultFlag));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    // Only an event signaled after the Reset above counts as this call's
                    // confirmation.
                    if (await RRU4DotNetEventHandler.EventSetExtendedResultFlag.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetExtendedResultFlag;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setExtendedResultFlagLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// This method reads rather than writes: the port byte is the only input, and the read-back
        /// values come from DataGetCableLossAndAntennaGain.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetCableLossAndAntennaGain>> GetCableLossAndAntennaGainTask(byte port)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetCableLossAndAntennaGain>();

            if (await _getCableLossAndAntennaGainLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetCableLossAndAntennaGain);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetCableLossAndAntennaGain(port));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventGetCableLossAndAntennaGain.WaitAsync(_timeout))
                    {
                        // The read values are only as current as the last event the handler stored
                        // before the signal.
                        result.ResultData = RRU4DotNetEventHandler.DataGetCableLossAndAntennaGain;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _getCableLossAndAntennaGainLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;
        }
        /// <summary>
        /// Same sequence as the others, but the channel list in the received data is handled
        /// separately before it is returned.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetETSIPortChannelList>> GetETSIPortChannelListTask(byte port)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructGetETSIPortChannelList>();

            if (await _getETSIPortChannelListLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetETSIPortChannelList);

                result.ReaderErrorCode = await Task.Run(() => _reader.GetETSIPortChannelList(port));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventGetETSIPortChannelList.WaitAsync(_timeout))
                    {
                        // resultData starts from the handler's current value of
                        // DataGetETSIPortChannelList.
                        var resultData = RRU4DotNetEventHandler.DataGetETSIPortChannelList;
                        // ChannelList is then replaced with what CopyArray returns for the
                        // handler's list, while the lock is still held; this is the only method
                        // here that changes the received data before returning it.
                        resultData.ChannelList = CopyArray(RRU4DotNetEventHandler.DataGetETSIPortChannelList.ChannelList);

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
                _getETSIPortChannelListLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// cableLoss is unsigned (byte, 0 to 255) while antennaGain is signed (sbyte, -128 to 127);
        /// both are forwarded without conversion together with port.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetCableLossAndAntennaGain>> SetCableLossAndAntennaGainTask(byte port, byte cableLoss, sbyte antennaGain)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetCableLossAndAntennaGain>();

            if (await _setCableLossAndAntennaGainLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetCableLossAndAntennaGain);

                // All three values go out in one reader command and are confirmed by a single
                // EventSetCableLossAndAntennaGain signal.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetCableLossAndAntennaGain(port, cableLoss, antennaGain));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetCableLossAndAntennaGain.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetCableLossAndAntennaGain;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setCableLossAndAntennaGainLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// The entry array is handed to the reader as is, with no null or length check made here.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetPortMultiplexSequenceAndExposureTime>> SetPortMultiplexSequenceAndExposureTimeTask(tPortMultiplexAndExposureTimeListEntry[] portMultiplexAndExposureTimeList)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetPortMultiplexSequenceAndExposureTime>();

            if (await _setPortMultiplexSequenceAndExposureTimeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetPortMultiplexSequenceAndExposureTime);

                // The reader call runs on another thread while this method awaits, so the array
                // the caller passed is still in use until the task completes.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetPortMultiplexSequenceAndExposureTime(portMultiplexAndExposureTimeList));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetPortMultiplexSequenceAndExposureTime.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetPortMultiplexSequenceAndExposureTime;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setPortMultiplexSequenceAndExposureTimeLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// Same sequence with _setCommunicationStandardLock and EventSetCommunicationStandard; the
        /// tCommunicationStandard value is forwarded unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetCommunicationStandard>> SetCommunicationStandardTask(tCommunicationStandard communicationStandard)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetCommunicationStandard>();

            if (await _setCommunicationStandardLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetCommunicationStandard);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetCommunicationStandard(communicationStandard));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetCommunicationStandard.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetCommunicationStandard;
                    }
                    else
                    {
                        // The result then holds ReaderSuccess together with Timeout true and no
                        // confirmation data.
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setCommunicationStandardLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// port and channelList are forwarded with no null or length check on the list.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetETSIPortChannelList>> SetETSIPortChannelListTask(byte port, byte[] channelList)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetETSIPortChannelList>();

            if (await _setETSIPortChannelListLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetETSIPortChannelList);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetETSIPortChannelList(port, channelList));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetETSIPortChannelList.WaitAsync(_timeout))
                    {
                        // Unlike GetETSIPortChannelListTask, the confirmation data is returned
                        // without any separate handling of arrays.
                        result.ResultData = RRU4DotNetEventHandler.DataSetETSIPortChannelList;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setETSIPortChannelListLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// Same sequence with _setInitialQLock and EventSetInitialQ; initialQ is forwarded without
        /// a range check.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetInitialQ>> SetInitialQTask(byte initialQ)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetInitialQ>();

            if (await _setInitialQLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetInitialQ);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetInitialQ(initialQ));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetInitialQ.WaitAsync(_timeout))
                    {
                        // DataSetInitialQ is read after the signal, so it reflects the
                        // confirmation stored by the handler for this command.
                        result.ResultData = RRU4DotNetEventHandler.DataSetInitialQ;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setInitialQLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }

            return result;

        }
        /// <summary>
        /// sel, session and target are sent together in one reader command and confirmed by a
        /// single EventSetSelSessionAndTarget signal.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetSelSessionAndTarget>> SetSelSessionAndTargetTask(byte sel, byte session, byte target)
        {
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetSelSessionAndTarget>();

            if (await _setSelSessionAndTargetLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSetSelSessionAndTarget);

                result.ReaderErrorCode = await Task.Run(() => _reader.SetSelSessionAndTarget(sel, session, target));

                if (result.ReaderErrorCode == tReaderErrorCode.ReaderSuccess)
                {
                    if (await RRU4DotNetEventHandler.EventSetSelSessionAndTarget.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataSetSelSessionAndTarget;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }

                }
                finally
                {
                _setSelSessionAndTargetLock.Release();
                }
            }
            else
            {
                // As in every method here, a lock wait that runs out leaves ResultData unset and
                // only Timeout reports the failure.
                result.Timeout = true;
            }

            return result;
        }
    }
}
