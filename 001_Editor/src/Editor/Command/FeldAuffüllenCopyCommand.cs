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
using System.Data;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Command zum Auffüllen eines Feldes für mehrere Datensätze, kopiert Wert aus anderem Feld.
    /// </summary>
    /// <typeparam name="T">IDObject, deren Instanzen aufgefüllt werden sollen</typeparam>
    internal class FeldAuffüllenCopyCommand<T> : FeldAuffüllenCommandBase<T, string> where T : IDObject
    {
        /// <summary>
        /// Liste an Properties, die kopiert werden dürfen
        /// </summary>
        public string[] Properties { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeldAuffüllenCopyCommand{T}"/> class.
        /// </summary>
        /// <param name="getSelectedItem">A function returning the selected item</param>
        /// <param name="getItemsList">A function returning the collection of items for which the command is being executed</param>
        /// <param name="setIsRunning">Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird</param>
        /// <param name="props">Liste an Properties, die kopiert werden dürfen</param>
        public FeldAuffüllenCopyCommand(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning, params string[] props) : base(getSelectedItem, getItemsList, setIsRunning)
        {
            // Calling without props gives an empty array, in which case the target dialog offers
            // no fields.
            Properties = props;
        }

        /// <inheritdoc/>
        public override bool CanExecute(string sourcePropName)
        {
            // Unlike the base class, no selected item is required here, because each item's own
            // value is copied.
            return !IsRunning && !string.IsNullOrWhiteSpace(sourcePropName);
        }

        /// <inheritdoc/>
        public override void Execute(string sourcePropName)
        {
            IEnumerable<T> itemsList = GetItemsList();

            // The list is also empty when no row was marked and the user declined to process all
            // rows.
            if (itemsList.IsEmpty())
            {
                return;
            }

            // Despite its name, the dialog returns a property name. Null means the dialog was
            // cancelled.
            string targetFieldName = GetTargetFieldName(sourcePropName);

            if (targetFieldName == null)
            {
                return;
            }

            // Both names are converted to database field names, because GetValues and
            // UpdateBuilder work with field names rather than property names.
            targetFieldName = MappableObject.GetFieldByPropertyName<T>(targetFieldName);
            string sourceFieldName = MappableObject.GetFieldByPropertyName<T>(sourcePropName);

            // This runs on a worker thread. IsRunning blocks a second start until the copy has
            // finished.
            Task.Run(() =>
            {
                IsRunning = true;

                try
                {
                    // Values are collected here and applied to the objects only after the
                    // transaction call has returned. A failure in any row therefore leaves all
                    // in-memory items unchanged.
                    List<KeyValuePair<T, string>> newNames = new List<KeyValuePair<T, string>>();

                    ConnectionHandler.SqlUseTransaction(ctpair =>
                    {
                        foreach (T item in itemsList)
                        {
                            // Each item copies its own source value, so one UPDATE per row is
                            // issued instead of a single IN clause.
                            string propValue = GetValue(sourceFieldName, item);

                            UpdateBuilder ub = new UpdateBuilder()
                            {
                                SetList = new KeyValuePair(targetFieldName, propValue),

                                TableName = TableName.FromMappableObject<T>(),
                                Where = FieldValueComparer.FromMappableObject<T>("ID", Operator.Equals, item.ID)
                            };

                            ctpair.ExecuteNonQuery(ub);

                            newNames.Add(new KeyValuePair<T, string>(item, propValue));
                        }
                    },
                    IsolationLevel.Unspecified); // IsolationLevel.Unspecified wegen Zeitersparnis, bei Fehler wird transaction sowieso nicht committet

                    foreach (var tpair in newNames)
                    {
                        Dictionary<string, object> newValues = new Dictionary<string, object>() { { targetFieldName, tpair.Value } };
                        // Map receives only the target field, so the other in-memory properties
                        // stay as they are.
                        tpair.Key.Map(newValues);
                    }
                }
                catch (Exception ex)
                {
                    // The message box is dispatched to the UI thread because this code runs on a
                    // worker thread.
                    Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error")));
                }

                IsRunning = false;
            });
        }

        /// <summary>
        /// Zeigt einen AuswahlDialog an, über den ein Wert für die anderen ausgewählten Instanzen gewählt werden kann. Diese Liste
        /// basiert auf dem Property-Attribut CopyPropertiesAttribute der Klasse.
        /// </summary>
        /// <param name="sourcePropName">Property-Name, dessen Auswahl deaktivert werden soll</param>
        /// <returns>Feldname in der Datenbank</returns>
        protected string GetTargetFieldName(string sourcePropName)
        {
            TypeMap tMap = MappableObject.GetMap(typeof(T));
            List<Item> itemsList = new List<Item>();

            foreach (var item in tMap.Fields)
            {
                // Only whitelisted properties are offered. The source property itself is excluded,
                // so a field cannot be copied onto itself.
                if (Properties.Contains(s => item.Property.Name == s) && item.Property.Name != sourcePropName)
                {
                    itemsList.Add(new Item { PropName = item.Property.Name, FieldName = item.Name });
                }
            }

            ItemAuswahlDialog iad = new ItemAuswahlDialog(itemsList);

            // A null result from ShowDialog counts as cancel through GetValueOrDefault.
            if (!iad.ShowDialog().GetValueOrDefault())
            {
                return null;
            }

            return iad.SelectedItem.PropName;
        }

        /// <summary>
        /// Liefert der den Wert der im item für das angegebene Feld (Datenbankname, nicht Klassenproperty!) steht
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
                    // A null source value becomes an empty string, so the target field is written
                    // as '' rather than NULL.
                    return datapair.Value?.ToString() ?? string.Empty;
                }
            }

            throw new InvalidOperationException(fieldName + " not found!");
        }

        /// <summary>
        /// Dient der Informationshaltung für den ItemAuswahlDialog
        /// </summary>
        private class Item : NotifyBase
        {
            /// <summary>
            /// Feldname
            /// </summary>
            public string FieldName { get; set; }
            /// <summary>
            /// Property-Name
            /// </summary>
            public string PropName { get; set; }
        }

        /// <summary>
        /// Dient der Auswahl von T[item] wenn Execute ausgeführt wird
        /// </summary>
        private class ItemAuswahlDialog : IEnumerableAuswahlDialog<Item, string>
        {
            /// <summary>
            /// Name der Property, deren Wert in der ViewModel-Property SelectedValue landet
            /// </summary>
            protected override string SelectedValuePath => $"{nameof(Item.PropName)}";

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemAuswahlDialog"/> class. 
            /// </summary>
            /// <param name="list">IEnumerable&lt;T&gt; das der View angezeigt werden soll</param>
            public ItemAuswahlDialog(IEnumerable<Item> list) : base(list, AppEx.AppFindString("selectTarget"))
            {
            }

            /// <inheritdoc/>
            protected override bool Filter(Item item, string searchText)
            {
                // Every entry is shown regardless of the search text.
                return true;
            }

            /// <inheritdoc/>
            protected override IEnumerable<AuswahlBaseColumnInfo> GetColumns()
            {
                return new AuswahlBaseColumnInfo[]
                {
                    new AuswahlBaseColumnInfo(AppEx.AppFindString("property"), $"{nameof(Item.PropName)}"),
                    new AuswahlBaseColumnInfo(AppEx.AppFindString("name"), nameof(Item.FieldName))
                };
            }
        }
    }
}
