// Stand-in for the statements of de.BrileTia.Data.SQL.Builder (the maker's framework, not available).
using System.Collections.Generic;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    /// <summary>
    /// A table: in FROM its name, in a select list all its columns; those of a mapped type one by one with the alias
    /// `table.column` that the mapper looks for first (so they stay apart from same-named columns of other tables).
    /// </summary>
    public class TableName : IFromBuilder, ISelectField
    {
        public TableName(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public System.Type MappedType { get; private set; }

        public static TableName FromMappableObject<T>() where T : MappableObject => new TableName(MappableObject.GetTableName(typeof(T))) { MappedType = typeof(T) };

        public void BuildField(SqlContext context, bool withAlias)
        {
            if (MappedType == null)
            {
                context.AppendName(Name).Append(".*");
                return;
            }
            var first = true;
            foreach (var f in MappableObject.GetMap(MappedType).Fields)
            {
                // columns that are read and written; computed (read only) and write only (blob) values are left out
                if ((f.Direction & MapDirection.Select) == 0 || (f.Direction & MapDirection.Write) == 0)
                {
                    continue;
                }
                context.Append(first ? "" : ", ").AppendName(Name + "." + f.Name).AppendAlias(Name + "." + f.Name);
                first = false;
            }
        }
        public void BuildFrom(SqlContext context) => context.AppendName(Name);
    }

    public enum Join
    {
        Inner, InnerJoin = Inner, Join = Inner,
        Left,
        Right,
    }

    public class JoinBuilder : IFromBuilder
    {
        public Join Join { get; set; }
        public IFromBuilder Left { get; set; }
        public IWhereBuilder On { get; set; }
        public IFromBuilder Right { get; set; }

        public static JoinBuilder FromMappableRelation<TLeft, TRight>(Join join = Join.Inner)
            where TLeft : MappableObject where TRight : MappableObject
        {
            return new JoinBuilder
            {
                Left = TableName.FromMappableObject<TLeft>(),
                Join = join,
                Right = TableName.FromMappableObject<TRight>(),
                On = FieldComparer.FromMappableRelation<TLeft, TRight>(),
            };
        }

        public void BuildFrom(SqlContext context)
        {
            Left.BuildFrom(context);
            context.Append(Join == Join.Left ? " LEFT JOIN " : Join == Join.Right ? " RIGHT JOIN " : " INNER JOIN ");
            // a join on the right side is nested: (a JOIN b ON ...)
            context.Append(Right is JoinBuilder ? "(" : "");
            Right.BuildFrom(context);
            context.Append(Right is JoinBuilder ? ")" : "");
            context.Append(" ON ");
            On.BuildWhere(context);
        }
    }

    public enum SortDirection
    {
        Ascending, Asc = Ascending,
        Descending, DESC = Descending,
    }

    public class OrderBy
    {
        public OrderBy(string field, SortDirection direction = SortDirection.Ascending)
            : this(new Field(field), direction)
        {
        }

        public OrderBy(ISelectField field, SortDirection direction = SortDirection.Ascending)
        {
            Field = field;
            Direction = direction;
        }

        public SortDirection Direction { get; set; }
        public ISelectField Field { get; set; }

        public static OrderBy FromMappableObject<T>(string propertyName, SortDirection direction = SortDirection.Ascending, bool withTableName = true)
            where T : MappableObject
        {
            return new OrderBy(Builder.Field.FromMappableObject<T>(propertyName, withTableName), direction);
        }

        /// <summary>The spelling with appendIfAlreadyExists (a new ORDER BY has nothing to append to: the same order).</summary>
        public static OrderBy FromMappableObject<T>(string propertyName, SortDirection direction, bool appendIfAlreadyExists, bool withTableName = true)
            where T : MappableObject
        {
            return FromMappableObject<T>(propertyName, direction, withTableName);
        }

        public virtual void Build(SqlContext context)
        {
            Field.BuildField(context, false);
            context.Append(Direction == SortDirection.Descending ? " DESC" : " ASC");
        }
    }

    public class OrderByCollecion : OrderBy, IEnumerable<OrderBy>
    {
        private readonly List<OrderBy> items = new List<OrderBy>();

        public OrderByCollecion() : base((ISelectField)null) { }

        public void Add(OrderBy item) => items.Add(item);
        public IEnumerator<OrderBy> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();

        public override void Build(SqlContext context)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    context.Append(", ");
                }
                items[i].Build(context);
            }
        }
    }

    public class GroupByCollection : List<ISelectField>
    {
        /// <summary>Adds the fields of another group-by list (collection initializer of GroupBy.FromMappableObject results).</summary>
        public void Add(GroupByCollection fields)
        {
            AddRange(fields);
        }
    }

    public static class GroupBy
    {
        public static GroupByCollection FromMappableObject<T>(params string[] propertyNames) where T : MappableObject
        {
            var c = new GroupByCollection();
            foreach (var p in propertyNames)
            {
                c.Add(Field.FromMappableObject<T>(p));
            }
            return c;
        }

        public static GroupByCollection FromMappableObject<T>(string propertyName, bool withTableName) where T : MappableObject
        {
            return new GroupByCollection { Field.FromMappableObject<T>(propertyName, withTableName) };
        }
    }

    public class Limit
    {
        public static readonly Limit One = new Limit(1);

        public Limit(int rowLimit, int? offset = null)
        {
            RowLimit = rowLimit;
            Offset = offset;
        }

        public int? Offset { get; set; }
        public int RowLimit { get; set; }

        public void Build(SqlContext context)
        {
            context.Append(" LIMIT " + RowLimit);
            if (Offset.HasValue)
            {
                context.Append(" OFFSET " + Offset.Value);
            }
        }
    }

    public class SelectBuilder : QueryBuilder, IFromBuilder, ISelectField
    {
        public ISelectField Fields { get; set; }
        public IFromBuilder From { get; set; }
        public GroupByCollection Group { get; set; }
        public IWhereBuilder Having { get; set; }
        public Limit Limit { get; set; }
        public OrderBy OrderBy { get; set; }
        public IWhereBuilder Where { get; set; }

        /// <summary>The where as an AndWhere, turning a single condition into one.</summary>
        public AndWhere GetWhereAsAnd()
        {
            if (!(Where is AndWhere and))
            {
                and = new AndWhere(Where);
                Where = and;
            }
            return and;
        }

        public AndWhere GetHavingAsAnd()
        {
            if (!(Having is AndWhere and))
            {
                and = new AndWhere(Having);
                Having = and;
            }
            return and;
        }

        public FieldCollection GetFieldsAsFieldsCollection()
        {
            if (!(Fields is FieldCollection fields))
            {
                fields = new FieldCollection(Fields);
                Fields = fields;
            }
            return fields;
        }

        public SelectBuilder Clone() => (SelectBuilder)MemberwiseClone();

        public override void Build(SqlContext context)
        {
            context.Append("SELECT ");
            (Fields ?? Field.All).BuildField(context, true);
            if (From != null)
            {
                context.Append(" FROM ");
                From.BuildFrom(context);
            }
            if (Where != null)
            {
                context.Append(" WHERE ");
                Where.BuildWhere(context);
            }
            if (Group != null && Group.Count > 0)
            {
                context.Append(" GROUP BY ");
                new FieldCollection(Group.ToArray()).BuildField(context, false);
            }
            if (Having != null)
            {
                context.Append(" HAVING ");
                Having.BuildWhere(context);
            }
            if (OrderBy != null)
            {
                context.Append(" ORDER BY ");
                OrderBy.Build(context);
            }
            Limit?.Build(context);
        }

        public void BuildFrom(SqlContext context)
        {
            context.Append("(");
            Build(context);
            context.Append(") AS `sub`");
        }

        /// <summary>As a value: (SELECT ...).</summary>
        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("(");
            Build(context);
            context.Append(")");
        }
    }

    /// <summary>One or more column = value pairs.</summary>
    public interface IKeyEqualsValueBuilder
    {
    }

    /// <summary>column = value, in SET lists and insert values.</summary>
    public class KeyValuePair : IKeyEqualsValueBuilder
    {
        public KeyValuePair()
        {
        }

        public KeyValuePair(string key, object value)
        {
            Key = new Field(key);
            Value = value;
        }

        public static implicit operator KeyValuePairCollection(KeyValuePair pair) => new KeyValuePairCollection { pair };

        /// <summary>The column: an ISelectField, or a column name (new KeyValuePair { Key = "`T`.`C`" }).</summary>
        public object Key { get; set; }

        public ISelectField KeyField => Key as ISelectField ?? new Field((string)Key);
        public object Value { get; set; }

        public static KeyValuePair FromMappableObject<T>(string propertyName, object value, bool withTableName = false) where T : MappableObject
        {
            return new KeyValuePair { Key = Field.FromMappableObject<T>(propertyName, withTableName), Value = value };
        }
    }

    public class KeyValuePairCollection : List<KeyValuePair>, IKeyEqualsValueBuilder
    {
        public bool IsEmpty() => Count == 0;

        /// <summary>Adds a pair or all pairs of a collection; null is left out.</summary>
        public void Add(IKeyEqualsValueBuilder item)
        {
            if (item is KeyValuePair pair)
            {
                base.Add(pair);
            }
            else if (item is KeyValuePairCollection collection)
            {
                AddRange(collection);
            }
        }
    }

    public enum InsertMode
    {
        Insert,
        Ignore,
        Replace,
        OnDuplicateKeyUpdate,
    }

    public class InsertIntoBuilder : Command
    {
        public InsertMode Mode { get; set; }
        public TableName TableName { get; set; }
        public KeyValuePairCollection Values { get; set; } = new KeyValuePairCollection();

        /// <summary>The rows of an insert of several objects (columns of the first); with no row the command does nothing.</summary>
        public List<KeyValuePairCollection> Rows { get; set; }

        public override void Build(SqlContext context)
        {
            if (Rows != null)
            {
                if (Rows.Count == 0)
                {
                    context.Append("DO 0");
                    return;
                }
                Values = Rows[0];
            }
            context.Append(Mode == InsertMode.Replace ? "REPLACE INTO " : Mode == InsertMode.Ignore ? "INSERT IGNORE INTO " : "INSERT INTO ");
            TableName.BuildFrom(context);
            context.Append(" (");
            for (int i = 0; i < Values.Count; i++)
            {
                context.Append(i > 0 ? ", " : "");
                Values[i].KeyField.BuildField(context, false);
            }
            context.Append(") VALUES ");
            var rows = Rows ?? new List<KeyValuePairCollection> { Values };
            for (int r = 0; r < rows.Count; r++)
            {
                context.Append(r > 0 ? ", (" : "(");
                for (int i = 0; i < rows[r].Count; i++)
                {
                    context.Append(i > 0 ? ", " : "").AppendValue(rows[r][i].Value);
                }
                context.Append(")");
            }
            if (Mode == InsertMode.OnDuplicateKeyUpdate)
            {
                context.Append(" ON DUPLICATE KEY UPDATE ");
                for (int i = 0; i < Values.Count; i++)
                {
                    context.Append(i > 0 ? ", " : "");
                    Values[i].KeyField.BuildField(context, false);
                    context.Append(" = VALUES(");
                    Values[i].KeyField.BuildField(context, false);
                    context.Append(")");
                }
            }
        }
    }

    public class UpdateBuilder : Command
    {
        public KeyValuePairCollection SetList { get; set; } = new KeyValuePairCollection();
        public TableName TableName { get; set; }
        public IWhereBuilder Where { get; set; }

        public override void Build(SqlContext context)
        {
            context.Append("UPDATE ");
            TableName.BuildFrom(context);
            context.Append(" SET ");
            for (int i = 0; i < SetList.Count; i++)
            {
                context.Append(i > 0 ? ", " : "");
                SetList[i].KeyField.BuildField(context, false);
                context.Append(" = ").AppendValue(SetList[i].Value);
            }
            if (Where != null)
            {
                context.Append(" WHERE ");
                Where.BuildWhere(context);
            }
        }
    }

    public class DeleteBuilder : Command
    {
        public TableName TableName { get; set; }
        public IWhereBuilder Where { get; set; }

        public override void Build(SqlContext context)
        {
            context.Append("DELETE FROM ");
            TableName.BuildFrom(context);
            if (Where != null)
            {
                context.Append(" WHERE ");
                Where.BuildWhere(context);
            }
        }
    }
}
