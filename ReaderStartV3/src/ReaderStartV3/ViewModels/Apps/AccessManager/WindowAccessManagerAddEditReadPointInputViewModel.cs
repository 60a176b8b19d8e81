/*
 * Dialog state for linking a read point to an input. It offers the passed read points and inputs
 * for selection and keeps two error flags, which start true. CheckProperty recomputes them once in
 * the constructor and again on each PropertyChanged of the link while the dialog is active. Each
 * real flag change raises a notification for CanOk. The dialog keeps a reference to the passed
 * link object, and Ok writes nothing back itself.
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
    internal class WindowAccessManagerAddEditReadPointInputViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public ReadPointInputClass ReadPointInput { get; }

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
                // Set returns true only on a real change. That is when CanOk, which has no backing
                // field of its own, has to be re-read.
                if (Set(ref _readPointHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public IEnumerable<InputClass> Inputs { get; }
        private bool _inputHasError = true;

        public bool InputHasError
        {
            get => _inputHasError;
            set
            {
                if (Set(ref _inputHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public bool IsEnabled { get; }

        public string AddEditDeleteButtonText { get; }

        public WindowAccessManagerAddEditReadPointInputViewModel(
            ReadPointInputClass readPointInput,
            IEnumerable<ReadPointClass> readPoints,
            IEnumerable<InputClass> inputs,
            EnumAddEditDelete addEditDelete)
        {
            ReadPointInput = readPointInput;
            ReadPoints = readPoints;
            Inputs = inputs;
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            // Sets the starting value of both flags; only ReadPoint and Input are acted on by
            // CheckProperty.
            PropertyInfo[] properties = ReadPointInput.GetType().GetProperties();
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
        /// The handler is attached only while the dialog is active and removed on deactivation, so
        /// a closed dialog stops reacting to the shared link object.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            ReadPointInput.PropertyChanged += ReadPointInputPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            ReadPointInput.PropertyChanged -= ReadPointInputPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void ReadPointInputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }

        /// <summary>
        /// A selection is an error when it is null or its Faulty flag is set. For example, an input
        /// that is chosen but Faulty still blocks OK. In Delete mode both flags become false.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ReadPointInput.ReadPoint):
                    ReadPointHasError = (IsEnabled == true
                                         && (ReadPointInput.ReadPoint == null ||
                                             ReadPointInput.ReadPoint.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(ReadPointInput.Input):
                    InputHasError = (IsEnabled == true
                                     && (ReadPointInput.Input == null || ReadPointInput.Input.Faulty == true))
                        ? true
                        : false;
                    break;
            }
        }

        public bool CanOk => _readPointHasError == false && _inputHasError == false;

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
