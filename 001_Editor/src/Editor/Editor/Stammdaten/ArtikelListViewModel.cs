/*
 * Supplies a list of Artikel items whose database query combines a base article select, a per-user
 * supplier limit on LieferantID, the base class's extra conditions, an optional single-supplier
 * filter and an exclusion list of article IDs. The supplier filter is chosen in a selection dialog
 * or cleared by command. Each change to it resets Items, so the list no longer holds rows from the
 * old filter.
 */
using de.BrileTia.PIM;
using de.BrileTia.PIM.Objects;
using System.Collections.Generic;
using System.Windows.Input;
using de.BrileTia.Data.SQL.Builder;
using static de.BrileTia.Data.SQL.Builder.SelectBuilder;
using de.BrileTia.Data.SQL;
using de.BrileTia.Core.UI;
using de.BrileTia.Core;
using de.BrileTia.UI.Dialogs;

namespace de.BrileTia.PIM.Editor.Stammdaten {
    class ArtikelListViewModel : ListViewModel<Artikel, int> {
        public ArtikelListViewModel(IEnumerable<long> blacklist) : base() {
            Blacklist = blacklist;
        }

        public IEnumerable<long> Blacklist { get; }

        private RelayICommand _ClearLieferantFilterCommand;
        public ICommand ClearLieferantFilterCommand {
            get {
                // Built once on first access. It can run only while a filter is set, and it clears
                // the filter through the setter so Items reset too.
                return _ClearLieferantFilterCommand ?? (
                    _ClearLieferantFilterCommand = new RelayICommand(
                        p => LieferantFilter != null,
                        p => LieferantFilter = null));
            }
        }

        private Lieferant _LieferantFilter;
        public Lieferant LieferantFilter {
            get {
                return _LieferantFilter;
            }
            set {
                _LieferantFilter = value;
                RaisePropertyChanged("LieferantFilter");
                // Nulling Items drops the rows loaded under the previous filter.
                Items = null;
            }
        }

        private RelayICommand _SelectLieferantFilterCommand;
        public ICommand SelectLieferantFilterCommand {
            get {
                return _SelectLieferantFilterCommand ?? (
                    _SelectLieferantFilterCommand = new RelayICommand(
                        p => {
                            LieferantAuswahlDialog dg = new LieferantAuswahlDialog();
                            // ShowDialog returns bool?, so only a confirmed dialog changes the
                            // filter; cancelling or closing keeps the current one.
                            if (dg.ShowDialog() == true) {
                                LieferantFilter = dg.SelectedItem;
                            }
                        }));
            }
        }

        protected override IWhereBuilder GetAdditionalWhere() {
            // The base conditions are always kept, and every added condition is combined with them
            // by AND.
            AndWhere whereClause = new AndWhere() {
                base.GetAdditionalWhere()
            };

            if (LieferantFilter != null) {
                whereClause.Add(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ID), Operator.Equals, LieferantFilter.ID));
            }
            if (!Blacklist.IsEmpty()) {
                // Adds an ID NOT IN condition, skipped for an empty list; for example, a blacklist
                // of {5, 7} leaves out exactly those two articles.
                whereClause.Add(InBuilder<long>.CreateFromMappableObject<Artikel>(nameof(Artikel.ID), Blacklist).IsNot());
            }
            return whereClause;
        }

        protected override SelectBuilder GetSelelectBuilder() {
            SelectBuilder selectCommand = ArtikelHelper.GetBaseSelectCommand();
            // Restricts the base select by the editor user's supplier limit on
            // Artikel.LieferantID, before any where conditions are applied.
            EditorUserHelper.AddSupplierLimit<Artikel>(selectCommand, nameof(Artikel.LieferantID));

            return selectCommand;
        }
    }
}
