// Stand-in for the UpdateProperties extension of de.BrileTia.Core for objects of different types (the maker's framework,
// not available): copies the mapped values of source's type onto obj, e.g. from a base-type object onto a derived one.
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Core
{
    public static class UpdatePropertiesExtension
    {
        public static void UpdateProperties(this MappableObject obj, MappableObject source)
        {
            foreach (var field in source.GetMap().Fields)
            {
                if (field.Property.CanRead && field.Property.CanWrite && field.Property.DeclaringType.IsInstanceOfType(obj))
                {
                    field.Property.SetValue(obj, field.Property.GetValue(source));
                }
            }
        }
    }
}
