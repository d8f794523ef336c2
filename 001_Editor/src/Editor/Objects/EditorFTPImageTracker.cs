/*
 * Extends FTPImageTracker with display columns that are filled from query results.
 * MapDirection.FromSQL marks them as read from SQL, and each setter raises a property change.
 * VariationPictureIDString holds a cached conversion of VariationPictureID through
 * Images.SQLIDToID. The getter fills the cache on first read. Setting VariationPictureID clears
 * the cache and raises a change notification, so bound views read the string again and get a value
 * recomputed from the new ID.
 */
namespace de.BrileTia.PIM.Editor.Objects;

using de.BrileTia.Core.Mapper;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;

internal class EditorFTPImageTracker : FTPImageTracker
{
  private string _Artikelname;
  private ulong _GTIN;
  private long _IDArtikelVariation;
  private string _LieferantName;
  private bool _PictureIsMainImage;
  private string _PictureName;
  private string _SKU;
  private string _UserName;
  private string _VariationPictureIDString;

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public string Artikelname
  {
    get
    {
      return _Artikelname;
    }

    set
    {
      _Artikelname = value;
      this.RaisePropertyChanged(nameof(Artikelname));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public ulong GTIN
  {
    get
    {
      return _GTIN;
    }

    set
    {
      _GTIN = value;
      this.RaisePropertyChanged(nameof(GTIN));
    }
  }

  /// <summary>
  /// The mapper links this column to ArtikelVariation.ID.
  /// </summary>
  [MappableAttribute(Direction = MapDirection.FromSQL)]
  [ForeignKeyAttribute(typeof(ArtikelVariation), nameof(ArtikelVariation.ID))]
  public long IDArtikelVariation
  {
    get
    {
      return _IDArtikelVariation;
    }

    set
    {
      _IDArtikelVariation = value;
      this.RaisePropertyChanged(nameof(IDArtikelVariation));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public string LieferantName
  {
    get
    {
      return _LieferantName;
    }

    set
    {
      _LieferantName = value;
      this.RaisePropertyChanged(nameof(LieferantName));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public bool PictureIsMainImage
  {
    get
    {
      return _PictureIsMainImage;
    }

    set
    {
      _PictureIsMainImage = value;
      this.RaisePropertyChanged(nameof(PictureIsMainImage));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public string PictureName
  {
    get
    {
      return _PictureName;
    }

    set
    {
      _PictureName = value;
      this.RaisePropertyChanged(nameof(PictureName));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public string SKU
  {
    get
    {
      return _SKU;
    }

    set
    {
      _SKU = value;
      this.RaisePropertyChanged(nameof(SKU));
    }
  }

  [MappableAttribute(Direction = MapDirection.FromSQL)]
  public string UserName
  {
    get
    {
      return _UserName;
    }

    set
    {
      _UserName = value;
      this.RaisePropertyChanged(nameof(UserName));
    }
  }

  /// <summary>
  /// Overridden only to drop the cached string whenever the ID changes.
  /// </summary>
  public override long VariationPictureID
  {
    get
    {
      return base.VariationPictureID;
    }

    set
    {
      base.VariationPictureID = value;
      // Going through the private setter both clears the cache and raises the change for
      // VariationPictureIDString, so the next read converts the new ID.
      this.VariationPictureIDString = null;
    }
  }

  public string VariationPictureIDString
  {
    get
    {
      // A null field means the string is not computed yet or the cache was cleared. If SQLIDToID
      // returns null, the conversion runs again on every read.
      if (this._VariationPictureIDString == null)
      {
        // The field is assigned directly rather than through the setter, so computing the value
        // raises no change notification.
        this._VariationPictureIDString = Images.SQLIDToID(this.VariationPictureID);
      }

      return this._VariationPictureIDString;
    }

    private set
    {
      this._VariationPictureIDString = value;
      this.RaisePropertyChanged(nameof(this.VariationPictureIDString));
    }
  }
}
