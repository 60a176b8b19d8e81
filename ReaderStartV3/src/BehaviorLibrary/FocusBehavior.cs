/*
 * Attached property that gives keyboard focus to an element when its value changes to true. The
 * change callback calls Focus only on a UIElement and only for a true value. Setting false does
 * nothing, and the callback runs only on a change, so the value must go back to false before a
 * second true can refocus.
 */
using System.Windows;

namespace BehaviorLibrary
{
    public static class FocusBehavior
    {
        /// <summary>
        /// The default is false, so the first true that is set raises the callback and focuses the
        /// element.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusBehavior),
                                                new
                                                    UIPropertyMetadata(
                                                     false,
                                                     OnIsFocusedPropertyChanged
                                                    ));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject                   dependencyObject,
                                                       DependencyPropertyChangedEventArgs e)
        {
            if(dependencyObject is UIElement uiElement && (bool)e.NewValue)
            {
                uiElement.Focus();
            }
        }
    }
}
