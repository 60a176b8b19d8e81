/*
 * Dialog state for linking a read point to an antenna port. Two error flags, for read point and
 * antenna, start true; CheckProperty recomputes them in the constructor and on each
 * PropertyChanged while the dialog is active, and a CanOk notification is raised on each real
 * change. The antenna property value is copied into the dialog's own field and written back only
 * in Ok, so Cancel leaves it unchanged. That field is offered for display only from schema version
 * 1 on.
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
    internal class WindowAccessManagerAddEditReadPointAntennaViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public ReadPointAntennaClass ReadPointAntenna { get; }

        public IEnumerable<ReadPointClass> ReadPoints { get; }

        /// <summary>
        /// Starts true so that OK stays unavailable until CheckProperty has run.
        /// </summary>
        private bool _readPointHasError = true;

        public bool ReadPointHasError
        {
            get => _readPointHasError;
            set
            {
                if (Set(ref _readPointHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        private bool _antennaHasError = true;

        public bool AntennaHasError
        {
            get => _antennaHasError;
            set
            {
                if (Set(ref _antennaHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        private int _antennaProperty;

        /// <summary>
        /// Nullable for binding: a cleared field is stored as 0, and the getter never returns null.
        /// </summary>
        public int? AntennaProperty
        {
            get => _antennaProperty;
            set => Set(ref _antennaProperty, value ?? default(int));
        }

        public bool ShowAntennaProperty { get; }
        public bool IsEnabled { get; }

        public string AddEditDeleteButtonText { get; }


        public WindowAccessManagerAddEditReadPointAntennaViewModel(
            ReadPointAntennaClass readPointAntenna,
            IEnumerable<ReadPointClass> readPoints,
            int schemaVersion,
            EnumAddEditDelete addEditDelete
            )
        {
            ReadPointAntenna = readPointAntenna;
            ReadPoints = readPoints;
            
            AntennaProperty = readPointAntenna.AntennaProperty;
            // With schema version 0 the field is hidden, but its value is still copied here and
            // written back in Ok.
            ShowAntennaProperty = schemaVersion >= 1;
            
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;

            // Sets the starting value of both flags; only ReadPoint and AntennaPort are acted on
            // by CheckProperty.
            PropertyInfo[] properties = ReadPointAntenna.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                CheckProperty(property.Name);
            }

            // Title and button text come from the resource entry named after the mode, falling
            // back to the enum name.
            Title = Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
            AddEditDeleteButtonText =
                Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ?? addEditDelete.ToString();
        }


        /// <summary>
        /// The handler is attached only while the dialog is active and removed on deactivation.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            ReadPointAntenna.PropertyChanged += ReadPointAntennaPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ReadPointAntenna.PropertyChanged -= ReadPointAntennaPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void ReadPointAntennaPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }

        /// <summary>
        /// An entry is an error when it is missing or marked Faulty. In Delete mode neither entry
        /// is an error, so OK is always possible there.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ReadPointAntenna.ReadPoint):
                    ReadPointHasError = (IsEnabled == true
                                         && (ReadPointAntenna.ReadPoint == null ||
                                             ReadPointAntenna.ReadPoint.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(ReadPointAntenna.AntennaPort):
                    AntennaHasError = (IsEnabled == true
                                       && (ReadPointAntenna.AntennaPort == null ||
                                           ReadPointAntenna.AntennaPort.Faulty == true))
                        ? true
                        : false;
                    break;
            }
        }

        public bool CanOk => _readPointHasError == false && _antennaHasError == false;

        /// <summary>
        /// Writes the possibly edited antenna property, with a cleared field giving 0, before
        /// handing true to TryClose.
        /// </summary>
        public void Ok()
        {
            ReadPointAntenna.AntennaProperty = _antennaProperty;
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
