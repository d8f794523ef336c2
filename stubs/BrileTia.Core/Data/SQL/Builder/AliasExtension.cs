// Stand-in for the Alias(...) extension of de.BrileTia.Data.SQL.Builder (the maker's framework, not available): sets a select field's alias, returns the field.
namespace de.BrileTia.Data.SQL.Builder
{
    public static class AliasExtension
    {
        public static T Alias<T>(this T field, string alias) where T : IAlias
        {
            field.Alias = alias;
            return field;
        }

        /// <summary>Sets the field's alias to the column of the mapped property of TObject.</summary>
        public static T Alias<T, TObject>(this T field, string nameOfMappableObjectProperty) where T : IAlias where TObject : de.BrileTia.Core.Mapper.MappableObject
        {
            field.Alias = de.BrileTia.Core.Mapper.MappableObject.GetFieldByPropertyName<TObject>(nameOfMappableObjectProperty);
            return field;
        }
    }
}
