// Stand-in for de.BrileTia.Core.QUickViewHideAttribute (the maker's framework, not available):
// a property that a quick table view (ShowInTableResultDialog) leaves out.
using System;

namespace de.BrileTia.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class QUickViewHideAttribute : Attribute
    {
    }
}
