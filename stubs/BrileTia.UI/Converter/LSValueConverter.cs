// Stand-in for de.BrileTia.UI.Converter.LSValueConverter<T> (the maker's framework, not available): one shared instance of a converter.
using System.Windows.Data;

namespace de.BrileTia.UI.Converter
{
    public static class LSValueConverter<T> where T : IValueConverter, new()
    {
        public static T Instance { get; } = new T();
    }
}
