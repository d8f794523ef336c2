// Stand-in for de.BrileTia.Core.Mapper.MappableObject (the maker's framework, not available):
// maps result rows to the [Mappable] properties of an object and the object back to insert/update/delete commands.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using de.BrileTia.Data.SQL.Builder;

namespace de.BrileTia.Core.Mapper
{
    public interface IMappable
    {
        string GetTableName();
        Dictionary<string, object> GetValues(bool includePrimaryKeys);
    }

    /// <summary>The columns of one result row, by name.</summary>
    public class ColumnValueSource
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ColumnValueSource(IDataRecord record)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                var name = record.GetName(i);
                if (!values.ContainsKey(name))
                {
                    values[name] = record.GetValue(i);
                }
            }
        }

        public ColumnValueSource(IDictionary<string, object> dictionary)
        {
            foreach (var item in dictionary)
            {
                values[item.Key] = item.Value;
            }
        }

        public static implicit operator ColumnValueSource(Dictionary<string, object> dictionary) => new ColumnValueSource(dictionary);

        public bool TryGetValue(string name, out object value) => values.TryGetValue(name, out value);
    }

    [Serializable]
    public abstract class MappableObject : IMappable
    {
        public static TypeMap GetMap<T>() => TypeMap.Get(typeof(T));
        public static TypeMap GetMap(Type type) => TypeMap.Get(type);
        public TypeMap GetMap() => TypeMap.Get(GetType());
        public static string GetTableName(Type type) => TypeMap.Get(type).TableName;
        public string GetTableName() => GetMap().TableName;

        /// <summary>The column of a property, with its table as `table`.`column` when asked.</summary>
        public static string GetFieldByPropertyName<T>(string propertyName, bool withTableName = false)
        {
            var map = GetMap<T>();
            var field = map.GetField(propertyName);
            return withTableName ? $"`{map.TableName}`.`{field.Name}`" : field.Name;
        }

        public static string GetFieldByPropertyName(Type type, string propertyName, bool withTableName = false)
        {
            var map = GetMap(type);
            var field = map.GetField(propertyName);
            return withTableName ? $"`{map.TableName}`.`{field.Name}`" : field.Name;
        }

        /// <summary>The objects run their commands on the current MySQL handler (Merkmal.SqlExecuteMapAll...).</summary>
        public static long SqlExecuteNonQuery(Command command) => de.BrileTia.Data.ConnectionHandler.SqlExecuteNonQuery(command);

        public static TList SqlExecuteMapAll<TList, T>(Command command)
            where TList : ICollection<T>, new()
            where T : MappableObject, new()
            => de.BrileTia.Data.ConnectionHandler.SqlExecuteMapAll<TList, T>(command);

        public static object ConvertValue(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(string))
            {
                return value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (target == typeof(bool) && value is string b)
            {
                return b == "1" || bool.Parse(b);
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public void Map(ColumnValueSource source) => Map(source, MapConversionFlags.Convert);
        public void Map(IDataRecord record) => Map(new ColumnValueSource(record), MapConversionFlags.Convert);
        public void Map(Dictionary<string, object> values) => Map(new ColumnValueSource(values), MapConversionFlags.Convert);

        /// <summary>
        /// Sets every readable mapped property whose column is in the row; `table.column` aliases come first,
        /// but a NULL there gives way to a column selected under the plain name (a joined table's value aliased to the property).
        /// </summary>
        public virtual void Map(ColumnValueSource source, MapConversionFlags flags)
        {
            var map = GetMap();
            foreach (var field in map.Fields)
            {
                if (!field.DirectionIsValid(MapDirection.Select, flags) || !field.Property.CanWrite)
                {
                    continue;
                }
                var found = source.TryGetValue(map.TableName + "." + field.Name, out var value);
                if ((!found || value is DBNull) && source.TryGetValue(field.Name, out var plain))
                {
                    found = true;
                    value = plain;
                }
                if (found)
                {
                    field.Property.SetValue(this, ConvertValue(value, field.Property.PropertyType));
                }
            }
        }

        public Dictionary<string, object> GetValues() => GetValues(MapConversionFlags.Convert, true);

        public Dictionary<string, object> GetValues(bool includePrimaryKeys) => GetValues(MapConversionFlags.Convert, includePrimaryKeys);

        /// <summary>The column values to write (enums as numbers).</summary>
        public virtual Dictionary<string, object> GetValues(MapConversionFlags flags, bool includePrimaryKeys = false)
        {
            var values = new Dictionary<string, object>();
            foreach (var field in GetMap().Fields)
            {
                if ((field.IsPrimaryKey && !includePrimaryKeys) || (!field.IsPrimaryKey && (field.Direction & MapDirection.Write) == 0))
                {
                    continue;
                }
                var value = field.Property.GetValue(this);
                if (value is Enum e)
                {
                    value = Convert.ToInt64(e, CultureInfo.InvariantCulture);
                }
                values[field.Name] = value;
            }
            return values;
        }

        private KeyValuePairCollection ToKeyValuePairs(bool includePrimaryKeys)
        {
            var list = new KeyValuePairCollection();
            foreach (var item in GetValues(MapConversionFlags.Convert, includePrimaryKeys))
            {
                list.Add(new KeyValuePair { Key = new Field(item.Key), Value = item.Value });
            }
            return list;
        }

        public InsertIntoBuilder ToInsertBuilder() => ToInsertBuilder(false);

        /// <summary>INSERT of the values; without includePrimaryKeys only a single generated key is left out, the parts of a composite key and keys the object brings are written.</summary>
        public InsertIntoBuilder ToInsertBuilder(bool includePrimaryKeys)
        {
            var keys = GetMap().PrimaryKeys.ToList();
            return new InsertIntoBuilder { TableName = new TableName(GetTableName()), Values = ToKeyValuePairs(includePrimaryKeys || keys.Count > 1 || keys.Any(k => !k.IsGeneratedKey)) };
        }

        /// <summary>The spelling with useCurrentState: the values as they are now, keys included unless told otherwise.</summary>
        public InsertIntoBuilder ToInsertBuilder(bool includePrimaryKeys = true, bool useCurrentState = false)
        {
            return ToInsertBuilder(includePrimaryKeys);
        }

        /// <summary>The spelling with insertIgnoresDuplicateKey: INSERT IGNORE.</summary>
        public InsertIntoBuilder ToInsertBuilder(bool insertIgnoresDuplicateKey, bool includePrimaryKeys = false, bool useCurrentState = false)
        {
            return insertIgnoresDuplicateKey ? ToInsertIgnoreBuilder(includePrimaryKeys) : ToInsertBuilder(includePrimaryKeys);
        }

        public InsertIntoBuilder ToInsertIgnoreBuilder(bool includePrimaryKeys = false)
        {
            var b = ToInsertBuilder(includePrimaryKeys);
            b.Mode = InsertMode.Ignore;
            return b;
        }

        public InsertIntoBuilder ToReplaceInsertBuilder(bool includePrimaryKeys = true)
        {
            var b = ToInsertBuilder(includePrimaryKeys);
            b.Mode = InsertMode.Replace;
            return b;
        }

        public InsertIntoBuilder ToInsertIntoOnDuplicateKeyUpdateBuilder(bool includePrimaryKeys = true)
        {
            var b = ToInsertBuilder(includePrimaryKeys);
            b.Mode = InsertMode.OnDuplicateKeyUpdate;
            return b;
        }

        /// <summary>Insert that fails on string values longer than their MaxStringLength.</summary>
        public InsertIntoBuilder ToVerifiedInsertBuilder(bool includePrimaryKeys = false)
        {
            ValidateStringLengths(this);
            return ToInsertBuilder(includePrimaryKeys);
        }

        /// <summary>Throws ValidateStringLengthException for the first string value longer than its MaxStringLength.</summary>
        public static void ValidateStringLengths(MappableObject mo)
        {
            foreach (var field in mo.GetMap().Fields)
            {
                if (field.MaxStringLength > 0 && field.Property.GetValue(mo) is string s && s.Length > field.MaxStringLength)
                {
                    throw new ValidateStringLengthException(field, s);
                }
            }
        }

        private IWhereBuilder PrimaryKeyWhere()
        {
            var map = GetMap();
            var where = new AndWhere();
            foreach (var key in map.PrimaryKeys)
            {
                where.Add(new FieldValueComparer(new Field(map.TableName, key.Name), Operator.Equal, GetValues(true)[key.Name]));
            }
            return where;
        }

        public UpdateBuilder ToUpdateBuilder() => ToUpdateBuilder(false);

        /// <summary>Update of the row by its primary key (the key columns are set too when includePrimaryKeys).</summary>
        public UpdateBuilder ToUpdateBuilder(bool includePrimaryKeys)
        {
            return new UpdateBuilder { TableName = new TableName(GetTableName()), SetList = ToKeyValuePairs(includePrimaryKeys), Where = PrimaryKeyWhere() };
        }

        public DeleteBuilder ToDeleteBuilder()
        {
            return new DeleteBuilder { TableName = new TableName(GetTableName()), Where = PrimaryKeyWhere() };
        }

        /// <summary>A new object of the same type with the same mapped values; one without mapped members of its own (a container mapping through another object's GetValues/Map) takes its values as a row.</summary>
        public MappableObject CloneProperties()
        {
            var copy = (MappableObject)Activator.CreateInstance(GetType());
            if (GetMap().Fields.Count == 0)
            {
                copy.Map(new ColumnValueSource(GetValues(MapConversionFlags.Convert, true)), MapConversionFlags.Convert);
            }
            foreach (var field in GetMap().Fields.Where(f => f.Property.CanRead && f.Property.CanWrite))
            {
                field.Property.SetValue(copy, field.Property.GetValue(this));
            }
            return copy;
        }

        /// <summary>Merges source into target: every mapped non-key property that is empty in target (null, or a blank text) takes the value of source.</summary>
        public static void Merge(MappableObject target, MappableObject source)
        {
            foreach (var field in target.GetMap().Fields.Where(f => !f.IsPrimaryKey && f.Property.CanRead && f.Property.CanWrite))
            {
                var value = field.Property.GetValue(target);
                if (value == null || (value is string s && string.IsNullOrWhiteSpace(s)))
                {
                    var sourceValue = field.Property.DeclaringType.IsInstanceOfType(source) ? field.Property.GetValue(source) : null;
                    if (sourceValue != null)
                        field.Property.SetValue(target, sourceValue);
                }
            }
        }
    }

    [Serializable]
    public abstract class MappableNotifyBase : MappableObject, INotifyPropertyChanged, IMappableNotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ValidateStringLengthException : Exception
    {
        public ValidateStringLengthException(MappableFieldInfo field, string value)
            : base($"'{value}' is longer than {field.MaxStringLength} characters ({field.Name})")
        {
            Field = field;
            String = value;
        }

        public MappableFieldInfo Field { get; }
        public string String { get; }
    }
}
