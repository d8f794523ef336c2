// Stand-in for the conditions of de.BrileTia.Data.SQL.Builder (the maker's framework, not available).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder.Definition;

namespace de.BrileTia.Data.SQL.Builder
{
    public enum Operator
    {
        Equal, Equals = Equal, EqualTo = Equal, equal = Equal, EQUAL = Equal, Is = Equal,
        NotEquals,
        Lower, Small = Lower,
        Higher, GreaterThan = Higher,
        EqualsOrHigher, GreaterOrEqual = EqualsOrHigher, GreaterEquals = EqualsOrHigher,
        EqualsOrLower,
        Like,
    }

    internal static class OperatorSql
    {
        public static string ToSql(Operator op) => op switch
        {
            Operator.Equal => " = ",
            Operator.NotEquals => " <> ",
            Operator.Lower => " < ",
            Operator.Higher => " > ",
            Operator.EqualsOrHigher => " >= ",
            Operator.EqualsOrLower => " <= ",
            Operator.Like => " LIKE ",
            _ => throw new NotSupportedException(op.ToString()),
        };
    }

    /// <summary>field op value (a parameter; a null value equals no row).</summary>
    public class FieldValueComparer : IWhereBuilder
    {
        public FieldValueComparer(string fieldName, Operator op, object value)
            : this(new Field(fieldName), op, value)
        {
        }

        public FieldValueComparer(ISelectField field, Operator op, object value)
        {
            Field = field;
            Operator = op;
            Value = value;
        }

        public ISelectField Field { get; set; }
        /// <summary>NOT (field op value).</summary>
        public bool IsNot { get; set; }
        public Operator Operator { get; set; }
        public object Value { get; set; }

        public static FieldValueComparer FromMappableObject<T>(string propertyName, Operator op, object value, bool paramNameIdentifierIsUnique = false, bool useCurrentState = false)
            where T : MappableObject
        {
            return new FieldValueComparer(Builder.Field.FromMappableObject<T>(propertyName), op, value);
        }

        /// <summary>The spelling with values: field = value.</summary>
        public static FieldValueComparer FromMappableObject<T>(string propertyName, object values)
            where T : MappableObject
        {
            return FromMappableObject<T>(propertyName, Operator.Equal, values);
        }

        public void BuildWhere(SqlContext context)
        {
            if (IsNot)
            {
                context.Append("NOT (");
                IsNot = false;
                try
                {
                    BuildWhere(context);
                }
                finally
                {
                    IsNot = true;
                }
                context.Append(")");
                return;
            }
            Field.BuildField(context, false);
            context.Append(OperatorSql.ToSql(Operator)).AppendValue(Value);
        }
    }

    /// <summary>field op field.</summary>
    public class FieldComparer : IWhereBuilder
    {
        public FieldComparer()
        {
        }

        public FieldComparer(ISelectField left, Operator op, ISelectField right)
        {
            Left = left as FieldReference ?? new SelectFieldReference(left);
            Operator = op;
            Right = right as FieldReference ?? new SelectFieldReference(right);
        }

        public FieldComparer(string left, Operator op, string right)
            : this(new Field(left), op, new Field(right))
        {
        }

        public FieldReference Left { get; set; }
        public Operator Operator { get; set; }
        public FieldReference Right { get; set; }

        public static FieldComparer FromMappableObject<TLeft, TRight>(string leftProperty, Operator op, string rightProperty)
            where TLeft : MappableObject where TRight : MappableObject
        {
            return new FieldComparer(Field.FromMappableObject<TLeft>(leftProperty), op, Field.FromMappableObject<TRight>(rightProperty));
        }

        /// <summary>The foreign key of one type equals the key it points at in the other ([Relation]).</summary>
        public static FieldComparer FromMappableRelation<TLeft, TRight>()
            where TLeft : MappableObject where TRight : MappableObject
        {
            var r = TypeMap.FindRelation(typeof(TLeft), typeof(TRight));
            return new FieldComparer(new Field(r.fromMap.TableName, r.from.Name), Operator.Equal, new Field(r.toMap.TableName, r.to.Name));
        }

        public void BuildWhere(SqlContext context)
        {
            Left.BuildField(context, false);
            context.Append(OperatorSql.ToSql(Operator));
            Right.BuildField(context, false);
        }

        /// <summary>Any select field (a function, a subquery) as a side of the comparison.</summary>
        private class SelectFieldReference : FieldReference
        {
            private readonly ISelectField field;

