/*
 * Builds the content of a themed message box: a main text (Master), an optional detail text, a
 * Material icon, a title, a system sound and the buttons to show. Each constructor fills Master
 * and Detail. It then either maps a MessageBoxImage through Initialize, which sets icon, title and
 * sound together, or takes an icon kind directly. InitializeButtons appends the buttons for the
 * chosen MessageBoxButton. The sound plays when the dialog activates, and clicking a button closes
 * the dialog with that button's MessageBoxResult.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.IconPacks;
using ReaderStartV3.Caliburn;
using ReaderStartV3.Properties;

namespace ReaderStartV3.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a fresh instance for each import, so the Buttons list never
    /// carries buttons over from an earlier dialog.
    /// </summary>
    [Export(typeof(WindowMessageBoxViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowMessageBoxViewModel : DialogViewModel<MessageBoxResult>
    {
        /// <summary>
        /// Stays null unless Initialize matched a case; OnActivateAsync then plays nothing.
        /// </summary>
        private SystemSound _sound;
        public string Title { get; private set; }
        public string Master { get; }
        public string Detail { get; }
        public PackIconMaterialKind Image { get; private set; }
        /// <summary>
        /// Filled once by InitializeButtons; an unmatched MessageBoxButton value leaves it empty.
        /// </summary>
        public List<ButtonClass> Buttons { get; } = new List<ButtonClass>();

        /// <summary>
        /// A null master falls back, in the two-argument constructor, to the localized error text.
        /// </summary>
        public WindowMessageBoxViewModel(System.Exception exception)
          : this(null, exception)
        {
        }

        public WindowMessageBoxViewModel(string master, System.Exception exception)
        {
            Master = master ?? Resources.Error;
            // The exception is dereferenced here, so this constructor needs a non-null exception.
            Detail = exception.Message;
            Initialize(MessageBoxImage.Hand);
            InitializeButtons(MessageBoxButton.OK);
        }

        public WindowMessageBoxViewModel(string master)
          : this(master, null, MessageBoxImage.Asterisk, MessageBoxButton.OK)
        {
        }

        public WindowMessageBoxViewModel(string master, string detail)
          : this(master, detail, MessageBoxImage.Asterisk, MessageBoxButton.OK)
        {
        }

        public WindowMessageBoxViewModel(
          string master,
          string detail = null,
          MessageBoxImage messageBoxImage = MessageBoxImage.Asterisk,
          MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            Master = master;
            Detail = detail;
            Initialize(messageBoxImage);
            InitializeButtons(messageBoxButton);
        }

        /// <summary>
        /// Unlike the MessageBoxImage overload, this one skips Initialize, so Title and _sound stay
        /// null and no sound plays on activation.
        /// </summary>
        public WindowMessageBoxViewModel(
          string master,
          string detail = null,
          PackIconMaterialKind kind = PackIconMaterialKind.None,
          MessageBoxButton messageBoxButton = MessageBoxButton.OK)
        {
            Master = master;
            Detail = detail;
            Image = kind;
            InitializeButtons(messageBoxButton);
        }

        private void Initialize(MessageBoxImage boxImage)
        {
            // MessageBoxImage.Error, Stop, Warning and Information share values with Hand, Hand,
            // Exclamation and Asterisk, so they land in these cases. None matches no case and
            // leaves icon, title and sound at their defaults.
            switch (boxImage)
            {
                case MessageBoxImage.Asterisk:
                    Image = PackIconMaterialKind.Information;
                    Title = Resources.Info;
                    _sound = SystemSounds.Asterisk;
                    break;
                case MessageBoxImage.Hand:
                    Image = PackIconMaterialKind.CloseOctagon;
                    Title = Resources.Error;
                    _sound = SystemSounds.Exclamation;
                    break;
                case MessageBoxImage.Exclamation:
                    Image = PackIconMaterialKind.Alert;
                    Title = Resources.Warning;
                    _sound = SystemSounds.Hand;
                    break;
                case MessageBoxImage.Question:
                    Image = PackIconMaterialKind.HelpCircle;
                    Title = Resources.Question;
                    _sound = SystemSounds.Question;
                    break;
            }
        }

        private void InitializeButtons(MessageBoxButton boxButton)
        {
            // In every set the first button is the default (Enter) and the last is the cancel
            // (Esc) button; for OK the single button is both.
            switch (boxButton)
            {
                case MessageBoxButton.OK:
                    Buttons.Add(new ButtonClass(Resources.OK, true, true, MessageBoxResult.OK));
                    break;
                case MessageBoxButton.OKCancel:
                    Buttons.Add(new ButtonClass(Resources.OK, true, false, MessageBoxResult.OK));
                    Buttons.Add(new ButtonClass(Resources.Cancel, false, true, MessageBoxResult.Cancel));
                    break;
                case MessageBoxButton.YesNoCancel:
                    Buttons.Add(new ButtonClass(Resources.Yes, true, false, MessageBoxResult.Yes));
                    Buttons.Add(new ButtonClass(Resources.No, false, false, MessageBoxResult.No));
                    Buttons.Add(new ButtonClass(Resources.Cancel, false, true, MessageBoxResult.Cancel));
                    break;
                case MessageBoxButton.YesNo:
                    Buttons.Add(new ButtonClass(Resources.Yes, true, false, MessageBoxResult.Yes));
                    Buttons.Add(new ButtonClass(Resources.No, false, true, MessageBoxResult.No));
                    break;
            }
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Null-conditional because _sound may never have been assigned.
            _sound?.Play();
            return Task.CompletedTask;
        }

        public void CloseMessageBoxViewModel(ButtonClass button)
        {
            // Each button carries its own result, so this one method serves every button.
            TryClose(button.MessageBoxResult);
        }

        /// <summary>
        /// Immutable description of one dialog button: its label, its default and cancel flags, and
        /// the result it returns.
        /// </summary>
        internal class ButtonClass
        {
            public ButtonClass(string content, bool isDefault, bool isCancel, MessageBoxResult messageBoxResult)
            {
                Content = content;
                IsDefault = isDefault;
                IsCancel = isCancel;
                MessageBoxResult = messageBoxResult;
            }

            public string Content { get; }

            public bool IsDefault { get; }

            public bool IsCancel { get; }

            public MessageBoxResult MessageBoxResult { get; }
        }
    }
}
