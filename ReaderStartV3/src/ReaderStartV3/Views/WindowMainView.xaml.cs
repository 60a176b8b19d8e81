using System.Windows;
using System.Windows.Controls;
using ReaderStartV3.Classes;
using ReaderStartV3.ViewModels;

namespace ReaderStartV3.Views
{
    public partial class WindowMainView
    {
        public WindowMainView()
        {
            InitializeComponent();
            // The view model cancels the first close, cleans up the reader and closes again.
            Closing += (sender, e) => (DataContext as WindowMainViewModel)?.OnClosing(e);
        }

        private void OnLanguageClick(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as MenuItem)?.DataContext is MenuItemLanguageClass language)
                (DataContext as WindowMainViewModel)?.LanguageSelect(language);
        }
    }
}
