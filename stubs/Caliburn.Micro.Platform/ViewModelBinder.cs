// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): binds a view to its view model.
using System;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        /// <summary>Loads the view's XAML if no constructor did (a view without code-behind), sets its DataContext to the
        /// model and attaches the view to an <see cref="IViewAware"/> model.</summary>
        public static Action<object, DependencyObject, object> Bind = (viewModel, view, context) =>
        {
            // a second call of the generated InitializeComponent does nothing
            view?.GetType().GetMethod("InitializeComponent", BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)?.Invoke(view, null);
            if (view is FrameworkElement element) element.DataContext = viewModel;
            else if (view is FrameworkContentElement contentElement) contentElement.DataContext = viewModel;
            if (viewModel is IViewAware aware && view != null) aware.AttachView(view, context);
        };
    }
}
