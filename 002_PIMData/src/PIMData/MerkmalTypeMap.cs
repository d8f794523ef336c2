/*
 * Provides a fixed two-way lookup between MERKMALTYPE values and their type IDs, built once in the
 * static constructor from one dictionary. toID is indexed by the enum's integer value and holds 0
 * for types without an ID; toType is indexed by ID. The named properties, GetCoreTypeIDs and
 * IsCoreType all read from toID.
 */
using System.Linq;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Data
{
  /// <summary>
  /// Note: MERKMAL IDs are not equal to MERKMALTYPEIDs
  /// This only checks types
  /// </summary>
  public static class MerkmalTypeMap
  {

    private static readonly long[] toID;
    private static readonly MERKMALTYPE[] toType;

    static MerkmalTypeMap()
    {
      var map = new System.Collections.Generic.Dictionary<MERKMALTYPE, long>
      {
        [MERKMALTYPE.HAUPTGRUPPE] = 2,
        [MERKMALTYPE.WARENGRUPPE] = 3,
        [MERKMALTYPE.SERIE]       = 1,
        [MERKMALTYPE.LABEL]       = 4,
        [MERKMALTYPE.MATERIAL]    = 5,
        [MERKMALTYPE.FARBE]       = 6,
        [MERKMALTYPE.GROESSE]     = 7,
        [MERKMALTYPE.SAISON]      = 8,
      };

      // Has room for enum values 0 to 11; unmapped slots stay 0.
      toID = new long[12];
      foreach (var item in map)
      {
        toID[(int)item.Key] = item.Value;
      }

      // Sized to the largest ID plus one (9 here), so IDs 1 to 8 fit; slot 0 keeps the enum's
      // default value.
      toType = new MERKMALTYPE[map.Select(i => i.Value).Max() + 1];
      foreach (var item in map)
      {
        toType[item.Value] = item.Key;
      }
    }

    public static long Farbe => GetTypeID(MERKMALTYPE.FARBE);
    public static long Größe => GetTypeID(MERKMALTYPE.GROESSE);
    public static long Hauptgruppe => GetTypeID(MERKMALTYPE.HAUPTGRUPPE);
    public static long Label => GetTypeID(MERKMALTYPE.LABEL);
    public static long Material => GetTypeID(MERKMALTYPE.MATERIAL);
    public static long Saison => GetTypeID(MERKMALTYPE.SAISON);
    public static long Serie => GetTypeID(MERKMALTYPE.SERIE);
    public static long Warengruppe => GetTypeID(MERKMALTYPE.WARENGRUPPE);

    public static System.Collections.Generic.List<long> GetCoreTypeIDs()
    {
      var ids = new System.Collections.Generic.List<long>();
      // Results come in enum order, not ID order, with zero slots skipped.
      for (int i = 0; i < toID.Length; i++)
      {
        if (toID[i] != 0)
        {
          ids.Add(toID[i]);
        }
      }
      return ids;
    }

    public static MERKMALTYPE GetTypeByID(long id)
    {
      // IDs outside 0 to 8 throw IndexOutOfRangeException.
      return toType[id];
    }

    public static long GetTypeID(MERKMALTYPE type)
    {
      return toID[(int)type];
    }

    public static bool IsCoreType(this MerkmalTypeBase mmtype) => IsCoreType(mmtype.ID);
    public static bool IsCoreType(long id)
    {
      for (int i = 0; i < toID.Length; i++)
      {
        // The zero check keeps ID 0 from ever counting as a core type.
        if (toID[i] != 0 && toID[i] == id)
        {
          return true;
        }
      }
      return false;
    }
  }
}
