/*
 * Splits the semicolon-separated raw data line of one missing-GTIN data group into a searchable
 * list of FieldValue rows. Each row is labelled with the column header from the group's file
 * format. The format is looked up by name on the first load and kept in Format for later loads.
 * Loading errors are shown to the user as an error message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class DataFieldViewModel : SearchableItemsList<FieldValue, string>
    {
        private FileFormatInfos _Format;

        public DataFieldViewModel(FehlendeGTINDatenGroup dataGroup)
            : base()
        {
            this.DataGroup = dataGroup;
        }

        public FehlendeGTINDatenGroup DataGroup { get; }

        public FileFormatInfos Format
        {
            get => this._Format;
            private set
            {
                this._Format = value;
                this.RaisePropertyChanged(nameof(Format));
            }
        }

        /// <summary>
        /// An unknown format name throws here and ends up in OnLoadError. The total count is the
        /// number of CSV cells: for "a;b;c" it is 3, giving items with indexes 0, 1 and 2, each
        /// named by GetCellHeaderByArrayIndex.
        /// </summary>
        protected override ObservableCollection<FieldValue> LoadItems(CancellationToken token, out long totalItemsCount)
        {
            if (Format == null)
            {
                Format = FileFormatInfos.FindByName(DataGroup.Format);
                if (Format == null) throw new InvalidOperationException("Format not found!");
            }

            var daten = CSVUtility.SplitCSV(DataGroup.Daten, ';');
            totalItemsCount = daten.Count;
            var collection = new ObservableCollection<FieldValue>();
            
            for (var i = 0; i < daten.Count; i++)
            {
                var name = this.Format.GetCellHeaderByArrayIndex(i);
                var fieldValue = new FieldValue(i, name) {Value = daten[i]};
                collection.Add(fieldValue);
            }

            return collection;
        }

        protected override void OnLoadError(Exception ex)
        {
            ex.ShowAsErrorMessageBox(MetroMessageBoxButton.OK);
        }
    }
}
