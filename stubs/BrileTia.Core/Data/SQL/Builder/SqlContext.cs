// Stand-in for the SQL builder of de.BrileTia.Data.SQL.Builder (the maker's framework, not available):
// every part writes MariaDB SQL into a context that also collects the parameter values (or, for ToString, writes them in).
using System.Collections.Generic;
using System.Text;
using de.BrileTia.Data.SQL;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder.Definition
{
    public class SqlContext
    {
        public List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();
        public StringBuilder Sql { get; } = new StringBuilder();

        /// <summary>Values go into the SQL as escaped literals instead of parameters.</summary>
        public bool WithLiterals { get; set; }

        public SqlContext Append(string text)
        {
            Sql.Append(text);
            return this;
        }

        /// <summary>Writes a value: a field/function as SQL, anything else as a new parameter (or a literal).</summary>
        public SqlContext AppendValue(object value)
        {
            if (value is ISelectField field)
            {
                field.BuildField(this, false);
                return this;
            }
            if (value is System.Enum e)
            {
                value = System.Convert.ToInt64(e);
            }
            if (WithLiterals)
            {
                return Append(value.ToSQLValueString());
            }
            var name = "@p" + Parameters.Count;
            Parameters.Add(new KeyValuePair<string, object>(name, value));
            return Append(name);
        }

        /// <summary>Quotes a name as `a`.`b`; a name that is already quoted or an expression stays as it is.</summary>
        public static string QuoteName(string name)
        {
            if (name == "*" || name.IndexOfAny(new[] { '`', '(', ' ' }) >= 0)
            {
                return name;
            }
            var parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i] == "*" ? "*" : "`" + parts[i] + "`";
            }
            return string.Join(".", parts);
        }

        public SqlContext AppendName(string name) => Append(QuoteName(name));

        public SqlContext AppendAlias(string alias) => string.IsNullOrEmpty(alias) ? this : Append(" AS `" + alias + "`");
    }
}

namespace de.BrileTia.Data.SQL.Builder
{
    /// <summary>Something that can stand in a select list, or as a value.</summary>
    public interface ISelectField
    {
        void BuildField(SqlContext context, bool withAlias);
    }

    public interface IFromBuilder
    {
        void BuildFrom(SqlContext context);
    }

    public interface IWhereBuilder
    {
        void BuildWhere(SqlContext context);
    }

    public interface IAlias
    {
        string Alias { get; set; }
    }

    /// <summary>A whole statement.</summary>
    public abstract class Command
    {
        public abstract void Build(SqlContext context);

        public SqlContext ToSql(bool withLiterals = false)
        {
            var context = new SqlContext { WithLiterals = withLiterals };
            Build(context);
            return context;
        }

        /// <summary>SQL that runs as it is: the values written in as literals.</summary>
        public override string ToString() => ToSql(true).Sql.ToString();

        /// <summary>SQL text as a command (<see cref="RawCommand"/>).</summary>
        public static implicit operator Command(string sql) => new RawCommand(sql);
    }

    public abstract class QueryBuilder : Command
    {
    }

    /// <summary>SQL text taken as it is.</summary>
    public class RawCommand : Command, IWhereBuilder, ISelectField, IFromBuilder
    {
        public RawCommand(string sql)
        {
            SqlText = sql;
        }

        public string SqlText { get; set; }

        public override void Build(SqlContext context) => context.Append(SqlText);
        public void BuildField(SqlContext context, bool withAlias) => context.Append(SqlText);
        public void BuildFrom(SqlContext context) => context.Append(SqlText);
        public void BuildWhere(SqlContext context) => context.Append(SqlText);
    }
}
