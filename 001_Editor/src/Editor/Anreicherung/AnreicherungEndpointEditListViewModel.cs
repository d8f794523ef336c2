/*
 * List editing view model for enrichment endpoints. Its add and modify hooks both open
 * AnreicherungEndpointErstellenBearbeiten as a modal dialog.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using de.BrileTia.Data;
using de.BrileTia.UI.Dialogs;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    using Objects = de.BrileTia.PIM.Objects;
    class AnreicherungEndpointEditListViewModel : ListEditViewModel<Objects.Anreicherung.AnreicherungEndpoint, long>
    {
        protected override Objects.Anreicherung.AnreicherungEndpoint GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var window = new AnreicherungEndpointErstellenBearbeiten();
            // A dialog result of false or null returns null, so no new item is produced.
            if (!window.ShowDialog().GetValueOrDefault(false))
                return null;

            return window.Endpoint;
        }

        protected override bool ModifyItem(Objects.Anreicherung.AnreicherungEndpoint copy)
        {
            // The dialog edits the passed copy in place. The return value only reports whether the
            // dialog was confirmed.
            var window = new AnreicherungEndpointErstellenBearbeiten(copy);
            return window.ShowDialog().GetValueOrDefault(false);
        }
    }
}
