/*
 * Holds the user-facing actions of the access-manager view model for user groups, outputs, inputs,
 * read points, antennas, their links, the log and the heartbeat. Most add, edit and delete actions
 * run the same way: load the lookup lists the dialog needs, open a dialog on a working object, and
 * only on confirmation call the matching task and reload the affected list. Edits work on a copy
 * so a cancelled dialog leaves the selected item unchanged; confirmed values are copied back field
 * by field. IsBusy is set around each awaited load or task, and the Can* properties follow the
 * Caliburn.Micro guard naming for the action of the same name.
 */
using Caliburn.Micro;
using Glow;
using static Glow.State;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using ReaderStartV3.Views.Apps.AccessManager;
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        #region Public - Actions - TagUser

        /// <summary>
        /// Writes every tag user group to a chosen XML file as a TagUserGroups root holding one
        /// TagUserGroup element per entry, with Name, EPC, TID and IDUserGroup children. Nothing
        /// happens if the save dialog is cancelled. Only this action in the file catches
        /// exceptions: any failure shows a message box, sets the glow state to Error and publishes
        /// the error message as a status entry.
        /// </summary>
        public async void ExportTagUserGroupToXML()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "XML|*.xml",
            };

            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                try
                {
                    IsBusy = true;

                    // The StreamWriter creates or overwrites the file as soon as it is
                    // constructed, before any data is loaded.
                    using (System.IO.StreamWriter writer = new System.IO.StreamWriter(saveFileDialog.FileName))
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(writer, App.XmlWriterSettingsUser))
                        {
                            // The root element is opened before the lists are reloaded, so a load
                            // failure lands in the catch after the file has been opened.
                            await xmlWriter.WriteStartElementAsync(null, "TagUserGroups", null);

                            // User groups are reloaded first because the tag user group list is
                            // built from them and links each entry to one of these groups.
                            UserGroups = await RefreshUserGroupsTask();
                            TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                            foreach(TagUserGroupClass tagUser in TagUserGroups)
                            {
                                await xmlWriter.WriteStartElementAsync(null, "TagUserGroup", null);
                                await xmlWriter.WriteElementStringAsync(null, "Name", null, tagUser.Name);
                                await xmlWriter.WriteElementStringAsync(null, "EPC", null, tagUser.EPC);
                                await xmlWriter.WriteElementStringAsync(null, "TID", null, tagUser.TID);
                                // An entry with no linked group is written with the value -1, the
                                // same placeholder the add actions use for an ID that has not been
                                // assigned yet.
                                await xmlWriter.WriteElementStringAsync(null, "IDUserGroup", null, tagUser.UserGroup?.ID.ToString() ?? "-1");
                                await xmlWriter.WriteEndElementAsync();
                            }

                            await xmlWriter.WriteEndElementAsync();

                            // The XmlWriter is flushed into the StreamWriter first and then the
                            // StreamWriter to the file, so all buffered output reaches disk before
                            // the success status is set.
                            await xmlWriter.FlushAsync();
                            await writer.FlushAsync();

                            ExportTagUserGroupToXMLGlowState = GlowState.OK;

                            await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ExportTagUserGroupToXML: " + Properties.Resources.Successful, EnumMessageType.Info));
                        }
                    }
                }
                catch (Exception ex)
                {
                    var viewModel = new WindowMessageBoxViewModel(ex);
                    await _dialogManager.ShowDialogAsync(viewModel);
                    ExportTagUserGroupToXMLGlowState = GlowState.Error;

                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ExportTagUserGroupToXML: " + ex.Message, EnumMessageType.Error));
                }

                // Sits after the try and catch so the busy flag is cleared on both success and
                // error, but only when a file was chosen.
                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - UserGroups

        /// <summary>
        /// Builds an empty group with ID -1, lets the dialog fill it in, and only on confirmation
        /// stores it and reloads the list so the stored group, with its assigned values, replaces
        /// the placeholder object.
        /// </summary>
        public async void AddUserGroup()
        {
            var userGroup = new UserGroupClass(-1, null, false);

            var viewModel = new WindowAccessManagerAddEditUserGroupViewModel(userGroup, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddUserGroupTask(userGroup);
                UserGroups = await RefreshUserGroupsTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while a user group is selected; DeleteUserGroup and EditUserGroup read
        /// _userGroup without a null check and rely on this guard.
        /// </summary>
        public bool CanDeleteUserGroup
        {
            get
            {
                return _userGroup != null;
            }
        }

        /// <summary>
        /// Hands the selected group itself to the dialog in Delete mode; the dialog is used only to
        /// confirm, and the list is reloaded after deletion.
        /// </summary>
        public async void DeleteUserGroup()
        {
            var viewModel = new WindowAccessManagerAddEditUserGroupViewModel(_userGroup, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteUserGroupTask(_userGroup);
                UserGroups = await RefreshUserGroupsTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads only the user group list, not the lists that refer to user groups.
        /// </summary>
        public async void RefreshUserGroup()
        {
            IsBusy = true;
            UserGroups = await RefreshUserGroupsTask();
            IsBusy = false;
        }

        public bool CanEditUserGroup
        {
            get
            {
                return _userGroup != null;
            }
        }

        /// <summary>
        /// Works on a copy so edits made in the dialog leave the selected group unchanged if the
        /// dialog is cancelled.
        /// </summary>
        public async void EditUserGroup()
        {
            var userGroup = new UserGroupClass(_userGroup.ID, _userGroup.Name, false);

            var viewModel = new WindowAccessManagerAddEditUserGroupViewModel(userGroup, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                // Name is the only field copied back; the selected object then carries the new
                // name into EditUserGroupTask.
                _userGroup.Name = userGroup.Name;

                await EditUserGroupTask(_userGroup);
                UserGroups = await RefreshUserGroupsTask();

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - Output

        /// <summary>
        /// GPIO output cards are reloaded before the dialog opens so it offers the current cards;
        /// the reader in GlobalReader is passed along as well. The new output starts with ID -1 and
        /// zero for both numeric fields.
        /// </summary>
        public async void AddOutput()
        {
            var output = new OutputClass(-1, null, null, null, 0, 0, false);

            IsBusy = true;
            GPIOCardsOutput = await RefreshGPIOCardsOutputTask();
            IsBusy = false;

            var viewModel = new WindowAccessManagerAddEditOutputViewModel(output, GPIOCardsOutput, EnumAddEditDelete.Add, GlobalReader);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddOutputTask(output);
                Outputs = await RefreshOutputsTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while an output is selected; DeleteOutput and EditOutput dereference _output
        /// and rely on this guard.
        /// </summary>
        public bool CanDeleteOutput
        {
            get
            {
                return _output != null;
            }
        }

        /// <summary>
        /// The card list is reloaded even for deletion because the same dialog type is used for all
        /// three modes and takes the cards as input.
        /// </summary>
        public async void DeleteOutput()
        {
            IsBusy = true;
            GPIOCardsOutput = await RefreshGPIOCardsOutputTask();
            IsBusy = false;

            var viewModel = new WindowAccessManagerAddEditOutputViewModel(_output, GPIOCardsOutput, EnumAddEditDelete.Delete, GlobalReader);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteOutputTask(_output);
                Outputs = await RefreshOutputsTask();

                IsBusy = false;
            }
        }


        public async void RefreshOutput()
        {
            IsBusy = true;
            Outputs = await RefreshOutputsTask();
            IsBusy = false;
        }

        public bool CanEditOutput
        {
            get
            {
                return _output != null;
            }
        }

        public async void EditOutput()
        {
            // The copy takes all five editable fields of the selected output so the dialog starts
            // from the current values.
            var output = new OutputClass(_output.ID, _output.Name, _output.Card, _output.Output, _output.Duration, _output.Color, false);

            IsBusy = true;
            GPIOCardsOutput = await RefreshGPIOCardsOutputTask();
            IsBusy = false;

            var viewModel = new WindowAccessManagerAddEditOutputViewModel(output, GPIOCardsOutput, EnumAddEditDelete.Edit, GlobalReader);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                // All five fields are copied back before the update task, so the stored row
                // matches the dialog exactly.
                _output.Name = output.Name;
                _output.Card = output.Card;
                _output.Output = output.Output;
                _output.Duration = output.Duration;
                _output.Color = output.Color;

                await EditOutputTask(_output);
                Outputs = await RefreshOutputsTask();

                IsBusy = false;
            }
        }        

        #endregion

        #region Public - Actions - ReadPointUserGroupOutput

        /// <summary>
        /// Read points, user groups and outputs are all loaded first because a link joins one of
        /// each and the dialog offers them as choices.
        /// </summary>
        public async void AddReadPointUserGroupOutput()
        {
            var readPointUserGroupOutput = new ReadPointUserGroupOutputClass(-1, null, null, null);

            IsBusy = true;
            ReadPoints = await RefreshReadPointsTask();
            UserGroups = await RefreshUserGroupsTask();
            Outputs = await RefreshOutputsTask();
            IsBusy = false;

            var viewModel = new WindowAccessManagerAddEditReadPointUserGroupOutputViewModel(readPointUserGroupOutput, ReadPoints, UserGroups, Outputs, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddReadPointUserGroupOutputTask(readPointUserGroupOutput);

                // The three source lists are reloaded before the link list because
                // RefreshReadPointUserGroupOutputTask takes them as arguments to resolve each
                // link.
                ReadPoints = await RefreshReadPointsTask();
                UserGroups = await RefreshUserGroupsTask();
                Outputs = await RefreshOutputsTask();
                ReadPointUserGroupOutputs = await RefreshReadPointUserGroupOutputTask(ReadPoints, UserGroups, Outputs);

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while a link is selected; the delete and edit actions read
        /// _readPointUserGroupOutput without a null check.
        /// </summary>
        public bool CanDeleteReadPointUserGroupOutput
        {
            get
            {
                return _readPointUserGroupOutput != null;
            }
        }

        public async void DeleteReadPointUserGroupOutput()
        {
            IsBusy = true;
            ReadPoints = await RefreshReadPointsTask();
            UserGroups = await RefreshUserGroupsTask();
            Outputs = await RefreshOutputsTask();
            IsBusy = false;

            var viewModel = new WindowAccessManagerAddEditReadPointUserGroupOutputViewModel(_readPointUserGroupOutput, ReadPoints, UserGroups, Outputs, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteReadPointUserGroupOutputTask(_readPointUserGroupOutput);

                ReadPoints = await RefreshReadPointsTask();
                UserGroups = await RefreshUserGroupsTask();
                Outputs = await RefreshOutputsTask();
                ReadPointUserGroupOutputs = await RefreshReadPointUserGroupOutputTask(ReadPoints, UserGroups, Outputs);

                IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps the same order as after add and delete: the three source lists first, then the
        /// link list built from them.
        /// </summary>
        public async void RefreshReadPointUserGroupOutput()
        {
            IsBusy = true;
            ReadPoints = await RefreshReadPointsTask();
            UserGroups = await RefreshUserGroupsTask();
            Outputs = await RefreshOutputsTask();
            ReadPointUserGroupOutputs = await RefreshReadPointUserGroupOutputTask(ReadPoints, UserGroups, Outputs);
            IsBusy = false;
        }

        public bool CanEditReadPointUserGroupOutput
        {
            get
            {
                return _readPointUserGroupOutput != null;
            }
        }

        /// <summary>
        /// Unlike the add and delete actions, the pre-dialog loads here are not wrapped in IsBusy.
        /// </summary>
        public async void EditReadPointUserGroupOutput()
        {
            // The copy shares the same ReadPoint, UserGroup and Output references; only the link
            // object itself is new, so the dialog can swap choices without touching the selection.
            var readPointUserGroupOutput = new ReadPointUserGroupOutputClass(_readPointUserGroupOutput.ID, _readPointUserGroupOutput.ReadPoint, _readPointUserGroupOutput.UserGroup, _readPointUserGroupOutput.Output);

            ReadPoints = await RefreshReadPointsTask();
            UserGroups = await RefreshUserGroupsTask();
            Outputs = await RefreshOutputsTask();

            var viewModel = new WindowAccessManagerAddEditReadPointUserGroupOutputViewModel(readPointUserGroupOutput, ReadPoints, UserGroups, Outputs, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                _readPointUserGroupOutput.ReadPoint = readPointUserGroupOutput.ReadPoint;
                _readPointUserGroupOutput.UserGroup = readPointUserGroupOutput.UserGroup;
                _readPointUserGroupOutput.Output = readPointUserGroupOutput.Output;

                await EditReadPointUserGroupOutputTask(_readPointUserGroupOutput);
                // Only the link list is rebuilt here, from the source lists loaded before the
                // dialog opened.
                ReadPointUserGroupOutputs = await RefreshReadPointUserGroupOutputTask(ReadPoints, UserGroups, Outputs);

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - Input

        /// <summary>
        /// The GPIO input cards are loaded before the dialog without setting IsBusy; the new input
        /// starts with ID -1.
        /// </summary>
        public async void AddInput()
        {
            GPIOCardsInput = await RefreshGPIOCardsInputTask();

            var input = new InputClass(-1, null, null, null, false);

            var viewModel = new WindowAccessManagerAddEditInputViewModel(input, GPIOCardsInput, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddInputTask(input);
                Inputs = await RefreshInputsTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while an input is selected; DeleteInput and EditInput dereference _input.
        /// </summary>
        public bool CanDeleteInput
        {
            get
            {
                return _input != null;
            }
        }

        public async void DeleteInput()
        {
            GPIOCardsInput = await RefreshGPIOCardsInputTask();

            var viewModel = new WindowAccessManagerAddEditInputViewModel(_input, GPIOCardsInput, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteInputTask(_input);
                Inputs = await RefreshInputsTask();

                IsBusy = false;
            }
        }

        public async void RefreshInput()
        {
            IsBusy = true;
            Inputs = await RefreshInputsTask();
            IsBusy = false;
        }

        public bool CanEditInput
        {
            get
            {
                return _input != null;
            }
        }

        public async void EditInput()
        {
            // Copies name, card and input so a cancelled dialog leaves _input as it was.
            var input = new InputClass(_input.ID, _input.Name, _input.Card, _input.Input, false);
            GPIOCardsInput = await RefreshGPIOCardsInputTask();

            var viewModel = new WindowAccessManagerAddEditInputViewModel(input, GPIOCardsInput, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                // These three fields are the only ones written back to the selected input before
                // the update task.
                _input.Name = input.Name;
                _input.Card = input.Card;
                _input.Input = input.Input;

                await EditInputTask(_input);
                Inputs = await RefreshInputsTask();

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - ReadPointInput

        /// <summary>
        /// Read points and inputs are loaded so the dialog can offer both sides of the new link;
        /// the link list is then reloaded by a task that takes no arguments, unlike the read point
        /// user group output link list.
        /// </summary>
        public async void AddReadPointInput()
        {
            var readPointInput = new ReadPointInputClass(-1, null, null);

            ReadPoints = await RefreshReadPointsTask();
            Inputs = await RefreshInputsTask();

            var viewModel = new WindowAccessManagerAddEditReadPointInputViewModel(readPointInput, ReadPoints, Inputs, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddReadPointInputTask(readPointInput);
                ReadPointInputs = await RefreshReadPointInputTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while a read-point-input link is selected; the delete and edit actions read
        /// _readPointInput directly.
        /// </summary>
        public bool CanDeleteReadPointInput
        {
            get
            {
                return _readPointInput != null;
            }
        }

        public async void DeleteReadPointInput()
        {
            ReadPoints = await RefreshReadPointsTask();
            Inputs = await RefreshInputsTask();

            var viewModel = new WindowAccessManagerAddEditReadPointInputViewModel(_readPointInput, ReadPoints, Inputs, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteReadPointInputTask(_readPointInput);
                ReadPointInputs = await RefreshReadPointInputTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads the link list alone; read points and inputs are refreshed only when an add, edit
        /// or delete dialog opens.
        /// </summary>
        public async void RefreshReadPointInput()
        {
            IsBusy = true;
            ReadPointInputs = await RefreshReadPointInputTask();
            IsBusy = false;
        }

        public bool CanEditReadPointInput
        {
            get
            {
                return _readPointInput != null;
            }
        }

        public async void EditReadPointInput()
        {
            // The copy keeps the same ReadPoint and Input references, so choices made in the
            // dialog replace references on the copy and not on the selection.
            var readPointInput = new ReadPointInputClass(_readPointInput.ID, _readPointInput.ReadPoint, _readPointInput.Input);

            ReadPoints = await RefreshReadPointsTask();
            Inputs = await RefreshInputsTask();

            var viewModel = new WindowAccessManagerAddEditReadPointInputViewModel(readPointInput, ReadPoints, Inputs, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                _readPointInput.ReadPoint = readPointInput.ReadPoint;
                _readPointInput.Input = readPointInput.Input;

                await EditReadPointInputTask(_readPointInput);
                ReadPointInputs = await RefreshReadPointInputTask();

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - ReadPoint

        /// <summary>
        /// The new read point starts with ID -1 and a time to read of 0; _schemaVersion goes to the
        /// dialog in every mode.
        /// </summary>
        public async void AddReadPoint()
        {
            var readPoint = new ReadPointClass(-1, null, 0, false);

            var viewModel = new WindowAccessManagerAddEditReadPointViewModel(readPoint, _schemaVersion, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddReadPointTask(readPoint);
                ReadPoints = await RefreshReadPointsTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while a read point is selected; DeleteReadPoint and EditReadPoint use
        /// _readPoint unchecked.
        /// </summary>
        public bool CanDeleteReadPoint
        {
            get
            {
                return _readPoint != null;
            }
        }

        public async void DeleteReadPoint()
        {
            var viewModel = new WindowAccessManagerAddEditReadPointViewModel(_readPoint, _schemaVersion, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteReadPointTask(_readPoint);
                ReadPoints = await RefreshReadPointsTask();

                IsBusy = false;
            }
        }

        public async void RefreshReadPoint()
        {
            IsBusy = true;
            ReadPoints = await RefreshReadPointsTask();
            IsBusy = false;
        }

        public bool CanEditReadPoint
        {
            get
            {
                return _readPoint != null;
            }
        }

        /// <summary>
        /// Works on a copy of the ID, name and time to read so cancelling leaves _readPoint
        /// untouched.
        /// </summary>
        public async void EditReadPoint()
        {
            var readPoint = new ReadPointClass(_readPoint.ID, _readPoint.Name, _readPoint.TimeToRead, false);

            var viewModel = new WindowAccessManagerAddEditReadPointViewModel(readPoint, _schemaVersion, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                // Name and TimeToRead are the only fields written back before the update task.
                _readPoint.Name = readPoint.Name;
                _readPoint.TimeToRead = readPoint.TimeToRead;

                await EditReadPointTask(_readPoint);
                ReadPoints = await RefreshReadPointsTask();

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - ReadPointAntenna

        /// <summary>
        /// Read points are reloaded so the dialog can offer them for the antenna assignment; the
        /// new entry starts with ID -1 and an antenna port of 0.
        /// </summary>
        public async void AddReadPointAntenna()
        {
            ReadPoints = await RefreshReadPointsTask();

            var readPointAntenna = new ReadPointAntennaClass(-1, null, null, 0);

            var viewModel = new WindowAccessManagerAddEditReadPointAntennaViewModel(readPointAntenna, ReadPoints, _schemaVersion, EnumAddEditDelete.Add);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await AddReadPointAntennaTask(readPointAntenna);
                ReadPointAntennas = await RefreshReadPointAntennaTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// True only while an antenna assignment is selected; the delete and edit actions read
        /// _readPointAntenna without a null check.
        /// </summary>
        public bool CanDeleteReadPointAntenna
        {
            get
            {
                return _readPointAntenna != null;
            }
        }

        public async void DeleteReadPointAntenna()
        {
            ReadPoints = await RefreshReadPointsTask();

            var viewModel = new WindowAccessManagerAddEditReadPointAntennaViewModel(_readPointAntenna, ReadPoints, _schemaVersion, EnumAddEditDelete.Delete);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                await DeleteReadPointAntennaTask(_readPointAntenna);
                ReadPointAntennas = await RefreshReadPointAntennaTask();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads only the antenna assignments, not the read points they refer to.
        /// </summary>
        public async void RefreshReadPointAntenna()
        {
            IsBusy = true;
            ReadPointAntennas = await RefreshReadPointAntennaTask();
            IsBusy = false;
        }

        public bool CanEditReadPointAntenna
        {
            get
            {
                return _readPointAntenna != null;
            }
        }

        public async void EditReadPointAntenna()
        {
            ReadPoints = await RefreshReadPointsTask();

            // The copy carries read point, port and property so all three can be changed in the
            // dialog without touching the selection.
            var readPointAntenna = new ReadPointAntennaClass(_readPointAntenna.ID, _readPointAntenna.ReadPoint, _readPointAntenna.AntennaPort, _readPointAntenna.AntennaProperty);

            var viewModel = new WindowAccessManagerAddEditReadPointAntennaViewModel(readPointAntenna, ReadPoints, _schemaVersion, EnumAddEditDelete.Edit);
            if (await _dialogManager.ShowDialogAsync(viewModel))
            {
                IsBusy = true;

                // The three edited fields are copied back to the selected entry before the update
                // task.
                _readPointAntenna.ReadPoint = readPointAntenna.ReadPoint;
                _readPointAntenna.AntennaPort = readPointAntenna.AntennaPort;
                _readPointAntenna.AntennaProperty = readPointAntenna.AntennaProperty;

                await EditReadPointAntennaTask(_readPointAntenna);
                ReadPointAntennas = await RefreshReadPointAntennaTask();

                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - Log

        /// <summary>
        /// Joins the chosen day with the chosen time of day for each end of the range. If times are
        /// shown in local time, both values are turned into UTC with ToUniversalTime, shifting them
        /// by the local offset. Both ends must then lie inside the fixed bounds. The upper bound is
        /// midnight at the start of its day, so a time later on that day fails the check. The order
        /// of the two ends is not checked.
        /// </summary>
        public bool CanGetLogByDateTime
        {
            get
            {
                DateTime logFromDate = _logFromDate.Date.Add(_logFromTime);
                if (_showTimeInUTC == false)
                {
                    logFromDate = logFromDate.ToUniversalTime();
                }

                DateTime logToDate = _logToDate.Date.Add(_logToTime);
                if (_showTimeInUTC == false)
                {
                    logToDate = logToDate.ToUniversalTime();
                }

                return logFromDate >= new DateTime(1970, 1, 1) && logFromDate <= new DateTime(2037, 12, 31) && logToDate >= new DateTime(1970, 1, 1) && logToDate <= new DateTime(2037, 12, 31);
            }
        }

        /// <summary>
        /// Loads the log entries for the range checked by CanGetLogByDateTime; the query is done by
        /// GetLogByDateTimeTask.
        /// </summary>
        public async void GetLogByDateTime()
        {
                IsBusy = true;

                await GetLogByDateTimeTask();

                IsBusy = false;
        }

        /// <summary>
        /// Uses the same date and time join, UTC conversion and bounds as CanGetLogByDateTime, so
        /// getting and deleting the log accept exactly the same ranges.
        /// </summary>
        public bool CanDeleteLogByDateTime
        {
            get
            {
                DateTime logFromDate = _logFromDate.Date.Add(_logFromTime);
                if(_showTimeInUTC == false)
                {
                    logFromDate = logFromDate.ToUniversalTime();
                }

                DateTime logToDate = _logToDate.Date.Add(_logToTime);
                if (_showTimeInUTC == false)
                {
                    logToDate = logToDate.ToUniversalTime();
                }

                return logFromDate >= new DateTime(1970, 1, 1) && logFromDate <= new DateTime(2037, 12, 31) && logToDate >= new DateTime(1970, 1, 1) && logToDate <= new DateTime(2037, 12, 31);
            }
        }

        /// <summary>
        /// Deletion goes ahead only on a Yes answer to the confirmation box. The range shown in the
        /// question is the joined date and time before any UTC conversion, as the user entered it.
        /// </summary>
        public async void DeleteLogByDateTime()
        {
            var viewModel = new WindowMessageBoxViewModel(string.Format(Properties.Resources.AreYouSureToDeleteAllLogEntries, _logFromDate.Date.Add(_logFromTime), _logToDate.Date.Add(_logToTime)), null, MessageBoxImage.Question, MessageBoxButton.YesNo);
            MessageBoxResult result = await _dialogManager.ShowDialogAsync(viewModel);
            if (result == MessageBoxResult.Yes)
            {
                IsBusy = true;

                await DeleteLogByDateTimeTask();

                IsBusy = false;
            }
        }


        /// <summary>
        /// Saving the log as CSV is allowed only when the license key type is Farm.
        /// </summary>
        public bool CanLogSaveToCSV
        {
            get
            {
                return LicenseKeyType == ReaderStartV3LicenseManagement.LicenseKeyType.Farm;
            }
        }

        /// <summary>
        /// Neither export action sets IsBusy here.
        /// </summary>
        public async void LogSaveToCSV()
        {
            await LogSaveToCSVTask();
        }

        /// <summary>
        /// Uses the same Farm license check as CanLogSaveToCSV.
        /// </summary>
        public bool CanLogSaveToXML
        {
            get
            {
                return LicenseKeyType == ReaderStartV3LicenseManagement.LicenseKeyType.Farm;
            }
        }

        public async void LogSaveToXML()
        {
            await LogSaveToXMLTask();
        }

        public async void GetLogEnabled()
        {
            IsBusy = true;
            await GetLogEnabledTask();
            IsBusy = false;
        }

        /// <summary>
        /// _logEnabled is compared to null, so the enabled flag is nullable; setting is blocked
        /// until a value is known.
        /// </summary>
        public bool CanSetLogEnabled
        {
            get
            {
                return _logEnabled != null;
            }
        }

        /// <summary>
        /// The setting is read back right after it is written, so the view shows the value actually
        /// stored and not just the one sent.
        /// </summary>
        public async void SetLogEnabled()
        {
            IsBusy = true;
            await SetLogEnabledTask();
            await GetLogEnabledTask();
            IsBusy = false;
        }

        public async void GetLogDelay()
        {
            IsBusy = true;
            await GetLogDelayTask();
            IsBusy = false;
        }

        /// <summary>
        /// Like the other setters in this file, writes the delay and then reads it back.
        /// </summary>
        public async void SetLogDelay()
        {
            IsBusy = true;
            await SetLogDelayTask();
            await GetLogDelayTask();
            IsBusy = false;
        }

        public async void GetLogDelayMode()
        {
            IsBusy = true;
            await GetLogDelayModeTask();
            IsBusy = false;
        }

        /// <summary>
        /// Blocks SetLogDelayMode until a delay mode is known.
        /// </summary>
        public bool CanSetLogDelayMode
        {
            get
            {
                return _logDelayMode != null;
            }
        }

        /// <summary>
        /// The null check is repeated inside the action, so the task never receives a null mode
        /// even if the action is called without the guard.
        /// </summary>
        public async void SetLogDelayMode()
        {
            if(_logDelayMode != null)
            {
                IsBusy = true;
                await SetLogDelayModeTask(_logDelayMode);
                await GetLogDelayModeTask();
                IsBusy = false;
            }
        }

        #endregion

        #region Public - Actions - Heartbeat

        public async void GetHeartbeat()
        {
            IsBusy = true;
            await GetHeartbeatTask();
            IsBusy = false;
        }

        /// <summary>
        /// Writes the heartbeat setting and then reads it back so the shown value comes from the
        /// device.
        /// </summary>
        public async void SetHeartbeat()
        {
            IsBusy = true;
            await SetHeartbeatTask();
            await GetHeartbeatTask();
            IsBusy = false;
        }

        #endregion

        #region Public - Actions - DataBase

        /// <summary>
        /// The glow state for the database backup action; assigning it raises a change notification
        /// through Set.
        /// </summary>
        public GlowState BackupDBGlowState
        {
            get => _backupDBGlowState;

            set
            {
                // Set returns a bool telling whether the value changed; it is discarded here and
                // in the other glow state setters.
                _ = Set(ref _backupDBGlowState, value, nameof(BackupDBGlowState));
            }
        }

        /// <summary>
        /// The glow state for the database restore action, stored and notified the same way as
        /// BackupDBGlowState.
        /// </summary>
        public GlowState RestoreDBGlowState
        {
            get => _restoreDBGlowState;

            set
            {
                _ = Set(ref _restoreDBGlowState, value, nameof(RestoreDBGlowState));
            }
        }

        #endregion

        #region Public - Actions - Tag User Group

        /// <summary>
        /// The glow state for adding a tag user group, backed by its own field like the other glow
        /// states.
        /// </summary>
        public GlowState AddTagUserGroupGlowState
        {
            get => _addTagUserGroupGlowState;

            set
            {
                _ = Set(ref _addTagUserGroupGlowState, value, nameof(AddTagUserGroupGlowState));
            }
        }

        /// <summary>
        /// The glow state for deleting a tag user group.
        /// </summary>
        public GlowState DeleteTagUserGroupGlowState
        {
            get => _deleteTagUserGroupGlowState;

            set
            {
                _ = Set(ref _deleteTagUserGroupGlowState, value, nameof(DeleteTagUserGroupGlowState));
            }
        }

        /// <summary>
        /// The glow state for reloading the tag user group list.
        /// </summary>
        public GlowState RefreshTagUserGroupGlowState
        {
            get => _refreshTagUserGroupGlowState;

            set
            {
                _ = Set(ref _refreshTagUserGroupGlowState, value, nameof(RefreshTagUserGroupGlowState));
            }
        }

        #endregion
    }
}
