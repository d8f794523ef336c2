using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using de.BrileTia.Core.Web;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>Test data of the picture and enrichment tests: variations with pictures on the PIM server stand-in, folders on vsftpd.</summary>
    internal static class PictureTestData
    {
        public const string Server = "https://localhost:44399";
        /// <summary>
        /// Seeded from a new GUID rather than the clock, so test processes started at the same
        /// moment draw different GTINs.
        /// </summary>
        private static readonly Random random = new Random(Guid.NewGuid().GetHashCode());

        public static NetworkCredential FtpLogin => new NetworkCredential("pimftp", "pimftp-local");

        /// <summary>Connects the database and adds an administrator with the password pw; returns its ID.</summary>
        public static long AddUser(string username)
        {
            Database.Connect();
            var user = new User { Username = username, PasswordSalt = "salt", UserRole = UserRole.Admin, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("pw", user.PasswordSalt);
            return ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder());
        }

        /// <summary>The bytes of a JPEG file (its first bytes, then the content).</summary>
        public static byte[] Jpeg(string content) => new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 }.Concat(Encoding.ASCII.GetBytes(content)).ToArray();

        /// <summary>
        /// 4000000001000 to 6147483646999, always 13 digits and never in the range of
        /// PictureFileToolsTests.NewGTIN; draws 123456 and 789 give 4000123456789.
        /// </summary>
        public static long NewGTIN() => 4000000000000L + random.Next(1, int.MaxValue) * 1000L + random.Next(1000);

        public static long AddLieferant(string shortcut, string description)
        {
            return ConnectionHandler.SqlExecuteNonQuery(new Lieferant { ShortCutIM32 = shortcut, Description = description }.ToInsertBuilder());
        }

        /// <summary>A variation with the GTIN (or none) of a new article of the supplier.</summary>
        public static long AddVariation(long lieferant, string artikel, string farbe, long? gtin, string sku = null)
        {
            // Every call adds its own article, even for a name already used.
            var artikelID = ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = artikel, LieferantID = lieferant }.ToInsertBuilder());
            return ConnectionHandler.SqlExecuteNonQuery(new ArtikelVariation { IDArtikel = artikelID, GTIN = gtin, Lieferantfarbe = farbe, SKU = sku }.ToInsertBuilder());
        }

        /// <summary>A picture row of the variation and, if given, its file sent to the server.</summary>
        public static long AddPicture(long variation, string name, bool main, byte[] file)
        {
            // The row comes first: its ID names the file on the server.
            var id = ConnectionHandler.SqlExecuteNonQuery(new VariationPicture { ForeignKey = variation, Name = name, IstHauptbild = main }.ToInsertBuilder());
            if (file != null)
            {
                // The response is closed at once; only the upload matters.
                Upload.UploadMultipartFormData(Server + "/api/v1/Picture?file=" + Images.SQLIDToID(id), null, null, new FileUploadInfo("p.jpg", new MemoryStream(file))).Close();
            }
            return id;
        }

        /// <summary>A new folder on vsftpd (user pimftp); returns its name.</summary>
        public static string MakeFtpFolder(string name)
        {
            var make = (FtpWebRequest)WebRequest.Create("ftp://localhost/" + name + "/");
            make.Method = WebRequestMethods.Ftp.MakeDirectory;
            make.Credentials = FtpLogin;
            // GetResponse throws a WebException if the server refuses, for example a folder that
            // already exists, so callers pass a fresh name.
            make.GetResponse().Close();
            return name;
        }
    }
}
