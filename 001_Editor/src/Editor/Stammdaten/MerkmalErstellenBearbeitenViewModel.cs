/*
 * Holds the Merkmal being edited and an optional transaction executor. EditStringsCommand opens
 * the string list editor for the Merkmal's StringSetID and then reloads NameString with the
 * default string. When an executor is set, the reload goes through it, so strings written in the
 * caller's transaction are read back from that transaction; otherwise it uses the executor-less
 * lookup.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Dialogs;
using MySqlConnector;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class MerkmalErstellenBearbeitenViewModel : NotifyBase
    {
        RelayICommand _EditStringsCommand;
        public MerkmalErstellenBearbeitenViewModel(Merkmal m)
        {
            Merkmal = m;
        }
        public Merkmal Merkmal { get; }
        public ICommand EditStringsCommand
        {
            get
            {
                if (_EditStringsCommand == null) _EditStringsCommand = new RelayICommand(p =>
                  {
                      new StringListEditDialog(Merkmal.StringSetID, ConnectionTransactionPair).ShowDialog();
                      // The name is reloaded whatever the editor dialog returned.
                      if (ConnectionTransactionPair != null) Merkmal.NameString = PimStringHelper.GetDefaultString(Merkmal.StringSetID, ConnectionTransactionPair);
                      else Merkmal.NameString = PimStringHelper.GetDefaultString(Merkmal.StringSetID);
                  });
                return _EditStringsCommand;
            }
        }

        /// <summary>
        /// null wenn ungenutzt
        /// </summary>
        public ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ConnectionTransactionPair
        {
            get;set;
        }
    }
}
