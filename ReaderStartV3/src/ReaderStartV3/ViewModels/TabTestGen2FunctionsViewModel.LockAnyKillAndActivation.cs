/*
 * Runs the Gen2 lock-any, kill-specific and kill-any reader operations for this tab, along with
 * EPC incrementing, a tag read on activation and clearing on reader disconnect. Each reader task
 * awaits a ReaderFunctions call and checks the result in a fixed order: reader error code, then
 * timeout, then result flag. Every failure level publishes one error status naming the operation.
 * On success, each returned tag entry gets its own status message, and the two "any" variants
 * rebuild the shared Tags collection from the returned EPC list. The selected Tag is restored
 * afterwards by comparing EPCs, and the matching glow state property shows whether the result flag
 * was successful.
 */
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Constructors
        #endregion        
        #region Private Methods
        #region Tasks
        private async Task LockAnyTask()
        {
            bool ok = false;
            CEPC tag = _tag?.EPC;//store tag, as it will changed later (to reflect its new lock state)
            #region Lock Any
            // Notifications are suspended so that the clear and the many adds below raise one
            // refresh at the end instead of one change per item. Tags is emptied before the reader
            // call, so on any failure it stays empty and the selection lookup finds nothing.
            Tags.IsNotifying = false;
            Tags.Clear();
            // The mask and action word is the bitwise OR of the five selections, so each
            // selection's Value must already sit in its own bit positions. For example, values
            // 0b0011 and 0b1100 combine to 0b1111, while overlapping bits would simply merge.
            uint maskActionBits = (uint)_lockKillPassword.Value;
            maskActionBits |= (uint)_lockAccessPassword.Value;
            maskActionBits |= (uint)_lockEPCMemoryBank.Value;
            maskActionBits |= (uint)_lockTIDMemoryBank.Value;
            maskActionBits |= (uint)_lockUserMemoryBank.Value;
            // ConfigureAwait(true) resumes on the captured context, which is needed because Tags,
            // Tag and the glow state are bound properties updated after the await.
            var taskResult = await ReaderFunctions.SyncLockAnyTask(_password,  //password
                            maskActionBits              //mask & action bits
                            ).ConfigureAwait(true);
            #region Evaluate Result
            // ResultData is only read once the reader error and timeout checks have passed.
            if (taskResult.ReaderErrorCode == tReaderErrorCode.eReaderNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.eSuccessful)
                    {
                        ok = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockAny: " + Resources.Successful, EnumMessageType.Info)).ConfigureAwait(true);
                        // Every entry the reader returns becomes a new tag row carrying its EPC
                        // and the port it was seen on.
                        foreach (var epcListEntry in taskResult.ResultData.EPCList)
                        {
                            TagWithDataAndTypeClass newTag = new TagWithDataAndTypeClass(epcListEntry.pEPC, epcListEntry.ubPort);
                            // When an EPC already added from an earlier entry matches this one,
                            // both rows are flagged as MultipleTag. For example, entries A on port
                            // 1 and A on port 2 add A unflagged first, then the second match flags
                            // both.
                            foreach (var c in Tags.Where(c => c.EPC.Compare(newTag.EPC)))
                            {
                                c.MultipleTag = true;
                                newTag.MultipleTag = true;
                            }
                            // Entries with a tag error are still added to Tags; only the status
                            // message type switches from Info to Error.
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.eNoTagError)
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(newTag.EPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Info)).ConfigureAwait(true);
                            else
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(newTag.EPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
                            Tags.Add(newTag);
                        }
                    }
                    else
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockAny: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error)).ConfigureAwait(true);
                }
                else
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockAny: " + Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(true);
            }
            else
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncLockAny: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
            #endregion
            // Turning notifications back on and calling Refresh pushes the whole rebuilt list to
            // the view in one reset.
            Tags.IsNotifying = true;
            Tags.Refresh();
            //set selected tag
            Tag = Tags.FirstOrDefault(c => c.EPC.Compare(tag));            
            #endregion
            // The glow reflects only the overall result flag; per-tag errors in the EPC list do
            // not turn it to Error.
            LockAnyGlowState = ok ? Glow.State.GlowState.OK: Glow.State.GlowState.Error;
        }
        /// <summary>
        /// Guard for KillSpecific: a kill needs a selected tag to take the EPC from.
        /// </summary>
        public bool CanKillSpecific => !(_tag is null);
        /// <summary>
        /// Repeats the guard check so nothing runs without a selected tag. IsBusy is set around the
        /// awaited task so the view can reflect the operation in progress.
        /// </summary>
        public async void KillSpecific()
        {
            if (!(_tag is null))
            {
                IsBusy = true;
                // The EPC is read from the selection at the moment of the call.
                await KillSpecificTask(_tag.EPC).ConfigureAwait(true);
                IsBusy = false;
            }
        }
        /// <summary>
        /// Unlike the "any" variants, this leaves Tags and the selection untouched and only reports
        /// per-tag results and sets KillSpecificGlowState.
        /// </summary>
        private async Task KillSpecificTask(CEPC epc)
        {
            bool ok = false;

            #region Kill Specific
            var taskResult = await ReaderFunctions.SyncKillSpecificTask(epc,    //epc            
                            _password,     //password              
                            0x00       //timeout Multiple of 5 mS
                            ).ConfigureAwait(true);

            #region Evaluate Result
            if (taskResult.ReaderErrorCode == tReaderErrorCode.eReaderNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.eSuccessful)
                    {
                        ok = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillSpecific: " + Resources.Successful, EnumMessageType.Info)).ConfigureAwait(true);
                        // Each returned entry is reported by its own EPC, with the status type
                        // chosen by its tag error code.
                        foreach (var epcListEntry in taskResult.ResultData.EPCList)                        
                        {
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.eNoTagError)
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Info)).ConfigureAwait(true);
                            else
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(epcListEntry.pEPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
                        }
                    }
                    else
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillSpecific: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error)).ConfigureAwait(true);
                }
                else
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillSpecific: " + Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(true);
            }
            else
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillSpecific: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
            #endregion
            #endregion
            KillSpecificGlowState = ok ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        /// <summary>
        /// Follows the same clear, call, rebuild and reselect sequence as LockAnyTask, but calls
        /// the kill operation with only the password and a timeout instead of a mask word.
        /// </summary>
        private async Task KillAnyTask()
        {
            bool ok = false;
            CEPC tag = _tag?.EPC;//store tag, as it will changed later (to reflect its new lock state)
            #region Kill Any
            // Tags is emptied before the kill, so after a failure the list stays empty until the
            // next read.
            Tags.IsNotifying = false;
            Tags.Clear();
            var taskResult = await ReaderFunctions.SyncKillAnyTask(_password,  //password                
                            0x00       //timeout Multiple of 5 mS
                            ).ConfigureAwait(true);
            #region Evaluate Result
            if (taskResult.ReaderErrorCode == tReaderErrorCode.eReaderNoError)
            {
                if (!taskResult.Timeout)
                {
                    if (taskResult.ResultData.ResultFlag == tResultFlag.eSuccessful)
                    {
                        ok = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillAny: " + Resources.Successful, EnumMessageType.Info)).ConfigureAwait(true);
                        foreach (var epcListEntry in taskResult.ResultData.EPCList)                      
                        {
                            TagWithDataAndTypeClass newTag = new TagWithDataAndTypeClass(epcListEntry.pEPC, epcListEntry.ubPort);
                            // Same duplicate-EPC flagging as in LockAnyTask: an EPC reported more
                            // than once marks all of its rows.
                            foreach (var c in Tags.Where(c => c.EPC.Compare(newTag.EPC)))
                            {
                                c.MultipleTag = true;
                                newTag.MultipleTag = true;
                            }
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.eNoTagError)
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(newTag.EPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Info)).ConfigureAwait(true);
                            else
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.Tag + ": " + EPCToString.FormatNullEPC(newTag.EPC) + ": " + TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
                            Tags.Add(newTag);
                        }
                    }
                    else
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillAny: " + TranslateResultFlag.Translate(taskResult.ResultData.ResultFlag), EnumMessageType.Error)).ConfigureAwait(true);
                }
                else
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillAny: " + Resources.Timeout, EnumMessageType.Error)).ConfigureAwait(true);
            }
            else
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass("SyncKillAny: " + TranslateReaderErrorCode.Translate(taskResult.ReaderErrorCode), EnumMessageType.Error)).ConfigureAwait(true);
            #endregion
            Tags.IsNotifying = true;
            Tags.Refresh();
            //set selected tag
            Tag = Tags.FirstOrDefault(c => c.EPC.Compare(tag));
            #endregion
            // The glow is OK only when the reader accepted the kill with a successful result flag.
            KillAnyGlowState = ok ? Glow.State.GlowState.OK: Glow.State.GlowState.Error;
        }
        #endregion
        /// <summary>
        /// Treats the EPC words as a multi-word counter whose lowest-order element is index 0.
        /// </summary>
        private void IncrementEPC()
        {
            for(int i = 0; i < _newEPC.GetEPCWordLength(); i++)
            {
                // Adds one to the current element. The loop continues to the next element only
                // when this one wrapped to zero, which carries the increment upward. For example,
                // [max, 1] becomes [0, 2], and if every element is at its maximum, all of them
                // become 0.
                _newEPC.GetEPC()[i]++;
                if(_newEPC.GetEPC()[i] != 0)
                    break;
            }
            // Keeps the bound text in step with the incremented value.
            NewEPCAsString = _newEPC.ToString();
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// The base activation is awaited first. A tag read then runs automatically only while a
        /// reader is connected and the matching setting is on.
        /// </summary>
        protected async override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            await base.OnActivateAsync(cancellationToken).ConfigureAwait(true);
            if(GlobalReader.IsConnected && _applicationSettings.AutoTagReadOnTabChange)
                await SyncGetEPCsTask().ConfigureAwait(true);
        }
        #endregion
        #region Public Methods        
        /// <summary>
        /// Handles messages from the event aggregator. Nothing here is awaited, so it returns an
        /// already completed task.
        /// </summary>
        public Task HandleAsync(CaliburnMessageClass caliburnMessage, CancellationToken cancellationToken)
        {
            switch (caliburnMessage.MessageType)
            {
                // Fully qualified because EnumMessageType is aliased to the Classes enum used for
                // status messages. A disconnect empties the tag list.
                case ReaderStartV3.Caliburn.EnumMessageType.ReaderDisconnected:
                    Tags.Clear();
                    break;
                // Factory defaults need no action in this tab, and any other message type is
                // ignored.
                case ReaderStartV3.Caliburn.EnumMessageType.LoadFactoryDefaults:
                    break;
            }
            return Task.CompletedTask;
        }
        #endregion 
    }
}
