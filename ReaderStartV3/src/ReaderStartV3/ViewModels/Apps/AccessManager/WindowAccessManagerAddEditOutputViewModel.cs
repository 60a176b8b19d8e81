/*
 * Dialog state for adding, editing or deleting an output entry. Name, card and output are checked
 * the same way as in the input dialog: three flags start true, CheckProperty recomputes them, and
 * a CanOk notification is raised on each real change. Duration and colour are copied into the
 * dialog's own fields in the constructor and written back only in Ok, so Cancel leaves
 * Output.Duration and Output.Color as they were. The colour is kept on the output as a packed
 * 0xRRGGBB value, with 0 meaning no colour.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Classes.Apps.AccessManager;
using ReaderStartV3.Enums;
using ReaderStartV3.Globals;

namespace ReaderStartV3.ViewModels.Apps.AccessManager
{
    internal class WindowAccessManagerAddEditOutputViewModel : DialogViewModel<bool>
    {
        public string Title { get; }
        public IGlobalReader GlobalReader { get; }
        public OutputClass Output { get; }
        public IEnumerable<GPIOCardClass> GPIOCards { get; }
        public bool IsEnabled { get; }
        private ushort _duration;
        /// <summary>
        /// Nullable for binding: clearing the field stores 0, and the getter never returns null.
        /// </summary>
        public ushort? Duration { get => _duration; set => Set(ref _duration, value ?? default); }
        private Color _color;
        /// <summary>
        /// Decides in Ok whether the chosen colour is stored or replaced by 0.
        /// </summary>
        private bool _setColor;

        public Color Color
        {
            get => _color;
            set => Set(ref _color, value);
        }

        public bool SetColor
        {
            get => _setColor;
            set => Set(ref _setColor, value);
        }

        private bool _nameHasError = true;

        public bool NameHasError
        {
            get => _nameHasError;
            set
            {
                if (Set(ref _nameHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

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

        private bool _gpioOutputHasError = true;

        public bool GPIOOutputHasError
        {
            get => _gpioOutputHasError;
            set
            {
                if (Set(ref _gpioOutputHasError, value) == true)
                {
                    NotifyOfPropertyChange(nameof(CanOk));
                }
            }
        }

        public string AddEditDeleteButtonText { get; }


        public WindowAccessManagerAddEditOutputViewModel(
            OutputClass output,
            IEnumerable<GPIOCardClass> gpioCards,
            EnumAddEditDelete addEditDelete,
            IGlobalReader globalReader)
        {
            GlobalReader = globalReader;
            Output = output;
            GPIOCards = gpioCards;
            Duration = output.Duration;
            // Unpacks the stored value; each byte cast keeps the low 8 bits of its shift. For
            // example, 0x00FF8000 gives R = 0xFF, G = 0x80, B = 0x00, and any bits above the
            // lowest 24 are dropped.
            Color = Color.FromRgb((byte)(output.Color >> 16), (byte)(output.Color >> 8), (byte)output.Color);
            // SetColor is checked only when a colour other than 0 is stored. A stored 0 opens as
            // black with SetColor unchecked.
            SetColor = output.Color == 0 ? false : true;
            IsEnabled = addEditDelete != EnumAddEditDelete.Delete;
            // Sets the starting value of the name, card and output flags from the output's public
            // properties.
            PropertyInfo[] properties = Output.GetType().GetProperties();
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
        /// Duration and colour take no part in validation, so any value of them allows OK.
        /// </summary>
        public bool CanOk =>
            _nameHasError == false && _gpioCardHasError == false &&
            _gpioOutputHasError == false;

        public void Ok()
        {
            // Copies the edited duration to the output; a cleared field arrives here as 0.
            Output.Duration = _duration;
            // Packs the colour back as 0xRRGGBB. For example, R = 255, G = 128, B = 0 gives
            // 0xFF8000 = 16744448. With SetColor unchecked, 0 is stored, which is the same value
            // that black with SetColor checked produces.
            Output.Color = _setColor == false
                ? default
                : (uint)((_color.R << 16) |
                         (_color.G << 8) |
                         (_color.B));
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }


        /// <summary>
        /// The handler is attached only while the dialog is active and removed on deactivation.
        /// </summary>
        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            Output.PropertyChanged += OutputPropertyChanged;
            return base.OnActivateAsync(cancellationToken);
        }

        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            Output.PropertyChanged -= OutputPropertyChanged;
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        private void OutputPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CheckProperty(e.PropertyName);
        }


        /// <summary>
        /// A name is an error when it is empty, whitespace or contains ';'. A card or output is an
        /// error when it is missing or Faulty. In Delete mode none of these is an error.
        /// </summary>
        private void CheckProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(Output.Name):
                    NameHasError = (IsEnabled == true
                                    && (string.IsNullOrWhiteSpace(Output.Name) == true
                                        || (Output.Name?.Contains(";") ?? false) == true))
                        ? true
                        : false;
                    break;

                case nameof(Output.Card):
                    GPIOCardHasError = (IsEnabled == true && (Output.Card == null || Output.Card.Faulty == true))
                        ? true
                        : false;
                    break;

                case nameof(Output.Output):
                    GPIOOutputHasError = (IsEnabled == true && (Output.Output == null || Output.Output.Faulty == true))
                        ? true
                        : false;
                    break;
            }
        }
    }
}
