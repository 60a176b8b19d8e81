/*
 * Dialog state for linking a read point and a user group to an output. It offers the passed read
 * points, user groups and outputs, and keeps three error flags that start true. CheckProperty
 * recomputes the flags once in the constructor and again on each PropertyChanged of the link while
 * the dialog is active. Every real flag change raises a notification for CanOk, and OK needs all
 * three flags clear. The dialog keeps a reference to the passed link object, and Ok writes nothing
 * back itself.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal class WindowAccessManagerAddEditReadPointUserGroupOutputViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public ReadPointUserGroupOutputClass ReadPointUserGroupOutput { get; }

        public IEnumerable<ReadPointClass> ReadPoints { get; }

        /// <summary>
        /// Starts true so that OK stays unavailable until CheckProperty has cleared it.
        /// </summary>
        private bool _readPointHasError = true;

        public bool ReadPointHasError
        {
            get => _readPointHasError;
            set
            {
                // Set returns true only on a real change; only then is CanOk re-announced.
                if (Set(ref _readPointHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public IEnumerable<UserGroupClass> UserGroups { get; }
        private bool _userGroupHasError = true;

        public bool UserGroupHasError
        {
            get => _userGroupHasError;
            set
            {
                if (Set(ref _userGroupHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public IEnumerable<OutputClass> Outputs { get; }
        private bool _outputHasError = true;

        public bool OutputHasError
        {
            get => _outputHasError;
            set
            {
                if (Set(ref _outputHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public bool IsEnabled { get; }

        public string AddEditDeleteButtonText { get; }

        public WindowAccessManagerAddEditReadPointUserGroupOutputViewModel(
            ReadPointUserGroupOutputClass readPointUserGroupOutput,
            IEnumerable<ReadPointClass> readPoints,
            IEnumerable<UserGroupClass> userGroups,
            IEnumerable<OutputClass> outputs,
            EnumAddEditDelete addEditDelete)
        {
            ReadPointUserGroupOutput = readPointUserGroupOutput;
            ReadPoints = readPoints;
            UserGroups = userGroups;
            Outputs = outputs;
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            // Sets the starting value of all three flags from the link's public properties; names
            // other than UserGroup, ReadPoint and Output are ignored.
            PropertyInfo[] properties = ReadPointUserGroupOutput.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                CheckProperty(property.Name);
            }

            // Both texts come from the resource entry named after the mode, falling back to the
            // enum name.
            Title = Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ??
                    addEditDelete.ToString();
            AddEditDeleteButtonText = Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ??
                                      addEditDelete.ToString();
        }


        /// <summary>
        /// The handler is attached only while the dialog is active and removed on deactivation.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            ReadPointUserGroupOutput.PropertyChanged += ReadPointUserGroupOutputPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ReadPointUserGroupOutput.PropertyChanged -= ReadPointUserGroupOutputPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void ReadPointUserGroupOutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }

        /// <summary>
        /// Each selection is an error when it is null or marked Faulty. In Delete mode all three
        /// flags become false, so OK is possible with any data.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ReadPointUserGroupOutput.UserGroup):
                    UserGroupHasError = (IsEnabled == true
                                         && (ReadPointUserGroupOutput.UserGroup == null ||
                                             ReadPointUserGroupOutput.UserGroup.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(ReadPointUserGroupOutput.ReadPoint):
                    ReadPointHasError = (IsEnabled == true
                                         && (ReadPointUserGroupOutput.ReadPoint == null ||
                                             ReadPointUserGroupOutput.ReadPoint.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(ReadPointUserGroupOutput.Output):
                    OutputHasError = (IsEnabled == true
                                      && (ReadPointUserGroupOutput.Output == null ||
                                          ReadPointUserGroupOutput.Output.Faulty == true))
                        ? true
                        : false;
                    break;
            }
        }

        /// <summary>
        /// Reads the backing fields directly. For example, a valid read point and user group with a
        /// Faulty output still leave CanOk false.
        /// </summary>
        public bool CanOk => _readPointHasError == false && _userGroupHasError == false && _outputHasError == false;

        /// <summary>
        /// Hands true to TryClose without checking CanOk again.
        /// </summary>
        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
