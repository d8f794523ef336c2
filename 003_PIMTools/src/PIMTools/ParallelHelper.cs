/*
 * Runs a callback for each item. It runs serially when a debugger is attached without the
 * "parallel" argument, or when "serial" is given. Otherwise it uses Parallel.ForEach, with at most
 * as many workers as the current database handler has connections, or the processor count when
 * there is no valid handler. A false return stops further items, and the Action overload always
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.PIM.Data;

namespace de.BrileTia.PIM.Tools
{
    internal static class ParallelHelper
    {
        public static void ExecureParallelOnDebugSerial<T>(this IEnumerable<T> list, Action<T> callback)
        {
            ExecureParallelOnDebugSerial(list, i => { callback(i); return true; });
        }
        public static void ExecureParallelOnDebugSerial<T>(this IEnumerable<T> list, Func<T, bool> callback)
        {
            if (Debugger.IsAttached && !CommandLineArgument.ContainsKey("parallel")
                ||
                CommandLineArgument.ContainsKey("serial"))
            {
                foreach (var i in list)
                {
                    if (!callback(i)) break;
                }
            }
            else
            {
                int coreCount = MySqlHandler.CurrentIsValid ? MySqlHandler.Current.ConnectionCount : Environment.ProcessorCount;
                Parallel.ForEach(list, new ParallelOptions { MaxDegreeOfParallelism = coreCount }, (i, state) =>  { if (!callback(i)) state.Break();   });
            }
        }
    }
}
