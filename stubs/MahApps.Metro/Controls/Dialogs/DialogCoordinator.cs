// Stand-in for the MahApps.Metro UI library (own code, not the real library): dialogs for a view model.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Shows dialogs for a view model in the window that shows it.</summary>
    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
                                                   MessageDialogStyle style = MessageDialogStyle.Affirmative,
                                                   MetroDialogSettings settings = null);

        Task<LoginDialogData> ShowLoginAsync(object context, string title, string message, LoginDialogSettings settings = null);
    }

    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
                                                          MessageDialogStyle style = MessageDialogStyle.Affirmative,
                                                          MetroDialogSettings settings = null)
        {
            return OnUIThread(() => FindWindow(context).ShowMessageAsync(title, message, style, settings));
        }

        public Task<LoginDialogData> ShowLoginAsync(object context, string title, string message, LoginDialogSettings settings = null)
        {
            return OnUIThread(() => FindWindow(context).ShowLoginAsync(title, message, settings));
        }

        /// <summary>Runs the call on the application's UI thread; callers may be on any thread.</summary>
        private static Task<T> OnUIThread<T>(Func<Task<T>> call)
        {
            var dispatcher = Application.Current?.Dispatcher
                             ?? throw new InvalidOperationException("No WPF application is running.");
            return dispatcher.CheckAccess() ? call() : dispatcher.InvokeAsync(call).Task.Unwrap();
        }

        /// <summary>
        /// The MetroWindow whose DataContext is the context, else the one that shows an element
        /// bound to it, else the main window, else the first open MetroWindow.
        /// </summary>
        private static MetroWindow FindWindow(object context)
        {
            if (context is MetroWindow window)
                return window;
            var windows = Application.Current.Windows.OfType<MetroWindow>().ToList();
            return (context == null ? null : windows.FirstOrDefault(w => ReferenceEquals(w.DataContext, context))
                                             ?? windows.FirstOrDefault(w => ShowsContext(w, context)))
                   ?? Application.Current.MainWindow as MetroWindow
                   ?? windows.FirstOrDefault()
                   ?? throw new InvalidOperationException("No MetroWindow is open to show the dialog in.");
        }

        private static bool ShowsContext(DependencyObject element, object context)
        {
            if (element is FrameworkElement fe && ReferenceEquals(fe.DataContext, context))
                return true;
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
                if (ShowsContext(VisualTreeHelper.GetChild(element, i), context))
                    return true;
            return false;
        }
    }
}
