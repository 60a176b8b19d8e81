/*
 * Hosts a device grid and replaces its built-in column sorting so that the device flagged
 * IsDefault stays at the top. Clicking a header toggles that column's direction and finds the
 * default device in the grid's default ListCollectionView. It then installs a comparer that ranks
 * that device above every other row and orders the rest by the column's SortMemberPath, read
 * through reflection.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections;
using ReaderStartV3.ViewModels.Apps.MoBiLEGarrino;
using System.Windows;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.ComponentModel;

namespace ReaderStartV3.Views.Apps.MoBiLEGarrino
{
    /// <summary>
    /// Interaction logic for AppMoBiLEGarrinoView.xaml
    /// </summary>
    public partial class AppMoBiLEGarrinoView : UserControl
    {
        public AppMoBiLEGarrinoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the grid's Sorting event. Setting Handled keeps the DataGrid's own sort from
        /// replacing the CustomSort set here.
        /// </summary>
        private void DataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // A column that is unsorted or descending becomes ascending, and only an ascending
                // column flips to descending.
                var direction = (e.Column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                // CustomSort belongs to ListCollectionView, so the default view is cast to that
                // type.
                var collectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) as System.Windows.Data.ListCollectionView;
                // FirstOrDefault gives null when no device is flagged, and picks the first one if
                // several are.
                var defaultDevice = collectionView.Cast<AppMoBiLEGarrinoViewModel.DeviceClass>().FirstOrDefault(c => c.IsDefault);
                collectionView.CustomSort = new DefaultDeviceFirstComparer(direction, e.Column, defaultDevice);
                // Storing the direction on the column shows the header arrow and lets the next
                // click toggle from it.
                e.Column.SortDirection = direction;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Orders the device list so the default device always comes first. All other pairs are
        /// ordered by the column's sort member in the chosen direction.
        /// </summary>
        internal class DefaultDeviceFirstComparer : IComparer
        {
            private readonly ListSortDirection _direction;
            private readonly DataGridColumn _column;
            private readonly AppMoBiLEGarrinoViewModel.DeviceClass _defaultDevice;

            internal DefaultDeviceFirstComparer(
                ListSortDirection direction, DataGridColumn column, AppMoBiLEGarrinoViewModel.DeviceClass defaultDevice)
            {
                _direction = direction;
                _column = column;
                _defaultDevice = defaultDevice;
            }

            public int Compare(object x, object y)
            {
                // Convert the items being compared.
                var first = x as AppMoBiLEGarrinoViewModel.DeviceClass;
                var second = y as AppMoBiLEGarrinoViewModel.DeviceClass;

                // If they are the same actual object, return equal.
                if (x == y)
                {
                    return 0;
                }

                // The default device wins before direction is applied, so it stays first in
                // descending order too.
                if ((object)first == _defaultDevice)
                {
                    return -1;
                }

                if ((object)second == _defaultDevice)
                {
                    return 1;
                }
                // Neither item is the default, so they are ordered by the clicked column.
                var property = string.IsNullOrEmpty(_column.SortMemberPath) ? null : x.GetType().GetProperty(_column.SortMemberPath);
                // A column with no sort path, or a path naming no property on the item's type,
                // leaves every non-default pair equal.
                if (property == null)
                {
                    return 0;
                }

                // Comparer.Default compares through IComparable, and a null value sorts before any
                // non-null one.
                var result = Comparer.Default.Compare(property.GetValue(x), property.GetValue(y));
                // Negating reverses the order. For example, values 2 and 5 compare as -1 ascending
                // and as 1 descending.
                return _direction == ListSortDirection.Ascending ? result : -result;
            }
        }
    }
}
