// Stand-in for the maker's extension methods in de.BrileTia.Core (framework not available).
using System;
using System.Collections;
using System.Collections.Generic;

namespace de.BrileTia.Core
{
    public static class EnumerableExtensions
    {
        public static T FindItem<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null)
            {
                return default;
            }
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    return item;
                }
            }
            return default;
        }

        public static bool Contains<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True for no items, and for no list at all (null).</summary>
        public static bool IsEmpty(this IEnumerable items)
        {
            if (items == null)
            {
                return true;
            }
            if (items is ICollection c)
            {
                return c.Count == 0;
            }
            var e = items.GetEnumerator();
            return !e.MoveNext();
        }
    }
}
