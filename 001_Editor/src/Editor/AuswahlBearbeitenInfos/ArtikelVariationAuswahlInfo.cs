/*
 * Configures a selection dialog for article variations. The base ListBearbeitenInfos receives an
 * ArtikelVariationenListViewModel that leaves out the given IDs. The columns show the variation's
 * identifiers next to its article's name and additional text and its supplier's name, short text
 * and colour. The ID is returned as the selected value, and a new filter control is supplied for
 * the dialog.
 */
using System.Collections.Generic;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    /// <summary>Die Artikelvariationen zur Auswahl (ArtikelVariationAuswahlDialog): Liste ArtikelVariationenListViewModel, Filter nach Artikel und Lieferant.</summary>
    class ArtikelVariationAuswahlInfo : ListBearbeitenInfos
    {
        public ArtikelVariationAuswahlInfo(IEnumerable<long> blacklistIDs) : base(new ArtikelVariationenListViewModel(blacklistIDs))
        {
        }

        /// <summary>
        /// A selection returns the variation ID, not the GTIN or an SKU.
        /// </summary>
        public override string SelectedValuePath => "ID";

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
        {
            // Each column binds by property name; every entry pairs a localized header with a
            // property of the list items.
            return new AuswahlBaseColumnInfo[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), "ID"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("gtin"), "GTIN"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("sku"), "SKU"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("sku2"), "SKU2"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("productName"), "Artikelname"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("additionalText"), "ArtikelZusatztext"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("supplier"), "LieferantName"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("im32Short"), "LieferantKurztext"),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("supplierColor"), "Lieferantfarbe"),
            };
        }

        protected override System.Windows.UIElement GetNewFilterElement()
        {
            // Each call creates a new filter control for filtering by article and supplier.
            return new Filter.ArtikelVariationAuswahlInfoFilter();
        }
    }
}
