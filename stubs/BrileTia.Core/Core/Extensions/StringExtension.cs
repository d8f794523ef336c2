// Stand-in for de.BrileTia.Core.Extensions.System.StringExtension (the maker's framework, not available):
// the result column of a mapped property, called on its name: "table.column", the alias FieldCollection.FromMappableObject gives it.
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Core.Extensions.System
{
    public static class StringExtension
    {
        public static string GetFieldByPropertyName<T>(this string propertyName)
            => MappableObject.GetMap<T>().TableName + "." + MappableObject.GetFieldByPropertyName<T>(propertyName);
    }
}
