/*
 * Asks the console user for a supplier, an optional row count and offset, and a target file, then
 * writes the GTIN of each of that supplier's article variations to the file. Cancelling the
 * supplier choice or the save dialog returns false and writes nothing. The query joins Artikel to
 * ArtikelVariation, filters on the supplier ID and a non-null GTIN, and streams each mapped row to
 * the file while advancing a console progress display.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.IO;
using System.Windows.Forms;

namespace de.BrileTia.PIM.Tools.LiefGTINExport
{
    internal class LiefGTINExportTool : ToolBase
    {

        public override UserRole MinUserRole => UserRole.SERVICE;

        public override string Name => "LiefGTINExport";
        public override bool RequiresDBConnection => true;
        public override bool RequiresUser => true;

        public override string ShortInfo => "Exportiert alle GTINs einen Lieferanten.";

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var lief = CommandLineHelper.SelectLieferant();
            if (lief is null) return false;

            int? count = CommandLineHelper.EnterNumber("Anzahl", "Ohne Eingabe -> Alle");
            int? offset = null;
            // The offset is only asked for when a count was entered; with no count, every matching
            // GTIN is exported.
            if (count.HasValue) offset = CommandLineHelper.EnterNumber("Offset", defaultNumber: 0);


            // The WinForms save dialog runs on an STA thread, and Result blocks until the dialog
            // closes and yields the chosen path or null.
            var file = TaskHelper.ExecuteInSTAThread(() =>
            {
                var dialog = new SaveFileDialog()
                {
                    Filter = "CSV|*.csv",
                    FileName = $"{lief.ToString(MerkmalStringFormat.COMPOSED)}"
                };
                if (dialog.ShowDialog() != DialogResult.OK) return null;
                return dialog.FileName;
            }).Result;

            if (file is null) return false;
            Console.WriteLine("Suchen...");

            var getGtins = new SelectBuilder()
            {
                Fields = Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN)),
                From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                Where = new AndWhere()
                {
                    FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.EQUAL, lief.ID),
                    IsNull.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN)).IsNot()
                }
            };
            // The Limit is set only together with a count, for example count 500 and offset 1000
            // returns rows 1001 to 1500.
            if (count.HasValue)
                getGtins.Limit = new Limit(count.Value, offset);

            using (var progress = PimConsoleProgress.FromSelectBuilder(getGtins))
            using (var writer = new StreamWriter(File.Open(file, FileMode.Create)))
            {
                // Each mapped row advances the progress display once and writes its GTIN on a line
                // of its own, with no header row.
                ConnectionHandler.SqlExecuteMap<ArtikelVariation>(getGtins, (item) =>
                {
                    progress.Increment();
                    writer.WriteLine(item.GTIN.ToString());
                    return true;
                });
            };


            return true;

        }
    }
}
