/*
 * Exports the Access Manager log to CSV or XML, reads and writes the reader's log settings (log
 * enabled, log delay, log delay mode), reads the database schema version, and runs the view
 * model's start, stop, activate and deactivate hooks. Every reader call goes through
 * ReaderFunctionsClass.ReaderFunctions.AccessManagerTask with an EnumAccessManager command and an
 * optional byte payload. The result is checked in a fixed order: reader error code, then timeout,
 * then result flag, then data length. Each outcome is published as a StatusDataClass on
 * _eventAggregator and mirrored in that command's GlowState property. Start and activation refresh
 * versions and GPIO cards and then restore the selection; stop clears every loaded collection.
 */
using Caliburn.Micro;
using static Glow.State;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using RRU4DotNet;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        #region private methods

        /// <summary>
        /// Asks the user for a target file and writes the current Logs as semicolon-separated text.
        /// The outcome is reported three ways: LogSaveToCSVGlowState, a status message, and a
        /// message box.
        /// </summary>
        async private Task LogSaveToCSVTask()
        {
            // The default name holds the from and to timestamps. Years are padded to four digits
            // and the other parts to two, so month 3 becomes "03" and 7 hours becomes "07". "_"
            // plus the serial number is appended only when the serial number is not blank. The
            // whole name then goes through ReplaceInvalidChars.
            string fileName = $"AccessManagerLog_{_logFromDate.Year:D4}{_logFromDate.Month:D2}{_logFromDate.Day:D2}{_logFromTime.Hours:D2}{_logFromTime.Minutes:D2}{_logFromTime.Seconds:D2}_{_logToDate.Year:D4}{_logToDate.Month:D2}{_logToDate.Day:D2}{_logToTime.Hours:D2}{_logToTime.Minutes:D2}{_logToTime.Seconds:D2}{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.csv".ReplaceInvalidChars();

            SaveFileDialog saveFileDialog = new() { FileName = fileName, Filter = "CSV|*.csv" };

            // ShowDialog returns a nullable bool, and only an explicit true continues. Cancelling
            // leaves the glow state untouched and shows no message.
            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                // Writes one line per entry with six fields in a fixed order and no header row.
                // Each field uses its default string formatting. When Logs is null, an empty file
                // is written and still reported as a success.
                string data = Logs == null ? string.Empty : string.Join(Environment.NewLine, Logs.Select(c => $"{c.ID};{c.Name};{c.ReadPoint};{c.Date};{c.Time};{c.DateTimeKind}"));

                // FileHandling.WriteAllText reports failure through its return value rather than
                // by throwing, so a null result is the only success signal checked here.
                var exception = FileHandling.WriteAllText(saveFileDialog.FileName, data);

                WindowMessageBoxViewModel windowMessageBoxViewModel;

                if (exception == null)
                {
                    LogSaveToCSVGlowState = GlowState.OK;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.SaveToFile + ": " + Resources.Successful, EnumMessageType.Info));

                    windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.SaveToFile + ": " + Resources.Successful);
                }
                else
                {
                    LogSaveToCSVGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(exception.Message, EnumMessageType.Error));

                    windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                }

                // The message box is shown in both branches, after the status message has been
                // published.
                await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);
            }
        }

        /// <summary>
        /// Same flow as the CSV export, but it serializes Logs as a List&lt;LogClass&gt;.
        /// Exceptions are caught here because the serializer and StreamWriter can throw.
        /// </summary>
        async private Task LogSaveToXMLTask()
        {
            string fileName = $"AccessManagerLog_{_logFromDate.Year:D4}{_logFromDate.Month:D2}{_logFromDate.Day:D2}{_logFromTime.Hours:D2}{_logFromTime.Minutes:D2}{_logFromTime.Seconds:D2}_{_logToDate.Year:D4}{_logToDate.Month:D2}{_logToDate.Day:D2}{_logToTime.Hours:D2}{_logToTime.Minutes:D2}{_logToTime.Seconds:D2}{(string.IsNullOrWhiteSpace(GlobalReader.SerialNumber) ? string.Empty : "_" + GlobalReader.SerialNumber)}.xml".ReplaceInvalidChars();

            SaveFileDialog saveFileDialog = new() { FileName = fileName, Filter = "XML|*.xml" };

            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                WindowMessageBoxViewModel windowMessageBoxViewModel;

                try
                {
                    // Overrides the root element name, so the document starts with <LogEntries>
                    // instead of the serializer's default name for a list.
                    var ser = new XmlSerializer(typeof(List<LogClass>), new XmlRootAttribute("LogEntries"));

                    // The StreamWriter creates or truncates the file before Logs is checked. With
                    // null Logs the file is left empty and the export is still reported as
                    // successful.
                    using (var writer = new StreamWriter(saveFileDialog.FileName))
                    {
                        var ns = new XmlSerializerNamespaces();

                        // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                        // adding the xsi and xsd namespace declarations to the root element.
                        ns.Add(string.Empty, string.Empty);

                        if (Logs != null)
                        {
                            ser.Serialize(writer, Logs, ns);
                        }
                    }

                    LogSaveToXMLGlowState = GlowState.OK;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Resources.SaveToFile + ": " + Resources.Successful, EnumMessageType.Info));

                    windowMessageBoxViewModel = new WindowMessageBoxViewModel(Resources.SaveToFile + ": " + Resources.Successful);
                }
                catch (Exception ex)
                {
                    LogSaveToXMLGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(ex.Message, EnumMessageType.Error));

                    windowMessageBoxViewModel = new WindowMessageBoxViewModel(ex);
                }

                await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);
            }
        }

        /// <summary>
        /// Reads whether logging is enabled on the reader and stores the result in LogEnabled.
        /// </summary>
        async private Task GetLogEnabledTask()
        {
            // Stays null unless every check passes, so any failure below sets LogEnabled to null.
            // The UI therefore shows an unknown state rather than keeping the old value.
            bool? logEnabled = default;

            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogEnabled, null, -1, -1);

            if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                    {
                        if (appResult.ResultData?.Length > 0)
                        {
                            // BitConverter.ToBoolean reads only the first byte, and any nonzero
                            // value is true. Extra bytes are ignored.
                            logEnabled = BitConverter.ToBoolean(appResult.ResultData, 0);

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogEnabled) + ": " + Resources.Successful, EnumMessageType.Info));

                            GetLogEnabledGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogEnabled) + ": " + Resources.NoData, EnumMessageType.Error));

                            GetLogEnabledGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogEnabled) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                        GetLogEnabledGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogEnabled) + ": " + Resources.Timeout, EnumMessageType.Error));

                    GetLogEnabledGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogEnabled) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                GetLogEnabledGlowState = GlowState.Error;
            }

            // Assigned after all branches, so success and failure both go through the LogEnabled
            // property.
            LogEnabled = logEnabled;
        }

        /// <summary>
        /// Writes the current _logEnabled value to the reader. When the value is null, the method
        /// returns without calling the reader, publishing a status, or changing
        /// SetLogEnabledGlowState.
        /// </summary>
        async private Task SetLogEnabledTask()
        {
            if (_logEnabled.HasValue)
            {

                // BitConverter.GetBytes(bool) yields a single byte, 1 for true and 0 for false,
                // which is the payload sent.
                var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogEnabled, BitConverter.GetBytes(_logEnabled.Value), -1, -1);

                if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
                {
                    if (!appResult.Timeout)
                    {
                        if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogEnabled) + ": " + Resources.Successful, EnumMessageType.Info));

                            SetLogEnabledGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogEnabled) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                            SetLogEnabledGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogEnabled) + ": " + Resources.Timeout, EnumMessageType.Error));

                        SetLogEnabledGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogEnabled) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                    SetLogEnabledGlowState = GlowState.Error;
                }
            }
        }

        /// <summary>
        /// Runs a scalar SQL query on the reader and parses the tabular reply into SchemaVersion.
        /// Unlike the other reader calls here, it publishes no status messages and sets no glow
        /// state.
        /// </summary>
        async private Task GetSchemaVersionTask()
        {
            int schemaVersion = default;

            // The query is sent as a NUL-terminated UTF-8 byte array.
            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.ExecuteScalarSQLQuery, "SELECT Value FROM DBInfo WHERE Key=\"SchemaVersion\"\0"u8.ToArray(), -1, -1);

            if (appResult != null)
            {
                // All conditions are folded into one test. More than 7 bytes are required so that
                // the two 4-byte header counts can be read.
                if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS && !appResult.Timeout && appResult.ResultFlag == tResultFlag.FLAG_SUCCESS && appResult.ResultData != null && appResult.ResultData.Length > 7)
                {
                    Span<byte> resultData = appResult.ResultData.AsSpan();

                    // The reply starts with the row count and then the column count, each a
                    // little-endian uint32, at offsets 0 and 4.
                    uint rowCount = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(0));
                    uint columnCount = BinaryPrimitives.ReadUInt32LittleEndian(resultData.Slice(4));

                    // Everything after the 8-byte header is decoded as UTF-8 and split on NUL. For
                    // example, the text "A\0B\0" gives the three items "A", "B" and "".
                    string[] values = Encoding.UTF8.GetString(resultData.Slice(8).ToArray()).Split('\0');

                    // Only a 1-row, 1-column reply is parsed. The index used is columnCount, which
                    // is 1, so the second split item is taken; in the example above that is "B".
                    if (rowCount == 1 && columnCount == 1)
                    {
                        // If the text is not an integer, TryParse leaves schemaVersion at 0.
                        int.TryParse(values[(int)columnCount], out schemaVersion);
                    }
                }
            }

            // SchemaVersion is 0 whenever the reply is missing, fails a check, or has any shape
            // other than one row and one column.
            SchemaVersion = schemaVersion;
        }

        /// <summary>
        /// Builds the input card list from GlobalReader.Inputs without contacting the reader. The
        /// synchronous result is wrapped in Task.FromResult so callers can await it like the output
        /// refresh.
        /// </summary>
        private Task<List<GPIOCardClass>> RefreshGPIOCardsInputTask()
        {
            GPIOCardClass[] gpioCardInput = new GPIOCardClass[1];

            // Each reader input becomes a GPIOInputClasss carrying its description and number,
            // with false as the third argument.
            var gpioInput0 = GlobalReader.Inputs?.Select(c => new GPIOInputClasss(c.Description, c.Number, false));

            // Always produces exactly one card, named "GPIO" with number 0. When Inputs is null,
            // the card gets an empty input array instead of failing.
            gpioCardInput[0] = new GPIOCardClass("GPIO", 0, [.. gpioInput0 ?? []], null, false);

            return Task.FromResult(gpioCardInput.ToList());
        }

        /// <summary>
        /// Reads the log delay from the reader into LogDelay. On any failure LogDelay keeps its
        /// previous value, unlike LogEnabled, which is reset to null.
        /// </summary>
        async private Task GetLogDelayTask()
        {
            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogDelay, null, -1, -1);

            if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                    {
                        // At least four bytes are required, and any extra bytes are ignored.
                        if (appResult.ResultData?.Length > 3)
                        {
                            // Assembles a little-endian uint32. For example, bytes 0x10, 0x27,
                            // 0x00, 0x00 give 0x2710, which is 10000.
                            uint logDelay = appResult.ResultData[0]; //LSB

                            logDelay |= ((uint)appResult.ResultData[1]) << 8;
                            logDelay |= ((uint)appResult.ResultData[2]) << 16;
                            logDelay |= ((uint)appResult.ResultData[3]) << 24; //MSB

                            LogDelay = logDelay;

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelay) + ": " + Resources.Successful, EnumMessageType.Info));

                            GetLogDelayGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelay) + ": " + Resources.NoData, EnumMessageType.Error));

                            GetLogDelayGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelay) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                        GetLogDelayGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelay) + ": " + Resources.Timeout, EnumMessageType.Error));

                    GetLogDelayGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelay) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                GetLogDelayGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Sends the current _logDelay to the reader, encoded in the same four-byte little-endian
        /// layout that GetLogDelayTask decodes.
        /// </summary>
        async private Task SetLogDelayTask()
        {
            // Each cast keeps only the low 8 bits of the shifted value. 10000 (0x2710) is sent as
            // 0x10, 0x27, 0x00, 0x00.
            var logDelay = new byte[]
            {
                (byte)(_logDelay >> 00),//LSB
                (byte)(_logDelay >> 8),
                (byte)(_logDelay >> 16),
                (byte)(_logDelay >> 24) //MSB
            };

            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogDelay, logDelay, -1, -1);

            if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelay) + ": " + Resources.Successful, EnumMessageType.Info));

                        SetLogDelayGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelay) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                        SetLogDelayGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelay) + ": " + Resources.Timeout, EnumMessageType.Error));

                    SetLogDelayGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelay) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                SetLogDelayGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Reads the log delay mode as a little-endian uint32 and maps it onto one of the known
        /// LogDelayModeClass entries.
        /// </summary>
        async private Task GetLogDelayModeTask()
        {
            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogDelayMode, null, -1, -1);

            if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                    {
                        if (appResult.ResultData?.Length > 3)
                        {
                            uint logDelayMode = appResult.ResultData[0]; //LSB

                            logDelayMode |= ((uint)appResult.ResultData[1]) << 8;
                            logDelayMode |= ((uint)appResult.ResultData[2]) << 16;
                            logDelayMode |= ((uint)appResult.ResultData[3]) << 24; //MSB

                            // Matches the reply against LogDelayModes by casting each Value to
                            // uint. A number with no matching entry sets LogDelayMode to the
                            // default value, and success is still reported.
                            LogDelayMode = LogDelayModeClass.LogDelayModes.FirstOrDefault(c => (uint)c.Value == logDelayMode);

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelayMode) + ": " + Resources.Successful, EnumMessageType.Info));

                            GetLogDelayModeGlowState = GlowState.OK;
                        }
                        else
                        {
                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelayMode) + ": " + Resources.NoData, EnumMessageType.Error));

                            GetLogDelayModeGlowState = GlowState.Error;
                        }
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelayMode) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                        GetLogDelayModeGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelayMode) + ": " + Resources.Timeout, EnumMessageType.Error));

                    GetLogDelayModeGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(GetLogDelayMode) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                GetLogDelayModeGlowState = GlowState.Error;
            }
        }

        /// <summary>
        /// Unlike SetLogDelayTask, this takes the mode as a parameter instead of reading a field.
        /// Its Value is cast to uint and sent as four little-endian bytes.
        /// </summary>
        async private Task SetLogDelayModeTask(LogDelayModeClass logDelayMode)
        {
            var logDelayModeData = new byte[]
            {
                (byte)((uint)logDelayMode.Value >> 00), //LSB
                (byte)((uint)logDelayMode.Value >> 8),
                (byte)((uint)logDelayMode.Value >> 16),
                (byte)((uint)logDelayMode.Value >> 24)  //MSB
            };

            var appResult = await ReaderFunctionsClass.ReaderFunctions.AccessManagerTask(ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogDelayMode, logDelayModeData, -1, -1);

            if (appResult.ReaderErrorCode == tReaderErrorCode.SUCCESS)
            {
                if (!appResult.Timeout)
                {
                    if (appResult.ResultFlag == tResultFlag.FLAG_SUCCESS)
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelayMode) + ": " + Resources.Successful, EnumMessageType.Info));

                        SetLogDelayModeGlowState = GlowState.OK;
                    }
                    else
                    {
                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelayMode) + ": " + TranslateResultFlag.Translate(appResult.ResultFlag), EnumMessageType.Error));

                        SetLogDelayModeGlowState = GlowState.Error;
                    }
                }
                else
                {
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelayMode) + ": " + Resources.Timeout, EnumMessageType.Error));

                    SetLogDelayModeGlowState = GlowState.Error;
                }
            }
            else
            {
                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": " + nameof(SetLogDelayMode) + ": " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));

                SetLogDelayModeGlowState = GlowState.Error;
            }
        }
        #endregion


        #region public methods

        /// <summary>
        /// Runs after the app has started. Versions are read first, then both GPIO card lists are
        /// rebuilt, and only then is the selection restored, so the selected page finds the cards
        /// already loaded.
        /// </summary>
        async public override Task DoAfterStart()
        {
            await GetAppVersionTask();
            await GetSchemaVersionTask();

            GPIOCardsInput = await RefreshGPIOCardsInputTask();
            GPIOCardsOutput = await RefreshGPIOCardsOutputTask();

            // -1 means nothing is selected, which is the value DoAfterStop leaves behind. In that
            // case the first entry is selected; otherwise SelectedIndexChanged is called with the
            // kept index to reload that page's data.
            if (_selectedIndex == -1)
            {
                SelectedIndex = 0;
            }
            else
            {
                await SelectedIndexChanged(_selectedIndex);
            }
        }

        /// <summary>
        /// Resets the selection to -1 so the next start selects index 0 again. It then drops every
        /// loaded collection so no stale reader data remains visible before base.DoAfterStop runs.
        /// </summary>
        public override Task DoAfterStop()
        {
            SelectedIndex = -1;

            TagUserGroups = null;
            UserGroups = null;
            Outputs = null;
            ReadPointUserGroupOutputs = null;
            Inputs = null;
            ReadPointInputs = null;
            ReadPoints = null;
            ReadPointAntennas = null;
            GPIOCardsInput = null;
            GPIOCardsOutput = null;
            Logs = null;

            return base.DoAfterStop();
        }

        /// <summary>
        /// Subscribes before any refresh, so messages published during the refresh reach this view
        /// model. The refresh below repeats DoAfterStart's sequence.
        /// </summary>
        async public override Task DoOnActivate()
        {
            _eventAggregator.SubscribeOnUIThread(this);

            // The comparison with true means a false or null IsAlive skips the refresh, while the
            // subscription stays in place.
            if (IsAlive == true)
            {
                await GetAppVersionTask();
                await GetSchemaVersionTask();

                GPIOCardsInput = await RefreshGPIOCardsInputTask();
                GPIOCardsOutput = await RefreshGPIOCardsOutputTask();

                if (_selectedIndex == -1)
                {
                    SelectedIndex = 0;
                }
                else
                {
                    await SelectedIndexChanged(_selectedIndex);
                }
            }
        }

        /// <summary>
        /// Unsubscribes to balance the SubscribeOnUIThread call in DoOnActivate, so a deactivated
        /// view model stops handling CaliburnMessageClass messages.
        /// </summary>
        public override Task DoOnDeactivate()
        {
            _eventAggregator.Unsubscribe(this);

            return base.DoOnDeactivate();
        }

        #endregion

    }
}
