/*
 * Decides whether an imported value may replace the one already stored for a field, using that
 * field's CSV import settings. Each typed overload supplies its own test for "empty" and forwards
 * to the generic method. The generic method maps the property name to a field name, finds the
 * settings entry for that field, and then either forces the write or allows it only when the old
 * value is empty and the new one is not.
 */
using static de.BrileTia.PIM.Tools.Import.ImportTool;
using System;
using de.BrileTia.PIM.Objects;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Core;
using de.BrileTia.Core.Extension;
using de.BrileTia.Data;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Tools.Import
{
    internal static class CSVMetadataHelper
    {
        public static bool CheckIfValueShouldBeSet(this TargetFieldCollection currentMetadata, string nameofProperty, string oldValue, string newValue) => currentMetadata.CheckIfValueShouldBeSet<DataSet, string>(nameofProperty, oldValue, newValue, i => string.IsNullOrWhiteSpace(i));
        public static bool CheckIfValueShouldBeSet(this TargetFieldCollection currentMetadata, string nameofProperty, int oldValue, int newValue) => currentMetadata.CheckIfValueShouldBeSet<DataSet, int>(nameofProperty, oldValue, newValue, i => i == 0);
        /// <summary>
        /// Nullable overloads treat only null as empty, so a stored 0 in an int? or double? counts
        /// as a real value that will not be replaced, whereas the plain int and double overloads
        /// treat 0 as empty.
        /// </summary>
        public static bool CheckIfValueShouldBeSet(this TargetFieldCollection currentMetadata, string nameofProperty, int? oldValue, int? newValue) => currentMetadata.CheckIfValueShouldBeSet<DataSet, int?>(nameofProperty, oldValue, newValue, i => i == null);
        public static bool CheckIfValueShouldBeSet(this TargetFieldCollection currentMetadata, string nameofProperty, double oldValue, double newValue) => currentMetadata.CheckIfValueShouldBeSet<DataSet, double>(nameofProperty, oldValue, newValue, i => i == 0);
        public static bool CheckIfValueShouldBeSet(this TargetFieldCollection currentMetadata, string nameofProperty, double? oldValue, double? newValue) => currentMetadata.CheckIfValueShouldBeSet<DataSet, double?>(nameofProperty, oldValue, newValue, i => i == null);
        public static bool CheckIfValueShouldBeSet<T, U>(this TargetFieldCollection currentMetadata, string nameofProperty, U oldValue, U newValue, Predicate<U> isEmpty) where T : MappableObject
        {
            var fieldName = MappableObject.GetFieldByPropertyName<T>(nameofProperty);
            // When no entry matches the field, or its settings object is not a CSVImportMetadata,
            // a fresh instance is used, and its AlwaysOverrideField decides.
            var item = (currentMetadata.FindItem(i => i.Key == fieldName)?.AdditionalSettingsObject as CSVImportMetadata) ?? new CSVImportMetadata();

            if (item.AlwaysOverrideField)
                return true;

            // Example with strings: old "" and new "ABC" gives true; old "X" and new "ABC" gives
            // false, because the stored value is kept unless overriding is forced.
            return isEmpty(oldValue) && !isEmpty(newValue) && !newValue.Equals(oldValue);
        }
    }
}
