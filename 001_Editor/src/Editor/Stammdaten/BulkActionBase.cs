using System.Windows.Threading;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Eine Massenänderung, die das BulkWindowViewModel in einem ProgressDialog ausführt.
    /// </summary>
    abstract class BulkActionBase : NotifyBase
    {
        /// <summary>Titel des Fortschrittsdialogs</summary>
        public abstract string Title { get; }

        /// <summary>
        /// Führt die Änderung aus (auf einem Hintergrund-Thread).
        /// </summary>
        /// <param name="dispatcher">Dispatcher des Fortschrittsdialogs</param>
        /// <param name="message">Meldung, die nach dem Lauf angezeigt wird (null = keine)</param>
        /// <param name="progress">Der Fortschrittsdialog</param>
        public abstract void Action(Dispatcher dispatcher, ref string message, ProgressDialog progress);
    }
}
