// Stand-in for de.BrileTia.Metro.Dialogs.ImportExport.TargetField (the maker's framework, not available): a column an import fills.
using System;

namespace de.BrileTia.Metro.Dialogs.ImportExport
{
    public class TargetField
    {
        public TargetField(string name, Type type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        public Type Type { get; }

        /// <summary>The property (column) name the field fills.</summary>
        public string Key => Name;

        public Type TargetType => Type;

        /// <summary>Extra settings of the field that the importing code keeps (and their edit template in the dialog).</summary>
        public object AdditionalSettingsObject { get; set; }

        public object AdditionalSettingsObjectEditTemplate { get; set; }
    }
}
