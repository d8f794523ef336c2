// Stand-in for de.BrileTia.Data.SQL.Builder.DateFormat (the maker's framework, not available): DATE_FORMAT(field, format) AS alias.
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class DateFormat : ISelectField, IAlias
    {
        public DateFormat(ISelectField field, string format, string alias = null)
        {
            Field = field;
            Format = format;
            Alias = alias;
        }

        public string Alias { get; set; }
        public ISelectField Field { get; set; }
        public string Format { get; set; }

        public static DateFormat FromMappableObject<T>(string propertyName, string format, string alias = null) where T : MappableObject
        {
            return new DateFormat(Builder.Field.FromMappableObject<T>(propertyName), format, alias);
        }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("DATE_FORMAT(");
            Field.BuildField(context, false);
            context.Append(", ").AppendValue(Format).Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }
}
