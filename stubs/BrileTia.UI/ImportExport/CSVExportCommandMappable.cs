// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.CSVExportCommandMappable<T,TValue> (the maker's framework, not available):
// writes the mapped columns of a list's items to a CSV file the user picks.
using System;
using System.IO;
using System.Linq;
using System.Text;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.UI;
using Microsoft.Win32;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class CSVExportCommandMappable<T, TValue> : CommandBase<object> where T : IMappable
    {
        private readonly IItemsList<T, TValue> list;

        public CSVExportCommandMappable(IItemsList<T, TValue> list)
        {
            this.list = list;
        }

        public override bool CanExecute(object parameter) => list.Items != null;

        public override void Execute(object parameter)
        {
            var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = typeof(T).Name + ".csv" };
            if (dlg.ShowDialog() != true)
            {
                return;
            }
            try
            {
                File.WriteAllText(dlg.FileName, ToCsv(), new UTF8Encoding(true));
            }
            catch (Exception ex)
            {
                MetroMessageBox.Show(ex.Message, AppEx.AppFindString("error"));
            }
        }

        /// <summary>One line per item, the mapped fields separated by ';', quoted where needed.</summary>
        public string ToCsv()
        {
            var fields = TypeMap.Get(typeof(T)).Fields.Where(f => f.Property.CanRead).ToList();
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(";", fields.Select(f => Quote(f.Name))));
            foreach (var item in list.Items.ToList())
            {
                sb.AppendLine(string.Join(";", fields.Select(f => Quote(Convert.ToString(f.Property.GetValue(item), System.Globalization.CultureInfo.CurrentCulture)))));
            }
            return sb.ToString();
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ';', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
