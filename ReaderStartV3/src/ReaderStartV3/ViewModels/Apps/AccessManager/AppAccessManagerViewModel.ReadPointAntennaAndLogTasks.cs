/*
 * Sends access-manager commands to the reader through AccessManagerTask and turns each reply into
 * view-model state and a status message. Each method builds a payload, either SQL text as UTF-8
 * with a trailing NUL or two packed 4-byte timestamps, and awaits the reply. The reply is checked
 * in a fixed order: reader error code, then timeout, then result flag, then the data. Outcomes set
 * that operation's GlowState property, where there is one, and publish a StatusDataClass on
 * _eventAggregator. Query replies share one layout: a 4-byte row count, a 4-byte column count,
 * then NUL-separated UTF-8 cells whose first `columns` entries are the header row.
 */
using Caliburn.Micro;
using static Glow.State;
using Helper;
using RRU4DotNet;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static ReaderFunctionsClass.ReaderFunctions;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    partial class AppAccessManagerViewModel : Classes.AppLicenseManagementClass, IHandle<Caliburn.CaliburnMessageClass>
    {
        /// <summary>
        /// Inserts one antenna row by sending the SQL text from ReadPointAntennaClass.Add for the
        /// current _schemaVersion. It returns nothing and does not reload the list. The outcome is
        /// visible only through AddReadPointAntennaGlowState and the published status message.
        /// </summary>
        private async Task AddReadPointAntennaTask(Classes.Apps.AccessManager.ReadPointAntennaClass readPointAntenna)
        {
            // The command text is encoded as UTF-8 and followed by a single NUL byte. Text that
            // comes back in ResultData is read the same way, with trailing NULs trimmed.
            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(Classes.Apps.AccessManager.ReadPointAntennaClass.Add(readPointAntenna, _schemaVersion) + "\0"));
            // The checks go from the outer level inward: a reader error code outranks a timeout,
            // and a timeout outranks the result flag. Each call therefore ends in exactly one
            // GlowState value and one message.
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        AddReadPointAntennaGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: AddReadPointAntenna: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                    }
                    else
                    {
                        AddReadPointAntennaGlowState = GlowState.Error;
                        // On a non-ACK reply, any ResultData is decoded as text and appended after
                        // ": ". For example, a reply of "constraint failed\0" gives "<Name>:
                        // AddReadPointAntenna: <flag text>: constraint failed". When ResultData is
                        // null, string.Format renders the null {2} argument as an empty string.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: AddReadPointAntenna: {1}{2}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag), appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0') : null), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    AddReadPointAntennaGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: AddReadPointAntenna: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                AddReadPointAntennaGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: AddReadPointAntenna: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Deletes one antenna row using the SQL from ReadPointAntennaClass.Delete, which unlike
        /// Add, Edit and Select takes no schema version. Its error handling matches
        /// AddReadPointAntennaTask, but it updates DeleteReadPointAntennaGlowState instead.
        /// </summary>
        private async Task DeleteReadPointAntennaTask(Classes.Apps.AccessManager.ReadPointAntennaClass readPointAntenna)
        {
            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(Classes.Apps.AccessManager.ReadPointAntennaClass.Delete(readPointAntenna) + "\0"));
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        DeleteReadPointAntennaGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteReadPointAntenna: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteReadPointAntennaGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteReadPointAntenna: {1}{2}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag), appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0') : null), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteReadPointAntennaGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteReadPointAntenna: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                DeleteReadPointAntennaGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteReadPointAntenna: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Loads all antenna rows and returns them as a new list, which is empty on any failure. As
        /// a side effect it also reloads ReadPoints, so the ReadPoint links on the returned
        /// antennas point into that fresh list.
        /// </summary>
        private async Task<List<Classes.Apps.AccessManager.ReadPointAntennaClass>> RefreshReadPointAntennaTask()
        {
            List<Classes.Apps.AccessManager.ReadPointAntennaClass> readPointAntennas = new List<Classes.Apps.AccessManager.ReadPointAntennaClass>();

            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(Classes.Apps.AccessManager.ReadPointAntennaClass.Select(_schemaVersion) + "\0"));
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        // More than 7 bytes guarantees the 8-byte row and column header is there
                        // before it is read. A null ResultData makes `?.Length` null, the
                        // comparison false, and the call lands in the NoData branch.
                        if (appResult.ResultData?.Length > 7)
                        {
                            Span<byte> span = appResult.ResultData;
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(0, 4));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4, 4));
                            // Everything after the header is split at NUL, so index 0 up to
                            // columns-1 holds the column names and data cells follow row by row. A
                            // trailing NUL in the payload yields one extra empty element at the
                            // end.
                            string[] result = Encoding.UTF8.GetString(span.Slice(8).ToArray()).Split('\0');
                            // With zero rows the header check is skipped, and an empty table
                            // counts as success with an empty list. Otherwise the header names
                            // must match what ReadPointAntennaClass expects for this
                            // _schemaVersion, or the reply is reported as NoData.
                            if (rows == 0 || Classes.Apps.AccessManager.ReadPointAntennaClass.ColumnsOk(result, _schemaVersion))
                            {
                                // Read points are refreshed before the rows are walked, so each
                                // antenna can be linked to a current ReadPointClass object by ID.
                                ReadPoints = await RefreshReadPointsTask();
                                // `row` is the index of the first cell of each data row; it starts
                                // at `columns` to skip the header row. For example, with rows=2
                                // and columns=3, row takes 3 and 6 (cells 3-5 and 6-8) and stops
                                // at 9 = (2+1)*3.
                                for (uint row = columns; row < (rows + 1) * columns; row += columns)
                                {
                                    // A row whose id, read point id or port fails to parse is
                                    // dropped without any message. The GlowState below still
                                    // becomes OK.
                                    if (int.TryParse(result[row], out int id))
                                    {
                                        Classes.Apps.AccessManager.ReadPointAntennaClass readPointAntenna = new Classes.Apps.AccessManager.ReadPointAntennaClass(id);
                                        if (int.TryParse(result[row + 1], out int idReadPoint))
                                        {
                                            readPointAntenna.ReadPoint = ReadPoints.FirstOrDefault(c => c.ID == idReadPoint) ?? new Classes.Apps.AccessManager.ReadPointClass(idReadPoint, string.Format("{0} (n/a)", idReadPoint), true);
                                            if (byte.TryParse(result[row + 2], out byte antennaPort))
                                            {
                                                // The port is matched against
                                                // AntennaPortClass.AntennaPorts1To4. Any value not
                                                // found there gets its own new AntennaPortClass with
                                                // that port number.
                                                readPointAntenna.AntennaPort = Classes.AntennaPortClass.AntennaPorts1To4.FirstOrDefault(c => c.Port == antennaPort) ?? new Classes.AntennaPortClass(antennaPort);
#pragma warning disable CS0472
                                                // The fourth column is read only when _schemaVersion
                                                // is 1 or higher. For schema 0, or an unparsable
                                                // cell, AntennaProperty keeps whatever the
                                                // constructor set.
                                                if (_schemaVersion >= 1 && int.TryParse(result[row + 3], out int antennaProperty))
                                                    readPointAntenna.AntennaProperty = antennaProperty;
#pragma warning restore CS0472

                                                readPointAntennas.Add(readPointAntenna);
                                            }
                                        }
                                    }
                                }

                                // Success is reported once the header matched, even if some data
                                // rows were skipped during parsing.
                                RefreshReadPointAntennaGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                            }
                            else
                            {
                                // A header that does not match the expected columns is reported
                                // with the same NoData text as a too-short reply.
                                RefreshReadPointAntennaGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            RefreshReadPointAntennaGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        RefreshReadPointAntennaGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}{2}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag), appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0') : null), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    RefreshReadPointAntennaGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                RefreshReadPointAntennaGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: RefreshReadPointAntenna: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }

            // The list is returned rather than stored, so the caller decides where it goes.
            return readPointAntennas;
        }

        /// <summary>
        /// Updates one antenna row with the SQL from ReadPointAntennaClass.Edit for the current
        /// _schemaVersion. It branches exactly like AddReadPointAntennaTask but sets
        /// EditReadPointAntennaGlowState.
        /// </summary>
        private async Task EditReadPointAntennaTask(Classes.Apps.AccessManager.ReadPointAntennaClass readPointAntenna)
        {
            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(Classes.Apps.AccessManager.ReadPointAntennaClass.Edit(readPointAntenna, _schemaVersion) + "\0"));
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        EditReadPointAntennaGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: EditReadPointAntenna: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                    }
                    else
                    {
                        EditReadPointAntennaGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: EditReadPointAntenna: {1}{2}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag), appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0') : null), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    EditReadPointAntennaGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: EditReadPointAntenna: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                EditReadPointAntennaGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: EditReadPointAntenna: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }
        }

        /// <summary>
        /// Asks the reader for its SQLite version using the SQLVersion command with no payload. It
        /// sets no GlowState, and on a non-ACK reply, unlike the table commands, the message leaves
        /// out ResultData.
        /// </summary>
        private async Task GetSQLiteVersionTask()
        {
            string sqliteVersion = null;

            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLVersion, null);
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        // The version is the whole reply decoded as UTF-8 text, with no row or
                        // column header. An empty or null reply is reported as NoData.
                        if (appResult.ResultData?.Length > 0)
                        {
                            sqliteVersion = Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0');
                            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteVersion: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                        }
                        else
                            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteVersion: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteVersion: {1}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag)), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteVersion: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteVersion: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }

            // The property is assigned once, after every branch. Any failure therefore resets
            // SQLiteVersion to null instead of leaving the previous value.
            SQLiteVersion = sqliteVersion;
        }

        /// <summary>
        /// Reads the database clock with SQLite's CURRENT_TIMESTAMP, which is in UTC. It stores the
        /// value in SQLiteDateTime, converted to local time unless _showTimeInUTC is set. On any
        /// failure the property becomes default(DateTime).
        /// </summary>
        private async Task GetSQLiteDateTimeTask()
        {
            DateTime sqliteDateTime = new DateTime();

            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes("SELECT CURRENT_TIMESTAMP\0"));
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        if (appResult.ResultData?.Length > 7)
                        {
                            Span<byte> span = appResult.ResultData;
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(0, 4));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4, 4));
                            string[] result = Encoding.UTF8.GetString(span.Slice(8).ToArray()).Split('\0');
                            // Exactly one row and one column are expected, so result[columns] is
                            // result[1], the single data cell after the one header cell. If
                            // TryParse fails it sets sqliteDateTime to default, and the stored
                            // value is then default as well.
                            if (rows == 1 && columns == 1 && DateTime.TryParse(result[columns], out sqliteDateTime))
                            {
                                // The parsed value has Unspecified kind. Marking it Utc makes the
                                // stored value carry Utc kind when shown in UTC, and ToLocalTime
                                // converts it from UTC when not.
                                sqliteDateTime = DateTime.SpecifyKind(sqliteDateTime, DateTimeKind.Utc);
                                if (!_showTimeInUTC)
                                    sqliteDateTime = sqliteDateTime.ToLocalTime();
                            }
                            else
                                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteDateTime: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteDateTime: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteDateTime: {1}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag)), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteDateTime: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetSQLiteDateTime: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }

            SQLiteDateTime = sqliteDateTime;
        }

        /// <summary>
        /// Loads the log entries between the From and To date/time fields and replaces Logs with
        /// the result. Times entered in local time are converted to UTC first, and timestamps that
        /// come back are converted to local time for display.
        /// </summary>
        private async Task GetLogByDateTimeTask()
        {
            List<Classes.Apps.AccessManager.LogClass> logs = new List<Classes.Apps.AccessManager.LogClass>();

            // Date drops any time part of the picked day before the separate time of day is added.
            // For example, a picked date of 2 May plus 08:30 gives 2 May 08:30.
            DateTime startUTC = _logFromDate.Date.Add(_logFromTime);
            // When the UI shows local time, the entered value is treated as local and moved to
            // UTC, so the reader always receives a UTC range.
            if (!_showTimeInUTC)
                startUTC = startUTC.ToUniversalTime();
            DateTime endUTC = _logToDate.Date.Add(_logToTime);
            if (!_showTimeInUTC)
                endUTC = endUTC.ToUniversalTime();

            int dateTimeEpoch = HelperClass.GetTimeInSecondsSince1970(startUTC);
            // The epoch seconds are packed least-significant byte first by shifting. For example,
            // 0x12345678 becomes { 0x78, 0x56, 0x34, 0x12 }, which is little-endian like the reply
            // header.
            byte[] logFromDateBytes = new byte[] { (byte)dateTimeEpoch, (byte)(dateTimeEpoch >> 8), (byte)(dateTimeEpoch >> 16), (byte)(dateTimeEpoch >> 24) };
            dateTimeEpoch = HelperClass.GetTimeInSecondsSince1970(endUTC);
            byte[] logToDateBytes = new byte[] { (byte)dateTimeEpoch, (byte)(dateTimeEpoch >> 8), (byte)(dateTimeEpoch >> 16), (byte)(dateTimeEpoch >> 24) };

            // The payload is 8 bytes: the start seconds at offset 0, then the end seconds at
            // offset 4.
            byte[] data = new byte[logFromDateBytes.Length + logToDateBytes.Length];
            Array.Copy(logFromDateBytes, 0, data, 0, logFromDateBytes.Length);
            Array.Copy(logToDateBytes, 0, data, logFromDateBytes.Length, logToDateBytes.Length);
            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.GetLogByDateTime, data);
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        if (appResult.ResultData?.Length > 7)
                        {
                            Span<byte> span = appResult.ResultData;
                            uint rows = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(0, 4));
                            uint columns = BinaryPrimitives.ReadUInt32LittleEndian(span.Slice(4, 4));
                            string[] result = Encoding.UTF8.GetString(span.Slice(8).ToArray()).Split('\0');
                            // Uses the same table layout and empty-table rule as the antenna
                            // refresh. The header is checked by LogClass.ColumnsOk, which takes no
                            // schema version.
                            if (rows == 0 || Classes.Apps.AccessManager.LogClass.ColumnsOk(result))
                            {
                                // Same row stepping as the antenna loop: each pass reads cells
                                // row..row+3 of one data row.
                                for (uint row = columns; row < (rows + 1) * columns; row += columns)
                                {
                                    if (int.TryParse(result[row], out int id))
                                    {
                                        // The second and third cells are handed to LogClass as raw
                                        // strings, without parsing.
                                        Classes.Apps.AccessManager.LogClass log = new Classes.Apps.AccessManager.LogClass(id, result[row + 1], result[row + 2]);
                                        if (DateTime.TryParse(result[row + 3], out DateTime dateTimeUTC))
                                        {
                                            // The stored timestamp is parsed as text and marked as
                                            // UTC.
                                            log.DateTime = DateTime.SpecifyKind(dateTimeUTC, DateTimeKind.Utc); 
                                            if (!_showTimeInUTC)
                                                log.DateTime = dateTimeUTC.ToLocalTime();
                                            // Only entries whose timestamp parses are added; the
                                            // others are dropped without a message.
                                            logs.Add(log);
                                        }
                                    }
                                }
                                GetLogByDateTimeGlowState = GlowState.OK;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                            }
                            else
                            {
                                GetLogByDateTimeGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                            }
                        }
                        else
                        {
                            GetLogByDateTimeGlowState = GlowState.Error;
                            await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}", Name, Properties.Resources.NoData), Classes.EnumMessageType.Error));
                        }
                    }
                    else
                    {
                        GetLogByDateTimeGlowState = GlowState.Error;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}{2}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag), appResult.ResultData != null ? ": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0') : null), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    GetLogByDateTimeGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                GetLogByDateTimeGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: GetLogByDateTime: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }

            // Logs is always replaced. A failed query leaves it as an empty list rather than
            // showing the earlier results.
            Logs = logs;
        }

        /// <summary>
        /// Deletes the log entries in the From/To range, using the same UTC conversion and 8-byte
        /// little-endian payload as GetLogByDateTimeTask. It then reloads that range so Logs shows
        /// what remains.
        /// </summary>
        private async Task DeleteLogByDateTimeTask()
        {
            DateTime startUTC = _logFromDate.Date.Add(_logFromTime);
            if (!_showTimeInUTC)
                startUTC = startUTC.ToUniversalTime();
            DateTime endUTC = _logToDate.Date.Add(_logToTime);
            if (!_showTimeInUTC)
                endUTC = endUTC.ToUniversalTime();

            int dateTimeEpoch = HelperClass.GetTimeInSecondsSince1970(startUTC);
            byte[] logFromDateBytes = new byte[] { (byte)dateTimeEpoch, (byte)(dateTimeEpoch >> 8), (byte)(dateTimeEpoch >> 16), (byte)(dateTimeEpoch >> 24) };
            dateTimeEpoch = HelperClass.GetTimeInSecondsSince1970(endUTC);
            byte[] logToDateBytes = new byte[] { (byte)dateTimeEpoch, (byte)(dateTimeEpoch >> 8), (byte)(dateTimeEpoch >> 16), (byte)(dateTimeEpoch >> 24) };

            byte[] data = new byte[logFromDateBytes.Length + logToDateBytes.Length];
            Array.Copy(logFromDateBytes, 0, data, 0, logFromDateBytes.Length);
            Array.Copy(logToDateBytes, 0, data, logFromDateBytes.Length, logToDateBytes.Length);
            AppResultClass appResult = await AccessManagerTask(EnumAccessManager.DeleteLogByDateTime, data);
            if (appResult.ReaderErrorCode == tReaderErrorCode.EC_OK)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.RF_ACK)
                    {
                        DeleteLogByDateTimeGlowState = GlowState.OK;
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteLogByDateTime: {1}", Name, Properties.Resources.Successful), Classes.EnumMessageType.Info));
                    }
                    else
                    {
                        DeleteLogByDateTimeGlowState = GlowState.Error;
                        // Unlike the table commands, this non-ACK message does not append
                        // ResultData text.
                        await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteLogByDateTime: {1}", Name, Helper.TranslateResultFlag.Translate(appResult.ResultFlag)), Classes.EnumMessageType.Error));
                    }
                }
                else
                {
                    DeleteLogByDateTimeGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteLogByDateTime: {1}", Name, Properties.Resources.Timeout), Classes.EnumMessageType.Error));
                }
            }
            else
            {
                DeleteLogByDateTimeGlowState = GlowState.Error;
                await _eventAggregator.PublishOnCurrentThreadAsync(new Classes.StatusDataClass(string.Format("{0}: DeleteLogByDateTime: {1}", Name, Helper.TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode)), Classes.EnumMessageType.Error));
            }

            // The reload runs whatever the delete outcome was, and it uses the same range fields.
            // Logs afterwards reflects the reader's current contents for that range, or is empty
            // if the fetch fails.
            await GetLogByDateTimeTask();
        }
    }
}
