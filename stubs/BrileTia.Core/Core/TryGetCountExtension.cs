// Stand-in for de.BrileTia.Core's TryGetCountWithoutEnumerating (the maker's framework, not available): the number of items
// of a collection that knows it, without enumerating.
using System.Collections;
using System.Collections.Generic;

namespace de.BrileTia.Core
{
    public static class TryGetCountExtension
    {
        public static bool TryGetCountWithoutEnumerating<T>(this IEnumerable<T> items, out int? count)
        {
            switch (items)
            {
                case ICollection<T> c: count = c.Count; return true;
                case IReadOnlyCollection<T> r: count = r.Count; return true;
                case ICollection n: count = n.Count; return true;
                default: count = null; return false;
            }
        }
    }
}
