using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools;
using de.BrileTia.PIM.Tools.Import;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>The CSV import (command=Import, issue 6): the file is chosen in its WinForms file dialog, answered with xdotool on an own Xvfb.</summary>
    public class ImportToolTests : IDisposable
    {

        /// <summary>
        /// The suffix makes every name this instance writes unique, so tests sharing one database
        /// do not find each other's rows.
        /// </summary>
        private readonly string suffix = Guid.NewGuid().ToString("N").Substring(0, 10);
        /// <summary>
        /// The 7L makes the product a long; int.MaxValue * 7 would overflow an int. The largest
        /// value is 2000000000000 + 2147483646 * 7 = 2015032385522, still 13 digits. gtin + 1 and
        /// gtin + 7 are used as further numbers.
        /// </summary>
        private readonly long gtin = 2000000000000 + new Random().Next(0, int.MaxValue) * 7L;
        private readonly User user;

        /// <summary>
        /// The import logs in as this admin user with editor access. Dispose deletes the user
        /// again.
        /// </summary>
        public ImportToolTests()
        {
            Database.Connect();
            user = new User { Username = "import-" + suffix, PasswordSalt = "salz", UserRole = UserRole.Admin, IsActive = true, EditorAccessFlags = UserAccessFlags.EditorSupplierSerieProduct };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder());
        }

        public void Dispose()
        {
            // Only the user is removed. The imported rows stay and are told apart by the suffix
            // and the GTIN.
            ConnectionHandler.SqlExecuteNonQuery(user.ToDeleteBuilder());
        }

        /// <summary>One row of the format: the columns the format maps, by DataSet name (the others stay empty).</summary>
        private static string Row(string format, params (string Field, object Value)[] values)
        {
            // The array index is the CSV column position. Shifting an entry moves its value into
            // another field of the format.
            var columns = format == "Workertool"
                ? new[] { "", "", "LieferantnameKurz", "LieferantnameLang", "Artikelname", "Artikelzusatztext", "HauptgruppeKurz", "WarengruppeKurz", "Merkmal3Kurz", "Merkmal4Kurz", "Merkmal5Kurz", "FarbeKurz", "GroesseKurz", "Lieferantenfarbe", "EANGTIN", "", "EKCent", "VKCent", "", "", "", "HauptgruppeLang", "WarengruppeLang", "Merkmal3Lang", "Merkmal4Lang", "Merkmal5Lang", "FarbeLang", "GroesseLang" }
                : new[] { "LieferantnameKurz", "LieferantnameLang", "Artikelname", "HauptgruppeKurz", "WarengruppeKurz", "Merkmal3Kurz", "Merkmal4Kurz", "Merkmal5Kurz", "FarbeKurz", "GroesseKurz", "SaisonKurz", "Lieferantenfarbe", "HauptgruppeLang", "WarengruppeLang", "Merkmal3Lang", "Merkmal4Lang", "Merkmal5Lang", "FarbeLang", "GroesseLang", "SaisonLang", "", "EANGTIN", "Artikelzusatztext", "", "", "", "", "", "EKCent", "", "VKCent", "", "LieferantGLN01", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "Beschreibung" };
            // A field missing from values gives the default tuple, whose null Value becomes "".
            return string.Join(";", columns.Select(c => c == "" ? "" : values.FirstOrDefault(v => v.Field == c).Value?.ToString() ?? ""));
        }

        private (string File, string Lieferant, string Artikel) WriteFile(string folder, string format, params (string Field, object Value)[][] rows)
        {
            var lief = "L" + suffix;
            var art = "Art " + suffix;
            var file = Path.Combine(folder, "import" + format + ".csv");
            // The common fields come before the row's own values, and Row takes the first match,
            // so a common field cannot be overridden by a row.
            var common = new (string, object)[] { ("LieferantnameKurz", lief), ("LieferantnameLang", "Lieferant " + suffix), ("Artikelname", art), ("HauptgruppeKurz", "HG" + suffix), ("HauptgruppeLang", "Hauptgruppe " + suffix), ("WarengruppeKurz", "WG" + suffix), ("WarengruppeLang", "Warengruppe " + suffix), ("Merkmal3Kurz", "SE" + suffix), ("Merkmal3Lang", "Serie " + suffix), ("Merkmal4Kurz", "LL" + suffix), ("Merkmal4Lang", "Label " + suffix), ("EKCent", 1250), ("VKCent", 2999), ("LieferantGLN01", gtin + 7) };
            // The first line is a header. Encoding.Default is also used to read the failed-rows
            // file back.
            File.WriteAllLines(file, new[] { "Kopfzeile" }.Concat(rows.Select(r => Row(format, common.Concat(r).ToArray()))), Encoding.Default);
            return (file, lief, art);
        }

        private static long Count(string sql) => ConnectionHandler.SqlExecuteScalar<long>("SELECT COUNT(*) " + sql);

        [Theory]
        [InlineData("Workertool")]
        [InlineData("LS_ARTIKEL_DATEN_EXPORT")]
        public void ImportsTheFormatFailsRowsWithoutLieferantenfarbeAndUpdatesOnReimport(string format)
        {
            var folder = PimToolsRun.NewFolder();
            var (file, lief, art) = WriteFile(folder, format,
                new (string, object)[] { ("EANGTIN", gtin), ("Lieferantenfarbe", "rot"), ("FarbeKurz", "FR" + suffix), ("FarbeLang", "Rot " + suffix), ("GroesseKurz", "GM" + suffix), ("GroesseLang", "M " + suffix) },
                new (string, object)[] { ("EANGTIN", gtin + 1), ("FarbeKurz", "FB" + suffix), ("FarbeLang", "Blau " + suffix), ("GroesseKurz", "GL" + suffix), ("GroesseLang", "L " + suffix) });

            // The file is imported twice: the second run must update what the first created, so
            // every count below stays at 1 instead of doubling.
            for (int run = 0; run < 2; run++)
            {
                var (exitCode, output) = Import(format, file);
                Assert.True(exitCode == 0, output);
            }

            var artikel = $"FROM Artikel a JOIN Lieferant l ON l.ID = a.LieferantID WHERE l.ShortCutIM32 = '{lief}' AND a.Name = '{art}' AND a.EK = 1250 AND a.VK = 2999";
            Assert.Equal(1, Count(artikel));
            Assert.Equal(1, Count($"FROM ArtikelVariation v JOIN Artikel a ON a.ID = v.IDArtikel WHERE a.Name = '{art}' AND v.GTIN = {gtin} AND v.Lieferantfarbe = 'rot'"));
            // The second row has no Lieferantenfarbe, so its variation is never created.
            Assert.Equal(0, Count($"FROM ArtikelVariation WHERE GTIN = {gtin + 1}"));
            Assert.Equal(2, Count($"FROM VariationsMerkmal vm JOIN ArtikelVariation v ON v.ID = vm.ForeignKey JOIN Merkmal m ON m.ID = vm.MerkmalID WHERE v.GTIN = {gtin} AND m.ShortCutIM32 IN ('FR{suffix}', 'GM{suffix}')"));
            // Four Merkmale on the Artikel: Hauptgruppe, Warengruppe, Serie and Label.
            Assert.Equal(4, Count($"FROM ArtikelMerkmal am JOIN Artikel a ON a.ID = am.ForeignKey JOIN Merkmal m ON m.ID = am.MerkmalID WHERE a.Name = '{art}' AND m.ShortCutIM32 IN ('HG{suffix}', 'WG{suffix}', 'SE{suffix}', 'LL{suffix}')"));
            Assert.Equal(1, Count($"FROM Lieferantenserien ls JOIN Merkmal m ON m.ID = ls.MerkmalID WHERE m.ShortCutIM32 = 'SE{suffix}'"));
            // The Workertool columns have no LieferantGLN01, so only the other format writes the
            // GLN.
            Assert.Equal(format == "Workertool" ? 0 : 1, Count($"FROM GLN g JOIN Lieferant l ON l.ID = g.LieferantID WHERE g.ID = {gtin + 7} AND l.ShortCutIM32 = '{lief}'"));

            // Failed rows go next to the input, as "failed_" plus the input's file name.
            var failed = File.ReadAllLines(Path.Combine(folder, "failed_import" + format + ".csv"), Encoding.Default);
            // The failing row's line starts with "2;" and names the missing field.
            Assert.Contains(failed, l => l.StartsWith("2;") && l.Contains((gtin + 1).ToString()) && l.Contains("Lieferantenfarbe"));
            // The complete row fails in neither run.
            Assert.DoesNotContain(failed, l => l.Contains(gtin + ";"));
        }

        [Fact]
        public void VariationSearchTakesTheGtinBeforeArtikelAndLieferantenfarbe()
        {
            var folder = PimToolsRun.NewFolder();
            var first = new (string, object)[] { ("EANGTIN", gtin), ("Lieferantenfarbe", "rot"), ("FarbeKurz", "FR" + suffix), ("FarbeLang", "Rot " + suffix), ("GroesseKurz", "GM" + suffix), ("GroesseLang", "M " + suffix) };
            var (file, _, art) = WriteFile(folder, "Workertool", first);
            Assert.Equal(0, Import("Workertool", file).ExitCode);
            var artikelID = ConnectionHandler.SqlExecuteScalar<long>($"SELECT IDArtikel FROM ArtikelVariation WHERE GTIN = {gtin}");
            // A second variation with the next GTIN and another Lieferantenfarbe, written straight
            // to the database.
            ConnectionHandler.SqlExecuteNonQuery(new ArtikelVariation { IDArtikel = artikelID, GTIN = gtin + 1, Lieferantfarbe = "blau" }.ToInsertBuilder());

            // GTIN of the "blau" variation with the Lieferantenfarbe of the first: the GTIN search comes first, so "blau" gets the new Farbe.
            (file, _, _) = WriteFile(folder, "Workertool", new (string, object)[] { ("EANGTIN", gtin + 1), ("Lieferantenfarbe", "rot"), ("FarbeKurz", "FG" + suffix), ("FarbeLang", "Gruen " + suffix), ("GroesseKurz", "GM" + suffix), ("GroesseLang", "M " + suffix) });
            Assert.Equal(0, Import("Workertool", file).ExitCode);

            // The import made no new variation: the Artikel still has exactly the two.
            Assert.Equal(2, Count($"FROM ArtikelVariation WHERE IDArtikel = {artikelID}"));
            Assert.Equal(1, Count($"FROM VariationsMerkmal vm JOIN ArtikelVariation v ON v.ID = vm.ForeignKey JOIN Merkmal m ON m.ID = vm.MerkmalID WHERE v.GTIN = {gtin + 1} AND v.Lieferantfarbe = 'blau' AND m.ShortCutIM32 = 'FG{suffix}'"));
            // The "rot" variation with the first GTIN did not get the new Farbe.
            Assert.Equal(0, Count($"FROM VariationsMerkmal vm JOIN ArtikelVariation v ON v.ID = vm.ForeignKey JOIN Merkmal m ON m.ID = vm.MerkmalID WHERE v.GTIN = {gtin} AND m.ShortCutIM32 = 'FG{suffix}'"));
        }

        [Fact]
        public void BeschreibungenImportUi_AlwaysOverwriteReplacesTheDescription()
        {
            var set = ConnectionHandler.SqlExecuteNonQuery(new StringSet().ToInsertBuilder(false));
            var artikel = ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = "Art " + suffix, BeschreibungStringID = set }.ToInsertBuilder());
            ConnectionHandler.SqlExecuteNonQuery(new ArtikelVariation { IDArtikel = artikel, GTIN = gtin }.ToInsertBuilder());
            ConnectionHandler.SqlExecuteNonQuery(new PIMString { IDStringSet = set, IDLand = 1, Value = "alt" }.ToInsertBuilder());
            // the dialog's row import, as its window hands it a row with the field's "Immer überschreiben" set (the window is WPF;
            // the dialog's type loads with the runner's WPF type names, nothing of WPF runs)
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PimToolsRunner.exe")) : null;
            var type = typeof(PimTools).Assembly.GetType("de.BrileTia.PIM.Tools.Import.ImportTool+BeschreibungenImportDialog", true);
            // No constructor runs, so no window is made. Only the Land is set by hand; every other
            // field stays at its default.
            var dialog = FormatterServices.GetUninitializedObject(type);
            type.GetField("<Land>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, new Land { ID = 1 });
            // The row type is the generic argument of the dialog's base type; true allows a
            // non-public constructor.
            var row = Activator.CreateInstance(type.BaseType.GetGenericArguments()[0], true);
            row.GetType().GetProperty("GTIN").SetValue(row, gtin);
            // Quotes and a backslash in the value check that it reaches the database unchanged.
            row.GetType().GetProperty("Beschreibung").SetValue(row, "Neu 'mit' \\ " + suffix);
            var field = new TargetField("Beschreibung", typeof(string)) { AdditionalSettingsObject = new ImportTool.CSVImportMetadata { AlwaysOverrideField = true } };

            type.GetMethod("ImportMappableRow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new[] { row, new TargetFieldCollection(new[] { field }) });

            Assert.Equal("Neu 'mit' \\ " + suffix, ConnectionHandler.SqlExecuteScalar<string>($"SELECT Value FROM PIMString WHERE IDStringSet = {set} AND IDLand = 1"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReimportFillsTheMissingDescriptionAndEkOfAGesperrtArtikel(bool ekMissing)
        {
            var folder = PimToolsRun.NewFolder();
            var variation = new (string, object)[] { ("EANGTIN", gtin), ("Lieferantenfarbe", "rot"), ("FarbeKurz", "FR" + suffix), ("FarbeLang", "Rot " + suffix), ("GroesseKurz", "GM" + suffix), ("GroesseLang", "M " + suffix) };
            var (file, _, art) = WriteFile(folder, "LS_ARTIKEL_DATEN_EXPORT", variation);
            Assert.Equal(0, Import("LS_ARTIKEL_DATEN_EXPORT", file).ExitCode);
            // The Theory runs once with the EK kept and once with it cleared to 0.
            ConnectionHandler.SqlExecuteNonQuery($"UPDATE Artikel SET Gesperrt = 1{(ekMissing ? ", EK = 0" : "")} WHERE Name = '{art}'");

            // the Artikel is found in the database; only what it lacks is taken from the row
            (file, _, _) = WriteFile(folder, "LS_ARTIKEL_DATEN_EXPORT", variation.Append(("Beschreibung", "Beschreibung " + suffix)).ToArray());
            Assert.Equal(0, Import("LS_ARTIKEL_DATEN_EXPORT", file).ExitCode);

            // EK 1250 is expected in both cases: kept from the database, or taken from the row
            // when it was 0.
            Assert.Equal(1, Count($"FROM Artikel a JOIN PIMString s ON s.IDStringSet = a.BeschreibungStringID WHERE a.Name = '{art}' AND a.EK = 1250 AND s.Value = 'Beschreibung {suffix}'"));
        }

        [Fact]
        public void ImportsAGtinWrittenWithAComma()
        {
            var folder = PimToolsRun.NewFolder();
            // A long concatenated with ",00" gives the text "<gtin>,00", which must import as the
            // plain number.
            var (file, _, _) = WriteFile(folder, "Workertool", new (string, object)[] { ("EANGTIN", gtin + ",00"), ("Lieferantenfarbe", "rot"), ("FarbeKurz", "FR" + suffix), ("FarbeLang", "Rot " + suffix), ("GroesseKurz", "GM" + suffix), ("GroesseLang", "M " + suffix) });
            Assert.Equal(0, Import("Workertool", file).ExitCode);
            Assert.Equal(1, Count($"FROM ArtikelVariation WHERE GTIN = {gtin}"));
        }

        [Fact]
        public void MerkmalLoaderFindsAMerkmalWithoutALogList()
        {
            var merkmal = new Merkmal { MerkmalTypeID = MerkmalTypeMap.Farbe, ShortCutIM32 = "MF" + suffix };
            merkmal.ID = ConnectionHandler.SqlExecuteNonQuery(merkmal.ToInsertBuilder());
            var type = typeof(PimTools).Assembly.GetType("de.BrileTia.PIM.Tools.Import.MerkmalLoader", true);
            var getMerkmal = type.GetMethod("GetMerkmal");
            var loader = Activator.CreateInstance(type, true);

            // the log list is left out (its default, null)
            var found = (Merkmal)getMerkmal.Invoke(loader, new object[] { MERKMALTYPE.Farbe, "MF" + suffix, null, null, null, null, null, null, null });
            Assert.Equal(merkmal.ID, found.ID);
            // A null short cut finds nothing, even though Farbe Merkmale exist.
            Assert.Null(getMerkmal.Invoke(loader, new object[] { MERKMALTYPE.Farbe, null, null, null, null, null, null, null, null }));
        }

        /// <summary>Runs command=Import and types the file into the WinForms file dialog, as a user does.</summary>
        private (int ExitCode, string Output) Import(string format, string file)
        {
            var args = new[] { "command=Import", "user=" + user.Username, "password=geheim", "format=" + format, "land=DE", "importLogLevel=Default" };
            return PimToolsRun.RunInTerminal(args, PimToolsRun.Step.Dialog("", file, "Importdatei"));
        }
    }
}
