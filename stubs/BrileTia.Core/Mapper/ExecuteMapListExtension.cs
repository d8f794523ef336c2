// Stand-in for the ExecuteMap<TList, T> form of de.BrileTia.Data's transaction (the maker's framework, not available):
// maps the rows into a new list; the callback sees each object first and returns false to stop reading.
using System;
using System.Collections.Generic;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using MySqlConnector;

namespace de.BrileTia.Core.Mapper
{
    public static class ExecuteMapListExtension
    {
        public static TList ExecuteMap<TList, T>(this ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> executor, Command command, Func<T, bool> row)
            where TList : ICollection<T>, new()
            where T : IMappable, new()
        {
            var list = new TList();
            executor.ExecuteMap<T>(command, item =>
            {
                list.Add(item);
                return row(item);
            });
            return list;
        }
    }
}
