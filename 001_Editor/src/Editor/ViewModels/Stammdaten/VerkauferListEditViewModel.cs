/*
 * Maintains the seller list on top of ListEditViewModel. Rows are ordered by designation and, when
 * a search text is set, narrowed to designations that contain it; adding and modifying each ask
 * for a single designation.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Stammdaten.ViewModel
{
    /// <summary>Die Verkäufer, nach Bezeichnung; Anlegen und Ändern fragen die Bezeichnung ab.</summary>
    class VerkauferListEditViewModel : ListEditViewModel<Verkaufer, long>
    {
        protected override SelectBuilder GetSelelectBuilder()
        {
            var sb = base.GetSelelectBuilder();
            sb.OrderBy = OrderBy.FromMappableObject<Verkaufer>(nameof(Verkaufer.Bezeichnung));
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // This replaces the query's condition rather than combining with it; for example,
                // the search "Nord" matches "Nord" anywhere in the designation.
                sb.Where = Like.FromMappableObject<Verkaufer>(nameof(Verkaufer.Bezeichnung), "%" + SearchText + "%");
            }
            return sb;
        }

        protected override Verkaufer GetNewAddItem(de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            var name = TextEingabeDialog.Show(AppEx.AppFindString("designation"));
            // A blank designation cancels adding by returning null.
            return string.IsNullOrWhiteSpace(name) ? null : new Verkaufer { Bezeichnung = name };
        }

        protected override bool ModifyItem(Verkaufer copy)
        {
            var name = TextEingabeDialog.Show(AppEx.AppFindString("designation"), lastValue: copy.Bezeichnung);
            // Blank or unchanged input returns false, so nothing is saved.
            if (string.IsNullOrWhiteSpace(name) || name == copy.Bezeichnung)
            {
                return false;
            }
            copy.Bezeichnung = name;
            return true;
        }
    }
}
