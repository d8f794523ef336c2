// Stand-in for de.BrileTia.Core.Collection's enumerable helpers (the maker's framework, not available):
// items with their running index, and a loop that runs in parallel (serially while a debugger is attached).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace de.BrileTia.Core.Collection
{
    public static class CountEnumerableExtension
    {
        /// <summary>Each item with its index (Key) from 0.</summary>
        public static IEnumerable<KeyValuePair<int, T>> ToCountEnumerable<T>(this IEnumerable<T> items)
        {
            var i = 0;
            foreach (var item in items)
            {
                yield return new KeyValuePair<int, T>(i++, item);
            }
        }

        public static void ExecureParallelOnDebugSerial<T>(this IEnumerable<T> items, Action<T> action)
        {
            if (Debugger.IsAttached)
            {
                foreach (var item in items)
                {
                    action(item);
                }
            }
            else
            {
                Parallel.ForEach(items, action);
            }
        }
    }
}
