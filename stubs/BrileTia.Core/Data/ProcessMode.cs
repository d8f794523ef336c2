// Stand-in for de.BrileTia.Data.ProcessMode (the maker's framework, not available): what a command does with a row.
namespace de.BrileTia.Data
{
    public enum ProcessMode
    {
        Insert,
        Update,
        Delete,
    }
}
