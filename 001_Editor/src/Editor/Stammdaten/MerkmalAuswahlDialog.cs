/*
 * Offers Merkmal entries for selection in the AuswahlDialog. The constructors chain and fill in
 * null for any blacklist or ctpair that is left out. The stored merkmalType, blacklist and ctpair
 * go unchanged into a new MerkmalListBearbeitenInfos each time AuswahlInfos is read.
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
    /// <summary>
    /// Wählt ein Merkmal (MerkmalListBearbeitenInfos): mit einem Merkmaltyp nur Merkmale dieses Typs, ohne die der Blacklist,
    /// mit ctpair in der laufenden Transaktion.
    /// </summary>
    class MerkmalAuswahlDialog : AuswahlDialog<Merkmal>
    {
        private readonly IEnumerable<long> blacklist;
        /// <summary>
        /// May be null, and the first two constructors always pass null here; the value is only
        /// forwarded and never used in this class.
        /// </summary>
        private readonly ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair;
        private readonly long? merkmalType;

        public MerkmalAuswahlDialog(long? merkmalType) : this(merkmalType, null) { }

        public MerkmalAuswahlDialog(long? merkmalType, IEnumerable<long> blacklist) : this(merkmalType, blacklist, null) { }

        public MerkmalAuswahlDialog(long? merkmalType, IEnumerable<long> blacklist, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
            : base(AppEx.AppFindString("selectMerkmal"), false, WindowStartupLocation.CenterOwner, true)
        {
            this.merkmalType = merkmalType;
            this.blacklist = blacklist;
            this.ctpair = ctpair;
        }

        public override AuswahlInfos AuswahlInfos => new MerkmalListBearbeitenInfos(merkmalType, blacklist, ctpair);
    }
}
