// Stand-in for the CSV reader of de.BrileTia.Metro.Dialogs.ImportExport.DataSource (the maker's framework, not available):
// a CSV file whose first line names the columns; the separator (; , or tab) is the one the first line holds most.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using de.BrileTia.Core.IO;

namespace de.BrileTia.Metro.Dialogs.ImportExport.DataSource
{
    public class CSVDataSourceReader : IDataSourceReader
    {
        public CSVDataSourceReader(string fileName)
        {
            FileName = fileName;
            var first = File.ReadLines(fileName, Encoding.UTF8).FirstOrDefault() ?? string.Empty;
            Separator = new[] { ';', ',', '\t' }.OrderByDescending(c => first.Count(x => x == c)).First();
        }

        public string FileName { get; }

        public char Separator { get; }

        public IEnumerable<string> FieldNames
        {
            get
            {
                using (var reader = new StreamReader(FileName, Encoding.UTF8))
                {
                    return (reader.ReadNextCSVLine(Separator) ?? new List<string>()).Select(x => x.Trim()).ToList();
                }
            }
        }

        public object DataSource => new CSVDataSource(FileName);

        /// <summary>The rows after the first line, each as column name → text.</summary>
        public IEnumerable<Dictionary<string, object>> ReadRows()
        {
            using (var reader = new StreamReader(FileName, Encoding.UTF8))
            {
                var header = reader.ReadNextCSVLine(Separator);
                List<string> line;
                while (header != null && (line = reader.ReadNextCSVLine(Separator)) != null)
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < header.Count && i < line.Count; i++)
                    {
                        row[header[i].Trim()] = string.IsNullOrWhiteSpace(line[i]) ? null : line[i].Trim();
                    }
                    yield return row;
                }
            }
        }
    }
}
