/*
 * ListView that links GridViewColumnEx columns to itself and adds deselect-on-click and
 * double-click command behaviors. Overriding the View metadata lets it set ParentListView on each
 * GridViewColumnEx of a newly assigned GridView. That subscribes those columns to this list's size
 * changes and runs a width pass. Only the columns present when the view is assigned are linked.
 * The double-click command receives DoubleClickCommandParameter for both CanExecute and Execute.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ClassLibrary
{
    public class ListViewEx : ListView
    {
        /// <summary>
        /// Adds the View change callback for this type only; other ListViews are not affected.
        /// </summary>
        static ListViewEx()
        {
            ViewProperty.OverrideMetadata(typeof(ListViewEx),
                                          new PropertyMetadata(OnViewPropertyChanged));
        }

        private static void OnViewPropertyChanged(DependencyObject       dependencyObject,
                                                  DependencyPropertyChangedEventArgs
                                                     dependencyPropertyChangedEventArgs)
        {
            if(dependencyObject is ListViewEx listView)
            {
                // A view that is null or not a GridView links nothing.
                if(dependencyPropertyChangedEventArgs.NewValue is GridView gridView)
                {
                    foreach(var column in gridView.Columns.Where(column => column
                                                                               is GridViewColumnEx)
                                                  .Cast<GridViewColumnEx>())
                    {
                        // Setting this moves the column's SizeChanged subscription to this list
                        // and lays the columns out at once.
                        column.ParentListView = listView;
                    }
                }
            }
        }

        /// <summary>
        /// When true, a left mouse press that reaches the list clears its selection.
        /// </summary>
        public static readonly DependencyProperty DeselectItemProperty =
            DependencyProperty.Register("DeselectItem",
                                        typeof(bool),
                                        typeof(
                                            ListViewEx
                                        ),
                                        new
                                            PropertyMetadata(false,
                                                                       DeselectItemPropertyChanged
                                                                      ));

        public bool DeselectItem
        {
            get => (bool)GetValue(DeselectItemProperty);
            set => SetValue(DeselectItemProperty, value);
        }

        private static void DeselectItemPropertyChanged(DependencyObject                   d,
                                                        DependencyPropertyChangedEventArgs e)
        {
            // Acts only on true. Removing first keeps a single subscription when the handler is
            // added again.
            if(d is Selector selector && (bool)e.NewValue)
            {
                selector.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                selector.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }

     
            
        }

        /// <summary>
        /// Clears all selected items of the sending list.
        /// </summary>
        private static void OnMouseLeftButtonDown(object                 sender,
                                                  MouseButtonEventArgs 
                                                     e)
        {
            (sender as ListView)?.UnselectAll();
        }

        /// <summary>
        /// Command run on a left double-click over an item. Nothing runs while it is null.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.Register("DoubleClickCommand",
                                        typeof(ICommand),
                                        typeof(ListViewEx));

        public ICommand DoubleClickCommand
        {
            get => (ICommand)GetValue(DoubleClickCommandProperty);
            set => SetValue(DoubleClickCommandProperty, value);
        }

        /// <summary>
        /// Object passed to both CanExecute and Execute. It is null unless set.
        /// </summary>
        public static readonly DependencyProperty DoubleClickCommandParameterProperty =
            DependencyProperty.Register("DoubleClickCommandParameter",
                                        typeof(object),
                                        typeof(
                                            ListViewEx
                                        ));

        public object DoubleClickCommandParameter
        {
            get => GetValue(DoubleClickCommandParameterProperty);
            set => SetValue(DoubleClickCommandParameterProperty, value);
        }

        public static readonly DependencyProperty HandleDoubleClickProperty =
            DependencyProperty.Register("HandleDoubleClick",
                                        typeof(bool),
                                        typeof(
                                            ListViewEx
                                        ),
                                        new
                                            PropertyMetadata(false,
                                                                       HandleDoubleClickPropertyChanged
                                                                      ));

        public bool HandleDoubleClick
        {
            get => (bool)GetValue(HandleDoubleClickProperty);
            set => SetValue(HandleDoubleClickProperty, value);
        }

        private static void HandleDoubleClickPropertyChanged(DependencyObject dependencyObject,
                                                             DependencyPropertyChangedEventArgs
                                                                dependencyPropertyChangedEventArgs)
        {
            if(   dependencyObject is Selector selector
               && (bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                // Removing before adding keeps the double-click handler attached once.
                selector.MouseDoubleClick -= OnMouseDoubleClick;
                selector.MouseDoubleClick += OnMouseDoubleClick;
            }

            
        }

        private static void OnMouseDoubleClick(object                 sender,
                                               MouseButtonEventArgs 
                                                  e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                // Matches any ListBox, ListView included. The command and parameter are read by
                // property from the sender, so a sender that is not a ListViewEx yields null and
                // nothing runs.
                if(sender is ListBox listBox)
                {
                    if(e.OriginalSource is DependencyObject originalSource)
                    {
                        // Only a double-click inside an item container that maps back to an item
                        // counts. Clicks on headers, scrollbars or empty space find no container.
                        var dependencyObject =
                            ContainerFromElement(listBox, originalSource);
                        if(dependencyObject != null
                                 && !dependencyObject.Equals(DependencyProperty.UnsetValue)
                                 && listBox.ItemContainerGenerator.ItemFromContainer(dependencyObject)
                                        != null)
                        {
                            var commandListView =
                                listBox.GetValue(DoubleClickCommandProperty) as ICommand;

                            // The parameter is read once for CanExecute and again for Execute.
                            if(commandListView != null && commandListView.CanExecute(listBox
                                                           .GetValue(DoubleClickCommandParameterProperty)))
                            {
                                commandListView.Execute(listBox
                                                           .GetValue(DoubleClickCommandParameterProperty));
                            }
                        }
                    }
                }
            }
        }
    }
}
