/*
 * Lists suppliers (Lieferant rows) for editing, with optional filters and per-supplier counts of
 * related records. GetAdditionalWhere combines the base condition with an ID exclusion list and
 * the two nullable flag filters. GetSelelectBuilder adds one correlated count subquery per count
 * property. New and edited suppliers both go through the LieferantErstellenBearbeiten dialog, and
 * a cancelled dialog stops the add or edit. Setting either filter property raises its change
 * notification and clears Items.
 */
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MahApps.Metro.Controls.Dialogs;
using MySqlConnector;
using System.Collections.Generic;
using System.Linq;
using Mapper = de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// T is any Lieferant subtype with a parameterless constructor, so it can be created for new
    /// rows; rows are keyed by a long ID.
    /// </summary>
    class LieferantListViewModel<T> : ListEditViewModel<T, long> where T : Lieferant, new()
    {

        /// <summary>
        /// The given IDs are kept as passed and are read each time the where condition is built.
        /// </summary>
        public LieferantListViewModel(IEnumerable<long> blacklistIDs)
        {
            BlacklistIDs = blacklistIDs;
        }

        public IEnumerable<long> BlacklistIDs { get; }


        /// <summary>
        /// Filters combine with AND, and a null filter adds no condition. Example: empty blacklist,
        /// FreigegebenFilter = true and AktivGepflegtFilter = null gives the base condition AND
        /// Freigegeben = true.
        /// </summary>
        protected override IWhereBuilder GetAdditionalWhere()
        {
            AndWhere whereBuilder = new AndWhere(base.GetAdditionalWhere());

            // The NOT IN clause is added only when there are IDs, so an empty list adds no
            // condition.
            if (!BlacklistIDs.IsEmpty())
            {
                whereBuilder.Add(InBuilder<long>.CreateFromMappableObject<Lieferant>("ID", BlacklistIDs).IsNot());
            }

            if (FreigegebenFilter.HasValue)
            {
                whereBuilder.Add(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.Freigegeben), Operator.Equal, FreigegebenFilter));
            }

            if (AktivGepflegtFilter.HasValue)
            {
                whereBuilder.Add(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.AktivGepflegt), Operator.Equal, AktivGepflegtFilter));
            }

            return whereBuilder;
        }

        /// <summary>
        /// Returns null when the dialog is cancelled or closes without a result.
        /// </summary>
        protected override T GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {

            LieferantErstellenBearbeiten dialog = new LieferantErstellenBearbeiten();
            // The dialog runs before base.GetNewAddItem, so a cancel returns before the base
            // method is called at all.
            if (!dialog.ShowDialog().GetValueOrDefault(false))
                return null;
            
            T item = base.GetNewAddItem(ctpair);
            // The dialog's Lieferant only supplies values, which are copied onto the item the base
            // class created.
            item.UpdateProperties(dialog.Lieferant);

            return item;
        }

        /// <summary>
        /// Each subquery is correlated to the outer supplier row by Lieferant.ID = LieferantID. Its
        /// alias is the column name mapped to a count property, so each result fills that property.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder sb = new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<Lieferant>(),
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = new RawCommand($"COUNT(DISTINCT({Mapper.MappableObject.GetFieldByPropertyName<ArtikelVariation>(nameof(ArtikelVariation.GTIN), true)}))"),
                            From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                            Where = new AndWhere
                            {
                                FieldComparer.FromMappableObject<Lieferant, Artikel>("ID", Operator.Equal, "LieferantID"),
                                IsNull.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), invert: true)
                            }
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountGTIN))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<GLN>(),
                            Where = FieldComparer.FromMappableObject<Lieferant, GLN>("ID", Operator.Equal, "LieferantID")
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountGLN))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<Lieferantenserien>(),
                            Where = FieldComparer.FromMappableObject<Lieferant, Lieferantenserien>("ID", Operator.Equal, "LieferantID")
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountSerien))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<Artikel>(),
                            Where = FieldComparer.FromMappableObject<Lieferant, Artikel>("ID", Operator.Equal, "LieferantID")
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountArtikel))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                            Where = FieldComparer.FromMappableObject<Lieferant, Artikel>("ID", Operator.Equal, "LieferantID")
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountArtikelVariationen))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<Lieferantenkontakt>(),
                            Where = FieldComparer.FromMappableObject<Lieferant, Lieferantenkontakt>("ID", Operator.Equal, "LieferantID")
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountKontakte))
                    },
                    new SubqueryField
                    {
                        Select = new SelectBuilder
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<Lieferantenkontakt>(),
                            Where = new AndWhere
                            {
                                FieldComparer.FromMappableObject<Lieferant, Lieferantenkontakt>("ID", Operator.Equal, "LieferantID"),
                                FieldValueComparer.FromMappableObject<Lieferantenkontakt>(nameof(Lieferantenkontakt.Kategorie), Operator.Equal, Kontaktkategorie.GPSR, useCurrentState: true)
                            }
                        },
                        Alias = Mapper.MappableObject.GetFieldByPropertyName<Lieferant>(nameof(Lieferant.CountGPSRKontakte))
                    }
                },
                From = TableName.FromMappableObject<Lieferant>(),
            };

            // The builder returned is whatever AddSupplierLimit makes from sb, given the supplier
            // ID column. It is not sb itself.
            return EditorUserHelper.AddSupplierLimit<Lieferant>(sb, "ID");
        }

        /// <summary>
        /// The dialog edits the copy passed in. The result is true only when the dialog returns
        /// true; false and null both count as cancelled.
        /// </summary>
        protected override bool ModifyItem(T copy)
        {
            LieferantErstellenBearbeiten dialog = new LieferantErstellenBearbeiten(copy);
            return dialog.ShowDialog().GetValueOrDefault(false);
        }

        private bool? _AktivGepflegtFilter;
        public bool? AktivGepflegtFilter {
            get
            {
                return _AktivGepflegtFilter;
            }
            set
            {
                _AktivGepflegtFilter = value;
                RaisePropertyChanged(nameof(AktivGepflegtFilter));
                // Clearing Items drops rows loaded under the previous filter value. The same
                // happens in FreigegebenFilter.
                Items = null;
            }
        }

        private bool? _FreigegebenFilter;
        /// <summary>
        /// null means no filter; true or false keeps only suppliers whose Freigegeben equals that
        /// value.
        /// </summary>
        public bool? FreigegebenFilter
        {
            get
            {
                return _FreigegebenFilter;
            }
            set
            {
                _FreigegebenFilter = value;
                RaisePropertyChanged(nameof(FreigegebenFilter));
                Items = null;
            }
        }
    }
}
