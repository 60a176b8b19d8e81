/*
 * Column for a GridView that accepts pixel, Auto and star widths, a minimum width and a
 * visibility. It lays out all its sibling columns of the same type whenever the parent ListView is
 * resized or one of these properties changes. Its own GridLength Width hides the base double
 * Width, and SetColumnWidth writes the base value that the view renders. Nothing is computed until
 * ParentListView is set. A per-column _disableUpdates flag stops the ActualWidth change raised by
 * each write in a pass from starting another pass.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ClassLibrary
{
    public class GridViewColumnEx : GridViewColumn
    {
        /// <summary>
        /// Requested width as a GridLength, Auto by default. Any change reruns SetColumnWidths so
        /// the other columns take up the difference.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width",
                                                                                              typeof(GridLength),
                                                                                              typeof(
                                                                                                  GridViewColumnEx
                                                                                              ),
                                                                                              new
                                                                                                  PropertyMetadata(
                                                                                                   new
                                                                                                       GridLength(1,
                                                                                                        GridUnitType
                                                                                                           .Auto),
                                                                                                   OnWidthPropertyChanged
                                                                                                  ));

        /// <summary>
        /// Minimum in pixels, where 0 means none. It floors Auto and star columns, and the sum over
        /// all visible columns is taken off the space that star columns share.
        /// </summary>
        public static readonly DependencyProperty MinWidthProperty =
            DependencyProperty.Register("MinWidth",
                                        typeof(double),
                                        typeof(GridViewColumnEx
                                        ),
                                        new
                                            PropertyMetadata(0d,
                                             OnMinWidthPropertyChanged));

        /// <summary>
        /// List whose SizeChanged event starts a new pass. It has no default, so it stays null
        /// until assigned.
        /// </summary>
        public static readonly DependencyProperty ParentListViewProperty = DependencyProperty.Register(
                                                                            "ParentListView",
                                                                            typeof(ListView),
                                                                            typeof(
                                                                                GridViewColumnEx),
                                                                            new
                                                                                PropertyMetadata(
                                                                                                 OnParentListViewPropertyChanged));

        /// <summary>
        /// Only Visible columns take part in a pass. The default is Visible, the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility",
                                                                            typeof(Visibility),
                                                                            typeof(
                                                                                GridViewColumnEx),
                                                                            new
                                                                                PropertyMetadata(
                                                                                                 OnVisibilityPropertyChanged));

        /// <summary>
        /// True while SetColumnWidths writes this column's base width, so the resulting ActualWidth
        /// notification does not start a nested pass.
        /// </summary>
        private      bool _disableUpdates;

        /// <summary>
        /// Listens to the base column's own property changes so that it can react when the rendered
        /// width changes, for example when the user drags a column edge.
        /// </summary>
        public GridViewColumnEx()
        {
            ((System.ComponentModel.INotifyPropertyChanged)this).PropertyChanged += (sender, e) =>
                               {
                                   if(e.PropertyName == "ActualWidth")
                                   {
                                       if(sender is GridViewColumnEx column)
                                       {
                                           // A pixel column keeps the width it was dragged to: the
                                           // rendered width is copied back into Width, so later
                                           // passes reuse it instead of snapping back.
                                           if(column.Width.IsAbsolute)
                                           {
                                               column.Width = new
                                                                  GridLength(column.ActualWidth,
                                                                   GridUnitType
                                                                      .Pixel);
                                           }

                                           if(!_disableUpdates)
                                           {
                                               column.SetColumnWidths();
                                           }
                                       }
                                   }
                               };
        }

        private static void OnWidthPropertyChanged(DependencyObject       dependencyObject,
                                                   DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as GridViewColumnEx)?.SetColumnWidths();
        }

        /// <summary>
        /// Hides GridViewColumn.Width. Code that sees the column through the base type reads and
        /// writes the base double instead.
        /// </summary>
        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        private static void OnMinWidthPropertyChanged(DependencyObject       dependencyObject,
                                                   DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as GridViewColumnEx)?.SetColumnWidths();
        }

        public double MinWidth
        {
            get => (double)GetValue(MinWidthProperty);
            set => SetValue(MinWidthProperty, value);
        }

        public ListView ParentListView
        {
            get => (ListView)GetValue(ParentListViewProperty);
            set => SetValue(ParentListViewProperty, value);
        }

        /// <summary>
        /// Moves the SizeChanged subscription from the old list to the new one, so a replaced list
        /// no longer drives this column, then runs a pass at once.
        /// </summary>
        private static void OnParentListViewPropertyChanged(DependencyObject dependencyObject,
                                                            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(dependencyObject is GridViewColumnEx column)
            {
                // Remove
                if(dependencyPropertyChangedEventArgs.OldValue is ListView oldValue)
                {
                    oldValue.SizeChanged -= column.ListViewSizeChanged;
                }

                // Add
                if(dependencyPropertyChangedEventArgs.NewValue is ListView newValue)
                {
                    newValue.SizeChanged += column.ListViewSizeChanged;
                }

                column.SetColumnWidths();
            }
        }

        private void ListViewSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            SetColumnWidths();
        }

        public Visibility Visibility
        {
            get => (Visibility)GetValue(VisibilityProperty);
            set => SetValue(VisibilityProperty, value);
        }

        private static void OnVisibilityPropertyChanged(DependencyObject       dependencyObject,
                                                        DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(dependencyObject is GridViewColumnEx column)
            {
                // A collapsed column is left out of the pass, so its width is zeroed here. A
                // Hidden column is also left out but keeps its last width.
                if((Visibility)dependencyPropertyChangedEventArgs.NewValue == Visibility.Collapsed)
                {
                    column.SetColumnWidth(0d);
                }

                column.SetColumnWidths();
            }
        }

        /// <summary>
        /// Lays out every visible GridViewColumnEx in the parent's GridView. Pixel columns get
        /// their value, Auto columns keep their rendered width, and star columns split what is left
        /// in proportion to their star value. Example: a 600 px list, a scrollbar width of 17, one
        /// 100 px column, one Auto column rendered at 80, and star columns 1* and 2*. Then
        /// (600-100-80-0-11-17)/3 = 130.67, so the star columns get 130.67 and 261.33.
        /// </summary>
        public void SetColumnWidths()
        {
            if(ParentListView != null)
            {
                var actualWidth = ParentListView.ActualWidth;
                // Before the first layout ActualWidth is 0, and a view that is not a GridView is
                // skipped; both leave the call without changes.
                if(actualWidth > 0d && ParentListView.View is GridView view)
                {
                    // Plain GridViewColumns are neither laid out nor subtracted from the space.
                    var columns = view.Columns.Where(c => c is GridViewColumnEx)
                                      .Cast<GridViewColumnEx>()
                                      .Where(c => c.Visibility == Visibility.Visible)
                                      .ToList();

                    var absoluteWidthTotal = columns.Where(c => c.Width.IsAbsolute).Sum(c => c.Width.Value);
                    // Auto columns count by their rendered width.
                    var autoWidthTotal     = columns.Where(c => c.Width.IsAuto).Sum(c => c.ActualWidth);
                    var starWidthTotal     = columns.Where(c => c.Width.IsStar).Sum(c => c.Width.Value);
                    var minWidthTotal      = columns.Where(c => c.MinWidth > 0d).Sum(c => c.MinWidth);
                    // Gives the width per star unit, after the pixel, Auto and minimum totals, a
                    // fixed 11 and the system scrollbar width are taken off. With no star columns
                    // the divisor is 0, but the result is then never read.
                    var starColumnWidth = (actualWidth
                                           - absoluteWidthTotal
                                           - autoWidthTotal
                                           - minWidthTotal
                                           - 11
                                           - SystemParameters.VerticalScrollBarWidth)
                                          / starWidthTotal;

                    foreach(var column in columns)
                    {
                        column._disableUpdates = true;

                        if(column.Width.IsAbsolute)
                        {
                            column.SetColumnWidth(column.Width.Value);
                        }
                        else if(column.Width.IsAuto)
                        {
                            // An Auto column rendered narrower than MinWidth gets an explicit
                            // width equal to MinWidth. Otherwise a rendered width under 1 px, such
                            // as a collapsed Auto column made visible again, counts as zero.
                            if(column.ActualWidth < column.MinWidth)
                            {
                                column.SetColumnWidth(column.MinWidth);
                            }
                            else if(System.Math.Abs(column.ActualWidth) < 1d)
                            {
                                // Reset width to get the 'Natural column width'
                                column.SetColumnWidth(double.NaN);
                            }
                        }
                        else
                        {
                            // Share for this star column. With MinWidth set, it never drops below
                            // that minimum.
                            var columnWidth = starColumnWidth * column.Width.Value;
                            if(column.MinWidth > 0d)
                            {
                                columnWidth = System.Math.Max(column.MinWidth,
                                                              starColumnWidth * column.Width.Value);
                            }

                            // A negative share, which arises when the other columns take more than
                            // the list width and no MinWidth applies, becomes NaN so the column
                            // sizes to its content.
                            if(columnWidth < 0d)
                            {
                                columnWidth = double.NaN;
                            }

                            column.SetColumnWidth(columnWidth);
                        }

                        column._disableUpdates = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the base width that the view renders and clamps negatives to 0. NaN passes
        /// through, because NaN &lt; 0 is false, which leaves the column auto-sized.
        /// </summary>
        public void SetColumnWidth(double width)
        {
            base.Width = width < 0d ? 0d : width;
        }
    }
}
