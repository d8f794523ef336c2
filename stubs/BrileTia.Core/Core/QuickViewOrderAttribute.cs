// Stand-in for de.BrileTia.Core.QuickViewOrderAttribute (the maker's framework, not available):
// the place of a property's column in a quick table view (ShowInTableResultDialog); properties without it come after.
using System;

namespace de.BrileTia.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class QuickViewOrderAttribute : Attribute
    {
        public QuickViewOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }
}
