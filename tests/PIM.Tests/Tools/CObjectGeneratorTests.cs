using System;
using System.IO;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    public class CObjectGeneratorTests : IDisposable
    {
        private readonly User user;

        public CObjectGeneratorTests()
        {
            Database.Connect();
            user = new User { Username = "cobjgen-" + Guid.NewGuid().ToString("N"), PasswordSalt = "salz", UserRole = UserRole.Normal, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
        }

        public void Dispose()
        {
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.ID), Operator.Equal, user.ID),
            });
        }

        [Fact]
        public void CObjectGenerator_WritesTheCStructsOfThePimTypes()
        {
            var dir = PimToolsRun.NewFolder();

            // logged in as the Editor launches tools: the password encrypted, passwordtype=PIM
            var run = PimToolsRun.Run("command=CObjectGenerator", "user=" + user.Username,
                "password=" + de.BrileTia.PIM.Tools.Password.PasswortTool.Encrypt("geheim"), "passwordtype=PIM", "out=" + dir);

            Assert.True(run.ExitCode == 0, run.Output);
            var structs = File.ReadAllText(Path.Combine(dir, "PIMStructs.h"));
            Assert.Contains("struct tagPIM_GLN\n\t{\n\t\t__int64 id;\n\t\t__int64 glnnummer;\n\t\tchar labelName[256];", structs.Replace("\r", ""));
            Assert.Contains("\t\tLPPIM_ARTIKELVARIATION_LIST variations;", structs);
            Assert.Contains("PIM_URL_GENERATOR_COUNTRIES(char* buffer, int bufferLength);", File.ReadAllText(Path.Combine(dir, "URLGenerator.h")));
        }

        [Fact]
        public void CObjectGenerator_RefusesAWrongPassword()
        {
            var dir = PimToolsRun.NewFolder();

            var run = PimToolsRun.Run("command=CObjectGenerator", "user=" + user.Username, "password=falsch", "out=" + dir);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Passwort falsch!", run.Output);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void JsonResponseTreeGenerator_PrintsTheNestedLists()
        {
            var run = PimToolsRun.Run("command=JsonResponseTreeGenerator");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Artikel\n╚═> merkmale: List/Array Merkmal\n╚═> variations: List/Array ArtikelVariation\n    ╚═> merkmale: List/Array Merkmal\n    ╚═> pictures: List/Array String\n", run.Output.Replace("\r", ""));
            Assert.Contains("Lieferant\n╚═> glns: List/Array GLN\n", run.Output.Replace("\r", ""));
        }
    }
}
