/*
 * Backs the dialog for adding, editing or deleting a read point. It edits the passed
 * ReadPointClass in place and validates its Name while the dialog is active. On OK it writes the
 * chosen reading time back, with permanent reading stored as a time of zero, and closes with true;
 * Cancel closes with no result.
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
    internal class WindowAccessManagerAddEditReadPointViewModel: DialogViewModel<bool>
    {       
        private int _timeToRead;
        private bool _permanentReading;
        /// <summary>
        /// Starts true so OK stays disabled until the constructor's check has run.
        /// </summary>
        private bool _nameHasError = true;

        public string Title { get; }
        public ReadPointClass ReadPoint { get; }
        public bool IsEnabled { get; }
        public string AddEditDeleteButtonText { get; }

        public int? TimeToRead
        {
            get => _timeToRead;
            // A null from the binding, such as a cleared field, is stored as 1000.
            set => Set(ref _timeToRead, value ?? 1000, nameof(TimeToRead));
        }

        public bool NameHasError
        {
            get => _nameHasError;
            set { if (Set(ref _nameHasError, value, nameof(NameHasError))) NotifyOfPropertyChange(() => CanOk); }
        }

        public bool PermanentReading
        {
            get => _permanentReading;
            set => Set(ref _permanentReading, value, nameof(PermanentReading));
        }

        public bool ShowPermanentReading { get; }

        public bool CanOk => !_nameHasError;

        public void Ok()
        {
            // TimeToRead reaches the read point only here, on OK: zero when permanent reading is
            // chosen, otherwise the entered time.
            ReadPoint.TimeToRead = _permanentReading ? 0 : _timeToRead;
            TryClose(true);
        }

        public void Cancel() => TryClose();

        public WindowAccessManagerAddEditReadPointViewModel(ReadPointClass readPoint, int schemaVersion, EnumAddEditDelete addEditDelete)
        {
            ReadPoint = readPoint;
            // Permanent reading is offered only for schema version 1 or later.
            ShowPermanentReading = schemaVersion >= 1;

            TimeToRead = readPoint.TimeToRead;
            // A stored time of zero opens the dialog with permanent reading checked.
            PermanentReading = readPoint.TimeToRead == 0;

            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;

            // Runs the check for each public property name so the starting error state matches the
            // read point; only Name is acted on.
            foreach (var propertyInfo in ReadPoint.GetType().GetProperties())
            {
                CheckProperty(propertyInfo.Name);
            }

            Title = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText = Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Listens for edits only while active, so Name is rechecked as the user types, and the
            // handler is removed on deactivate.
            ReadPoint.PropertyChanged += ReadPointPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ReadPoint.PropertyChanged -= ReadPointPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void ReadPointPropertyChanged(object sender, PropertyChangedEventArgs e) => CheckProperty(e.PropertyName);

        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ReadPointClass.Name):
                    // A name is invalid when it is blank or contains a semicolon. In delete mode
                    // the fields are read-only, so Name never blocks OK.
                    NameHasError = IsEnabled && (string.IsNullOrWhiteSpace(ReadPoint.Name) || ReadPoint.Name?.Contains(";") == true);
                    break;                
            } 
        }
    }
}
