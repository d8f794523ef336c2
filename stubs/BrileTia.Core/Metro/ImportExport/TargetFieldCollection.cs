// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.TargetFieldCollection (the maker's framework, not available): the columns of an import.
using System.Collections.Generic;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class TargetFieldCollection : List<TargetField>
    {
        public TargetFieldCollection(IEnumerable<TargetField> fields)
            : base(fields)
        {
        }
    }
}
