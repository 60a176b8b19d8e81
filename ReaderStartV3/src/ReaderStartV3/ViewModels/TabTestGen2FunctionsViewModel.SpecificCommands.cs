/*
 * Runs Gen2 tag commands on the reader from the UI: writing an EPC, setting the access and kill
 * passwords, locking memory areas, and reading or writing data. Most commands address one tag,
 * chosen by the EPC of the current _tag; WriteEPC and ReadVarAny work without a selected tag. Each
 * public action is an async void method that Caliburn.Micro binds to a control. It sets IsBusy,
 * awaits a private Task and then clears IsBusy; its Can* property gates the control on _tag and,
 * for data writes, on the parse-error flags. The private tasks shown call a ReaderFunctions
 * Sync*Task, check the result in a fixed order, publish Info or Error StatusDataClass messages
 * through _eventAggregator, and finally set the command's GlowState.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using RRU4DotNet;

using ReaderStartV3.Classes;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Helper;
using ReaderFunctionsClass;

using RRU4DotNetEventHandlerClass;
using static Glow.State;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region visible members
        /// <summary>
        /// Writes _newEPC into the tag whose current EPC is epc, authorised with _password. The
        /// glow state becomes OK only when the reader reports no error, no timeout and a successful
        /// result flag. Errors reported for individual tags in EPCList are published, but they do
        /// not turn the glow state to Error.
        /// </summary>
        private async Task WriteEPCSpecificTask(CEPC epc)
        {
            // Stays false on every failure branch, so the glow state assignment at the end
            // defaults to Error.
            bool ok = false;
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCSpecific> taskResult = await ReaderFunctions.SyncWriteEPCSpecificTask(epc, _password, _newEPC);

            // The checks run in a fixed order: reader error code, then timeout, then result flag.
            // ResultData is read only after the reader call has returned without error and without
            // timeout.
            if (taskResult.ReaderErrorCode == tReaderErrorCode.rrcNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.rfSuccessful)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));

                        ok = true;

                        // Each entry reports one tag's outcome. ok is already true at this point,
                        // whatever these entries contain.
                        foreach (var entry in taskResult.ResultData.EPCList)
                        {
                            if (entry.enTagErrorCode == tTagErrorCode.tecNoError)
                            {
                                // With auto-increment on, IncrementEPC runs once for each entry
                                // without a tag error. For example, two such entries advance the
                                // stored EPC twice. Entries with a tag error leave it unchanged.
                                if (_autoIncrement)
                                {
                                    IncrementEPC();
                                }

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            // Reached on every path through the method, so the indicator always reflects the
            // latest attempt.
            WriteEPCSpecificGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        /// <summary>
        /// Has no Can guard and no _tag check, because the single-tag write does not address a tag
        /// by its EPC.
        /// </summary>
        public async void WriteEPC()
        {
            IsBusy = true;
            await WriteEPCToSingleTagTask();
            IsBusy = false;
        }

        /// <summary>
        /// Write EPC to single tag.
        /// </summary>
        private async Task WriteEPCToSingleTagTask()
        {
            bool ok = false;
            // Unlike WriteEPCSpecificTask, no target EPC is passed. Only the new EPC and the
            // password go to the reader. The result handling, including auto-increment, is the
            // same as in the specific variant.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteEPCToSingleTag> taskResult = await ReaderFunctions.SyncWriteEPCToSingleTagTask(_newEPC, _password);

            if (taskResult.ReaderErrorCode == tReaderErrorCode.rrcNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.rfSuccessful)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCToSingleTag: " + Properties.Resources.Successful, EnumMessageType.Info));

                        ok = true;

                        foreach (var entry in taskResult.ResultData.EPCList)
                        {
                            if (entry.enTagErrorCode == tTagErrorCode.tecNoError)
                            {
                                if (_autoIncrement)
                                {
                                    IncrementEPC();
                                }

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCToSingleTag: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCToSingleTag: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteEPCToSingleTag: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            WriteEPCGlowState = ok ? GlowState.OK : GlowState.Error;
        }

        #region Set Password Specific
        /// <summary>
        /// Under the Caliburn.Micro naming convention this enables or disables the control bound to
        /// SetPasswordSpecific. Without a selected tag there is no EPC to address.
        /// </summary>
        public bool CanSetPasswordSpecific
        {
            get => _tag != null;
        }

        public async void SetPasswordSpecific()
        {
            // Checked again because the action can still be invoked when the guard was not
            // re-evaluated. Without this check the call would dereference a null _tag.
            if (_tag != null)
            {
                IsBusy = true;
                await SetPasswordSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Set new Password with Specific-Command.
        /// </summary>
        private async Task SetPasswordSpecificTask(CEPC epc)
        {
            bool ok = false;
            // Writes two 16-bit words into the Reserved bank starting at word 2, where Gen2 keeps
            // the access password. The high half goes first: 0x12345678 becomes { 0x1234, 0x5678
            // }.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResult = await ReaderFunctions.SyncWriteDataSpecificTask(epc, _password, tTagMemoryBank.tbRESERVED, 2, new ushort[] { (ushort)(_newPassword >> 16), (ushort)_newPassword });

            if (taskResult.ReaderErrorCode == tReaderErrorCode.rrcNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.rfSuccessful)
                    {
                        // Success here means the reader accepted the command. Failures of
                        // individual tags are reported below but leave ok true.
                        ok = true;

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));

                        foreach (var entry in taskResult.ResultData.EPCList)
                        {
                            if (entry.enTagErrorCode == tTagErrorCode.tecNoError)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            SetPasswordSpecificGlowState = ok ? GlowState.OK : GlowState.Error;
        }
        #endregion

        #region Set Kill-Password Specific
        /// <summary>
        /// Same rule as the other specific commands: the control is enabled only while a tag is
        /// selected.
        /// </summary>
        public bool CanSetKillPasswordSpecific
        {
            get => _tag != null;
        }

        public async void SetKillPasswordSpecific()
        {
            if (_tag != null)
            {
                IsBusy = true;
                await SetKillPasswordSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Set new Kill-Password with Specific-Command.
        /// </summary>
        private async Task SetKillPasswordSpecificTask(CEPC epc)
        {
            bool ok = false;
            // Same layout as the access password, but starting at Reserved word 0, where Gen2
            // keeps the kill password. For example, 0xAABBCCDD is sent as { 0xAABB, 0xCCDD }.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncWriteDataSpecific> taskResult = await ReaderFunctions.SyncWriteDataSpecificTask(epc, _password, tTagMemoryBank.tbRESERVED, 0, new ushort[] { (ushort)(_newKillPassword >> 16), (ushort)_newKillPassword });

            if (taskResult.ReaderErrorCode == tReaderErrorCode.rrcNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.rfSuccessful)
                    {
                        ok = true;

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));

                        foreach (var entry in taskResult.ResultData.EPCList)
                        {
                            if (entry.enTagErrorCode == tTagErrorCode.tecNoError)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncWriteDataSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            // OK only when the reader call succeeded. Per-tag errors in EPCList do not change it.
            SetKillPasswordSpecificGlowState = ok ? GlowState.OK : GlowState.Error;
        }
        #endregion

        #region Read Data Specific
        /// <summary>
        /// Reading needs only a selected tag, because no user-entered data has to be valid.
        /// </summary>
        public bool CanReadDataSpecific
        {
            get => _tag != null;
        }

        public async void ReadDataSpecific()
        {
            // Guards against a null _tag in case the action runs while the Can property is stale.
            if (_tag != null)
            {
                IsBusy = true;
                await ReadDataSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }
        #endregion

        #region Read Data Until End Of Bank Specific
        /// <summary>
        /// Same condition as CanReadDataSpecific.
        /// </summary>
        public bool CanReadDataUntilEndOfBankSpecific
        {
            get => _tag != null;
        }

        public async void ReadDataUntilEndOfBankSpecific()
        {
            if (_tag != null)
            {
                IsBusy = true;
                await ReadDataUntilEndOfBankSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }
        #endregion

        #region Write Data Specific
        /// <summary>
        /// Also requires that the entered data string parsed without error, so a write never starts
        /// with invalid data.
        /// </summary>
        public bool CanWriteDataSpecific
        {
            get => _tag != null && !_dataAsStringHasError;
        }

        public async void WriteDataSpecific()
        {
            if (_tag != null)
            {
                IsBusy = true;
                await WriteDataSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }
        #endregion

        #region Write Masked Data Specific
        public bool CanWriteMaskedDataSpecific
        {
            // A masked write needs both the data and the mask to have parsed, in addition to a
            // selected tag.
            get => (_tag != null && !_dataAsStringHasError && !_dataMaskAsStringHasError);            
        }

        public async void WriteMaskedDataSpecific()
        {
            // Only _tag is re-checked here; the parse-error flags are enforced by the Can property
            // alone.
            if (_tag != null)
            {
                IsBusy = true;
                await WriteMaskedDataSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }
        #endregion

        #region Read Var Specific
        /// <summary>
        /// Enabled only while a tag is selected, like the other specific reads.
        /// </summary>
        public bool CanReadVarSpecific
        {
            get => _tag != null;
        }

        public async void ReadVarSpecific()
        {
            if (_tag != null)
            {
                IsBusy = true;
                await ReadVarSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }
        #endregion

        #region ReadVar with Any-Command
        /// <summary>
        /// No Can guard and no _tag check: this variant does not address a specific EPC, so it can
        /// run with nothing selected.
        /// </summary>
        public async void ReadVarAny()
        {
            IsBusy = true;
            await ReadVarAnyTask();
            IsBusy = false;
        }
        #endregion

        #region Lock Specific
        /// <summary>
        /// Enables the lock command only while a tag is selected.
        /// </summary>
        public bool CanLockSpecific
        {
            get => _tag != null;
        }

        public async void LockSpecific()
        {
            // Re-checks _tag because the action can be triggered while the Can property is stale.
            if (_tag != null)
            {
                IsBusy = true;
                await LockSpecificTask(_tag.EPC);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lock banks with specific-command.
        /// </summary>
        private async Task LockSpecificTask(CEPC epc)
        {
            bool ok = false;
            // Builds one 32-bit lock parameter from five user selections: kill password, access
            // password, EPC bank, TID bank and User bank. Each selection's Value is cast to uint
            // and merged with bitwise OR. The result is correct only if each selection sets bits
            // of its own, since overlapping bits would merge.
            uint lockParam = (uint)_lockKillPassword.Value;
            lockParam |= (uint)_lockAccessPassword.Value;
            lockParam |= (uint)_lockEPCMemoryBank.Value;
            lockParam |= (uint)_lockTIDMemoryBank.Value;
            lockParam |= (uint)_lockUserMemoryBank.Value;

            // The combined word is sent unchanged, together with the target EPC and the access
            // password used for authorisation.
            ReaderFunctions.ResultClass<RRU4DotNetEventHandler.StructSyncLockSpecific> taskResult = await ReaderFunctions.SyncLockSpecificTask(epc, _password, lockParam);

            if (taskResult.ReaderErrorCode == tReaderErrorCode.rrcNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.rfSuccessful)
                    {
                        ok = true;

                        // Published before the per-tag lines, so the overall success message comes
                        // first in the status output.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockSpecific: " + Properties.Resources.Successful, EnumMessageType.Info));

                        // Each tag's result is reported separately, as Info when the tag had no
                        // error and as Error otherwise.
                        foreach (var entry in taskResult.ResultData.EPCList)
                        {
                            if (entry.enTagErrorCode == tTagErrorCode.tecNoError)
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Properties.Resources.Tag + ": " + EPCToString.FormatNullEPC(entry.pEPC) + ": " + TranslateTagErrorCode.Translate(entry.enTagErrorCode), EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockSpecific: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error));
            }

            // Set on every path, so a failed lock also clears an earlier OK indicator.
            LockSpecificGlowState = ok ? GlowState.OK : GlowState.Error;
        }
        #endregion

        #endregion
    }
}
