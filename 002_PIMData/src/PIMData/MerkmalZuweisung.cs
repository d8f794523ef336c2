/*
 * Assigns a feature type, keeping both the enum value and its numeric ID. The ID is derived from
 * MerkmalTypeMap on demand unless it is set explicitly.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Infoman.DBA;

namespace de.BrileTia.PIM.Data
{
  [System.Serializable]
  public class MerkmalZuweisung :
    NotifyBase, ICloneable<MerkmalZuweisung>
  {
    private MERKMALTYPE _Type;
    private long? _TypeID;

    public MERKMALTYPE Type
    {
      get => _Type;
      set
      {
        _Type = value;
        // Changing the type clears the cached ID, so the next TypeID read derives it from the new
        // type.
        _TypeID = null;
        RaisePropertyChanged(nameof(Type));
      }
    }

    public long? TypeID
    {
      get {
        if (!_TypeID.HasValue)
        {
          _TypeID = MerkmalTypeMap.GetTypeID(Type);
        }
        return _TypeID;
      }
      set
      {
        _TypeID = value;
        RaisePropertyChanged(nameof(TypeID));
      }
    }

    public static implicit operator long? (MerkmalZuweisung zuweisung) => zuweisung?.TypeID;
    public static implicit operator MERKMALTYPE? (MerkmalZuweisung zuweisung) => zuweisung?.Type;

    public MerkmalZuweisung Clone()
    {
      return new MerkmalZuweisung
      {
        Type = Type,
        TypeID = TypeID,
      };
    }
    System.Object System.ICloneable.Clone() => Clone();
  }
}
