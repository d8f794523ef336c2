// Stand-in for de.BrileTia.Data.SQL.Builder.Union (the maker's framework, not available):
// (SELECT ...) UNION [ALL] (SELECT ...) ..., as a derived table in a FROM.
using System.Collections.Generic;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class Union : List<SubqueryField>, IFromBuilder, IAlias
    {
        public string Alias { get; set; }

        /// <summary>UNION ALL (keeps repeated rows) instead of UNION.</summary>
        public bool IsAll { get; set; }

        public Union All(bool all)
        {
            IsAll = all;
            return this;
        }

        public void BuildFrom(SqlContext context)
        {
            context.Append("(");
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    context.Append(IsAll ? " UNION ALL " : " UNION ");
                }
                this[i].BuildField(context, false);
            }
            context.Append(")");
            context.AppendAlias(Alias ?? "u");
        }
    }
}
