using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using MySqlConnector;
using Xunit;
using static de.BrileTia.PIM.Tests.Tools.PictureTestData;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// The enrichment tools (against the PIM server stand-in on https://localhost:44399 and vsftpd, .ci/pimserver-start)
    /// and PullRemotePimserver (to the endpoint "Testdatenbank": pimserver.example, tests/PullRemoteTarget/start).
    /// </summary>
    public class AnreicherungToolsTests
    {
        /// <summary>
        /// Ten hex characters of a fresh GUID. xUnit builds a new instance per test, so each test
        /// gets its own user, token, supplier, article and SKU names in the shared database.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly long userID;

        public AnreicherungToolsTests()
        {
            // Run and the terminal runs log in as this user with password "pw".
            userID = AddUser("anr" + tag);
        }

        [Theory]
        [InlineData("Upload", false)]
        [InlineData("LanravelBestand", true)]
        public void AnreicherungV2_EnrichesTheFileInTheFormatOfTheTokensConfig(string formatName, bool hasHeader)
        {
            // The format's column indexes place the GTIN in the input and build the expected row.
            var format = FileFormatInfos.FindByName(formatName);
            // The command line passes only token and file, so format and header flag must come
            // from this config row of the token.
            ConnectionHandler.SqlExecuteNonQuery(new AnreicherungConfig { UserID = userID, Token = "t" + tag, InputFormat = formatName, InputHasHeader = hasHeader }.ToInsertBuilder());
            var gtin = NewGTIN();
            var picture = AddPicture(Variation(gtin, "V2"), null, true, Jpeg("v2"));
            var file = Path.Combine(PimToolsRun.NewFolder(), "in.csv");
            // The semicolons put the GTIN at index EANColumn: with EANColumn 2 the row is ";;" +
            // gtin. A header line is written only when the config says so.
            File.WriteAllText(file, (hasHeader ? "Kopf\r\n" : "") + new string(';', format.EANColumn) + gtin + "\r\n");

            var run = PimToolsRun.Run("command=AnreicherungV2", "token=t" + tag, "file=" + file);

            Assert.True(run.ExitCode == 0, run.Output);
            // Here the picture is given as a server link: the id from SQLIDToID plus ".jpg".
            Assert.Contains(Enriched(format, gtin, "V2", Server + "/api/v1/Picture?file=" + Images.SQLIDToID(picture) + ".jpg"), run.Output);
        }

        [Fact]
        public void AnreicherungV2_AnUnknownTokenIsAnError()
        {
            var file = Path.Combine(PimToolsRun.NewFolder(), "in.csv");
            // No config row exists for this token.
            File.WriteAllText(file, NewGTIN() + "\r\n");

            var run = PimToolsRun.Run("command=AnreicherungV2", "token=unbekannt" + tag, "file=" + file);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Keine Anreicherung mit dem Token 'unbekannt" + tag + "'", run.Output);
        }

        [Fact]
        public void Anreicherung_WritesTheResultCSVWithPictureFileNamesAndLoadsThePictures()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(Variation(gtin, "R"), null, true, Jpeg("r"));
            var unknown = NewGTIN();
            var dir = PimToolsRun.NewFolder();
            // The first row has an empty GLN. The second row's GTIN has no variation, so it must
            // come back unchanged as "unknown;2".
            File.WriteAllText(Path.Combine(dir, "in.csv"), "EAN;GLN\r\n" + gtin + ";\r\n" + unknown + ";2\r\n");

            var run = Run("command=Anreicherung", "format=Upload", "InputFile=" + Path.Combine(dir, "in.csv"), "InputHasHeader",
                "PictureDirectory=" + Path.Combine(dir, "bilder"));

            Assert.True(run.ExitCode == 0, run.Output);
            var file = Images.SQLIDToID(picture) + ".jpg";
            // The header is kept and the known row gets the bare picture file name, since the
            // picture itself is saved in PictureDirectory. The unknown row passes through
            // untouched.
            Assert.Equal(new[]
            {
                "EAN;GLN",
                Enriched(new FileFormatInfos.Upload(), gtin, "R", file),
                unknown + ";2",
            }, File.ReadAllLines(Path.Combine(dir, "in_angereichert.csv"), Encoding.UTF8));
            Assert.Equal(Jpeg("r"), File.ReadAllBytes(Path.Combine(dir, "bilder", file)));
        }

        [Fact]
        public void Anreicherung_SendsABlockPerBlocksizeRowsAndDropsDuplicateEANsOfEarlierBlocks()
        {
            var gtins = Enumerable.Range(0, 3).Select(i => NewGTIN()).ToArray();
            foreach (var gtin in gtins)
            {
                AddPicture(Variation(gtin, "B"), null, true, Jpeg("b"));
            }
            var dir = PimToolsRun.NewFolder();
            // No header. Rows g0, g1, g0, g2 with Blocksize 2 give the blocks [g0, g1] and [g0,
            // g2]. RemoveDuplicateEANs drops g0 from the second block, so the uploads carry 2 and
            // 1 pictures, and one duplicate is reported.
            File.WriteAllLines(Path.Combine(dir, "in.csv"), new[] { gtins[0], gtins[1], gtins[0], gtins[2] }.Select(g => g + ";"));
            var ftpFolder = MakeFtpFolder("b" + tag);

            var run = Run("command=Anreicherung", "format=Upload", "InputFile=" + Path.Combine(dir, "in.csv"), "Blocksize=2", "RemoveDuplicateEANs",
                "server=localhost", "path=" + ftpFolder, "ftpuser=pimftp", "ftppassword=pimftp-local", "WaitForRemoteServerTasks");

            Assert.True(run.ExitCode == 0, run.Output);
            // One FTP upload per block, so exactly two.
            Assert.Equal(2, Regex.Matches(run.Output, "FTPBilder: Success").Count);
            Assert.Contains("FTPBilder: Success 2 Bilder hochgeladen", run.Output);
            Assert.Contains("FTPBilder: Success 1 Bilder hochgeladen", run.Output);
            Assert.Contains("Doppelt: 1", run.Output);
            // Each GTIN appears once in the result, in order of first appearance.
            Assert.Equal(gtins.Select(g => g.ToString()), File.ReadAllLines(Path.Combine(dir, "in_angereichert.csv")).Select(l => l.Split(';')[0]));
        }

        [Fact]
        public void Anreicherung_PutsTheResultOnTheRemoteFTPFolder()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(Variation(gtin, "F"), null, true, Jpeg("f"));
            var dir = PimToolsRun.NewFolder();
            File.WriteAllText(Path.Combine(dir, "in.csv"), "EAN\r\n" + gtin + "\r\n");
            var ftpFolder = MakeFtpFolder("r" + tag);

            var run = Run("command=Anreicherung", "format=Upload", "InputFile=" + Path.Combine(dir, "in.csv"), "InputHasHeader", "WaitForRemoteServerTasks",
                "RemoteAnereicherungServer=localhost", "RemoteAnereicherungPath=" + ftpFolder, "RemoteAnereicherungUser=pimftp", "RemoteAnereicherungPassword=pimftp-local");

            Assert.True(run.ExitCode == 0, run.Output);
            // With a remote target no local result file is written.
            Assert.False(File.Exists(Path.Combine(dir, "in_angereichert.csv")));
            // The remote file name is only known from the tool's output.
            var file = Regex.Match(run.Output, "RemoteAnereicherung: Success (\\S+) hochgeladen").Groups[1].Value;
            using (var ftp = new WebClient { Credentials = FtpLogin, Encoding = Encoding.UTF8 })
            {
                // The remote copy keeps the header and CRLF line endings, with pictures given as
                // server links.
                Assert.Equal("EAN\r\n" + Enriched(new FileFormatInfos.Upload(), gtin, "F", Server + "/api/v1/Picture?file=" + Images.SQLIDToID(picture) + ".jpg") + "\r\n",
                    ftp.DownloadString("ftp://localhost/" + ftpFolder + "/" + file));
            }
        }

        [Fact]
        public void AnreicherungUploadedImages_ListsThePicturesOfTheFileMissingOnTheFTPFolder()
        {
            var ftpFolder = MakeFtpFolder("u" + tag);
            using (var ftp = new WebClient { Credentials = FtpLogin })
            {
                // DA.jpg exists in the folder and FEHLT.jpg does not, so one name is found and one
                // is missing.
                ftp.UploadData("ftp://localhost/" + ftpFolder + "/DA.jpg", Jpeg("da"));
            }
            var csv = Path.Combine(PimToolsRun.NewFolder(), "angereichert.csv");
            // The 27 semicolons put the picture list at index 27. It is quoted because its two
            // names are separated by ';'.
            File.WriteAllText(csv, "EAN\r\n" + NewGTIN() + new string(';', 27) + "\"DA.jpg;FEHLT.jpg\"\r\n");

            // The format menu reads keys from a terminal (EnterNumber refuses redirected output); 0 is Upload.
            var (_, output) = PimToolsRun.RunInTerminal(new[] { "command=AnreicherungUploadedImages", "user=anr" + tag, "password=pw", "server=localhost", "path=" + ftpFolder,
                "ftpuser=pimftp", "ftppassword=pimftp-local" }, PimToolsRun.Step.Keys("Abbrechen", "0\r"), PimToolsRun.Step.Dialog("Angereicherte Datei", csv));

            Assert.Contains("Fehlende Bilder", output);
            Assert.Contains("\nFEHLT.jpg\r\n1 Bilder gefunden.\r\n1 Bilder fehlen.", output);
        }

        [Fact]
        public void AnreicherungUploadedImages_EscInTheFormatMenuEndsTheTool()
        {
            // ESC in the format menu must end with exit code 1 rather than an exception.
            var (exitCode, output) = PimToolsRun.RunInTerminal(new[] { "command=AnreicherungUploadedImages", "user=anr" + tag, "password=pw" }, PimToolsRun.Step.Keys("Abbrechen", "\x1b"));

            Assert.True(exitCode == 1, output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void PullRemotePimserver_CopiesTheTablesAndPicturesToTheTargetEndpoint()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(Variation(gtin, "P"), null, true, Jpeg("p"));
            // a picture whose file the source server lacks: an error, the other pictures are still copied
            ConnectionHandler.SqlExecuteNonQuery(new VariationPicture { ForeignKey = Variation(NewGTIN(), "Q"), IstHauptbild = true, Type = ImageType.JPEG }.ToInsertBuilder());

            var run = Run("command=PullRemotePimserver", "localEPName=Testdatenbank");

            // Exit code 1 comes from the picture without a file, but the copy still has to have
            // happened.
            Assert.True(run.ExitCode == 1, run.Output);
            Assert.Contains("image file not found on server", run.Output);
            var target = PimServerConnectionpoints.Find("Testdatenbank");
            var db = target.MySQLSettings;
            // Reads the target database directly to see that the supplier of the new variation
            // arrived.
            using (var connection = new MySqlConnection(new MySqlConnectionStringBuilder
            {
                Server = db.Server, Port = db.Port, Database = db.Database, UserID = db.Usernane, Password = db.Password, SslMode = MySqlSslMode.Required,
            }.ConnectionString))
            using (var cmd = new MySqlCommand("SELECT l.`Description` FROM `ArtikelVariation` v JOIN `Artikel` a ON a.`ID`=v.`IDArtikel` JOIN `Lieferant` l ON l.`ID`=a.`LieferantID` WHERE v.`GTIN`=@g", connection))
            {
                connection.Open();
                cmd.Parameters.AddWithValue("@g", gtin);
                Assert.Equal("Lieferant " + tag, cmd.ExecuteScalar());
            }
            using (var client = new WebClient())
            {
                // The target server must serve the copied bytes under the same picture id.
                Assert.Equal(Jpeg("p"), client.DownloadData(target.PimServerAddress + "/api/v1/Picture?file=" + Images.SQLIDToID(picture)));
            }
        }

        /// <summary>
        /// Appends the login of this test's user to the tool arguments.
        /// </summary>
        private (int ExitCode, string Output) Run(params string[] args) => PimToolsRun.Run(args.Concat(new[] { "user=anr" + tag, "password=pw" }).ToArray());

        /// <summary>A row of the format as the enrichment fills it for a Variation: EAN, supplier, article, color, SKU, pictures.</summary>
        private string Enriched(FileFormatInfos format, long gtin, string name, string pictures)
        {
            // Sized so the picture column is the last field. This requires PictureLinkColumn to be
            // the highest column index of the format. Unset entries are null and join as empty
            // fields: with PictureLinkColumn 5 the row has six fields and five ';'.
            var row = new string[format.PictureLinkColumn + 1];
            row[format.EANColumn] = gtin.ToString();
            row[format.LieferantColumn] = "Lieferant " + tag;
            row[format.ProduktnameColumn] = "Artikel " + name + tag;
            row[format.LieferantenfarbeColumn] = "schwarz";
            row[format.SKUColumn] = "SKU" + tag;
            row[format.PictureLinkColumn] = pictures;
            return string.Join(";", row);
        }

        /// <summary>A variation with the GTIN, of an article "Artikel NAMEtag" of the supplier "Lieferant tag", color schwarz, SKU "SKUtag".</summary>
        private long Variation(long gtin, string name) => AddVariation(AddLieferant("A" + tag, "Lieferant " + tag), "Artikel " + name + tag, "schwarz", gtin, "SKU" + tag);
    }
}
