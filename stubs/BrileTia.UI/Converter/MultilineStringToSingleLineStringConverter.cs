// Stand-in for de.BrileTia.UI.Converter.MultilineStringToSingleLineStringConverter (the maker's framework, not available):
// shows a text with line breaks on one line (breaks become spaces).
using System;
using System.Globalization;
using System.Windows.Data;

namespace de.BrileTia.UI.Converter
{
    public class MultilineStringToSingleLineStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
