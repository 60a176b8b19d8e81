/*
 * Sends SQL-style text commands to the reader's access manager to add, edit, delete and list read
 * points, and to add, edit, delete and list the links between read points and inputs; it also
 * edits inputs. Each outcome becomes a glow state and a published status message. Every method
 * encodes a command string from the entity class's static helpers as UTF-8 with a trailing NUL and
 * awaits AccessManagerTask. It then checks the reader error code, the timeout and the result flag,
 * in that order. The two refresh methods decode a binary table reply into lists, and the link
 * refresh also reloads ReadPoints and Inputs to resolve ids.
 */
using System;
using Caliburn.Micro;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Helper;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using static Glow.State;
using static ReaderFunctionsClass.ReaderFunctions;
using RRU4DotNet;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    /// <summary>
    /// View model class for ReaderModelV3: Apps AccessManager View
    /// </summary>

    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        #region *** Read/Write ***

        /// <summary>
        /// Sends the edit command for one input and reports the outcome through EditInputGlowState
        /// and a status message; nothing is returned, so callers learn the result only from that
        /// state.
        /// </summary>
        private async Task EditInputTask(InputClass input)
        {
            // The command text gets a NUL appended before UTF-8 encoding, so the bytes sent end in
            // a zero byte; reply text is handled the same way and is trimmed of trailing NULs
            // below.
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(InputClass.Edit(input) + "\0"));

            // A reader error code other than RCE_NO_ERROR takes precedence over the timeout and
            // result flag, which are not looked at in that case; only the path where all three
            // checks pass sets the glow state to OK.
            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        EditInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditInput: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        EditInputGlowState = GlowState.Error;
                        // When the reply carries data it is decoded as UTF-8, stripped of trailing
                        // NULs and appended after the translated flag. When ResultData is null the
                        // conditional yields null, which string concatenation treats as empty, so
                        // the message ends after the flag text.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditInput: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    EditInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditInput: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                EditInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditInput: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Adds one read point to input link with the same send and check sequence, reporting
        /// through AddReadPointInputGlowState and messages labelled AddReadPointInput.
        /// </summary>
        private async Task AddReadPointInputTask(ReadPointInputClass readPointInput)
        {
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointInputClass.Add(readPointInput) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        AddReadPointInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPointInput: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        AddReadPointInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPointInput: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    AddReadPointInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPointInput: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                AddReadPointInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPointInput: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Deletes one read point to input link; the command comes from ReadPointInputClass.Delete,
        /// and the result goes to DeleteReadPointInputGlowState.
        /// </summary>
        private async Task DeleteReadPointInputTask(ReadPointInputClass readPointInput)
        {
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointInputClass.Delete(readPointInput) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        DeleteReadPointInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPointInput: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteReadPointInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPointInput: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteReadPointInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPointInput: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                DeleteReadPointInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPointInput: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Loads all read point to input links and returns them as a list, which stays empty on any
        /// failure. As a side effect it replaces ReadPoints and Inputs with freshly loaded lists
        /// before building the links.
        /// </summary>
        private async Task<List<ReadPointInputClass>> RefreshReadPointInputTask()
        {
            var readPointInputs = new List<ReadPointInputClass>();

            // ReadPointInputClass.Select is used as a value here, not called, and its text is sent
            // with the same NUL terminator.
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointInputClass.Select + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        // The null-conditional makes the comparison false when ResultData is null,
                        // so a missing reply and one shorter than 8 bytes both end in the NoData
                        // branch. Eight bytes are needed for the two 32-bit counts that follow.
                        if (result.ResultData?.Length > 7)
                        {
                            // The span wraps the reply array for slicing.
                            var resultData = new Span<byte>(result.ResultData);

                            // The first four bytes hold the row count and the next four the column
                            // count, both little-endian; for example the bytes 02 00 00 00 give 2
                            // rows.
                            var rows = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(0, 4));
                            var columns = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(4, 4));

                            // Everything after the 8-byte header is decoded as UTF-8 and split on
                            // NUL into a flat cell array. An exactly 8-byte reply gives one empty
                            // cell, and a trailing NUL gives a final empty cell.
                            var cells = Encoding.UTF8.GetString(resultData.Slice(8).ToArray()).Split((Char)0);

                            // With zero rows ColumnsOk is not consulted. The loop bound then
                            // equals columns, so the loop does not run and an empty list is
                            // reported as success.
                            if (rows == 0 || ReadPointInputClass.ColumnsOk(cells))
                            {
                                // Read points and inputs are refreshed first so the relation ids
                                // in each row can be resolved against current lists.
                                // RefreshReadPointsTask sets its own glow state and publishes its
                                // own message. If a lookup list comes back empty, every id in that
                                // column falls back to a placeholder below.
                                ReadPoints = await RefreshReadPointsTask();
                                Inputs = await RefreshInputsTask();

                                // The loop starts at offset columns, skipping the first block of
                                // cells, and steps one row at a time up to (rows + 1) * columns.
                                // For example, with rows = 2 and columns = 3 it reads cells 3 to 5
                                // and 6 to 8, then stops at 9. Each row is read by position as id,
                                // read point id, input id.
                                for (uint Offset = columns; Offset < (rows + 1) * columns; Offset += columns)
                                {
                                    // A row whose id cell is not an integer is skipped without any
                                    // message, and so is a row whose read point or input cell
                                    // fails to parse. A link is added only when all three cells
                                    // parse.
                                    if (int.TryParse(cells[(int)Offset], out var readPointInputId))
                                    {
                                        var readPointInput = new ReadPointInputClass(readPointInputId);

                                        if (int.TryParse(cells[(int)Offset + 1], out var readPointRelationId))
                                        {
                                            // A read point id not found in ReadPoints becomes a
                                            // placeholder ReadPointClass named with the id and
                                            // "(n/a)", for example "12 (n/a)" for id 12, so the
                                            // link is still listed.
                                            readPointInput.ReadPoint = ReadPoints.FirstOrDefault(c => c.ID == readPointRelationId) ?? (new ReadPointClass(readPointRelationId, $"{readPointRelationId} (n/a)", true));

                                            if (int.TryParse(cells[(int)Offset + 2], out var inputRelationId))
                                            {
                                                // Input ids get the same treatment against Inputs,
                                                // so a link whose input is unknown shows as "id
                                                // (n/a)" instead of being dropped.
                                                readPointInput.Input = Inputs.FirstOrDefault(c => c.ID == inputRelationId) ?? (new InputClass(inputRelationId, $"{inputRelationId} (n/a)", true));

                                                readPointInputs.Add(readPointInput);
                                            }
                                        }
                                    }
                                }

                                // Success is reported even if some rows were skipped during
                                // parsing, so the returned count can be lower than rows.
                                RefreshReadPointInputGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + Properties.Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                // Reached when rows is nonzero but ColumnsOk rejects the cells;
                                // this is reported as NoData, not as a column error.
                                RefreshReadPointInputGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + Properties.Resources.NoData, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            // Covers a null reply or one too short to hold both counts.
                            RefreshReadPointInputGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + Properties.Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshReadPointInputGlowState = GlowState.Error;

                        // Same message building as the other flag failures, with the trimmed reply
                        // text appended when present.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshReadPointInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                RefreshReadPointInputGlowState = GlowState.Error;

                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPointInput: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }

            // On every failure branch this list is still empty; on success it holds only the rows
            // that parsed.
            return readPointInputs;
        }

        /// <summary>
        /// Sends the edit command for one read point to input link and reports through
        /// EditReadPointInputGlowState.
        /// </summary>
        private async Task EditReadPointInputTask(ReadPointInputClass readPointInput)
        {
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointInputClass.Edit(readPointInput) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        EditReadPointInputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPointInput: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        EditReadPointInputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPointInput: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    EditReadPointInputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPointInput: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                EditReadPointInputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPointInput: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Adds one read point using ReadPointClass.Add and reports through AddReadPointGlowState.
        /// </summary>
        private async Task AddReadPointTask(ReadPointClass readPoint)
        {
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointClass.Add(readPoint) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        AddReadPointGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPoint: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        AddReadPointGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPoint: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    AddReadPointGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPoint: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                AddReadPointGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": AddReadPoint: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Deletes one read point using ReadPointClass.Delete and reports through
        /// DeleteReadPointGlowState.
        /// </summary>
        private async Task DeleteReadPointTask(ReadPointClass readPoint)
        {
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointClass.Delete(readPoint) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        DeleteReadPointGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPoint: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteReadPointGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPoint: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteReadPointGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPoint: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                DeleteReadPointGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": DeleteReadPoint: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Loads all read points as a list, which stays empty on any failure.
        /// RefreshReadPointInputTask also uses it to fill ReadPoints before resolving link ids.
        /// </summary>
        private async Task<List<ReadPointClass>> RefreshReadPointsTask()
        {
            var readPoints = new List<ReadPointClass>();

            // Unlike the link query, ReadPointClass.Select is called as a method to get its
            // command text.
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointClass.Select() + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        // Needs at least the 8-byte header of two little-endian 32-bit counts; a
                        // null reply also fails this test and is reported as NoData.
                        if (result.ResultData?.Length > 7)
                        {
                            var resultData = new Span<byte>(result.ResultData);

                            var rows = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(0, 4));
                            var columns = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(4, 4));

                            // Cells are NUL-separated UTF-8 strings following the header, read row
                            // by row in the loop below.
                            var cells = Encoding.UTF8.GetString(resultData.Slice(8).ToArray()).Split((Char)0);

                            // Zero rows passes without ColumnsOk and gives an empty list with an
                            // OK state, because the loop bound equals its start.
                            if (rows == 0 || ReadPointClass.ColumnsOk(cells))
                            {
                                // Starts one row in, as in the link refresh, and reads three cells
                                // per row: id, name and time to read.
                                for (uint Offset = columns; Offset < (rows + 1) * columns; Offset += columns)
                                {
                                    if (int.TryParse(cells[(int)Offset], out var readPointId))
                                    {
                                        // The name cell is taken as is, without parsing or
                                        // trimming, so an empty cell gives an empty name.
                                        var readPoint = new ReadPointClass(readPointId, cells[(int)Offset + 1]);

                                        // A read point is added only when its time to read parses
                                        // as an integer. Otherwise the object built above is
                                        // discarded and the row is dropped silently.
                                        if (int.TryParse(cells[(int)Offset + 2], out var timeToRead))
                                        {
                                            readPoint.TimeToRead = timeToRead;

                                            readPoints.Add(readPoint);
                                        }
                                    }
                                }

                                // OK is set even when rows were dropped, so callers see success
                                // with possibly fewer entries than rows.
                                RefreshReadPointGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + Properties.Resources.Successful, EnumMessageType.Info));
                            }
                            else
                            {
                                // A nonzero row count with cells that ColumnsOk rejects is
                                // reported as NoData.
                                RefreshReadPointGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + Properties.Resources.NoData, EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshReadPointGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + Properties.Resources.NoData, EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshReadPointGlowState = GlowState.Error;

                        // Appends the reply text, trimmed of trailing NULs, when the device sent
                        // any.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshReadPointGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                RefreshReadPointGlowState = GlowState.Error;

                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": RefreshReadPoint: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }

            // Returned to the caller, which is responsible for storing it; the link refresh
            // assigns it to ReadPoints.
            return readPoints;
        }

        /// <summary>
        /// Sends the edit command for one read point and reports through EditReadPointGlowState
        /// with messages labelled EditReadPoint.
        /// </summary>
        private async Task EditReadPointTask(ReadPointClass readPoint)
        {
            // The edit text is built by ReadPointClass.Edit from the passed object.
            var result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(ReadPointClass.Edit(readPoint) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RCE_NO_ERROR)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.STATUS_SUCCESS)
                    {
                        EditReadPointGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPoint: " + Properties.Resources.Successful, EnumMessageType.Info));
                    }
                    else
                    {
                        EditReadPointGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPoint: " + result.ResultFlag.Translate() + (result.ResultData != null ? ": " + Encoding.UTF8.GetString(result.ResultData).TrimEnd(new[] { '\0' }) : null), EnumMessageType.Error));
                    }
                }
                else
                {
                    EditReadPointGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPoint: " + Properties.Resources.Timeout, EnumMessageType.Error));
                }
            }
            else
            {
                // The reader error code is translated into the message, as in every other method
                // here.
                EditReadPointGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": EditReadPoint: " + result.ReaderErrorCode.Translate(), EnumMessageType.Error));
            }
        }

        #endregion
    }
}
