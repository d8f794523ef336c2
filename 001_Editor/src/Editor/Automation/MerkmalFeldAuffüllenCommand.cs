/*
 * Overwrites one Merkmal type across a list of items with the value that the currently selected
 * item holds for that type. Execute takes a nullable Merkmal type and resolves the type ID
 * assigned to it in the current settings. It then asks the user to confirm and runs the database
 * work on a background task inside one transaction. The base class supplies the selected item, the
 * item list and the running flag through delegates. The extra clearItemsAction is called once that
 * work has finished without an exception.
 */
using de.BrileTia.Core.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.Core;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor
{
    class MerkmalFeldAuffüllenCommand<T, M>
        : FeldAuffüllenCommandBase<T, Infoman.DBA.MERKMALTYPE?>
        where M : HasMerkmalBase, new()
        where T : IDObject
    {
        #region Fields

        /// <summary>
        /// Supplied by the owner and invoked from the background task only after the transaction
        /// has finished without an exception.
        /// </summary>
        private readonly Action clearItemsAction;

        #endregion

        #region Constructors

        public MerkmalFeldAuffüllenCommand(
            Func<T> getSelectedItem,
            Func<IEnumerable<T>> getItemsList,
            Action clearItemsAction,
            Action<bool> setIsRunning
            ) : base(getSelectedItem, getItemsList, setIsRunning)
        {
            this.clearItemsAction = clearItemsAction;
        }

        #endregion

        public override void Execute(Infoman.DBA.MERKMALTYPE? parameter)
        {
            // A null Merkmal type means nothing was chosen, so the command does nothing.
            if (!parameter.HasValue)
                return;

            var id = App.CurrentSettings.GetMerkmalZuweisung(parameter.Value);
            var items = GetItemsList();

            // Stops silently when there is nothing to fill, no source item, no assignment for this
            // type, or an assignment without a type ID, because every query below filters on
            // id.TypeID.
            if (items.IsEmpty() || SelectedItem == null || id == null || id.TypeID.HasValue == false)
                return;

            if (MetroMessageBox.Show(AppEx.AppFindString("warningnFillSelection"), AppEx.AppFindString("fill"), MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            Task.Run(() =>
            {
                IsRunning = true;

                try
                {
                    // All queries go through the one transaction pair ctpair: the selected item's
                    // Merkmal of this type is read once and then reused as the value for every
                    // item.
                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair =>
                    {
                        // Eigenschaft laden
                        var info = ctpair.ExecuteMapSingle<Merkmal>(
                            new SelectBuilder
                            {
                                Fields = TableName.FromMappableObject<Merkmal>(),
                                From = JoinBuilder.FromMappableRelation<Merkmal, M>(),
                                Where = new AndWhere
                                {
                                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, id.TypeID),
                                    FieldValueComparer.FromMappableObject<M>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, SelectedItem.ID)
                                }
                            });

                        // Artikel in der Auswahl durchgehen
                        foreach (var item in items)
                        {
                            // vorhandene
                            var variationsMerkmale = ctpair.ExecuteMapAll<M>(new SelectBuilder
                            {
                                Fields = TableName.FromMappableObject<M>(),
                                From = JoinBuilder.FromMappableRelation<Merkmal, M>(),
                                Where = new AndWhere
                                {
                                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, id.TypeID),
                                    FieldValueComparer.FromMappableObject<M>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, item.ID)
                                }
                            });

                            // Each link of this item to a Merkmal of the same type is deleted
                            // before the new link is inserted, so an item holding, for example,
                            // two values of that type ends up with only the selected item's value.
                            foreach (var vm in variationsMerkmale)
                            {
                                ctpair.ExecuteNonQuery(vm.ToDeleteBuilder());
                            }

                            // neue hinzufügen
                            var merkmal = new M
                            {
                                ForeignKey = item.ID,
                                MerkmalID = info.ID,
                            };

                            ctpair.ExecuteNonQuery(merkmal.ToInsertBuilder());
                        }
                    });

                    clearItemsAction.Invoke();
                }
                catch (Exception ex)
                {
                    // Task.Run executes on a thread-pool thread, so the error box is shown through
                    // the WPF dispatcher on the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"))
                    );
                }

                // Reached after success and after a handled exception alike, so the running flag
                // is reset in both cases.
                IsRunning = false;
            });
        }
    }
}
