// Stand-in for de.BrileTia.Data.SQL.Builder.HasFlag<T> and BitOperator (the maker's framework, not available):
// a flags column compared bitwise, e.g. (`T`.`Flags` & 4) = 4.
using System;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public enum BitOperator
    {
        /// <summary>All the given flags are set.</summary>
        And,
        /// <summary>At least one of the given flags is set.</summary>
        Or,
    }

    public class HasFlag<T> : IWhereBuilder where T : struct, Enum
    {
        public HasFlag(ISelectField field, T flags, BitOperator op)
        {
            Field = field;
            Flags = flags;
            Operator = op;
        }

        public ISelectField Field { get; }
        public T Flags { get; }
        public BitOperator Operator { get; }

        public static HasFlag<T> FromMappableObject<TObject>(string propertyName, T flags, BitOperator op, bool withTableName = true) where TObject : MappableObject
        {
            return new HasFlag<T>(Builder.Field.FromMappableObject<TObject>(propertyName, withTableName), flags, op);
        }

        public void BuildWhere(SqlContext context)
        {
            var value = Convert.ToInt64(Flags);
            context.Append("(");
            Field.BuildField(context, false);
            context.Append(" & ").AppendValue(value).Append(Operator == BitOperator.And ? ") = " : ") <> ");
            context.AppendValue(Operator == BitOperator.And ? value : 0L);
        }
    }
}
