using System.Linq;
using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    public class FormatGeneratorTests
    {
        [Fact]
        public void AnreicherungFormatGenerator_WritesColumnsOfTheChosenFormatAsCsv()
        {
            // The extra "csv" argument switches the output from the table to "column;name" lines.
            var run = PimToolsRun.Run("command=AnreicherungFormatGenerator", "format=lanravelbestand", "csv");

            Assert.True(run.ExitCode == 0, run.Output);
            // Trailing '\r' is cut so the whole-line compares also hold with CRLF output.
            var lines = run.Output.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            Assert.Contains(";\"LanravelBestand", lines);
            Assert.Contains("A;Marke", lines);
            Assert.Contains("M;EAN", lines);
            Assert.Contains("V;MM1 Hauptgruppe (Kurztext + Langtext)", lines);
            Assert.Contains("AF;Bildlinks", lines);
            Assert.DoesNotContain("Upload", run.Output);
        }

        [Fact]
        public void AnreicherungFormatGenerator_TableLinesUpFormatsByExcelColumn()
        {
            var run = PimToolsRun.Run("command=AnreicherungFormatGenerator");

            Assert.True(run.ExitCode == 0, run.Output);
            // Table rows start with "| ". Each cell is trimmed and the row rejoined, so "| K  | a
            // | b |" becomes "|K|a|b|" and the padding width does not matter.
            var rows = run.Output.Split('\n')
                .Where(l => l.StartsWith("| "))
                .Select(l => string.Join("|", l.Split('|').Select(c => c.Trim())))
                .ToList();
            Assert.Contains("|K|MM1 Hauptgruppe (Kurztext)|Farbe Suche I|", rows);
            Assert.Contains("|AA|SKU2|MM6 Farbe (Kurztext + Langtext)|", rows);
            // The empty cell: in column AF only the second format has a field.
            Assert.Contains("|AF||Bildlinks|", rows);
        }
    }
}
