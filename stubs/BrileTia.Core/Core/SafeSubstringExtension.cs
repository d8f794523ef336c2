// Stand-in for de.BrileTia.Core's SafeSubstring (the maker's framework, not available): a part of a text that never throws
// for a text shorter than asked (the first length characters, or from startIndex on).
using System;

namespace de.BrileTia.Core
{
    public static class SafeSubstringExtension
    {
        /// <summary>The first length characters (the whole text if it is shorter).</summary>
        public static string SafeSubstring(this string text, int length) => SafeSubstring(text, 0, length);

        /// <summary>At most length characters from startIndex on ("" if the text ends before startIndex).</summary>
        public static string SafeSubstring(this string text, int startIndex, int length)
        {
            if (text == null) return null;
            if (startIndex >= text.Length) return string.Empty;
            return text.Substring(startIndex, Math.Min(length, text.Length - startIndex));
        }
    }
}
