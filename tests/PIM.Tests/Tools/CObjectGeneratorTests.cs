using System;
using System.IO;
using de.BrileTia.PIM.Objects;
using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    public class CObjectGeneratorTests : IDisposable
    {
        private readonly User user;

        public CObjectGeneratorTests()
        {
            user = Database.AddUser("cobjgen-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose() => Database.DeleteUser(user);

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
