using System.Windows.Controls;

namespace ReaderStartV3.Views.Apps.TagBlower
{
    /// <summary>
    /// Interaction logic for AppTagBlowerView.xaml
    /// </summary>
    public partial class AppTagBlowerView : UserControl
    {
        public AppTagBlowerView()
        {
            // Builds the visual tree from the XAML before the view is bound.
            InitializeComponent();
        }
    }
}
