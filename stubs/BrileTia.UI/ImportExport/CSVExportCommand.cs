// Stand-in for de.BrileTia.Metro.Dialogs.CSVExportCommand<T, TValue> (the maker's framework, not available): the spelling of
// CSVExportCommandMappable under the Dialogs namespace, exports the list's mapped items into a CSV file.
using de.BrileTia.Core.Mapper;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public class CSVExportCommand<T, TValue> : CSVExportCommandMappable<T, TValue> where T : IMappable
    {
        public CSVExportCommand(IItemsList<T, TValue> list) : base(list)
        {
        }
    }
}
