// Stand-in for de.BrileTia.Metro.Dialogs.CSVExportDialog (the maker's framework, not available): asks for a file and
// writes the items into it, a header of the mapped fields and one line per item.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using de.BrileTia.Core.Mapper;
using Microsoft.Win32;

namespace de.BrileTia.Metro.Dialogs
{
    public static class CSVExportDialog
    {
        public static void Export(IEnumerable items, char separator)
        {
            var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv" };
            if (dlg.ShowDialog() != true)
                return;

            File.WriteAllText(dlg.FileName, ToCsv(items, separator), new UTF8Encoding(true));
        }

        /// <summary>The header (the mapped fields of the first item's type) and one line per item; quoted where needed.</summary>
        public static string ToCsv(IEnumerable items, char separator)
        {
            var list = items?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();
            var sb = new StringBuilder();
            if (list.Count == 0)
                return string.Empty;

            var fields = TypeMap.Get(list[0].GetType()).Fields.Where(f => f.Property.CanRead).ToList();
            string Quote(string value)
            {
                value = value ?? string.Empty;
                return value.IndexOfAny(new[] { separator, '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            sb.AppendLine(string.Join(separator.ToString(), fields.Select(f => Quote(f.Property.Name))));
            foreach (var item in list)
                sb.AppendLine(string.Join(separator.ToString(), fields.Select(f => Quote(System.Convert.ToString(f.Property.GetValue(item), CultureInfo.CurrentCulture)))));
            return sb.ToString();
        }
    }
}
