// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.TransformationValueMapperErrorHandeling (the maker's WPF framework, not available):
// what a value-mapping transformation does with a value it has no mapping for.
namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public enum TransformationValueMapperErrorHandeling
    {
        ReturnInput,
        Exception,
        FallbackValueProperty
    }
}
