using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace de.BrileTia.PIM.Tests
{
    /// <summary>Connects the data library to the local MariaDB (database lspim, made by .ci/db-setup) the way the programs do.</summary>
    public static class Database
    {
        /// <summary>
        /// Shared by all tests of the assembly; the assembly attribute above turns off parallel
        /// test runs, so the null check in Connect is not raced.
        /// </summary>
        private static MySqlHandler handler;

        /// <summary>
        /// Connects once per test run; later calls return the same handler.
        /// </summary>
        public static MySqlHandler Connect()
        {
            if (handler == null)
            {
                var settings = new Settings { ServerEndpointName = PimServerConnectionpoints.LocalServerAndDBName };
                handler = new MySqlHandler(settings);
                handler.Connect();
            }
            return handler;
        }

        /// <summary>An active user with the password "geheim".</summary>
        public static User AddUser(string name)
        {
            Connect();
            // The fixed salt makes the stored hash the same for every test user with the password
            // "geheim".
            var user = new User { Username = name, PasswordSalt = "salz", UserRole = UserRole.Normal, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            // The return value of the insert is taken as the new row's ID.
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
            return user;
        }

        public static void DeleteUser(User user)
        {
            // Deletes by ID only, so the user must come from AddUser or carry its ID.
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.ID), Operator.Equal, user.ID),
            });
        }
    }
}
