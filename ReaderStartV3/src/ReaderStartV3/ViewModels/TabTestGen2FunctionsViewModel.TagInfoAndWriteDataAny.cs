/*
 * Two reader operations share the view model's password, event aggregator and Tags collection.
 * TagInfoTask reads the first two TID words of one tag by its EPC and decodes them into
 * manufacturer and tag type descriptions, which it stores on that tag object. WriteDataAnyTask
 * writes the configured data to whatever tags answer and rebuilds Tags from the responses. It then
 * restores the previous selection by EPC and sets the glow state for the write. Both methods
 * report every outcome (reader error, timeout, result flag, per-tag error) as StatusDataClass
 * messages on the aggregator.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Helper;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels;

internal sealed partial class TabTestGen2FunctionsViewModel : TabViewModelClass, IHandle<CaliburnMessageClass>
{
    //------------------------------------------------------------------------------
    private async Task TagInfoTask(TagWithDataAndTypeClass tag)
    {
        // Reads two words from TID address 0, which is enough for the 32-bit header decoded below;
        // the EPC selects which tag answers.
        var result = await ReaderFunctions.SyncReadDataSpecificTask(epc: tag.EPC, password: _password, memoryBank: tTagMemoryBank.MemoryBankTID, pointer: 0, wordCount: 2);
        if (result.ReaderErrorCode == tReaderErrorCode.HR_OK)
        {
            // A timeout is checked only after the reader itself reported HR_OK, so the two
            // failures produce different messages.
            if (result.Timeout == true)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncReadDataSpecific: " + Properties.Resources.Timeout, messageType: EnumMessageType.Error));
            }
            else
            {
                if (result.ResultData.ResultFlag == tResultFlag.RFO_SUCCESS)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncReadDataSpecific: " + Properties.Resources.Successful, messageType: EnumMessageType.Info));
                    tEPCListEntry[] epcList = result.ResultData.EPCList;
                    // Several entries can come back for one EPC. Each is handled separately, so a
                    // later entry overwrites the manufacturer and type written by an earlier one.
                    for (int i = 0; i < epcList.Length; i++)
                    {
                        tEPCListEntry epcListEntry = epcList[i];
                        if (epcListEntry.enTagErrorCode == tTagErrorCode.TAG_ERR_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: $"{Properties.Resources.Tag}: {EPCToString.FormatNullEPC(epcListEntry.pEPC)}: {epcListEntry.rguwData[0]:X4} {epcListEntry.rguwData[1]:X4}" + $": {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", messageType: EnumMessageType.Info));

                            // The two 16-bit words join high-first into one value, e.g. 0xE200 and
                            // 0x3412 give 0xE2003412.
                            var tidHeader = ((uint)epcListEntry.rguwData[0] << 16) | epcListEntry.rguwData[1];
                            // Only headers whose top byte is 0xE2 are decoded; any other value
                            // leaves the tag's manufacturer and type untouched.
                            if ((tidHeader & 0xFF000000) == 0xE2000000)
                            {
                                // Shift binds tighter than &, so this is (header >> 12) & 0x1FF.
                                // For 0xE2003412 that is 0xE2003 & 0x1FF = 0x003 as manufacturer,
                                // and 0x412 as type.
                                var tagManufacturerValue = tidHeader >> 12 & 0x1FF;
                                var tagTypeValue = tidHeader & 0xFFF;

                                // The first table entry with a matching manufacturer ID wins; when
                                // none matches, both properties fall back to "Unknown" with the
                                // raw hex value.
                                var tagIdentification = TagIdentificationClass.TagIdentifications.FirstOrDefault(c => c.TagManufacturer.ID == tagManufacturerValue);
                                _ = tag.TagManufacturer = tagIdentification?.TagManufacturer.Description ?? $"{Properties.Resources.Unknown} (0x{tagManufacturerValue:X3})";
                                // A type entry matches when the type value masked by that entry's
                                // Mask equals its ID, so one entry can cover a range of type
                                // values; the first match is used.
                                tag.TagType = tagIdentification?.TagTypes?.FirstOrDefault(c => c.ID == (tagTypeValue & c.Mask))?.Description ?? $"{Properties.Resources.Unknown} (0x{tagTypeValue:X3})";
                            }
                            else
                            {
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: Properties.Resources.NotAGen2Tag, messageType: EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: $"{Properties.Resources.Tag}: {EPCToString.FormatNullEPC(epcListEntry.pEPC)}: {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", messageType: EnumMessageType.Error));
                        }
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncReadDataSpecific: " + TranslateResultFlag.Translate(result.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                }
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncReadDataSpecific: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), messageType: EnumMessageType.Error));
        }
    }

    //------------------------------------------------------------------------------
    private async Task WriteDataAnyTask()
    {
        // The selected EPC is saved before Tags is cleared so that the selection can be found
        // again in the rebuilt list.
        var tag = this._tag?.EPC;

        // Change notifications stay off while the list is cleared and refilled, and they are
        // switched back on after every outcome.
        Tags.IsNotifying = false;

        Tags.Clear();

        // The null-forgiving .Value throws if no write memory bank is set, so one must be chosen
        // before this runs.
        var result = await ReaderFunctions.SyncWriteDataAnyTask(password: this._password, memoryBank: (tTagMemoryBank)_memoryBankWrite!.Value, wordPointer: _memoryAddressWrite, data: _data.ToArray());

        var successful = false;

        if (result.ReaderErrorCode == tReaderErrorCode.HR_OK)
        {
            if (result.Timeout == true)
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncWriteDataAny: " + Properties.Resources.Timeout, messageType: EnumMessageType.Error));
            }
            else
            {
                if (result.ResultData.ResultFlag == tResultFlag.RFO_SUCCESS)
                {
                    // Success here means only that the reader's result flag was RFO_SUCCESS;
                    // individual tags may still report errors below without changing the glow
                    // state.
                    successful = true;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncWriteDataAny: " + Properties.Resources.Successful, messageType: EnumMessageType.Info));
                    tEPCListEntry[] epcList = result.ResultData.EPCList;
                    for (int i = 0; i < epcList.Length; i++)
                    {
                        tEPCListEntry epcListEntry = epcList[i];
                        TagWithDataAndTypeClass newTag = new(epcListEntry.pEPC, epcListEntry.ubPort);
                        // Tags does not yet contain newTag, so only earlier entries with the same
                        // EPC match, and both those entries and newTag are flagged MultipleTag.
                        foreach (TagWithDataAndTypeClass existingTag in Tags.Where(c => c.EPC == newTag.EPC))
                        {
                            existingTag.MultipleTag = newTag.MultipleTag = true;
                        }
                        if (epcListEntry.enTagErrorCode == tTagErrorCode.TAG_ERR_OK)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: $"{Properties.Resources.Tag}: {EPCToString.FormatNullEPC(newTag.EPC)}: {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", messageType: EnumMessageType.Info));
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: $"{Properties.Resources.Tag}: {EPCToString.FormatNullEPC(newTag.EPC)}: {TranslateTagErrorCode.Translate(epcListEntry.enTagErrorCode)}", messageType: EnumMessageType.Error));
                        }
                        // Each responding tag is added whatever its error code, so failed tags
                        // also show in the list.
                        Tags.Add(newTag);
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncWriteDataAny: " + TranslateResultFlag.Translate(result.ResultData.ResultFlag), messageType: EnumMessageType.Error));
                }
            }
        }
        else
        {
            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(message: "SyncWriteDataAny: " + TranslateReaderErrorCode.Translate(result.ReaderErrorCode), messageType: EnumMessageType.Error));
        }

        Tags.IsNotifying = true;
        // Refresh makes the view pick up all additions at once, because per-item notifications
        // were suspended.
        Tags.Refresh();

        // This yields null when no rebuilt entry has the saved EPC, including when nothing was
        // selected before or the write failed and left Tags empty.
        this.Tag = Tags.FirstOrDefault(c => c.EPC == tag);

        // Any reader error, timeout or non-success flag leaves successful false and shows the
        // error state.
        WriteDataAnyGlowState = successful ? GlowState.OK : GlowState.Error;
    }
}
