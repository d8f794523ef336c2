// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.DataTarget.DataTargetBase (the maker's framework, not available; no WPF):
// what a CSVImportDialog imports into: its fields, and what is done with each row's values.
using System.Collections.Generic;

namespace de.BrileTia.Metro.Dialogs.ImportExport.DataTarget
{
    public abstract class DataTargetBase
    {
        /// <summary>The fields the import fills; subclasses add theirs in the constructor.</summary>
        protected readonly List<TargetField> internalCollection = new List<TargetField>();

        public virtual bool ParallelImport => false;

        public TargetFieldCollection TargetFields => new TargetFieldCollection(internalCollection);

        /// <summary>One row: field name to value (converted to the field's type).</summary>
        public abstract void ImportRow(Dictionary<string, object> values);
    }
}
