/*
 * Console progress display that registers each new instance as the static CurrentProgress, so the
 * newest one is what the console title shows. Disposing clears that slot only if the disposed
 * instance still holds it, and each redraw refreshes the title with the percentage.
 */
using System;
using System.Collections.Generic;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;

namespace de.BrileTia.PIM.Tools
{
    class PimConsoleProgress : ConsoleProgress
    {
        public static PimConsoleProgress CurrentProgress { get; private set; }
        public PimConsoleProgress(IReadOnlyCollection<object> coll) : base(coll)
        {
            CurrentProgress = this;
        }
        public PimConsoleProgress(long max) : base(max)
        {
            CurrentProgress = this;
        }
        public PimConsoleProgress()
        {
            CurrentProgress = this;
        }
        /// <summary>
        /// Sizes the progress from a query. It uses the row limit when one is set, and otherwise
        /// runs a count on a clone whose fields are replaced by a count of all rows.
        /// </summary>
        public static PimConsoleProgress FromSelectBuilder(SelectBuilder sb)
        {
            if(sb.Limit is Limit limit)
            {
                return new PimConsoleProgress(limit.RowLimit);
            }
            var c = sb.Clone();
            c.Fields = Count.All;
            return new PimConsoleProgress(MySqlHandler.SqlExecuteScalar<int>(c));
        }

        protected override void OnDispose()
        {
            if(this == CurrentProgress)
            {
                CurrentProgress = null;
            }
        }

        protected override void OnDraw()
        {
            PimTools.UpdateConsoleTitle();
            Console.WriteLine();
        }
    }
}
