/*
 * Dialog state for adding, editing or deleting an input entry. It holds three error flags, for
 * name, card and input, and each starts true. CheckProperty recomputes them once in the
 * constructor and again on every PropertyChanged of the input while the dialog is active. Each
 * flag setter raises a notification for CanOk only when the flag really changes, and CanOk reads
 * the three backing fields. In Delete mode every check yields false, so OK becomes possible
 * without valid data. The dialog keeps a reference to the passed InputClass, and Ok writes nothing
 * back.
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
    internal class WindowAccessManagerAddEditInputViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public InputClass Input { get; }
        public bool IsEnabled { get; }
        /// <summary>
        /// Starts true so that OK stays unavailable until CheckProperty has cleared the flag.
        /// </summary>
        private bool _nameHasError = true;

        public bool NameHasError
        {
            get => _nameHasError;
            set
            {
                // Set returns true only on a real change. CanOk has no backing field of its own,
                // so this notification is the only way bindings learn that its value may have
                // moved.
                if (Set(ref _nameHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public IEnumerable<GPIOCardClass> GPIOCards { get; }
        private bool _gpioCardHasError = true;

        public bool GPIOCardHasError
        {
            get => _gpioCardHasError;
            set
            {
                if (Set(ref _gpioCardHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        private bool _gpioInputHasError = true;

        public bool GPIOInputHasError
        {
            get => _gpioInputHasError;
            set
            {
                if (Set(ref _gpioInputHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public string AddEditDeleteButtonText { get; }

        public WindowAccessManagerAddEditInputViewModel(
            InputClass input,
            IEnumerable<GPIOCardClass> gpioCards,
            EnumAddEditDelete addEditDelete)
        {
            Input = input;
            GPIOCards = gpioCards;
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            // Runs CheckProperty for every public property of the input type. Only Name, Card and
            // Input are acted on, so this sets the starting value of each of the three flags.
            PropertyInfo[] properties = Input.GetType().GetProperties();
            foreach (PropertyInfo property in properties)
            {
                CheckProperty(property.Name);
            }

            // Title and button text come from the same resource entry named after the mode, such
            // as "Edit". If no entry exists, the plain enum name is used instead.
            Title = Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ??
                    addEditDelete.ToString();
            AddEditDeleteButtonText = Properties.Resources.ResourceManager.GetString(addEditDelete.ToString()) ??
                                      addEditDelete.ToString();
        }

        /// <summary>
        /// The handler is attached only while the dialog is active and removed on deactivation, so
        /// a closed dialog no longer reacts to changes of the shared input object.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Input.PropertyChanged += InputPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            Input.PropertyChanged -= InputPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void InputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }

        /// <summary>
        /// A name is an error when it is empty, whitespace or contains ';'. For example, "Door;1"
        /// is an error and "Door 1" is not. In Delete mode every check returns false, whatever the
        /// data.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Input.Name):
                    NameHasError = (IsEnabled == true
                                   && (string.IsNullOrWhiteSpace(Input.Name) == true
                                       || (Input.Name?.Contains(";") ?? false) == true))
                        ? true
                        : false;
                    break;

                case nameof(Input.Card):
                    // The card is an error when none is chosen or the chosen card is marked
                    // Faulty. The input check below follows the same rule.
                    GPIOCardHasError = (IsEnabled == true && (Input.Card == null || Input.Card.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(Input.Input):
                    GPIOInputHasError = (IsEnabled == true && (Input.Input == null || Input.Input.Faulty == true))
                        ? true
                        : false;
                    break;
            }
        }

        public bool CanOk => _nameHasError == false && _gpioCardHasError == false && _gpioInputHasError == false;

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
