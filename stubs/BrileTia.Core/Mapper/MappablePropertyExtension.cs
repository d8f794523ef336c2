// Stand-in for the maker's mapper helpers that work on one mapped property by its name (de.BrileTia.Core.Mapper, not available):
// read it, set it, and find its field.
using System;
using System.Linq;

namespace de.BrileTia.Core.Mapper
{
    public static class MappablePropertyExtension
    {
        /// <summary>The field of the mapped property (or column) name; null if there is none and throwIfMissing is false.</summary>
        public static MappableFieldInfo FindFieldByPropertyName(this TypeMap map, string propertyName, bool throwIfMissing = true)
        {
            var field = map.Fields.FirstOrDefault(f => f.Property.Name == propertyName) ?? map.Fields.FirstOrDefault(f => f.Name == propertyName);
            if (field == null && throwIfMissing)
                throw new ArgumentException($"{map.Type.Name} has no mapped property '{propertyName}'", nameof(propertyName));
            return field;
        }

        /// <summary>The column values of changed (keys included) that differ from those of original, by column name.</summary>
        public static System.Collections.Generic.Dictionary<string, object> GetChanged(this MappableObject original, MappableObject changed)
        {
            var old = original.GetValues(true);
            return changed.GetValues(true).Where(v => !old.TryGetValue(v.Key, out var o) || !Equals(o, v.Value)).ToDictionary(v => v.Key, v => v.Value);
        }

        /// <summary>The value of the mapped property.</summary>
        public static object GetValueByProperty(this MappableObject obj, string propertyName)
        {
            return obj.GetMap().FindFieldByPropertyName(propertyName).Property.GetValue(obj);
        }

        /// <summary>Sets the mapped property to value (converted to its type).</summary>
        public static void MapByProperty(this MappableObject obj, string propertyName, object value)
        {
            var property = obj.GetMap().FindFieldByPropertyName(propertyName).Property;
            property.SetValue(obj, MappableObject.ConvertValue(value, property.PropertyType));
        }
    }
}
