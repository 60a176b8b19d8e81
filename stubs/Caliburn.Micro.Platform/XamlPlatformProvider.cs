// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): a Dispatcher-based IPlatformProvider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    /// <summary>Runs work on Application.Current's Dispatcher (inline when there is none or already on it).
    /// Set at start: <c>PlatformProvider.Current = new XamlPlatformProvider();</c></summary>
    public class XamlPlatformProvider : IPlatformProvider
    {
        static readonly bool designMode = (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;

        static Dispatcher OtherThreadDispatcher
        {
            get
            {
                // Reads Application.Current's Dispatcher on each call, whereas Caliburn.Micro
                // keeps the Dispatcher that was current at construction.
                var d = Application.Current?.Dispatcher;
                return d == null || d.HasShutdownFinished || d.CheckAccess() ? null : d;
            }
        }

        public bool InDesignMode => designMode;
        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) { var d = OtherThreadDispatcher; if (d == null) action(); else d.BeginInvoke(action); }
        public void OnUIThread(Action action) { var d = OtherThreadDispatcher; if (d == null) action(); else d.Invoke(action); }
        public Task OnUIThreadAsync(Func<Task> action) { var d = OtherThreadDispatcher; return d == null ? action() : d.InvokeAsync(action).Task.Unwrap(); }

        /// <summary>
        /// Returns the view unchanged, whereas Caliburn.Micro unwraps a view marked as generated.
        /// </summary>
        public object GetFirstNonGeneratedView(object view) => view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement fe)) return;
            if (fe.IsLoaded) { handler(fe); return; }
            RoutedEventHandler h = null;
            h = (s, e) => { fe.Loaded -= h; handler(fe); };
            fe.Loaded += h;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement fe)) return;
            EventHandler h = null;
            h = (s, e) => { fe.LayoutUpdated -= h; handler(fe); };
            fe.LayoutUpdated += h;
        }

        // Closes the Window that is a view (or hosts one whose DataContext is the model); a modal one through DialogResult.
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            // Only Windows are closed here. Caliburn.Micro first lets a conductor parent close an
            // IChild model, and otherwise also closes views that have a Close method or an IsOpen
            // property.
            foreach (var view in views ?? Array.Empty<object>())
            {
                var window = view as Window;
                if (window == null && view is DependencyObject d && Window.GetWindow(d) is Window host && ReferenceEquals(host.DataContext, viewModel))
                    window = host;
                if (window != null)
                    return ct => OnUIThreadAsync(() =>
                    {
                        try { if (dialogResult.HasValue) { window.DialogResult = dialogResult; return Task.CompletedTask; } }
                        catch (InvalidOperationException) { } // not modal
                        window.Close();
                        return Task.CompletedTask;
                    });
            }
            return ct => Task.CompletedTask;
        }
    }
}
