// Stand-in for de.BrileTia.Core's MappableToCommandLineString (the maker's framework, not available): an object's
// settable simple properties as the key=value words that CommandLineArgument.MapToObject reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace de.BrileTia.Core
{
    public static class CommandLineStringExtension
    {
        /// <summary>"Name=value" for each public readable and writable property of a simple type (string, number, bool, enum) that has a value; quoted when it holds a blank.</summary>
        public static string MappableToCommandLineString(this object obj)
        {
            var words = new List<string>();
            foreach (var p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0))
            {
                var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (!(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)))
                {
                    continue;
                }
                var value = p.GetValue(obj);
                if (value == null)
                {
                    continue;
                }
                var word = p.Name + "=" + Convert.ToString(value, CultureInfo.InvariantCulture);
                words.Add(word.Any(char.IsWhiteSpace) ? "\"" + word + "\"" : word);
            }
            return string.Join(" ", words);
        }
    }
}
