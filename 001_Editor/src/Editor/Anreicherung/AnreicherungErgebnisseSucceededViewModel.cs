/*
 * Lists the AnreicherungVariationsResult rows of one result with their SKU, article name and
 * supplier name, and exports them through a generic CSV command. GetSelelectBuilder does not build
 * a fresh query but extends the base builder. It keeps the base fields, source and conditions, and
 * layers the extra columns, the joins and the result-ID filter on top.
 */
using System.Windows.Input;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.UI.Services;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Resources;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using Microsoft.Win32;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class AnreicherungErgebnisseSucceededViewModel : ListViewModel<AnreicherungVariationsResult, long>
    {
        ICommand _ExportCommand;

        public AnreicherungErgebnisseSucceededViewModel(PIM.Objects.Anreicherung.AnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }
        public PIM.Objects.Anreicherung.AnreicherungResult Anreicherung { get; }

        public ICommand ExportCommand
        {
            get
            {
                if(_ExportCommand == null)
                {
                    // Created on first access with this view model as its argument and cached in
                    // the field.
                    _ExportCommand = new CSVExportCommand<AnreicherungVariationsResult, long>(this);
                }
                return _ExportCommand;
            }

        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            var b = base.GetSelelectBuilder();
            b.Fields = new FieldCollection
            {
                b.Fields,
                Field.FromMappableObject<ArtikelVariation, AnreicherungVariationsResult>(nameof(ArtikelVariation.SKU), "SKU"),
                Field.FromMappableObject<Artikel, AnreicherungVariationsResult>(nameof(Artikel.Name), "Artikelname"),
                Field.FromMappableObject<Lieferant, AnreicherungVariationsResult>(nameof(Lieferant.Description), "LieferantName")
            };
           // The base source is joined to a nested join of the Artikel–Lieferant relation with
           // ArtikelVariation on the variation-article relation. The outer join uses the
           // variation-result relation, which is what makes SKU, Artikelname and LieferantName
           // reachable from each result row.
           b.From = new JoinBuilder
            {
                Left = b.From,
                Right = new JoinBuilder
                {
                    Left = JoinBuilder.FromMappableRelation<Artikel, Lieferant>(),
                    Right = TableName.FromMappableObject<ArtikelVariation>(),
                    On = FieldComparer.FromMappableRelation<ArtikelVariation, Artikel>()
                },
                On = FieldComparer.FromMappableRelation<ArtikelVariation, AnreicherungVariationsResult>()
            };
            // Added to the base WHERE as an AND term, so any existing conditions still apply and
            // only rows of this result remain.
            b.GetWhereAsAnd().Add( FieldValueComparer.FromMappableObject<AnreicherungVariationsResult>(nameof(AnreicherungVariationsResult.AnreicherungID), Operator.Equal, Anreicherung.ID, true));
            return b;
        }
    }
}
