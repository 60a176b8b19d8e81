/*
 * Attached property that, when set to true on a ListBox, subscribes to CollectionChanged of the
 * list's source collection and scrolls the last item into view after each change. A
 * ConditionalWeakTable keeps one handler per ListBox, so that setting the property back to false
 * can remove the very delegate that was added. The table holds its ListBox keys weakly.
 */
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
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

        /// <summary>
        /// Maps each ListBox to the delegate subscribed for it. The local function becomes a new
        /// delegate on every callback, so without this table the later unsubscribe would not match
        /// the earlier one.
        /// </summary>
        private static readonly ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler> Handlers =
            new ConditionalWeakTable<ListBox, NotifyCollectionChangedEventHandler>();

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
                    // MoveCurrentToLast makes the last item the view's current item, which
                    // ScrollIntoView then targets. The count check skips an empty list.
                    if(listBox.Items.Count > 0)
                    {
                        listBox.Items.MoveCurrentToLast();
                        listBox.ScrollIntoView(listBox.Items.CurrentItem);
                    }
                }

                // Only a source that raises CollectionChanged can be watched, and the one present
                // when the property changes is the one subscribed.
                if(listBox.Items.SourceCollection
                          is INotifyCollectionChanged notifyCollectionChanged)
                {
                    if((bool)dependencyPropertyChangedEventArgs.NewValue)
                    {
                        // GetValue stores the new delegate the first time and hands back the
                        // stored one for a ListBox already in the table.
                        notifyCollectionChanged.CollectionChanged +=
                            Handlers.GetValue(listBox, _ => ScrollListBoxToLastItem);
                    }
                    else
                    {
                        // Clearing the property on a list that was never subscribed finds no entry
                        // and removes nothing.
                        if(Handlers.TryGetValue(listBox, out var handler))
                        {
                            notifyCollectionChanged.CollectionChanged -= handler;
                            Handlers.Remove(listBox);
                        }
                    }
                }
            }
        }
    }
}
