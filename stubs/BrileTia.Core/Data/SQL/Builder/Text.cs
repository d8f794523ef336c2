// Stand-in for de.BrileTia.Data.SQL.Builder.Text (the maker's framework, not available): a string constant in SQL (as a parameter).
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public class Text : ISelectField
    {
        public Text(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public void BuildField(SqlContext context, bool withAlias) => context.AppendValue(Value);
    }
}
