// Stand-in for extension methods of de.BrileTia.Core (the maker's framework, not available).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace de.BrileTia.Core
{
    public static class TypeExtension
    {
        public static bool CanBeConstructedWithoutParameters(this Type type)
        {
            return !type.IsAbstract && (type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null);
        }

        public static T CreateInstance<T>(this Type type) => (T)Activator.CreateInstance(type, true);

        /// <summary>default(T) of the type: null for reference types, the zero value for value types.</summary>
        public static object GetDefaultValue(this Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        /// <summary>All types of the type's assembly that derive from it (directly or further down), base types before their derived types.</summary>
        public static IEnumerable<Type> GetDerivedTypes(this Type type)
        {
            return type.Assembly.GetTypes()
                .Where(t => t != type && type.IsAssignableFrom(t))
                .OrderBy(t => Depth(t));
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>The messages of the exception and all its inner exceptions, one a line.</summary>
        public static string GetAllMessages(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>Type, message and stack trace of the exception and its inner exceptions.</summary>
        public static string ToDetailedString(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine($"{e.GetType().FullName}: {e.Message}");
                sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }
    }

    public static class ListExtensions
    {
        public static bool TryGet<T>(this IList<T> list, int index, out T item)
        {
            var ok = index >= 0 && index < list.Count;
            item = ok ? list[index] : default;
            return ok;
        }

        /// <summary>
        /// Sets the item at index; index == Count appends. An index past the end is filled up
        /// with default items first when fillGaps is set, otherwise nothing is set (false).
        /// </summary>
        public static bool TrySet<T>(this IList<T> list, int index, T item, bool fillGaps = false)
        {
            if (index < 0 || (index > list.Count && !fillGaps))
            {
                return false;
            }
            while (list.Count < index)
            {
                list.Add(default);
            }
            if (index == list.Count)
            {
                list.Add(item);
            }
            else
            {
                list[index] = item;
            }
            return true;
        }
    }
}
