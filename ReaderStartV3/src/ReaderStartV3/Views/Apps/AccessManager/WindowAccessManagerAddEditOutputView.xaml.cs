/*
 * Declares the code-behind for seven MahApps dialogs, each a partial class derived from
 * BaseMetroDialog. Each constructor only calls InitializeComponent, which loads the controls
 * declared in that class's XAML. None of the classes adds fields, handlers or other logic, so the
 * dialogs' layout and controls are defined in their markup.
 */
using System.Windows.Controls;
using MahApps.Metro.Controls.Dialogs;

using NLog; 

namespace ReaderStartV3.Views.Apps.AccessManager
{
    /// <summary>
    /// Interaction logic for WindowAccessManagerAddEditOutputView.xaml
    /// </summary>
    public partial class WindowAccessManagerAddEditReadPointAntennaView : BaseMetroDialog
    {
        /// <summary>
        /// InitializeComponent is generated from the matching XAML. It must run before any named
        /// element of the dialog is used.
        /// </summary>
        public WindowAccessManagerAddEditReadPointAntennaView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditOutputView : BaseMetroDialog
    {
        /// <summary>
        /// Only this class matches the file's name. The other six are separate partial types
        /// declared alongside it.
        /// </summary>
        public WindowAccessManagerAddEditOutputView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditReadPointInputView : BaseMetroDialog
    {
        public WindowAccessManagerAddEditReadPointInputView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditReadPointView : BaseMetroDialog
    {
        public WindowAccessManagerAddEditReadPointView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditTagUserGroupView : BaseMetroDialog
    {
        public WindowAccessManagerAddEditTagUserGroupView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditUserGroupView : BaseMetroDialog
    {
        public WindowAccessManagerAddEditUserGroupView()
        {
            InitializeComponent();
        }
    }

    public partial class WindowAccessManagerAddEditReadPointUserGroupOutputView : BaseMetroDialog
    {
        public WindowAccessManagerAddEditReadPointUserGroupOutputView()
        {
            InitializeComponent();
        }
    }
}
