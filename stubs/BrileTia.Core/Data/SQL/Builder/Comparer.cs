// Stand-in for de.BrileTia.Data.SQL.Builder.Comparer (the maker's framework, not available): a comparison as a select
// field, (left op right) AS alias, e.g. COUNT(...) > 0 as a flag.
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class Comparer : ISelectField, IAlias
    {
        public string Alias { get; set; }
        public ISelectField Left { get; set; }
        public Operator Operator { get; set; }
        public ISelectField Right { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("(");
            Left.BuildField(context, false);
            context.Append(OperatorSql.ToSql(Operator));
            Right.BuildField(context, false);
            context.Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }
}
