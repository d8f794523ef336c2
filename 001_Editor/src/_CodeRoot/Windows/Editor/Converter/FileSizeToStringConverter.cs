/*
 * Formats a byte count as megabytes with two decimals, for display only, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace de.BrileTia.PIM.Editor
{
    internal class FileSizeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int or the cast throws. For example, 1572864 / 1024 / 1024
            // gives 1.5, which is shown as "1.50 MB".
            return Math.Round(((int)value / 1024.0 / 1024), 2).ToString("F2") + " MB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
