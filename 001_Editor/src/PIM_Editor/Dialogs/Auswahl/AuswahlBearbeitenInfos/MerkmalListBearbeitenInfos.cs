/*
 * Lists Merkmal records for editing and adds a merge button that folds the selected Merkmal into
 * another one the user picks. The constructor picks the view model's type filter and blacklist and
 * records whether a type was fixed, which later decides whether a filter panel is offered. The
 * merge asks for the target through `disp`, then repoints supplier series rows and article links
 * from the source ID to the target in one transaction and deletes the source. It removes the
 * source from the view model's items only after that transaction has run.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos.Filter;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.IconPacks;
using MySqlConnector;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.AuswahlBearbeitenInfos
{
    class MerkmalListBearbeitenInfos : ListBearbeitenInfos
    {
        /// <summary>
        /// The `ctpair` given here only reaches the view model; the merge below opens its own
        /// transaction and does not use it.
        /// </summary>
        public MerkmalListBearbeitenInfos(long? merkmalType, IEnumerable<long> blacklist, de.BrileTia.Data.ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair) : 
            base(new Stammdaten.MerkmalListEditViewModel(merkmalType, blacklist) { ConnectionTransactionPair = ctpair })
        {
            // A fixed type means the list is already narrowed, so `GetNewFilterElement` then
            // offers no filter panel.
            typefiltered = merkmalType.HasValue;
        }

        readonly bool typefiltered;

        /// <summary>
        /// The button's command parameter is bound to the view model's `SelectedItem`, so the
        /// command receives the row selected at click time and cannot run while nothing is
        /// selected.
        /// </summary>
        public override IEnumerable<Button> AdditionnalControls =>
            new Button()
            {
                Content = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CodeBranchSolid, Width = 8, Height = 8 }
            }.Bindingp(Button.CommandParameterProperty, nameof(MerkmalListEditViewModel.SelectedItem))
             .BindTooltipString("merge")
             .With(x => x.Command = new Metro.ProgressRelayCommand<EditorMerkmal>(true, p => p != null, (p, dlg, disp) => 
                {
                    // The message box and the picker are shown through `disp`. A cancelled picker
                    // yields null, and the merge then stops before any database work.
                    var targetMM = disp.Invoke(() => 
                    {
                        MetroMessageBox.Show(AppEx.AppFindString("selectTarget"), AppEx.AppFindString("selection"));
                        // The source's own ID goes in as the second argument, in the same way the
                        // type picker receives the source's ID as its blacklist.
                        MerkmalAuswahlDialog d = new MerkmalAuswahlDialog(null, new[] { p.ID });

                        if (!d.ShowDialog().GetValueOrDefault())
                            return null;

                        return d.SelectedItem;
                    });

                    if (targetMM == null)
                        return;

                    // Only the query is built here; it runs inside the transaction below, so the
                    // read and the rewrites share one transaction.
                    SelectBuilder sbLiefSerien = PimMappableHelper.GetSelectAll<Lieferantenserien>
                        (FieldValueComparer.FromMappableObject<Lieferantenserien>(nameof(Lieferantenserien.MerkmalID), values: p.ID));

                    // Rewrites every `ArtikelMerkmal` row with `MerkmalID` = p.ID to the target's
                    // ID. For example, merging 7 into 12 turns all article links on 7 into links
                    // on 12.
                    UpdateBuilder ubArtMerkmal = new UpdateBuilder()
                    {
                        SetList = KeyValuePair.FromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.MerkmalID), targetMM.ID),
                        TableName = TableName.FromMappableObject<ArtikelMerkmal>(),
                        Where = FieldValueComparer.FromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.MerkmalID), values: p.ID)
                    };

                    // Deletes the source Merkmal itself; it runs last in the transaction.
                    DeleteBuilder dbOld = p.ToDeleteBuilder();

                    de.BrileTia.Data.ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction(ctpair =>
                    {
                        // The rows must be read before the delete below, because afterwards this
                        // list is the only copy used to re-create them under the target ID.
                        List<Lieferantenserien> list = ctpair.ExecuteMapAll<List<Lieferantenserien>, Lieferantenserien>(sbLiefSerien);
                        if(!list.IsEmpty())
                        {
                            // Remove all old Serien entries
                            var dbLiefSerien = new DeleteBuilder()
                            {
                                TableName = TableName.FromMappableObject<Lieferantenserien>(),
                                Where = FieldValueComparer.FromMappableObject<Lieferantenserien>(nameof(Lieferantenserien.MerkmalID), values: p.ID)
                            };
                            ctpair.ExecuteNonQuery(dbLiefSerien);

                            foreach (var l in list)
                                l.MerkmalID = targetMM.ID;

                            // Series rows are deleted and re-inserted with the target ID rather
                            // than updated in place. The re-insert goes through the insert-ignore
                            // builder, with `true` passed as its argument.
                            ctpair.ExecuteNonQuery(list.ToInsertIgnoreBuilder(true));
                        }

                        ctpair.ExecuteNonQuery(ubArtMerkmal);

                        // By this point no `Lieferantenserien` or `ArtikelMerkmal` row refers to
                        // p.ID any more.
                        ctpair.ExecuteNonQuery(dbOld);
                    });

                    // Runs only when the transaction call returns normally, so the row stays
                    // listed if it throws.
                    disp.Invoke(() => ViewModel.Items.Remove(p));
                })).ToOneElementArray();

        public override string SelectedValuePath => nameof(EditorMerkmal.ID);

        /// <summary>
        /// Columns either bind a property path or use a `DataTemplate` from application resources.
        /// `FindResource` throws when a key is missing, so every listed template key must exist.
        /// </summary>
        public override IEnumerable<AuswahlBaseColumnInfo> GetColumns() =>
            new[]
            {
                new AuswahlBaseColumnInfo(AppEx.AppFindString("id"), nameof(EditorMerkmal.ID)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("marker"),(DataTemplate)Application.Current.FindResource("MerkmalListBearbeitenMarkerColumnTemplate")),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("type"), nameof(EditorMerkmal.TypeString)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("im32Short"), nameof(EditorMerkmal.ShortCutIM32)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("im64Short"), nameof(EditorMerkmal.ShortCutIM64)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("loalizedName"), nameof(EditorMerkmal.LocalizedName)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("color"), (DataTemplate)Application.Current.FindResource("MerkmalListBearbeitenDateColumnTemplate")),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("addedAt"), nameof(EditorMerkmal.AddedAt)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("changedAt"), nameof(EditorMerkmal.ChangedAt)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("usedIntotalCount"), nameof(EditorMerkmal.TotalUsedIn)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("usedInProducts"), nameof(EditorMerkmal.UsedInArtikelCount)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("usedInVariations"), nameof(EditorMerkmal.UsedInVariationCount)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("usedInSuppliers"), (DataTemplate)Application.Current.FindResource("MerkmalListBearbeitenSuppliersColumnTemplate")),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("bteCode"), nameof(EditorMerkmal.BTECode)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("modeCode"), nameof(EditorMerkmal.ModeCode)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("easCode"), nameof(EditorMerkmal.EASCode)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("dtbCode"), nameof(EditorMerkmal.DTBCode)),
                new AuswahlBaseColumnInfo(AppEx.AppFindString("fedasCode"), nameof(EditorMerkmal.FEDASCode))
            };

        /// <summary>
        /// Returns null when the list was built with a fixed type.
        /// </summary>
        protected override UIElement GetNewFilterElement()
        {
            if (typefiltered)
                return null;
            return new MerkmalListBearbeitenInfosFilter();
        }
    }
}
