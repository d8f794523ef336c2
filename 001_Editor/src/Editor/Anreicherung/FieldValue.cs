/*
 * Holds one cell of a split data line: its zero-based position, its header name, an editable value
 * and an Excel-style column label derived from the position.
 */
using de.BrileTia.Core.Data;
using de.BrileTia.Core.UI;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class FieldValue : NotifyBase
    {
        private string _Value;

        public FieldValue(int index, string name)
        {
            this.Index = index;
            this.Name = name;
        }

        /// <summary>
        /// Recomputed from Index on every read, so it always matches the position.
        /// </summary>
        public string ExcelColIndex => Excel.ExcelColumnFromArrayIndex(this.Index);
        public int Index { get; }
        public string Name { get; }

        public string Value
        {
            get => this._Value;
            set
            {
                this._Value = value;
                this.RaisePropertyChanged(nameof(Value));
            }
        }
    }
}
