/*
 * Offers Merkmal types for selection in the AuswahlDialog, and forwards ctpair and blacklist to a
 * new MerkmalTypeListBearbeitenInfos on every read of AuswahlInfos.
 */
using System.Collections.Generic;
using System.Windows;
using de.BrileTia.Data;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class MerkmalTypeAuswahlDialog : AuswahlDialog<MerkmalType>
    {
        private readonly IEnumerable<long> blacklist;
        private readonly ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair;

        /// <summary>
        /// Both parameters are optional and default to null. Unlike in MerkmalAuswahlDialog, ctpair
        /// comes first, so positional callers must keep this order.
        /// </summary>
        public MerkmalTypeAuswahlDialog(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair = null, IEnumerable<long> blacklist = null)
            : base(AppEx.AppFindString("selectMerkmalType"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.ctpair = ctpair;
            this.blacklist = blacklist;
        }

        public override AuswahlInfos AuswahlInfos => new MerkmalTypeListBearbeitenInfos(ctpair, blacklist);
    }
}
