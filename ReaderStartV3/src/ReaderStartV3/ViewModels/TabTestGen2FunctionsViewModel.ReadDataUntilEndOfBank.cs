/*
 * Two async handlers read a tag memory bank through the reader functions and report each outcome
 * as status messages on the event aggregator. The "any" handler rebuilds Tags from every tag that
 * answers, flags repeated EPCs, and restores the previous selection by EPC. The "specific" handler
 * addresses one EPC and only overwrites the data of matching entries already in Tags. Both need
 * _memoryBankRead to hold a value, and both end by setting their glow state to OK or Error.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using static Glow.State;
using NLog;
using RRU4DotNet;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;
// ReSharper disable UnusedMember.Global
// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace ReaderStartV3.ViewModels
{
    internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region ReadData
        /// <summary>
        /// Reads the bank from every tag in the field and replaces the whole contents of Tags with
        /// the result, even when the call fails.
        /// </summary>
        private async Task ReadDataUntilEndOfBankAnyTask()
        {
            TagWithDataAndTypeClass tagWithData;
            { // separating memory and logic
                var success = false;
                // Saves the selected EPC before Tags is cleared, so the same tag can be selected
                // again once the list is rebuilt.
                var tag = _tag?.EPC;
                // Turns off change notifications so the view does not update on each Add; they are
                // turned back on and refreshed after the loop.
                Tags.IsNotifying = false;
                Tags.Clear();

                { // run the function
                    // _memoryBankRead must hold a value here; its ToString is also used as a
                    // resource key for the bank label.
                    var result = await ReaderFunctionsClass.ReaderFunctions.SyncReadDataUntilEndOfBankAnyTask(_password, (tTagMemoryBank)_memoryBankRead!.Value, 0u, 255);
                    // The checks run in order: reader error, then timeout, then result flag.
                    // ResultData is only read once the first two checks have passed.
                    if (result.ReaderErrorCode != tReaderErrorCode.UHF_READER_RSP_OK)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankAny)}: {Helper.TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
                    else if (result.Timeout)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankAny)}: {Properties.Resources.Timeout}", EnumMessageType.Error));
                    else if (result.ResultData!.ResultFlag != tResultFlag.SUCCESS_EPC)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankAny)}: {Helper.TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
                    else
                    {
                        // This is the only place success becomes true, so each failure branch
                        // leaves the glow state at Error.
                        success = true;

                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankAny)}: {Properties.Resources.Successful}", EnumMessageType.Info));
                        // When the result flag is SUCCESS_EPC, EPCList is assumed to be non-null.
                        foreach (tEPCListEntry singleEPCListEntry in result.ResultData.EPCList!)
                        {
                            // The Where query only scans entries added earlier in this run. With
                            // EPCs A, B, A, both A entries end up flagged as MultipleTag and B
                            // does not.
                            tagWithData = new TagWithDataAndTypeClass(singleEPCListEntry.pEPC, singleEPCListEntry.ubPort);
                            // search for multiple tags
                            foreach (var value in Tags.Where(value => value.EPC == tagWithData.EPC))
                            {
                                // more than 1 tag
                                value.MultipleTag = true;
                                // The new entry is flagged once for each earlier duplicate, but
                                // the value is the same each time.
                                tagWithData.MultipleTag = true;
                            }

                            // In this code GET_ACCESS_FAILED_SUCCESS is the success case for a
                            // tag. Only here do the bank label and data words get filled in.
                            if (singleEPCListEntry.enTagErrorCode == tTagErrorCode.GET_ACCESS_FAILED_SUCCESS)
                            {
                                // data
                                tagWithData.DataMemoryBank = $"{Properties.Resources.Data} ({Properties.Resources.ResourceManager.GetString(_memoryBankRead.Value.ToString(), Properties.Resources.Culture)})";
                                // The comparison with a null rguwData is false, so no words are
                                // added. u becomes the word index stored with each value.
                                for (uint u = 0; u < singleEPCListEntry.rguwData?.Length; u++)
                                    tagWithData.Data.Add(new TagDataClass(u, singleEPCListEntry.rguwData![u]));
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Properties.Resources.Tag}: {Helper.EPCToString.FormatNullEPC(tagWithData.EPC)}: {Helper.TranslateTagErrorCode.Translate(singleEPCListEntry.enTagErrorCode)}", EnumMessageType.Info));
                            }
                            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Properties.Resources.Tag}: {Helper.EPCToString.FormatNullEPC(tagWithData.EPC)}: {Helper.TranslateTagErrorCode.Translate(singleEPCListEntry.enTagErrorCode)}", EnumMessageType.Error));

                            // Every entry is added whatever its error code, so tags that failed
                            // still appear, just without data.
                            Tags.Add(tagWithData); // fill the list
                        }
                    }
                };

                // show
                Tags.IsNotifying = true;
                // Refresh sends one reset notification covering all the changes made while
                // notifications were off.
                Tags.Refresh();
                // Tag becomes null if no rebuilt entry carries the saved EPC.
                Tag = Tags.FirstOrDefault(value => value.EPC == tag);

                ReadDataUntilEndOfBankAnyGlowState = success ? GlowState.OK : GlowState.Error;
            }
        }

        /// <summary>
        /// Reads the bank only from the tag with the given EPC. Tags is not cleared; only matching
        /// entries that already exist are updated.
        /// </summary>
        private async Task ReadDataUntilEndOfBankSpecificTask(RRU4DotNet.CEPC epc)
        {
            { // separating memory and logic
                var success = false;

                { // run the function
                    // This uses the same fixed arguments as the any-tag read, with the target EPC
                    // added in front.
                    var result = await ReaderFunctionsClass.ReaderFunctions.SyncReadDataUntilEndOfBankSpecificTask(epc, _password, (tTagMemoryBank)_memoryBankRead!.Value, 0u, 255);

                    if (result.ReaderErrorCode != tReaderErrorCode.UHF_READER_RSP_OK)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankSpecific)}: {Helper.TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
                    else if (result.Timeout)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankSpecific)}: {Properties.Resources.Timeout}", EnumMessageType.Error));
                    else if (result.ResultData!.ResultFlag != tResultFlag.SUCCESS_EPC)
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankSpecific)}: {Helper.TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
                    else
                    {
                        success = true;

                        // one event for all, do not repeat it for every tag
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{nameof(ReaderFunctionsClass.ReaderFunctions.TestGen2FunctionsList.SyncReadDataUntilEndOfBankSpecific)}: {Properties.Resources.Successful}", EnumMessageType.Info));
                        // If a returned EPC has no matching entry in Tags, it updates nothing and
                        // publishes no info message.
                        foreach (var epcListEntry in result.ResultData.EPCList!)
                        {
                            // A failed tag gets an error message built from the EPC the reader
                            // reported, because there may be no matching list entry to use.
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.GET_ACCESS_FAILED_SUCCESS) // data
                            {
                                // update the tag
                                foreach (var value in Tags.Where(value => value.EPC == epcListEntry.pEPC))
                                {
                                    // The bank label is replaced so it shows the bank that was
                                    // just read, even if the entry held a different bank before.
                                    value.DataMemoryBank = $"{Properties.Resources.Data} ({Properties.Resources.ResourceManager.GetString(_memoryBankRead.Value.ToString(), Properties.Resources.Culture)})";
                                    // Notifications on this entry's data stay off while it is
                                    // cleared and refilled, then one Refresh updates the view.
                                    value.Data.IsNotifying = false;
                                    value.Data.Clear();
                                    for (uint u = 0; u < epcListEntry.rguwData?.Length; u++)
                                        value.Data.Add(new TagDataClass(u, epcListEntry.rguwData![u]));
                                    value.Data.IsNotifying = true;
                                    value.Data.Refresh();
                                    // One info message goes out for each matching entry, so an EPC
                                    // that appears twice in Tags produces two messages.
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Properties.Resources.Tag}: {Helper.EPCToString.FormatNullEPC(value.EPC)}: {Helper.TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", EnumMessageType.Info));
                                }
                            }
                            else await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Properties.Resources.Tag}: {Helper.EPCToString.FormatNullEPC(epcListEntry.pEPC)}: {Helper.TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", EnumMessageType.Error));
                        }

                        // refresh
                        if (_tag != null) // if existing
                            _tag.IsSelected = true; // prevent deselection after data refresh, because another tag with different data banks will be selected
                    }
                }

                // The glow state is OK only if the reader call itself succeeded; errors on single
                // tags do not change it.
                ReadDataUntilEndOfBankSpecificGlowState = success ? GlowState.OK : GlowState.Error;
            }
        }
        #endregion
    }
}
