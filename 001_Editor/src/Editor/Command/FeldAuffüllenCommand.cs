using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Command zum Auffüllen eines Feldes für mehrere Datensätze
    /// </summary>
    /// <typeparam name="T">IDObject deren Instanzen aufgefüllt werden sollen</typeparam>
    internal class FeldAuffüllenCommand<T> : FeldAuffüllenCommandBase<T, string> where T : IDObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeldAuffüllenCommand{T}"/> class.
        /// </summary>
        /// <param name="getSelectedItem">A function returning the selected item</param>
        /// <param name="getItemsList">A function returning the collection of items for which the command is being executed</param>
        /// <param name="setIsRunning">Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird</param>
        public FeldAuffüllenCommand(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning) : base(getSelectedItem, getItemsList, setIsRunning)
        {
        }

        /// <inheritdoc/>
        public override void Execute(string parameter)
        {
            // Filtered to the marked rows when the items are selectable. An empty result means
            // nothing should change, so the method stops.
            IEnumerable<T> itemsList = GetItemsList();

            if (itemsList.IsEmpty() || SelectedItem == null)
            {
                return;
            }

            // The user is asked only after the emptiness and selection checks, so there is no
            // prompt when nothing would be changed.
            if (MetroMessageBox.Show(AppEx.AppFindString("warningnFillSelection"), AppEx.AppFindString("fill"),
                MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // The database work runs off the UI thread. IsRunning is switched inside the task, so
            // CanExecute stays false until the update has finished.
            Task.Run(() =>
            {
                IsRunning = true;
                string fieldName = MappableObject.GetFieldByPropertyName<T>(parameter);
                // The fill value is read once from the selected item, so every row receives the
                // same value.
                object newValue = GetFillValue(fieldName);

                List<long> itemsListIDs = GetItemIDs(itemsList);

                try
                {
                    // Because all rows get the same value, a single UPDATE with an ID IN (...)
                    // clause covers every ID in the list.
                    ConnectionHandler.SqlExecuteNonQuery(new UpdateBuilder
                    {
                        SetList = new KeyValuePair(fieldName, newValue),
                        TableName = TableName.FromMappableObject<T>(),
                        Where = InBuilder<long>.CreateFromMappableObject<T>("ID", itemsListIDs)
                    });
                    // In-memory objects are mapped only after the UPDATE returned without an
                    // exception, so a failed update leaves them as they were.
                    SetValueInItemsList(itemsList, fieldName, newValue);
                }
                catch (Exception ex)
                {
                    // The task runs on a worker thread, so the message box has to be dispatched to
                    // the UI thread.
                    Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error")));
                }

                IsRunning = false;
            });
        }

        /// <summary>
        /// Liefert der den Wert der im SelectedItem für das angegebene Feld (Datenbankname, nicht Klassenproperty!) steht. Eingeschränkte
        /// Funktionalität: Funktioniert im Moment nur für Properties vom Datentyp string.
        /// </summary>
        /// <param name="fieldName">Datenbankfeldname</param>
        /// <returns>Wert im angegebenen Feld</returns>
        /// <exception cref="InvalidOperationException">Wenn der FIeldName nicht gefunden werden konnte</exception>
        public object GetFillValue(string fieldName)
        {
            // The lookup matches on the database field name, not the property name. The first
            // matching key is returned.
            foreach (var item in SelectedItem.GetValues(true))
            {
                if (item.Key == fieldName)
                {
                    return item.Value;
                }
            }

            throw new InvalidOperationException("Field not found!");
        }

        /// <summary>
        /// Gibt die Item-IDs der übergebenen Collection an Items zurück
        /// </summary>
        /// <param name="itemsList">IEnumerable&lt;T&gt; mit Items, deren IDs in eine List&lt;long&gt; extrahiert werden soll</param>
        /// <returns>List&lt;long&gt; mit den IDs</returns>
        public List<long> GetItemIDs(IEnumerable<T> itemsList)
        {
            List<long> itemsListIDs = new List<long>();

            foreach (T item in itemsList)
            {
                itemsListIDs.Add(item.ID);
            }

            return itemsListIDs;
        }

        /// <summary>
        /// Setzt den Wert aller übergebenen Items im übergebenen Datenbankfeld auf den übergebenen Wert. Nur funktionsfähig wenn die Items
        /// in der Datenbank identisch sind, das heißt insbesondere nur für Artikel funktionierend.
        /// </summary>
        /// <param name="itemsList">IEnumerable&lt;T&gt; of Items</param>
        /// <param name="fieldName">Datenbankfeldname</param>
        /// <param name="value">Wert</param>
        private void SetValueInItemsList(IEnumerable<T> itemsList, string fieldName, object value)
        {
            Dictionary<string, object> newValues = new Dictionary<string, object>() { { fieldName, value } };

            foreach (var item in itemsList)
            {
                // The selected item is skipped because the value was read from it and it already
                // holds that value.
                if (item != SelectedItem)
                {
                    item.Map(newValues);
                }
            }
        }
    }
}
