/*
 * Builds a SELECT whose field list and FROM clause both come from T's mapped table, with an
 * optional WHERE builder; the parameterless overload passes null.
 */
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.PIM.Data
{
  public static class PimMappableHelper
  {
    public static SelectBuilder GetSelectAll<T>() where T : MappableObject => GetSelectAll<T>(@where: null);
    public static SelectBuilder GetSelectAll<T>(IWhereBuilder @where) where T : MappableObject
    {
      return new SelectBuilder
      {
        Fields = TableName.FromMappableObject<T>(),
        From = TableName.FromMappableObject<T>(),
        Where = where
      };
    }
  }
}
