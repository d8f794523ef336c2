/*
 * Prints a console table with one row per entry of Rating.Strings: the rating string, then the
 * upper bound, then the lower bound from Rating.LetterToBounds.
 */
using de.BrileTia.PIM.Objects;
using System;
using static System.Console;

namespace de.BrileTia.PIM.Tools.RatingList
{
    class RatingListTool : ToolBase
    {
        public override string Name => "RatingList";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            WriteLine("Zeichen Von     Bis");
            for (int i = 0; i < Rating.Strings.Length; ++i)
            {
                Write(Rating.Strings[i].PadRight(8));
                Rating.LetterToBounds(Rating.Strings[i], out double? min, out double? max);
                WriteBound(max);
                Write("- ");
                WriteBound(min);
                WriteLine();
            }
            return true;
        }

        /// <summary>
        /// A null bound prints six spaces, the same width as "~" plus a value padded to five
        /// characters, so the columns stay aligned. For example, 1.234 rounds to 1.23 and prints
        /// "~1.23". Longer values are not cut and widen the row.
        /// </summary>
        private void WriteBound(double? val)
        {
            if (val == null)
            {
                Write("      ");
                return;
            }
            val = Math.Round(val.Value, 2);
            Write($"~{val.Value.ToString().PadRight(5)}");
        }
    }
}
