/*
 * Code-behind for a MahApps dialog whose constructor only loads its XAML layout through
 * InitializeComponent. The dialog's controls come from that markup.
 */
using MahApps;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace ReaderStartV3.Views.Apps.MoBiLEGarrino
{
    /// <summary>
    /// Interaction logic for MoBiLEGarrinoAddEditDeleteDeviceView.xaml
    /// </summary>
    public partial class MoBiLEGarrinoAddEditDeleteDeviceView : BaseMetroDialog
    {
        public MoBiLEGarrinoAddEditDeleteDeviceView()
        {
            InitializeComponent();
        }
    }
}
