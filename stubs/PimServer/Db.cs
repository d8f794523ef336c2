// Stand-in of the PIM web server: its access to the PIM database (MariaDB lspim, the tables of 002_PIMData/sql/schema.sql).
using System.Collections.Generic;
using MySqlConnector;

namespace PimServer
{
    public class Db
    {
        private readonly string connectionString;

        public Db(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var cmd = Command(connection, sql, parameters);
            return cmd.ExecuteNonQuery();
        }

        public long Insert(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var cmd = Command(connection, sql, parameters);
            cmd.ExecuteNonQuery();
            return cmd.LastInsertedId;
        }

        /// <summary>The first column of every row.</summary>
        public List<T> Column<T>(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var cmd = Command(connection, sql, parameters);
            using var reader = cmd.ExecuteReader();
            var result = new List<T>();
            while (reader.Read())
                result.Add(reader.GetFieldValue<T>(0));
            return result;
        }

        /// <summary>The values of the first row; null if there is none.</summary>
        public object[] Row(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = Open();
            using var cmd = Command(connection, sql, parameters);
            using var reader = cmd.ExecuteReader();
            if (!reader.Read())
                return null;
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            return values;
        }

        private MySqlConnection Open()
        {
            var connection = new MySqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, (string Name, object Value)[] parameters)
        {
            var cmd = new MySqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                cmd.Parameters.AddWithValue(name, value);
            return cmd;
        }
    }
}
