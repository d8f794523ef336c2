/*
 * Offers users for selection in the AuswahlDialog. The optional ctpair, which is null from the
 * parameterless constructor, is handed to a new UserListBearbeitenInfos on each read of
 * AuswahlInfos.
 */
using System.Windows;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Wählt einen Benutzer (UserListBearbeitenInfos), mit ctpair in der laufenden Transaktion.</summary>
    class UserAuswahlDialog : AuswahlDialog<User>
    {
        private readonly ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair;

        public UserAuswahlDialog() : this(null) { }

        public UserAuswahlDialog(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
            : base(AppEx.AppFindString("selectUser"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.ctpair = ctpair;
        }

        public override AuswahlInfos AuswahlInfos => new UserListBearbeitenInfos(ctpair);
    }
}
