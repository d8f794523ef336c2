/*
 * Configures a selection list of Verkaufer records with a parameterless view model, showing one
 * localized designation column for Bezeichnung.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten.ViewModel;
using de.BrileTia.UI;
using de.BrileTia.UI.Converter;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class VerkauferListBearbeitenInfo : ListBearbeitenInfos
    {
        public VerkauferListBearbeitenInfo() : base(new VerkauferListEditViewModel())
        {

        }

        /// <summary>
        /// Selecting a row yields its ID, although only Bezeichnung is displayed.
        /// </summary>
        public override string SelectedValuePath => nameof(BrileTia.PIM.Objects.Verkaufer.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            return new AuswahlBaseColumnInfo[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("designation"), nameof(BrileTia.PIM.Objects.Verkaufer.Bezeichnung))
            };
        }
    }
}
