// Stand-in for the column source of de.BrileTia.Metro.Dialogs.ImportExport.Sources (the maker's framework, not available): a field filled from the file column of the same name.
namespace de.BrileTia.Metro.Dialogs.ImportExport.Sources
{
    public class FieldSourceColumn : FieldSourceBase
    {
        public FieldSourceColumn(string column)
        {
            Column = column;
        }

        public string Column { get; }

        public override object GetValue(System.Collections.Generic.IDictionary<string, object> row) => row.TryGetValue(Column, out var value) ? value : null;
    }
}