            public SelectFieldReference(ISelectField field)
            {
                this.field = field;
            }

            public override void BuildField(SqlContext context, bool withAlias) => field.BuildField(context, false);
        }
    }

    public abstract class WhereCollection : List<IWhereBuilder>, IWhereBuilder
    {
        protected WhereCollection(string separator, IEnumerable<IWhereBuilder> items)
        {
            Separator = separator;
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public bool HasValues => Count > 0;
        public bool IsNot { get; set; }
        private string Separator { get; }

        /// <summary>Adds a condition; null is left out.</summary>
        public new void Add(IWhereBuilder item)
        {
            if (item != null)
            {
                base.Add(item);
            }
        }

        public void BuildWhere(SqlContext context)
        {
            if (IsNot)
            {
                context.Append("NOT ");
            }
            context.Append("(");
            if (Count == 0)
            {
                context.Append(Separator == " AND " ? "1" : "0");
            }
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    context.Append(Separator);
                }
                context.Append("(");
                this[i].BuildWhere(context);
                context.Append(")");
            }
            context.Append(")");
        }
    }

    public class AndWhere : WhereCollection
    {
        public AndWhere(params IWhereBuilder[] items) : base(" AND ", items) { }
    }

    public class OrWhere : WhereCollection
    {
        public OrWhere(params IWhereBuilder[] items) : base(" OR ", items) { }
    }

    /// <summary>What an IN with an empty list means: no condition at all, or no row.</summary>
    public enum InBuilderNoItemsBehavior
    {
        None,
        AlwaysFalse,
        Exception,
    }

    /// <summary>field IN (v1, v2, ...).</summary>
    public class InBuilder<T> : IWhereBuilder
    {
        public InBuilder(ISelectField field, IEnumerable<T> values, InBuilderNoItemsBehavior noItemsBehavior = InBuilderNoItemsBehavior.AlwaysFalse)
        {
            Field = field;
            Values = values.ToList();
            NoItemsBehavior = noItemsBehavior;
        }

        public ISelectField Field { get; }
        public bool IsNot { get; set; }
        public InBuilderNoItemsBehavior NoItemsBehavior { get; set; }
        public List<T> Values { get; }
        public int Count => Values.Count;

        public static InBuilder<T> CreateFromMappableObject<TObject>(string nameOfMappbleObjectProperty, IEnumerable<T> values,
            bool withTableName = true, InBuilderNoItemsBehavior noItemsBehavior = InBuilderNoItemsBehavior.AlwaysFalse, bool isNot = false)
            where TObject : MappableObject
        {
            return new InBuilder<T>(Builder.Field.FromMappableObject<TObject>(nameOfMappbleObjectProperty, withTableName), values, noItemsBehavior) { IsNot = isNot };
        }

        public void Add(T value) => Values.Add(value);

        public void BuildWhere(SqlContext context)
        {
            if (Values.Count == 0)
            {
                if (NoItemsBehavior == InBuilderNoItemsBehavior.Exception)
                {
                    throw new InvalidOperationException("IN without values");
                }
                var noRow = NoItemsBehavior == InBuilderNoItemsBehavior.AlwaysFalse;
                context.Append(noRow != IsNot ? "0" : "1");
                return;
            }
            Field.BuildField(context, false);
            context.Append(IsNot ? " NOT IN (" : " IN (");
            for (int i = 0; i < Values.Count; i++)
            {
                if (i > 0)
                {
                    context.Append(", ");
                }
                context.AppendValue(Values[i]);
            }
            context.Append(")");
        }
    }
}

namespace de.BrileTia.Data.SQL.Builder
{
    public static class InBuilderExtension
    {
        /// <summary>Turns it into NOT IN.</summary>
        public static InBuilder<T> IsNot<T>(this InBuilder<T> inBuilder)
        {
            inBuilder.IsNot = true;
            return inBuilder;
        }
    }

    /// <summary>field LIKE '%search%': the search text, trimmed, may stand anywhere; inner whitespace matches anything.</summary>
    public static class LikeWhereFrontBackWhitespaceBuilder
    {
        public static FieldValueComparer FromMappableObject<T>(string propertyName, string search, bool withTableName = true) where T : MappableObject
        {
            var pattern = "%" + string.Join("%", (search ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) + "%";
            return new FieldValueComparer(Field.FromMappableObject<T>(propertyName, withTableName), Operator.Like, pattern.Replace("%%", "%"));
        }
    }
}
