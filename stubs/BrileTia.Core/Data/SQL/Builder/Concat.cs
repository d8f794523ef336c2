// Stand-in for de.BrileTia.Data.SQL.Builder.Concat (the maker's framework, not available): CONCAT(part, part, ...).
using System.Collections.Generic;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class Concat : List<ISelectField>, ISelectField, IAlias
    {
        string IAlias.Alias { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("CONCAT(");
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    context.Append(", ");
                }
                this[i].BuildField(context, false);
            }
            context.Append(")");
            if (withAlias)
            {
                context.AppendAlias(((IAlias)this).Alias);
            }
        }
    }
}
