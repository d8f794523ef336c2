/*
 * Lists Merkmal types and offers a merge that moves every Merkmal of the selected type to another
 * type and then deletes the selected type. The constructors chain down to one that passes the
 * connection pair and blacklist into the view model, with null for whatever the caller leaves out.
 * The merge picks its target on the calling thread. The database update then runs on a thread-pool
 * task inside its own transaction, after which the view model's item list is set to null.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.IconPacks;
using MySqlConnector;
using System.Collections.Generic;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class MerkmalTypeListBearbeitenInfos : ListBearbeitenInfos
    {
        public MerkmalTypeListBearbeitenInfos() : this(null) { }

        public MerkmalTypeListBearbeitenInfos(de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair) : this(ctpair, null)
        {
        }

        public MerkmalTypeListBearbeitenInfos(de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, IEnumerable<long> blacklist) : 
            base(new MerkmalTypeListEditViewModel(ctpair, blacklist))
        {
        }

        /// <summary>
        /// Bound to the view model's `SelectedItem`. Core types, as judged by
        /// `MerkmalTypeMap.IsCoreType`, cannot be merged away, and neither can a null selection.
        /// </summary>
        public override IEnumerable<Button> AdditionnalControls =>
            new Button()
            {
                Content = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CodeBranchSolid, Width = 8, Height = 8 }
            }.BindTooltipString("merge")
            .Bindingp(Button.CommandParameterProperty, nameof(MerkmalTypeListEditViewModel.SelectedItem))
             .With(x => x.Command = new RelayICommand<MerkmalType>(p => p != null && !MerkmalTypeMap.IsCoreType(p), p => 
             {
                 // The view model is taken before the task starts; the background code then uses
                 // only this reference.
                 MerkmalTypeListEditViewModel vModel = (MerkmalTypeListEditViewModel)ViewModel;

                 // The selected type is blacklisted, so it cannot be chosen as its own target.
                 MerkmalTypeAuswahlDialog d = new MerkmalTypeAuswahlDialog(blacklist: new[] { p.ID }) { Title = "Ziel wählen" };
                 if (!d.ShowDialog().GetValueOrDefault())
                     return;

                 MerkmalType target = d.SelectedItem;

                 System.Threading.Tasks.Task.Run(() =>
                 {
                     try
                     {
                         // The update runs before the delete, so when the type row is removed no
                         // Merkmal still refers to it.
                         de.BrileTia.Data.ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair =>
                         {
                             // Moves every Merkmal whose `MerkmalTypeID` equals the source ID. For
                             // example, merging type 5 into 9 gives all of type 5's Merkmale type
                             // 9.
                             UpdateBuilder ub = new UpdateBuilder()
                             {
                                 SetList = KeyValuePair.FromMappableObject<Merkmal>
                                 (nameof(Merkmal.MerkmalTypeID), target.ID),
                                 TableName = TableName.FromMappableObject<Merkmal>(),
                                 Where = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, p.ID)
                             };

                             DeleteBuilder refDB = p.ToDeleteBuilder();

                             ctpair.ExecuteNonQuery(ub);
                             ctpair.ExecuteNonQuery(refDB);
                         });
                     }
                     catch (System.Exception ex)
                     {
                         // The error is reported from the background task; the item list is still
                         // reset afterwards.
                         MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
                     }

                     // Sits outside the try, so it runs after both a completed merge and a failed
                     // one.
                     vModel.Items = null;
                 });
             })).ToOneElementArray();

        public override string SelectedValuePath => nameof(MerkmalType.ID);

        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns() =>
            new[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), nameof(MerkmalType.ID)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("type"), nameof(MerkmalType.DefaultPimString))
            };
    }
}
