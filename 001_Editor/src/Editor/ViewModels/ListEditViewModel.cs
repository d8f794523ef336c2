/*
 * Adds add, change and delete commands to a generic list view model; each one writes through MySQL
 * and then updates the Items collection to match. Every command runs in ConnectionTransactionPair
 * when one is set, and the caller then owns commit and rollback. Otherwise it opens its own
 * transaction through ConnectionHandler.SqlUseTransaction. Subclasses shape the work through
 * GetNewAddItem, ModifyItem, InsertItem, UpdateItem and DeleteItem, and get the PostAdd,
 * PostUpdate and PostDelete hooks afterwards. Errors are shown in a message box instead of leaving
 * the command.
 */
using System;
using System.Windows;
using System.Windows.Input;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor
{
    public abstract class ListEditViewModel<T, TValue> : ListViewModel<T, TValue>, ISearchableItemsEditList
        where T : IMappableNotifyPropertyChanged, new()
    {

        #region commands

        private RelayICommand _AddCommand;
        public ICommand AddCommand
        {
            get
            {
                if (_AddCommand == null)
                {
                    _AddCommand = new RelayICommand((p) =>
                    {
                        try
                        {
                            T newItem = default;

                            // Runs the whole insert in whichever transaction it is given. It
                            // commits or rolls back only when ConnectionTransactionPair is null,
                            // meaning it opened that transaction itself.
                            void go(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
                            {
                                try
                                {
                                    newItem = GetNewAddItem(ctpair);
                                    IsLoading = true;
                                    try
                                    {
                                        UniqueHelper.CheckIsUnique(newItem, ProcessMode.Insert, ctpair, UniqueFields);

                                        // A null from GetNewAddItem abandons the add: the
                                        // transaction it opened is rolled back and Items is left
                                        // alone. PostAdd is still called below, with null.
                                        if (newItem == null)
                                        {
                                            if (ConnectionTransactionPair == null)
                                                ctpair.Rollback();
                                            return;
                                        }

                                        if (newItem is IAddedInfo addedInfo)
                                            addedInfo.SetAddedInfo(App.User);

                                        RatableIDAddedChangedObjectHelper.TryClearRating(newItem);

                                        InsertItem(newItem, ctpair);
                                        // An external transaction is left open here so that its
                                        // owner can commit it together with its other work.
                                        if (ConnectionTransactionPair == null)
                                            ctpair.Commit();
                                    }
                                    finally { IsLoading = false; }
                                }
                                catch (Exception)
                                {
                                    // Rolls back only its own transaction and then rethrows. The
                                    // outer catch then reports the error, and the Items.Add below
                                    // is skipped.
                                    if (ConnectionTransactionPair == null)
                                        ctpair.Rollback();
                                    throw;
                                }
                            }

                            if (ConnectionTransactionPair != null)
                                go(ConnectionTransactionPair);
                            else
                                ConnectionHandler.SqlUseTransaction(go, IsolationLevel.Unspecified, false);

                            // Items changes only after the database work has finished without an
                            // exception, so a failed insert leaves the list as it was.
                            if(newItem != null)
                                Items.Add(newItem);
                            
                            PostAdd(newItem);
                        }
                        catch (Exception ex)
                        {
                            // An exception with exactly this message is dropped without showing
                            // any dialog; every other message is displayed.
                            if (ex.Message != "Transaction has already been rolled back or is not pending")    
                                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    });
                }
                return _AddCommand;
            }
        }


        private RelayICommand<T> _ChangeCommand;
        public ICommand ChangeCommand
        {
            get
            {
                if (_ChangeCommand == null)
                {
                    // The command can run when a parameter is passed or an item is selected. An
                    // explicit parameter wins over SelectedItem.
                    _ChangeCommand = new RelayICommand<T>((p) => { return p != null || SelectedItem != null; }, go);
                }
                return _ChangeCommand;
            }
        }

        /// <summary>
        /// Lets the subclass edit the clone, usually in a dialog. Returning true saves the changes;
        /// returning false discards them and calls PostUpdate with false.
        /// </summary>
        protected abstract bool ModifyItem(T copy);

        /// <summary>
        /// Null by default. Subclasses list the field names that CheckIsUnique should test on
        /// insert and update.
        /// </summary>
        protected virtual string[] UniqueFields => null;

        private void go(T p)
        {
            T old;
            if (p != null)
                old = p;
            else if (SelectedItem != null)
                old = SelectedItem;
            else
                return;

            // The edit happens on a clone, so the original keeps its old values if the user
            // cancels or the database update throws. The copy's values reach old only after
            // UpdateItem succeeds.
            T copy = old.CloneProperties();

            if (ModifyItem(copy))
            {
                // Checks with ProcessMode.Update and a null transaction, so the check does not
                // take part in any open transaction.
                UniqueHelper.CheckIsUnique(copy, ProcessMode.Update, null, UniqueFields);
                if (copy is IChangedInfo changedInfo)
                    changedInfo.SetChangedInfo(App.User);

                RatableIDAddedChangedObjectHelper.TryClearRating(copy);

                try
                {
                    IsLoading = true;
                    try
                    {

                        if (ConnectionTransactionPair != null)
                            UpdateItem(old, copy, ConnectionTransactionPair);
                        else
                            ConnectionHandler.SqlUseTransaction(ct => UpdateItem(old, copy, ct), IsolationLevel.Unspecified, true);

                        // Reached only after the update succeeded. It moves the saved values from
                        // copy into the instance that Items holds.
                        UpdateOldItemAfterUpdate(old, copy);

                        // PostUpdate gets the instance from the list, not the copy, along with
                        // true for a saved edit.
                        PostUpdate(old, true);
                    }
                    finally { IsLoading = false; }
                }
                catch (Exception ex)
                {
                    MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
                PostUpdate(old, false);
        }

        private RelayICommand<T> _DeleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                if (_DeleteCommand == null)
                {
                    _DeleteCommand = new RelayICommand<T>((p) => { return p != null || SelectedItem != null; }, (p) =>
                    {
                        T selectedItem;
                        if (p != null)
                            selectedItem = p;
                        else if (SelectedItem != null)
                            selectedItem = SelectedItem;
                        else
                            return;

                        var delItems = new List<T>();

                        // When the clicked item is checked, every checked item in Items is deleted
                        // after one confirmation. Every element of Items must then implement
                        // ISelectableIDObject, or the cast below throws.
                        if (selectedItem is ISelectableIDObject sel && sel.IsSelected)
                        {
                            if (MetroMessageBox.Show(AppEx.AppFindString("deleteQuestionMultiple"), AppEx.AppFindString("delete"), MetroMessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                                return;

                            foreach (var item in Items)
                                if (((ISelectableIDObject)item).IsSelected)
                                    delItems.Add(item);
                        }
                        else
                        {
                            // A single delete asks for confirmation and uses only the item that
                            // was chosen.
                            if (MetroMessageBox.Show(AppEx.AppFindString("deleteQuestion"), AppEx.AppFindString("delete"), MetroMessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                delItems.Add(selectedItem);
                            else
                                return;
                        }

                        try
                        {
                            // Without an external transaction, each item gets its own transaction.
                            // If item three fails, items one and two stay deleted and removed, and
                            // PostDelete is not called.
                            foreach (var element in delItems)
                            {
                                if (ConnectionTransactionPair != null)
                                    DeleteItem(element, ConnectionTransactionPair);
                                else
                                    ConnectionHandler.SqlUseTransaction(ctpair => DeleteItem(element, ctpair), IsolationLevel.Unspecified, true);
                                Items.Remove(element);
                            }

                            // Clears the selection because the selected row may be among those
                            // removed.
                            SelectedValue = default;

                            PostDelete(delItems);
                        }
                        catch (Exception ex)
                        {
                            MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    });
                }
                return _DeleteCommand;
            }
        }

        /// <summary>
        /// By default deletes one row with the builder that the item itself produces. Override this
        /// for cascades or soft deletes.
        /// </summary>
        protected virtual void DeleteItem(T selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var cmd = selectedItem.ToDeleteBuilder();
            ((ICommandExecutor)ctpair).ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Returning null here cancels the add. An override may also use ctpair to read or prepare
        /// data before the item is inserted.
        /// </summary>
        protected virtual T GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            return new T();
        }

        protected virtual void InsertItem(T newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var idObj = newItem as IIDObject;
            // The flag is true only for items that do not implement IIDObject.
            var cmd = newItem.ToInsertBuilder(idObj == null);

            // For IIDObject items, the value returned by ExecuteNonQuery is stored as the new
            // row's ID.
            long id = ((ICommandExecutor)ctpair).ExecuteNonQuery(cmd);

            if (idObj != null)
            {
                idObj.ID = id;

                // When the list's value type is long, selecting by the new ID makes the new row
                // the current one. Going through object is needed to convert the long to the
                // generic TValue.
                if (typeof(TValue) == typeof(long))
                    SelectedValue = (TValue)(object)id; 
            }
        }

        /// <summary>
        /// Runs after a successful insert and also after a cancelled add, when newItem is null.
        /// </summary>
        protected virtual void PostAdd(T newItem)
        {
        }

        /// <summary>
        /// Gets every item that was deleted and removed from Items in this run.
        /// </summary>
        protected virtual void PostDelete(IEnumerable<T> removedItems)
        {
        }

        /// <summary>
        /// editSuccessfull is false when ModifyItem declined the edit. It is not called when the
        /// update threw.
        /// </summary>
        protected virtual void PostUpdate(T item, bool editSuccessfull)
        {

        }

        /// <summary>
        /// By default writes the edited copy with its own update builder; the original is passed
        /// along for overrides that need the previous values.
        /// </summary>
        protected virtual void UpdateItem(T original, T copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var cmd = copy.ToUpdateBuilder();
            ((ICommandExecutor)ctpair).ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// By default copies the edited properties into the original object, so the instance in
        /// Items shows the saved state.
        /// </summary>
        protected virtual void UpdateOldItemAfterUpdate(T old, T copy)
        {
            old.UpdateProperties(copy);
        }
        #endregion
    }
}
