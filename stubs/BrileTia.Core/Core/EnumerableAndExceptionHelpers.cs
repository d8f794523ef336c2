// Stand-in for de.BrileTia.Core.IEnumerableExtension and the GetMostInnerException extension (the maker's framework, not available).
using System;
using System.Collections;

namespace de.BrileTia.Core
{
    public static class IEnumerableExtension
    {
        /// <summary>True when the sequence is null or has no item.</summary>
        public static bool IsEmpty(IEnumerable items)
        {
            return items == null || !items.GetEnumerator().MoveNext();
        }
    }

    public static class InnerExceptionExtension
    {
        /// <summary>The innermost exception of the InnerException chain.</summary>
        public static Exception GetMostInnerException(this Exception ex)
        {
            while (ex?.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }
    }
}
