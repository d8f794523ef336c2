using de.BrileTia.Core.UI;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using MahApps.Metro.IconPacks;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Command zum Auffüllen eines Feldes für mehrere Datensätze, ersetzt Text.
    /// </summary>
    /// <typeparam name="T">IDObject, deren Instanzen aufgefüllt werden sollen</typeparam>
    internal abstract class FeldAuffüllenReplaceBase<T> : FeldAuffüllenCommandBase<T, string> where T : MappableObject
    {
        /// <summary>
        /// Ersetzung in DB durchführen
        /// </summary>
        /// <param name="fieldName">Feldname</param>
        /// <param name="newValue">Neuer Wert</param>
        /// <param name="item">Item zu ändern</param>
        /// <param name="ctpair">CommandTransactionPair</param>
        protected abstract void ReplaceInDB(string fieldName, string newValue, T item, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair);

        /// <summary>
        /// Initializes a new instance of the <see cref="FeldAuffüllenReplaceBase{T}"/> class.
        /// </summary>
        /// <param name="getSelectedItem">Function delegate to get selected item</param>
        /// <param name="getItemsList">A function returning the collection of items for which the command is being executed</param>
        /// <param name="setIsRunning">Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird</param>
        public FeldAuffüllenReplaceBase(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning) : base(getSelectedItem, getItemsList, setIsRunning)
        {
        }


        /// <inheritdoc/>
        public override bool CanExecute(string parameter)
        {
            // A blank parameter gives no property name to resolve, so the command stays disabled.
            // It is also disabled while a run is in progress.
            return !IsRunning && !string.IsNullOrWhiteSpace(parameter);
        }

        /// <inheritdoc/>
        public override void Execute(string parameter)
        {
            // The items are copied once, so the background loop works on a fixed list no matter
            // what GetItemsList returns later.
            List<T> itemsList = new List<T>(GetItemsList());

            if (itemsList.IsEmpty())
            {
                return;
            }

            // Cancelling the value dialog or the extra settings ends the command before any
            // database access.
            if (!GetValues(out string replace, out string replaceWith, out string insertFront, out string insertBack, out string insert, out int insertAt))
            {
                return;
            }

            if (!GetAdditionalSettings())
            {
                return;
            }

            // The parameter is a property name. fieldName is the matching database column, and it
            // is used both to read the current value and to map the new one.
            string fieldName = MappableObject.GetFieldByPropertyName<T>(parameter);

            ProgressDialog progress = new ProgressDialog()
            {
                CanCancel = true,
                IsIndeterminate = true,
                Max = itemsList.Count,
                Title = AppEx.AppFindString("supplierColor")
            };

            // The work runs off the UI thread. ShowDialog below blocks the caller until this task
            // closes the dialog through the dispatcher.
            Task.Run(() =>
            {
                IsRunning = true;
                // Waits until the dialog is open so that the message and progress updates below
                // reach a shown window.
                progress.WaitForOpenWindow();

                try
                {
                    List<KeyValuePair<T, string>> newNames = new List<KeyValuePair<T, string>>();

                    progress.Message = AppEx.AppFindString("changingColorsDotDotDot");
                    progress.IsIndeterminate = false;

                    ConnectionHandler.SqlUseTransaction(ctpair =>
                    {
                        foreach (T item in itemsList)
                        {
                            // Progress counts before the cancel check. A cancel leaves the
                            // transaction lambda early, but items already handled have had
                            // ReplaceInDB called and stay in newNames.
                            progress.Increment();

                            if (progress.IsCanceled)
                            {
                                return;
                            }

                            string oldValue = GetValue(fieldName, item);
                            string propValue = oldValue;

                            // The steps run in this order: replace, insert at a position, prefix,
                            // suffix. Example: "Rot" with "o"→"e" gives "Ret". Inserting "X" at 1
                            // gives "RXet", front "A" gives "ARXet", and back "B" gives "ARXetB".
                            if (!string.IsNullOrEmpty(replace))
                            {
                                propValue = propValue.Replace(replace, replaceWith);
                            }

                            if (!string.IsNullOrEmpty(insert))
                            {
                                int localInsertAt = insertAt;

                                // The position counts in the already replaced text, and positions
                                // past its end append instead. Example: "Ret" with insertAt 10
                                // inserts at 3.
                                if (localInsertAt > propValue.Length)
                                {
                                    localInsertAt = propValue.Length;
                                }

                                propValue = propValue.Insert(localInsertAt, insert);
                            }

                            if (!string.IsNullOrEmpty(insertFront))
                            {
                                propValue = insertFront + propValue;
                            }

                            if (!string.IsNullOrEmpty(insertBack))
                            {
                                propValue += insertBack;
                            }

                            // Unchanged values cause neither a database update nor a remap.
                            if (propValue != oldValue)
                            {
                                ReplaceInDB(fieldName, propValue, item, ctpair);

                                newNames.Add(new KeyValuePair<T, string>(item, propValue));
                            }
                        }
                    },
                    IsolationLevel.Unspecified); // IsolationLevel.Unspecified wegen Zeitersparnis, bei Fehler wird transaction sowieso nicht committet

                    // The objects in memory are remapped only after the transaction call returned
                    // without an exception. After an exception nothing is mapped.
                    progress.IsIndeterminate = true;
                    progress.Message = AppEx.AppFindString("refreshingView");

                    foreach (var tpair in newNames)
                    {
                        Dictionary<string, object> newValues = new Dictionary<string, object>() { { fieldName, tpair.Value } };
                        tpair.Key.Map(newValues);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, including a field that cannot be found, are shown on the UI
                    // thread. Closing the dialog and resetting IsRunning still run afterwards.
                    Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error")));
                }

                // The dialog belongs to the UI thread, so it has to be closed through the
                // dispatcher.
                Application.Current.Dispatcher.Invoke(() => progress.Close());
                IsRunning = false;
            });

            progress.ShowDialog();
        }

        /// <summary>
        /// Weitere Einstellungen vom User abfragen
        /// </summary>
        /// <returns>False wenn abgebrochen, true bei if ok</returns>
        protected virtual bool GetAdditionalSettings()
        {
            // No extra settings by default. An override returns false to cancel before any
            // database work.
            return true;
        }

        /// <summary>
        /// Liefert der den Wert der im view für das angegebene Feld (Datenbankname, nicht Klassenproperty!) steht
        /// </summary>
        /// <param name="fieldName">Datenbankfeldname</param>
        /// <param name="item">Instanz</param>
        /// <returns>Wert im angegebenen Feld als string</returns>
        /// <exception cref="InvalidOperationException">Wenn der FIeldName nicht gefunden werden konnte</exception>
        private static string GetValue(string fieldName, T item)
        {
            foreach (var datapair in item.GetValues(false))
            {
                if (datapair.Key == fieldName)
                {
                    // A null column value is read as an empty string, so Replace and Insert still
                    // work on it.
                    return datapair.Value?.ToString() ?? string.Empty;
                }
            }

            throw new InvalidOperationException(fieldName + " not found!");
        }


        /// <summary>
        /// Zeigt den Dialog an, über den der User die Werte zum Ersetzen und Einfügen eingibt
        /// </summary>
        /// <param name="replace">Wert der ersetzt werden soll</param>
        /// <param name="replaceWith">Wert mit dem replace ersetzt werden soll</param>
        /// <param name="insertFront">Wert der vorne eingefügt werden soll</param>
        /// <param name="insertBack">Wert der hinten eingefügt werden soll</param>
        /// <param name="insert">Wert der an einer bestimmten Stelle eingefügt werden soll</param>
        /// <param name="insertAt">Einfügeposition für Insert</param>
        /// <returns>true bei ok, falce wenn abgebrochen</returns>
        private bool GetValues(out string replace, out string replaceWith, out string insertFront, out string insertBack, out string insert, out int insertAt)
        {
            ReplaceArtikelNameEnterValuesWindow view = new ReplaceArtikelNameEnterValuesWindow();

            // Closing the window without a result counts as cancel. The out values get defaults
            // only because they must be assigned.
            if (!view.ShowDialog().GetValueOrDefault())
            {
                replace = null;
                replaceWith = null;
                insertFront = null;
                insertBack = null;
                insert = null;
                insertAt = 0;

                return false;
            }

            replace = view.Replace;
            replaceWith = view.Replacewith;
            insertFront = view.InsertFront;
            insertBack = view.InsertBack;
            insert = view.Insert;
            insertAt = view.InsetAt;

            return true;
        }
    }
}
