using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using Xunit;
using Step = de.BrileTia.PIM.Tests.PimToolsRun.Step;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// ImageSortingFixer, ImageRenamer, ArtikelVariationStatistik, LiefGTINExport and Export, through the dispatch,
    /// on a supplier with one article and two variations (GTINs unique per test) that each test inserts.
    /// </summary>
    public class ExportToolsTests : IDisposable
    {
        /// <summary>
        /// Eight hex characters making user, supplier, article and Merkmal short names unique per
        /// test.
        /// </summary>
        private readonly string key = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly User user;
        private readonly Lieferant lieferant;
        private readonly Artikel artikel;
        private readonly ArtikelVariation v1, v2;
        private readonly List<long> merkmale = new List<long>();

        public ExportToolsTests()
        {
            Database.Connect();
            // Login passes "geheim", which matches this hash.
            user = new User { Username = "export-" + key, PasswordSalt = "salz", UserRole = UserRole.SERVICE, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            user.ID = Insert(user);
            lieferant = new Lieferant { ShortCutIM32 = "X" + key.Substring(0, 4), Description = "Lieferant " + key };
            lieferant.ID = Insert(lieferant);
            artikel = new Artikel { LieferantID = lieferant.ID, Name = "Art" + key, Zusatztext = "Zusatz" };
            artikel.ID = Insert(artikel);
            // Base plus a random multiple of 10, so the last digit is 0 and v1 and v2 differ only
            // in it. With 12345 the GTINs are 4000000123451 and 4000000123452.
            var gtin = 4000000000000 + new Random().Next(0, 99999999) * 10L;
            v1 = new ArtikelVariation { IDArtikel = artikel.ID, GTIN = gtin + 1, Lieferantfarbe = "rot" };
            v1.ID = Insert(v1);
            v2 = new ArtikelVariation { IDArtikel = artikel.ID, GTIN = gtin + 2, Lieferantfarbe = "blau" };
            v2.ID = Insert(v2);
        }

        /// <summary>
        /// Rows that refer to others are deleted before the rows they refer to: pictures and
        /// Merkmal links first, then Merkmale, variations, article, supplier and user.
        /// </summary>
        public void Dispose()
        {
            Delete<VariationPicture>(nameof(VariationPicture.ForeignKey), v1.ID, v2.ID);
            // Catches GTIN pictures hung on other variations but carrying v1's GTIN.
            Delete<VariationPicture>(nameof(VariationPicture.GTINBildGTIN), v1.GTIN.Value);
            Delete<VariationsMerkmal>(nameof(VariationsMerkmal.ForeignKey), v1.ID, v2.ID);
            Delete<ArtikelMerkmal>(nameof(ArtikelMerkmal.ForeignKey), artikel.ID);
            Delete<Merkmal>(nameof(Merkmal.ID), merkmale.ToArray());
            Delete<ArtikelVariation>(nameof(ArtikelVariation.ID), v1.ID, v2.ID);
            Delete<Artikel>(nameof(Artikel.ID), artikel.ID);
            Delete<Lieferant>(nameof(Lieferant.ID), lieferant.ID);
            Delete<User>(nameof(User.ID), user.ID);
        }

        [Fact]
        public void ImageSortingFixer_MakesOneMainPicturePerVariation()
        {
            var nameless = Picture(v1, null, 0, true);
            var d1 = Picture(v1, "D1", 1, true);
            var gtinName = Picture(v1, v1.GTIN.ToString(), 3, false);
            var h1 = Picture(v2, "H1", 0, true);
            var x9 = Picture(v2, "X9", 1, true);
            var nameless2 = Picture(v2, null, 2, false);

            // A dry run must change nothing: the GTIN name stays and nameless2 stays a non-main
            // picture.
            var dry = Tool("command=ImageSortingFixer", "dryrun");
            Assert.True(dry.ExitCode == 0, dry.Output);
            Assert.Equal(v1.GTIN.ToString(), Load(gtinName).Name);
            Assert.False(Load(nameless2).IstHauptbild);

            var run = Tool("command=ImageSortingFixer");

            Assert.True(run.ExitCode == 0, run.Output);
            // per variation the nameless picture with the lowest index stays (or becomes) the main picture
            Assert.Equal(new[] { true, false, false, false, false, true }, new[] { nameless, d1, gtinName, h1, x9, nameless2 }.Select(p => Load(p).IstHauptbild));
            Assert.Equal(0, Load(nameless).Index);
            Assert.Equal(int.MaxValue, Load(nameless2).Index);
            Assert.Equal("D1", Load(d1).Name);
            // a GTIN as name is dropped; a nameless picture that is no main picture gets "OHNE NAME!"
            Assert.Equal("OHNE NAME!", Load(gtinName).Name);
            // the other pictures by name: D to index 6, H to 1, any other name last (7)
            Assert.Equal(new[] { 6, 1, 7, 7 }, new[] { d1, h1, x9, gtinName }.Select(p => Load(p).Index));
        }

        [Fact]
        public void ImageRenamer_RenamesByColumnBAndC()
        {
            var pic = Picture(v1, "alt" + key, 0, true);
            var dir = PimToolsRun.NewFolder();
            var csv = Path.Combine(dir, "namen.csv");
            // Column B holds the old name and column C the new one; "_ H…" ends up as "H…". The
            // second row has no old name.
            File.WriteAllText(csv, "1;alt" + key + ";_ H" + key + "\n2;;leer\n");

            var run = RunAnswering(new[] { Step.Dialog("ImageRenamer", csv) }, Login("command=ImageRenamer"));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal("H" + key, Load(pic).Name);
            Assert.Contains("ImageSortingFixer", run.Output);
        }

        [Fact]
        public void ArtikelVariationStatistik_CountsPicturesAndMerkmale()
        {
            Picture(v1, null, 0, true);
            Picture(v1, "D1", 1, false);
            Picture(v1, "D2", 2, false);
            // Disabled in the next statement, so it must not be counted.
            var disabled = Picture(v1, "D3", 3, false);
            ConnectionHandler.SqlExecuteNonQuery(new UpdateBuilder
            {
                SetList = new KeyValuePairCollection { KeyValuePair.FromMappableObject<VariationPicture>(nameof(VariationPicture.IsEnabled), false) },
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), Operator.Equal, disabled),
            });
            // Hangs on v2 but carries v1's GTIN, so it is counted for v1 in the GTIN columns and
            // not as v2's picture.
            var gtinPicture = new VariationPicture { ForeignKey = v2.ID, IstHauptbild = true, GTINBildGTIN = v1.GTIN, DataSteam = new MemoryStream(new byte[] { 1 }) };
            Insert(gtinPicture);
            AddMerkmal<ArtikelMerkmal>(artikel.ID, 1, "HG");
            AddMerkmal<VariationsMerkmal>(v1.ID, 6, "RT");
            AddMerkmal<VariationsMerkmal>(v1.ID, 7, "XL");
            var dir = PimToolsRun.NewFolder();
            // A2 has no valid EAN. A3 repeats v1's GTIN and must be reported and dropped, which
            // leaves header plus three rows.
            File.WriteAllText(Path.Combine(dir, "in.csv"), $"Nr;Lieferant;EAN\nA1;L;{v1.GTIN}\nA2;L;keine\nA3;L;{v1.GTIN}\nA4;L;{v2.GTIN}\n");

            var run = RunAnswering(new[] { Step.Keys("J/N", "n") }, Login("command=ArtikelVariationStatistik", "input=" + Path.Combine(dir, "in.csv"), "output=" + Path.Combine(dir, "out.csv")));

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains($"Doppelte EAN '{v1.GTIN}'", run.Output);
            var lines = File.ReadAllLines(Path.Combine(dir, "out.csv"));
            Assert.Equal("Artikel-Nr. Händler;Lieferant;EAN;Hauptbilder;Detailbilder;Merkmale Artikel;Merkmale Variation;GTIN-Hauptbilder;GTIN-Detailbilder", lines[0]);
            // enabled pictures of the variation only; GTIN pictures counted by their GTIN
            Assert.Equal($"A1;L;{v1.GTIN};1;2;1;2;1", lines[1]);
            Assert.Equal("A2;L;keine", lines[2]);
            // v2 shares the article Merkmal but has no pictures or Merkmale of its own.
            Assert.Equal($"A4;L;{v2.GTIN};0;0;1;0", lines[3]);
            Assert.Equal(4, lines.Length);
        }

        [Fact]
        public void LiefGTINExport_WritesTheGtinsOfTheSupplier()
        {
            var file = Path.Combine(PimToolsRun.NewFolder(), "gtins.csv");

            // Enter at the "Anzahl" prompt, then the save dialog gets the file.
            var run = RunAnswering(new[] { Step.Keys("Anzahl", "\r"), Step.Dialog("", file) },
                Login("command=LiefGTINExport", "supplier=" + lieferant.Description));

            Assert.True(run.ExitCode == 0, run.Output);
            // Sorted, since the tool's row order is not checked.
            Assert.Equal(new[] { v1.GTIN.ToString(), v2.GTIN.ToString() }, File.ReadAllLines(file).OrderBy(l => l));
        }

        [Fact]
        public void Export_ArtikelbilderLinks_OneLinePerPicture()
        {
            var pic = Picture(v1, "H1", 0, true);
            var file = Path.Combine(PimToolsRun.NewFolder(), "links.csv");

            // the export repeats until the user cancels the next file dialog
            var run = RunAnswering(new[] { Step.Dialog("Export", file), Step.Dialog("Fertig!", null) },
                Login("command=Export", "export=Artikelbilder link export"));

            Assert.Contains("Fertig!", run.Output);
            var lines = File.ReadAllLines(file);
            Assert.Equal("VariationsID;ImageID;Format;MIME;URL", lines[0]);
            var id = de.BrileTia.PIM.Data.Images.SQLIDToID(pic);
            Assert.Contains($"{v1.ID};{id};.jpg;image/jpeg;https://localhost:44399/api/v1/Picture?file={id}", lines);
        }

        [Fact]
        public void Export_WorkerTool_ColumnsOfTheSupplier()
        {
            AddMerkmal<ArtikelMerkmal>(artikel.ID, 2, "HG");
            AddMerkmal<VariationsMerkmal>(v1.ID, 6, "RT");
            var file = Path.Combine(PimToolsRun.NewFolder(), "worker.csv");

            var run = RunAnswering(new[] { Step.Dialog("WorkerTool", file), Step.Dialog("Fertig!", null) },
                Login("command=Export", "export=WorkerTool", "supplier=" + lieferant.Description));

            Assert.Contains("Fertig!", run.Output);
            var lines = File.ReadAllLines(file);
            var header = lines[0].Split(';');
            Assert.Equal(new[] { "Geaendert", "Infoman Artikelnummer", "LieferantKurz", "LieferantLang", "Artikelname", "Zusatztext", "HauptgruppeKurz" }, header.Take(7));
            // 6 + 7 + 8 + 7 + 100 = 128 columns.
            Assert.Equal(6 + 7 + 8 + 7 + 100, header.Length);
            var row = lines.Single(l => l.Contains(";" + v1.GTIN + ";")).Split(';');
            // The article name column is the supplier short name, "_" and the article name.
            Assert.Equal(lieferant.ShortCutIM32 + "_Art" + key, row[4]);
            Assert.Equal("HG" + key, row[6]);
            Assert.Equal("RT" + key, row[Array.IndexOf(header, "FarbeKurz")]);
            // The Hauptgruppe long text is the short name, "-" and the Merkmal name.
            Assert.Equal("HG" + key + "-Merkmal HG", row[Array.IndexOf(header, "Hauptgruppe")]);
        }

        [Fact]
        public void Export_GtinMitAnzahlVonBildern_CountsPerGtin()
        {
            Picture(v1, "H1", 0, true);
            Picture(v1, "D1", 1, false);
            var folder = PimToolsRun.NewFolder();
            string file = Path.Combine(folder, "gtin.csv"), ohne = Path.Combine(folder, "ohne.csv");

            // all GTINs, then only those without pictures
            var run = RunAnswering(new[] { Step.Keys("(J/N): ", "n"), Step.Dialog("", file), Step.Keys("(J/N): ", "j"), Step.Dialog("", ohne), Step.Keys("(J/N): ", "n"), Step.Dialog("", null) },
                Login("command=Export", "export=GTIN mit Anzahl von Bildern", "supplier=" + lieferant.Description));

            Assert.Contains("Fertig!", run.Output);
            var lines = File.ReadAllLines(file);
            Assert.StartsWith("GTIN;Anzahl;Lieferant.ShortCutIM32;Lieferant.ShortCutIM64;Lieferant.Description;Artikel.Name;Artikel.AlternativName;", lines[0]);
            // Only the first six fields are compared. v1 has 2 pictures and v2 none, and the empty
            // field is the unset ShortCutIM64.
            Assert.Equal(new[] { $"{v1.GTIN};2;{lieferant.ShortCutIM32};;{lieferant.Description};Art{key};", $"{v2.GTIN};0;{lieferant.ShortCutIM32};;{lieferant.Description};Art{key};" },
                lines.Skip(1).Select(l => string.Join(";", l.Split(';').Take(6)) + ";").OrderBy(l => l));
            Assert.Equal(new[] { v2.GTIN + ";0" }, File.ReadAllLines(ohne).Skip(1).Select(l => string.Join(";", l.Split(';').Take(2))));
        }

        [Fact]
        public void Export_VariationenMitAllenDetails_OfOneSupplier()
        {
            AddMerkmal<ArtikelMerkmal>(artikel.ID, 2, "HG");
            AddMerkmal<ArtikelMerkmal>(artikel.ID, 1, "SE");
            AddMerkmal<ArtikelMerkmal>(artikel.ID, 4, "LL");
            Picture(v1, "H1", 0, true);
            var file = Path.Combine(PimToolsRun.NewFolder(), "variationen.csv");

            var run = RunAnswering(new[] { Step.Keys("Andere Taste => Nein", "j"), Step.Dialog("", file), Step.Keys("Andere Taste => Nein", "n"), Step.Dialog("", null) },
                Login("command=Export", "export=Variationen mit allen Details", "supplier=" + lieferant.Description));

            Assert.Contains("Fertig!", run.Output);
            var lines = File.ReadAllLines(file);
            var header = lines[0].Split(';');
            // Sorted by GTIN, so rows[0] is v1 and rows[1] is v2.
            var rows = lines.Skip(1).Select(l => l.Split(';')).OrderBy(r => r[Array.IndexOf(header, "ArtikelVariation_GTIN")]).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(lieferant.ShortCutIM32 + "-" + lieferant.Description, rows[0][0]);
            Assert.Equal(new[] { "1", "0" }, rows.Select(r => r[Array.IndexOf(header, "Anzahl Variationsbilder")]));
            // Article Merkmale appear on v2 as well, which has no Merkmale of its own. Types 2, 1
            // and 4 fill Hauptgruppe, Serie and Label.
            Assert.Equal("HG" + key, rows[1][Array.IndexOf(header, "Hauptgruppe")]);
            Assert.Equal("Merkmal HG", rows[1][Array.IndexOf(header, "Hauptgruppe Kurztext")]);
            Assert.Equal("HG" + key + "-Merkmal HG", rows[1][Array.IndexOf(header, "Hauptgruppe Langtext")]);
            Assert.Equal(new[] { "SE" + key, "LL" + key }, new[] { "Serie", "Label" }.Select(c => rows[1][Array.IndexOf(header, c)]));
        }

        private void AddMerkmal<T>(long foreignKey, long typeID, string kurz) where T : HasMerkmalBase, new()
        {
            // The short name gets the key so it is unique; the name stays fixed so the expected
            // texts can use it.
            var id = Insert(new Merkmal { MerkmalTypeID = typeID, ShortCutIM32 = kurz + key, NonLocalizedName = "Merkmal " + kurz });
            // Collected for deletion in Dispose.
            merkmale.Add(id);
            ConnectionHandler.SqlExecuteNonQuery(new T { ForeignKey = foreignKey, MerkmalID = id }.ToInsertBuilder(true));
        }

        private long Picture(ArtikelVariation variation, string name, int index, bool hauptbild)
        {
            // with data, so that tools removing empty pictures leave it
            return Insert(new VariationPicture { ForeignKey = variation.ID, Name = name, Index = index, IstHauptbild = hauptbild, Type = ImageType.JPEG, DataSteam = new MemoryStream(new byte[] { 1 }) });
        }

        private static VariationPicture Load(long id)
        {
            return ConnectionHandler.SqlExecuteMapSingle<VariationPicture>(new SelectBuilder
            {
                Fields = FieldCollection.FromMappableObject<VariationPicture>(),
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), Operator.Equal, id),
            });
        }

        /// <summary>
        /// The result is used as the new row's ID.
        /// </summary>
        private static long Insert(de.BrileTia.Core.Mapper.MappableObject item) => ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(false));

        private static void Delete<T>(string property, params long[] values) where T : de.BrileTia.Core.Mapper.MappableObject
        {
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<T>(),
                Where = InBuilder<long>.CreateFromMappableObject<T>(property, values),
            });
        }

        private string[] Login(params string[] args) => args.Concat(new[] { "user=" + user.Username, "password=geheim" }).ToArray();

        private (int ExitCode, string Output) Tool(params string[] args) => PimToolsRun.Run(Login(args));

        /// <summary>
        /// The steps are answered in order as their prompts appear in the terminal.
        /// </summary>
        private static (int ExitCode, string Output) RunAnswering(Step[] steps, params string[] args) => PimToolsRun.RunInTerminal(args, steps);
    }
}
