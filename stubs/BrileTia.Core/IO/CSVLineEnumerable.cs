// Stand-in for de.BrileTia.Core.IO.CSVLineEnumerable (the maker's framework, not available): the CSV records of a reader, one list of fields each.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace de.BrileTia.Core.IO
{
    public class CSVLineEnumerable : IEnumerable<List<string>>
    {
        private readonly TextReader reader;
        private readonly char separator;

        public CSVLineEnumerable(TextReader reader, char separator)
        {
            this.reader = reader;
            this.separator = separator;
        }

        /// <summary>Reads the records on (a second enumeration goes on where the first stopped).</summary>
        public IEnumerator<List<string>> GetEnumerator()
        {
            List<string> line;
            while ((line = reader.ReadNextCSVLine(separator)) != null)
            {
                yield return line;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
