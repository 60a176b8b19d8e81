
/*
 * Defines a non-modal, pinned top flyout that shows a fixed text passed in at construction;
 * auto-close is enabled. It carries no MEF export, so it is created directly with new.
 */
namespace ReaderStartV3.ViewModels
{
    internal class FlyoutSpecialEditionViewModel : Caliburn.FlyoutBaseViewModel
    {
        public override bool IsModal { get; } = false;

        public string Text { get; }

        public override MahApps.Metro.Controls.Position Position { get; } = MahApps.Metro.Controls.Position.Top;

        public override bool IsPinned { get; } = true;

        public override bool IsAutoCloseEnabled { get; set; } = true;

        public FlyoutSpecialEditionViewModel(string text)
        {
            Text = text;
        }
    }
}
