// Stand-in for de.BrileTia.UI.AppEx (the maker's framework, not available): the application's string resources by key.
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace de.BrileTia.UI
{
    public static class AppEx
    {
        /// <summary>The string resource of the key (formatted with args); the key itself if there is none.</summary>
        public static string AppFindString(string key, params object[] args)
        {
            var text = TryFindApplicationString(key) ?? key;
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>The resource of the running WPF application; null without one (also where WPF can't load, e.g. tests under Mono).</summary>
        private static string TryFindApplicationString(string key)
        {
            try
            {
                return FindInApplication(key);
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is TypeLoadException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FindInApplication(string key) => Application.Current?.TryFindResource(key) as string;
    }
}
