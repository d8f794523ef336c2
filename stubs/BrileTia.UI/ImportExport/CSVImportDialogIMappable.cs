// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.CSVImportDialogIMappable<T> (the maker's WPF framework, not available):
// a plain WPF window that asks for a CSV file whose first line names T's mapped properties, reads each row into a T
// and hands it to ImportMappableRow; each field's settings object is shown with its edit template. The class is no Window
// itself (the window is made in ShowDialog), so that an assembly holding subclasses still loads its types where WPF is
// missing (Mono's Assembly.GetTypes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.Metro.Dialogs.ImportExport.Sources;
using Microsoft.Win32;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public abstract class CSVImportDialogIMappable<T> where T : MappableObject, new()
    {
        protected CSVImportDialogIMappable()
        {
            TargetFields = GetTargetFields();
        }

        public string Title { get; set; } = "CSV Import";

        /// <summary>The fields of T the import fills (one per mapped column; each may carry extra settings).</summary>
        public TargetFieldCollection TargetFields { get; }

        public bool SaveWindowStates { get; set; }

        /// <summary>Settings of the importing code, shown with CustomSettingsDataTemplate above the import button.</summary>
        public object CustomSettings { get; set; }

        /// <summary>
        /// The template of CustomSettings. Not typed DataTemplate: Mono loads the signatures of every method of a generic class when a subclass
        /// loads, and a WPF type there would keep every tool deriving this class from loading where WPF is missing.
        /// </summary>
        public CustomSettingsTemplate CustomSettingsDataTemplate { get; set; }

        protected virtual string OpenFileDialogFilter => "CSV (*.csv;*.txt)|*.csv;*.txt|Alle Dateien (*.*)|*.*";

        protected virtual bool ParallelImport => false;

        /// <summary>The value of a cell as it goes into the field.</summary>
        protected virtual object ConvertCellValue(object value, TargetField target) => value;

        /// <summary>True when the exception of a row was handled (the row is then not counted as an error).</summary>
        protected virtual bool HandleRowException(Exception ex, List<string> line, TargetField currentTarget, Dictionary<string, object> allValues, TargetFieldCollection targetFields) => false;

        protected virtual void PrepareImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, TargetFieldCollection targetFields)
        {
        }

        /// <summary>Checks the assignment of the file's columns to the fields; an Error stops the import.</summary>
        protected virtual void Validate(IDataSourceReader file, Dictionary<TargetField, FieldSourceBase> assignedSources, List<ICSVValidationResult> errors)
        {
        }

        protected abstract void ImportMappableRow(T obj, TargetFieldCollection targetFields);

        protected virtual void PostImport(IDataSourceReader file, Dispatcher dispatcher, IProgress progress, bool success, TargetFieldCollection targetFields)
        {
        }

        /// <summary>Shows the window; true when a file was imported without errors.</summary>
        public bool? ShowDialog()
        {
            bool? result = null;
            var path = new TextBox { MinWidth = 400 };
            var browse = new Button { Content = "...", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(8, 0, 8, 0) };
            var import = new Button { Content = "Importieren", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(8, 2, 8, 2) };
            var status = new TextBlock { Margin = new Thickness(0, 8, 0, 8), TextWrapping = TextWrapping.Wrap, MaxWidth = 600 };
            var top = new DockPanel();
            DockPanel.SetDock(browse, Dock.Right);
            top.Children.Add(browse);
            top.Children.Add(path);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "CSV-Datei (Spalten: " + string.Join(", ", TargetFields.Select(f => f.Name)) + ")" });
            panel.Children.Add(top);
            if (CustomSettingsDataTemplate != null)
            {
                panel.Children.Add(new ContentControl { Content = CustomSettings, ContentTemplate = CustomSettingsDataTemplate.ToDataTemplate(), Margin = new Thickness(0, 8, 0, 0) });
            }
            // each field's own settings, with the template the importing code gives it
            var fieldSettings = new StackPanel();
            foreach (var field in TargetFields.Where(f => f.AdditionalSettingsObjectEditTemplate is DataTemplate))
            {
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 0) };
                row.Children.Add(new TextBlock { Text = field.Name, MinWidth = 200 });
                row.Children.Add(new ContentControl { Content = field.AdditionalSettingsObject, ContentTemplate = (DataTemplate)field.AdditionalSettingsObjectEditTemplate });
                fieldSettings.Children.Add(row);
            }
            if (fieldSettings.Children.Count > 0)
            {
                panel.Children.Add(new ScrollViewer { Content = fieldSettings, MaxHeight = 300, Margin = new Thickness(0, 8, 0, 0) });
            }
            panel.Children.Add(status);
            panel.Children.Add(import);
            var window = new Window { Title = Title, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterScreen };

            browse.Click += (s, e) =>
            {
                var dialog = new OpenFileDialog { Filter = OpenFileDialogFilter };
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
                import.IsEnabled = false;
                var file = new CSVDataSourceReader(path.Text);
                var targetFields = TargetFields;
                var fieldNames = file.FieldNames.ToList();
                var assigned = targetFields.ToDictionary(f => f, f => fieldNames.Contains(f.Name) ? (FieldSourceBase)new FieldSourceColumn(f.Name) : new FieldSourceNoAssignment());
                var checks = new List<ICSVValidationResult>();
                Validate(file, assigned, checks);
                if (checks.Any(c => c.Type == ErrorType.Error))
                {
                    status.Text = string.Join(Environment.NewLine, checks.Select(c => c.Type + ": " + c.Message));
                    import.IsEnabled = true;
                    return;
                }
                PrepareImport(file, window.Dispatcher, new ImportProgress(status), targetFields);
                var errors = ImportRows(file, targetFields, assigned, out int count);
                result = errors.Count == 0;
                status.Text = $"{count} Zeilen gelesen, {errors.Count} Fehler." + string.Concat(errors.Take(10).Select(x => Environment.NewLine + x));
                PostImport(file, window.Dispatcher, null, result.Value, targetFields);
            };
            window.ShowDialog();
            return result;
        }

        private static TargetFieldCollection GetTargetFields()
        {
            return new TargetFieldCollection(MappableObject.GetMap<T>().Fields.Select(f => new TargetField(f.Name, f.Property.PropertyType)));
        }

        /// <summary>Each row into a T and to ImportMappableRow (in parallel when ParallelImport); the errors with their line.</summary>
        private List<string> ImportRows(CSVDataSourceReader file, TargetFieldCollection targetFields, Dictionary<TargetField, FieldSourceBase> assigned, out int count)
        {
            return CSVImportDialog.ImportRows(file, ParallelImport, row =>
            {
                var values = new Dictionary<string, object>();
                TargetField current = null;
                try
                {
                    foreach (var field in targetFields)
                    {
                        current = field;
                        values[field.Name] = ConvertCellValue(assigned[field].GetValue(row), field);
                    }
                    current = null;
                    var obj = new T();
                    obj.Map(values);
                    ImportMappableRow(obj, targetFields);
                }
                catch (Exception ex)
                {
                    if (!HandleRowException(ex, row.Values.Select(v => v?.ToString()).ToList(), current, values, targetFields))
                    {
                        throw;
                    }
                }
            }, out count);
        }
    }
}
