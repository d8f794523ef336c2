/*
 * Converts a SupplierAccessLimitType to a nullable bool for WPF binding and back. Write gives
 * true, Read gives false, and Nothing or a non-enum value gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor {
    class SupplierLimitToBoolConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Any remaining enum value other than Write, such as Read, falls through to false.
            if (!(value is SupplierAccessLimitType limit) || limit == SupplierAccessLimitType.Nothing)
                return null;
            return limit == SupplierAccessLimitType.Write;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null or non-bool value maps back to Nothing, so null round-trips to Nothing.
            if (!(value is bool v))
                return SupplierAccessLimitType.Nothing;
            if (v)
                return SupplierAccessLimitType.Write;
            else
                return SupplierAccessLimitType.Read;
        }
    }
}
