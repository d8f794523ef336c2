// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.CSVImportDialog (the maker's WPF framework, not available), in both
// forms its callers use: a subclass that names its TargetFields and imports each row (ImportRow), or a dialog over a
// DataTargetBase. A plain WPF window asks for a CSV file whose first line names the fields; each row's values, converted
// to the fields' types, go to ImportRow. No Window itself (the window is made in ShowDialog).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.Metro.Dialogs.ImportExport.DataTarget;
using Microsoft.Win32;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class CSVImportDialog
    {
        private readonly DataTargetBase target;

        protected CSVImportDialog()
        {
        }

        public CSVImportDialog(DataTargetBase target)
        {
            this.target = target;
        }

        public string Title { get; set; } = "CSV Import";

        protected virtual bool ParallelImport => target?.ParallelImport ?? false;

        protected virtual TargetFieldCollection TargetFields => target?.TargetFields ?? new TargetFieldCollection(Enumerable.Empty<TargetField>());

        protected virtual void ImportRow(Dictionary<string, object> values, TargetFieldCollection targetFields)
        {
            target.ImportRow(values);
        }

        /// <summary>Shows the window; true when a file was imported without errors.</summary>
        public bool? ShowDialog()
        {
            bool? result = null;
            var targetFields = TargetFields;
            var path = new TextBox { MinWidth = 400 };
            var browse = new Button { Content = "...", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(8, 0, 8, 0) };
            var import = new Button { Content = "Importieren", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 2, 8, 2) };
            var status = new TextBlock { Margin = new Thickness(0, 8, 0, 8), TextWrapping = TextWrapping.Wrap, MaxWidth = 600 };
            var top = new DockPanel();
            DockPanel.SetDock(browse, Dock.Right);
            top.Children.Add(browse);
            top.Children.Add(path);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "CSV-Datei (Spalten: " + string.Join(", ", targetFields.Select(f => f.Name)) + ")" });
            panel.Children.Add(top);
            panel.Children.Add(status);
            panel.Children.Add(import);
            var window = new Window { Title = Title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };

            browse.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog { Filter = "CSV (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*" };
                if (dialog.ShowDialog(window) == true)
                {
                    path.Text = dialog.FileName;
                }
            };
            import.Click += (s, e) =>
            {
                if (!System.IO.File.Exists(path.Text))
                {
                    status.Text = "Datei nicht gefunden!";
                    return;
                }
                var errors = ImportFile(path.Text, targetFields, out int count);
                result = errors.Count == 0;
                status.Text = $"{count} Zeilen gelesen, {errors.Count} Fehler." + string.Concat(errors.Take(10).Select(x => Environment.NewLine + x));
            };
            window.ShowDialog();
            return result;
        }

        private List<string> ImportFile(string fileName, TargetFieldCollection targetFields, out int count)
        {
            var file = new CSVDataSourceReader(fileName);
            var missing = targetFields.Where(f => !file.FieldNames.Contains(f.Name)).Select(f => f.Name).ToList();
            if (missing.Count > 0)
            {
                count = 0;
                return new List<string> { "Spalten fehlen: " + string.Join(", ", missing) };
            }
            return ImportRows(file, ParallelImport, row => ImportRow(targetFields.ToDictionary(f => f.Name, f => ToFieldType(row[f.Name], f.Type)), targetFields), out count);
        }

        /// <summary>Each row of the file to importRow (in parallel when asked); the errors with their line.</summary>
        internal static List<string> ImportRows(CSVDataSourceReader file, bool parallel, Action<Dictionary<string, object>> importRow, out int count)
        {
            var errors = new ConcurrentBag<string>();
            var rows = file.ReadRows().Select((row, i) => (row, line: i + 2)).ToList();
            void Row((Dictionary<string, object> row, int line) item)
            {
                try
                {
                    importRow(item.row);
                }
                catch (Exception ex)
                {
                    errors.Add($"Zeile {item.line}: {ex.Message}");
                }
            }
            if (parallel)
            {
                Parallel.ForEach(rows, Row);
            }
            else
            {
                rows.ForEach(Row);
            }
            count = rows.Count;
            return errors.OrderBy(e => e).ToList();
        }

        private static object ToFieldType(object value, Type type)
        {
            if (value == null || (value is string s && s.Length == 0))
            {
                return null;
            }
            var t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsInstanceOfType(value) ? value : Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }
}
