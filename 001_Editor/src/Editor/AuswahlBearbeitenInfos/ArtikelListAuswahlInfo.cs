/*
 * Configures a selection dialog for articles. The base ListBearbeitenInfos receives an
 * ArtikelListViewModel that leaves out the given IDs. GetColumns maps localized headers onto
 * article properties, the ID is the value a selection returns, and GetNewFilterElement supplies
 * the supplier filter control.
 */
using System.Collections.Generic;
using System.Windows.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    /// <summary>Die Artikel zur Auswahl (ArtikelAuswahlDialog): Liste ArtikelListViewModel, Filter nach Lieferant.</summary>
    class ArtikelListAuswahlInfo : ListBearbeitenInfos
    {
        public ArtikelListAuswahlInfo(IEnumerable<long> blacklistIDs) : base(new ArtikelListViewModel(blacklistIDs))
        {
        }

        /// <summary>
        /// The selected value is the ID property, which is also the first column.
        /// </summary>
        public override string SelectedValuePath => "ID";

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            return new AuswahlBaseColumnInfo[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), "ID"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("name"), "Name"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("additionalText"), "Zusatztext"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("alternativeName"), "AlternativName"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("productCode"), "Artikelkennung"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("rating"), "Rating"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("changedAt"), new Binding("ChangedAt") { StringFormat = "{0:g}" }),
            };
        }

        protected override System.Windows.UIElement GetNewFilterElement()
        {
            // Each call creates a new filter control.
            return new Filter.ArtikelListAuswahlInfoFilter();
        }
    }
}
