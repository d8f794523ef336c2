/*
 * Uppercases one text property across every item of a list after the user confirms, changing each
 * item in memory and in its MySQL table row. Execute reads the list, asks a yes/no question, then
 * works on a background task. There it turns the property name passed as parameter into the field
 * name and processes items in parallel. For each item, GetFillValue reads the current value, the
 * uppercased text is mapped back into the object, and an UPDATE is built and run for the item's
 * ID. IsRunning is true while the task works, and CanExecute returns false during that time.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using LSDOTNETCOREDATA;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    internal class FeldToUpperCommand<T> : FeldAuffüllenCommandBase<T, string> where T : IDObject
    {
        public FeldToUpperCommand(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning)
            : base(getSelectedItem, getItemsList, setIsRunning)
        {
        }

        public override bool CanExecute(string parameter)
        {
            return !IsRunning;
        }

        public override void Execute(string parameter)
        {
            var itemsList = GetItemsList();
            // Nothing happens for an empty list or when no item is selected, so the user is not
            // asked.
            if (itemsList.IsEmpty() || SelectedItem == null)
                return;

            if (MetroMessageBox.Show(UI.AppEx.AppFindString("warningnFillSelection"), UI.AppEx.AppFindString("fill"), Metro.Dialogs.MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            var task = Task.Run(() =>
            {
                IsRunning = true;
                // The parameter is a property name. The field name resolved from it is the key
                // used both in the GetValues dictionary and in the Map call.
                var fieldName = MappableObject.GetFieldByPropertyName<T>(parameter, false);

                try
                {
                    Parallel.ForEach(itemsList, item =>
                    {
                        var value = GetFillValue(fieldName, item);
                        // Items whose field is null are skipped, and no database statement is sent
                        // for them.
                        if (value == null)
                            return;
                        var text = value.ToString().ToUpper();
                        // The object is updated before the database, so if the statement below
                        // throws, this item already shows the uppercased text.
                        item.Map(new Dictionary<string, object>() { { fieldName, text } });
                        // The UPDATE sets only this property's column, and the WHERE on ID limits
                        // it to the one row.
                        var command = new UpdateBuilder()
                        {
                            SetList = KeyValuePair.FromMappableObject<T>(parameter, text, true),
                            TableName = TableName.FromMappableObject<T>(),
                            Where = FieldValueComparer.FromMappableObject<T>("ID", Operator.Equals, item.ID, true),
                        };

                        var changedInfo = item as IChangedInfo;
                        if (changedInfo != null)
                        {
                            changedInfo.SetChangedInfo(App.User);
                            // The original set list is wrapped together with the two change
                            // columns, so one statement writes the text and the change stamp.
                            command.SetList = new KeyValuePairCollection()
                            {
                                command.SetList,
                                KeyValuePair.FromMappableObject<T>("ChangedAt", changedInfo.ChangedAt, true),
                                KeyValuePair.FromMappableObject<T>("ChangedBy", changedInfo.ChangedBy, true),
                            };
                        }

                        ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteNonQuery(command);
                    });
                }
                catch (Exception ex)
                {
                    // Parallel.ForEach reports failures as an AggregateException. The message box
                    // is shown through the dispatcher because it needs the UI thread, and items
                    // written before the failure stay changed.
                    Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), UI.AppEx.AppFindString("error")));
                }

                // This runs after success and after a caught error alike, so the command becomes
                // available again.
                IsRunning = false;
            });
        }

        /// <summary>
        /// Searches linearly through the item's GetValues(true) result, which must be a
        /// Dictionary&lt;string, object&gt; for the cast. An unknown field throws, and inside
        /// Execute that ends in the catch.
        /// </summary>
        public object GetFillValue(string fieldName, T t)
        {
            foreach (var kvp in (Dictionary<string, object>)t.GetValues(true))
            {
                if (kvp.Key == fieldName)
                    return kvp.Value;
            }

            throw new InvalidOperationException("Field not found!");
        }

        /// <summary>
        /// Collects the ID of each item in enumeration order; an empty list gives an empty result.
        /// </summary>
        public List<long> GetItemIDs(IEnumerable<T> itemsList)
        {
            var result = new List<long>();
            foreach (var item in itemsList)
                result.Add(item.ID);
            return result;
        }
    }
}
