/*
 * Turns reader commands into awaitable calls. Each command gets its own single-slot semaphore, and
 * each call waits for the event handler to signal the reader's reply. A Task method takes its
 * command's lock within _timeout, drains the matching handler event with Reset, and runs the
 * blocking _reader call on the thread pool. On NoError it waits on the event again and copies the
 * handler's static Data field into a ResultClass. The lock is held from the reset until the data
 * is copied, so two calls through the same wrapper cannot consume each other's reply signal or
 * data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Outcome of one wrapped command. There are four cases. If the lock was not taken, Timeout
        /// is true, the default error code remains and ResultData is default(T). If the driver
        /// returned an error, Timeout is false, that code is stored and there is no data. If the
        /// reply did not come, Timeout is true with NoError. On success the code is NoError and the
        /// data is set.
        /// </summary>
        public class ResultClass<T>
        {
            public bool Timeout { get; set; } = false;
            /// <summary>
            /// This non-NoError default stays when the lock wait fails, so a caller that only tests
            /// for NoError still sees a lock timeout as failure.
            /// </summary>
            public tReaderErrorCode ReaderErrorCode { get; set; } = tReaderErrorCode.CommandNotAllowedInCurrentProfile;
            /// <summary>
            /// Filled only after the reply event was signaled, from the handler's Data field for
            /// that command; every other path leaves default(T).
            /// </summary>
            public T ResultData { get; set; }
        }

        /// <summary>
        /// Same shape as ResultClass, but the data is a raw byte array and a tResultFlag sits next
        /// to the error code.
        /// </summary>
        public class AppResultClass
        {
            public bool Timeout { get; set; } = false;
            /// <summary>
            /// Has no initializer, so it starts at the enum's default value until someone sets it.
            /// </summary>
            public tResultFlag ResultFlag { get; set; }
            public tReaderErrorCode ReaderErrorCode { get; set; } = tReaderErrorCode.CommandNotAllowedInCurrentProfile;
            public byte[] ResultData { get; set; }
        }

        /// <summary>
        /// Limit in milliseconds, used twice per call: once to take the command lock and once to
        /// wait for the reply event. One call can therefore block for about 5000 + 5000 ms, plus
        /// the time the driver call itself takes.
        /// </summary>
        private static int _timeout = 5000;
        /// <summary>
        /// Limit in milliseconds, 30 s, six times the normal _timeout.
        /// </summary>
        private static int _flashTimeout = 30000;

        /// <summary>
        /// Every command has its own semaphore with initial count 1 and no maximum. Calls of the
        /// same command run one at a time, while different commands don't block each other through
        /// these locks. Without a maximum count, an unpaired Release would raise the count to 2 and
        /// let two callers in, so each Release must follow a successful WaitAsync.
        /// </summary>
        private static readonly SemaphoreSlim _getModeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setModeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getActiveParameterSetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setActiveParameterSetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _saveActiveParameterSetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getDefaultParameterSetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getAntennaListLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _rebootSystemLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getErrorStatusLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _clearErrorStatusLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getSwVersionLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getDeviceSerialNumberLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getDeviceTypeNumberLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getCommunicationStandardListLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getCommunicationStandardLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _readerCustomCommandLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandAuthenticateLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txSJ5511AuthenticateOBULock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandCustomCommandLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getERPPowerLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setERPPowerLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getHwVersionLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getProfileListLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _loadFactoryDefaultsLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setProfileLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setParameterByConfigIDLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setDefaultParameterSetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getExtendedResultFlagLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setExtendedResultFlagLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncGetEPCsSyncLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncGetRawEPCsSyncLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncGetTagRateLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncStopCommandLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getCableLossAndAntennaGainLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getPortMultiplexSequenceAndExposureTimeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getProfileLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getETSIPortChannelListLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getInitialQLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getSelSessionAndTargetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setCableLossAndAntennaGainLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setPortMultiplexSequenceAndExposureTimeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setCommunicationStandardLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setETSIPortChannelListLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setInitialQLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setSelSessionAndTargetLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getParameterByConfigIDLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getSelectFilterDataLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setSelectFilterDataLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getSelectFilterOnOffLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setSelectFilterOnOffLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioAddActionToActionlistLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioClearActionlistLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioAssignInputToActionlistLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _activateBuzzerLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioSetOutputLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioGetIODataLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _carrierOnOffLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setFrequencyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setAntennaLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getNoiseValueLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _measureTxPowerLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _measureRxPowerLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _measureVSWRLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getTemperatureLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getTimeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getUptimeInMillisecondsLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getUptimeInSecondsLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setTimeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getLicenseKeyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setLicenseKeyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _firmwareUpdatePrepareLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _firmwareUpdateTransmitDataLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _firmwareUpdateFlashLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncGetEPCsLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncRSSILEDBarSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncAuthenticateSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncAuthenticateAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncUntraceableSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadDataAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadDataSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadDataUntilEndOfBankSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncMultiReadDataSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadAndAuthenticateSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadVarAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadVarSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteDataSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadAfterWriteAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadAfterWriteSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteEPCToSingleTagLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteEPCSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandBlockWriteLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandWriteLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandReqRNLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandReadLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadDataUntilEndOfBankAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncMultiReadDataAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncReadAndAuthenticateAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getLEDModeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setLEDModeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncReadDataUntilEndOfBankAnySyncLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncMultiReadDataAnySyncLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _aSyncReadAndAuthenticateAnySyncLock = new SemaphoreSlim(1);
        /// <summary>
        /// Same single-slot pattern; these locks carry feature names instead of single reader
        /// command names.
        /// </summary>
        private static readonly SemaphoreSlim _accessManagerSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _torvozoEthernetSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _tagBlowerSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _profinetIOSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _sj5511SemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _moBiLEGarrinoSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _jalteviaAppSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _rru4ConfiguratorSemaphoreSlim = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _kraiInitializePortLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _kraiGetPortInfoLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _kraiSetLEDLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _kraiGetSwVersionLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _startInventoryLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _openSpecificTagLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _openNoninventoriedTagLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _openNoninventoriedTagAndSJ5511AuthenticateOBULock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _directBulkGetEPCsLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setConfigPasswordLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _enterConfigPasswordLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioGetActionlistLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _gpioSetActionlistLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setLEDLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncBlockPermalockAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncBlockPermalockSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncKillAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncKillSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncLockAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncLockSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteMaskedDataAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteMaskedDataSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncWriteDataAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmEncryptLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmDecryptLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmGetRandomDataLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmGetChallengeLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmAuthenticateLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmSetPublicCertificateLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmSetWrappingKeyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _hsmSetAESKeyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncSJ5511ActivateSecureModeAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncSJ5511ActivateSecureModeSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncSJ5511AuthenticateOBUAnyLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _syncSJ5511AuthenticateOBUSpecificLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _txGen2CommandSelectLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _selectFrequencyAndSwitchCarrierOnLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _getQueryXYLock = new SemaphoreSlim(1);
        private static readonly SemaphoreSlim _setQueryXYLock = new SemaphoreSlim(1);

        /// <summary>
        /// Sends a sync sj 5511 authenticate obu specific asynchronously.
        /// </summary>
        /// <param name="epc">The epc</param>
        /// <param name="password">The password</param>
        /// <param name="tc">The tc</param>
        /// <param name="rfu">The rfu</param>
        /// <param name="r96">The r96</param>
        /// <returns>A task.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUSpecific>> SyncSJ5511AuthenticateOBUSpecificTask(CEPC epc, uint password, bool tc, byte rfu, byte[] r96)
        {
            // A fresh result per call, so no data or flags carry over from an earlier call of the
            // same command.
            var result = new ResultClass<RRU4DotNetEventHandler.StructSyncSJ5511AuthenticateOBUSpecific>();

            // WaitAsync with a millisecond limit returns false instead of throwing when the slot
            // stays taken for 5000 ms. In that case the else branch reports Timeout without
            // calling the reader and without releasing a lock it does not hold.
            if (await _syncSJ5511AuthenticateOBUSpecificLock.WaitAsync(_timeout) == true)
            {
                // Clears any signal left over, for example a reply that arrived after an earlier
                // call had already timed out. This way the wait below can only succeed on a signal
                // released after this point, not on a stale one.
                RRU4DotNetEventHandler.EventSyncSJ5511AuthenticateOBUSpecific.Reset();

                try
                {
                // Task.Run keeps the synchronous driver call off the caller's thread; its return
                // code is stored whether or not it is NoError.
                result.ReaderErrorCode = await Task.Run(() => _reader.SyncSJ5511AuthenticateOBUSpecific(epc, password, tc, rfu, r96));
                // Only NoError means the reader took the command and a reply event is expected;
                // any other code returns at once with Timeout false and no data.
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // The handler's Data field is read while this command's lock is still held, so
                    // a following call of the same command cannot reset the event and overwrite
                    // the data first. If no signal comes within 5000 ms, Timeout is set while
                    // ReaderErrorCode stays NoError.
                    if (await RRU4DotNetEventHandler.EventSyncSJ5511AuthenticateOBUSpecific.WaitAsync(_timeout) == true)
                        result.ResultData = RRU4DotNetEventHandler.DataSyncSJ5511AuthenticateOBUSpecific;
                    else
                        result.Timeout = true;
                }

                }
                finally
                {
                // The release is in a finally block, so a throwing driver call does not leave the
                // lock taken for later calls of this command.
                _syncSJ5511AuthenticateOBUSpecificLock.Release();
                }
            }
            else
            {
                // Lock not acquired, so the reader is never called; ReaderErrorCode keeps its
                // default and ResultData stays default.
                result.Timeout = true;
            }

            // All paths return a result object; none of them throws for a timeout or a reader
            // error code.
            return result;
        }

        /// <summary>
        /// Drains a semaphore to a count of zero by calling Wait once for each free slot. Example:
        /// CurrentCount 2 leads to two Wait calls, each returning at once, ending at 0. With
        /// CurrentCount 0 the loop body never runs. Being an extension method, it needs the
        /// enclosing class to be static and non-generic, which ReaderFunctions is.
        /// </summary>
        static void Reset(this SemaphoreSlim semaphoreSlim)
        {
            // CurrentCount is checked again before every Wait, so the loop stops as soon as no
            // slot is left.
            while (semaphoreSlim.CurrentCount > 0)
            {
                semaphoreSlim.Wait();
            }
        }

        /// <summary>
        /// Txes the gen2 command select.
        /// </summary>
        /// <param name="target">The target</param>
        /// <param name="action">The action</param>
        /// <param name="tagMemoryBank">The tagMemoryBank</param>
        /// <param name="pointer">The pointer</param>
        /// <param name="maskBitLength">The maskBitLength</param>
        /// <param name="mask">The mask</param>
        /// <returns>A Task.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandSelect>> TxGen2CommandSelectTask(byte target, byte action, tTagMemoryBank tagMemoryBank, uint pointer, byte maskBitLength, byte[] mask)
        {
            // Same pattern as the authenticate wrapper above, but with the select command's own
            // lock, event and data field.
            var result = new ResultClass<RRU4DotNetEventHandler.StructTxGen2CommandSelect>();

            // This lock covers only the select command, so a select can run at the same time as
            // another wrapped command such as the SJ5511 authenticate call.
            if (await _txGen2CommandSelectLock.WaitAsync(_timeout) == true)
            {
                // The reset must come before the driver call. If it ran after, a reply that
                // arrives quickly could be drained and the wait below would time out although the
                // reader answered.
                RRU4DotNetEventHandler.EventTxGen2CommandSelect.Reset();

                try
                {
                // All six arguments go to the driver unchanged; no check is made here that
                // maskBitLength matches the length of mask.
                result.ReaderErrorCode = await Task.Run(() => _reader.TxGen2CommandSelect(target, action, tagMemoryBank, pointer, maskBitLength, mask));
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // A signal means the handler stored the select reply; that value is copied
                    // while the lock is still held.
                    if (await RRU4DotNetEventHandler.EventTxGen2CommandSelect.WaitAsync(_timeout) == true)
                        result.ResultData = RRU4DotNetEventHandler.DataTxGen2CommandSelect;
                    else
                        result.Timeout = true;
                }

                }
                finally
                {
                // This frees the select lock for the next caller, also when the driver call
                // throws.
                _txGen2CommandSelectLock.Release();
                }
            }
            else
            {
                // The lock stayed taken for the full _timeout, so the select command was never
                // sent.
                result.Timeout = true;
            }

            return result;
        }

        /// <summary>
        /// Selects the frequency and switch carrier on asynchronously.
        /// </summary>
        /// <returns>A task.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSelectFrequencyAndSwitchCarrierOn>> SelectFrequencyAndSwitchCarrierOnTask()
        {
            // Result for a command with no arguments; the reply data comes only from the handler's
            // field.
            var result = new ResultClass<RRU4DotNetEventHandler.StructSelectFrequencyAndSwitchCarrierOn>();

            if (await _selectFrequencyAndSwitchCarrierOnLock.WaitAsync(_timeout) == true)
            {
                // Here the reset is inside the try, so the finally block releases the lock even if
                // draining the event throws.
                try
                {
                RRU4DotNetEventHandler.EventSelectFrequencyAndSwitchCarrierOn.Reset();

                // No arguments; the driver's return code alone decides whether a reply event is
                // awaited.
                result.ReaderErrorCode = await Task.Run(() => _reader.SelectFrequencyAndSwitchCarrierOn());
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // A false result after 5000 ms leaves ResultData at default while the error
                    // code already reads NoError, so callers must check Timeout too.
                    if (await RRU4DotNetEventHandler.EventSelectFrequencyAndSwitchCarrierOn.WaitAsync(_timeout) == true)
                        result.ResultData = RRU4DotNetEventHandler.DataSelectFrequencyAndSwitchCarrierOn;
                    else
                        result.Timeout = true;
                }

                }
                finally
                {
                // Each Release matches exactly one successful WaitAsync; the else branch has no
                // Release because it never took the slot.
                _selectFrequencyAndSwitchCarrierOnLock.Release();
                }
            }
            else
            {
                // Lock wait expired; the carrier command is not sent and the error code keeps its
                // default.
                result.Timeout = true;
            }

            return result;
        }


        /// <summary>
        /// Sets the query x y asynchronously.
        /// </summary>
        /// <param name="queryXYs">The queryXYs</param>
        /// <returns>A ResultClass.</returns>
        internal static async Task<ResultClass<RRU4DotNetEventHandler.StructSetQueryXY>> SetQueryXYTask(tQueryXY[] queryXYs)
        {
            // Result of writing the query XY entries; the reply is returned as the handler's data.
            var result = new ResultClass<RRU4DotNetEventHandler.StructSetQueryXY>();

            // Uses the same _timeout as the other wrappers; calls of this setter queue here one at
            // a time.
            if (await _setQueryXYLock.WaitAsync(_timeout) == true)
            {
                try
                {
                // Drains stale signals while holding the lock, so the following wait can only
                // match a signal released after this point.
                RRU4DotNetEventHandler.EventSetQueryXY.Reset();

                // The array is handed straight to the driver; this method does no null or empty
                // check of its own.
                result.ReaderErrorCode = await Task.Run(() => _reader.SetQueryXY(queryXYs));
                if (result.ReaderErrorCode == tReaderErrorCode.NoError)
                {
                    // Waits for the reply signal from the handler, then copies DataSetQueryXY
                    // under the lock.
                    if (await RRU4DotNetEventHandler.EventSetQueryXY.WaitAsync(_timeout) == true)
                        result.ResultData = RRU4DotNetEventHandler.DataSetQueryXY;
                    else
                        result.Timeout = true;
                }

                }
                finally
                {
                // Releasing in finally keeps the slot count at 1 after every path through the try,
                // including a thrown driver call.
                _setQueryXYLock.Release();
                }
            }
            else
            {
                // Lock not acquired within 5000 ms; no query XY values are sent to the reader.
                result.Timeout = true;
            }

            // The caller tells the cases apart with Timeout and ReaderErrorCode: lock timeout,
            // driver error, reply timeout or success.
            return result;
        }
    }
}
