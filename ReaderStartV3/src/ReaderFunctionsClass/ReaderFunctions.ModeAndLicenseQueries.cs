/*
 * Queries the reader for its LED mode, license key, operating mode, noise value, and port
 * multiplex sequence with exposure time, each through one shared pattern. A method takes its own
 * per-query lock within _timeout, resets that query's event, and sends the request to _reader on a
 * worker thread. When the reader accepts the request, the method waits on the event for the reply
 * and then copies it from the matching static data field in RRU4DotNetEventHandler. Every outcome
 * comes back in a ResultClass as the reader's error code, the data, or the Timeout flag.
 */
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        ///  Get the LED mode of the reader.
        /// </summary>
        /// <returns>A StructGetLEDMode object indicating the result of the operation.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetLEDMode>> GetLEDMode()
        {
            var resultClass = new ResultClass<RRU4DotNetEventHandler.StructGetLEDMode>();

            // If the lock can't be taken within _timeout, the method returns at once with Timeout
            // set, no request sent, and ReaderErrorCode left at its initial value.
            if (await _getLEDModeLock.WaitAsync(_timeout))
            {
                try
                {
                // The event is reset before the request goes out, so a signal left from an earlier
                // reply can't be taken as the answer to this one; resetting after the call could
                // wipe out a reply that arrived quickly.
                Reset(RRU4DotNetEventHandler.EventGetLEDMode);
                // The reader call runs on the thread pool so the caller isn't blocked; its return
                // code only says whether the request was accepted, while the data arrives later
                // through the event.
                resultClass.ReaderErrorCode = await Task.Run(() => _reader.GetLEDMode());

                // A non-success code is returned as it is, with Timeout false and ResultData
                // unset.
                if (resultClass.ReaderErrorCode == tReaderErrorCode.RREC_Success)
                {
                    // The reply wait has its own _timeout, so one call can take up to one _timeout
                    // for the lock, plus the reader call, plus another _timeout for the reply.
                    if (await RRU4DotNetEventHandler.EventGetLEDMode.WaitAsync(_timeout))
                    {
                        // ResultData is read from a static field; holding the lock until after
                        // this read keeps a second GetLEDMode call from resetting the event or
                        // starting a new request in between.
                        resultClass.ResultData = RRU4DotNetEventHandler.DataGetLEDMode;
                    }
                    else
                        resultClass.Timeout = true;
                }

                }
                finally
                {
                // Release sits in finally and is reached only when the lock was taken, so the
                // count stays balanced even if the reader call throws.
                _getLEDModeLock.Release();
                }
            }
            else
                resultClass.Timeout = true;

            // Callers should check Timeout and ReaderErrorCode before using ResultData, which is
            // filled only when the request succeeded and the reply arrived in time.
            return resultClass;
        }

        /// <summary>
        /// Asynchronously retrieves the license key from the device.
        /// </summary>
        /// <returns>
        /// A <see cref="ResultClass{T}"/> representing the outcome of the operation.
        /// </returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetLicenseKey>> GetLicenseKeyTask()
        {
            var resultClass = new ResultClass<RRU4DotNetEventHandler.StructGetLicenseKey>();

            // This method uses _getLicenseKeyLock and EventGetLicenseKey, so license key reads are
            // serialized among themselves but are not held back by the locks of the other queries.
            if (await _getLicenseKeyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetLicenseKey);
                resultClass.ReaderErrorCode = await Task.Run(() => _reader.GetLicenseKey());

                if (resultClass.ReaderErrorCode == tReaderErrorCode.RREC_Success)
                {
                    // A timeout here leaves ReaderErrorCode at RREC_Success while Timeout is true,
                    // so an accepted request alone doesn't mean data was received.
                    if (await RRU4DotNetEventHandler.EventGetLicenseKey.WaitAsync(_timeout))
                    {
                        resultClass.ResultData = RRU4DotNetEventHandler.DataGetLicenseKey;
                    }
                    else
                        resultClass.Timeout = true;
                }

                }
                finally
                {
                _getLicenseKeyLock.Release();
                }
            }
            else
                resultClass.Timeout = true;

            return resultClass;
        }

        /// <summary>
        /// Gets the current mode of the reader.
        /// </summary>
        /// <returns>A ResultClass object containing the StructGetMode data if successful, or indicating a timeout or error.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetMode>> GetModeTask()
        {
            var resultClass = new ResultClass<RRU4DotNetEventHandler.StructGetMode>();

            // Because each query has its own lock, a slow GetMode reply doesn't hold the lock that
            // a noise or LED query waits on.
            if (await _getModeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetMode);
                resultClass.ReaderErrorCode = await Task.Run(() => _reader.GetMode());

                if (resultClass.ReaderErrorCode == tReaderErrorCode.RREC_Success)
                {
                    if (await RRU4DotNetEventHandler.EventGetMode.WaitAsync(_timeout))
                    {
                        resultClass.ResultData = RRU4DotNetEventHandler.DataGetMode;
                    }
                    else
                        resultClass.Timeout = true;
                }

                }
                finally
                {
                _getModeLock.Release();
                }
            }
            else
                resultClass.Timeout = true;

            return resultClass;
        }

        /// <summary>
        /// Get the noise value from the reader.
        /// </summary>
        /// <returns>A ResultClass object containing the noise value data.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetNoiseValue>> GetNoiseValueTask()
        {
            var resultClass = new ResultClass<RRU4DotNetEventHandler.StructGetNoiseValue>();

            if (await _getNoiseValueLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetNoiseValue);
                resultClass.ReaderErrorCode = await Task.Run(() => _reader.GetNoiseValue());

                if (resultClass.ReaderErrorCode == tReaderErrorCode.RREC_Success)
                {
                    // A noise reply that doesn't arrive within _timeout yields Timeout true and no
                    // data, not an error code.
                    if (await RRU4DotNetEventHandler.EventGetNoiseValue.WaitAsync(_timeout))
                    {
                        resultClass.ResultData = RRU4DotNetEventHandler.DataGetNoiseValue;
                    }
                    else
                        resultClass.Timeout = true;
                }

                }
                finally
                {
                _getNoiseValueLock.Release();
                }
            }
            else
                resultClass.Timeout = true;

            return resultClass;
        }

        /// <summary>
        /// Get the port multiplex sequence and exposure time.
        /// </summary>
        /// <returns>A ResultClass object containing the operation result and the sequence and exposure time data.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructGetPortMultiplexSequenceAndExposureTime>> GetPortMultiplexSequenceAndExposureTimeTask()
        {
            var resultClass = new ResultClass<RRU4DotNetEventHandler.StructGetPortMultiplexSequenceAndExposureTime>();

            // The sequence and the exposure time come from one request and one reply struct, not
            // from two separate reads.
            if (await _getPortMultiplexSequenceAndExposureTimeLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventGetPortMultiplexSequenceAndExposureTime);
                resultClass.ReaderErrorCode = await Task.Run(() => _reader.GetPortMultiplexSequenceAndExposureTime());

                if (resultClass.ReaderErrorCode == tReaderErrorCode.RREC_Success)
                {
                    if (await RRU4DotNetEventHandler.EventGetPortMultiplexSequenceAndExposureTime.WaitAsync(_timeout))
                    {
                        resultClass.ResultData = RRU4DotNetEventHandler.DataGetPortMultiplexSequenceAndExposureTime;
                    }
                    else
                        resultClass.Timeout = true;
                }

                }
                finally
                {
                _getPortMultiplexSequenceAndExposureTimeLock.Release();
                }
            }
            else
                resultClass.Timeout = true;

            return resultClass;
        }

    }
}
