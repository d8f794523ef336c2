using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using Xunit;
using static de.BrileTia.PIM.Tests.Tools.PictureTestData;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// The picture tools that work through the PIM server. Needs the server stand-in on https://localhost:44399 and vsftpd
    /// with the user pimftp (both started by .ci/pimserver-start).
    /// </summary>
    public class PictureUploadToolsTests
    {
        /// <summary>
        /// xUnit creates an instance per test, so each test has its own tag; it keeps the user, the
        /// supplier shortcut L&lt;tag&gt; and the article names apart.
        /// </summary>
        private readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 10);

        public PictureUploadToolsTests()
        {
            // The user pic<tag> with password pw, which Run logs in with.
            AddUser("pic" + tag);
        }

        [Fact]
        public void EANpicToPIMpic_UploadsTheMainPictureAndTypedPicturesByGTIN()
        {
            var gtin = NewGTIN();
            var variation = AddVariation(AddLieferant(), "E" + tag, "01", gtin);
            var dir = PimToolsRun.NewFolder();
            File.WriteAllBytes(Path.Combine(dir, gtin + ".jpg"), Jpeg("main"));
            File.WriteAllBytes(Path.Combine(dir, gtin + "_back.jpg"), Jpeg("back"));
            // No GTIN in the name: counted among the 3 files but not imported.
            File.WriteAllBytes(Path.Combine(dir, "keinegtin.jpg"), Jpeg("x"));

            var run = Run("command=EANpicToPIMpic", "path=" + dir);

            Assert.Contains("2 von 3 Bildern importiert", run.Output);
            var pics = Pictures(variation);
            var main = pics.Single(p => p.IstHauptbild);
            var back = pics.Single(p => !p.IstHauptbild);
            // The main picture gets no name; for gtin_back.jpg the part after the underscore
            // becomes the name.
            Assert.Null(main.Name);
            Assert.Equal("back", back.Name);
            Assert.Equal(ImageType.JPEG, main.Type);
            Assert.Equal(Jpeg("main"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(main.ID)));
            Assert.Equal(Jpeg("back"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(back.ID)));
        }

        [Fact]
        public void EANpicToPIMpic_NoOverrideKeepsAnExistingPicture()
        {
            var gtin = NewGTIN();
            var variation = AddVariation(AddLieferant(), "N" + tag, "01", gtin);
            var id = AddPicture(variation, null, true, Jpeg("old"));
            var dir = PimToolsRun.NewFolder();
            File.WriteAllBytes(Path.Combine(dir, gtin + ".jpg"), Jpeg("new"));

            // With NoOverride the existing main picture stays; without it the same row is updated
            // rather than a new one added.
            var kept = Run("command=EANpicToPIMpic", "path=" + dir, "NoOverride");
            Assert.Contains("0 von 1 Bildern importiert", kept.Output);
            Assert.Equal(Jpeg("old"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(id)));

            var replaced = Run("command=EANpicToPIMpic", "path=" + dir);
            Assert.Contains("0 neu angelegt und 1 aktualisiert", replaced.Output);
            Assert.Equal(id, Pictures(variation).Single().ID);
            Assert.Equal(Jpeg("new"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(id)));
        }

        [Fact]
        public void EANpicToPIMpic_AnUnreachableServerIsAnError()
        {
            var gtin = NewGTIN();
            AddVariation(AddLieferant(), "U" + tag, "01", gtin);
            var dir = PimToolsRun.NewFolder();
            File.WriteAllBytes(Path.Combine(dir, gtin + ".jpg"), Jpeg("main"));

            // Mono without a TLS provider reaches no HTTPS server: a web error without HTTP response
            Environment.SetEnvironmentVariable("MONO_TLS_PROVIDER", "keiner");
            (int ExitCode, string Output) run;
            // Environment variables are process-wide; the finally clears it even if the run
            // throws, so later runs are not affected.
            try
            {
                run = Run("command=EANpicToPIMpic", "path=" + dir);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_TLS_PROVIDER", null);
            }

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("WebException", run.Output);
            Assert.DoesNotContain("1 von 1 Bildern importiert", run.Output);
        }

        [Fact]
        public void IMpicToPIMpic_Direct_FindsTheVariationByArticleAndSupplierColor()
        {
            var lieferant = AddLieferant();
            // Same article and color prefix 03, but no GTIN: the picture must go to the red
            // variation, not this one.
            AddVariation(lieferant, "A" + tag, "03 ohne GTIN", null);
            var red = AddVariation(lieferant, "A" + tag, "03 rot", NewGTIN());
            var blue = AddVariation(lieferant, "A" + tag, "05 blau", NewGTIN());
            var dir = PimToolsRun.NewFolder();
            // Article, color and picture name: article A<tag>, color 03, name detail.
            File.WriteAllBytes(Path.Combine(dir, "A" + tag + "_03_detail.jpg"), Jpeg("detail"));

            // supplier is the shortcut L<tag> given by AddLieferant.
            var run = Run("command=IMpicToPIMpic", "type=Direct", "supplier=L" + tag, "path=" + dir);

            Assert.Contains("1 von 1 Bildern importiert", run.Output);
            var pic = Pictures(red).Single();
            Assert.Equal("detail", pic.Name);
            Assert.False(pic.IstHauptbild);
            Assert.Equal(Jpeg("detail"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(pic.ID)));
            Assert.Empty(Pictures(blue));
        }

        [Fact]
        public void ARTpicToPIMpic_GivesTheArticlePictureToItsFirstGTINFromSubfolders()
        {
            var lieferant = AddLieferant();
            var variation = AddVariation(lieferant, "B" + tag, "01", NewGTIN());
            var dir = PimToolsRun.NewFolder();
            // The picture lies in a subfolder, which the tool must search.
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllBytes(Path.Combine(dir, "sub", "B" + tag + "_2.jpg"), Jpeg("art"));
            // no article C..., only one whose name (and SKU) begins with it
            var other = AddVariation(lieferant, "C" + tag + "2", "01", NewGTIN(), "C" + tag + "2_01");
            File.WriteAllBytes(Path.Combine(dir, "C" + tag + "_2.jpg"), Jpeg("fremd"));

            var run = Run("command=ARTpicToPIMpic", "supplier=L" + tag, "path=" + dir);

            Assert.Contains("1 von 2 Bildern importiert", run.Output);
            var pic = Pictures(variation).Single();
            // The part after the article name and underscore.
            Assert.Equal("2", pic.Name);
            Assert.Equal(Jpeg("art"), Served("/api/v1/Picture?file=" + Images.SQLIDToID(pic.ID)));
            Assert.Empty(Pictures(other));
        }

        [Fact]
        public void PimPicToGTINPic_DownloadsTheOriginalsIntoGTINFolders()
        {
            var gtin = NewGTIN();
            var variation = AddVariation(AddLieferant(), "G" + tag, "01", gtin);
            AddPicture(variation, null, true, Jpeg("main"));
            AddPicture(variation, "side", false, Jpeg("side"));
            var dir = PimToolsRun.NewFolder();

            var run = Run("command=PimPicToGTINPic", "path=" + dir);

            // PadLeft keeps 13 digits; NewGTIN already has 13, so here it changes nothing.
            // Folders: first 2 digits, first 7, whole GTIN.
            var g = gtin.ToString().PadLeft(13, '0');
            var folder = Path.Combine(dir, g.Substring(0, 2), g.Substring(0, 7), g);
            Assert.True(File.Exists(Path.Combine(folder, g + ".jpg")), run.Output);
            Assert.Equal(Jpeg("main"), File.ReadAllBytes(Path.Combine(folder, g + ".jpg")));
            Assert.Equal(Jpeg("side"), File.ReadAllBytes(Path.Combine(folder, g + "_side.jpg")));
        }

        [Fact]
        public void RemoveEmptyPictures_DeletesRowsWhoseFileTheServerLacks()
        {
            var variation = AddVariation(AddLieferant(), "R" + tag, "01", NewGTIN());
            var withFile = AddPicture(variation, null, true, Jpeg("da"));
            // No file is sent, so the server has none for this row.
            var withoutFile = AddPicture(variation, "leer", false, null);

            var run = Run("command=RemoveEmptyPictures");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Equal(new[] { withFile }, Pictures(variation).Select(p => p.ID).ToArray());
        }

        [Fact]
        public void ImageValidator_ReportsAListedPictureTheServerCannotDeliver()
        {
            var variation = AddVariation(AddLieferant(), "V" + tag, "01", NewGTIN());
            // Inserted without an upload, so the server has no file for it and answers 404.
            var broken = new VariationPicture { ForeignKey = variation, IstHauptbild = true, Type = ImageType.JPEG };
            ConnectionHandler.SqlExecuteNonQuery(broken.ToInsertBuilder());

            var run = Run("command=ImageValidator");

            Assert.Contains("404", run.Output);
        }

        [Fact]
        public void LiefLogoToDBLogo_StoresALogoRowAndFileForTheSupplierShortcut()
        {
            var lieferant = AddLieferant();
            var dir = PimToolsRun.NewFolder();
            File.WriteAllBytes(Path.Combine(dir, "L" + tag + "_klein.jpg"), Jpeg("logo"));
            // Another shortcut: must not become a logo of this supplier, which Single below
            // checks.
            File.WriteAllBytes(Path.Combine(dir, "X" + tag + "_gross.jpg"), Jpeg("fremd"));

            // Mono's folder dialog starts at the desktop folder (XDG_DESKTOP_DIR): two Tabs reach its tree, Enter takes the folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", dir);
            // Cleared even if the run throws, as the variable is process-wide.
            try
            {
                PimToolsRun.RunInTerminal(new[] { "command=LiefLogoToDBLogo", "user=pic" + tag, "password=pw" }, PimToolsRun.Step.Dialog("Ordner", "\t\t", "Browse For Folder"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            }

            var logo = ConnectionHandler.SqlExecuteMapAll<List<LieferantenLogoPic>, LieferantenLogoPic>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<LieferantenLogoPic>(),
                Where = FieldValueComparer.FromMappableObject<LieferantenLogoPic>(nameof(LieferantenLogoPic.ForeignKey), Operator.Equal, lieferant),
            }).Single();
            Assert.Equal("klein", logo.Name);
            Assert.Equal(ImageType.JPEG, logo.Type);
            Assert.Equal(Jpeg("logo"), Served("/api/v1/Logo?file=" + Images.SQLIDToID(logo.ID)));
        }

        [Fact]
        public void FTPImageReuploader_SendsThePicturesOfTheFTPFolderAgain()
        {
            var variation = AddVariation(AddLieferant(), "F" + tag, "01", NewGTIN());
            var id = AddPicture(variation, null, true, Jpeg("aktuell"));
            // The FTP file is named by the picture's file ID, as on the server.
            var fileUri = "ftp://localhost/" + MakeFtpFolder("t" + tag) + "/" + Images.SQLIDToID(id) + ".jpg";
            using (var ftp = new WebClient { Credentials = FtpLogin })
            {
                // Stale content; the tool must replace it with the server's current picture.
                ftp.UploadData(fileUri, Jpeg("alt"));
            }

            var run = Run("command=FTPImageReuploader", "server=localhost", "path=t" + tag, "ftpuser=pimftp", "ftppassword=pimftp-local");

            Assert.Contains("1 Bilder gefunden.", run.Output);
            using (var ftp = new WebClient { Credentials = FtpLogin })
            {
                Assert.Equal(Jpeg("aktuell"), ftp.DownloadData(fileUri));
            }
        }

        /// <summary>
        /// The password goes in plain here, without passwordtype.
        /// </summary>
        private (int ExitCode, string Output) Run(params string[] args) => PimToolsRun.Run(args.Concat(new[] { "user=pic" + tag, "password=pw" }).ToArray());

        private long AddLieferant() => PictureTestData.AddLieferant("L" + tag, "Bilder " + tag);

        private static List<VariationPicture> Pictures(long variation)
        {
            return ConnectionHandler.SqlExecuteMapAll<List<VariationPicture>, VariationPicture>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), Operator.Equal, variation),
            });
        }

        /// <summary>
        /// DownloadData throws a WebException on an error status such as 404.
        /// </summary>
        private static byte[] Served(string url)
        {
            using (var client = new WebClient())
            {
                return client.DownloadData(Server + url);
            }
        }
    }
}
