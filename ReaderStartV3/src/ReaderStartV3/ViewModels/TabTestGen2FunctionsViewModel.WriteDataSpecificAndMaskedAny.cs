/*
 * Runs two tag write operations for the Gen2 test tab: a write aimed at one given EPC, and a
 * masked write sent without an EPC. Each awaits the reader call and then checks three things in
 * order: the reader error code, then the timeout, then the result flag. It publishes a status
 * message through the event aggregator for each outcome and, on success, one message per returned
 * tag entry. Both methods end by setting a glow state that is OK only when all three checks
 * passed. The masked write also rebuilds the Tags collection from the returned entries, flags
 * repeated EPCs, and restores the earlier selection.
 */
using Caliburn.Micro;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region Properties
        #endregion

        #region Events
        #region IHandle<CaliburnMessageClass> Members
        #endregion
        #endregion

        #region Functions (Async)
        private async Task WriteDataSpecificTask(CEPC epc)
        {
            // Sends the target EPC, the current password, the selected write memory bank cast to
            // tTagMemoryBank, the start address and a copy of the data as an array.
            var result = await ReaderFunctionsClass.ReaderFunctions.SyncWriteDataSpecificTask(epc, _password, (tTagMemoryBank)_memoryBankWrite.Value, _memoryAddressWrite, _data.ToArray());

            if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                // Timeout is only examined once the reader reported success, and a timed-out call
                // publishes just the timeout message with no per-tag lines.
                if (result.Timeout) await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteDataSpecific: {Resources.Timeout}", EnumMessageType.Error));
                else
                {
                    if (result.ResultData.ResultFlag == tResultFlag.RF_Success)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteDataSpecific: {Resources.Successful}", EnumMessageType.Info));
                        foreach (var t in result.ResultData.EPCList)
                        {
                            // A successful overall result can still include failed tags: each
                            // entry is published as Info when its code is ERR_SUCCESS and as Error
                            // otherwise, with the same text.
                            if (t.enTagErrorCode == tTagErrorCode.ERR_SUCCESS) await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag}: {EPCToString.FormatNullEPC(t.pEPC)}: {TranslateTagErrorCode.Translate(t.enTagErrorCode)}", EnumMessageType.Info));
                            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag}: {EPCToString.FormatNullEPC(t.pEPC)}: {TranslateTagErrorCode.Translate(t.enTagErrorCode)}", EnumMessageType.Error));
                        }
                    }
                    else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteDataSpecific: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
            }
            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteDataSpecific: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));

            // Repeats the three branch checks in one expression; short-circuiting means ResultData
            // is only read when the reader succeeded and did not time out.
            WriteDataSpecificGlowState = result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS && !result.Timeout && result.ResultData.ResultFlag == tResultFlag.RF_Success ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }

        private async Task WriteMaskedDataAnyTask()
        {
            // Saves the selected tag's EPC before Tags is cleared, so the selection can be matched
            // again after the rebuild; null when nothing is selected.
            var tag = _tag?.EPC;

            // Notifications stay off while the list is cleared and refilled, so the view gets a
            // single refresh afterwards instead of one per change.
            Tags.IsNotifying = false;
            // Cleared before the call, so on any error or timeout the list stays empty.
            Tags.Clear();

            // No EPC is passed here; the data mask array is sent along with the data, bank,
            // address and password.
            var result = await ReaderFunctionsClass.ReaderFunctions.SyncWriteMaskedDataAnyTask(_password, (tTagMemoryBank)_memoryBankWrite.Value, _memoryAddressWrite, _data.ToArray(), _dataMask.ToArray());

            if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (result.Timeout) await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataAny: {Resources.Timeout}", EnumMessageType.Error));
                else
                {
                    if (result.ResultData.ResultFlag == tResultFlag.RF_Success)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataAny: {Resources.Successful}", EnumMessageType.Info));
                        foreach (var t in result.ResultData.EPCList)
                        {
                            // Builds each entry from the returned EPC and port.
                            var newTag = new TagWithDataAndTypeClass(t.pEPC, t.ubPort);
                            
                            //here we wont have a broadcast anymore so we have to set the MULTIPLETAG flag ourselves
                            //here we should set all incomming new tags to MULTIPLETAGFLAG if there allready exists one with the same EPC in memory

                            //we first check if a tag with our EPC allready exists in the memory
                            //if so, we have to set the MULTIPLETAGFLAG on all of them
                            //and then do the same for our new tag!

                            foreach (var existingTag in Tags.Where(p => p.EPC == newTag.EPC))
                            {
                                // Example: if Tags already holds one entry with EPC A and another
                                // A arrives, both are flagged; a third A flags every matching
                                // entry again. A lone first A stays unflagged until a second one
                                // appears.
                                existingTag.MultipleTag = true;
                                newTag.MultipleTag = true;
                            }

                            //we do this last so that we have the MULTIPLETAGFLAG on this tag if it was found in our memory

                            if (t.enTagErrorCode == tTagErrorCode.ERR_SUCCESS) await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag}: {EPCToString.FormatNullEPC(newTag.EPC)}: {TranslateTagErrorCode.Translate(t.enTagErrorCode)}", EnumMessageType.Info));
                            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Resources.Tag}: {EPCToString.FormatNullEPC(newTag.EPC)}: {TranslateTagErrorCode.Translate(t.enTagErrorCode)}", EnumMessageType.Error));

                            // Added only after the duplicate scan, so the new tag is never
                            // compared with itself.
                            Tags.Add(newTag); 
                        }
                        
                    }
                    else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataAny: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
            }
            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataAny: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));

            // Re-enabled on every path, failures included, and the refresh makes the view show the
            // rebuilt or empty list.
            Tags.IsNotifying = true;
            Tags.Refresh();

            // With duplicate EPCs the first matching entry is selected; if no returned entry
            // matches, Tag becomes null.
            Tag = Tags.FirstOrDefault(p => p.EPC == tag);

            // Same three-check rule as the specific write, evaluated after the list has been
            // rebuilt.
            WriteMaskedDataAnyGlowState = result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS && !result.Timeout && result.ResultData.ResultFlag == tResultFlag.RF_Success ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        #endregion
    }
}
