/*
 * ListBox with three opt-in behaviors: clearing the selection on a left mouse press, running a
 * command on a left double-click over an item, and keeping the first or last item in view.
 * CanDeselectItem and HandleDoubleClick subscribe shared static handlers when they become true,
 * removing before adding so each handler is attached at most once. ScrollMode is applied when it
 * changes and again on every change to the items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#nullable enable

namespace ClassLibrary
{
    public class ListBoxEx :
        ListBox
    {
        /// <summary>
        /// Which end of the list ApplyScrollMode brings into view. None leaves the scroll position
        /// alone.
        /// </summary>
        public enum
            ScrollModeEnum
        {
            None,
            First,
            Last
        }

        /// <summary>
        /// When true, a left mouse press that reaches the list clears the selection.
        /// </summary>
        public static readonly DependencyProperty CanDeselectItemProperty =
            DependencyProperty.Register("CanDeselectItem",
                                        typeof(bool),
                                        typeof(
                                            ListBoxEx
                                        ),
                                        new
                                            PropertyMetadata(false,
                                                                       CanDeselectItemPropertyChanged
                                                                      ));

        /// <summary>
        /// Command run on a qualifying double-click. It is given null for both CanExecute and
        /// Execute, and nothing runs while it is unset.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty = DependencyProperty.Register("DoubleClickCommand",
                                                   typeof(ICommand),
                                                   typeof(ListBoxEx));

        public static readonly DependencyProperty HandleDoubleClickProperty =
            DependencyProperty.Register("HandleDoubleClick",
                                        typeof(bool),
                                        typeof(
                                            ListBoxEx
                                        ),
                                        new
                                            PropertyMetadata(false,
                                                                       HandleDoubleClickPropertyChanged
                                                                      ));

        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register("ScrollMode",
                                        typeof(ScrollModeEnum),
                                        typeof(
                                            ListBoxEx
                                        ),
                                        new
                                            PropertyMetadata(ScrollModeEnum.None,
                                                                       ScrollModePropertyChanged
                                                                      ));

        public bool CanDeselectItem
        {
            get => (bool)GetValue(CanDeselectItemProperty);
            set => SetValue(CanDeselectItemProperty, value);
        }

        private static void CanDeselectItemPropertyChanged(DependencyObject                   d,
                                                           DependencyPropertyChangedEventArgs e)
        {
            // Acts only on a true value and only on a Selector, which this ListBox is.
            if(d is Selector selector && (bool)e.NewValue)
            {
                selector.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                selector.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }
             
            
        }

        /// <summary>
        /// Static, so the same delegate can be removed and added again. It clears every selected
        /// item of the list box that raised the event.
        /// </summary>
        private static void OnMouseLeftButtonDown(object                 sender,
                                                  MouseButtonEventArgs 
                                                     e)
        {
            (sender as ListBox)?.UnselectAll();
        }

        public ICommand? DoubleClickCommand
        {
            get => (ICommand?)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        public bool HandleDoubleClick
        {
            get => (bool)GetValue(HandleDoubleClickProperty);
            set => SetValue(HandleDoubleClickProperty, value);
        }

        private static void HandleDoubleClickPropertyChanged(DependencyObject       d,
                                                             DependencyPropertyChangedEventArgs e)
        {
            if(d is Selector selector)
            {
                // The pattern match skips null or non-bool values, so only true subscribes.
                if((e.NewValue is bool isEnabled) && (isEnabled == true))
                {
                    selector.MouseDoubleClick -= OnMouseDoubleClick;
                    selector.MouseDoubleClick += OnMouseDoubleClick;
                }
            }
        }

        private static void OnMouseDoubleClick(object?              sender,
                                               MouseButtonEventArgs 
                                                  e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                if(sender is ListBoxEx listBox)
                {
                    if(e.OriginalSource is DependencyObject originalSource)
                    {
                        // Maps the clicked element to the item container that holds it. A
                        // double-click on a scrollbar or on empty space finds no container, and a
                        // container that maps back to no item is also dropped, so only
                        // double-clicks on items reach the command.
                        var dependencyObject = ContainerFromElement(listBox, originalSource);
                        if(dependencyObject != null
                                 && !dependencyObject.Equals(DependencyProperty.UnsetValue)
                                 && listBox.ItemContainerGenerator.ItemFromContainer(dependencyObject)
                                        != null)
                        {
                            // Execute runs only after CanExecute agrees, and both get a null
                            // parameter.
                            var command = listBox.DoubleClickCommand;
                            if(command != null && command.CanExecute(null))
                            {
                                command.Execute(null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changing the mode applies it at once, without waiting for the items to change.
        /// </summary>
        public ScrollModeEnum ScrollMode
        {
            get => (ScrollModeEnum)GetValue(ScrollModeProperty);
            set => SetValue(ScrollModeProperty, value);
        }

        private static void ScrollModePropertyChanged(DependencyObject                   d,
                                                      DependencyPropertyChangedEventArgs
                                                         e)
        {
            (d as ListBoxEx)?.ApplyScrollMode();
        }

        /// <summary>
        /// Reapplies the scroll mode on every add, remove, replace, move or reset of the items,
        /// before the base class handles the change.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized
                                                   .NotifyCollectionChangedEventArgs
                                                      e)
        {
            ApplyScrollMode();

            base.OnItemsChanged(e);
        }

        /// <summary>
        /// First scrolls to Items[0] and Last to the final index, for example index 4 with five
        /// items. An empty list or None does nothing.
        /// </summary>
        private void ApplyScrollMode()
        {
            switch(ScrollMode)
            {
                case ScrollModeEnum.First:
                {
                    if(Items.Count > 0)
                    {
                        ScrollIntoView(Items[0]);                       
                    }
                    break;
                }
                case ScrollModeEnum.Last:
                {
                    if(Items.Count > 0)
                    {
                        ScrollIntoView(Items[Items.Count-1]);
                    }
                    break;
                }
            }
        }
    }
}
