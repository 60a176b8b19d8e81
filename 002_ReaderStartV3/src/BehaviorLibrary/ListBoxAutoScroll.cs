using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace BehaviorLibrary
{
    public class ListBoxAutoScroll : DependencyObject
    {
        public static readonly DependencyProperty IsAutoScrollProperty =
            DependencyProperty.RegisterAttached("IsAutoScroll", typeof(bool),
                                                typeof(ListBoxAutoScroll),
                                                new
                                                    UIPropertyMetadata(
                                                     false,
                                                     OnIsAutoScrollChanged
                                                    ));

        public static bool GetIsAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAutoScrollProperty);
        }

        public static void SetIsAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAutoScrollProperty, value);
        }

        private static void OnIsAutoScrollChanged(DependencyObject dependencyObject,
                                                  DependencyPropertyChangedEventArgs
                                                     dependencyPropertyChangedEventArgs)
        {
            if(dependencyObject is ListBox listBox)
            {
                void ScrollListBoxToLastItem(object                    sender,
                                             NotifyCollectionChangedEventArgs e)
                {
                    if(listBox.Items.Count > 0)
                    {
                        listBox.Items.MoveCurrentToLast();
                        listBox.ScrollIntoView(listBox.Items.CurrentItem);
                    }
                }

                if(listBox.Items.SourceCollection
                          is INotifyCollectionChanged notifyCollectionChanged)
                {
                    if((bool)dependencyPropertyChangedEventArgs.NewValue)
                    {
                        notifyCollectionChanged.CollectionChanged += ScrollListBoxToLastItem;
                    }
                    else
                    {
                        notifyCollectionChanged.CollectionChanged -= ScrollListBoxToLastItem;
                    }
                }
            }
        }
    }
}
