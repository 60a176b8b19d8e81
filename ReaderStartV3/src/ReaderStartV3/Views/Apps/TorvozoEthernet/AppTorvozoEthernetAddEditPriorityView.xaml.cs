/*
 * Code-behind for a MahApps dialog derived from BaseMetroDialog. Its constructor only loads the
 * XAML layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace ReaderStartV3.Views.Apps.TorvozoEthernet
{
    /// <summary>
    /// Interaction logic for AppTorvozoEthernetAddEditPriorityView.xaml
    /// </summary>
    public partial class AppTorvozoEthernetAddEditPriorityView : BaseMetroDialog
    {
        public AppTorvozoEthernetAddEditPriorityView()
        {
            InitializeComponent();
        }
    }
}
