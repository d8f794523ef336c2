/*
 * Lists selectable article variations, filtered by an optional article, an optional supplier and a
 * list of variation IDs to exclude. Choosing through the selection dialogs keeps article and
 * supplier consistent: picking one that belongs to a different partner clears the other. Every
 * change to either selection clears Items, so the list is queried again using the filter built in
 * GetSelelectBuilder.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class ArtikelVariationenListViewModel : ListViewModel<AuswahlArtikelVariation, long>
    {

        /// <summary>
        /// The blacklist holds variation IDs that are left out of the results.
        /// </summary>
        public ArtikelVariationenListViewModel(IEnumerable<long> blacklist)
        {
            Blacklist = blacklist;
        }

        public IEnumerable<long> Blacklist { get; }

        private RelayICommand _ClearArtikelCommand;
        /// <summary>
        /// Enabled only while an article is selected; clearing it also resets Items through the
        /// setter.
        /// </summary>
        public ICommand ClearArtikelCommand => _ClearArtikelCommand ?? (_ClearArtikelCommand = new RelayICommand(
            (p) => SelectedArtikel!=null,
            (p) => SelectedArtikel = null));

        private RelayICommand _ClearLieferantCommand;
        public ICommand ClearLieferantCommand => _ClearLieferantCommand ?? (_ClearLieferantCommand = new RelayICommand(
            (p) => SelectedLieferant != null,
            (p) => SelectedLieferant = null));

        private RelayICommand _SelectArtikelCommand;
        public ICommand SelectArtikelCommand => _SelectArtikelCommand ?? (_SelectArtikelCommand = new RelayICommand(
            (p) => {
                var dlg = new ArtikelAuswahlDialog();
                // Cancelling the dialog leaves both selections unchanged.
                if (dlg.ShowDialog() != true) return;
                // If the chosen article belongs to another supplier, the supplier filter is
                // dropped so the two filters cannot contradict each other. For example, with
                // supplier 5 selected and an article whose LieferantID is 7, the supplier is
                // cleared.
                if (SelectedLieferant != null && SelectedLieferant.ID != dlg.SelectedItem.LieferantID) SelectedLieferant = null;
                // The article is set after the supplier check; each setter clears Items, so the
                // list may be reset twice.
                SelectedArtikel = dlg.SelectedItem;
            }));


        private Artikel _SelectedArtikel;
        public Artikel SelectedArtikel
        {
            get 
            { 
                return _SelectedArtikel; 
            }
            set 
            { 
                _SelectedArtikel = value;
                RaisePropertyChanged(nameof(SelectedArtikel));
                Items = null;
            }
        }
        private Lieferant _SelectedLieferant;
        public Lieferant SelectedLieferant
        {
            get
            {
                return _SelectedLieferant;
            }
            set
            {
                _SelectedLieferant = value;
                RaisePropertyChanged(nameof(SelectedLieferant));
                Items = null;
            }
        }


        private RelayICommand _SelectLieferantCommand;
        public ICommand SelectLieferantCommand => _SelectLieferantCommand ?? (_SelectLieferantCommand = new RelayICommand(
            (p) => {
                var dlg = new LieferantAuswahlDialog();
                if (dlg.ShowDialog() != true) return;
                // This mirrors the article dialog: an article from a different supplier than the
                // one chosen is cleared.
                if (SelectedArtikel != null && SelectedArtikel.LieferantID != dlg.SelectedItem.ID) SelectedArtikel = null;
                SelectedLieferant = dlg.SelectedItem;
            }));

        protected override SelectBuilder GetSelelectBuilder()
        {
            // Every condition added below is combined with AND in this one filter.
            AndWhere filter = new AndWhere();

            SelectBuilder select = AuswahlArtikelVariation.GetBaseSelectCommand();
            select.Where = filter;

            if (SelectedArtikel != null) filter.Add(FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.ID), Operator.Equals, SelectedArtikel.ID));

            if (SelectedLieferant != null) filter.Add(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ID), Operator.Equals, SelectedLieferant.ID));

            // Excludes blacklisted variation IDs with a negated IN condition, added only when the
            // blacklist has entries.
            if (!Blacklist.IsEmpty()) filter.Add(InBuilder<long>.CreateFromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), Blacklist).IsNot());

            return select;
        }



    }
}
