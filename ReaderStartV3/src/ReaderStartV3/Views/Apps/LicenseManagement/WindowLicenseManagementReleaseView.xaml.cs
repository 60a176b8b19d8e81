/*
 * Code-behind for a MahApps dialog derived from BaseMetroDialog. Its constructor only loads the
 * XAML layout through InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.IconPacks;
using NLog;
using NLog.Layouts;

namespace ReaderStartV3.Views.Apps.LicenseManagement
{
    /// <summary>
    /// Interaction logic for WindowLicenseManagementReleaseView.xaml
    /// </summary>
    public partial class WindowLicenseManagementReleaseView : BaseMetroDialog
    {
        public WindowLicenseManagementReleaseView()
        {
            InitializeComponent();
        }

    }
}
