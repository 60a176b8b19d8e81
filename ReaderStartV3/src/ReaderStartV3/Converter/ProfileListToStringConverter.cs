/*
 * Converts a byte array to a comma-separated list of decimal numbers for display, e.g. {1, 2, 3}
 * gives "1, 2, 3"; any other value gives an empty string. ConvertBack throws, so only one-way
 * bindings can use it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ReaderStartV3.Converter
{
    class ProfileListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = string.Empty;
            if (value is byte[] val)
            {
                str = val.Aggregate(str, (total, current) => string.Format(@"{0}{1}, ", total, current));
                // Strips the trailing ", " left by Aggregate; an empty array stays an empty
                // string.
                str = str.TrimEnd((", ".ToCharArray()));
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
