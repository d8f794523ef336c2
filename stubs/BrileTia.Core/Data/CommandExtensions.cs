// Stand-in for the command extensions of de.BrileTia.Data (the maker's framework, not available):
// runs a SQL builder command on the current MySQL handler (MySqlHandler.Current).
using System;
using System.Collections.Generic;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using MySqlConnector;
using Handler = de.BrileTia.Data.MySqlConnector.MySqlHandler;

namespace de.BrileTia.Data
{
    public static class CommandExecuteExtensions
    {
        public static long ExecuteNonQuery(this Command command) => Handler.SqlExecuteNonQuery(command);

        public static T ExecuteScalar<T>(this Command command) => Handler.SqlExecuteScalar<T>(command);

        public static T ExecuteReader<T>(this Command command, Func<MySqlDataReader, T> read) => Handler.Current.ExecuteReader(command, read);

        public static List<T> ExecuteMapAll<T>(this Command command) where T : MappableObject, new() => Handler.SqlExecuteMapAll<List<T>, T>(command);

        public static T ExecuteMapSingle<T>(this Command command) where T : MappableObject, new() => Handler.SqlExecuteMapSingle<T>(command);
    }
}
