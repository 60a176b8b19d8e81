/*
 * Code-behind for a MahApps Metro dialog used to activate a license. It holds no logic of its own:
 * the constructor only loads the XAML layout, so all behaviour comes from the markup and its
 * bindings.
 */
using System.Windows;
using ReaderStartV3.Classes;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;

namespace ReaderStartV3.Views.Apps.LicenseManagement
{
    /// <summary>
    /// Interaction logic for WindowLicenseManagementActivateView.xaml
    /// </summary>
    public partial class WindowLicenseManagementActivateView : BaseMetroDialog
    {
        //---------------------------------------------------------------------
        public WindowLicenseManagementActivateView()
        {
            // Builds the visual tree declared in the matching XAML file; the named elements exist
            // only after this call.
            InitializeComponent();
        }
        //---------------------------------------------------------------------
    }
    //=========================================================================
}
