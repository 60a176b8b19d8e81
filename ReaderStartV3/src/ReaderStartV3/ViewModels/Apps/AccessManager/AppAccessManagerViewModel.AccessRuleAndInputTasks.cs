/*
 * Runs the access manager's table operations for outputs, for links between read points, user
 * groups and outputs, and for inputs, and turns each reader reply into a status light and a status
 * message. Every method builds a command string with a static builder on the matching data class,
 * appends a NUL terminator and sends it as UTF-8 through ReaderFunctions.AccessManagerTask with
 * SQLTableCommand. It then checks the reply in a fixed order: the reader error code, then the
 * timeout flag, then the result flag. The matching GlowState property becomes OK only when every
 * check passes, and each outcome is published through _eventAggregator as "Name: Operation: text".
 * The two refresh methods also decode a binary table reply into objects, resolving ids against
 * lookup collections and putting faulty placeholders in place of ids that are not found.
 */
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Helper;
using ReaderStartV3.Interfaces;
using ReaderStartV3.Properties;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;


namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Sends the edit statement for one output. Unlike the other builders in this file,
        /// OutputClass.Edit also receives _schemaVersion, so the statement text depends on the
        /// schema version held by this view model. Nothing is returned: callers learn the outcome
        /// only from EditOutputGlowState and the published status message.
        /// </summary>
        private async Task EditOutputTask(OutputClass output)
        {
            // The "\0" appended before encoding becomes part of the payload, so the reader
            // receives a NUL-terminated UTF-8 string. Every command sent in this file is built the
            // same way.
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(OutputClass.Edit(output, _schemaVersion) + "\0"));
            // The transport-level error code is checked first. Timeout and ResultFlag are read
            // only when the reader call itself reported no error.
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    // A reply that arrived in time can still carry a non-OK result flag for the
                    // command itself, and that case is handled separately from timeouts.
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        // OK is set only on this innermost branch. Each of the other three
                        // branches sets Error, so the light reflects the most recent attempt.
                        EditOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditOutput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        EditOutputGlowState = GlowState.Error;
                        // The translated flag is followed by any text the reader returned in
                        // ResultData, with trailing NUL bytes trimmed. When ResultData is null the
                        // conditional yields null, which adds nothing to the string, so the
                        // message ends at the flag text.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditOutput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    EditOutputGlowState = GlowState.Error;
                    // The timeout message omits the result flag because the flag is not evaluated
                    // on this branch.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditOutput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                EditOutputGlowState = GlowState.Error;
                // Only the translated reader error code is reported here. ResultData is not shown
                // for this kind of failure.
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditOutput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Adds one link row that ties a read point, a user group and an output together. It
        /// follows the same three-stage reply check as the output edit and reports through
        /// AddReadPointUserGroupOutputGlowState.
        /// </summary>
        private async Task AddReadPointUserGroupOutputTask(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointUserGroupOutputClass.Add(readPointUserGroupOutput) + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        AddReadPointUserGroupOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddReadPointUserGroupOutput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        AddReadPointUserGroupOutputGlowState = GlowState.Error;
                        // The error message format is the same as in the other methods: the flag
                        // translation, plus the reader's own text when ResultData is not null.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddReadPointUserGroupOutput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    AddReadPointUserGroupOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddReadPointUserGroupOutput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                AddReadPointUserGroupOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddReadPointUserGroupOutput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Deletes one link row. The statement comes from ReadPointUserGroupOutputClass.Delete, and
        /// the outcome is reported only through DeleteReadPointUserGroupOutputGlowState and a
        /// status message.
        /// </summary>
        private async Task DeleteReadPointUserGroupOutputTask(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointUserGroupOutputClass.Delete(readPointUserGroupOutput) + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        DeleteReadPointUserGroupOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteReadPointUserGroupOutput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteReadPointUserGroupOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteReadPointUserGroupOutput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteReadPointUserGroupOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteReadPointUserGroupOutput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                DeleteReadPointUserGroupOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteReadPointUserGroupOutput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Reads every link row from the reader and resolves each stored id against the three
        /// collections the caller passes in. The returned list is empty on every error branch and
        /// also when the table has zero rows, so the list alone cannot tell a failure from an empty
        /// table. RefreshReadPointUserGroupOutputGlowState is what separates the two cases.
        /// </summary>
        private async Task<List<ReadPointUserGroupOutputClass>> RefreshReadPointUserGroupOutputTask(IReadOnlyCollection<ReadPointClass> readPoints, IReadOnlyCollection<UserGroupClass> userGroups, IReadOnlyCollection<OutputClass> outputs)
        {
            // The list is created before the call, so every path returns a non-null list even when
            // nothing is added.
            List<ReadPointUserGroupOutputClass> readPointUserGroupOutputs = new List<ReadPointUserGroupOutputClass>();
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointUserGroupOutputClass.Select + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        // The reply needs at least 8 bytes to hold the two 32-bit header values.
                        // When ResultData is null, the null-conditional makes the comparison
                        // false, so a null or shorter reply falls through to the NoData branch.
                        if (appResultClass.ResultData?.Length > 7)
                        {
                            Span<byte> span = appResultClass.ResultData.AsSpan();
                            // Reply layout: bytes 0 to 3 hold the row count and bytes 4 to 7 the
                            // column count, both little-endian unsigned 32-bit values. The
                            // remaining bytes are UTF-8 cell text separated by NUL characters.
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(0, 4));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4, 4));
                            // Splitting on NUL gives one flat array of cells in row order. The
                            // first `columns` cells form the header row, and if the data ends with
                            // a NUL, Split also leaves an empty last element.
                            string[] result = Encoding.UTF8.GetString(span.Slice(8).ToArray()).Split('\0');
                            // With zero rows, short-circuit evaluation skips the header check, and
                            // the loop below does not run because its start value already equals
                            // its bound. The empty result still ends as OK. With one or more rows,
                            // the header cells must pass ColumnsOk or the reply is reported as
                            // NoData.
                            if (rows == 0 || ReadPointUserGroupOutputClass.ColumnsOk(result))
                            {
                                uint row;
                                // `row` is the index of each data row's first cell. It starts just
                                // after the header and stops before (rows + 1) * columns. Example:
                                // with rows = 2 and columns = 4, the header is cells 0 to 3, the
                                // rows start at cells 4 and 8, and the loop ends at 12. Only
                                // offsets 0 to 3 of each row are read.
                                for (row = columns; row < (rows + 1) * columns; row += columns)
                                {
                                    // Any of the four cells failing int.TryParse drops the whole
                                    // row without any status message. Rows that are dropped this
                                    // way do not change the final OK state.
                                    if (int.TryParse(result[row], out int idReadPointUserGroupOutput))
                                    {
                                        ReadPointUserGroupOutputClass readPointUserGroupOutput = new ReadPointUserGroupOutputClass(idReadPointUserGroupOutput);
                                        if (int.TryParse(result[row + 1], out int idReadPoint))
                                        {
                                            // An id that is missing from readPoints still keeps
                                            // the row. A faulty placeholder stands in so the
                                            // broken reference stays visible. Example: read point
                                            // id 7 with no match becomes a read point named "7
                                            // (n/a)".
                                            readPointUserGroupOutput.ReadPoint = readPoints.FirstOrDefault((ReadPointClass c) => c.ID == idReadPoint) ?? new ReadPointClass(idReadPoint, $"{idReadPoint} (n/a)", faulty: true);
                                            if (int.TryParse(result[row + 2], out int idUserGroup))
                                            {
                                                // User groups are resolved the same way. Matching
                                                // uses ID only, so the first entry wins if the
                                                // collection holds duplicate ids.
                                                readPointUserGroupOutput.UserGroup = userGroups.FirstOrDefault((UserGroupClass c) => c.ID == idUserGroup) ?? new UserGroupClass(idUserGroup, $"{idUserGroup} (n/a)", faulty: true);
                                                if (int.TryParse(result[row + 3], out int idOutput))
                                                {
                                                    // The link is added only after all four cells have
                                                    // parsed. The output fallback works the same way as
                                                    // the read point and user group fallbacks.
                                                    readPointUserGroupOutput.Output = outputs.FirstOrDefault((OutputClass c) => c.ID == idOutput) ?? new OutputClass(idOutput, $"{idOutput} (n/a)", faulty: true);
                                                    readPointUserGroupOutputs.Add(readPointUserGroupOutput);
                                                }
                                            }
                                        }
                                    }
                                }
                                // OK is set after the loop whatever number of rows survived
                                // parsing, including none.
                                RefreshReadPointUserGroupOutputGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                // A header that fails ColumnsOk is reported with the same NoData
                                // text as a reply that is too short.
                                RefreshReadPointUserGroupOutputGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + Resources.NoData, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshReadPointUserGroupOutputGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshReadPointUserGroupOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshReadPointUserGroupOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                RefreshReadPointUserGroupOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshReadPointUserGroupOutput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
            // On every path except the successful decode, the list is still empty when it is
            // returned here.
            return readPointUserGroupOutputs;
        }

        /// <summary>
        /// Edits one link row in place. The statement comes from
        /// ReadPointUserGroupOutputClass.Edit, and the reply is checked in the same three stages as
        /// the other single-row commands.
        /// </summary>
        private async Task EditReadPointUserGroupOutputTask(ReadPointUserGroupOutputClass readPointUserGroupOutput)
        {
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointUserGroupOutputClass.Edit(readPointUserGroupOutput) + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        EditReadPointUserGroupOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditReadPointUserGroupOutput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        EditReadPointUserGroupOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditReadPointUserGroupOutput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    EditReadPointUserGroupOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditReadPointUserGroupOutput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                EditReadPointUserGroupOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "EditReadPointUserGroupOutput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Adds one input definition. Success and failure are reported only through
        /// AddInputGlowState and a published status message.
        /// </summary>
        private async Task AddInputTask(InputClass input)
        {
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(InputClass.Add(input) + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        AddInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddInput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        AddInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddInput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    AddInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddInput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                AddInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "AddInput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Deletes one input definition. The reply handling matches AddInputTask, but the result
        /// goes to DeleteInputGlowState.
        /// </summary>
        private async Task DeleteInputTask(InputClass input)
        {
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(InputClass.Delete(input) + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        DeleteInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteInput" + ": " + Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteInput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteInput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                DeleteInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "DeleteInput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Reads every input row and links each row to a GPIO card and to one input on that card.
        /// The card list is fetched again inside this method rather than passed in. The result is
        /// an empty list on every error branch and when the table has zero rows.
        /// </summary>
        private async Task<List<InputClass>> RefreshInputsTask()
        {
            List<InputClass> inputs = new List<InputClass>();
            ReaderFunctions.AppResultClass appResultClass = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(InputClass.Select + "\0"));
            if (appResultClass.ReaderErrorCode == RRU4DotNet.tReaderErrorCode.PM_readerErrorCode_NoErrors)
            {
                if (!appResultClass.Timeout)
                {
                    if (appResultClass.ResultFlag == RRU4DotNet.tResultFlag.PM_resultFlag_NoErrors)
                    {
                        if (appResultClass.ResultData?.Length > 7)
                        {
                            Span<byte> span = appResultClass.ResultData.AsSpan();
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(0, 4));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4, 4));
                            string[] result = Encoding.UTF8.GetString(span.Slice(8).ToArray()).Split('\0');
                            // The card list is refreshed and stored in GPIOCardsInput before the
                            // header check. It is therefore replaced even when the reply then
                            // counts as NoData. This second awaited call happens only after the
                            // first reply passed all checks and had at least 8 bytes.
                            GPIOCardsInput = await RefreshGPIOCardsInputTask();
                            // As in the link refresh, zero rows skips ColumnsOk and the loop, so
                            // the result is an empty list with an OK state.
                            if (rows == 0 || InputClass.ColumnsOk(result))
                            {
                                uint row;
                                for (row = columns; row < (rows + 1) * columns; row += columns)
                                {
                                    if (int.TryParse(result[row], out int id))
                                    {
                                        // Cell 1 is used as the input's name exactly as received.
                                        // The object is created with faulty set to false even when
                                        // the card or input lookup below falls back to a
                                        // placeholder.
                                        InputClass input = new InputClass(id, result[row + 1], faulty: false);
                                        if (int.TryParse(result[row + 2], out int cardNumber))
                                        {
                                            // Cards are matched by CardNumber. An unknown number
                                            // gives a faulty placeholder card named, for example,
                                            // "3 (n/a)", built with both of its remaining
                                            // constructor arguments null.
                                            input.Card = GPIOCardsInput.FirstOrDefault((GPIOCardClass c) => c.CardNumber == cardNumber) ?? new GPIOCardClass($"{cardNumber} (n/a)", cardNumber, null, null, faulty: true);
                                            if (int.TryParse(result[row + 3], out int inputNumber))
                                            {
                                                // The input number is matched against the Value of
                                                // the card's Inputs entries. When Inputs is null,
                                                // the null-conditional yields null, and a faulty
                                                // placeholder input is used. Example: card 2 with no
                                                // input 5 gives an input named "5 (n/a)".
                                                input.Input = input.Card.Inputs?.FirstOrDefault((IKeyValue c) => c.Value == inputNumber) ?? new GPIOInputClasss($"{inputNumber} (n/a)", inputNumber, faulty: true);
                                                // An input is added only after all four cells have
                                                // parsed. A failed parse at any step drops the row
                                                // without a message.
                                                inputs.Add(input);
                                            }
                                        }
                                    }
                                }
                                // OK is set after the loop regardless of how many rows were
                                // dropped.
                                RefreshInputGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                RefreshInputGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + Resources.NoData, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshInputGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + TranslateResultFlag.Translate(appResultClass.ResultFlag) + ((appResultClass.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResultClass.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                RefreshInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(base.Name + ": " + "RefreshInput" + ": " + TranslateReaderErrorCode.Translate(appResultClass.ReaderErrorCode), EnumMessageType.Error));
            }
            // Only the successful decode branch fills this list. Every other branch returns it
            // empty.
            return inputs;
        }
    }
}
