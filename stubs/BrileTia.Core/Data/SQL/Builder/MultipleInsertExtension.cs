// Stand-in for the multiple-insert list extension of de.BrileTia.Data.SQL.Builder (the maker's framework, not available):
// list.ToInsertBuilder(isMultipleInsert: true), one INSERT with a row for each object.
using System.Collections.Generic;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Data.SQL.Builder
{
    public static class MultipleInsertExtension
    {
        /// <summary>One INSERT with a row for each object (rows are always sent together; isMultipleInsert only names the call).</summary>
        public static InsertIntoBuilder ToInsertBuilder<T>(this IEnumerable<T> items, bool isMultipleInsert, bool includePrimaryKeys = false) where T : MappableObject
        {
            return MappableObjectListExtension.ToInsertBuilder(items, includePrimaryKeys);
        }
    }
}
