// Stand-in for de.BrileTia.UI.Converter.EnumValueToStringConverter (the maker's framework, not available):
// an enum value shown by its [Description], else by its name.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace de.BrileTia.UI.Converter
{
    public class EnumValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.GetType().IsEnum)
            {
                return value?.ToString();
            }
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
