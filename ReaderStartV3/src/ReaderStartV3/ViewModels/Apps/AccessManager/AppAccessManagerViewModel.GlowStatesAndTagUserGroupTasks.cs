/*
 * Gives the access manager view model its bindable glow-state properties and the async tasks that
 * back up and restore the reader's database and add, delete and refresh tag-user-group rows. Every
 * task sends one EnumAccessManager command and an optional byte payload through AccessManagerTask.
 * It then checks the reply in a fixed order: reader error code success, then no timeout, then
 * ResultFlag RESULT_FINISHED. The first check that fails sets that action's glow state to Error
 * and publishes a StatusDataClass message through the event aggregator. Full success sets the glow
 * state to OK. Tag-user-group commands send SQL text built by TagUserGroupClass as UTF-8 with a
 * trailing NUL, and the refresh task parses a binary table reply into objects.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using static Glow.State;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using ReaderStartV3.Views.Apps.AccessManager;
using RRU4DotNet;
using static ReaderFunctionsClass.ReaderFunctions;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        /// <summary>
        /// Each glow-state property below follows one pattern: the getter returns its backing field
        /// and the setter writes it through Set, so a bound indicator can follow the state of the
        /// matching action.
        /// </summary>
        public GlowState EditTagUserGroupGlowState
        {
            get => _editTagUserGroupGlowState;
            set => Set(ref _editTagUserGroupGlowState, value);
        }

        /// <summary>
        /// Import and export glow states come in pairs, one for CSV files and one for XML files,
        /// for the tag-user-group table.
        /// </summary>
        public GlowState ImportTagUserGroupFromCSVGlowState
        {
            get => _importTagUserGroupFromCSVGlowState;
            set => Set(ref _importTagUserGroupFromCSVGlowState, value);
        }

        public GlowState ImportTagUserGroupFromXMLGlowState
        {
            get => _importTagUserGroupFromXMLGlowState;
            set => Set(ref _importTagUserGroupFromXMLGlowState, value);
        }

        public GlowState ExportTagUserGroupToCSVGlowState
        {
            get => _exportTagUserGroupToCSVGlowState;
            set => Set(ref _exportTagUserGroupToCSVGlowState, value);
        }

        public GlowState ExportTagUserGroupToXMLGlowState
        {
            get => _exportTagUserGroupToXMLGlowState;
            set => Set(ref _exportTagUserGroupToXMLGlowState, value);
        }

        /// <summary>
        /// The user group, output, read point and antenna sections each get four states: add,
        /// delete, refresh and edit.
        /// </summary>
        public GlowState AddUserGroupGlowState
        {
            get => _addUserGroupGlowState;
            set => Set(ref _addUserGroupGlowState, value);
        }

        public GlowState DeleteUserGroupGlowState
        {
            get => _deleteUserGroupGlowState;
            set => Set(ref _deleteUserGroupGlowState, value);
        }

        public GlowState RefreshUserGroupGlowState
        {
            get => _refreshUserGroupGlowState;
            set => Set(ref _refreshUserGroupGlowState, value);
        }

        public GlowState EditUserGroupGlowState
        {
            get => _editUserGroupGlowState;
            set => Set(ref _editUserGroupGlowState, value);
        }

        public GlowState AddOutputGlowState
        {
            get => _addOutputGlowState;
            set => Set(ref _addOutputGlowState, value);
        }

        public GlowState DeleteOutputGlowState
        {
            get => _deleteOutputGlowState;
            set => Set(ref _deleteOutputGlowState, value);
        }

        public GlowState RefreshOutputGlowState
        {
            get => _refreshOutputGlowState;
            set => Set(ref _refreshOutputGlowState, value);
        }

        public GlowState EditOutputGlowState
        {
            get => _editOutputGlowState;
            set => Set(ref _editOutputGlowState, value);
        }

        /// <summary>
        /// These states cover the table that links read points, user groups and outputs. They are
        /// separate from the plain output states above.
        /// </summary>
        public GlowState AddReadPointUserGroupOutputGlowState
        {
            get => _addReadPointUserGroupOutputGlowState;
            set => Set(ref _addReadPointUserGroupOutputGlowState, value);
        }

        public GlowState DeleteReadPointUserGroupOutputGlowState
        {
            get => _deleteReadPointUserGroupOutputGlowState;
            set => Set(ref _deleteReadPointUserGroupOutputGlowState, value);
        }

        public GlowState RefreshReadPointUserGroupOutputGlowState
        {
            get => _refreshReadPointUserGroupOutputGlowState;
            set => Set(ref _refreshReadPointUserGroupOutputGlowState, value);
        }

        public GlowState EditReadPointUserGroupOutputGlowState
        {
            get => _editReadPointUserGroupOutputGlowState;
            set => Set(ref _editReadPointUserGroupOutputGlowState, value);
        }

        /// <summary>
        /// Input states mirror the output set: add, delete, refresh and edit for inputs, then the
        /// same four for read-point inputs.
        /// </summary>
        public GlowState AddInputGlowState
        {
            get => _addInputGlowState;
            set => Set(ref _addInputGlowState, value);
        }

        public GlowState DeleteInputGlowState
        {
            get => _deleteInputGlowState;
            set => Set(ref _deleteInputGlowState, value);
        }

        public GlowState RefreshInputGlowState
        {
            get => _refreshInputGlowState;
            set => Set(ref _refreshInputGlowState, value);
        }

        public GlowState EditInputGlowState
        {
            get => _editInputGlowState;
            set => Set(ref _editInputGlowState, value);
        }

        public GlowState AddReadPointInputGlowState
        {
            get => _addReadPointInputGlowState;
            set => Set(ref _addReadPointInputGlowState, value);
        }

        public GlowState DeleteReadPointInputGlowState
        {
            get => _deleteReadPointInputGlowState;
            set => Set(ref _deleteReadPointInputGlowState, value);
        }

        public GlowState RefreshReadPointInputGlowState
        {
            get => _refreshReadPointInputGlowState;
            set => Set(ref _refreshReadPointInputGlowState, value);
        }

        public GlowState EditReadPointInputGlowState
        {
            get => _editReadPointInputGlowState;
            set => Set(ref _editReadPointInputGlowState, value);
        }

        /// <summary>
        /// States for read point actions themselves, followed by those for the antennas assigned to
        /// read points.
        /// </summary>
        public GlowState AddReadPointGlowState
        {
            get => _addReadPointGlowState;
            set => Set(ref _addReadPointGlowState, value);
        }

        public GlowState DeleteReadPointGlowState
        {
            get => _deleteReadPointGlowState;
            set => Set(ref _deleteReadPointGlowState, value);
        }

        public GlowState RefreshReadPointGlowState
        {
            get => _refreshReadPointGlowState;
            set => Set(ref _refreshReadPointGlowState, value);
        }

        public GlowState EditReadPointGlowState
        {
            get => _editReadPointGlowState;
            set => Set(ref _editReadPointGlowState, value);
        }

        public GlowState AddReadPointAntennaGlowState
        {
            get => _addReadPointAntennaGlowState;
            set => Set(ref _addReadPointAntennaGlowState, value);
        }

        public GlowState DeleteReadPointAntennaGlowState
        {
            get => _deleteReadPointAntennaGlowState;
            set => Set(ref _deleteReadPointAntennaGlowState, value);
        }

        public GlowState RefreshReadPointAntennaGlowState
        {
            get => _refreshReadPointAntennaGlowState;
            set => Set(ref _refreshReadPointAntennaGlowState, value);
        }

        public GlowState EditReadPointAntennaGlowState
        {
            get => _editReadPointAntennaGlowState;
            set => Set(ref _editReadPointAntennaGlowState, value);
        }

        /// <summary>
        /// Log actions: reading and deleting entries by date and time, then saving the log to CSV
        /// or XML.
        /// </summary>
        public GlowState GetLogByDateTimeGlowState
        {
            get => _getLogByDateTimeGlowState;
            set => Set(ref _getLogByDateTimeGlowState, value);
        }

        public GlowState DeleteLogByDateTimeGlowState
        {
            get => _deleteLogByDateTimeGlowState;
            set => Set(ref _deleteLogByDateTimeGlowState, value);
        }

        public GlowState LogSaveToCSVGlowState
        {
            get => _logSaveToCSVGlowState;
            set => Set(ref _logSaveToCSVGlowState, value);
        }

        public GlowState LogSaveToXMLGlowState
        {
            get => _logSaveToXMLGlowState;
            set => Set(ref _logSaveToXMLGlowState, value);
        }

        /// <summary>
        /// Get/set pairs for the log-enabled flag, log delay, log delay mode and heartbeat settings
        /// on the reader.
        /// </summary>
        public GlowState GetLogEnabledGlowState
        {
            get => _getLogEnabledGlowState;
            set => Set(ref _getLogEnabledGlowState, value);
        }

        public GlowState SetLogEnabledGlowState
        {
            get => _setLogEnabledGlowState;
            set => Set(ref _setLogEnabledGlowState, value);
        }

        public GlowState GetLogDelayGlowState
        {
            get => _getLogDelayGlowState;
            set => Set(ref _getLogDelayGlowState, value);
        }

        public GlowState SetLogDelayGlowState
        {
            get => _setLogDelayGlowState;
            set => Set(ref _setLogDelayGlowState, value);
        }

        public GlowState GetLogDelayModeGlowState
        {
            get => _getLogDelayModeGlowState;
            set => Set(ref _getLogDelayModeGlowState, value);
        }

        public GlowState SetLogDelayModeGlowState
        {
            get => _setLogDelayModeGlowState;
            set => Set(ref _setLogDelayModeGlowState, value);
        }

        public GlowState GetHeartbeatGlowState
        {
            get => _getHeartbeatGlowState;
            set => Set(ref _getHeartbeatGlowState, value);
        }

        public GlowState SetHeartbeatGlowState
        {
            get => _setHeartbeatGlowState;
            set => Set(ref _setHeartbeatGlowState, value);
        }

        /// <summary>
        /// Downloads the reader's database and writes the returned bytes to fileName. The file is
        /// only touched when every reply check passes and data is present. Every status message
        /// from this task, including the failure ones, is published with EnumMessageType.Info.
        /// </summary>
        private async Task BackupDBTask(string fileName)
        {
            // The backup command carries no payload, so null is passed as the data argument.
            AppResultClass result = await AccessManagerTask(EnumAccessManager.BackupDB, null);

            // The checks are nested in this order, so a timeout or result flag is only looked at
            // after the reader error code reports success.
            if (result.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RESULT_FINISHED)
                    {
                        // A null or zero-length reply counts as a failure with a NoData message,
                        // and no file is written in that case.
                        if (result.ResultData != null && result.ResultData.Length != 0)
                        {
                            try
                            {
                                // WriteAllBytes creates or overwrites the target file. Path or
                                // access exceptions land in the catch below, where they are shown
                                // in a dialog and reported.
                                File.WriteAllBytes(fileName, result.ResultData);

                                BackupDBGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {Resources.Successful}", EnumMessageType.Info));
                            }
                            catch (Exception exception)
                            {
                                // The exception is shown in a message-box dialog first. The glow
                                // state and status message are only updated after that dialog call
                                // has been awaited.
                                WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                                await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);

                                BackupDBGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {exception.Message}", EnumMessageType.Info));
                            }
                        }
                        else
                        {
                            BackupDBGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {Resources.NoData}", EnumMessageType.Info));
                        }
                    }
                    else
                    {
                        BackupDBGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {TranslateResultFlag.Translate(result.ResultFlag)}", EnumMessageType.Info));
                    }
                }
                else
                {
                    BackupDBGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {Resources.Timeout}", EnumMessageType.Info));
                }
            }
            else
            {
                BackupDBGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: BackupDB: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Info));
            }
        }

        /// <summary>
        /// Sends the whole content of fileName to the reader as a restore request. The single
        /// try/catch covers both reading the file and the request. A missing or unreadable file
        /// therefore sends nothing and ends in the Error state with a dialog.
        /// </summary>
        private async Task RestoreDBTask(string fileName)
        {
            try
            {
                // The entire file is read into memory and forwarded unchanged. No size or format
                // check is made here before sending.
                byte[] restoreData = File.ReadAllBytes(fileName);

                AppResultClass result = await AccessManagerTask(EnumAccessManager.RestoreDB, restoreData);

                if (result.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
                {
                    if (!result.Timeout)
                    {
                        // RESULT_FINISHED is the only success outcome. Restore expects no reply
                        // data, so ResultData is not inspected.
                        if (result.ResultFlag == tResultFlag.RESULT_FINISHED)
                        {
                            RestoreDBGlowState = GlowState.OK;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RestoreDB: {Resources.Successful}", EnumMessageType.Info));
                        }
                        else
                        {
                            RestoreDBGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RestoreDB: {TranslateResultFlag.Translate(result.ResultFlag)}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RestoreDBGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RestoreDB: {Resources.Timeout}", EnumMessageType.Error));
                    }
                }
                else
                {
                    // Failure messages in this task use EnumMessageType.Error, unlike the backup
                    // task.
                    RestoreDBGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RestoreDB: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
                }
            }
            catch (Exception exception)
            {
                WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);

                RestoreDBGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RestoreDB: {exception.Message}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Inserts one tag-user-group row on the reader by sending the SQL text produced by
        /// TagUserGroupClass.Add.
        /// </summary>
        private async Task AddTagUserGroupTask(TagUserGroupClass tagUserGroup)
        {
            // The SQL string gets a NUL appended before UTF-8 encoding, so the payload reaches the
            // reader as a NUL-terminated string.
            AppResultClass result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(TagUserGroupClass.Add(tagUserGroup) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RESULT_FINISHED)
                    {
                        AddTagUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddTagUserGroup: {Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        AddTagUserGroupGlowState = GlowState.Error;
                        // When the result flag is not finished, any reply bytes are decoded as
                        // UTF-8, trailing NULs are trimmed, and the text is appended after a
                        // colon. If ResultData is null, the conditional yields null and only the
                        // translated flag appears.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddTagUserGroup: {TranslateResultFlag.Translate(result.ResultFlag)}{(result.ResultData != null ? $": {Encoding.UTF8.GetString(result.ResultData).TrimEnd('\0')}" : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    AddTagUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddTagUserGroup: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                AddTagUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: AddTagUserGroup: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Removes one tag-user-group row with the same request, check order and reporting as
        /// AddTagUserGroupTask, but builds the SQL with TagUserGroupClass.Delete.
        /// </summary>
        private async Task DeleteTagUserGroupTask(TagUserGroupClass tagUserGroup)
        {
            AppResultClass result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(TagUserGroupClass.Delete(tagUserGroup) + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RESULT_FINISHED)
                    {
                        DeleteTagUserGroupGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteTagUserGroup: {Resources.Successful}", EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteTagUserGroupGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteTagUserGroup: {TranslateResultFlag.Translate(result.ResultFlag)}{(result.ResultData != null ? $": {Encoding.UTF8.GetString(result.ResultData).TrimEnd('\0')}" : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteTagUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteTagUserGroup: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                DeleteTagUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: DeleteTagUserGroup: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Reads every tag-user-group row from the reader and links each row to an entry in
        /// userGroups by ID. The list is created before any request. Any failed check still returns
        /// it, and it is empty in that case, so callers always receive a non-null list.
        /// </summary>
        private async Task<List<TagUserGroupClass>> RefreshTagUserGroupsTask(IReadOnlyCollection<UserGroupClass> userGroups)
        {
            List<TagUserGroupClass> tagUserGroups = new List<TagUserGroupClass>();

            // The license key request is awaited before the select command. Its result is not
            // inspected here.
            await GetLicenseKeyTask();

            // TagUserGroupClass.Select is a fixed query string, sent NUL-terminated like the add
            // and delete commands.
            AppResultClass result = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(TagUserGroupClass.Select + "\0"));

            if (result.ReaderErrorCode == tReaderErrorCode.RR_ERROR_SUCCESS)
            {
                if (!result.Timeout)
                {
                    if (result.ResultFlag == tResultFlag.RESULT_FINISHED)
                    {
                        // More than 7 bytes means at least the 8-byte header of two 32-bit counts
                        // is present before any parsing starts.
                        if (result.ResultData != null && result.ResultData.Length > 7)
                        {
                            Span<byte> resultDataSpan = new Span<byte>(result.ResultData);
                            // The reply layout is: row count as little-endian uint32 at offset 0,
                            // column count at offset 4, then UTF-8 cell strings separated by NUL
                            // bytes.
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(resultDataSpan.Slice(0));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(resultDataSpan.Slice(4));
                            // Splitting on NUL gives a flat array. The first columns entries hold
                            // the header row, and the data rows follow it. A trailing NUL adds one
                            // empty element at the end.
                            string[] resultDataStringValues = Encoding.UTF8.GetString(resultDataSpan.Slice(8).ToArray()).Split(new char[] { '\0' });

                            // With zero rows the header check is skipped. The loop then runs no
                            // iterations, so the task reports success with an empty list.
                            if (rows == 0 || TagUserGroupClass.ColumnsOk(resultDataStringValues))    // => OK
                            {
                                // idx starts past the header and advances one row at a time. For
                                // example, with rows = 2 and columns = 5, idx takes the values 5
                                // and 10 and stops before 15. The column count from the reply sets
                                // the stride, while the fields read are always idx through idx +
                                // 4.
                                for (uint idx = columns; idx < (rows + 1) * columns; idx += columns)
                                {
                                    // A row whose first cell does not parse as an int is skipped
                                    // silently, with no message.
                                    if (int.TryParse(resultDataStringValues[idx], out int idTagUserGroup))
                                    {
                                        // Cells 1 to 3 go to the constructor as strings. The user
                                        // group is passed as null here and assigned below once its
                                        // ID has been parsed.
                                        TagUserGroupClass tagUserGroup = new TagUserGroupClass(idTagUserGroup, resultDataStringValues[idx + 1], resultDataStringValues[idx + 2], resultDataStringValues[idx + 3], null);

                                        // A row whose fifth cell is not an integer is dropped
                                        // entirely, even though its object was already
                                        // constructed.
                                        if (int.TryParse(resultDataStringValues[idx + 4], out int idUserGroup))
                                        {
                                            // The first user group with a matching ID is used. If
                                            // none matches, a placeholder is built instead; for ID
                                            // 7 its name would be "7 (n/a)". This keeps rows that
                                            // reference groups missing from userGroups.
                                            tagUserGroup.UserGroup = userGroups.FirstOrDefault(c => c.ID == idUserGroup) ?? new UserGroupClass(idUserGroup, $"{idUserGroup} (n/a)", true);

                                            tagUserGroups.Add(tagUserGroup);
                                        }
                                    }
                                }

                                // OK is set even when some rows were skipped during parsing, as
                                // long as the header check passed.
                                RefreshTagUserGroupGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {Resources.Successful}", EnumMessageType.Info));
                            }
                            else
                            {
                                // A failed header check from ColumnsOk is reported as NoData, the
                                // same message used for a too-short reply.
                                RefreshTagUserGroupGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {Resources.NoData}", EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshTagUserGroupGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {Resources.NoData}", EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshTagUserGroupGlowState = GlowState.Error;
                        // On an unfinished result, any text the reader returned is decoded and
                        // appended, as in the add and delete tasks.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {TranslateResultFlag.Translate(result.ResultFlag)}{(result.ResultData != null ? $": {Encoding.UTF8.GetString(result.ResultData).TrimEnd('\0')}" : null)}", EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshTagUserGroupGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {Resources.Timeout}", EnumMessageType.Error));
                }
            }
            else
            {
                RefreshTagUserGroupGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass($"{Name}: RefreshTagUserGroups: {TranslateReaderErrorCode.Translate(result.ReaderErrorCode)}", EnumMessageType.Error));
            }

            // The list is returned on every path: filled after a successful parse, empty after any
            // failed check.
            return tagUserGroups;
        }
    }
}
