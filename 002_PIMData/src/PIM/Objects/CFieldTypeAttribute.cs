using System;
using System.Reflection;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Gibt den Typ an, den ein Feld eines Formats in den generierten C-Strukturen hat
    /// (ohne Angabe ist es ein Text).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public class CFieldTypeAttribute : Attribute
    {
        public CFieldTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }

        /// <summary>Der angegebene Typ des Feldes, null wenn keiner angegeben ist.</summary>
        public static Type GetTypeOrDefaultType(PropertyInfo prop)
        {
            return ((CFieldTypeAttribute)GetCustomAttribute(prop, typeof(CFieldTypeAttribute), true))?.Type;
        }
    }
}
