// Stand-in for de.BrileTia.Core.Data.Excel (the maker's framework, not available): Excel column letters <-> zero-based array indexes.
using System;
using System.Text;

namespace de.BrileTia.Core.Data
{
    public static class Excel
    {
        /// <summary>"A" -> 0, "Z" -> 25, "AA" -> 26, "AZ" -> 51, "BA" -> 52 ...</summary>
        public static int ExcelColumnToArrayIndex(string column)
        {
            if (string.IsNullOrWhiteSpace(column))
            {
                throw new ArgumentException("Keine Excel-Spalte angegeben.", nameof(column));
            }

            int number = 0;
            foreach (char c in column.Trim().ToUpperInvariant())
            {
                if (c < 'A' || c > 'Z')
                {
                    throw new ArgumentException($"'{column}' ist keine Excel-Spalte.", nameof(column));
                }
                number = checked(number * 26 + (c - 'A' + 1));
            }
            return number - 1;
        }

        /// <summary>0 -> "A", 25 -> "Z", 26 -> "AA", 51 -> "AZ", 52 -> "BA" ...</summary>
        public static string ExcelColumnFromArrayIndex(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "Der Index einer Excel-Spalte ist nicht negativ.");
            }

            var sb = new StringBuilder();
            int number = index + 1;
            while (number > 0)
            {
                int rest = (number - 1) % 26;
                sb.Insert(0, (char)('A' + rest));
                number = (number - 1) / 26;
            }
            return sb.ToString();
        }
    }
}
