using System;
using System.Globalization;
using System.Windows.Data;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor {
    class SupplierLimitToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is SupplierAccessLimitType value1) || value1 == SupplierAccessLimitType.Nothing)
                return null;
            return value1 == SupplierAccessLimitType.Write;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is bool v))
                return SupplierAccessLimitType.Nothing;
            if (v)
                return SupplierAccessLimitType.Write;
            else
                return SupplierAccessLimitType.Read;
        }
    }
}
