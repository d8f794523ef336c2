// Stand-in for CSVUtility.SplitCSV of de.BrileTia.Core.IO (the maker's framework, not available): the cells of one CSV line.
using System.Collections.Generic;
using System.IO;

namespace de.BrileTia.Core.IO
{
    public static partial class CSVUtility
    {
        /// <summary>The cells of a CSV record held in a string (quotes may hold separators); an empty list for null.</summary>
        public static List<string> SplitCSV(string line, char separator)
        {
            if (line == null)
                return new List<string>();

            using (var reader = new StringReader(line))
                return ReadNextCSVLine(reader, separator) ?? new List<string>();
        }
    }
}
