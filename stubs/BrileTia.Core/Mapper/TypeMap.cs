// Stand-in for the type maps of de.BrileTia.Core.Mapper (the maker's framework, not available):
// reads the mapping attributes of a class once and keeps them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace de.BrileTia.Core.Mapper
{
    public class MappableFieldInfo
    {
        internal MappableFieldInfo(PropertyInfo property, MappableAttribute attribute)
        {
            Property = property;
            Name = attribute.Name ?? property.Name;
            Direction = attribute.Direction;
            MaxStringLength = attribute.MaxStringLength;
            IsPrimaryKey = property.IsDefined(typeof(PrimaryKeyAttribute), true);
            IsGeneratedKey = property.GetCustomAttribute<PrimaryKeyAttribute>(true)?.Generated ?? true;
            Relation = property.GetCustomAttribute<RelationAttribute>(true);
        }

        public MapDirection Direction { get; }
        public bool IsPrimaryKey { get; internal set; }
        public bool IsGeneratedKey { get; }
        public int MaxStringLength { get; }
        public string Name { get; }
        public PropertyInfo Property { get; }
        public RelationAttribute Relation { get; }

        public bool DirectionIsValid(MapDirection direction, MapConversionFlags flags)
        {
            return (Direction & direction) == direction;
        }
    }

    public class TypeMap
    {
        private static readonly ConcurrentDictionary<Type, TypeMap> Maps = new ConcurrentDictionary<Type, TypeMap>();

        private TypeMap(Type type)
        {
            Type = type;
            TableName = type.GetCustomAttribute<TableNameAttribute>(true)?.Name ?? type.Name;
            Fields = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(p => new { p, a = p.GetCustomAttribute<MappableAttribute>(true) })
                .Where(x => x.a != null)
                .GroupBy(x => x.p.Name)
                .Select(g => new MappableFieldInfo(g.First().p, g.First().a))
                .ToList()
                .AsReadOnly();
            if (!Fields.Any(f => f.IsPrimaryKey))
            {
                foreach (var f in Fields.Where(f => f.Name == "ID"))
                {
                    f.IsPrimaryKey = true;
                }
            }
        }

        public IReadOnlyList<MappableFieldInfo> Fields { get; }
        public IEnumerable<MappableFieldInfo> PrimaryKeys => Fields.Where(f => f.IsPrimaryKey);
        public string TableName { get; }
        public Type Type { get; }

        public static TypeMap Get(Type type) => Maps.GetOrAdd(type, t => new TypeMap(t));

        public MappableFieldInfo GetField(string propertyName)
        {
            return Fields.FirstOrDefault(f => f.Property.Name == propertyName)
                ?? Fields.FirstOrDefault(f => f.Name == propertyName)
                ?? throw new ArgumentException($"{Type.Name} has no mapped property '{propertyName}'", nameof(propertyName));
        }

        /// <summary>The relation between two mapped types: the field of one that points at the key of the other.</summary>
        public static (MappableFieldInfo from, TypeMap fromMap, MappableFieldInfo to, TypeMap toMap) FindRelation(Type a, Type b)
        {
            var ma = Get(a);
            var mb = Get(b);
            foreach (var (x, y) in new[] { (ma, mb), (mb, ma) })
            {
                foreach (var f in x.Fields.Where(f => f.Relation != null))
                {
                    var target = Get(f.Relation.Type);
                    if (target.TableName == y.TableName)
                    {
                        return (f, x, y.GetField(f.Relation.PropertyName), y);
                    }
                }
            }
            throw new InvalidOperationException($"No relation between {a.Name} and {b.Name}");
        }
    }
}
