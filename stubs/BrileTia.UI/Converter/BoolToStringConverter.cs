// Stand-in for de.BrileTia.UI.Converter.BoolToStringConverter (the maker's framework, not available): true/false to TrueString/FalseString.
using System;
using System.Globalization;
using System.Windows.Data;

namespace de.BrileTia.UI.Converter
{
    public class BoolToStringConverter : IValueConverter
    {
        public string FalseString { get; set; }

        public string TrueString { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b ? (b ? TrueString : FalseString) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s == TrueString)
            {
                return true;
            }
            return s == FalseString ? (object)false : null;
        }
    }
}
