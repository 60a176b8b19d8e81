/*
 * Adds DialogLeft to a MahApps Metro dialog: a bindable dependency property of type object with a
 * null default, whose wrapper just reads and writes the registered value.
 */
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace ReaderStartV3.Classes
{
    public class IconDialog : BaseMetroDialog
    {
        public object DialogLeft
        {
            get => GetValue(DialogLeftProperty);
            set => SetValue(DialogLeftProperty, value);
        }

        public static readonly DependencyProperty DialogLeftProperty =
            DependencyProperty.Register(nameof(DialogLeft),
                typeof(object),
                typeof(IconDialog),
                new PropertyMetadata(default(object)));
    }
}
