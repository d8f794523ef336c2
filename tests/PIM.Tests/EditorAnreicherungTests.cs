using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Editor.Anreicherung.AnreicherungenConfig;
using de.BrileTia.PIM.Editor.Beschreibung;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.VerkauferdatenImport;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.IO;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.PIM.Tools.Password;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>The Editor's seller-data import, description generator and Anreicherung logic below their windows (WPF does not run here).</summary>
    public class EditorAnreicherungTests : IDisposable
    {
        /// <summary>
        /// Every row a test inserts carries this prefix in a text column, so Dispose can delete
        /// them with LIKE 'prefix%'.
        /// </summary>
        private readonly string prefix = "eanr-" + Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "eanr-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 13 digits, from 2000000000001 to 2002147483646; drawn anew per test so the missing-GTIN
        /// rows of separate runs do not mix.
        /// </summary>
        private readonly long gtin = 2000000000000L + new Random().Next(1, int.MaxValue);
        /// <summary>
        /// The AnreicherungResult IDs the tests create; Dispose deletes the results and their
        /// variation rows by them.
        /// </summary>
        private readonly List<long> results = new List<long>();

        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own prefix, folder and GTIN.
        /// </summary>
        public EditorAnreicherungTests()
        {
            Database.Connect();
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // the rows go with their file (ON DELETE CASCADE)
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<VerkauferFileBase>(), Where = Like.FromMappableObject<VerkauferFileBase>(nameof(VerkauferFileBase.FileName), prefix + "%") });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<Lieferant>(), Where = Like.FromMappableObject<Lieferant>(nameof(Lieferant.Description), prefix + "%") });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<AnreicherungFehlendeGTIN>(), Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), Operator.Equal, gtin) });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<AnreicherungFehlendeGTINDaten>(), Where = Like.FromMappableObject<AnreicherungFehlendeGTINDaten>(nameof(AnreicherungFehlendeGTINDaten.Daten), prefix + "%") });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<AnreicherungVariationsResultBase>(), Where = InBuilder<long>.CreateFromMappableObject<AnreicherungVariationsResultBase>(nameof(AnreicherungVariationsResultBase.AnreicherungID), results) });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<ArtikelVariation>(), Where = Like.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU), prefix + "%") });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<Artikel>(), Where = Like.FromMappableObject<Artikel>(nameof(Artikel.Name), prefix + "%") });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<AnreicherungResult>(), Where = InBuilder<long>.CreateFromMappableObject<AnreicherungResult>(nameof(AnreicherungResult.ID), results) });
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder { TableName = TableName.FromMappableObject<AnreicherungEndpoint>(), Where = Like.FromMappableObject<AnreicherungEndpoint>(nameof(AnreicherungEndpoint.Server), prefix + "%") });
            // Recursive: takes the CSV, the zip and the unpacked subfolder with it.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SellerCsvAndZippedCsv_ReadIntoRows_StringsClamped_RowsWithoutNumericGTINSkipped()
        {
            // columns A..W of a seller file: B GTIN, C Zusatztext, D ArtikelName, E..V MM1..MM9 (KT, LT), W Lieferantenfarbe
            string Line(string gtin, string zusatz, string name, string mm1kt, string farbe)
                => string.Join(";", new[] { "x", gtin, zusatz, name, mm1kt, "Hauptgruppe" }.Concat(Enumerable.Range(0, 15).Select(i => "m" + i)).Concat(new[] { "Herbst/Winter", farbe }));
            var csv = Path.Combine(folder, prefix + "-a.csv");
            // The header ("GTIN") and the "keine" line have no numeric GTIN and must not become
            // rows. Windows-1252 checks that "Größe L" is read back intact.
            File.WriteAllText(csv, string.Join("\r\n",
                Line("GTIN", "Zusatz", "Name", "KT", "Farbe"),
                Line("4001234567890", "Größe L", new string('N', 70), "HG123456789", "rot"),
                Line("keine", "z", "n", "k", "f")) + "\r\n", Encoding.GetEncoding(1252));
            var zip = Path.Combine(folder, prefix + "-b.zip");
            // The CSV lies in a subfolder of the zip, which shows in the reader's DisplayFileName
            // as "zip -> sub".
            var zipContent = Directory.CreateDirectory(Path.Combine(folder, "zip", "sub")).FullName;
            File.WriteAllText(Path.Combine(zipContent, prefix + "-c.csv"), Line("4009876543210", "Zusatz B", "Tasche", "HG", "blau") + "\r\n", Encoding.GetEncoding(1252));
            // (ZipFile by name: this test project does not reference System.IO.Compression)
            Type.GetType("System.IO.Compression.ZipFile, System.IO.Compression.FileSystem, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", true)
                .GetMethod("CreateFromDirectory", new[] { typeof(string), typeof(string) }).Invoke(null, new object[] { Path.Combine(folder, "zip"), zip });

            // the screen's own file opening (csv, and each csv inside a zip); the view model is not constructed (its window is WPF)
            var vm = FormatterServices.GetUninitializedObject(typeof(VerkauferDatenFileListEditViewModel));
            // A private method called by name: renaming it or changing its parameters breaks this
            // test only at run time.
            var (readers, disposables) = ((List<CSVReader>, List<IDisposable>))typeof(VerkauferDatenFileListEditViewModel)
                .GetMethod("OpenCSVFiles", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, new object[] { new[] { csv, zip, Path.Combine(folder, "other.txt") } });
            var fileIDs = new List<long>();
            try
            {
                Assert.Equal(new[] { prefix + "-a.csv", prefix + "-c.csv" }, readers.Select(r => r.FileName));
                Assert.StartsWith(zip + " -> sub", readers[1].DisplayFileName);
                foreach (var reader in readers)
                {
                    // as LoadFiles does for each reader: a VerkauferFile entry, then one row per line with a numeric GTIN, inserted together
                    var file = new VerkauferFileBase { FileName = reader.FileName };
                    file.ID = ConnectionHandler.SqlExecuteNonQuery(file.ToInsertBuilder(false));
                    fileIDs.Add(file.ID);
                    var rows = new List<VerkauferFileRow>();
                    reader.Open(out long? max);
                    List<string> cells;
                    long? progress = null;
                    while ((cells = reader.ReadNextLine(out progress)) != null)
                    {
                        // LineNumber counts only the kept rows, so it starts at 0 and has no gaps
                        // for skipped lines.
                        if (cells.TryGet(ColumnIndex.GTIN, out string gtinText) && long.TryParse(gtinText, out long gtin))
                            rows.Add(new VerkauferFileRow { FileID = file.ID, LineNumber = rows.Count, GTIN = gtin, ArtikelName = cells[ColumnIndex.ArtikelName], Zusatztext = cells[ColumnIndex.Zusatztext], MM1KT = cells[ColumnIndex.MM1HauptgruppeKT], MM1LT = cells[ColumnIndex.MM1HauptgruppeLT], MM9LT = cells[ColumnIndex.MM9SaisonLT], Lieferantenfarbe = cells[ColumnIndex.LieferantenFarbe] });
                    }
                    // After the last line, the reader's progress must have reached the maximum
                    // Open gave.
                    Assert.Equal(max, progress);
                    ConnectionHandler.SqlExecuteNonQuery(rows.ToInsertBuilder(isMultipleInsert: true));
                }
            }
            finally
            {
                // The readers are disposed before the disposables OpenCSVFiles returned with them.
                readers.ForEach(r => r.Dispose());
                disposables.ForEach(d => d.Dispose());
            }

            // Ordered by GTIN, so stored[0] is the row from the plain CSV and stored[1] the one
            // from the zip.
            var stored = ConnectionHandler.SqlExecuteMapAll<List<VerkauferFileRow>, VerkauferFileRow>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<VerkauferFileRow>(),
                Where = InBuilder<long>.CreateFromMappableObject<VerkauferFileRow>(nameof(VerkauferFileRow.FileID), fileIDs),
                OrderBy = OrderBy.FromMappableObject<VerkauferFileRow>(nameof(VerkauferFileRow.GTIN))
            });
            Assert.Equal(new[] { 4001234567890L, 4009876543210L }, stored.Select(r => r.GTIN));
            // The 70-character name comes back cut to 64.
            Assert.Equal(new string('N', 64), stored[0].ArtikelName);
            // MM1KT is cut to 8 characters: "HG123456789" gives "HG123456".
            Assert.Equal("HG123456", stored[0].MM1KT);
            // Column V of the line, which holds "Herbst/Winter".
            Assert.Equal("Herbst/Winter", stored[0].MM9LT);
            Assert.Equal(new[] { "Größe L", "Zusatz B" }, stored.Select(r => r.Zusatztext));
            Assert.Equal(new[] { "rot", "blau" }, stored.Select(r => r.Lieferantenfarbe));
        }

        [Fact]
        public void DescriptionGenerator_FillsArtikelFieldsAndSupplier()
        {
            var lieferant = new Lieferant { Description = prefix + "Lieferant", ShortCutIM32 = "LF1" };
            lieferant.ID = ConnectionHandler.SqlExecuteNonQuery(lieferant.ToInsertBuilder(false));
            // The Artikel is not inserted; the text blocks read it from memory, and only its
            // LieferantID has to point at a stored row.
            var artikel = new Artikel { Name = "Rucksack", Zusatztext = "wasserdicht", Breite = 30, LieferantID = lieferant.ID };

            string Text(string type, params string[] parameters)
                => BeschreibungsFunctionFieldBlockFunctionLUT.GetBlock(new DescriptionGeneratorTextPlaceholderElement(type, parameters)).GetString(artikel, null);

            // placeholder names in any case; the supplier function (named by the "supplier" resource) with its format parameter
            Assert.Equal("Rucksack", Text("name"));
            Assert.Equal("wasserdicht", Text("Zusatztext"));
            Assert.Equal("30", Text("BREITE"));
            // A field that is not set gives null, unlike an unknown placeholder, which throws.
            Assert.Null(Text("Hoehe"));
            // Without a format parameter the supplier is written as short code, space,
            // description.
            Assert.Equal("LF1 " + prefix + "Lieferant", Text("supplier"));
            Assert.Equal(prefix + "Lieferant (LF1)", Text("supplier", "LangtextKlammerKurztext"));
            Assert.Throws<KeyNotFoundException>(() => Text("Unbekannt"));
        }

        [Fact]
        public void MissingGTIN_DataGroups_CountEachInputLineOfTheGTINPerFormat_WithinTheDateRange()
        {
            void Missing(string format, string daten, DateTime date)
            {
                var result = new AnreicherungResult { FormatName = format, Date = date, UserID = 0 };
                result.ID = ConnectionHandler.SqlExecuteNonQuery(result.ToInsertBuilder(false));
                results.Add(result.ID);
                ConnectionHandler.SqlExecuteNonQuery(new AnreicherungFehlendeGTIN { AnreicherungID = result.ID, GTIN = gtin, Daten = daten }.ToInsertBuilder(true));
            }
            Missing("Upload", "a;b", DateTime.Now);
            Missing("Upload", "a;b", DateTime.Now.AddHours(-2));
            Missing("LanravelBestand", "x;y", DateTime.Now);
            Missing("Upload", "a;b", DateTime.Now.AddDays(-10)); // before the view's default range (the last day)

            // the screen's list of missing GTINs with one GTIN chosen: its data lines grouped by format
            var view = new AnreicherungenAnzeigenMissingGTINsViewModel();
            // A group that holds only the GTIN is enough to choose it; the data view filters on
            // that GTIN.
            view.SelectedItem = new AnreicherungenAnzeigenMissingGTINsViewModel.AnreicherungFehlendeGTINGroup { GTIN = gtin };
            var groups = ConnectionHandler.SqlExecuteMapAll<List<AnreicherungenAnzeigenMissingGTINsViewModel.AnreicherungFehlendeGTINGroup>, AnreicherungenAnzeigenMissingGTINsViewModel.AnreicherungFehlendeGTINGroup>(new DataGroupProbe(view).Select());

            // The row from ten days ago lies outside the range, so Upload counts 2, not 3. The
            // assertion also fixes the order of the groups.
            Assert.Equal(new[] { ("Upload", "a;b", 2), ("LanravelBestand", "x;y", 1) }, groups.Select(g => (g.Format, g.Daten, g.Count)));
            Assert.All(groups, g => Assert.Equal(gtin, g.GTIN));
        }

        [Fact]
        public void MissingGTINsOfAResult_ShowTheUploadedInputLine()
        {
            var result = new AnreicherungResult { FormatName = "Upload", Date = DateTime.Now, UserID = 0 };
            result.ID = ConnectionHandler.SqlExecuteNonQuery(result.ToInsertBuilder(false));
            results.Add(result.ID);
            // The input line lies in its own table; the starting prefix lets Dispose find it, and
            // the probe must join it through AnreicherungFehlendeGTINData.
            var daten = new AnreicherungFehlendeGTINDaten { Daten = prefix + ";Jacke;rot" };
            daten.ID = ConnectionHandler.SqlExecuteNonQuery(daten.ToInsertBuilder(false));
            ConnectionHandler.SqlExecuteNonQuery(new AnreicherungFehlendeGTIN { AnreicherungID = result.ID, GTIN = gtin, AnreicherungFehlendeGTINData = daten.ID }.ToInsertBuilder(true));

            var rows = ConnectionHandler.SqlExecuteMapAll<List<EditorAnreicherungFehlendeGTIN>, EditorAnreicherungFehlendeGTIN>(new MissingGTINsProbe(result).Select());

            Assert.Equal(new[] { (gtin, prefix + ";Jacke;rot") }, rows.Select(r => (r.GTIN, r.Daten)));
        }

        [Fact]
        public void FailedVariationsOfARun_ListedOnceWithTheirArtikelAndSupplier()
        {
            var lieferant = new Lieferant { Description = prefix + "Lieferant" };
            lieferant.ID = ConnectionHandler.SqlExecuteNonQuery(lieferant.ToInsertBuilder(false));
            var artikel = new Artikel { Name = prefix + "Jacke", LieferantID = lieferant.ID };
            artikel.ID = ConnectionHandler.SqlExecuteNonQuery(artikel.ToInsertBuilder(false));
            // A second Artikel of the same supplier with no variation; it must not show up as a
            // failed row.
            ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = prefix + "Hose", LieferantID = lieferant.ID }.ToInsertBuilder(false));
            var variation = new ArtikelVariation { IDArtikel = artikel.ID, SKU = prefix + "-1" };
            variation.ID = ConnectionHandler.SqlExecuteNonQuery(variation.ToInsertBuilder(false));
            var result = new AnreicherungResult { FormatName = "Upload", Date = DateTime.Now, UserID = 0 };
            result.ID = ConnectionHandler.SqlExecuteNonQuery(result.ToInsertBuilder(false));
            results.Add(result.ID);
            ConnectionHandler.SqlExecuteNonQuery(new AnreicherungVariationsResultBase { AnreicherungID = result.ID, ArtikelVariationID = variation.ID }.ToInsertBuilder(true));

            var rows = ConnectionHandler.SqlExecuteMapAll<List<AnreicherungVariationsResult>, AnreicherungVariationsResult>(new FailedProbe(new EditorAnreicherungResult { ID = result.ID }).Select());

            Assert.Equal(new[] { (prefix + "Jacke", prefix + "-1", prefix + "Lieferant") }, rows.Select(r => (r.Artikelname, r.SKU, r.LieferantName)));
        }

        [Fact]
        public void V1CommandLine_CreatesTheEndpointOnce_WithTheDecryptedPassword_AndTheConfigWritesTheV2CommandLine()
        {
            var args = CommandLineArgument.ParseRaw($"PimTools.exe \"RemoteAnreicherungServer={prefix}.example\" RemoteAnreicherungUser=ftpuser RemoteAnreicherungPath=out " +
                $"RemoteAnreicherungPassword={PasswortTool.Encrypt("geheim")} RemoteAnreicherungType=Secret");
            var create = typeof(AnreicherungConfigListEditControlViewModel).GetMethod("FromV1CommandLineCreateOrGetEndpoint", BindingFlags.Static | BindingFlags.NonPublic);
            AnreicherungEndpoint Endpoint(string argPrefix, AnreicherungEndpointType type)
            {
                AnreicherungEndpoint ep = null;
                // The method takes the transaction as its first argument, so each call runs inside
                // its own transaction.
                ConnectionHandler.SqlUseTransaction(t => ep = (AnreicherungEndpoint)create.Invoke(null, new object[] { t, args, argPrefix, type }));
                return ep;
            }

            var first = Endpoint("RemoteAnreicherung", AnreicherungEndpointType.FTP);
            // A second call with the same arguments must return the stored endpoint, not insert
            // another.
            var again = Endpoint("RemoteAnreicherung", AnreicherungEndpointType.FTP);

            Assert.Equal("ftp://ftpuser@" + prefix + ".example/out", first.Designation);
            var stored = ConnectionHandler.SqlExecuteMapSingle<AnreicherungEndpoint>(new SelectBuilder { Fields = Field.All, From = TableName.FromMappableObject<AnreicherungEndpoint>(), Where = FieldValueComparer.FromMappableObject<AnreicherungEndpoint>(nameof(AnreicherungEndpoint.ID), Operator.Equal, first.ID) });
            Assert.Equal(("geheim", AnreicherungEndpointType.FTP), (stored.Password, stored.Type));
            Assert.Equal(first.ID, again.ID);
            // No SSHBilder arguments are on the command line, so no endpoint comes of them.
            Assert.Null(Endpoint("SSHBilder", AnreicherungEndpointType.SSH));

            // the configuration's command line for PIMtools, written anew when a part changes
            var config = new EditorAnreicherungConfig { Beschreibung = "Shop", Token = "tok1", FileName = @"C:\in.csv" };
            // The command line breaks with Environment.NewLine, so the expected text follows the
            // platform.
            var nl = Environment.NewLine;
            // Each argument goes on its own tab-indented line after a trailing " ^", cmd's line
            // continuation.
            Assert.Equal($"PimTools.exe ^{nl}\t\"command=AnreicherungV2\" ^{nl}\t\"beschreibung=Shop\" ^{nl}\t\"token=tok1\" ^{nl}\t\"file=C:\\in.csv\"", config.CommandLine);
            // Changing any part, here the token, rewrites the command line.
            config.Token = "tok2";
            Assert.Contains("\"token=tok2\"", config.CommandLine);
        }

        /// <summary>
        /// These probes subclass the view models only to reach their protected GetSelelectBuilder,
        /// without building the windows.
        /// </summary>
        private class MissingGTINsProbe : Editor.Anreicherung.AnreicherungErgebnisseMissingGTINsViewModel
        {
            public MissingGTINsProbe(AnreicherungResult result) : base(result) { }

            public SelectBuilder Select() => GetSelelectBuilder();
        }

        private class FailedProbe : Editor.Anreicherung.AnreicherungenAnzeigenViewModelFehler
        {
            public FailedProbe(EditorAnreicherungResult result) : base(result) { }

            public SelectBuilder Select() => GetSelelectBuilder();
        }

        private class DataGroupProbe : AnreicherungenAnzeigenMissingGTINsViewModel.DataGroupView
        {
            public DataGroupProbe(AnreicherungenAnzeigenMissingGTINsViewModel parent) : base(parent) { }

            public SelectBuilder Select() => GetSelelectBuilder();
        }
    }
}
