/*
 * Turns reader commands that report completion through RRU4DotNetEventHandler into awaitable
 * calls, each returning a ResultClass with the reader error code, a timeout flag and the handler's
 * data. Every method follows the same steps: wait up to _timeout for its own lock, reset its
 * event, run the blocking _reader call on the thread pool, and only on REC_NoError wait up to
 * _timeout again before reading the matching static Data field. The event and data fields are
 * static and shared, so the lock keeps overlapping calls of one method from resetting or reading
 * each other's completion. The three HSM methods that return byte arrays pass that array through
 * CopyArray.
 */
using System;
using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Sends a lock command to any tag with the given access password and payload. There are
        /// four outcomes: lock not obtained gives Timeout true and no reader call; a reader error
        /// gives that code with Timeout false and no data; no error and a signalled event gives
        /// DataSyncLockAny; no error and no event within _timeout gives Timeout true.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncLockAny>> SyncLockAnyTask
            (UInt32 password, UInt32 payload)
        {
            // Created before the lock wait so the timeout path still has an object to return;
            // ReaderErrorCode and ResultData keep the values ResultClass starts with until they
            // are assigned below.
            ResultClass<RRU4DotNetEventHandler.StructSyncLockAny> result = new ResultClass<RRU4DotNetEventHandler.StructSyncLockAny>();

            // Waits at most _timeout, and a false result skips the reader entirely. One call can
            // take about two _timeout periods plus however long _reader.SyncLockAny blocks, since
            // that call has no timeout here; with a 5 s _timeout that is more than 10 s.
            if (await _syncLockAnyLock.WaitAsync(_timeout))
            {
                try
                {
                // Reset runs before the command is sent, so a signal left over from an earlier
                // call cannot satisfy the wait below. Doing it after the reader call could also
                // clear a completion that arrived while the call was still running.
                Reset(RRU4DotNetEventHandler.EventSyncLockAny);

                // Task.Run keeps the blocking reader call off the caller's thread. An exception
                // from it comes out of this await, skips the event wait and still reaches the
                // finally that releases the lock.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncLockAny(password, payload));

                // Any other code means the command was not accepted, so no completion event is
                // awaited and ResultData keeps its initial value.
                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    // The data field is read only after a successful wait and while the lock is
                    // still held, so a following call of this method cannot have reset the event
                    // or issued its own command in between.
                    if (await RRU4DotNetEventHandler.EventSyncLockAny.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncLockAny;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                // Release is in finally so that an exception does not leave the lock held, which
                // would make every later call of this method fail its lock wait and report
                // Timeout.
                _syncLockAnyLock.Release();
                }
            }
            else
                result.Timeout = true;

            // A timed-out event wait still carries REC_NoError together with Timeout true, so
            // callers have to check Timeout and not only the error code.
            return result;
        }

        /// <summary>
        /// Same steps as SyncLockAnyTask, but the command addresses the tag identified by epc and
        /// uses its own lock, event and data field.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncLockSpecific>> SyncLockSpecificTask
            (CEPC epc, UInt32 password, UInt32 payload)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncLockSpecific> result = new ResultClass<RRU4DotNetEventHandler.StructSyncLockSpecific>();

            // On this path ReaderErrorCode is never assigned, so a lock timeout and an event
            // timeout are told apart only by whether the code was set.
            if (await _syncLockSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncLockSpecific);

                // The epc object is captured by the lambda and handed to the reader as is; it is
                // not checked for null here.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncLockSpecific(epc, password, payload));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSyncLockSpecific.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncLockSpecific;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                // Released only on the branch that acquired the lock, so a failed wait never adds
                // an extra count.
                _syncLockSpecificLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Writes data words under a mask to any tag, starting at wordPointer in memoryBank, after
        /// authenticating with password. Neither array is checked for null or for matching lengths
        /// before the reader call.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataAny>> SyncWriteMaskedDataAnyTask
            (UInt32 password, tTagMemoryBank memoryBank, UInt32 wordPointer, UInt16[] data, UInt16[] mask)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataAny> result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataAny>();

            if (await _syncWriteMaskedDataAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteMaskedDataAny);

                // The lambda captures the data and mask references, not copies, so a caller that
                // changes those arrays before the task completes changes what the reader receives.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncWriteMaskedDataAny(password, memoryBank, wordPointer, data, mask));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    // Only DataSyncWriteMaskedDataAny is returned; no array inside it is copied,
                    // unlike the HSM methods that call CopyArray.
                    if (await RRU4DotNetEventHandler.EventSyncWriteMaskedDataAny.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteMaskedDataAny;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _syncWriteMaskedDataAnyLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Masked write aimed at the tag given by epc; otherwise the same arguments and steps as
        /// SyncWriteMaskedDataAnyTask, with its own lock and event.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataSpecific>> SyncWriteMaskedDataSpecificTask
            (CEPC epc, UInt32 password, tTagMemoryBank memoryBank, UInt32 wordPointer, UInt16[] data, UInt16[] mask)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataSpecific> result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteMaskedDataSpecific>();

            if (await _syncWriteMaskedDataSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteMaskedDataSpecific);

                result.ReaderErrorCode = await Task.Run(() => _reader.SyncWriteMaskedDataSpecific(epc, password, memoryBank, wordPointer, data, mask));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    // A missing event after a successful reader call is reported as Timeout, not
                    // as an error code.
                    if (await RRU4DotNetEventHandler.EventSyncWriteMaskedDataSpecific.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteMaskedDataSpecific;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                // Released in finally, whether the method returns normally or throws.
                _syncWriteMaskedDataSpecificLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Unmasked write of data to any tag, starting at wordPointer in memoryBank; the array is
        /// passed to the reader unchecked.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataAny>> SyncWriteDataAnyTask
            (UInt32 password, tTagMemoryBank memoryBank, UInt32 wordPointer, UInt16[] data)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataAny> result = new ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataAny>();

            if (await _syncWriteDataAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncWriteDataAny);

                // As with the masked writes, the data array is captured by reference for the
                // thread-pool call.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncWriteDataAny(password, memoryBank, wordPointer, data));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSyncWriteDataAny.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncWriteDataAny;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _syncWriteDataAnyLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Asks the reader's HSM to encrypt plaintext with the key at keyIndex in aesMode, using iv
        /// and diversificationData. It differs from the plain-data commands in that the result's
        /// Ciphertext is rebuilt before it is returned.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMEncrypt>> HSMEncryptTask
            (byte keyIndex, tAESMode aesMode, byte[] plaintext, byte[] iv, byte[] diversificationData)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMEncrypt> result = new ResultClass<RRU4DotNetEventHandler.StructHSMEncrypt>();

            if (await _hsmEncryptLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMEncrypt);

                result.ReaderErrorCode = await Task.Run(() => _reader.HSMEncrypt(keyIndex, aesMode, plaintext, iv, diversificationData));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMEncrypt.WaitAsync(_timeout))
                    {
                        // The handler's value is taken into a local, and only its Ciphertext field
                        // is replaced by what CopyArray returns; every other field is returned as
                        // read from DataHSMEncrypt.
                        RRU4DotNetEventHandler.StructHSMEncrypt dataHSMEncrypt = RRU4DotNetEventHandler.DataHSMEncrypt;
                        dataHSMEncrypt.Ciphertext = CopyArray(RRU4DotNetEventHandler.DataHSMEncrypt.Ciphertext);
                        // The result is assigned while the lock is still held, so the next
                        // HSMEncryptTask call cannot reset the event or replace the handler's data
                        // before this read.
                        result.ResultData = dataHSMEncrypt;
                    }
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmEncryptLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Decrypts ciphertext with the key at keyIndex in aesMode, using iv and
        /// diversificationData, and rebuilds Plaintext the same way HSMEncryptTask rebuilds
        /// Ciphertext.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMDecrypt>> HSMDecryptTask
            (byte keyIndex, tAESMode aesMode, byte[] ciphertext, byte[] iv, byte[] diversificationData)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMDecrypt> result = new ResultClass<RRU4DotNetEventHandler.StructHSMDecrypt>();

            if (await _hsmDecryptLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMDecrypt);

                result.ReaderErrorCode = await Task.Run(() => _reader.HSMDecrypt(keyIndex, aesMode, ciphertext, iv, diversificationData));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMDecrypt.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructHSMDecrypt dataHSMDecrypt = RRU4DotNetEventHandler.DataHSMDecrypt;

                        // The array is read again from DataHSMDecrypt rather than from the local;
                        // both refer to the same array at this point, so the result is the same
                        // either way.
                        dataHSMDecrypt.Plaintext = CopyArray(RRU4DotNetEventHandler.DataHSMDecrypt.Plaintext);

                        result.ResultData = dataHSMDecrypt;
                    }
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmDecryptLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Requests randomDataLength bytes of random data from the HSM. The length, including zero,
        /// is passed to the reader unchecked.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMGetRandomData>> HSMGetRandomDataTask
            (UInt32 randomDataLength)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMGetRandomData> result = new ResultClass<RRU4DotNetEventHandler.StructHSMGetRandomData>();

            if (await _hsmGetRandomDataLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMGetRandomData);

                result.ReaderErrorCode = await Task.Run(() => _reader.HSMGetRandomData(randomDataLength));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMGetRandomData.WaitAsync(_timeout))
                    {
                        RRU4DotNetEventHandler.StructHSMGetRandomData dataHSMGetRandomData = RRU4DotNetEventHandler.DataHSMGetRandomData;

                        // RandomData is the only field passed through CopyArray before the value
                        // is returned.
                        dataHSMGetRandomData.RandomData = CopyArray(RRU4DotNetEventHandler.DataHSMGetRandomData.RandomData);

                        result.ResultData = dataHSMGetRandomData;
                    }
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmGetRandomDataLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }


        /// <summary>
        /// Passes signedChallenge to the HSM's authenticate command and returns the handler's
        /// result as read, without any CopyArray step.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMAuthenticate>> HSMAuthenticateTask
            (byte[] signedChallenge)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMAuthenticate> result = new ResultClass<RRU4DotNetEventHandler.StructHSMAuthenticate>();

            if (await _hsmAuthenticateLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMAuthenticate);

                // signedChallenge is captured by reference for the thread-pool call, so changing
                // it before the task completes changes what the reader receives.
                result.ReaderErrorCode = await Task.Run(() => _reader.HSMAuthenticate(signedChallenge));//HSMAuthenticate

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMAuthenticate.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataHSMAuthenticate;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmAuthenticateLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Sends publicCertificate to the HSM and returns DataHSMSetPublicCertificate once its
        /// event is signalled.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMSetPublicCertificate>> HSMSetPublicCertificateTask
            (byte[] publicCertificate)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMSetPublicCertificate> result = new ResultClass<RRU4DotNetEventHandler.StructHSMSetPublicCertificate>();

            if (await _hsmSetPublicCertificateLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMSetPublicCertificate);

                // The certificate bytes are passed unchecked; a null or empty array reaches the
                // reader as given.
                result.ReaderErrorCode = await Task.Run(() => _reader.HSMSetPublicCertificate(publicCertificate));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMSetPublicCertificate.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataHSMSetPublicCertificate;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmSetPublicCertificateLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Sets the HSM wrapping key from wrappingKey and iv under hsmWrappingAlgorithm, following
        /// the same lock, reset, call and wait steps.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMSetWrappingKey>> HSMSetWrappingKeyTask
            (byte[] wrappingKey, byte[] iv, tHSMWrappingAlgorithm hsmWrappingAlgorithm)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMSetWrappingKey> result = new ResultClass<RRU4DotNetEventHandler.StructHSMSetWrappingKey>();

            if (await _hsmSetWrappingKeyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMSetWrappingKey);

                result.ReaderErrorCode = await Task.Run(() => _reader.HSMSetWrappingKey(wrappingKey, iv, hsmWrappingAlgorithm));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    // If the reader accepts the command but the event is not signalled within
                    // _timeout, the caller gets Timeout true and no confirmation data.
                    if (await RRU4DotNetEventHandler.EventHSMSetWrappingKey.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataHSMSetWrappingKey;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmSetWrappingKeyLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Loads aesKey into the HSM slot at keyIndex, wrapped according to hsmWrappingAlgorithm
        /// with iv. It has its own lock, so it is not serialized with HSMSetWrappingKeyTask by this
        /// code.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructHSMSetAESKey>> HSMSetAESKeyTask
            (byte keyIndex, byte[] aesKey, byte[] iv, tHSMWrappingAlgorithm hsmWrappingAlgorithm)
        {
            ResultClass<RRU4DotNetEventHandler.StructHSMSetAESKey> result = new ResultClass<RRU4DotNetEventHandler.StructHSMSetAESKey>();

            if (await _hsmSetAESKeyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventHSMSetAESKey);

                result.ReaderErrorCode = await Task.Run(() => _reader.HSMSetAESKey(keyIndex, aesKey, iv, hsmWrappingAlgorithm));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventHSMSetAESKey.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataHSMSetAESKey;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _hsmSetAESKeyLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Sends the SJ5511 activate secure mode command to any tag with password and the rfu byte,
        /// which is passed through unchanged.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeAny>> SyncSJ5511ActivateSecureModeAnyTask
            (UInt32 password, byte rfu)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeAny> result = new ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeAny>();

            if (await _syncSJ5511ActivateSecureModeAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncSJ5511ActivateSecureModeAny);

                result.ReaderErrorCode = await Task.Run(() => _reader.SyncSJ5511ActivateSecureModeAny(password, rfu));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    // The handler data is returned as read, with no array copy.
                    if (await RRU4DotNetEventHandler.EventSyncSJ5511ActivateSecureModeAny.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncSJ5511ActivateSecureModeAny;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _syncSJ5511ActivateSecureModeAnyLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Addresses the tag identified by epc; otherwise the same arguments and steps as
        /// SyncSJ5511ActivateSecureModeAnyTask, with its own lock and event.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeSpecific>> SyncSJ5511ActivateSecureModeSpecificTask
            (CEPC epc, UInt32 password, byte rfu)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeSpecific> result = new ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511ActivateSecureModeSpecific>();

            if (await _syncSJ5511ActivateSecureModeSpecificLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncSJ5511ActivateSecureModeSpecific);

                result.ReaderErrorCode = await Task.Run(() => _reader.SyncSJ5511ActivateSecureModeSpecific(epc, password, rfu));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSyncSJ5511ActivateSecureModeSpecific.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncSJ5511ActivateSecureModeSpecific;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                // Released in finally, so a failed command does not block later calls of this
                // method.
                _syncSJ5511ActivateSecureModeSpecificLock.Release();
                }
            }
            else
                result.Timeout = true;

            return result;
        }

        /// <summary>
        /// Sends the SJ5511 authenticate OBU command to any tag with password, the tc flag, the rfu
        /// byte and the r96 array, then waits for the handler's result.
        /// </summary>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUAny>> SyncSJ5511AuthenticateOBUAnyTask
            (UInt32 password, bool tc, byte rfu, byte[] r96)
        {
            ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUAny> result = new ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUAny>();

            if (await _syncSJ5511AuthenticateOBUAnyLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventSyncSJ5511AuthenticateOBUAny);

                // r96 is captured by reference and not checked for null or length before the
                // reader call.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncSJ5511AuthenticateOBUAny(password, tc, rfu, r96));

                if (result.ReaderErrorCode == tReaderErrorCode.REC_NoError)
                {
                    if (await RRU4DotNetEventHandler.EventSyncSJ5511AuthenticateOBUAny.WaitAsync(_timeout))
                        result.ResultData = RRU4DotNetEventHandler.DataSyncSJ5511AuthenticateOBUAny;
                    else
                        result.Timeout = true;
                }
                }
                finally
                {
                _syncSJ5511AuthenticateOBUAnyLock.Release();
                }
            }
            else
                result.Timeout = true;

            // The result is returned without copying any array inside
            // DataSyncSJ5511AuthenticateOBUAny.
            return result;
        }
    }
}
