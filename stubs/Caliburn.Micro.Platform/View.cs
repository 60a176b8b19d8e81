// Stand-in for the WPF part of Caliburn.Micro (own code, not the real library): the View.Model attached property.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        /// <summary>On a ContentControl (or ContentPresenter, Decorator): locates the view for the model, binds it and shows it; null clears.</summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);
        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (ReferenceEquals(e.OldValue, e.NewValue)) return;
            UIElement view = null;
            if (e.NewValue != null)
            {
                view = ViewLocator.LocateForModel(e.NewValue, d, null);
                if (!ReferenceEquals(view, e.NewValue)) ViewModelBinder.Bind(e.NewValue, view, null);
            }
            switch (d)
            {
                case ContentControl c: c.Content = view; break;
                case ContentPresenter p: p.Content = view; break;
                case Decorator b: b.Child = view; break;
            }
        }
    }
}
