using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using de.BrileTia.Core.Web;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// The enrichment tools (against the PIM server stand-in on https://localhost:44399 and vsftpd, .ci/pimserver-start)
    /// and PullRemotePimserver (to the endpoint "Testdatenbank": pimserver.example, tests/PullRemoteTarget/start).
    /// </summary>
    public class AnreicherungToolsTests
    {
        private const string Server = "https://localhost:44399";
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
        private readonly Random random = new Random(Guid.NewGuid().GetHashCode());

        public AnreicherungToolsTests()
        {
            Database.Connect();
            var user = new User { Username = "anr" + tag, PasswordSalt = "salt", UserRole = UserRole.Admin, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("pw", user.PasswordSalt);
            ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder());
        }

        [Fact]
        public void AnreicherungV2_SendsTheFileAndPrintsTheEnrichedRows()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(AddVariation(gtin, "V2"), Jpeg("v2"));
            var file = Path.Combine(PimToolsRun.NewFolder(), "in.csv");
            File.WriteAllText(file, gtin + ";;\r\n");

            var run = PimToolsRun.Run("command=AnreicherungV2", "token=t" + tag, "file=" + file);

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains(Enriched(gtin, "", "V2", Server + "/api/v1/Picture?file=" + Images.SQLIDToID(picture) + ".jpg"), run.Output);
        }

        [Fact]
        public void Anreicherung_WritesTheResultCSVWithPictureFileNamesAndLoadsThePictures()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(AddVariation(gtin, "R"), Jpeg("r"));
            var unknown = NewGTIN();
            var dir = PimToolsRun.NewFolder();
            File.WriteAllText(Path.Combine(dir, "in.csv"), "EAN;GLN\r\n" + gtin + ";1\r\n" + unknown + ";2\r\n");

            var run = Run("command=Anreicherung", "format=Upload", "InputFile=" + Path.Combine(dir, "in.csv"), "InputHasHeader",
                "PictureDirectory=" + Path.Combine(dir, "bilder"));

            Assert.True(run.ExitCode == 0, run.Output);
            var file = Images.SQLIDToID(picture) + ".jpg";
            Assert.Equal(new[]
            {
                "EAN;GLN",
                Enriched(gtin, "1", "R", file),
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
                AddPicture(AddVariation(gtin, "B"), Jpeg("b"));
            }
            var dir = PimToolsRun.NewFolder();
            File.WriteAllLines(Path.Combine(dir, "in.csv"), new[] { gtins[0], gtins[1], gtins[0], gtins[2] }.Select(g => g + ";"));
            var ftpFolder = "b" + tag;
            var make = (FtpWebRequest)WebRequest.Create("ftp://localhost/" + ftpFolder + "/");
            make.Method = WebRequestMethods.Ftp.MakeDirectory;
            make.Credentials = FtpLogin;
            make.GetResponse().Close();

            var run = Run("command=Anreicherung", "format=Upload", "InputFile=" + Path.Combine(dir, "in.csv"), "Blocksize=2", "RemoveDuplicateEANs",
                "server=localhost", "path=" + ftpFolder, "ftpuser=pimftp", "ftppassword=pimftp-local", "WaitForRemoteServerTasks");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal(2, Regex.Matches(run.Output, "FTPBilder: Success").Count);
            Assert.Contains("FTPBilder: Success 2 Bilder hochgeladen", run.Output);
            Assert.Contains("FTPBilder: Success 1 Bilder hochgeladen", run.Output);
            Assert.Contains("Doppelt: 1", run.Output);
            Assert.Equal(gtins.Select(g => g.ToString()), File.ReadAllLines(Path.Combine(dir, "in_angereichert.csv")).Select(l => l.Split(';')[0]));
        }

        [Fact]
        public void AnreicherungUploadedImages_StopsAtAFormatWithoutFTPInfo()
        {
            // The format menu reads keys from a terminal (EnterNumber refuses redirected output).
            var (_, output) = PimToolsRun.RunInTerminal(new[] { "command=AnreicherungUploadedImages", "user=anr" + tag, "password=pw" }, PimToolsRun.Step.Keys("Abbrechen", "0\r"));

            Assert.Contains("Upload hat keine FTP-Infos!", output);
        }

        [Fact]
        public void PullRemotePimserver_CopiesTheTablesAndPicturesToTheTargetEndpoint()
        {
            var gtin = NewGTIN();
            var picture = AddPicture(AddVariation(gtin, "P"), Jpeg("p"));

            var run = Run("command=PullRemotePimserver", "localEPName=Testdatenbank");

            Assert.True(run.ExitCode == 0, run.Output);
            var target = PimServerConnectionpoints.Find("Testdatenbank");
            var db = target.MySQLSettings;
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
                Assert.Equal(Jpeg("p"), client.DownloadData(target.PimServerAddress + "/api/v1/Picture?file=" + Images.SQLIDToID(picture)));
            }
        }

        private static NetworkCredential FtpLogin => new NetworkCredential("pimftp", "pimftp-local");

        private (int ExitCode, string Output) Run(params string[] args) => PimToolsRun.Run(args.Concat(new[] { "user=anr" + tag, "password=pw" }).ToArray());

        private static byte[] Jpeg(string content) => new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }.Concat(Encoding.ASCII.GetBytes(content)).ToArray();

        private long NewGTIN() => 4000000000000L + random.Next(1, int.MaxValue) * 1000L + random.Next(1000);

        /// <summary>A row of the format Upload as the enrichment fills it for a variation of AddVariation: A EAN, B GLN, C supplier, D article, Y color, Z SKU, AB pictures.</summary>
        private string Enriched(long gtin, string gln, string name, string pictures)
        {
            var row = new string[28];
            row[0] = gtin.ToString();
            row[1] = gln;
            row[2] = "Lieferant " + tag;
            row[3] = "Artikel " + name + tag;
            row[24] = "schwarz";
            row[25] = "SKU" + tag;
            row[27] = pictures;
            return string.Join(";", row);
        }

        /// <summary>A variation with the GTIN, of an article "Artikel NAMEtag" of the supplier "Lieferant tag", color schwarz, SKU "SKUtag".</summary>
        private long AddVariation(long gtin, string name)
        {
            var lieferant = ConnectionHandler.SqlExecuteNonQuery(new Lieferant { ShortCutIM32 = "A" + tag, Description = "Lieferant " + tag }.ToInsertBuilder());
            var artikel = ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = "Artikel " + name + tag, LieferantID = lieferant }.ToInsertBuilder());
            return ConnectionHandler.SqlExecuteNonQuery(new ArtikelVariation { IDArtikel = artikel, GTIN = gtin, Lieferantfarbe = "schwarz", SKU = "SKU" + tag }.ToInsertBuilder());
        }

        /// <summary>The main picture row of the variation and its file sent to the server.</summary>
        private static long AddPicture(long variation, byte[] file)
        {
            var id = ConnectionHandler.SqlExecuteNonQuery(new VariationPicture { ForeignKey = variation, IstHauptbild = true }.ToInsertBuilder());
            Upload.UploadMultipartFormData(Server + "/api/v1/Picture?file=" + Images.SQLIDToID(id), null, null, new FileUploadInfo("p.jpg", new MemoryStream(file))).Close();
            return id;
        }
    }
}
