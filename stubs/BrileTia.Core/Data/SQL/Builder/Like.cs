// Stand-in for de.BrileTia.Data.SQL.Builder.Like (the maker's framework, not available): field LIKE pattern (the caller's % and _).
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Data.SQL.Builder
{
    public static class Like
    {
        public static FieldValueComparer FromMappableObject<T>(string propertyName, string pattern, bool withTableName = true) where T : MappableObject
        {
            return new FieldValueComparer(Field.FromMappableObject<T>(propertyName, withTableName), Operator.Like, pattern);
        }
    }
}
