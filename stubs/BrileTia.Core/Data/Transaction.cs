// Stand-in for the transactions of de.BrileTia.Data (ITransactionCommandExecutor, ConnectionHandler.SqlUseTransaction;
// the maker's framework, not available): runs the SQL builder's commands inside one database transaction.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.Data
{
    public interface ICommandExecutor
    {
        long ExecuteNonQuery(Command command);

        T ExecuteScalar<T>(Command command);
    }

    public interface ITransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction> : ICommandExecutor
        where TConnection : DbConnection
        where TCommand : DbCommand
        where TDataReader : DbDataReader
        where TTransaction : DbTransaction
    {
        TConnection Connection { get; }

        TTransaction Transaction { get; }

        void Commit();

        void Rollback();

        void ExecuteMap<T>(Command command, Func<T, bool> row) where T : IMappable, new();

        TList ExecuteMapAll<TList, T>(Command command) where TList : ICollection<T>, new() where T : IMappable, new();

        List<T> ExecuteMapAll<T>(Command command) where T : IMappable, new();

        T ExecuteMapSingle<T>(Command command) where T : class, IMappable, new();
    }

    /// <summary>One open transaction on one connection; Commit/Rollback end it (a second end does nothing).</summary>
    public class TransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction> : ITransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction>
        where TConnection : DbConnection
        where TCommand : DbCommand, new()
        where TDataReader : DbDataReader
        where TTransaction : DbTransaction
    {
        public TransactionCommandExecutor(TConnection connection, IsolationLevel isolationLevel)
        {
            Connection = connection;
            Transaction = (TTransaction)connection.BeginTransaction(isolationLevel);
        }

        public TConnection Connection { get; }

        public bool IsFinished { get; private set; }

        public TTransaction Transaction { get; }

        public void Commit()
        {
            if (!IsFinished)
            {
                IsFinished = true;
                Transaction.Commit();
            }
        }

        public void Rollback()
        {
            if (!IsFinished)
            {
                IsFinished = true;
                Transaction.Rollback();
            }
        }

        private T Use<T>(Command command, Func<TCommand, T> run)
        {
            if (IsFinished)
            {
                throw new InvalidOperationException("Transaction has already been rolled back or is not pending");
            }
            var sql = command.ToSql();
            using (var cmd = new TCommand { Connection = Connection, Transaction = Transaction, CommandText = sql.Sql.ToString() })
            {
                foreach (var p in sql.Parameters)
                {
                    var parameter = cmd.CreateParameter();
                    parameter.ParameterName = p.Key;
                    parameter.Value = p.Value ?? DBNull.Value;
                    cmd.Parameters.Add(parameter);
                }
                return run(cmd);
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

        public void ExecuteMap<T>(Command command, Func<T, bool> row) where T : IMappable, new()
        {
            Use(command, cmd =>
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        ((MappableObject)(object)item).Map(new ColumnValueSource(reader), MapConversionFlags.Convert);
                        if (!row(item))
                        {
                            break;
                        }
                    }
                }
                return 0;
            });
        }

        public TList ExecuteMapAll<TList, T>(Command command) where TList : ICollection<T>, new() where T : IMappable, new()
        {
            var list = new TList();
            ExecuteMap<T>(command, item =>
            {
                list.Add(item);
                return true;
            });
            return list;
        }

        public List<T> ExecuteMapAll<T>(Command command) where T : IMappable, new() => ExecuteMapAll<List<T>, T>(command);

        public T ExecuteMapSingle<T>(Command command) where T : class, IMappable, new()
        {
            var list = ExecuteMapAll<List<T>, T>(command);
            return list.Count > 0 ? list[0] : null;
        }
    }

    public abstract partial class ConnectionHandlerBase<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder>
    {
        /// <summary>
        /// Runs the action in a transaction on a connection of its own. autoCommit: commit when the action returns
        /// (otherwise the action commits itself; what it leaves open is rolled back). An exception rolls back and is rethrown.
        /// </summary>
        public void UseTransaction(Action<ITransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction>> action, IsolationLevel isolationLevel = IsolationLevel.Unspecified, bool autoCommit = true)
        {
            Connect();
            var connection = connections.Take();
            try
            {
                var executor = new TransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction>(connection, isolationLevel);
                try
                {
                    action(executor);
                    if (autoCommit)
                    {
                        executor.Commit();
                    }
                    else
                    {
                        executor.Rollback();
                    }
                }
                catch
                {
                    executor.Rollback();
                    throw;
                }
            }
            finally
            {
                connections.Add(connection);
            }
        }
    }

    public abstract partial class ConnectionHandler<TConnection, TCommand, TDataReader, TTransaction, TConnectionStringBuilder>
    {
        public static bool CurrentIsValid => Current != null;

        public static void SqlUseTransaction(Action<ITransactionCommandExecutor<TConnection, TCommand, TDataReader, TTransaction>> action, IsolationLevel isolationLevel = IsolationLevel.Unspecified, bool autoCommit = true)
            => Current.UseTransaction(action, isolationLevel, autoCommit);
    }

    public static partial class ConnectionHandler
    {
        public static void SqlUseTransaction(Action<ITransactionCommandExecutor<global::MySqlConnector.MySqlConnection, global::MySqlConnector.MySqlCommand, global::MySqlConnector.MySqlDataReader, global::MySqlConnector.MySqlTransaction>> action, IsolationLevel isolationLevel = IsolationLevel.Unspecified, bool autoCommit = true)
            => ConnectionHandler<global::MySqlConnector.MySqlConnection, global::MySqlConnector.MySqlCommand, global::MySqlConnector.MySqlDataReader, global::MySqlConnector.MySqlTransaction, global::MySqlConnector.MySqlConnectionStringBuilder>.SqlUseTransaction(action, isolationLevel, autoCommit);
    }
}
