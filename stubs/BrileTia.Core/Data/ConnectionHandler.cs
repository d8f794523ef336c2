// Stand-in for de.BrileTia.Data.ConnectionHandler and de.BrileTia.Data.MySqlConnector.MySqlHandler
// (the maker's framework, not available): a set of open connections that runs the SQL builder's commands
// with their parameters and maps the rows to objects.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.Data
{
    public abstract partial class ConnectionHandlerBase<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder>
        where TConnection : DbConnection, new()
        where TCommand : DbCommand, new()
        where TDataReader : DbDataReader
        where TTransaction : DbTransaction
        where TConnectionStringBuilder : DbConnectionStringBuilder
    {
        private readonly BlockingCollection<TConnection> connections = new BlockingCollection<TConnection>();
        private int openCount;

        protected ConnectionHandlerBase(bool setCurrent)
        {
            if (setCurrent)
            {
                ConnectionHandler<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder>.Current = this;
            }
        }

        public virtual int ConnectionCount => 1;

        /// <summary>Raised for each command made, before it runs (e.g. to set its CommandTimeout).</summary>
        public event EventHandler<CommandCreationEventArgs> CommandCreation;

        public class CommandCreationEventArgs : EventArgs
        {
            public CommandCreationEventArgs(TCommand dbCommand)
            {
                DbCommand = dbCommand;
            }

            public TCommand DbCommand { get; }
        }

        protected abstract TConnectionStringBuilder GetConnectionStringBuilder();

        /// <summary>Opens ConnectionCount connections; hands (index, connection) to connected after each opens.</summary>
        public void Connect(Action<int, TConnection> connected = null)
        {
            while (openCount < ConnectionCount)
            {
                var connection = new TConnection { ConnectionString = GetConnectionStringBuilder().ConnectionString };
                connection.Open();
                connections.Add(connection);
                connected?.Invoke(openCount, connection);
                openCount++;
            }
        }

        protected T Use<T>(Command command, Func<TCommand, T> run)
        {
            Connect();
            var connection = connections.Take();
            try
            {
                var sql = command.ToSql();
                using (var cmd = new TCommand { Connection = connection, CommandText = sql.Sql.ToString() })
                {
                    foreach (var p in sql.Parameters)
                    {
                        var parameter = cmd.CreateParameter();
                        parameter.ParameterName = p.Key;
                        parameter.Value = p.Value ?? DBNull.Value;
                        cmd.Parameters.Add(parameter);
                    }
                    CommandCreation?.Invoke(this, new CommandCreationEventArgs(cmd));
                    return run(cmd);
                }
            }
            finally
            {
                connections.Add(connection);
            }
        }

        /// <summary>Runs the command; an insert returns the new ID, anything else the count of rows it changed.</summary>
        public long ExecuteNonQuery(Command command)
        {
            return Use(command, cmd => ConnectionHandler.RunNonQuery(cmd, command));
        }

        public T ExecuteScalar<T>(Command command)
        {
            return Use(command, cmd => (T)MappableObject.ConvertValue(cmd.ExecuteScalar(), typeof(T)));
        }

        public TList ExecuteMapAll<TList, T>(Command command)
            where TList : ICollection<T>, new()
            where T : MappableObject, new()
        {
            return Use(command, cmd =>
            {
                var list = new TList();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        item.Map(new ColumnValueSource(reader), MapConversionFlags.Convert);
                        list.Add(item);
                    }
                }
                return list;
            });
        }

        /// <summary>Runs the command and hands its reader to read.</summary>
        public T ExecuteReader<T>(Command command, Func<TDataReader, T> read)
        {
            return Use(command, cmd =>
            {
                using (var reader = (TDataReader)cmd.ExecuteReader())
                {
                    return read(reader);
                }
            });
        }

        public T ExecuteMapSingle<T>(Command command) where T : MappableObject, new()
        {
            var list = ExecuteMapAll<List<T>, T>(command);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>Maps the rows one by one; stops when the callback returns false.</summary>
        public void ExecuteMap<T>(Command command, Func<T, bool> row) where T : MappableObject, new()
        {
            Use(command, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        item.Map(new ColumnValueSource(reader), MapConversionFlags.Convert);
                        if (!row(item))
                        {
                            break;
                        }
                    }
                }
                return 0;
            });
        }

        /// <summary>Hands the open reader of the command to the callback.</summary>
        public void ExecuteReader(Command command, Action<TDataReader> read)
        {
            Use(command, cmd =>
            {
                using (var reader = (TDataReader)cmd.ExecuteReader())
                {
                    read(reader);
                }
                return 0;
            });
        }
    }

    /// <summary>Runs commands on the current handler; the base of the handlers (ImportTool casts MySqlHandler.Current to it).</summary>
    public abstract partial class ConnectionHandler<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder> : ConnectionHandlerBase<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder>
        where TConnection : DbConnection, new()
        where TCommand : DbCommand, new()
        where TDataReader : DbDataReader
        where TTransaction : DbTransaction
        where TConnectionStringBuilder : DbConnectionStringBuilder
    {
        protected ConnectionHandler(bool setCurrent)
            : base(setCurrent)
        {
        }

        public static ConnectionHandlerBase<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder> Current { get; internal set; }

        public static long SqlExecuteNonQuery(Command command) => Current.ExecuteNonQuery(command);
        public static T SqlExecuteScalar<T>(Command command) => Current.ExecuteScalar<T>(command);
        public static T SqlExecuteMapSingle<T>(Command command) where T : MappableObject, new() => Current.ExecuteMapSingle<T>(command);
        public static void SqlExecuteMap<T>(Command command, Func<T, bool> row) where T : MappableObject, new() => Current.ExecuteMap(command, row);
        public static void SqlExecuteReader(Command command, Action<TDataReader> read) => Current.ExecuteReader(command, read);

        public static TList SqlExecuteMapAll<TList, T>(Command command)
            where TList : ICollection<T>, new()
            where T : MappableObject, new()
            => Current.ExecuteMapAll<TList, T>(command);
    }
}

