/*
 * Manages the series features (Merkmal) assigned to one supplier through Lieferantenserien link
 * rows. Loading joins Merkmal with Lieferantenserien for that supplier. Adding picks an existing
 * Merkmal in a dialog and inserts a link row, and deleting removes only the link row, not the
 * Merkmal. Items can only be added or removed; ModifyItem throws.
 */
using MahApps.Metro.Controls;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantSerienListEditViewModel : ListEditViewModel<Merkmal, object>
    {

        public LieferantSerienListEditViewModel(Lieferant lieferant)
        {
            Lieferant = lieferant;
        }

        public Lieferant Lieferant { get; }

        protected override void DeleteItem(Merkmal selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The row to delete is identified by the supplier ID and the Merkmal ID.
            var deleteCommand = LieferantenserienFromMerkmal(selectedItem).ToDeleteBuilder();
            ctpair.ExecuteNonQuery(deleteCommand);
        }

        protected override Merkmal GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The Merkmal type ID assigned to series comes from the current settings. The IDs of
            // the listed items go to the dialog along with the open transaction.
            var dialog = new MerkmalAuswahlDialog(App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.SERIEN).TypeID, Items.Select(i => i.ID), ctpair);
            if (!dialog.ShowDialog().GetValueOrDefault(false))
                return null;

            return dialog.SelectedItem;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder sb = new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<Merkmal>()
                },
                From = JoinBuilder.FromMappableRelation<Merkmal, Lieferantenserien>(),
                Where = FieldValueComparer.FromMappableObject<Lieferantenserien>(nameof(Lieferantenserien.LieferantID), Operator.Equal, Lieferant.ID),
                OrderBy = OrderBy.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32))
            };

            // Adds the Merkmal's name text to the query, based on its StringSetID and NameString
            // properties.
            sb.AddPimStringSelect<Merkmal>(nameof(Merkmal.StringSetID), nameof(Merkmal.NameString));
            return sb;
        }

        protected override void InsertItem(Merkmal newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var insertCommand = LieferantenserienFromMerkmal(newItem).ToInsertBuilder(useCurrentState: true);
            ctpair.ExecuteNonQuery(insertCommand);
        }

        protected override bool ModifyItem(Merkmal copy)
        {
            // Throws whenever it is called, so series assignments can only be added or removed,
            // never edited in place.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Insert and delete both build their link row here, so both use the same supplier/Merkmal
        /// pair.
        /// </summary>
        private Lieferantenserien LieferantenserienFromMerkmal(Merkmal m)
        {
            return new Lieferantenserien
            {
                LieferantID = Lieferant.ID,
                MerkmalID = m.ID
            };
        }
    }
}
