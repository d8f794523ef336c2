// Stand-in for de.BrileTia.Core.Mapper.FieldInfo (the maker's framework, not available): a mapped field of a type map
// (foreach (FieldInfo f in map.Fields) converts each MappableFieldInfo).
using System.Reflection;

namespace de.BrileTia.Core.Mapper
{
    public class FieldInfo
    {
        private FieldInfo(MappableFieldInfo field)
        {
            Name = field.Name;
            Property = field.Property;
            Direction = ((field.Direction & MapDirection.Select) != 0 ? Direction.Import : Direction.None)
                | ((field.Direction & MapDirection.Write) != 0 ? Direction.Export : Direction.None);
        }

        public Direction Direction { get; }
        public string Name { get; }
        public PropertyInfo Property { get; }

        public static explicit operator FieldInfo(MappableFieldInfo field) => field == null ? null : new FieldInfo(field);
    }
}
