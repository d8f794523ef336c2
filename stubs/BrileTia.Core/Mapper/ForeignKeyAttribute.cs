// Stand-in for de.BrileTia.Core.Mapper.ForeignKeyAttribute (the maker's framework, not available):
// notes which property of which type a mapped property refers to (documentation for the reader; the mapper does not use it).
using System;

namespace de.BrileTia.Core.Mapper
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type type, string propertyName)
        {
            Type = type;
            PropertyName = propertyName;
        }

        public string PropertyName { get; }

        public Type Type { get; }
    }
}
