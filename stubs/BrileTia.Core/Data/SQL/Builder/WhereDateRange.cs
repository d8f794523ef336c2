// Stand-in for de.BrileTia.Data.SQL.Builder.WhereDateRange (the maker's framework, not available):
// field >= start AND field <= end; an open end (null) is left out, both null gives an empty AND (always true).
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Data.SQL.Builder
{
    public static class WhereDateRange
    {
        public static IWhereBuilder FromMappableObject<T>(string propertyName, DateTime? start, DateTime? end) where T : MappableObject
        {
            var and = new AndWhere();
            if (start.HasValue)
            {
                and.Add(FieldValueComparer.FromMappableObject<T>(propertyName, Operator.EqualsOrHigher, start.Value));
            }
            if (end.HasValue)
            {
                and.Add(FieldValueComparer.FromMappableObject<T>(propertyName, Operator.EqualsOrLower, end.Value));
            }
            return and;
        }
    }
}
