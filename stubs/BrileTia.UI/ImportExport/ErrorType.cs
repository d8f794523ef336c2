// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.ErrorType (the maker's WPF framework, not available): an Error stops the import, a Warning does not.
namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public enum ErrorType
    {
        Warning,
        Error
    }
}
