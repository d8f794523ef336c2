// Stand-in for de.BrileTia.Core.ObjectExtension (the maker's framework, not available): converts values (invariant culture).
using System;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.Core
{
    public static class ObjectExtension
    {
        public static T ChangeType<T>(this object value) => (T)ChangeType(value, typeof(T));

        public static object ChangeType(object value, Type type) => MappableObject.ConvertValue(value, type);
    }
}
