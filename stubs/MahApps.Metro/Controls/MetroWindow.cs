// Stand-in for the MahApps.Metro UI library (own code, not the real library): the window that hosts in-window dialogs.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A Window whose template (Themes/Generic.xaml) lays a dialog layer over the content.
    /// Each dialog shown through DialogManager gets a dimmed layer of its own in that layer, so
    /// the content and any dialog below it cannot be clicked until it is hidden.
    /// </summary>
    public class MetroWindow : Window
    {
        private Grid _dialogContainer;

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _dialogContainer = GetTemplateChild("PART_MetroDialogContainer") as Grid;
        }

        /// <summary>The grid over the content that holds the dialog layers.</summary>
        internal Grid DialogContainer
        {
            get
            {
                if (_dialogContainer == null)
                    ApplyTemplate();
                return _dialogContainer
                       ?? throw new InvalidOperationException("The MetroWindow template has no PART_MetroDialogContainer.");
            }
        }
    }

    /// <summary>The side a flyout comes from.</summary>
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>The colour theme of a flyout.</summary>
    public enum FlyoutTheme
    {
        Adapt,
        Inverse,
        Dark,
        Light
    }
}
