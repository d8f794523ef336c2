// Stand-in for de.BrileTia.Core.Tools.StringDeduplicator (the maker's framework, not available):
// hands out one instance per equal string while it lives.
using System;
using System.Collections.Generic;

namespace de.BrileTia.Core.Tools
{
    public sealed class StringDeduplicator : IDisposable
    {
        private Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.Ordinal);

        public string Deduplicate(string value)
        {
            if (value == null || strings == null)
                return value;

            if (strings.TryGetValue(value, out var stored))
                return stored;

            strings.Add(value, value);
            return value;
        }

        public void Dispose()
        {
            strings = null;
        }
    }
}
