/*
 * Holds the image storage roots under PimServer.BaseDir and converts between the text picture ID
 * and its numeric database ID. The static constructor sets the folders, builds the upper-cased
 * list of cache file-name prefixes, and creates a case-insensitive base-36 converter and an XOR
 * key. IDToSQLID parses with the converter and then XORs; SQLIDToID XORs back and formats. GetPath
 * spreads numeric IDs over nested folders.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using de.BrileTia.Core;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Data
{
  /// <summary>
  /// Provides some SQL method on images to get the
  /// BILD Path, SQLID to ID or ID to SQLID
  /// </summary>
  public static class Images
  {
    private static readonly Core.NumberBaseConverter Converter;
    public const long InvalidID = 0;
    public static readonly string GTINBildPath;
    public static readonly string LogoPath;
    public static readonly string PicturePath;
    private static readonly ReadOnlyCollection<string> PossibleCacheImageFileNameBeginnings;
    public static readonly string SKUBildPath;
    public static readonly long XORKey;

    static Images()
    {
      var baseDir = PimServer.BaseDir;

      PicturePath = Path.Combine(baseDir, "PIMBILD");
      LogoPath = Path.Combine(baseDir, "Logos");
      GTINBildPath = Path.Combine(baseDir, "GTINBILD");
      SKUBildPath = Path.Combine(baseDir, "backup", "skuBild");

      var lookups = new List<string>
      {
        "w_",
      };
      foreach (ImageSize value in System.Enum.GetValues(typeof(ImageSize)))
      {
        lookups.Add(value.ToString() + "_");
      }

      // Prefixes are upper-cased once here because IsCacheName upper-cases the file name before
      // comparing.
      for (int i = 0; i < lookups.Count; i++)
      {
        lookups[i] = lookups[i].ToUpper();
      }
      PossibleCacheImageFileNameBeginnings = lookups.AsReadOnly();

      Converter = new Core.NumberBaseConverter(
        caseInsensitive: true,
        lookupType: Core.NumberBaseConverter.LookupType.Unknown,
        lookup: "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");

      XORKey = GenerateXORKey();
    }

    public static System.Drawing.Imaging.ImageFormat GetImageFormat(ImageType type)
    {
      // Only JPEG is mapped; any other type throws ArgumentOutOfRangeException.
      return type == ImageType.JPEG ? System.Drawing.Imaging.ImageFormat.Jpeg : throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
    }

    public static string GetPath(string id)
    {
      return GetPath(IDToSQLID(id));
    }

    public static string GetPath(long id)
    {
      // Integer division yields millions, thousands and the ID itself; e.g. 1234567 becomes
      // folders 1, 1234 and 1234567.
      long thousands = id / 1000, millions = thousands / 1000;
      return Path.Combine(millions.ToString(), thousands.ToString(), id.ToString());
    }

    /// <summary>
    /// Converts id to a sql id
    /// </summary>
    /// <param name="id">old-format id, a-z A-Z 0-9</param>
    /// <returns>new-format sql id</returns>
    public static long IDToSQLID(string id)
    {
      if (id == null)
      {
        throw new System.ArgumentNullException(nameof(id));
      }
      var index = id.IndexOf('.');
      // Everything from the first dot on is dropped, so "ABC.jpg" is parsed as "ABC". A dot at
      // position 0 is kept and passed to the parser.
      if (index > 0)
      {
        id = id.Substring(0, index);
      }

      if (!Converter.TryParse(id, out long result))
      {
        // Unparsable input yields InvalidID (0) rather than an exception; only null throws.
        return InvalidID;
      }

      return result ^ XORKey;
    }

    public static bool IsCacheName(string path)
    {
      var fileName = Path.GetFileName(path)?.ToUpper();
      foreach (var lookup in PossibleCacheImageFileNameBeginnings)
      {
        if (fileName.StartsWith(lookup))
        {
          return true;
        }
      }
      // A name counts as a cache file if it starts with one of the prefixes (e.g. w_12.jpg matches
      // W_) or contains "Watermark" in any case.
      return fileName.IndexOf("Watermark", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Converts sqlid to a id
    /// </summary>
    /// <param name="id">new-format sql id</param>
    /// <returns>old-format id, a-z A-Z 0-9</returns>
    public static string SQLIDToID(this long id)
    {
      // XOR with the same key undoes the XOR applied in IDToSQLID before formatting.
      id ^= XORKey;
      return Converter.ToString(id);
    }

    public static bool TryIDToSQLID(string id, out long result)
    {
      if (id == null)
      {
        result = 0;
      }
      else
      {
        result = IDToSQLID(id);
      }
      // 0 is InvalidID, so both a null input and a failed parse return false.
      return result != 0;
    }

    private static long GenerateXORKey()
    {
      using (var md5 = MD5.Create())
      {
        var bytes = Encoding.UTF8.GetBytes("Brightwood");
        var hash = md5.ComputeHash(bytes, 0, bytes.Length);
        var result = System.BitConverter.ToInt64(hash, 0);
        // The first 8 hash bytes are read as a long, which is negated when negative.
        if (0 > result)
        {
          result *= -1;
        }
        return result;
      }
    }
  }
}
