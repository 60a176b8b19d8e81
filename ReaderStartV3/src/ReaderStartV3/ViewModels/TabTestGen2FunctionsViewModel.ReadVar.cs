/*
 * Runs two variable-length tag memory reads through ReaderFunctions and maps their results onto
 * the Tags collection and the status bar. ReadVarAnyTask reads from all tags the reader answers
 * for, rebuilds Tags from scratch and flags EPCs reported more than once. ReadVarSpecificTask
 * reads from one EPC and replaces the data of matching entries already in Tags. Both take the
 * shared read settings _password, _memoryBankRead, _memoryAddressRead and _wordCount, publish
 * every outcome through _eventAggregator, and finish by setting a glow state that is OK only when
 * the reader, timeout and result flag checks all pass.
 */
#region

using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using Application = System.Windows.Application;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

#endregion

namespace ReaderStartV3.ViewModels
{
    internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
    {
        #region SyncReadVarAnyTask

        /// <summary>
        /// Replaces the whole Tags list with the tags returned by one read, then restores the
        /// previous selection by EPC.
        /// </summary>
        private async Task ReadVarAnyTask()
        {
            // The selected EPC is captured before Tags is cleared, because clearing drops the
            // selected object; it stays null when nothing was selected.
            var tag = _tag?.EPC;
            bool glow = false;
            // Change notifications stay off during the bulk rebuild and are switched back on with
            // a single Refresh after all branches.
            Tags.IsNotifying = false;
            Tags.Clear();

            var result = await ReaderFunctions.SyncReadVarAnyTask(_password, (tTagMemoryBank)_memoryBankRead.Value, _memoryAddressRead,
                _wordCount);

            // The checks are nested in order of reader error code, then timeout, then result flag,
            // and each failure level publishes its own error message.
            if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (result.Timeout == false)
                {
                    if (result.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
                    {
                        // Glow becomes OK once the overall result succeeds, even if individual
                        // tags later report their own error codes.
                        glow = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SyncReadVarAny: {Resources.Successful}",
                            EnumMessageType.Info));


                        foreach (var item in result.ResultData.EPCList)
                        {
                            TagWithDataAndTypeClass newTag =
                                new TagWithDataAndTypeClass(item.pEPC, item.ubPort);

                            // Tags was cleared at the start, so this only matches entries added
                            // earlier in this same loop. For example, EPC A reported on two ports
                            // marks both the first and the second entry as MultipleTag.
                            foreach (var t in Tags.Where(x => x.EPC == newTag.EPC))
                            {
                                t.MultipleTag = true;
                                newTag.MultipleTag = true;
                            }

                            if (item.enTagErrorCode == tTagErrorCode.RRU_SUCCESS)
                            {
                                // The label takes the memory bank enum name and looks up its
                                // localized text in the resources.
                                newTag.DataMemoryBank =
                                    $"{Resources.Data} ({Resources.ResourceManager.GetString(_memoryBankRead.Value.ToString(), Resources.Culture)})";

                                // Word i gets address _memoryAddressRead + i, so a start address
                                // of 2 with three words gives addresses 2, 3 and 4. A null data
                                // array makes the comparison false, so nothing is added.
                                for (var i = 0U; i < item.rguwData?.Length; i++)
                                    newTag.Data.Add(new TagDataClass(_memoryAddressRead + i, item.rguwData[i]));

                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                    string.Format("{0}: {1}: {2}  (more words: {3})", Resources.Tag,
                                        newTag.EPC.FormatNullEPC(),
                                        TranslateTagErrorCode.Translate(item.enTagErrorCode), item.ubMoreWords),
                                    EnumMessageType.Info));
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                    $"{Resources.Tag}: {newTag.EPC.FormatNullEPC()}: {TranslateTagErrorCode.Translate(item.enTagErrorCode)}",
                                    EnumMessageType.Error));
                            }

                            // Tags with an error code are still added, just without data, so they
                            // remain visible in the list.
                            Tags.Add(newTag);
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SyncReadVarAny: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}",
                            EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"SyncReadVarAny: {Resources.Timeout}",
                        EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"SyncReadVarAny: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}",
                    EnumMessageType.Error));
            }

            Tags.IsNotifying = true;
            Tags.Refresh();

          // If the previously selected EPC is not among the new results, FirstOrDefault assigns
          // null to Tag.
          Tag = Tags.FirstOrDefault(x => x.EPC == tag);

          ReadVarAnyGlowState = glow == true ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;

        }

        #endregion



        #region SyncReadVarSpecificTask

        /// <summary>
        /// Unlike ReadVarAnyTask, this method does not clear Tags. It only rewrites the data of
        /// existing entries whose EPC equals a returned EPC.
        /// </summary>
        private async Task ReadVarSpecificTask(CEPC epc)
        {
            bool glow = false;

            var result =
                await ReaderFunctions.SyncReadVarSpecificTask(epc, _password, (tTagMemoryBank)_memoryBankRead.Value, _memoryAddressRead, _wordCount);

            if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (result.Timeout == false)
                {
                    if (result.ResultData.ResultFlag == tResultFlag.RRU_SUCCESS)
                    {
                        glow = true;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SyncReadVarSpecific: {Resources.Successful}",
                            EnumMessageType.Info));


                        // A successful entry whose EPC matches nothing in Tags updates no entry
                        // and publishes no per-tag message.
                        foreach (var epcListEntry in result.ResultData.EPCList)
                        {
                            if (epcListEntry.enTagErrorCode == tTagErrorCode.RRU_SUCCESS)
                            {
                                foreach (var x in Tags.Where(x => x.EPC == epcListEntry.pEPC))
                                {
                                    x.DataMemoryBank =
                                        $"{Resources.Data} ({Resources.ResourceManager.GetString(_memoryBankRead.Value.ToString(), Resources.Culture)})";

                                    // Each matching tag's data list is cleared and refilled with
                                    // notifications off, so the view sees one refresh instead of
                                    // one update per word.
                                    x.Data.IsNotifying = false;
                                    x.Data.Clear();

                                    // This uses the same addressing as the any-read: the start
                                    // address plus the word index.
                                    for (var i = 0U; i < epcListEntry.rguwData?.Length; i++)
                                        x.Data.Add(new TagDataClass(_memoryAddressRead + i, epcListEntry.rguwData[i]));

                                    x.Data.IsNotifying = true;
                                    x.Data.Refresh();

                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                        $"{Resources.Tag}: {x.EPC.FormatNullEPC()}: {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)} (more words: {epcListEntry.ubMoreWords})",
                                        EnumMessageType.Info));
                                }
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                                    $"{Resources.Tag}: {epcListEntry.pEPC.FormatNullEPC()}: {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}",
                                    EnumMessageType.Error));
                            }
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                            $"SyncReadVarSpecific: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}",
                            EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                        $"SyncReadVarSpecific: {Resources.Timeout}",
                        EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(
                    $"SyncReadVarSpecific: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}",
                    EnumMessageType.Error));
            }
            
            // As in ReadVarAnyTask, per-tag errors do not affect the glow; only the three overall
            // checks do.
            ReadVarSpecificGlowState = glow == true ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;


        }

        #endregion



    }
}
