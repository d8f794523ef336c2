// Stand-in for the list extensions of de.BrileTia.Core.Mapper (the maker's framework, not available):
// one insert command for several objects of one type.
using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.Core.Mapper
{
    public static class MappableObjectListExtension
    {
        /// <summary>REPLACE INTO with a row for each object (keys included); no object: a command that does nothing.</summary>
        public static InsertIntoBuilder ToReplaceInsertBuilder<T>(this IEnumerable<T> items, bool includePrimaryKeys = true) where T : MappableObject
        {
            return new InsertIntoBuilder
            {
                Mode = InsertMode.Replace,
                TableName = new TableName(MappableObject.GetTableName(typeof(T))),
                Rows = items.Select(i => i.ToReplaceInsertBuilder(includePrimaryKeys).Values).ToList(),
            };
        }

        /// <summary>INSERT with a row for each object.</summary>
        public static InsertIntoBuilder ToInsertBuilder<T>(this IEnumerable<T> items, bool includePrimaryKeys = false) where T : MappableObject
        {
            return new InsertIntoBuilder
            {
                TableName = new TableName(MappableObject.GetTableName(typeof(T))),
                Rows = items.Select(i => i.ToInsertBuilder(includePrimaryKeys).Values).ToList(),
            };
        }

        /// <summary>INSERT IGNORE with a row for each object.</summary>
        public static InsertIntoBuilder ToInsertIgnoreBuilder<T>(this IEnumerable<T> items, bool includePrimaryKeys = false) where T : MappableObject
        {
            return new InsertIntoBuilder
            {
                Mode = InsertMode.Ignore,
                TableName = new TableName(MappableObject.GetTableName(typeof(T))),
                Rows = items.Select(i => i.ToInsertBuilder(includePrimaryKeys).Values).ToList(),
            };
        }
    }
}
