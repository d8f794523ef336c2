// Stand-in for the extensions FindItems and Remove of de.BrileTia.Core (the maker's framework, not available):
// all items that match; an item taken out of a list known only as IEnumerable.
using System;
using System.Collections;
using System.Collections.Generic;

namespace de.BrileTia.Core
{
    public static class EnumerableFindItemsRemove
    {
        public static IEnumerable<T> FindItems<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>Removes item from the list behind items (an IList); false when it is none or does not hold the item.</summary>
        public static bool Remove(this IEnumerable items, object item)
        {
            if (items is IList list && list.Contains(item))
            {
                list.Remove(item);
                return true;
            }
            return false;
        }
    }
}
