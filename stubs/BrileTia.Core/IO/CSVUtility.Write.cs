// Stand-in for de.BrileTia.Core.IO.CSVUtility (the maker's framework, not available): writes CSV rows; ';' is the separator when none is given.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace de.BrileTia.Core.IO
{
    public static partial class CSVUtility
    {
        public const char DefaultSeparator = ';';

        public static List<string> ReadNextCSVLine(this TextReader reader) => ReadNextCSVLine(reader, DefaultSeparator);

        /// <summary>Writes the values as one CSV line; forceQuotes quotes every value.</summary>
        public static void WriteCSVRow(this TextWriter writer, IEnumerable<string> values, char separator = DefaultSeparator, bool forceQuotes = false)
        {
            if (forceQuotes)
            {
                writer.WriteLine(string.Join(separator.ToString(), values.Select(v => "\"" + (v ?? string.Empty).Replace("\"", "\"\"") + "\"")));
            }
            else
            {
                writer.WriteLine(values.ToCSVLine(separator));
            }
        }
    }
}
