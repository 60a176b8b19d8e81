/*
 * Runs the Gen2 masked write for one tag and reports the outcome.
 * ReaderFunctions.SyncWriteMaskedDataSpecificTask gets the EPC along with the tab's password,
 * write memory bank, address, data and data mask. The result becomes status messages on the event
 * aggregator and sets WriteMaskedDataSpecificGlowState. The call counts as successful only when
 * the reader error code is OK, there was no timeout and the result flag is OK.
 */
using RRU4DotNet;
using ReaderStartV3.Classes;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using ReaderStartV3.Caliburn;
using ReaderFunctionsClass;
using System.Windows.Media.TextFormatting;
using ReaderStartV3.Helper;
using System.Reflection.Emit;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels
{
    #region TabTestGen2FunctionsViewModel
    internal sealed partial class TabTestGen2FunctionsViewModel
    {
        #region Commands

        /// <summary>
        /// WriteMaskedDataSpecificTask
        /// </summary>
        private async Task WriteMaskedDataSpecificTask(CEPC epc)
        {
            var successful = false;
            var result = await ReaderFunctions.SyncWriteMaskedDataSpecificTask(epc, _password, (tTagMemoryBank)_memoryBankWrite.Value, _memoryAddressWrite, _data.ToArray(), _dataMask.ToArray());

            if (result.ReaderErrorCode == tReaderErrorCode.RRU_ERROR_OK && !result.Timeout && result.ResultData.ResultFlag == tResultFlag.RRU_OK)
            {
                successful = true;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataSpecific: {ReaderStartV3.Properties.Resources.Successful}", EnumMessageType.Info));

                // Each tag in the EPC list gets its own message. A tag error is published as Error
                // but leaves the overall success unchanged, so the glow can show OK while single
                // tags failed.
                foreach (var tagEntry in result.ResultData.EPCList)
                {
                    if (tagEntry.enTagErrorCode == tTagErrorCode.RRU_OK)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ReaderStartV3.Properties.Resources.Tag}: {EPCToString.FormatNullEPC(tagEntry.pEPC)}: {TranslateTagErrorCode.Translate(tagEntry.enTagErrorCode)}", EnumMessageType.Info));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{ReaderStartV3.Properties.Resources.Tag}: {EPCToString.FormatNullEPC(tagEntry.pEPC)}: {TranslateTagErrorCode.Translate(tagEntry.enTagErrorCode)}", EnumMessageType.Error));
                    }
                }
            }
            else
            {
                // Only one cause is reported, checked in this order: reader error, then timeout,
                // then the result flag.
                if (result.ReaderErrorCode != tReaderErrorCode.RRU_ERROR_OK)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataSpecific: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
                }
                else if (result.Timeout)
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataSpecific: {ReaderStartV3.Properties.Resources.Timeout}", EnumMessageType.Error));
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"SyncWriteMaskedDataSpecific: {TranslateResultFlag.Translate(result.ResultData.ResultFlag)}", EnumMessageType.Error));
                }
            }

            // This is set after every message is published, so the indicator changes only once the
            // whole report is out.
            WriteMaskedDataSpecificGlowState = successful ? Glow.State.GlowState.OK : Glow.State.GlowState.Error;
        }
        #endregion
    }
    #endregion
}
