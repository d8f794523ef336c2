// Stand-in for de.BrileTia.Core.Reflection.TypeInfoAttribute (the maker's framework, not available): a display name and description of a type.
using System;

namespace de.BrileTia.Core.Reflection
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
    public class TypeInfoAttribute : Attribute
    {
        public TypeInfoAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Description { get; }
        public string Name { get; }
    }
}
