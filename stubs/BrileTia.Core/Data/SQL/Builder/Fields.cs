// Stand-in for the select fields and functions of de.BrileTia.Data.SQL.Builder (the maker's framework, not available).
using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public abstract class FieldReference : ISelectField, IAlias
    {
        public string Alias { get; set; }
        public abstract void BuildField(SqlContext context, bool withAlias);

        /// <summary>A column or expression by its name ("table.column").</summary>
        public static implicit operator FieldReference(string name) => new Field(name);
    }

    /// <summary>A column of a mapped type, `table`.`column`.</summary>
    public class MappableFieldReference : FieldReference
    {
        public MappableFieldReference(TypeMap map, MappableFieldInfo field, bool withTableName)
        {
            Name = withTableName ? map.TableName + "." + field.Name : field.Name;
            ColumnName = field.Name;
        }

        public string Name { get; }
        /// <summary>The column alone (without table).</summary>
        public string ColumnName { get; }

        /// <summary>The column name, e.g. as the alias of a subquery field that fills this property.</summary>
        public static implicit operator string(MappableFieldReference reference) => reference?.ColumnName;

        public override void BuildField(SqlContext context, bool withAlias)
        {
            context.AppendName(Name);
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }

    public class MappableFieldReference<T> : MappableFieldReference where T : MappableObject
    {
        public MappableFieldReference(string propertyName, bool useMemberAlias)
            : base(MappableObject.GetMap<T>(), MappableObject.GetMap<T>().GetField(propertyName), true)
        {
            if (useMemberAlias)
            {
                Alias = propertyName;
            }
        }
    }

    public class Field : FieldReference
    {
        public static readonly Field All = new Field("*");

        public Field(string name)
        {
            Name = name;
        }

        public Field(string table, string name)
        {
            Name = table + "." + name;
        }

        public Field(FieldReference reference)
        {
            Reference = reference;
        }

        /// <summary>A mapped column (not its column name alone, which the reference also converts to).</summary>
        public Field(MappableFieldReference reference)
            : this((FieldReference)reference)
        {
        }

        public string Name { get; }
        public FieldReference Reference { get; }

        public static Field FromMappableObject<T>(string propertyName, bool withTableName = true) where T : MappableObject
        {
            return new Field(MappableObject.GetFieldByPropertyName<T>(propertyName, withTableName));
        }

        public static Field FromMappableObject<T>(string propertyName, string alias, bool withTableName = true) where T : MappableObject
        {
            var field = FromMappableObject<T>(propertyName, withTableName);
            field.Alias = alias;
            return field;
        }

        public static Field FromMappableObject<T, TAlias>(string propertyName, string aliasPropertyName)
            where T : MappableObject where TAlias : MappableObject
        {
            return FromMappableObject<T>(propertyName, MappableObject.GetFieldByPropertyName<TAlias>(aliasPropertyName));
        }

        public override void BuildField(SqlContext context, bool withAlias)
        {
            if (Reference != null)
            {
                Reference.BuildField(context, false);
            }
            else
            {
                context.AppendName(Name);
            }
            if (withAlias)
            {
                context.AppendAlias(Alias ?? Reference?.Alias);
            }
        }
    }

    /// <summary>A constant in the select list.</summary>
    public class ValueField : FieldReference
    {
        public ValueField(object value, string alias = null)
        {
            Value = value;
            Alias = alias;
        }

        public object Value { get; }

        public override void BuildField(SqlContext context, bool withAlias)
        {
            context.AppendValue(Value);
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }

    public class FieldCollection : List<ISelectField>, ISelectField
    {
        public FieldCollection()
        {
        }

        public FieldCollection(params ISelectField[] fields)
        {
            AddRange(fields.Where(f => f != null));
        }

        public void AddRange(params ISelectField[] fields) => base.AddRange(fields);

        /// <summary>Columns of T (all mapped ones when none is named), each with the alias `table.column` that the mapper looks for first.</summary>
        public static FieldCollection FromMappableObject<T>(params string[] propertyNames) where T : MappableObject
        {
            var map = MappableObject.GetMap<T>();
            var fields = propertyNames.Length == 0
                ? map.Fields.Where(f => (f.Direction & MapDirection.Write) != 0)
                : propertyNames.Select(map.GetField);
            var collection = new FieldCollection();
            foreach (var f in fields)
            {
                collection.Add(new Field(new MappableFieldReference(map, f, true)) { Alias = map.TableName + "." + f.Name });
            }
            return collection;
        }

        public void BuildField(SqlContext context, bool withAlias)
        {
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    context.Append(", ");
                }
                this[i].BuildField(context, withAlias);
            }
        }
    }

    /// <summary>A function over one field, FUNC(field) AS alias.</summary>
    public abstract class FunctionField : ISelectField, IAlias
    {
        protected FunctionField(string function, ISelectField field)
        {
            Function = function;
            Field = field;
        }

        public string Alias { get; set; }
        public ISelectField Field { get; set; }
        protected string Function { get; }

        public virtual void BuildField(SqlContext context, bool withAlias)
        {
            context.Append(Function + "(");
            Field.BuildField(context, false);
            context.Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }

    public class Sum : FunctionField
    {
        public Sum(ISelectField field) : base("SUM", field) { }
        public Sum(string field) : base("SUM", new Field(field)) { }
        public static Sum FromMappableObject<T>(string propertyName) where T : MappableObject => new Sum(Builder.Field.FromMappableObject<T>(propertyName));
    }

    public class Max : FunctionField
    {
        public Max(ISelectField field) : base("MAX", field) { }
        public static Max FromMappableObject<T>(string propertyName) where T : MappableObject => new Max(Builder.Field.FromMappableObject<T>(propertyName));
    }

    public class Count : FunctionField
    {
        public Count(ISelectField field) : base("COUNT", field) { }
        public Count(string field) : base("COUNT", new Field(field)) { }
        public static Count All => new Count(Builder.Field.All);
        public static Count FromMappableObject<T>(string propertyName) where T : MappableObject => new Count(Builder.Field.FromMappableObject<T>(propertyName));
        public static Count FromMappableObject<T>(string propertyName, string alias) where T : MappableObject => new Count(Builder.Field.FromMappableObject<T>(propertyName)) { Alias = alias };
    }

    /// <summary>A computed value in a select list.</summary>
    public interface IFunction : ISelectField
    {
    }

    public class IfNull : IFunction, IAlias
    {
        public IfNull()
        {
        }

        public IfNull(ISelectField field, object altenativeValue)
        {
            Field = field;
            AltenativeValue = altenativeValue;
        }

        public string Alias { get; set; }
        public object AltenativeValue { get; set; }
        public ISelectField Field { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("IFNULL(");
            Field.BuildField(context, false);
            context.Append(", ").AppendValue(AltenativeValue).Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }

    public enum MathSymbol
    {
        Plus,
        Minus,
        Multiply,
        Devide,
    }

    /// <summary>Left (+ - * /) Right.</summary>
    public class MultiFunction : IFunction, IAlias
    {
        public string Alias { get; set; }
        public object Left { get; set; }
        public MathSymbol Operator { get; set; }
        public object Right { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("(").AppendValue(Left).Append(new[] { " + ", " - ", " * ", " / " }[(int)Operator]).AppendValue(Right).Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }
    }

    /// <summary>(SELECT ...) AS alias.</summary>
    public class SubqueryField : ISelectField, IAlias, IFromBuilder
    {
        public SubqueryField()
        {
        }

        public SubqueryField(SelectBuilder select, string alias)
        {
            Select = select;
            Alias = alias;
        }

        public string Alias { get; set; }
        public SelectBuilder Select { get; set; }

        public void BuildField(SqlContext context, bool withAlias)
        {
            context.Append("(");
            Select.Build(context);
            context.Append(")");
            if (withAlias)
            {
                context.AppendAlias(Alias);
            }
        }

        public void BuildFrom(SqlContext context) => BuildField(context, true);
    }
}
