// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): finds the view for a view model by name.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        /// <summary>Maps <c>X.ViewModels.[Sub.]NameViewModel</c> to <c>X.Views.[Sub.]NameView</c> in the model's assembly; null if there is none.</summary>
        public static Func<Type, DependencyObject, object, Type> LocateTypeForModelType = (modelType, displayLocation, context) =>
        {
            if (modelType == null) return null;
            var name = (modelType.IsGenericType ? modelType.GetGenericTypeDefinition() : modelType).FullName;
            if (name == null) return null;
            var tick = name.IndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            if (!name.EndsWith("ViewModel", StringComparison.Ordinal)) return null;
            name = "." + name.Substring(0, name.Length - "Model".Length);
            var ns = name.LastIndexOf(".ViewModels.", StringComparison.Ordinal);
            if (ns >= 0) name = name.Substring(0, ns) + ".Views." + name.Substring(ns + ".ViewModels.".Length);
            var viewType = modelType.Assembly.GetType(name.Substring(1), false);
            return viewType != null && !viewType.IsAbstract && typeof(UIElement).IsAssignableFrom(viewType) ? viewType : null;
        };

        /// <summary>The model itself if a UIElement; else its earlier, now detached view; else a new located view; else a TextBlock.</summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is UIElement element) return element;
            if (model is IViewAware aware && aware.GetView(context) is UIElement cached && !(cached is Window)
                && LogicalTreeHelper.GetParent(cached) == null && System.Windows.Media.VisualTreeHelper.GetParent(cached) == null)
                return cached;
            var viewType = model == null ? null : LocateTypeForModelType(model.GetType(), displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = "View not found for " + (model == null ? "null" : model.GetType().FullName) };
            // its XAML is loaded by ViewModelBinder.Bind, which every caller runs next
            return (UIElement)Activator.CreateInstance(viewType);
        }
    }
}
