/*
 * Turns a UserAccessFlags value into the descriptions of its set flags, sorted and joined with " |
 * ", for one-way display. Converting back throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using de.BrileTia.Core;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor {
    class UserAccessFlagsToStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (!(value is UserAccessFlags flags))
                return null;
            var list = new List<string>();
            // HasFlag also matches a zero-valued member for any input, and a combined member whose
            // bits are all set, so their descriptions appear too.
            foreach (UserAccessFlags v in Enum.GetValues(typeof(UserAccessFlags))) {
                if (flags.HasFlag(v))
                    list.Add(v.GetDescription());
            }
            // Sorting by description makes the text independent of enum order: descriptions B and
            // A give "A | B".
            list.Sort();
            return string.Join(" | ", list);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
