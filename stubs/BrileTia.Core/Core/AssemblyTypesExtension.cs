// Stand-in for de.BrileTia.Core's assembly helper (the maker's framework, not available):
// hands each type of an assembly to a callback until it returns false; types that can't be loaded (e.g. WPF ones under Mono) are skipped.
using System;
using System.Linq;
using System.Reflection;

namespace de.BrileTia.Core
{
    public static class AssemblyTypesExtension
    {
        public static void EnumerateAllTypes(this Assembly assembly, Func<Type, bool> type)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (var t in types)
            {
                if (!type(t))
                {
                    return;
                }
            }
        }
    }
}
