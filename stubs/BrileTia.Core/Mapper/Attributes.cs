// Stand-in for the attributes of de.BrileTia.Core.Mapper (the maker's framework, not available).
using System;

namespace de.BrileTia.Core.Mapper
{
    /// <summary>Which way a mapped property travels: select = read from rows, insert/update = written to rows.</summary>
    [Flags]
    public enum MapDirection
    {
        None = 0,
        Select = 1,
        Insert = 2,
        Update = 4,
        Both = Select | Insert | Update,
        Read = Select,
        FromSQL = Select,
        FromDatabase = Select,
        RightObject = Select,
        One = Select,
        Write = Insert | Update,
        SelectAndUpdate = Select | Update,
    }

    [Flags]
    public enum MapConversionFlags
    {
        None = 0,
        Convert = 1,
    }

    /// <summary>Marks a property as a column; the column name is the property name unless given.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class MappableAttribute : Attribute
    {
        public MappableAttribute()
        {
        }

        public MappableAttribute(string name)
        {
            Name = name;
        }

        public MapDirection Direction { get; set; } = MapDirection.Both;
        public int MaxStringLength { get; set; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class PrimaryKeyAttribute : Attribute
    {
        /// <summary>The database makes the key (AUTO_INCREMENT), so an insert leaves it out; false: the object brings it.</summary>
        public bool Generated { get; set; } = true;
    }

    /// <summary>The property holds the key (PropertyName) of a row of the table of Type.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class RelationAttribute : Attribute
    {
        public RelationAttribute(Type type, string propertyName)
        {
            Type = type;
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
        public Type Type { get; }
    }
}
