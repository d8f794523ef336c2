// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.Sources.FieldSourceNoAssignment (the maker's framework, not available): a field no column is assigned to.
namespace de.BrileTia.Metro.Dialogs.ImportExport.Sources
{
    public class FieldSourceNoAssignment : FieldSourceBase
    {
        public override object GetValue(System.Collections.Generic.IDictionary<string, object> row) => null;
    }
}
