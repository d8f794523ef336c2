/*
 * Base view model for screens that create or edit one mapped item at a time. The create, select,
 * save and delete commands all go through the Item property, and IsNewItem records whether Item
 * exists in the database yet. That flag decides whether save inserts or updates and whether delete
 * touches the database. Subclasses must supply InsertNewItem and SelectItem and may change how
 * items are made, updated or deleted. Errors from create, save and delete are shown in a message
 * box instead of being thrown.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;
using System;
using System.Windows;
using System.Windows.Input;
using static de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    abstract class ErstellenBearbeitenViewModel<T> : NotifyBase where T : MappableNotifyBase
    {
        #region Private Fields

        private RelayICommand _CreateNewCommand;
        private RelayICommand _DeleteItemCommand;
        private bool _IsNewItem;

        private T _Item;

        private RelayICommand _SaveCommand;

        private RelayICommand _SelectItemCommand;

        #endregion Private Fields

        #region Public Properties

        public ICommand CreateNewCommand
        {
            get
            {
                if (_CreateNewCommand is null)
                {
                    // Each command is created on first read and reused afterwards.
                    _CreateNewCommand = new RelayICommand((p) =>
                    {
                        try
                        {
                            var newItem = GetNewItem();
                            // A null from GetNewItem leaves the current item and flag unchanged,
                            // so an override can cancel creation.
                            if (newItem is not null)
                            {
                                Item = newItem;
                                IsNewItem = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    );
                }
                return _CreateNewCommand;
            }
        }

        public ICommand DeleteItemCommand
        {
            get
            {
                if (_DeleteItemCommand is null)
                {
                    _DeleteItemCommand = new RelayICommand(
                        (p) =>
                        {
                            try
                            {
                                // An unsaved new item is only discarded; nothing is sent to the
                                // database.
                                if (IsNewItem)
                                {
                                    IsNewItem = false;
                                }
                                else
                                {
                                    DeleteItem(Item);
                                }
                                // If DeleteItem throws, this is skipped and the item stays
                                // selected.
                                Item = default;
                            }
                            catch (Exception ex)
                            {
                                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        });
                }
                return _DeleteItemCommand;
            }
        }

        public bool IsNewItem
        {
            get
            {
                return _IsNewItem;
            }
            set
            {
                _IsNewItem = value;
                RaisePropertyChanged(nameof(IsNewItem));
            }
        }

        public T Item
        {
            get
            {
                return _Item;
            }
            set
            {
                _Item = value;
                RaisePropertyChanged(nameof(Item));
                // OnItemChanged runs after the notification on every set, including null and the
                // same item.
                OnItemChanged(value);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                if (_SaveCommand is null)
                {
                    _SaveCommand = new RelayICommand((p) =>
                    {
                        // Save can run only while an item is loaded.
                        return Item is not null;
                    }, (p) =>
                    {
                        try
                        {
                            // The uniqueness check runs before any write and gets 0 for a new item
                            // and 1 otherwise. If it throws, nothing is written and the error is
                            // shown.
                            UniqueHelper.CheckIsUnique(Item, IsNewItem ? 0 : 1, null, UniqueFields);

                            if (IsNewItem)
                            {
                                InsertNewItem(Item);
                                // The flag is cleared only after a successful insert, so a failed
                                // insert is retried as an insert.
                                IsNewItem = false;
                            }
                            else
                            {
                                UpdateItem(Item);
                            }
                        }
                        catch (Exception ex)
                        {
                            MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    });
                }
                return _SaveCommand;
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                if (_SelectItemCommand is null)
                {
                    _SelectItemCommand = new RelayICommand((p) =>
                    {
                        // There is no error handling here; whatever SelectItem returns, null
                        // included, becomes the item, and it counts as stored.
                        Item = SelectItem();
                        IsNewItem = false;
                    });
                }
                return _SelectItemCommand;
            }
        }

        #endregion Public Properties
        #region Protected Properties

        /// <summary>
        /// No unique fields by default.
        /// </summary>
        protected virtual string[] UniqueFields => null;

        #endregion Protected Properties
        #region Protected Methods

        protected virtual void DeleteItem(T item)
        {
            SqlExecuteNonQuery(item.ToDeleteBuilder());
        }

        protected virtual T GetNewItem()
        {
            // Needs a public parameterless constructor; otherwise this throws and CreateNewCommand
            // shows the error.
            return (T)Activator.CreateInstance(typeof(T));
        }

        protected abstract void InsertNewItem(T item);

        protected virtual void OnItemChanged(T value)
        {
        }

        protected abstract T SelectItem();

        protected virtual void UpdateItem(T item)
        {
            SqlExecuteNonQuery(item.ToUpdateBuilder());
        }

        #endregion Protected Methods
    }
}
