// Stand-in for the list/dictionary type checks of de.BrileTia.Core (the maker's framework, not available).
using System;
using System.Collections.Generic;

namespace de.BrileTia.Core
{
    public static class TypeListExtension
    {
        /// <summary>True if both are generic types of the same definition (List&lt;X&gt; and List&lt;object&gt;).</summary>
        public static bool IsGenericType<T>(this Type type)
        {
            return type.IsGenericType && typeof(T).IsGenericType
                && type.GetGenericTypeDefinition() == typeof(T).GetGenericTypeDefinition();
        }

        /// <summary>True for generic dictionaries (IDictionary&lt;K, V&gt;).</summary>
        public static bool IsDictionary(this Type type)
        {
            if (!type.IsGenericType || type.GetGenericArguments().Length != 2)
            {
                return false;
            }
            return typeof(IDictionary<,>).MakeGenericType(type.GetGenericArguments()).IsAssignableFrom(type);
        }

        /// <summary>True for generic lists (IEnumerable&lt;T&gt; of one type argument); arrays and strings are no lists.</summary>
        public static bool IstList(this Type type) => type.TryGetListType(out _);

        /// <summary>The item type of a generic list (see <see cref="IstList"/>).</summary>
        public static bool TryGetListType(this Type type, out Type itemType)
        {
            itemType = null;
            if (!type.IsGenericType || type.GetGenericArguments().Length != 1)
            {
                return false;
            }
            var argument = type.GetGenericArguments()[0];
            if (!typeof(IEnumerable<>).MakeGenericType(argument).IsAssignableFrom(type))
            {
                return false;
            }
            itemType = argument;
            return true;
        }
    }
}
