// Stand-in for de.BrileTia.Core's With extension (the maker's framework, not available): runs an action on an object and returns it.
using System;

namespace de.BrileTia.Core
{
    public static class WithExtension
    {
        public static T With<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
