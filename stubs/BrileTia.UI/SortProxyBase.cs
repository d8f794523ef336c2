// Stand-in for de.BrileTia.UI.SortProxyBase (the maker's framework, not available): gives a row's sort values by name
// (indexer, for SortMemberPath="SortProxy[NAME]"); the subclass names its values and how to get them.
using System;
using System.Collections.Generic;

namespace de.BrileTia.UI
{
    public abstract class SortProxyBase
    {
        /// <summary>The value named name, null for an unknown name.</summary>
        public object this[string name] => GetProperties().TryGetValue(name, out var get) ? get() : null;

        protected abstract Dictionary<string, Func<object>> GetProperties();
    }
}
