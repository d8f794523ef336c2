/*
 * Edits which Lieferanten a given user is restricted to, stored as UserLieferantenEinschraenkung
 * link rows pairing a user ID with a Lieferant ID. Loading joins the link table to the Lieferant
 * table for this user. Adding picks an existing Lieferant through a dialog and inserts a link row.
 * Deleting removes only that link row, and modifying is not supported.
 */
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using System;
using System.Linq;
using de.BrileTia.Data;
using MySqlConnector;
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantenEinschraenkungListEditViewModel : ListEditViewModel<Lieferant, long>
    {
        public LieferantenEinschraenkungListEditViewModel(User user)
        {
            User = user;
        }
        public User User { get; }

        /// <summary>
        /// Removes only the link between this user and the Lieferant, leaving the Lieferant record
        /// itself untouched.
        /// </summary>
        protected override void DeleteItem(Lieferant selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            ctpair.ExecuteNonQuery(new UserLieferantenEinschraenkung
            {
                IDLieferant = selectedItem.ID,
                IDUser = User.ID,
            }.ToDeleteBuilder());
        }

        protected override Lieferant GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The IDs of the Lieferanten already listed are handed to the selection dialog, and a
            // cancelled dialog returns null.
            var select = new LieferantAuswahlDialog(Items.Select(e => e.ID));
            if (select.ShowDialog() != true)
                return null;
            return select.SelectedItem;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // The inner join keeps only Lieferanten that have a link row for this user.
            return new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<LieferantBase>(),
                From = JoinBuilder.FromMappableRelation<UserLieferantenEinschraenkung, LieferantBase>(Join.InnerJoin),
                Where = FieldValueComparer.FromMappableObject<UserLieferantenEinschraenkung>(
                    nameof(UserLieferantenEinschraenkung.IDUser), Operator.Equals, User.ID, true)
            }; ;
        }

        protected override void InsertItem(Lieferant newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // Creates only the link row, since the chosen Lieferant already exists.
            ctpair.ExecuteNonQuery(new UserLieferantenEinschraenkung
            {
                IDLieferant = newItem.ID,
                IDUser = User.ID
            }.ToInsertBuilder(true));
        }

        protected override bool ModifyItem(Lieferant copy)
        {
            // Link rows hold nothing editable, so a modify request always throws.
            throw new NotSupportedException();
        }
    }
}
