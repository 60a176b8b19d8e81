/*
 * Sends access-manager table commands to the reader and reports each outcome back to the UI. The
 * commands edit tag user groups, add, delete, edit and list user groups, and add, delete and list
 * outputs. Each command string comes from a static helper on TagUserGroupClass, UserGroupClass or
 * OutputClass and is sent as NUL-terminated UTF-8 through ReaderFunctions.AccessManagerTask with
 * SQLTableCommand. The answer is judged in a fixed order: reader error code, then timeout, then
 * result flag. The matching GlowState property is set to OK or Error, and a StatusDataClass
 * message goes out on _eventAggregator. The two refresh methods also decode a binary table of row
 * and column counts followed by NUL-separated cells and return the parsed objects; the output
 * variants depend on the shared _schemaVersion field.
 */
using Caliburn.Micro;
using Glow;
using static Glow.State;
using ReaderFunctionsClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using RRU4DotNet;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Sends the command string built by TagUserGroupClass.Edit and awaits the reader's answer.
        /// Only the OK or Error state in EditTagUserGroupGlowState and a status message report the
        /// outcome; nothing is returned. No exception handling happens here, so a throwing
        /// AccessManagerTask propagates to the caller with the glow state left unchanged.
        /// </summary>
        private async Task EditTagUserGroupTask(TagUserGroupClass tagUserGroup)
        {
            ReaderFunctions.AppResultClass _appResult;

            // The "\0" is appended before encoding, so the byte buffer sent to the reader ends
            // with a NUL terminator after the UTF-8 command text.
            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(TagUserGroupClass.Edit(tagUserGroup)
                + "\0"));

            // The transport error code is checked first. Timeout and ResultFlag are only inspected
            // when the call itself reported RRU_SUCCESS, so a transport failure is always reported
            // with the translated reader error code and never as a timeout.
            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    // Only EnumResultFlag.SUCCESS, cast to tResultFlag, counts as success; every
                    // other flag value falls into the error branch below.
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        EditTagUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditTagUserGroup: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        EditTagUserGroupGlowState = GlowState.Error;
                        // On a failing flag, any ResultData is shown as text after the translated
                        // flag, with trailing NUL characters trimmed. When ResultData is null, the
                        // conditional yields null, which interpolates as an empty string, so the
                        // message ends at the flag text.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditTagUserGroup: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    EditTagUserGroupGlowState = GlowState.Error;
                    // A timeout is reported with the generic Timeout resource text; the result
                    // flag and data are not looked at in this case.
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditTagUserGroup: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                EditTagUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditTagUserGroup: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Uses the same request and three-step result handling as the edit above, but with the
        /// command from UserGroupClass.Add, and reports through AddUserGroupGlowState under the
        /// "AddUserGroup" label.
        /// </summary>
        private async Task AddUserGroupTask(UserGroupClass userGroup)
        {
            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(UserGroupClass.Add(userGroup)
                + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        AddUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddUserGroup: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        AddUserGroupGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddUserGroup: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    AddUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddUserGroup: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                AddUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddUserGroup: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Sends the command from UserGroupClass.Delete and reports through
        /// DeleteUserGroupGlowState. The outcome branches and messages follow the same pattern as
        /// the add and edit tasks.
        /// </summary>
        private async Task DeleteUserGroupTask(UserGroupClass userGroup)
        {
            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(UserGroupClass.Delete(userGroup)
                + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        DeleteUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteUserGroup: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteUserGroupGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteUserGroup: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteUserGroup: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                DeleteUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteUserGroup: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Returns the user groups read from the reader. The list stays empty on every failure
        /// path, so an empty result alone does not show whether the table was empty or the call
        /// failed; RefreshUserGroupGlowState tells the two apart.
        /// </summary>
        private async Task<List<UserGroupClass>> RefreshUserGroupsTask()
        {
            List<UserGroupClass> userGroups = new List<UserGroupClass>();

            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(UserGroupClass.Select + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        // More than 7 bytes means at least the two 4-byte counts are present. If
                        // ResultData is null, the null-conditional makes the comparison false, so
                        // a missing payload also takes the NoData branch.
                        if (_appResult.ResultData?.Length > 7) // >=sizeof(uint)+sizeof(uint)
                        {
                            Span<byte> _resultSpan = _appResult.ResultData.AsSpan();

                            // Bytes 0–3 hold the row count and bytes 4–7 the column count, both
                            // little-endian.
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(_resultSpan.Slice(0, sizeof(uint)));

                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(_resultSpan.Slice(4, sizeof(uint)));

                            // Everything after the 8-byte header is one UTF-8 string of cells
                            // separated by NUL characters. A trailing NUL yields one extra empty
                            // element at the end of the array.
                            string[] _result = Encoding.UTF8.GetString(_resultSpan.Slice(8).ToArray()).Split((char)0);

                            // When rows is 0, the || short-circuits and ColumnsOk is not called,
                            // so an empty table counts as success and returns an empty list.
                            if (rows == 0 || UserGroupClass.ColumnsOk(_result))
                            {
                                // The index starts at columns, so the first columns cells are
                                // skipped before row data is read, and each step moves one whole
                                // row. Example: rows = 2 and columns = 2 give i = 2 and then 4;
                                // the loop stops at 6, which is (2 + 1) * 2.
                                for (uint i = columns; i < (rows + 1) * columns; i += columns)
                                {
                                    // A row whose first cell does not parse as an int is skipped
                                    // silently. The row after it is still read, and the overall
                                    // state is still OK.
                                    if (int.TryParse(_result[(int)i], out int userGroupId))
                                    {
                                        // The second cell of the row is passed straight through as
                                        // the second constructor argument, with false as the
                                        // third.
                                        userGroups.Add(new UserGroupClass(
                                            userGroupId,
                                            _result[(int)i + 1],
                                            false));
                                    }
                                }

                                // OK is set even when rows were skipped by the parse check above.
                                RefreshUserGroupGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Properties.Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                RefreshUserGroupGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Properties.Resources.NoData}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            // A payload too short for the header is reported with the same NoData
                            // text as a failed column check, so the two cases look alike in the
                            // status bar.
                            RefreshUserGroupGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Properties.Resources.NoData}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshUserGroupGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                RefreshUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshUserGroups: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }

            return userGroups;
        }

        /// <summary>
        /// Sends the command from UserGroupClass.Edit and reports through EditUserGroupGlowState.
        /// It is distinct from the tag user group edit at the top, which uses TagUserGroupClass.
        /// </summary>
        private async Task EditUserGroupTask(UserGroupClass userGroup)
        {
            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(UserGroupClass.Edit(userGroup)
                + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        EditUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditUserGroup: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        EditUserGroupGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditUserGroup: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    EditUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditUserGroup: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                EditUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: EditUserGroup: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Unlike the user group commands, OutputClass.Add also takes _schemaVersion, so the
        /// command text depends on the schema version currently held in this view model.
        /// </summary>
        private async Task AddOutputTask(OutputClass output)
        {
            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(OutputClass.Add(output, _schemaVersion)
                + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        AddOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddOutput: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        AddOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddOutput: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    AddOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddOutput: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                AddOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddOutput: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// OutputClass.Delete is called without the schema version, so it depends only on the
        /// output passed in.
        /// </summary>
        private async Task DeleteOutputTask(OutputClass output)
        {
            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(OutputClass.Delete(output)
                + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        DeleteOutputGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteOutput: {Properties.Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteOutput: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteOutput: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                DeleteOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteOutput: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Lists outputs and resolves each one's card and output against the current GPIO card
        /// list. A row is added only if its id, card number, output number and duration all parse.
        /// Color is read only for schema version 4 and above, and a color that fails to parse
        /// leaves Color unset but still keeps the row.
        /// </summary>
        private async Task<List<OutputClass>> RefreshOutputsTask()
        {
            List<OutputClass> outputs = new List<OutputClass>();

            ReaderFunctions.AppResultClass _appResult;

            _appResult = await ReaderFunctions.AccessManagerTask(
                ReaderFunctions.EnumAccessManager.SQLTableCommand,
                Encoding.UTF8.GetBytes(OutputClass.Select(_schemaVersion) + "\0"));

            if (_appResult.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
            {
                if (!_appResult.Timeout)
                {
                    if (_appResult.ResultFlag == (tResultFlag)EnumResultFlag.SUCCESS)
                    {
                        if (_appResult.ResultData?.Length > 7) // >=sizeof(uint)+sizeof(uint)
                        {
                            Span<byte> _resultSpan = _appResult.ResultData.AsSpan();

                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(_resultSpan.Slice(0, sizeof(uint)));

                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(_resultSpan.Slice(4, sizeof(uint)));

                            string[] _result = Encoding.UTF8.GetString(_resultSpan.Slice(8).ToArray()).Split((char)0);

                            // As with user groups, rows == 0 skips ColumnsOk and returns an empty
                            // list with an OK state.
                            if (rows == 0 || OutputClass.ColumnsOk(_result, _schemaVersion))
                            {
                                // The card list is refreshed before the rows are parsed, so the
                                // card lookups below use the fresh list. The refresh only happens
                                // on this success path, including when the table is empty.
                                GPIOCardsOutput = await RefreshGPIOCardsOutputTask();

                                for (uint i = columns; i < (rows + 1) * columns; i += columns)
                                {
                                    // Row cells by offset from i: 0 is id, 1 is the second
                                    // constructor argument, 2 is card number, 3 is output number,
                                    // 4 is duration and 5 is color.
                                    if (int.TryParse(_result[(int)i], out int id))
                                    {
                                        OutputClass output = new OutputClass(
                                            id,
                                            _result[(int)i + 1],
                                            false);

                                        if (int.TryParse(_result[(int)i + 2], out int _gpioCardNumber))
                                        {
                                            // If no loaded card has this number, a placeholder
                                            // card is created and labelled with the number plus "
                                            // (n/a)". This means output.Card is never null below,
                                            // even for a card number the reader no longer lists.
                                            output.Card = GPIOCardsOutput.FirstOrDefault(c => c.CardNumber == _gpioCardNumber) ??
                                                new GPIOCardClass(
                                                    $"{_gpioCardNumber} (n/a)",
                                                    _gpioCardNumber,
                                                    null,
                                                    null,
                                                    true);

                                            if (int.TryParse(_result[(int)i + 3], out int _outputNumber))
                                            {
                                                // The order of the branches matters. Card 256 on app
                                                // 1.9.0 or later is tested first, then any card
                                                // above 128 on 1.2.0 or later, and both fall back to
                                                // an LEDClass. Example: card 130 on 1.2.0 gets an
                                                // LEDClass fallback; card 5 gets a GPIOOutputClass
                                                // fallback.
                                                if (AppVersion.GreaterEqual_1_9_0 &&
                                                    output.Card.CardNumber == 256)
                                                {
                                                    // Outputs? tolerates a card whose Outputs is null,
                                                    // such as the placeholder card. Without a match, a
                                                    // placeholder entry labelled "<number> (n/a)" is
                                                    // created with true as its third argument.
                                                    output.Output = output.Card.Outputs?.FirstOrDefault(c => c.Value == _outputNumber) ??
                                                        new LEDClass(
                                                            $"{_outputNumber} (n/a)",
                                                            _outputNumber,
                                                            true);
                                                }
                                                else if (AppVersion.GreaterEqual_1_2_0 && output.Card.CardNumber > 128)
                                                {
                                                    output.Output = output.Card.Outputs?.FirstOrDefault(c => c.Value == _outputNumber) ??
                                                        new LEDClass(
                                                            $"{_outputNumber} (n/a)",
                                                            _outputNumber,
                                                            true);
                                                }
                                                else
                                                {
                                                    // The type is qualified with its namespace so that
                                                    // it resolves to the AccessManager GPIOOutputClass
                                                    // rather than any same-named type from the other
                                                    // imported namespaces.
                                                    output.Output = output.Card.Outputs?.FirstOrDefault(c => c.Value == _outputNumber) ??
                                                        new Classes.Apps.AccessManager.GPIOOutputClass(
                                                            $"{_outputNumber} (n/a)",
                                                            _outputNumber,
                                                            true);
                                                }

                                                // Duration must fit a ushort. Example: "70000" or
                                                // "-1" fails to parse, and the whole row is dropped
                                                // even though its card and output were already
                                                // resolved.
                                                if (ushort.TryParse(_result[(int)i + 4], out ushort _outputDuration))
                                                {
                                                    output.Duration = _outputDuration;

                                                    // For schema versions below 4, the &&
                                                    // short-circuits, so the color cell at offset 5 is
                                                    // never read from the array.
                                                    if (_schemaVersion >= 4
                                                        && uint.TryParse(_result[(int)i + 5], out uint _outputColor))
                                                    {
                                                        output.Color = _outputColor;
                                                    }

                                                    // This is the only place a row is added, so rows
                                                    // that failed any of the earlier parse steps are
                                                    // silently left out.
                                                    outputs.Add(output);
                                                }
                                            }
                                        }
                                    }
                                }

                                // OK is reported even if some rows were dropped by the parse
                                // checks above.
                                RefreshOutputGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Properties.Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                RefreshOutputGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Properties.Resources.NoData}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshOutputGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Properties.Resources.NoData}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshOutputGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Helper.TranslateResultFlag.Translate(_appResult.ResultFlag)}{(_appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(_appResult.ResultData).TrimEnd((char)0) : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshOutputGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Properties.Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                RefreshOutputGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshOutputs: {Helper.TranslateReaderErrorCode.Translate(_appResult.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // Callers receive an empty list on every error path; RefreshOutputGlowState tells
            // failure apart from an empty table.
            return outputs;
        }
    }
}
