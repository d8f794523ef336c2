// Stand-in for extension methods of de.BrileTia.Core (the maker's framework, not available).
using System;
using System.Collections.Generic;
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
    }
}
