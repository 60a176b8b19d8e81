/*
 * Defines a warning flyout that slides in from the top edge and is centered horizontally. MEF
 * shares one instance per container, so every import gets the same view model. Its content is not
 * defined here.
 */
using System.ComponentModel.Composition;
using ReaderStartV3.Caliburn;

namespace ReaderStartV3.ViewModels
{
    //=========================================================================
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FlyoutGen2WarningViewModel : FlyoutBaseViewModel
    {
        //---------------------------------------------------------------------
        public override MahApps.Metro.Controls.Position Position { get; } = MahApps.Metro.Controls.Position.Top;

        /// <summary>
        /// Overrides the base alignment so the flyout does not stretch across the whole top edge.
        /// </summary>
        public override System.Windows.HorizontalAlignment HorizontalAlignment { get; } =
            System.Windows.HorizontalAlignment.Center;

        //---------------------------------------------------------------------
        public FlyoutGen2WarningViewModel()
        {


        }
    }
    //=========================================================================
}
