// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.DataSource.CSVDataSource (the maker's framework, not available): the CSV file an import reads.
namespace de.BrileTia.Metro.Dialogs.ImportExport.DataSource
{
    public class CSVDataSource
    {
        public CSVDataSource(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }
}
