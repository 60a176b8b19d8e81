using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;
using ReaderStartV3.ViewModels;

namespace ReaderStartV3.Views
{
    /// <summary>
    /// A PasswordBox's Password cannot be bound, so its changes are passed to the view model here.
    /// </summary>
    public partial class WindowSecureConnectionView : BaseMetroDialog
    {
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is WindowSecureConnectionViewModel viewModel)
                viewModel.Password = ((PasswordBox)sender).Password;
        }
    }
}