namespace de.BrileTia.Data
{
    using global::MySqlConnector;

    /// <summary>Runs commands on the current MySQL handler.</summary>
    public static partial class ConnectionHandler
    {
        /// <summary>Runs the prepared command: an insert returns the new ID, anything else the count of rows it changed.</summary>
        internal static long RunNonQuery(DbCommand cmd, Command command)
        {
            long affected = cmd.ExecuteNonQuery();
            if (command is InsertIntoBuilder)
            {
                cmd.CommandText = "SELECT LAST_INSERT_ID()";
                cmd.Parameters.Clear();
                var id = Convert.ToInt64(cmd.ExecuteScalar());
                return id != 0 ? id : affected;
            }
            return affected;
        }

        public static long SqlExecuteNonQuery(Command command) => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(command);
        public static T SqlExecuteScalar<T>(Command command) => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteScalar<T>(command);
        public static T SqlExecuteMapSingle<T>(Command command) where T : MappableObject, new() => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapSingle<T>(command);
        public static void SqlExecuteMap<T>(Command command, Func<T, bool> row) where T : MappableObject, new() => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMap(command, row);

        public static TList SqlExecuteMapAll<TList, T>(Command command)
            where TList : ICollection<T>, new()
            where T : MappableObject, new()
            => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<TList, T>(command);
    }
}

namespace de.BrileTia.Data.MySqlConnector
{
    using global::MySqlConnector;

    public abstract class MySqlHandler : ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
    {
        protected MySqlHandler(bool setCurrent)
            : base(setCurrent)
        {
        }

        public static MySqlHandler Current => ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.Current as MySqlHandler;

        public static bool CurrentIsValid => Current != null;

        public static long SqlExecuteNonQuery(Command command) => Current.ExecuteNonQuery(command);
        public static T SqlExecuteScalar<T>(Command command) => Current.ExecuteScalar<T>(command);
        public static T SqlExecuteMapSingle<T>(Command command) where T : MappableObject, new() => Current.ExecuteMapSingle<T>(command);
        public static void SqlExecuteReader(Command command, Action<MySqlDataReader> read) => Current.ExecuteReader(command, read);
        public static void SqlExecuteMap<T>(Command command, Func<T, bool> row) where T : MappableObject, new() => Current.ExecuteMap(command, row);
        public static T SqlExecuteReader<T>(Command command, Func<MySqlDataReader, T> read) => Current.ExecuteReader(command, read);

        public static TList SqlExecuteMapAll<TList, T>(Command command)
            where TList : ICollection<T>, new()
            where T : MappableObject, new()
            => Current.ExecuteMapAll<TList, T>(command);
    }
}
