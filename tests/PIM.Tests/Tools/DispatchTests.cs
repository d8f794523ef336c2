using de.BrileTia.Core;
using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    public class DispatchTests
    {
        [Fact]
        public void Command_FindsToolsByNameOrIndex()
        {
            var byName = PimToolsRun.Run("command=beenden");
            Assert.True(byName.ExitCode == 0, byName.Output);
            Assert.Contains("Beenden", byName.Output);

            Assert.Equal(0, PimToolsRun.Run("command=0").ExitCode);

            var unknown = PimToolsRun.Run("command=GibtEsNicht");
            Assert.Equal(1, unknown.ExitCode);
            Assert.Contains("Tool nicht gefunden!", unknown.Output);
        }

        [Fact]
        public void PasswortTool_EncryptsWhatItDecrypts()
        {
            var run = PimToolsRun.RunWithInput("geheim\n\n", "command=Passwort verschlüsseler");

            Assert.Equal(0, run.ExitCode);
            var secret = run.Output.Substring(run.Output.IndexOf("Passwort: ") + 10).Split('\r', '\n')[0];
            Assert.Equal("geheim", de.BrileTia.PIM.Tools.Password.PasswortTool.Decrypt(secret));
        }

        [Fact]
        public void CommandLineArguments_AreKeyValueWords()
        {
            var args = CommandLineArgument.ParseRaw("\"command=AnreicherungV2\" \"beschreibung=zwei Worte\" password=YWJj== console connections=4");

            Assert.Equal("AnreicherungV2", args.ValueAs<string>("COMMAND"));
            Assert.Equal("zwei Worte", args.ValueAs<string>("beschreibung"));
            Assert.Equal("YWJj==", args.ValueAs<string>("password"));
            Assert.True(args.ContainsKey("console"));
            Assert.Equal("", args.ValueAs<string>("console"));
            Assert.Equal(4, args.ValueAs<int>("connections"));
            Assert.False(args.TryGetValue("beschreibung", out int _));
            Assert.Null(args.ValueAs<string>("fehlt"));
        }
    }
}
