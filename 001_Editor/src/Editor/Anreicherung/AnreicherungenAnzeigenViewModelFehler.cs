/*
 * Lists the AnreicherungVariationsResult rows of one EditorAnreicherungResult, together with
 * article name, SKU and supplier name. The succeeded list extends the base builder, but this class
 * builds its query from scratch. It selects all columns of AnreicherungVariationsResultBase plus
 * the three looked-up columns.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.Core.UI.Services;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Resources;
using MahApps.Metro.Controls;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    class AnreicherungenAnzeigenViewModelFehler : ListViewModel<AnreicherungVariationsResult, long>
    {
   
        public AnreicherungenAnzeigenViewModelFehler(EditorAnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }

        /// <summary>
        /// Its ID is the only filter value the query uses.
        /// </summary>
        public EditorAnreicherungResult Anreicherung { get; }


        /// <summary>
        /// The joins read from the inside out. The result is joined to ArtikelVariationBase by
        /// their mapped relation, then to Artikel on the variation-article relation, then to
        /// Lieferant on the supplier-article relation. The WHERE keeps only rows whose
        /// AnreicherungID equals Anreicherung.ID.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            return new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<AnreicherungVariationsResultBase>(),
                    Field.FromMappableObject<Artikel, AnreicherungVariationsResult>(nameof(Artikel.Name), "Artikelname"),
                    Field.FromMappableObject<ArtikelVariation, AnreicherungVariationsResult>(nameof(ArtikelVariation.SKU), "SKU"),
                    Field.FromMappableObject<Lieferant, AnreicherungVariationsResult>(nameof(Lieferant.Description), "LieferantName"),
                },
                From = new JoinBuilder
                {
                    Left = new JoinBuilder
                    {
                        Left = JoinBuilder.FromMappableRelation<AnreicherungVariationsResult, ArtikelVariationBase>(),
                        Right = TableName.FromMappableObject<Artikel>(),
                        On = FieldComparer.FromMappableRelation<ArtikelVariationBase, Artikel>()
                    },
                    Right = TableName.FromMappableObject<Lieferant>(),
                    On = FieldComparer.FromMappableRelation<Lieferant, Artikel>()
                },
                Where = FieldValueComparer.FromMappableObject<AnreicherungVariationsResult>(nameof(AnreicherungVariationsResult.AnreicherungID), Operator.Equal, Anreicherung.ID, true)
            };

        }
    }
}
