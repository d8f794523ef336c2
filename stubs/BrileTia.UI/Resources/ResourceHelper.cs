// Stand-in for de.BrileTia.UI.Resources.ResourceHelper (the maker's framework, not available): walks the compiled XAML
// resources (.g.resources) of an assembly.
using System;
using System.Collections;
using System.Reflection;
using System.Resources;

namespace de.BrileTia.UI.Resources
{
    public static class ResourceHelper
    {
        /// <summary>Calls found(resource, path) for each compiled XAML resource of the assembly until it returns true.</summary>
        public static void FindDictionary(Assembly assembly, Func<object, string, bool> found)
        {
            var name = assembly.GetName().Name + ".g.resources";
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return;
                }
                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        if (found(entry.Value, (string)entry.Key))
                        {
                            return;
                        }
                    }
                }
            }
        }
    }
}
