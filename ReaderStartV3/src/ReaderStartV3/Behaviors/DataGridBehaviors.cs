/*
 * Attached "Deselect" behavior that clears a DataGrid's selection on a single left click. Setting
 * the property to true on a Selector hooks its MouseLeftButtonDown event through the change
 * callback, and setting it to false unhooks it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ReaderStartV3.Behaviors
{
    public static class DataGridBehaviors
    {
        /// <summary>
        /// Defaults to false, so no handler is attached until a value of true is set.
        /// </summary>
        public static readonly DependencyProperty DeselectProperty =
            DependencyProperty.RegisterAttached("Deselect", typeof(bool), typeof(DataGridBehaviors),
                new FrameworkPropertyMetadata(false, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var uiElement = dependencyObject as Selector;

            if (uiElement != null)
            {
                // Removing before adding keeps at most one subscription when true is set more than
                // once.
                uiElement.MouseLeftButtonDown -= OnMouseLeftButtonDown;

                if ((bool)dependencyPropertyChangedEventArgs.NewValue)
                    uiElement.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Any Selector can carry the property, but only a DataGrid sender is cleared; for other
        /// selectors both casts yield null and nothing happens.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click raises a second press with ClickCount 2, so only the first press
            // clears row and cell selection.
            if (e.ClickCount == 1)
            {
                (sender as System.Windows.Controls.DataGrid)?.UnselectAll();
                (sender as System.Windows.Controls.DataGrid)?.UnselectAllCells();
            }
        }

        public static void SetDeselect(UIElement element, bool value)
        {
            element.SetValue(DeselectProperty, value);
        }

        public static bool GetDeselect(UIElement element)
        {
            return (bool)element.GetValue(DeselectProperty);
        }
    }
}
