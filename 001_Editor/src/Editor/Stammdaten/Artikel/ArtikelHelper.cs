using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor
{
    static class ArtikelHelper
    {
        /// <summary>
        /// Die Grundabfrage der Artikelliste: alle Felder der Artikel, mit ihrem Lieferanten verknüpft (für Filter auf den Lieferanten).
        /// </summary>
        public static SelectBuilder GetBaseSelectCommand()
        {
            return new SelectBuilder
            {
                Fields = TableName.FromMappableObject<Artikel>(),
                From = new JoinBuilder
                {
                    Left = TableName.FromMappableObject<Artikel>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<Lieferant>(),
                    On = FieldComparer.FromMappableObject<Lieferant, Artikel>(nameof(Lieferant.ID), Operator.Equal, nameof(Artikel.LieferantID))
                },
                OrderBy = OrderBy.FromMappableObject<Artikel>(nameof(Artikel.Name), SortDirection.Ascending)
            };
        }
    }
}
