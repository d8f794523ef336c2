// Stand-in for de.BrileTia.UI.LocalizedDescriptionAttribute (the maker's framework, not available): an [LSDescription]
// whose text is the application resource string of the given key.
using de.BrileTia.Core;

namespace de.BrileTia.UI
{
    public class LocalizedDescriptionAttribute : LSDescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string resourceKey) : base(AppEx.AppFindString(resourceKey))
        {
        }
    }
}
