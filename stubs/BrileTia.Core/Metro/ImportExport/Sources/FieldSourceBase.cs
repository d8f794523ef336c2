// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.Sources.FieldSourceBase (the maker's framework, not available): where an import field takes its value from.
namespace de.BrileTia.Metro.Dialogs.ImportExport.Sources
{
    public abstract class FieldSourceBase
    {
        public abstract object GetValue(System.Collections.Generic.IDictionary<string, object> row);
    }
}
