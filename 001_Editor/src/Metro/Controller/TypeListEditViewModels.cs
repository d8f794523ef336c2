/*
 * Lets a list editor manage document types and Merkmal types, where each item's display text lives
 * in a separate string set linked by ID. Both view models follow the same pattern. Adding first
 * creates the string set through PimStringHelper and stores its ID on the new item. Loading
 * extends one SelectBuilder with the string text and the search filter. Deleting removes the item
 * through the base class and then deletes the linked string set through the same executor. Editing
 * opens the string list dialog on that string set.
 */
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System.Collections.Generic;
using System.Linq;

namespace de.BrileTia.PIM.Editor
{
    internal class DocumentTypeListEditViewModel : ListEditViewModel<DocumentType, int>
    {
        protected override void DeleteItem(DocumentType selectedItem,
                                           ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The base delete runs first, and the string set delete goes through the same ctpair
            // executor, so both statements share that executor's connection and transaction.
            base.DeleteItem(selectedItem, ctpair);
            StringSet ss = new StringSet
            {
                ID = selectedItem.BezeichnungStringID
            };
            ctpair.ExecuteNonQuery(ss.ToDeleteBuilder());
        }

        protected override DocumentType GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // If EnterNewSet reports failure, no item is built and null is returned. Otherwise the
            // entered text and the new set's ID are both copied onto the item.
            if (!PimStringHelper.EnterNewSet(ctpair, out StringSet ss, out string bstring))
            {
                return null;
            }

            DocumentType it = new DocumentType()
            {
                BezeichnungString = bstring
            };
            it.BezeichnungStringID = ss.ID;
            return it;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // The same mapped table supplies both the selected fields and the FROM clause.
            SelectBuilder sle = new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<DocumentType>(),
                From = TableName.FromMappableObject<DocumentType>(),
            };
            // The ID and text property names go to PimStringHelper, which extends this builder.
            // The search call then filters on the text property using the current SearchText.
            PimStringHelper.AddPimStringSelect<DocumentType>(sle, nameof(DocumentType.BezeichnungStringID), nameof(DocumentType.BezeichnungString));
            PimStringHelper.AddStringValueSearch<DocumentType>(sle, nameof(DocumentType.BezeichnungString), SearchText);
            return sle;
        }

        protected override bool ModifyItem(DocumentType copy)
        {
            Stammdaten.StringListEditDialog dlg = new Stammdaten.StringListEditDialog(copy.BezeichnungStringID, null);
            // GetValueOrDefault turns a null dialog result into false. Unlike the Merkmal version,
            // nothing is copied back from the dialog onto the copy.
            return dlg.ShowDialog().GetValueOrDefault();
        }
    }

    internal class MerkmalTypeListEditViewModel : ListEditViewModel<MerkmalType, int>
    {
        /// <summary>
        /// Passing nulls leaves ConnectionTransactionPair null and Blacklist unset, so ItemPreAdd
        /// accepts every element.
        /// </summary>
        public MerkmalTypeListEditViewModel() : this(null, null) { }

        public MerkmalTypeListEditViewModel(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, IEnumerable<long> blacklist)
        {
            ConnectionTransactionPair = ctpair;
            if (blacklist != null)
            {
                Blacklist = new HashSet<long>(blacklist);
            }
        }

        public HashSet<long> Blacklist { get; }

        public override bool ItemPreAdd(MerkmalType element, System.Collections.ObjectModel.ObservableCollection<MerkmalType> list)
        {
            if (Blacklist == null)
            {
                return true;
            }
            // With a blacklist of {5, 9}, an element with ID 9 is rejected and one with ID 4 is
            // accepted.
            return !Blacklist.Contains(element.ID);
        }

        protected override void DeleteItem(MerkmalType selectedItem,
                                           ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The core-type check uses the SelectedItem property. Throwing here, before
            // base.DeleteItem, means nothing is deleted. The message lists all core IDs in
            // ascending order, so IDs {3, 1, 2} appear as "1, 2, 3".
            if (MerkmalTypeMap.IsCoreType(SelectedItem))
            {
                throw new System.InvalidOperationException(AppEx.AppFindString("canNotDeleteCoreType", ////$NON-NLS-1
                                                                               string.Join(", ", MerkmalTypeMap.GetCoreTypeIDs().OrderBy(i => i))));
            }
            base.DeleteItem(selectedItem, ctpair);
            StringSet ss = new StringSet
            {
                ID = selectedItem.StringSetID
            };
            ctpair.ExecuteNonQuery(ss.ToDeleteBuilder());
        }

        protected override MerkmalType GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            if (!PimStringHelper.EnterNewSet(ctpair, out StringSet ss, out string bstring))
            {
                return null;
            }

            MerkmalType it = new MerkmalType()
            {
                DefaultPimString = bstring
            };
            it.StringSetID = ss.ID;
            return it;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder sle = new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<MerkmalType>(),
                From = TableName.FromMappableObject<MerkmalType>(),
            };
            PimStringHelper.AddPimStringSelect<MerkmalType>(sle, nameof(MerkmalType.StringSetID), nameof(MerkmalType.DefaultPimString));
            PimStringHelper.AddStringValueSearch<MerkmalType>(sle, nameof(MerkmalType.DefaultPimString), SearchText);
            return sle;
        }

        protected override bool ModifyItem(MerkmalType copy)
        {
            Stammdaten.StringListEditDialog dlg = new Stammdaten.StringListEditDialog(copy.StringSetID, null);////$NON-NLS-0$
            if (!dlg.ShowDialog().GetValueOrDefault())
            {
                return false;
            }
            // The dialog's default text is copied back only when it returns true, so the copy
            // keeps its old text on cancel.
            copy.DefaultPimString = dlg.DefaultPimString;
            return true;
        }
    }
}
