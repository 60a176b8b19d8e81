/*
 * Reports design mode as true when there is no current WPF Application or it is the base
 * Application type rather than a subclass; the answer is computed on first read and cached in the
 * nullable field.
 */
using System.Windows;

namespace ReaderStartV3.Helper
{
    public static class IsInDesignModeCheck
    {
        private static bool? _isInDesignMode;

        public static bool IsInDesignModeStatic
        {
            get
            {
                if (_isInDesignMode == null)
                    _isInDesignMode = (Application.Current == null) || (Application.Current.GetType() == typeof(Application));
                return (bool)_isInDesignMode;
            }
        }
    }
}
