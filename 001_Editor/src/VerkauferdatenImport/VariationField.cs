using de.BrileTia.Core.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// All values the seller files give for one field of one GTIN, and the value the PIM has now.
    /// </summary>
    class VariationField : FileReferenceCounter
    {
        private readonly List<VariationFieldValue> values = new List<VariationFieldValue>();
        private string _CurrentPimValue;



        public string CurrentPimValue
        {
            get { return _CurrentPimValue; }
            set
            {
                _CurrentPimValue = value;
                RaisePropertyChanged(nameof(CurrentPimValue));
                RaisePropertyChanged(nameof(CurrentPimValueIsEmpty));
                RaisePropertyChanged(nameof(HasRecommendation));
            }
        }
        public bool CurrentPimValueIsEmpty => IsEmptyValue(CurrentPimValue);
        /// <summary>
        /// A file value that is not empty and differs from the PIM value.
        /// </summary>
        public bool HasRecommendation => MostUsedInFiles != null && !IsEmptyValue(MostUsedInFiles.Value) && !String.Equals(MostUsedInFiles.Value, CurrentPimValue, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// The value read from the most lines.
        /// </summary>
        public VariationFieldValue MostUsed => values.OrderByDescending(v => v.CountTotalReferences).ThenByDescending(v => v.CountUniqueFilesReferences).FirstOrDefault();
        /// <summary>
        /// The value read from the most files (then from the most lines).
        /// </summary>
        public VariationFieldValue MostUsedInFiles => values.OrderByDescending(v => v.CountUniqueFilesReferences).ThenByDescending(v => v.CountTotalReferences).FirstOrDefault();
        public IEnumerable<VariationFieldValue> Values => values;



        public void AddReference(VerkauferFileLineReference fileRef, string value, StringDeduplicator strRefStore)
        {
            AddReference(fileRef);

            value = strRefStore != null ? strRefStore.Deduplicate(value) : value;

            var fieldValue = values.FirstOrDefault(v => String.Equals(v.Value, value));

            if (fieldValue == null)
            {
                fieldValue = new VariationFieldValue(value);
                values.Add(fieldValue);
            }

            fieldValue.AddReference(fileRef);
        }
        public virtual bool IsEmptyValue(string value)
        {
            return String.IsNullOrWhiteSpace(value);
        }
    }
}
