/*
 * Supplies fixed brushes for the status list and the tag list. The tag brushes are all one lime
 * green, with alpha falling from 0xFF at step 6 to transparent at step 0.
 */
using System.Windows.Media;

namespace ReaderStartV3.Globals
{
    /// <summary>
    /// Brushes of the status list and of the tag list; a tag's brush fades from 6 (just read) to 0.
    /// </summary>
    public static class GlobalBrushes
    {
        public static Brush StatusViewErrorBrush { get; } = Brushes.Red;
        public static Brush StatusViewWarningBrush { get; } = Brushes.Orange;
        public static Brush StatusViewGoingBrush { get; } = Brushes.Gray;
        public static Brush StatusViewDebugBrush { get; } = Brushes.SteelBlue;
        public static Brush StatusViewDebugErrorBrush { get; } = Brushes.MediumVioletRed;

        /// <summary>
        /// Alpha drops by about 255/6 per step: 0xFF (255), 0xD5 (213), 0xAA (170), 0x80 (128),
        /// 0x55 (85), 0x2B (43).
        /// </summary>
        public static Brush BasicReadingViewTagRead6Brush { get; } = TagReadBrush(0xFF);
        public static Brush BasicReadingViewTagRead5Brush { get; } = TagReadBrush(0xD5);
        public static Brush BasicReadingViewTagRead4Brush { get; } = TagReadBrush(0xAA);
        public static Brush BasicReadingViewTagRead3Brush { get; } = TagReadBrush(0x80);
        public static Brush BasicReadingViewTagRead2Brush { get; } = TagReadBrush(0x55);
        public static Brush BasicReadingViewTagRead1Brush { get; } = TagReadBrush(0x2B);
        public static Brush BasicReadingViewTagRead0Brush { get; } = Brushes.Transparent;

        /// <summary>
        /// Freezing makes the brush immutable, so WPF can share it across threads and skip change
        /// tracking.
        /// </summary>
        private static Brush TagReadBrush(byte alpha)
        {
            var brush = new SolidColorBrush(Color.FromArgb(alpha, 0x32, 0xCD, 0x32));
            brush.Freeze();
            return brush;
        }
    }
}
