/*
 * Lists Merkmale for selection and editing. The abstract base queries Merkmal joined with
 * MerkmalType, ordered by ShortCutIM32, adds localized name and type strings, and searches
 * SearchText over four text columns. The concrete view model extends that query with usage counts
 * for articles and variations, excludes blacklisted IDs and can filter by MerkmalType. Changing
 * the filter clears Items. New items go through a type picker, a fresh string set and the edit
 * dialog, all on the executor passed in by the base.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{


    class MerkmalListEditViewModel : MerkmalListEditViewModelBase<EditorMerkmal>
    {
        RelayICommand _ClearTypeFilterCommand;
        RelayICommand _SelectTypeFilterCommand;
        MerkmalType _TypeFilter;
        public MerkmalListEditViewModel(long? merkmalType, IEnumerable<long> blacklist)
        {
            // Only the type's ID is known here, so the filter object carries just that ID.
            if (merkmalType != null) TypeFilter = new MerkmalType() { ID = merkmalType.Value };
            Blacklist = blacklist;
        }

        public IEnumerable<long> Blacklist { get; }

        public ICommand ClearTypeFilterCommand
        {
            get
            {
                // The clear command is enabled only while a filter is set.
                if (_ClearTypeFilterCommand == null) _ClearTypeFilterCommand = new RelayICommand(p =>
                {
                    return TypeFilter != null;
                },p =>
                {
                    TypeFilter = null;
                });
                return _ClearTypeFilterCommand;
            }
        }
        public ICommand SelectTypeFilterCommand
        {
            get
            {
                if (_SelectTypeFilterCommand == null) _SelectTypeFilterCommand = new RelayICommand(p => 
                {
                    var d = new MerkmalTypeAuswahlDialog(ConnectionTransactionPair);
                    // A cancelled dialog keeps the current filter.
                    if (d.ShowDialog().GetValueOrDefault())
                    {
                        TypeFilter = d.SelectedItem;
                    }
                });
                return _SelectTypeFilterCommand;
            }
        }
        public MerkmalType TypeFilter
        {
            get { return _TypeFilter; }
            set
            {
                _TypeFilter = value;
                RaisePropertyChanged(nameof(TypeFilter));
                // Clears Items on every assignment, even when the value is unchanged.
                Items = null;
            }
        }

        /// <summary>
        /// The pair of ShortCutIM32 and MerkmalTypeID, mapped to column names, is the unique key
        /// given to the base, so one shortcut may appear under different types.
        /// </summary>
        protected override string[] UniqueFields => UniqueHelper.TranslatePropNamesToFieldNames<Merkmal>(
            nameof(EditorMerkmal.ShortCutIM32),
            nameof(EditorMerkmal.MerkmalTypeID));

        protected override EditorMerkmal GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var md = new MerkmalTypeAuswahlDialog(ctpair);
            if (!md.ShowDialog().GetValueOrDefault()) return null;

            // The string set is created in the transaction before the edit dialog, because the
            // dialog's string editing needs its ID.
            var s = PimStringHelper.CreateNewSet(ctpair);
            var m = new Merkmal
            {
                StringSetID = s.ID,
                MerkmalTypeID = md.SelectedItem.ID
            };
            var w = new MerkmalErstellenBearbeiten(ctpair, m);
            if (!w.ShowDialog().GetValueOrDefault())
            {
                return null;
            }

            // Cloned into EditorMerkmal; the usage counts stay unset until the list query fills
            // them.
            return m.CloneMappable<Merkmal, EditorMerkmal>();
        }
        protected override SelectBuilder GetSelelectBuilder()
        {
            var sb = base.GetSelelectBuilder();

            // The field and where collections are taken from sb and extended in place; sb is
            // returned without reassignment.
            var fields = sb.GetFieldsAsFieldsCollection();

            // Each call adds a COUNT(*) subquery over the usage table, correlated on Merkmal ID
            // equals MerkmalID and aliased to the column of the named EditorMerkmal property.
            mw<ArtikelMerkmal>(nameof(EditorMerkmal.UsedInArtikelCount));
            mw<VariationsMerkmal>(nameof(EditorMerkmal.UsedInVariationCount));

            var where = sb.GetWhereAsAnd();

            // Blacklisted IDs are excluded with a negated IN; an empty blacklist adds no
            // condition.
            if (!Blacklist.IsEmpty())
            {
                where.Add(InBuilder<long>.CreateFromMappableObject<Merkmal>(nameof(Merkmal.ID), Blacklist, true).IsNot());
            }

            if(TypeFilter!=null)
            {
                where.Add(FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, TypeFilter.ID));
            }

            return sb;

            void mw<THasMerkmal>(string nameofTargetProperty) where THasMerkmal : HasMerkmalBase
            {
                fields.Add(new SubqueryField()
                {
                    Select = new SelectBuilder()
                    {
                        Fields = Count.All,
                        From = TableName.FromMappableObject<THasMerkmal>(),
                        Where = FieldComparer.FromMappableObject<Merkmal, THasMerkmal>(nameof(Merkmal.ID), Operator.Equals, nameof(HasMerkmalBase.MerkmalID)),
                    },
                    Alias = MappableObject.GetFieldByPropertyName<EditorMerkmal>(nameofTargetProperty),
                });
            }
        }

        protected override bool ModifyItem(EditorMerkmal copy)
        {
            // Editing runs without an executor, so string reloads use the executor-less lookup.
            var w = new MerkmalErstellenBearbeiten(copy);
            return w.ShowDialog().GetValueOrDefault();
        }
    }

    public abstract class MerkmalListEditViewModelBase<T>:ListEditViewModel<T,long> where T:Merkmal,new()
    {
        protected override IWhereBuilder GetAdditionalWhere()
        {
            return null;
        }

        protected override WhereCollection GetNewAdditionalDataJoinWhere()
        {
            return new AndWhere();
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            // Fields select only Merkmal's columns even though MerkmalType is joined; type data
            // arrives via TypeString.
            var sb = new SelectBuilder()
            {
                Fields = TableName.FromMappableObject<Merkmal>(),

                From = JoinBuilder.FromMappableRelation<Merkmal, MerkmalType>(),
                OrderBy = OrderBy.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32), SortDirection.Ascending, true)
            };

            sb.AddPimStringSelect<Merkmal>(nameof(Merkmal.StringSetID), nameof(Merkmal.NameString));
            sb.AddPimStringSelect<MerkmalType, Merkmal>(nameof(Merkmal.StringSetID), nameof(Merkmal.TypeString));
            // The same SearchText is applied to name, shortcut, non-localized name and type
            // string.
            sb.AddStringValueSearch<Merkmal>(nameof(Merkmal.NameString), SearchText);
            sb.AddStringValueSearch<Merkmal>(nameof(Merkmal.ShortCutIM32), SearchText);
            sb.AddStringValueSearch<Merkmal>(nameof(Merkmal.NonLocalizedName), SearchText);
            sb.AddStringValueSearch<Merkmal>(nameof(Merkmal.TypeString), SearchText);
            return sb;
        }
    }
}
