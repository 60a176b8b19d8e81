/*
 * Runs the two Gen2 read-data commands for this tab. ReadDataAnyTask reads from every tag that
 * answers and rebuilds the Tags list, while ReadDataSpecificTask reads from one EPC and updates
 * matching entries already in Tags. Both send the shared password, memory bank, start address and
 * word count fields to ReaderFunctions. They then check the reader error code, the timeout and the
 * result flag in that order, publishing one status message per outcome through the event
 * aggregator. Each method ends by setting its own glow state to OK or Error.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Caliburn.Micro;
using Glow;
using static Glow.State;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Properties;
using ReaderStartV3.Helper;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using ReaderFunctionsClass;
using static ReaderFunctionsClass.ReaderFunctions;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    // https://caliburnmicro.com/documentation/multiple-subscription
    // Implementation IHandle<T> so that the ViewModel knows what to do with the incoming message.
    sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Replaces the whole Tags list with the tags found by this read, each with its read words
        /// when its own tag error code is success.
        /// </summary>
        private async Task ReadDataAnyTask()
        {
            tEPCListEntry[] epcList;
            tEPCListEntry epcListEntry;
            bool successfull = false;
            ResultClass<StructSyncReadDataAny> resultClass;
            TagWithDataAndTypeClass tagWithDataAndType;
            // Saves the selected tag's EPC before the list is cleared, so the selection can be
            // restored by EPC afterwards. It is null when nothing is selected.
            var tag = _tag?.EPC;

            // Notifications stay off while the list is rebuilt. They come back on with a single
            // Refresh at the end on every path, so a failed read leaves an empty list.
            Tags.IsNotifying = false;
            Tags.Clear();

            resultClass = await ReaderFunctions.SyncReadDataAnyTask(_password, (tTagMemoryBank)_memoryBankRead.Value, _memoryAddressRead, _wordCount);

            if (resultClass.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!resultClass.Timeout)
                {
                    if (resultClass.ResultData.ResultFlag == tResultFlag.RRU_OPERATION_SUCCESS)
                    {
                        successfull = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataAny: { Resources.Successful }", EnumMessageType.Info));
                        epcList = resultClass.ResultData.EPCList;

                        // Every entry becomes a new row, including entries whose tag reported an
                        // error. Those rows simply carry no data.
                        for (int i = 0; i < epcList.Length; i++)
                        {
                            epcListEntry = epcList[i];
                            tagWithDataAndType = new TagWithDataAndTypeClass(epcListEntry.pEPC, epcListEntry.ubPort);

                            // Flags EPCs that repeat within this reply. For three entries with the
                            // same EPC, the second marks the first and itself, and the third marks
                            // all three. A unique EPC stays unflagged.
                            foreach (TagWithDataAndTypeClass listedTag in Tags.Where(x => x.EPC == tagWithDataAndType.EPC))
                            {
                                listedTag.MultipleTag = true;
                                tagWithDataAndType.MultipleTag = true;
                            }

                            // Only entries whose own tag error code is success get a data label
                            // and words. Failed entries are still added to Tags after the error
                            // message.
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.RRU_TAG_SUCCESS)
                            {
                                tagWithDataAndType.DataMemoryBank = $"{ Resources.Data } ({ Resources.ResourceManager.GetString($"{ _memoryBankRead.Value }", Resources.Culture) })";

                                // If rguwData is null, the lifted comparison is false and no words
                                // are added. Each word's address is the start address plus its
                                // index, so a start of 2 with three words gives addresses 2, 3 and
                                // 4.
                                for (uint j = 0; j < epcListEntry.rguwData?.Length; j++)
                                {
                                    tagWithDataAndType.Data.Add(new TagDataClass(_memoryAddressRead + j, epcListEntry.rguwData[j]));
                                }

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ Resources.Tag }: { EPCToString.FormatNullEPC(tagWithDataAndType.EPC) }: { TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode) }", EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ Resources.Tag }: { EPCToString.FormatNullEPC(tagWithDataAndType.EPC) }: { TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode) }", EnumMessageType.Error));
                            }

                            Tags.Add(tagWithDataAndType);
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataAny: { TranslateResultFlag.Translate(resultClass.ResultData.ResultFlag) }", EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataAny: { Resources.Timeout }", EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataAny: { TranslateReaderErrorCode.Translate(resultClass.ReaderErrorCode) }", EnumMessageType.Error));
            }

            Tags.IsNotifying = true;
            Tags.Refresh();
            // If the saved EPC is no longer in the list, or was null, Tag becomes null.
            Tag = Tags.FirstOrDefault(x => x.EPC == tag);
            // OK means only that the command itself succeeded; individual tags may still have
            // reported errors.
            ReadDataAnyGlowState = successfull ? GlowState.OK : GlowState.Error;
        }

        /// <summary>
        /// Does not clear or add to Tags. It only replaces the data of existing entries whose EPC
        /// matches a successful entry in the reply.
        /// </summary>
        private async Task ReadDataSpecificTask(CEPC epc)
        {
            ResultClass<StructSyncReadDataSpecific> resultClass;
            tEPCListEntry epcListEntry;
            bool successfull = false;

            resultClass = await ReaderFunctions.SyncReadDataSpecificTask(epc, _password, (tTagMemoryBank)_memoryBankRead.Value, _memoryAddressRead, _wordCount);

            if (resultClass.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!resultClass.Timeout)
                {
                    if (resultClass.ResultData.ResultFlag == tResultFlag.RRU_OPERATION_SUCCESS)
                    {
                        successfull = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataSpecific: { Resources.Successful }", EnumMessageType.Info));
                        // A successful entry whose EPC is not already in Tags changes nothing and
                        // publishes no message. A failed entry always publishes an error message.
                        for (int i = 0; i < resultClass.ResultData.EPCList.Length; i++)
                        {
                            epcListEntry = resultClass.ResultData.EPCList[i];

                            if (epcListEntry.enTagErrorCode == tTagErrorCode.RRU_TAG_SUCCESS)
                            {
                                // Every listed entry with that EPC is updated, so duplicates each
                                // get the same data and each publish their own status message.
                                foreach (TagWithDataAndTypeClass listedTag in Tags.Where(x => x.EPC == epcListEntry.pEPC))
                                {
                                    listedTag.DataMemoryBank = $"{ Resources.Data } ({ Resources.ResourceManager.GetString($"{ _memoryBankRead.Value }", Resources.Culture) })";
                                    // The old words are replaced rather than appended.
                                    // Notifications are held off during the swap and followed by
                                    // one Refresh.
                                    listedTag.Data.IsNotifying = false;
                                    listedTag.Data.Clear();
                                    for (uint j = 0; j < epcListEntry.rguwData?.Length; j++)
                                    {
                                        listedTag.Data.Add(new TagDataClass(_memoryAddressRead + j, epcListEntry.rguwData[j]));
                                    }
                                    listedTag.Data.IsNotifying = true;
                                    listedTag.Data.Refresh();

                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ Resources.Tag }: { EPCToString.FormatNullEPC(listedTag.EPC) }: { TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode) }", EnumMessageType.Info));
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ Resources.Tag }: { EPCToString.FormatNullEPC(epcListEntry.pEPC) }: { TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode) }", EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataSpecific: { TranslateResultFlag.Translate(resultClass.ResultData.ResultFlag) }", EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataSpecific: { Resources.Timeout }", EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncReadDataSpecific: { TranslateReaderErrorCode.Translate(resultClass.ReaderErrorCode) }", EnumMessageType.Error));
            }
            // As with the any-tag read, OK reflects only the command's result flag, not each tag's
            // error code.
            ReadDataSpecificGlowState = successfull ? GlowState.OK : GlowState.Error;
        }
    }
}
