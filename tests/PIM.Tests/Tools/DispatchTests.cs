using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    public class DispatchTests
    {
        [Fact]
        public void Command_FindsToolsByNameOrIndex()
        {
            // The tool is found by its name written in lower case.
            var byName = PimToolsRun.Run("command=beenden");
            Assert.True(byName.ExitCode == 0, byName.Output);
            Assert.Contains("Beenden", byName.Output);

            // Index 0 selects the first tool.
            Assert.Equal(0, PimToolsRun.Run("command=0").ExitCode);

            var unknown = PimToolsRun.Run("command=GibtEsNicht");
            // An unknown command ends with exit code 1.
            Assert.Equal(1, unknown.ExitCode);
            Assert.Contains("Tool nicht gefunden!", unknown.Output);
        }

        [Fact]
        public void Menu_WithoutCommand_RunsTheChosenTool()
        {
            // Without a command the menu appears; "0" plus Enter chooses the first tool.
            var run = PimToolsRun.RunInTerminal(new string[0], PimToolsRun.Step.Keys("ESC = Abbrechen): ", "0\r"));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("JsonResponseTreeGenerator", run.Output);
            // Only the text after the prompt counts, that is the output of the chosen tool, not
            // the menu listing.
            Assert.Contains("Einstellungen", run.Output.Substring(run.Output.IndexOf("ESC = Abbrechen")));
        }
    }
}
