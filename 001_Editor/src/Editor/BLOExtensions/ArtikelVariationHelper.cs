/*
 * Loads all rows of T's table whose supplier color equals the given variation's supplier color,
 * then narrows them by the color and size characteristic types configured in the settings. The
 * color filter is built first and set as the Where clause. Each characteristic filter is added to
 * the same SelectBuilder only when the settings map a type ID for it. The finished builder is run
 * once through the passed transaction executor and mapped into a list of T.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.Infoman.Helper;
using MySqlConnector;
using System.Collections.Generic;

namespace de.BrileTia.PIM.Editor
{
    static class ArtikelVariationHelper
    {
        public static List<T> GetRelatedSeriesItems<T>(this EditorArtikelVariation var, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair) where T : ArtikelVariationBase, new()
        {
            IWhereBuilder where;
            // A blank or whitespace-only supplier color matches rows whose column is NULL, not
            // rows holding an empty string.
            if (string.IsNullOrWhiteSpace(var.Lieferantfarbe))
            {
                where = IsNull.FromMappableObject<ArtikelVariation>("Lieferantfarbe");
            }
            else
            {
                where = FieldValueComparer.FromMappableObject<ArtikelVariation>("Lieferantfarbe", Operator.EqualTo, var.Lieferantfarbe);
            }

            // The condition uses ArtikelVariation's field mapping, while the table and fields come
            // from T.
            var select = new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<T>(),
                From = TableName.FromMappableObject<T>(),
                Where = where,
            };

            MerkmalZuweisung mz = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.Farbe);
            // With no type ID for color, the query is not constrained on color characteristics.
            if (mz.TypeID.HasValue)
            {
                MerkmalFilterHelper.AddHasMerkmalTypeFilter<VariationsMerkmal, ArtikelVariation>(select, mz, var.Farbe is null);
            }

            mz = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.Groesse);
            if (mz.TypeID.HasValue)
            {
                MerkmalFilterHelper.AddHasMerkmalTypeFilter<VariationsMerkmal, ArtikelVariation>(select, mz, var.Groesse is null);
            }

            return ctpair.ExecuteMapAll<List<T>, T>(select);

        }
    }
}
