using System;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using Xunit;

namespace de.BrileTia.PIM.Tests
{
    public class DataTests
    {
        [Fact]
        public void MySqlHandler_ASecondHandlerWithoutSetCurrent_LeavesStaticQueriesOnTheCurrentOne()
        {
            Database.Connect();
            var user = Database.AddUser("data-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (new MySqlHandler(new MySQLConnectionInfo("127.0.0.1", "niemand", "", "lspim", 1, false), 1, false))
                {
                    Assert.Equal(user.ID, MySqlHandler.SqlExecuteMapSingleSelectAll<User>(FieldValueComparer.FromMappableObject<User>(nameof(User.ID), Operator.Equal, user.ID)).ID);
                }
            }
            finally
            {
                // Runs even when the assertion fails, so no test user is left behind.
                Database.DeleteUser(user);
            }
        }
    }
}
