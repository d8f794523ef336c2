// Stand-in for the Join extension of de.BrileTia.Core.Text (the maker's framework, not available): each item, with a separator action between two items.
using System;
using System.Collections.Generic;

namespace de.BrileTia.Core.Text
{
    public static class EnumerableJoinExtension
    {
        /// <summary>Calls writeItem for each item and writeSeparator between two items.</summary>
        public static void Join<T>(this IEnumerable<T> items, Action writeSeparator, Action<T> writeItem)
        {
            bool first = true;
            foreach (var item in items)
            {
                if (!first)
                {
                    writeSeparator();
                }
                first = false;
                writeItem(item);
            }
        }
    }
}
