/*
 * Extends DataGrid with three opt-in behaviours, each driven by a dependency property: clearing
 * the selection when a left press bubbles up to the grid unhandled, running a bound command when a
 * left double-click lands on a row backed by a data item, and keeping the first or last item
 * scrolled into view. The deselect and double-click handlers are static and are attached from
 * property-changed callbacks when their flag becomes true. The scroll mode is applied both when
 * the property changes and on every change to Items, before the base handling runs.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ClassLibrary
{
    /// <summary>
    /// A DataGrid with additional features, such as:
    ///     -De-select on empty-space-left-click.
    ///     -Double-click event handling.
    ///     -Auto-scroll mode.
    /// </summary>
    public class DataGridEx : DataGrid
    {
        #region De-select On Empty-Space-Click

        public static readonly DependencyProperty DeselectItemProperty =
            DependencyProperty.Register("DeselectItem", typeof(bool), typeof(DataGridEx),
                new PropertyMetadata(false, DeselectItemPropertyChanged));

        public bool DeselectItem
        {
            get => (bool)GetValue(DeselectItemProperty);
            set => SetValue(DeselectItemProperty, value);
        }

        private static void DeselectItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The pattern match accepts any Selector, but the handler below acts only when the
            // sender is a DataGrid. The subscription happens only when the new value is true.
            if (d is Selector s && e.NewValue is bool flag && flag)
            {
                // Removing before adding keeps a single subscription even if the flag goes true
                // again later. Removing a handler that was never added does nothing.
                s.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                s.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// A static method gives equal delegates on every subscription, so the -= above finds the
        /// earlier one. One handler serves every grid, so it works on the sender instead of an
        /// instance.
        /// </summary>
        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as DataGrid)?.UnselectAll();
        }

        #endregion

        #region Mouse-Double-Click Event Handling

        /// <summary>
        /// There is no change callback; the value is read at the moment of each double-click, so
        /// rebinding it takes effect on the next click.
        /// </summary>
        public ICommand DoubleClickCommand
        {
            get => (ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand", typeof(ICommand), typeof(DataGridEx));

        public object DoubleClickCommandParameter
        {
            get => GetValue(DoubleClickCommandParameterProperty);
            set => SetValue(DoubleClickCommandParameterProperty, value);
        }

        public static readonly DependencyProperty DoubleClickCommandParameterProperty =
            DependencyProperty.Register("DoubleClickCommandParameter", typeof(object), typeof(DataGridEx));

        public bool HandleDoubleClick
        {
            get => (bool)GetValue(HandleDoubleClickProperty);
            set => SetValue(HandleDoubleClickProperty, value);
        }

        /// <summary>
        /// Only gates the subscription; with it left false, DoubleClickCommand is never invoked by
        /// this class.
        /// </summary>
        public static readonly DependencyProperty HandleDoubleClickProperty =
            DependencyProperty.Register("HandleDoubleClick", typeof(bool), typeof(DataGridEx),
                new PropertyMetadata(false, HandleDoubleClickPropertyChanged));

        private static void HandleDoubleClickPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Selector s && e.NewValue is bool flag && flag)
            {
                s.MouseDoubleClick -= OnMouseDoubleClick;
                s.MouseDoubleClick += OnMouseDoubleClick;
            }
        }

        /// <summary>
        /// Double-clicks of the right or middle button fall through without any effect.
        /// </summary>
        private static void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (sender is DataGrid grid && e.OriginalSource is DependencyObject dep)
                {
                    // Walks up from the element actually hit, such as text inside a cell, to the
                    // grid's item container.
                    DependencyObject row = ItemsControl.ContainerFromElement(grid, dep);
                    // All three checks must pass, so a double-click that resolves to no container,
                    // to UnsetValue or to a container with no item never runs the command.
                    if (row != null && !row.Equals(DependencyProperty.UnsetValue) && grid.ItemContainerGenerator.ItemFromContainer(row) != null)
                    {
                        // CanExecute and Execute both receive the bound parameter.
                        if (grid.GetValue(DoubleClickCommandProperty) is ICommand cmd && cmd.CanExecute(grid.GetValue(DoubleClickCommandParameterProperty)))
                        {
                            // The parameter is read again rather than reused, and Execute is
                            // called directly inside the mouse event handler.
                            cmd.Execute(grid.GetValue(DoubleClickCommandParameterProperty));
                        }
                    }
                }
            }
        }

        #endregion

        #region Auto-Scroll to Bottom/Top

        /// <summary>
        /// Enum for DataGridEx.ScrollMode.
        /// </summary>
        public enum ScrollModeEnum
        {
            /// <summary>
            /// Default value; ApplyScrollMode matches no case and does nothing.
            /// </summary>
            None = 0,
            First = 1,
            Last = 2
        }

        public ScrollModeEnum ScrollMode
        {
            get => (ScrollModeEnum)GetValue(ScrollModeProperty);
            set => SetValue(ScrollModeProperty, value);
        }

        /// <summary>
        /// Changing the mode scrolls at once through the callback, without waiting for the items to
        /// change.
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register("ScrollMode", typeof(ScrollModeEnum), typeof(DataGridEx),
                new PropertyMetadata(ScrollModeEnum.None, ScrollModePropertyChanged));

        private static void ScrollModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataGridEx)?.ApplyScrollMode();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Items already reflects the change here, so after an Add in Last mode the new item is
            // the one scrolled to. After a Clear, Count is 0 and nothing scrolls.
            ApplyScrollMode();
            base.OnItemsChanged(e);
        }

        /// <summary>
        /// When ScrollMode is set to any non-None value, scroll to the last or first item in the ItemsSource.
        /// </summary>
        private void ApplyScrollMode()
        {
            // Example: ScrollMode Last with 5 items calls ScrollIntoView(Items[4]). With 0 items,
            // the Count guards skip the call and avoid an index error.
            switch (ScrollMode)
            {
                case ScrollModeEnum.First:
                    if (Items.Count > 0)
                    {
                        ScrollIntoView(Items[0]);
                    }
                    break;
                case ScrollModeEnum.Last:
                    if (Items.Count > 0)
                    {
                        ScrollIntoView(Items[Items.Count - 1]);
                    }
                    break;
            }
        }

        #endregion
    }
}
