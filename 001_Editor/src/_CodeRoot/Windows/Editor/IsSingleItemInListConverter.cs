/*
 * Tells whether a bound value holds at most one item. Null counts as true, an IList uses its
 * Count, and any other IEnumerable is enumerated up to its second item. Other types throw, and
 * ConvertBack is not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace de.BrileTia.PIM.Editor
{
    internal class IsSingleItemInListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return true;

            if (value is IList arr)
                return arr.Count <= 1;

            // A string is IEnumerable but not IList, so its characters are counted: "a" gives true
            // and "ab" gives false.
            if (value is IEnumerable collection)
            {
                var count = 0;
                foreach (var _ in collection)
                {
                    count++;

                    // Stopping at the second item avoids enumerating large or endless sequences in
                    // full.
                    if (count > 1)
                        break;
                }
                return count <= 1;
            }

            throw new InvalidCastException("valie is not of type IList or IEnumerable");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
