// Stand-in for the MahApps.Metro UI library (own code, not the real library): the base of in-window dialogs.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Base of a dialog shown inside a MetroWindow. Its default template (Themes/Generic.xaml)
    /// shows the Title above the content on a band across the window.
    /// </summary>
    public abstract class BaseMetroDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(BaseMetroDialog), new PropertyMetadata(null));

        static BaseMetroDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BaseMetroDialog), new FrameworkPropertyMetadata(typeof(BaseMetroDialog)));
        }

        protected BaseMetroDialog()
        {
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>The layer that hosts the dialog while it is shown; null when hidden.</summary>
        internal Grid Layer { get; set; }

        /// <summary>What had the keyboard focus before the dialog was shown.</summary>
        internal IInputElement PreviousFocus { get; set; }
    }
}
