// Stand-in for the ClearProperties extension of de.BrileTia.Core (the maker's framework, not available):
// sets every mapped, writable property of an object back to its type's default.
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Core
{
    public static class ClearPropertiesExtension
    {
        public static void ClearProperties(this MappableObject obj)
        {
            foreach (var field in obj.GetMap().Fields)
            {
                if (field.Property.CanWrite)
                {
                    var type = field.Property.PropertyType;
                    field.Property.SetValue(obj, type.IsValueType ? System.Activator.CreateInstance(type) : null);
                }
            }
        }
    }
}
