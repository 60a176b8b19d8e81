/*
 * Backs the dialog to add, edit or delete a user group. It edits the passed UserGroupClass in
 * place, keeps OK disabled while the name is invalid, and rechecks it on each change while the
 * dialog is active. OK closes with true, Cancel with no result.
 */
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;
using ReaderStartV3.Properties;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal class WindowAccessManagerAddEditUserGroupViewModel : DialogViewModel<bool>
    {       
        /// <summary>
        /// Starts true so OK stays off until the constructor's check runs.
        /// </summary>
        private bool _nameHasError = true;

        public string Title { get; }

        public UserGroupClass UserGroup { get; }

        public bool IsEnabled { get; }

        public string AddEditDeleteButtonText { get; }

        public bool NameHasError
        {
            get => _nameHasError;
            set { if (Set(ref _nameHasError, value, nameof(NameHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public bool CanOk => !_nameHasError;

        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel() => TryClose();

        public WindowAccessManagerAddEditUserGroupViewModel(UserGroupClass userGroup, EnumAddEditDelete addEditDelete)
        {
            UserGroup = userGroup;

            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            
            // Checks each public property name once so the error state is correct before the
            // dialog appears; only Name leads to a check.
            foreach (var propertyInfo in UserGroup.GetType().GetProperties())
            {
                CheckProperty(propertyInfo.Name);
            }
            
            Title = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            var result = base.OnActivateAsync(cancellationToken);
            // The handler is attached after base activation and removed on deactivation, so edits
            // are checked only while the dialog is active.
            UserGroup.PropertyChanged += UserGroupPropertyChanged;
            return result;
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            UserGroup.PropertyChanged -= UserGroupPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void UserGroupPropertyChanged(object sender, PropertyChangedEventArgs e) => CheckProperty(e.PropertyName);

        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(UserGroupClass.Name):
                    // Besides a blank name or one containing a semicolon, a Faulty group also
                    // counts as an error. Faulty is read only when Name is checked, at
                    // construction or on a Name change. In delete mode the check is skipped and OK
                    // stays enabled.
                    NameHasError = IsEnabled && (UserGroup.Faulty || string.IsNullOrWhiteSpace(UserGroup.Name) || UserGroup.Name?.Contains(";") == true);
                    break;
            }           
        }      
    }
}
