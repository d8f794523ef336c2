/*
 * Lists the per-variation results of one EditorAnreicherungResult, joined with article name, SKU
 * and supplier description. Unlike the succeeded-results view model, it builds its whole query
 * itself instead of extending the inherited builder.
 */
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.Objects;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.Objects;
using de.BrileTia.Core.Logging;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.UI.Dialogs.ImportExport;
using de.BrileTia.Data.SQL.Controller;
using de.BrileTia.Core.Resource;
using System.Windows;
using de.BrileTia.PIM.Objects;
using System.Windows.Controls;
using de.BrileTia.PIM.Editor.Windows;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor
{
    class AnreicherungenAnzeigenViewModelFehler : ListViewModel<AnreicherungVariationsResult, long>
    {
        /// <summary>
        /// The argument is only stored here; a null value makes GetSelelectBuilder throw when it
        /// reads Anreicherung.ID.
        /// </summary>
        public AnreicherungenAnzeigenViewModelFehler(EditorAnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }

        public EditorAnreicherungResult Anreicherung { get; }

        /// <summary>
        /// This replaces the inherited query entirely. The first field entry selects the whole
        /// AnreicherungVariationsResultBase table, followed by three aliased joined columns.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            // The query starts from the result-to-variation relation, left-joins Artikel through
            // the variation, and then left-joins Lieferant through its relation to Artikel. Left
            // joins keep result rows that lack any of these matches. WHERE is set directly to the
            // single condition on AnreicherungID.
            return new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    TableName.FromMappableObject<AnreicherungVariationsResultBase>(),
                    Field.FromMappableObject<Artikel, AnreicherungVariationsResult>("Name", "Artikelname"),
                    Field.FromMappableObject<ArtikelVariation, AnreicherungVariationsResult>("SKU", "SKU"),
                    Field.FromMappableObject<Lieferant, AnreicherungVariationsResult>("Description", "LieferantName"),
                },
                From = new JoinBuilder()
                {
                    Left = new JoinBuilder()
                    {
                        Left = JoinBuilder.FromMappableRelation<AnreicherungVariationsResult, ArtikelVariationBase>(Join.Left),
                        Join = Join.Left,
                        Right = TableName.FromMappableObject<Artikel>(),
                        On = FieldComparer.FromMappableRelation<ArtikelVariationBase, Artikel>(),
                    },
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<Lieferant>(),
                    On = FieldComparer.FromMappableRelation<Lieferant, Artikel>(),
                },
                Where = FieldValueComparer.FromMappableObject<AnreicherungVariationsResult>("AnreicherungID", Operator.Equal, Anreicherung.ID),
            };
        }
    }
}
