using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// The picture tools that work on files under Images.PicturePath and on VariationPicture rows.
    /// PicturePath is PimServer.BaseDir (C:\PIM, under Mono a folder of that name in the working directory of PimToolsRunner) + PIMBILD.
    /// </summary>
    public class PictureFileToolsTests : IDisposable
    {
        /// <summary>
        /// Path.Combine returns C:\PIM alone on Windows, where it is rooted; elsewhere it is no
        /// rooted path and becomes a folder of that literal name under the test's base directory.
        /// </summary>
        private static readonly string BaseDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"C:\PIM");
        private static readonly string PicturePath = Path.Combine(BaseDir, "PIMBILD");
        /// <summary>
        /// Shared by all instances; xUnit may run test classes in parallel and Random is not
        /// thread-safe, hence the lock in NewGTIN.
        /// </summary>
        private static readonly Random Random = new Random();
        private readonly User user;
        /// <summary>
        /// Every ID added here loses its row and its picture folder in Dispose, also IDs that have
        /// only one of the two.
        /// </summary>
        private readonly List<long> pictureIDs = new List<long>();

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own admin; the GUID in the
        /// name keeps parallel tests apart.
        /// </summary>
        public PictureFileToolsTests()
        {
            Database.Connect();
            user = new User { Username = "pictools-" + Guid.NewGuid().ToString("N"), PasswordSalt = "salz", UserRole = UserRole.Admin, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            // The return value of the insert is taken as the new row's ID; Dispose deletes by it.
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
        }

        public void Dispose()
        {
            Delete<User>(user.ID);
            foreach (var id in pictureIDs)
            {
                Delete<VariationPicture>(id);
                // Rows stored only as blobs have no folder, and Directory.Delete throws on a
                // missing one.
                if (Directory.Exists(PictureDir(id)))
                {
                    Directory.Delete(PictureDir(id), true);
                }
            }
        }

        [Fact]
        public void RemoveInvalidPictureFiles_DeletesFolderAndRowOfPictureThatDoesNotDecode()
        {
            var good = AddPictureFile(Jpeg());
            // Three bytes no image decoder accepts: the invalid picture whose folder and row must
            // go.
            var bad = AddPictureFile(new byte[] { 1, 2, 3 });

            var run = Run("command=RemoveInvalidPictureFiles");

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Deleting " + PictureDir(bad), run.Output);
            Assert.True(File.Exists(PictureFile(good)));
            Assert.False(Directory.Exists(PictureDir(bad)));
            Assert.NotNull(Picture(good));
            Assert.Null(Picture(bad));

            // a picture that cannot be read now (its file links to a folder that is not there) is no invalid picture
            var unreadable = AddPictureFile(Jpeg());
            File.Delete(PictureFile(unreadable));
            // A symbolic link to a missing target, so the file name is there but reading it fails.
            // WaitForExit makes sure the link exists before the tool starts.
            Process.Start("ln", "-s /nicht/da/" + unreadable + ".jpg '" + PictureFile(unreadable) + "'").WaitForExit();

            Run("command=RemoveInvalidPictureFiles");

            Assert.NotNull(Picture(unreadable));
            Assert.True(Directory.Exists(PictureDir(unreadable)));
        }

        [Fact]
        public void DeleteUnreferencedPictures_DeletesFoldersBelowTheHighestIDWithoutRow()
        {
            var unreferenced = AddPictureFile(Jpeg());
            var referenced = AddPictureFile(Jpeg());
            // Row gone, folder kept: the folder the tool must delete.
            Delete<VariationPicture>(unreferenced);
            // An ID far above every row, with a folder but no row. Only folders below the highest
            // row ID count as unreferenced, so this one must stay; pictureIDs lets Dispose remove
            // it.
            var newer = referenced + 1000000000;
            WritePictureFile(newer, Jpeg());
            pictureIDs.Add(newer);

            var run = Run("command=DeleteUnreferencedPictures");

            // the local database is "lspim", which the connection point counts as the live DB: the tool deletes
            Assert.True(run.ExitCode == 0, run.Output);
            Assert.False(Directory.Exists(PictureDir(unreferenced)), run.Output);
            Assert.True(File.Exists(PictureFile(referenced)));
            Assert.True(File.Exists(PictureFile(newer)));
        }

        [Fact]
        public void DBPicToFilePic_WritesTheBlobToTheFolderOfItsID()
        {
            var jpeg = Jpeg();
            // A blob row only; ForeignKey 0 ties it to no variation. The file exists only once the
            // tool has written it.
            var id = AddPicture(new VariationPicture { ForeignKey = 0, Type = ImageType.JPEG, DataSteam = new MemoryStream(jpeg) });

            var run = Run("command=DBPicToFilePic");

            Assert.True(run.ExitCode == 0, run.Output);
            // a\b\id: id / 1000000, id / 1000, id
            Assert.Equal(Path.Combine(PicturePath, (id / 1000000).ToString(), (id / 1000).ToString(), id.ToString(), id + ".jpg"), PictureFile(id));
            Assert.Equal(jpeg, File.ReadAllBytes(PictureFile(id)));
        }

        [Fact]
        public void EANPicToDBPic_StoresNewGTINFilesAsBlobsOnce()
        {
            var gtin = NewGTIN();
            var variation = Insert(new ArtikelVariation { GTIN = gtin });
            var dir = PimToolsRun.NewFolder();
            var jpeg = Jpeg();
            File.WriteAllBytes(Path.Combine(dir, gtin + ".jpg"), jpeg);
            File.WriteAllBytes(Path.Combine(dir, gtin + "_seite.jpg"), jpeg);
            // Neither this name nor the .txt file below may become a picture: only the plain GTIN
            // file and the _seite file are expected.
            File.WriteAllBytes(Path.Combine(dir, "w_" + gtin + "_cache.jpg"), jpeg);
            File.WriteAllBytes(Path.Combine(dir, gtin + "_text.txt"), jpeg);

            // The tool reads the folder from standard input; the newline ends that line.
            var run = PimToolsRun.RunWithInput(dir + "\n", Login("command=EANPicToDBPic"));
            // The same folder again: files already stored must not be stored twice.
            var again = PimToolsRun.RunWithInput(dir + "\n", Login("command=EANPicToDBPic"));

            var pictures = PicturesOf(variation);
            Assert.True(run.ExitCode == 0, run.Output);
            // The main picture shows as "(main)" whatever its name; sorting makes the check
            // independent of row order.
            Assert.Equal(new[] { "(main)", "seite" }, pictures.Select(p => p.IstHauptbild ? "(main)" : p.Name).OrderBy(n => n).ToArray());
            // The cast assumes the mapped blob is a MemoryStream; any other stream type fails with
            // an InvalidCastException.
            Assert.All(pictures, p => Assert.Equal(jpeg, ((MemoryStream)p.DataSteam).ToArray()));
            // No "=>" in the second run's output is taken to mean nothing was stored again.
            Assert.DoesNotContain("=>", again.Output);
        }

        [Fact]
        public void GTINSKUPicBackup_CopiesThePicturesOfTheVariationUnderItsGTIN()
        {
            var gtin = NewGTIN();
            var lieferant = Insert(new Lieferant { Description = "Bildsicherung " + gtin, ShortCutIM32 = "BS" });
            var artikel = Insert(new Artikel { LieferantID = lieferant, Name = "Bild" + gtin });
            var variation = Insert(new ArtikelVariation { GTIN = gtin, IDArtikel = artikel });
            var main = AddPictureFile(Jpeg(), new VariationPicture { ForeignKey = variation, IstHauptbild = true, Type = ImageType.JPEG });
            // Red, so its bytes differ from the main picture and the comparisons below can tell
            // the files apart. The backup name is the GTIN followed by the stored name, underscore
            // included.
            var side = AddPictureFile(Jpeg(Color.Red), new VariationPicture { ForeignKey = variation, Name = "_seite", Type = ImageType.JPEG });

            var run = PimToolsRun.Run("command=GTINSKUPicBackup", "artvarid=" + variation);

            // GTINBILD, first two digits, first seven digits, GTIN: 2123456789012 lies in
            // GTINBILD\21\2123456\2123456789012. NewGTIN always gives 13 digits, so both
            // substrings exist.
            var gtinDir = Path.Combine(BaseDir, "GTINBILD", gtin.ToString().Substring(0, 2), gtin.ToString().Substring(0, 7), gtin.ToString());
            // This folder lies outside PicturePath, so Dispose does not remove it.
            try
            {
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(new[] { gtin + ".jpg", gtin + "_seite.jpg" }, Directory.GetFiles(gtinDir).Select(Path.GetFileName).OrderBy(n => n).ToArray());
                Assert.Equal(File.ReadAllBytes(PictureFile(main)), File.ReadAllBytes(Path.Combine(gtinDir, gtin + ".jpg")));
                Assert.Equal(File.ReadAllBytes(PictureFile(side)), File.ReadAllBytes(Path.Combine(gtinDir, gtin + "_seite.jpg")));
            }
            finally
            {
                if (Directory.Exists(gtinDir))
                {
                    Directory.Delete(gtinDir, true);
                }
            }
        }

        [Fact]
        public void GTINSKUPicBackup_WithoutGTIN_CopiesUnderSupplierAndSKU_UnnamedPictureByID()
        {
            var sku = "SKU-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var lieferant = Insert(new Lieferant { Description = "Bildsicherung " + sku, ShortCutIM32 = "K" + sku });
            var artikel = Insert(new Artikel { LieferantID = lieferant, Name = "Bild" + sku });
            var variation = Insert(new ArtikelVariation { SKU = sku, IDArtikel = artikel });
            // An empty name, not null, so AddPicture keeps it; the backup names such a picture
            // SKU_ID.jpg.
            var picture = AddPictureFile(Jpeg(), new VariationPicture { ForeignKey = variation, Name = "", Type = ImageType.JPEG });

            var run = PimToolsRun.Run("command=GTINSKUPicBackup", "artvarid=" + variation);

            // Removing the supplier folder also removes the SKU folder inside it.
            var skuDir = Path.Combine(BaseDir, "backup", "skuBild", "K" + sku);
            try
            {
                Assert.True(run.ExitCode == 0, run.Output);
                Assert.Equal(File.ReadAllBytes(PictureFile(picture)), File.ReadAllBytes(Path.Combine(skuDir, sku, sku + "_" + picture + ".jpg")));
            }
            finally
            {
                if (Directory.Exists(skuDir))
                {
                    Directory.Delete(skuDir, true);
                }
            }
        }

        private (int ExitCode, string Output) Run(params string[] args) => PimToolsRun.Run(Login(args));

        /// <summary>
        /// The password goes encrypted with PasswortTool, marked by passwordtype=PIM.
        /// </summary>
        private string[] Login(params string[] args) => args.Concat(new[] { "user=" + user.Username,
            "password=" + de.BrileTia.PIM.Tools.Password.PasswortTool.Encrypt("geheim"), "passwordtype=PIM" }).ToArray();

        private static long NewGTIN()
        {
            lock (Random)
            {
                // Range 2000000000000 to 2999999999998, always 13 digits; NextDouble 0.5 gives
                // 2000000000000 + 499999999999 = 2499999999999, as the cast truncates.
                return 2000000000000 + (long)(Random.NextDouble() * 999999999999);
            }
        }

        private static byte[] Jpeg(Color? color = null)
        {
            using (var bmp = new Bitmap(8, 8))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(color ?? Color.Blue);
                }
                // A real, decodable JPEG, unlike the bare start bytes of PictureTestData.Jpeg;
                // RemoveInvalidPictureFiles must keep it.
                bmp.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// DBPicToFilePic_WritesTheBlobToTheFolderOfItsID expects id / 1000000, id / 1000, id here:
        /// ID 12345678 lies in 12, 12345, 12345678.
        /// </summary>
        private static string PictureDir(long id) => Path.Combine(PicturePath, Images.GetPath(id));

        private static string PictureFile(long id) => Path.Combine(PictureDir(id), id + ".jpg");

        private static void WritePictureFile(long id, byte[] data)
        {
            Directory.CreateDirectory(PictureDir(id));
            File.WriteAllBytes(PictureFile(id), data);
        }

        private long AddPicture(VariationPicture picture)
        {
            // Only null is replaced, so an empty name stays empty.
            picture.Name = picture.Name ?? "pictools-" + Guid.NewGuid().ToString("N");
            var id = Insert(picture);
            // Recorded before any file is written, so Dispose removes the row even if writing
            // fails.
            pictureIDs.Add(id);
            return id;
        }

        private long AddPictureFile(byte[] data, VariationPicture picture = null)
        {
            var id = AddPicture(picture ?? new VariationPicture { ForeignKey = 0, Type = ImageType.JPEG });
            WritePictureFile(id, data);
            return id;
        }

        private static long Insert<T>(T item) where T : de.BrileTia.Core.Mapper.MappableObject
            => ConnectionHandler.SqlExecuteNonQuery(item.ToInsertBuilder(false));

        private static void Delete<T>(long id) where T : de.BrileTia.Core.Mapper.MappableObject
            => ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<T>(),
                Where = FieldValueComparer.FromMappableObject<T>("ID", Operator.Equal, id),
            });

        private static VariationPicture Picture(long id)
            => ConnectionHandler.SqlExecuteMapSingle<VariationPicture>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ID), Operator.Equal, id),
            });

        private List<VariationPicture> PicturesOf(long variation)
        {
            var pictures = ConnectionHandler.SqlExecuteMapAll<List<VariationPicture>, VariationPicture>(new SelectBuilder
            {
                Fields = Field.All,
                From = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), Operator.Equal, variation),
            });
            // The tool created these rows, so they are recorded for Dispose.
            pictureIDs.AddRange(pictures.Select(p => p.ID));
            return pictures;
        }
    }
}
