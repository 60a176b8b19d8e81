// Stand-in for the MahApps.Metro UI library (own code, not the real library): showing dialogs in a MetroWindow.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        /// <summary>
        /// Shows the dialog over the window's content, on a dimmed layer of its own, and moves the
        /// keyboard focus into it. Completes once the dialog is in the window; call on the UI thread.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            if (dialog == null) throw new ArgumentNullException(nameof(dialog));
            if (dialog.Layer != null) throw new InvalidOperationException("The dialog is already shown.");

            // The settings argument is never read here, so the layer appears at once with no
            // animation; in MahApps the settings also choose the dialog's colour scheme and
            // whether its showing is animated.
            window.Dispatcher.VerifyAccess();
            dialog.PreviousFocus = Keyboard.FocusedElement;
            var layer = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
            KeyboardNavigation.SetTabNavigation(layer, KeyboardNavigationMode.Cycle);
            layer.Children.Add(dialog);
            dialog.Layer = layer;
            window.DialogContainer.Children.Add(layer);
            dialog.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (!dialog.IsKeyboardFocusWithin)
                    dialog.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }));
            return Task.CompletedTask;
        }

        /// <summary>Takes the dialog out of the window and gives the focus back to where it was.</summary>
        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (window == null) throw new ArgumentNullException(nameof(window));
            if (dialog == null) throw new ArgumentNullException(nameof(dialog));

            // The settings argument is ignored here as well, so the layer is removed at once;
            // MahApps plays a hide animation when the settings ask for one.
            window.Dispatcher.VerifyAccess();
            var layer = dialog.Layer;
            if (layer == null || !window.DialogContainer.Children.Contains(layer))
                throw new InvalidOperationException("The dialog is not shown in this window.");

            window.DialogContainer.Children.Remove(layer);
            layer.Children.Remove(dialog);
            dialog.Layer = null;
            if (dialog.PreviousFocus is UIElement previous && previous.IsVisible)
                previous.Focus();
            dialog.PreviousFocus = null;
            return Task.CompletedTask;
        }

        /// <summary>Shows a message with OK (and Cancel) and returns the user's choice.</summary>
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
                                                                      MessageDialogStyle style = MessageDialogStyle.Affirmative,
                                                                      MetroDialogSettings settings = null)
        {
            settings ??= new MetroDialogSettings();
            var dialog = new SimpleDialog(title, message, style == MessageDialogStyle.AffirmativeAndNegative, settings);
            await window.ShowMetroDialogAsync(dialog, settings);
            var result = await dialog.Result;
            await window.HideMetroDialogAsync(dialog, settings);
            return result;
        }

        /// <summary>Asks for a user name and a password; returns null when the user cancels.</summary>
        public static async Task<LoginDialogData> ShowLoginAsync(this MetroWindow window, string title, string message,
                                                                 LoginDialogSettings settings = null)
        {
            settings ??= new LoginDialogSettings();
            var dialog = new SimpleDialog(title, message, true, settings);

            var userName = new TextBox { Margin = new Thickness(0, 0, 0, 8) };
            if (!settings.ShouldHideUsername)
                dialog.Body.Children.Add(userName);

            var passwordBox = new PasswordBox();
            var plainBox = new TextBox { Visibility = Visibility.Collapsed };
            var watermark = new TextBlock
            {
                Text = settings.PasswordWatermark, IsHitTestVisible = false, Opacity = 0.5,
                Margin = new Thickness(4, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center
            };
            passwordBox.PasswordChanged += (_, _) =>
                watermark.Visibility = passwordBox.Password.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            var passwordRow = new DockPanel();
            if (settings.EnablePasswordPreview)
            {
                // Segoe MDL2 Assets' RevealPassword glyph; checked shows the password as text.
                var reveal = new ToggleButton { Content = "\uE7B3", FontFamily = new FontFamily("Segoe MDL2 Assets"), Padding = new Thickness(6, 0, 6, 0), Focusable = false };
                reveal.Checked += (_, _) =>
                {
                    plainBox.Text = passwordBox.Password;
                    passwordBox.Visibility = watermark.Visibility = Visibility.Collapsed;
                    plainBox.Visibility = Visibility.Visible;
                };
                reveal.Unchecked += (_, _) =>
                {
                    passwordBox.Password = plainBox.Text;
                    plainBox.Visibility = Visibility.Collapsed;
                    passwordBox.Visibility = Visibility.Visible;
                };
                DockPanel.SetDock(reveal, Dock.Right);
                passwordRow.Children.Add(reveal);
            }
            passwordRow.Children.Add(new Grid { Children = { passwordBox, plainBox, watermark } });
            dialog.Body.Children.Add(passwordRow);

            await window.ShowMetroDialogAsync(dialog, settings);
            var result = await dialog.Result;
            await window.HideMetroDialogAsync(dialog, settings);

            if (result != MessageDialogResult.Affirmative)
                return null;
            return new LoginDialogData
            {
                Username = userName.Text,
                Password = plainBox.Visibility == Visibility.Visible ? plainBox.Text : passwordBox.Password
            };
        }

        /// <summary>
        /// The message and login dialog: title, message, a body for inputs, OK and Cancel buttons.
        /// Enter chooses OK; Escape chooses Cancel, or closes a message as Canceled.
        /// </summary>
        private sealed class SimpleDialog : BaseMetroDialog
        {
            private readonly TaskCompletionSource<MessageDialogResult> _result = new TaskCompletionSource<MessageDialogResult>();

            public SimpleDialog(string title, string message, bool withNegative, MetroDialogSettings settings)
            {
                Title = title;
                Body = new StackPanel();
                if (!string.IsNullOrEmpty(message))
                    Body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });

                var buttons = new StackPanel
                {
                    Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 15, 0, 0)
                };
                buttons.Children.Add(MakeButton(settings.AffirmativeButtonText, MessageDialogResult.Affirmative));
                if (withNegative)
                    buttons.Children.Add(MakeButton(settings.NegativeButtonText, MessageDialogResult.Negative));
                // The body comes first, so the first Tab stop is an input and not a button.
                DockPanel.SetDock(Body, Dock.Top);
                Content = new DockPanel { Children = { Body, buttons } };

                PreviewKeyDown += (_, e) =>
                {
                    if (e.Key == Key.Escape)
                        _result.TrySetResult(withNegative ? MessageDialogResult.Negative : MessageDialogResult.Canceled);
                    else if (e.Key == Key.Enter)
                        _result.TrySetResult(e.OriginalSource is Button { Tag: MessageDialogResult chosen } ? chosen : MessageDialogResult.Affirmative);
                    else
                        return;
                    e.Handled = true;
                };
            }

            public StackPanel Body { get; }

            public Task<MessageDialogResult> Result => _result.Task;

            private Button MakeButton(string text, MessageDialogResult result)
            {
                var button = new Button { Content = text, Tag = result, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0), Padding = new Thickness(10, 3, 10, 3) };
                button.Click += (_, _) => _result.TrySetResult(result);
                return button;
            }
        }
    }
}
