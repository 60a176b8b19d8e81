/*
 * Manages tag user group records of the access manager: one record is edited through a dialog,
 * many are imported from CSV or XML files, and all are exported to CSV. Each import first reloads
 * UserGroups and TagUserGroups from the reader. It then sorts the file's entries into valid and
 * invalid ones by checking the hex fields, the user group IDs, uniqueness and the licensed tag
 * count. A review dialog shows both lists, and only on confirmation are the valid entries sent to
 * the reader as one transaction, after which both lists are reloaded. Outcomes reach the user
 * through the per-action glow state and a published status message, while IsBusy is set around
 * each reader round trip.
 */
using Caliburn.Micro;
using static Glow.State;
using Glow;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using ReaderFunctionsClass;
using ReaderHelperClass;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using ReaderStartV3.Helper;
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using RRU4DotNet;
using ReaderStartV3.Globals;
using EnumMessageType = ReaderStartV3.Classes.EnumMessageType;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal partial class AppAccessManagerViewModel : AppLicenseManagementClass, IHandle<CaliburnMessageClass>
    {
        #region Public methods
        /// <summary>
        /// Edits the selected _tagUserGroup through a dialog, then writes it to the reader and
        /// reloads both lists. The user group list is refreshed before the dialog opens, so its
        /// choices match what the reader holds.
        /// </summary>
        public async void EditTagUserGroup()
        {
            // The dialog works on this new object built from the current values. _tagUserGroup
            // takes the edited name, EPC, TID and user group only after the dialog returns true,
            // and its ID stays as it was.
            TagUserGroupClass tagUserGroup = new TagUserGroupClass(_tagUserGroup.ID, _tagUserGroup.Name, _tagUserGroup.EPC, _tagUserGroup.TID, _tagUserGroup.UserGroup);

            IsBusy = true;
            UserGroups = await RefreshUserGroupsTask();
            IsBusy = false;

            WindowAccessManagerAddEditTagUserGroupViewModel windowAccessManagerAddEditTagUserGroupViewModel = new WindowAccessManagerAddEditTagUserGroupViewModel(tagUserGroup, UserGroups, EnumAddEditDelete.Edit);

            // A false result skips the write and both reloads.
            if (await _dialogManager.ShowDialogAsync(windowAccessManagerAddEditTagUserGroupViewModel))
            {
                IsBusy = true;

                _tagUserGroup.Name = tagUserGroup.Name;
                _tagUserGroup.EPC = tagUserGroup.EPC;
                _tagUserGroup.TID = tagUserGroup.TID;
                _tagUserGroup.UserGroup = tagUserGroup.UserGroup;

                // The updated _tagUserGroup is sent, so the edit statement carries its unchanged
                // ID.
                await EditTagUserGroupTask(_tagUserGroup);

                // Both lists are reloaded after the write whatever its result. User groups come
                // first because RefreshTagUserGroupsTask takes the fresh user group list as its
                // argument.
                UserGroups = await RefreshUserGroupsTask();

                TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                IsBusy = false;
            }
        }

        /// <summary>
        /// Reads a semicolon-separated file with one tag per line as name;EPC;TID;user group ID. It
        /// sorts the lines into valid and invalid entries and, after the user confirms, inserts the
        /// valid ones.
        /// </summary>
        public async void ImportTagUserGroupFromCSV()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV|*.csv"
            };

            if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                // tagCount starts from LicenseDataDemo, and each accepted entry raises it by one.
                // An entry is accepted while the raised value stays at or below LicenseData.
                // Example: starting at 5 with a limit of 7, two new tags are accepted, and the
                // third and every later one are flagged with MaxTagCountReached.
                uint tagCount = LicenseDataDemo;
                uint maxTagCount = LicenseData;

                List<ImportTagUserGroupClass> validTagUserGroups = new List<ImportTagUserGroupClass>();

                List<ImportTagUserGroupClass> invalidTagUserGroups = new List<ImportTagUserGroupClass>();

                IsBusy = true;

                // Reloading both lists before parsing lets the duplicate checks below compare
                // against what the reader holds now. It also lets user group IDs resolve against
                // the current groups.
                UserGroups = await RefreshUserGroupsTask();

                TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                IsBusy = false;

                try
                {
                    using (StreamReader streamReader = new StreamReader(openFileDialog.FileName))
                    {
                        // ReadLineAsync returns null at end of file, which fails the pattern and
                        // ends the loop.
                        while (await streamReader.ReadLineAsync() is string text)
                        {
                            string[] props = text.Split(';');
                            if (props.Length > 0)
                            {
                                bool valid = true;

                                // Column 0 is the name and is taken as it stands; unlike the XML
                                // import, an empty name is not flagged here.
                                ImportTagUserGroupClass tagUserGroup = new ImportTagUserGroupClass(props[0]);

                                if (props.Length > 1)
                                {
                                    // A value that fails the hex pattern is still stored, so the
                                    // review dialog can show what the file held. A missing column
                                    // gets placeholder text and counts as an error.
                                    if (!ReaderHelper.HexStringRegex.IsMatch(props[1]))
                                    {
                                        valid = false;
                                        tagUserGroup.EPCHasError = true;
                                    }
                                    tagUserGroup.EPC = props[1];
                                }
                                else
                                {
                                    tagUserGroup.EPC = "EPC missing";
                                    tagUserGroup.EPCHasError = true;
                                    valid = false;
                                }

                                // TID follows the same rules as EPC.
                                if (props.Length > 2)
                                {
                                    if (!ReaderHelper.HexStringRegex.IsMatch(props[2]))
                                    {
                                        valid = false;
                                        tagUserGroup.TIDHasError = true;
                                    }
                                    tagUserGroup.TID = props[2];
                                }
                                else
                                {
                                    tagUserGroup.TID = "TID missing";
                                    tagUserGroup.TIDHasError = true;
                                    valid = false;
                                }

                                // The user group ID must parse as an integer and match a group in
                                // the freshly loaded UserGroups. Example: ID 12 with no such group
                                // becomes a placeholder group named "12 (n/a)", while text such as
                                // "abc" becomes a placeholder with ID 0 named "abc (n/a)".
                                if (props.Length > 3)
                                {
                                    if (int.TryParse(props[3], out int idUserGroup))
                                    {
                                        tagUserGroup.UserGroup = UserGroups.FirstOrDefault(c => c.ID == idUserGroup);
                                        if (tagUserGroup.UserGroup == null)
                                        {
                                            tagUserGroup.UserGroup = new UserGroupClass(idUserGroup, string.Format("{0} (n/a)", idUserGroup), true);
                                            tagUserGroup.IDUserGroupHasError = true;
                                            valid = false;
                                        }
                                    }
                                    else
                                    {
                                        tagUserGroup.UserGroup = new UserGroupClass(0, props[3] + " (n/a)", true);
                                        tagUserGroup.IDUserGroupHasError = true;
                                        valid = false;
                                    }
                                }
                                else
                                {
                                    tagUserGroup.UserGroup = new UserGroupClass(0, "UserGroup missing", true);
                                    tagUserGroup.IDUserGroupHasError = true;
                                    valid = false;
                                }

                                // The checks run in the order name, then the EPC and TID pair,
                                // then the licence count, and the first to fail decides the flag.
                                // Because of the else-if chain, tagCount is raised only for an
                                // entry that passed both uniqueness checks, so duplicates never
                                // use up licence capacity.
                                if (valid)
                                {
                                    // Uniqueness is checked against entries already accepted from
                                    // this file and against the reader's current list; entries
                                    // rejected earlier are not compared. Example: of two lines
                                    // with the same name, the first is kept and the second is
                                    // flagged.
                                    if (validTagUserGroups.Any(c => c.Name == tagUserGroup.Name) || TagUserGroups.Any(c => c.Name == tagUserGroup.Name))
                                    {
                                        tagUserGroup.NameNotUnique = true;
                                        invalidTagUserGroups.Add(tagUserGroup);
                                    }
                                    else if (validTagUserGroups.Any(c => c.EPC == tagUserGroup.EPC && c.TID == tagUserGroup.TID) || TagUserGroups.Any(c => c.EPC == tagUserGroup.EPC && c.TID == tagUserGroup.TID))
                                    {
                                        // Only the EPC and TID together must be unique, so the
                                        // same EPC with a different TID passes.
                                        tagUserGroup.EPCAndTIDNotUnique = true;
                                        invalidTagUserGroups.Add(tagUserGroup);
                                    }
                                    else if (++tagCount <= maxTagCount)
                                    {
                                        validTagUserGroups.Add(tagUserGroup);
                                    }
                                    else
                                    {
                                        tagUserGroup.MaxTagCountReached = true;
                                        invalidTagUserGroups.Add(tagUserGroup);
                                    }
                                }
                                else
                                {
                                    // Entries that failed a field check are kept with their error
                                    // flags, so the dialog can list them.
                                    invalidTagUserGroups.Add(tagUserGroup);
                                }
                            }
                        }

                        // The dialog gets both lists, but only validTagUserGroups is sent if it
                        // returns true.
                        WindowAccessManagerImportTagUserGroupFromFileViewModel windowAccessManagerImportTagUserGroupViewModel = new WindowAccessManagerImportTagUserGroupFromFileViewModel(validTagUserGroups, invalidTagUserGroups);

                        if (await _dialogManager.ShowDialogAsync(windowAccessManagerImportTagUserGroupViewModel))
                        {
                            IsBusy = true;

                            // create query
                            string SQLCommand_INSERT_TagUserGroup = "BEGIN TRANSACTION;" + validTagUserGroups.Aggregate("", (total, current) => total + TagUserGroupClass.Add(current)) + "END TRANSACTION;";
                            // All insert statements are joined between BEGIN TRANSACTION and END
                            // TRANSACTION and sent as one NUL-terminated command. The timeout is
                            // CommandTimeout for each started block of 1000 entries: 2500 entries
                            // give (2500 + 999) / 1000 = 3 blocks, 1000 give 1, and an empty list
                            // gives 0.
                            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(SQLCommand_INSERT_TagUserGroup + "\0"), -1, (((validTagUserGroups.Count + 999) / 1000) * _applicationSettings.CommandTimeout));
                            // Success needs no link error, no timeout and a success result flag,
                            // checked in that order. Any payload sent with a failing flag is added
                            // to the message as UTF-8 text without trailing NULs.
                            if (appResult.ReaderErrorCode == tReaderErrorCode.RR_SUCCESS)
                            {
                                if (!appResult.Timeout)
                                {
                                    if (appResult.ResultFlag == tResultFlag.RFID_NO_ERROR)
                                    {
                                        ImportTagUserGroupFromCSVGlowState = GlowState.OK;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromCSV: " + Resources.Successful, EnumMessageType.Info));
                                    }
                                    else
                                    {
                                        ImportTagUserGroupFromCSVGlowState = GlowState.Error;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromCSV: " + TranslateResultFlag.Translate(appResult.ResultFlag) + ((appResult.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    ImportTagUserGroupFromCSVGlowState = GlowState.Error;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromCSV: " + Resources.Timeout, EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ImportTagUserGroupFromCSVGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromCSV: " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));
                            }

                            // Both lists are reloaded whatever the insert outcome, so the view
                            // reflects the reader's contents.
                            UserGroups = await RefreshUserGroupsTask();

                            TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                            IsBusy = false;
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Catches failures from opening, reading or parsing the file and from the
                    // reader calls after it. IsBusy is cleared first, so the busy state does not
                    // stay on while the message box is shown.
                    IsBusy = false;
                    WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                    await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);
                    ImportTagUserGroupFromCSVGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromCSV: " + exception.Message, EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the CSV import, but entries come from TagUserGroup elements
        /// under a TagUserGroups root. Each entry has Name, EPC, TID and IDUserGroup child
        /// elements.
        /// </summary>
        public async void ImportTagUserGroupFromXML()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "XML|*.xml"
            };

            if (openFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                uint tagCount = LicenseDataDemo;
                uint maxTagCount = LicenseData;

                List<ImportTagUserGroupClass> validTagUserGroups = new List<ImportTagUserGroupClass>();

                List<ImportTagUserGroupClass> invalidTagUserGroups = new List<ImportTagUserGroupClass>();

                IsBusy = true;

                UserGroups = await RefreshUserGroupsTask();

                TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                IsBusy = false;

                try
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, external entities and DTDs referenced by the file are not
                    // fetched while loading.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(openFileDialog.FileName);
                    // Without a TagUserGroups root element nothing is imported, and neither a
                    // dialog nor a status message appears.
                    XmlNode xmlNode = xmlDocument.SelectSingleNode("TagUserGroups");
                    if (xmlNode != null)
                    {
                        // Child nodes with any other name, including comments and text nodes, are
                        // skipped.
                        foreach (XmlNode xmlChildNode in xmlNode.ChildNodes.OfType<XmlNode>().Where(xmlChildNode => xmlChildNode.Name == "TagUserGroup"))
                        {
                            bool valid = true;

                            // The name is filled in from the Name element below, and an empty or
                            // missing one is flagged as an error.
                            ImportTagUserGroupClass tagUserGroup = new ImportTagUserGroupClass(null);

                            XmlNode _xmlChildNode = xmlChildNode.SelectSingleNode("Name");
                            if ((_xmlChildNode != null) && (_xmlChildNode.InnerText != null) && (_xmlChildNode.InnerText.Length > 0))
                            {
                                tagUserGroup.Name = _xmlChildNode.InnerText;
                            }
                            else
                            {
                                tagUserGroup.Name = "Name missing";
                                tagUserGroup.NameHasError = true;
                                valid = false;
                            }

                            _xmlChildNode = xmlChildNode.SelectSingleNode("EPC");
                            if ((_xmlChildNode != null) && (_xmlChildNode.InnerText != null) && (_xmlChildNode.InnerText.Length > 0))
                            {
                                if (!ReaderHelper.HexStringRegex.IsMatch(_xmlChildNode.InnerText))
                                {
                                    tagUserGroup.EPCHasError = true;
                                    valid = false;
                                }
                                tagUserGroup.EPC = _xmlChildNode.InnerText;
                            }
                            else
                            {
                                tagUserGroup.EPC = "EPC missing";
                                tagUserGroup.EPCHasError = true;
                                valid = false;
                            }

                            _xmlChildNode = xmlChildNode.SelectSingleNode("TID");
                            if ((_xmlChildNode != null) && (_xmlChildNode.InnerText != null) && (_xmlChildNode.InnerText.Length > 0))
                            {
                                if (!ReaderHelper.HexStringRegex.IsMatch(_xmlChildNode.InnerText))
                                {
                                    tagUserGroup.TIDHasError = true;
                                    valid = false;
                                }
                                tagUserGroup.TID = _xmlChildNode.InnerText;
                            }
                            else
                            {
                                tagUserGroup.TID = "TID missing";
                                tagUserGroup.TIDHasError = true;
                                valid = false;
                            }

                            // A present but empty IDUserGroup element fails TryParse and becomes a
                            // placeholder group with ID 0. Only a missing element gives "UserGroup
                            // missing".
                            _xmlChildNode = xmlChildNode.SelectSingleNode("IDUserGroup");
                            if ((_xmlChildNode != null) && (_xmlChildNode.InnerText != null))
                            {
                                if (int.TryParse(_xmlChildNode.InnerText, out int idUserGroup))
                                {
                                    tagUserGroup.UserGroup = UserGroups.FirstOrDefault(c => c.ID == idUserGroup);
                                    if (tagUserGroup.UserGroup == null)
                                    {
                                        tagUserGroup.UserGroup = new UserGroupClass(idUserGroup, string.Format("{0} (n/a)", idUserGroup), true);
                                        tagUserGroup.IDUserGroupHasError = true;
                                        valid = false;
                                    }
                                }
                                else
                                {
                                    tagUserGroup.UserGroup = new UserGroupClass(0, _xmlChildNode.InnerText + " (n/a)", true);
                                    tagUserGroup.IDUserGroupHasError = true;
                                    valid = false;
                                }
                            }
                            else
                            {
                                tagUserGroup.UserGroup = new UserGroupClass(0, "UserGroup missing", true);
                                tagUserGroup.IDUserGroupHasError = true;
                                valid = false;
                            }

                            // The duplicate and licence checks here match the CSV import,
                            // including the order in which they run.
                            if (valid)
                            {
                                if (validTagUserGroups.Any(c => c.Name == tagUserGroup.Name) || TagUserGroups.Any(c => c.Name == tagUserGroup.Name))
                                {
                                    tagUserGroup.NameNotUnique = true;
                                    invalidTagUserGroups.Add(tagUserGroup);
                                }
                                else if (validTagUserGroups.Any(c => c.EPC == tagUserGroup.EPC && c.TID == tagUserGroup.TID) || TagUserGroups.Any(c => c.EPC == tagUserGroup.EPC && c.TID == tagUserGroup.TID))
                                {
                                    tagUserGroup.EPCAndTIDNotUnique = true;
                                    invalidTagUserGroups.Add(tagUserGroup);
                                }
                                else if (++tagCount <= maxTagCount)
                                {
                                    validTagUserGroups.Add(tagUserGroup);
                                }
                                else
                                {
                                    tagUserGroup.MaxTagCountReached = true;
                                    invalidTagUserGroups.Add(tagUserGroup);
                                }
                            }
                            else
                            {
                                invalidTagUserGroups.Add(tagUserGroup);
                            }
                        }

                        WindowAccessManagerImportTagUserGroupFromFileViewModel windowAccessManagerImportTagUserGroupViewModel = new WindowAccessManagerImportTagUserGroupFromFileViewModel(validTagUserGroups, invalidTagUserGroups);

                        if (await _dialogManager.ShowDialogAsync(windowAccessManagerImportTagUserGroupViewModel))
                        {
                            IsBusy = true;

                            // create query
                            string SQLCommand_INSERT_TagUserGroup = "BEGIN TRANSACTION;" + validTagUserGroups.Aggregate("", (total, current) => total + TagUserGroupClass.Add(current)) + "END TRANSACTION;";
                            // Uses the same transaction framing and timeout scaling as the CSV
                            // import.
                            ReaderFunctions.AppResultClass appResult = await ReaderFunctions.AccessManagerTask(ReaderFunctions.EnumAccessManager.SQLTableCommand, Encoding.UTF8.GetBytes(SQLCommand_INSERT_TagUserGroup + "\0"), -1, (((validTagUserGroups.Count + 999) / 1000) * _applicationSettings.CommandTimeout));
                            if (appResult.ReaderErrorCode == tReaderErrorCode.RR_SUCCESS)
                            {
                                if (!appResult.Timeout)
                                {
                                    if (appResult.ResultFlag == tResultFlag.RFID_NO_ERROR)
                                    {
                                        ImportTagUserGroupFromXMLGlowState = GlowState.OK;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromXML: " + Resources.Successful, EnumMessageType.Info));
                                    }
                                    else
                                    {
                                        ImportTagUserGroupFromXMLGlowState = GlowState.Error;
                                        await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromXML: " + TranslateResultFlag.Translate(appResult.ResultFlag) + ((appResult.ResultData != null) ? (": " + Encoding.UTF8.GetString(appResult.ResultData).TrimEnd('\0')) : null), EnumMessageType.Error));
                                    }
                                }
                                else
                                {
                                    ImportTagUserGroupFromXMLGlowState = GlowState.Error;
                                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromXML: " + Resources.Timeout, EnumMessageType.Error));
                                }
                            }
                            else
                            {
                                ImportTagUserGroupFromXMLGlowState = GlowState.Error;
                                await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromXML: " + TranslateReaderErrorCode.Translate(appResult.ReaderErrorCode), EnumMessageType.Error));
                            }

                            UserGroups = await RefreshUserGroupsTask();

                            TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                            IsBusy = false;
                        }
                    }
                }
                catch (Exception exception)
                {
                    IsBusy = false;
                    WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                    await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);
                    ImportTagUserGroupFromXMLGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ImportTagUserGroupFromXML: " + exception.Message, EnumMessageType.Error));
                }
            }
        }

        /// <summary>
        /// After reloading both lists from the reader, writes every tag user group as
        /// name;EPC;TID;user group ID. This is the column order the CSV import reads.
        /// </summary>
        public async void ExportTagUserGroupToCSV()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV|*.csv"
            };

            if (saveFileDialog.ShowDialog(Application.Current.MainWindow) == true)
            {
                IsBusy = true;

                try
                {
                    UserGroups = await RefreshUserGroupsTask();
                    TagUserGroups = await RefreshTagUserGroupsTask(UserGroups);

                    using (StreamWriter filestream = new StreamWriter(saveFileDialog.FileName))
                    {
                        foreach (TagUserGroupClass tagUserGroup in TagUserGroups)
                        {
                            // A tag without a user group is written with ID -1.
                            await filestream.WriteLineAsync(string.Format("{0};{1};{2};{3}", tagUserGroup.Name, tagUserGroup.EPC, tagUserGroup.TID, tagUserGroup.UserGroup?.ID ?? -1));
                        }

                        await filestream.FlushAsync();
                    }

                    // Success is reported only after the file has been written and closed.
                    ExportTagUserGroupToCSVGlowState = GlowState.OK;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ExportTagUserGroupToCSV: " + Resources.Successful, EnumMessageType.Info));
                }
                catch (Exception exception)
                {
                    WindowMessageBoxViewModel windowMessageBoxViewModel = new WindowMessageBoxViewModel(exception);
                    await _dialogManager.ShowDialogAsync(windowMessageBoxViewModel);
                    ExportTagUserGroupToCSVGlowState = GlowState.Error;
                    await _eventAggregator.PublishOnCurrentThreadAsync(new StatusDataClass(Name + ": ExportTagUserGroupToCSV: " + exception.Message, EnumMessageType.Error));
                }

                // IsBusy is cleared here for both outcomes, so after an exception it stays set
                // until the message box closes.
                IsBusy = false;
            }
        }
        #endregion Public methods
    }
}
