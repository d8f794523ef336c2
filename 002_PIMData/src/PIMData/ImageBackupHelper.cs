/*
 * Places a product picture into a backup tree keyed by the variation's GTIN or, without one, by
 * supplier and SKU. The target path and name come from the variation, supplier and picture. The
 * file is then created as a hard link to the source, else a symbolic link, else a plain copy, and
 * the Result value reports which one happened. The picture-ID overload extends BaseSelectBuilder
 * with an ID filter, loads one joined row into DataRow and forwards its three objects to the main
 * Create.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data.SQL.Builder.Definition;
using de.BrileTia.PIM.Objects;
using MySqlConnector;

namespace de.BrileTia.PIM.Data
{
  public static class ImageBackupHelper
  {
    /// <summary>
    /// Win32 link functions. Where Kernel32 is absent a call throws DllNotFoundException or
    /// EntryPointNotFoundException, which Create catches.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = nameof(CreateHardLink))]
    private static extern bool CreateHardLink
    (
      string lpFileName,
      string lpExistingFileName,
      IntPtr lpSecurityAttributes
    );
    [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = nameof(CreateSymbolicLink))]
    private static extern bool CreateSymbolicLink
    (
      string lpFileName,
      string lpExistingFileName,
      IntPtr lpSecurityAttributes
    );

    public static SelectBuilder BaseSelectBuilder
    {
      get
      {
        // Each read builds a new query, so callers can add WHERE conditions without affecting each
        // other. It selects picture, variation and supplier columns from picture joined to
        // variation, then to article, then to supplier.
        var q = new SelectBuilder();

        q.Fields = new FieldCollection
        {
          FieldCollection.FromMappableObject<VariationPicture>("ID", "Name", "Type", "IstHauptbild"),
          FieldCollection.FromMappableObject<ArtikelVariation>("GTIN", "SKU", "ID"),
          FieldCollection.FromMappableObject<LieferantBase>("ShortCutIM32", "Description"),
        };
        q.From = new JoinBuilder
        {
          Left = new JoinBuilder
          {
            Left = JoinBuilder.FromMappableRelation<VariationPicture, ArtikelVariation>(Join.Inner),
            Join = Join.Inner,
            Right = TableName.FromMappableObject<ArtikelBase>(),
            On = FieldComparer.FromMappableRelation<ArtikelVariation, PIM.Objects.Artikel>()
          },
          Join = Join.Inner,
          Right = TableName.FromMappableObject<Lieferant>(),
          On = FieldComparer.FromMappableRelation<Lieferant, PIM.Objects.Artikel>()
        };

        return q;
      }
    }

    public static Result Create(string source, LieferantBase lieferant,
      ArtikelVariationBase variation, VariationPicture picture) => 
      Create(source, lieferant, variation, picture, out _);
    public static Result Create(string source, LieferantBase lieferant,
      ArtikelVariationBase variation, VariationPicture picture, out string targetFilePath)
    {
      var sb = new StringBuilder();
      string sourceDir;

      if (variation.GTIN.HasValue)
      {
        // The GTIN is padded to 13 digits and split into folders by its first 2 and first 7
        // digits; e.g. 12345 becomes 0000000012345 in folders 00, 0000000 and 0000000012345.
        var gtin = variation.GTIN.ToString().PadLeft(13, '0');
        sourceDir = Path.Combine(Images.GTINBildPath,
          gtin.Substring(0, 2), gtin.Substring(0, 7), gtin);
        sb.Append(gtin);
      }
      else if (!string.IsNullOrWhiteSpace(variation.SKU))
      {
        sourceDir = Path.Combine(Images.SKUBildPath,
          lieferant.ToString(MerkmalStringFormat.NoAdditionalParts), variation.SKU);
        sb.Append(variation.SKU);
      }
      else
      {
        // Without a GTIN or a non-blank SKU there is no folder to place the file in, so the out
        // path is null and Error is returned.
        targetFilePath = null;
        return Result.Error;
      }

      // The main picture is named after the GTIN or SKU alone. Other pictures get "_" plus the
      // name with one leading underscore removed, or the picture ID when that leaves nothing. E.g.
      // SKU AB1 with name "_back" gives "AB1_back", while a name of just "_" gives "AB1_" followed
      // by the ID.
      if (!picture.IstHauptbild)
      {
        sb.Append('_');
        var pictureName = picture.Name;

        if (!string.IsNullOrWhiteSpace(pictureName) && pictureName.StartsWith("_"))
        {
          pictureName = pictureName.Substring(1);
        }
        if (!string.IsNullOrWhiteSpace(pictureName))
        {
          sb.Append(pictureName);
        }
        else
        {
          sb.Append(picture.ID);
        }
      }

      sb.Append(picture.Type.Value.GetFileExtension());

      targetFilePath = Path.Combine(sourceDir, sb.ToString());

      // An existing target is left untouched and reported as Exists, so repeated calls do not
      // overwrite earlier backups.
      if (File.Exists(targetFilePath))
      {
        return Result.Exists;
      }
      else
      {
        Directory.CreateDirectory(sourceDir);

        try
        {
        // Each link call is checked by looking for the file afterwards. A hard link only works
        // within one volume, so a failure falls through to a symbolic link and then to a full
        // copy.
        if (CreateHardLink(targetFilePath, source, IntPtr.Zero) &&
          File.Exists(targetFilePath))
        {
          return Result.Hardlink;
        }
        else if (CreateSymbolicLink(targetFilePath, source, IntPtr.Zero) &&
          File.Exists(targetFilePath))
        {
          return Result.Symlink;
        }
        else
        {
          File.Copy(source, targetFilePath);
          return Result.Copy;
        }
        }
        catch (Exception ex) when (ex is EntryPointNotFoundException || ex is DllNotFoundException)
        {
          // no Kernel32 links (Mono on Linux): copy as when linking fails
          File.Copy(source, targetFilePath);
          return Result.Copy;
        }
      }
    }

    public static Result Create(string source, long imageID)
    {
      var q = BaseSelectBuilder;
      q
        .GetWhereAsAnd()
        .Add(FieldValueComparer.FromMappableObject<VariationPicture>(
          nameof(VariationPicture.ID), Operator.Equal, imageID, true))
        ;

      // Maps one row into DataRow; an unknown picture ID gives null and thus Error.
      var obj = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
        .SqlExecuteMapSingle<DataRow>(q);
      if (obj == null)
      {
        return Result.Error;
      }

      return Create(source, obj.Lieferant, obj.Variation, obj.Picture);
    }

    public enum Result
    {
      Error,
      Exists,
      Symlink,
      Hardlink,
      Copy,
    }

    public class DataRow : MappableObject
    {
      public LieferantBase Lieferant { get; } = new LieferantBase();
      public VariationPicture Picture { get; } = new VariationPicture();
      public ArtikelVariation Variation { get; } = new ArtikelVariation();

      /// <summary>
      /// Each object maps its own columns from the same record, matching the three field groups
      /// selected in BaseSelectBuilder.
      /// </summary>
      public override void Map(ColumnValueSource dataRecord, MapConversionFlags flags)
      {
        Picture.Map(dataRecord, flags);
        Variation.Map(dataRecord, flags);
        Lieferant.Map(dataRecord, flags);
      }
    }
  }
}
