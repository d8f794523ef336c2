// Stand-in for de.BrileTia.Data.SQL.Builder.If (the maker's framework, not available): IF(condition, true value, false value) AS alias.
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class If : ISelectField, IAlias
    {
        public string Alias { get; set; }
        public IWhereBuilder Condition { get; set; }
        public ISelectField FalseValue { get; set; }
        public ISelectField TrueValue { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("IF(");
            Condition.BuildWhere(context);
            context.Append(", ");
            TrueValue.BuildField(context, false);
            context.Append(", ");
            FalseValue.BuildField(context, false);
            context.Append(")");
            if (withAlias && Alias != null)
            {
                context.AppendAlias(Alias);
            }
        }
    }
}
