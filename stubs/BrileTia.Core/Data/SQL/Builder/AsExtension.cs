// Stand-in for the As(...) extension of de.BrileTia.Data.SQL.Builder (the maker's framework, not available):
// a select as a derived table (or subquery field) with an alias.
namespace de.BrileTia.Data.SQL.Builder
{
    public static class AsExtension
    {
        public static SubqueryField As(this SelectBuilder select, string alias)
        {
            return new SubqueryField(select, alias);
        }
    }
}
