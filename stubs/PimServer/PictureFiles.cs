// Stand-in of the PIM web server: where picture and logo files lie (PIMBILD/Logos under the folder it is given,
// a\b\id\id.ext as de.BrileTia.PIM.Data.Images lays them out) and the picture IDs of the URLs (Images.SQLIDToID/IDToSQLID).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PimServer
{
    public class PictureFiles
    {
        private const string Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static readonly long XORKey = MakeKey();

        public PictureFiles(string baseDir, string subDir)
        {
            Dir = Path.Combine(baseDir, subDir);
        }

        public string Dir { get; }

        /// <summary>The SQL ID of a file name as the callers send it ("ABC12" or "ABC12.jpg"); 0 if none.</summary>
        public static long ToSqlId(string file)
        {
            if (string.IsNullOrEmpty(file))
                return 0;
            var dot = file.IndexOf('.');
            if (dot > 0)
                file = file.Substring(0, dot);
            long value = 0;
            foreach (var c in file.ToUpperInvariant())
            {
                var digit = Digits.IndexOf(c);
                if (digit < 0)
                    return 0;
                value = checked(value * Digits.Length + digit);
            }
            return value ^ XORKey;
        }

        public static string ToFileId(long sqlId)
        {
            var value = sqlId ^ XORKey;
            var sb = new StringBuilder();
            do
            {
                sb.Insert(0, Digits[(int)(value % Digits.Length)]);
                value /= Digits.Length;
            } while (value > 0);
            return sb.ToString();
        }

        public string Folder(long sqlId)
        {
            long a = sqlId / 1000, b = a / 1000;
            return Path.Combine(Dir, b.ToString(), a.ToString(), sqlId.ToString());
        }

        /// <summary>The stored file of the picture, null if there is none.</summary>
        public string Find(long sqlId)
        {
            var folder = Folder(sqlId);
            return Directory.Exists(folder) ? Directory.GetFiles(folder, sqlId + ".*").FirstOrDefault() : null;
        }

        /// <summary>Stores the picture as folder\id.ext (replacing an older one) and returns its path.</summary>
        public string Store(long sqlId, byte[] data, string ext)
        {
            var folder = Folder(sqlId);
            Directory.CreateDirectory(folder);
            foreach (var old in Directory.GetFiles(folder))
                File.Delete(old);
            var path = Path.Combine(folder, sqlId + ext);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>ImageType of the data (0 = JPEG, the only one there is) by its first bytes; null if not a picture of a known type.</summary>
        public static int? ImageType(byte[] data) => data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF ? 0 : null;

        private static long MakeKey()
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes("Brightwood"));
            var result = BitConverter.ToInt64(hash, 0);
            return result < 0 ? -result : result;
        }
    }
}
