using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using UserHelper = de.BrileTia.PIM.Data.UserHelper;
using MySqlConnector;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests
{
    public class LoginTests
    {
        public LoginTests()
        {
            Database.Connect();
            // User limits go first, since they refer to users; each test starts with no users.
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<UserLieferantenEinschraenkung>() });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<User>() });
        }

        private static User AddUser(string name, string password, bool active, UserRole role, SupplierAccessLimitType limit = SupplierAccessLimitType.None)
        {
            var user = new User
            {
                Username = name,
                PasswordSalt = "salt-" + name,
                UserRole = role,
                IsActive = active,
                LimitSupplierAccess = limit,
            };
            // The hash depends on the per-user salt, so the same password stores differently for
            // two users.
            user.Passwort = User.GenerateUserPasswordHash(password, user.PasswordSalt);
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
            return user;
        }

        [Fact]
        public void Login_AcceptsTheRightPasswordOnly()
        {
            var id = AddUser("anna", "geheim", true, UserRole.Admin).ID;

            // UserRole.Normal is the lowest role allowed; an Admin passes it.
            var ok = UserHelper.Login("anna", "geheim", UserRole.Normal, null);
            Assert.True(ok.Success, ok.FailMessage);
            Assert.Equal(id, ok.User.ID);
            Assert.Equal(UserRole.Admin, ok.User.UserRole);
            // A user without a supplier limit gets null, not an empty list.
            Assert.Null(ok.UserSupplierAccessLimit);

            var wrong = UserHelper.Login("anna", "falsch", UserRole.Normal, null);
            Assert.False(wrong.Success);
            Assert.Equal("Passwort falsch!", wrong.FailMessage);

            Assert.Equal("Username nicht gefunden!", UserHelper.Login("niemand", "geheim", UserRole.Normal, null).FailMessage);
        }

        [Fact]
        public void Login_RefusesInactiveUsersAndTooLowRoles()
        {
            AddUser("inaktiv", "pw", false, UserRole.Admin);
            AddUser("normal", "pw", true, UserRole.Normal);

            Assert.False(UserHelper.Login("inaktiv", "pw", UserRole.Normal, null).Success);
            // A Normal user is refused where Admin is required.
            Assert.False(UserHelper.Login("normal", "pw", UserRole.Admin, null).Success);
            Assert.True(UserHelper.Login("normal", "pw", UserRole.Normal, null).Success);
        }

        [Fact]
        public void Login_ReturnsTheSuppliersOfALimitedUser()
        {
            var user = AddUser("begrenzt", "pw", true, UserRole.Normal, SupplierAccessLimitType.WhiteList);
            // The limit row is read back as a list of supplier IDs at login.
            ConnectionHandler.SqlExecuteNonQuery(new UserLieferantenEinschraenkung { IDUser = user.ID, IDLieferant = 7 }.ToInsertBuilder(true));

            var result = UserHelper.Login("begrenzt", "pw", UserRole.Normal, null);

            Assert.True(result.Success, result.FailMessage);
            Assert.Equal(new[] { 7L }, result.UserSupplierAccessLimit.ToArray());
        }

        [Fact]
        public void Login_TheServiceUserNeedsItsStoredPassword()
        {
            // That password lets the name in neither before its row exists nor after; only the
            // stored hash counts.
            Assert.False(UserHelper.Login("selritia", "<SERVICE_PASSWORD>", UserRole.Normal, null).Success);

            AddUser("selritia", "dienst", true, UserRole.SERVICE);

            Assert.False(UserHelper.Login("selritia", "<SERVICE_PASSWORD>", UserRole.Normal, null).Success);
            var ok = UserHelper.Login("selritia", "dienst", UserRole.Normal, null);
            Assert.True(ok.Success, ok.FailMessage);
            Assert.Equal(UserRole.SERVICE, ok.User.UserRole);
        }

        [Fact]
        public void SupplierLimit_AnEmptyBlacklistExcludesNothing()
        {
            var user = AddUser("schwarz", "pw", true, UserRole.Normal, SupplierAccessLimitType.BlackList);
            var login = UserHelper.Login("schwarz", "pw", UserRole.Normal, null);

            var sb = new SelectBuilder { Fields = Field.All, From = TableName.FromMappableObject<User>() }
                .AddSupplierLimit<User>(nameof(User.ID), login.UserSupplierAccessLimit, login.User.LimitSupplierAccess);

            // With an empty blacklist, the user's own row is still found.
            Assert.Equal(new[] { user.ID }, ConnectionHandler.SqlExecuteMapAll<List<User>, User>(sb).Select(u => u.ID).ToArray());
        }
    }
}
