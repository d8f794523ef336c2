// Stand-in for de.BrileTia.Data.SQL.Builder.IsNull (the maker's framework, not available): field IS [NOT] NULL.
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class IsNull : IWhereBuilder
    {
        public IsNull(ISelectField field, bool not = false)
        {
            Field = field;
            Not = not;
        }

        public IsNull()
        {
        }

        /// <summary>The field: an ISelectField, or a column name (new IsNull { Field = "`T`.`C`" }).</summary>
        public object Field { get; set; }
        public bool Not { get; set; }

        public static IsNull FromMappableObject<T>(string propertyName, bool not = false, bool withTableName = true) where T : MappableObject
        {
            return new IsNull(Builder.Field.FromMappableObject<T>(propertyName, withTableName), not);
        }

        /// <summary>The spelling with invert (invert: true = IS NOT NULL).</summary>
        public static IsNull FromMappableObject<T>(string propertyName, bool invert) where T : MappableObject
        {
            return FromMappableObject<T>(propertyName, invert, true);
        }

        /// <summary>Turns it into IS NOT NULL.</summary>
        public IsNull IsNot()
        {
            Not = true;
            return this;
        }

        public void BuildWhere(SqlContext context)
        {
            if (Field is ISelectField field)
            {
                field.BuildField(context, false);
            }
            else
            {
                context.AppendName((string)Field);
            }
            context.Append(Not ? " IS NOT NULL" : " IS NULL");
        }
    }
}
