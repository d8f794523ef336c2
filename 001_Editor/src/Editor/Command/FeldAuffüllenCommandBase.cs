using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.View;
using de.BrileTia.UI;
using System;
using System.Collections.Generic;
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Basisklasse für Commands, die ein Feld für mehrere Datensätze auffüllen
    /// </summary>
    /// <typeparam name="T">IDObject deren Instanzen aufgefüllt werden sollen</typeparam>
    /// <typeparam name="P">Typ des für den Execute/CanExecute-Commands zu übergebenden Parameters.</typeparam>
    internal abstract class FeldAuffüllenCommandBase<T, P> : CommandBase<P>
    {
        /// <summary>
        /// Eine Funktion die das selektierte Item zurückgibt
        /// </summary>
        private readonly Func<T> getSelectedItem;

        /// <summary>
        /// Eine Funktion die die Collection von Items zurückgibt, für die das Command ausgeführt wird
        /// </summary>
        private readonly Func<IEnumerable<T>> getItemsList;

        /// <summary>
        /// Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird
        /// </summary>
        private readonly Action<bool> setIsRunning;

        /// <summary>
        /// Der Wert für IsRunning
        /// </summary>
        private bool _IsRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeldAuffüllenCommandBase{T, P}"/> class.
        /// </summary>
        /// <param name="getSelectedItem">Function delegate to get selected item</param>
        /// <param name="getItemsList">A function returning the collection of items for which the command is being executed</param>
        /// <param name="setIsRunning">Action, die einen bool übergibt, der angibt ob das Kommand ausgeführt wird</param>
        public FeldAuffüllenCommandBase(Func<T> getSelectedItem, Func<IEnumerable<T>> getItemsList, Action<bool> setIsRunning)
        {
            this.getSelectedItem = getSelectedItem;
            this.getItemsList = getItemsList;
            this.setIsRunning = setIsRunning;
        }

        /// <summary>
        /// Liefert/setzt, ob das Command gerade ausgeführt wird.
        /// </summary>
        public bool IsRunning
        {
            get => _IsRunning;
            set
            {
                // The callback runs before the field is stored, so during the callback IsRunning
                // still returns the old value.
                setIsRunning(value);

                _IsRunning = value;
            }
        }

        /// <summary>
        /// The selected item of the MainWindow
        /// </summary>
        public T SelectedItem => getSelectedItem();

        /// <inheritdoc/>
        public override bool CanExecute(P parameter)
        {
            // All three conditions must hold. Without a parameter there is no field to fill,
            // without a selected item there is no source value, and a running command must not
            // start a second time.
            return parameter != null && SelectedItem != null && !IsRunning;
        }

        /// <summary>
        /// Gibt die zu bearbeitenden Items zurück. Handelt es sich um Artikel, werden die angezeigten Artikel zurückgegeben falls mind. ein
        /// Artikel markiert ist. Ansonsten MessageBox, die meldet, dass <em>alle</em> Artikelden angeboten werden, wenn keine einzige Zeile
        /// markiert ist. Dann wird ein <see cref="System.Linq.Enumerable.Empty{IEnumerable}">Empty IEnumerable</see> zurückgegeben wenn ein
        /// Bearbeitungsversuch dieser Auflistung ungewollt ist.
        /// </summary>
        /// <returns>IEnumerable&lt;T&gt; der Items</returns>
        public IEnumerable<T> GetItemsList()
        {
            // The delegate is invoked on every call, so the list reflects whatever the caller
            // currently provides.
            IEnumerable<T> itemsList = getItemsList.Invoke();

            // Through IEnumerable covariance, this check matches only when T is a reference type
            // implementing ISelectableObject. Otherwise the list is used unfiltered, and null is
            // passed through as it is.
            if (itemsList == null || !(itemsList is IEnumerable<ISelectableObject>))
            {
                return itemsList;
            }

            // IEnumeable ist <ISelectableObject>, nur selektierte ausgeben
            List<T> selectedItemsList = new List<T>();

            foreach (T item in itemsList)
            {
                if (((ISelectableObject)item).IsSelected)
                {
                    selectedItemsList.Add(item);
                }
            }

            // Keiner der Artikel selektiert
            if (selectedItemsList.Count == 0)
            {
                // No row is marked, so the user decides whether the whole list should be
                // processed.
                MessageBoxResult mbr = MetroMessageBox.Show(AppEx.AppFindString("warningnFillNoSelection"), AppEx.AppFindString("execute"),
                    MetroMessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);

                if (mbr != MessageBoxResult.Yes)
                {
                    // This returns an empty list rather than null, so callers stop at their
                    // emptiness check without prompting again.
                    return new List<T>();
                }

                // Answering Yes applies the command to every item in the list, whether marked or
                // not.
                return itemsList;
            }
            else // min 1 selektiert
            {
                return selectedItemsList;
            }
        }
    }
}
