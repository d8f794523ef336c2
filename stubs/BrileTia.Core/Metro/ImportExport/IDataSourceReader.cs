// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.DataSource.IDataSourceReader (the maker's framework, not available): the file an import reads.
namespace de.BrileTia.Metro.Dialogs.ImportExport.DataSource
{
    public interface IDataSourceReader
    {
        string FileName { get; }

        /// <summary>The column names of the file.</summary>
        System.Collections.Generic.IEnumerable<string> FieldNames { get; }

        /// <summary>What the reader reads from (a CSVDataSource for files).</summary>
        object DataSource { get; }
    }
}
