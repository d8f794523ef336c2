/*
 * Backs the article search-and-edit window on top of the generic list edit view model. One of five
 * searches is picked by index. Its trimmed text becomes an extra WHERE condition, ANDed with the
 * base condition, and the select is limited by supplier. Changing the chosen search or its text
 * sets Items to null. Selecting an article sets SelectedValue to its ID and builds a new
 * variations view model for it. The bulk commands are created lazily and share delegates to the
 * selection, to Items and to the FillCommandRunning flag, and two of them also get a callback that
 * clears Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Artikel suchen und bearbeiten (Fenster ArtikelErstellenBearbeiten): die Artikelliste mit wählbarer Suche (SearchHandlers),
    /// die Variationen und Merkmale des gewählten Artikels und die Massenänderungen der Liste.
    /// </summary>
    class ArtikelErstellenBearbeitenViewModel : ListEditViewModel<EditorArtikel, long>
    {
        /// <summary>Eine Suche über die Artikel: ihr Name und der eingegebene Suchwert.</summary>
        public interface ISearch
        {
            /// <summary>
            /// Text shown for the search in the picker; SearchHandler also returns it from
            /// ToString.
            /// </summary>
            string Name { get; }
            /// <summary>
            /// The raw search text as typed, before trimming.
            /// </summary>
            string SelectedValueString { get; set; }
            /// <summary>
            /// The shown implementation returns null for blank text, so no search condition is
            /// built.
            /// </summary>
            IWhereBuilder GetWhere();
        }

        /// <summary>
        /// Pairs a display name with a function that turns the search text into a where builder.
        /// Each text change calls the callback passed in, which is SearchChanged for all five
        /// handlers.
        /// </summary>
        private class SearchHandler : NotifyBase, ISearch
        {
            /// <summary>
            /// Only ever receives trimmed, non-blank text, because GetWhere checks and trims before
            /// calling it.
            /// </summary>
            private readonly Func<string, IWhereBuilder> getWhere;
            private readonly Action changed;
            private string _SelectedValueString;

            public SearchHandler(string name, Func<string, IWhereBuilder> getWhere, Action changed)
            {
                Name = name;
                this.getWhere = getWhere;
                this.changed = changed;
            }

            public string Name { get; }

            public string SelectedValueString
            {
                get => _SelectedValueString;
                // There is no equality check, so assigning the same text again still raises the
                // notification and still clears the list through changed.
                set
                {
                    _SelectedValueString = value;
                    RaisePropertyChanged(nameof(SelectedValueString));
                    changed();
                }
            }

            /// <summary>
            /// For example, "  4711 " calls getWhere("4711"), while "   " or null returns null
            /// without calling it.
            /// </summary>
            public IWhereBuilder GetWhere() => string.IsNullOrWhiteSpace(SelectedValueString) ? null : getWhere(SelectedValueString.Trim());

            public override string ToString() => Name;
        }

        private FeldAuffüllenCopyCommand<EditorArtikel> _CopyFieldValueCommand;
        private FeldAuffüllenCommand<EditorArtikel> _FillCommand;
        /// <summary>
        /// Written by every bulk command through the b =&gt; FillCommandRunning = b callback, so
        /// the window can show that one is running.
        /// </summary>
        private bool _FillCommandRunning;
        private MerkmalFeldAuffüllenCommand<EditorArtikel, ArtikelMerkmal> _FillMerkmalCommand;
        private HauptgruppeVonWarengruppeAuffüllenCommand _HauptgruppeVonWarengruppeCommand;
        private MergeArtikelCommand<EditorArtikel> _MergeIntoCommand;
        private FeldAuffüllenReplaceArtikelName<EditorArtikel> _ReplaceCommand;
        /// <summary>
        /// Starts at 0, the name search, which GetNewAddItem checks for.
        /// </summary>
        private int _SearchHandlerIndex;
        private FeldToUpperCommand<EditorArtikel> _ToUpperCommand;
        private ArtikelVariationenListEditViewModel _Variationen;

        /// <summary>
        /// The list order fixes the indexes: 0 is name, then product code, supplier, SKU and GTIN.
        /// The first three filter columns of Artikel or Lieferant directly. SKU and GTIN go through
        /// VariationWhere, because those values live on the variations.
        /// </summary>
        public ArtikelErstellenBearbeitenViewModel()
        {
            // Wrapped read-only so the indexes used by SearchHandlerIndex cannot shift.
            SearchHandlers = new List<ISearch>
            {
                new SearchHandler(AppEx.AppFindString("name"), s => FilterHelper.ParseFilterExpression<Artikel>(nameof(Artikel.Name), s, true), SearchChanged),
                new SearchHandler(AppEx.AppFindString("productCode"), s => FilterHelper.ParseFilterExpression<Artikel>(nameof(Artikel.Artikelkennung), s, true), SearchChanged),
                new SearchHandler(AppEx.AppFindString("supplier"), s => FilterHelper.ParseFilterExpression<Lieferant>(nameof(Lieferant.Description), s, true), SearchChanged),
                new SearchHandler(AppEx.AppFindString("sku"), s => VariationWhere(nameof(ArtikelVariation.SKU), s), SearchChanged),
                new SearchHandler(AppEx.AppFindString("gtin"), s => VariationWhere(nameof(ArtikelVariation.GTIN), s), SearchChanged),
            }.AsReadOnly();
        }

        /// <summary>Die Suchen, aus denen SearchHandlerIndex eine wählt.</summary>
        public IList<ISearch> SearchHandlers { get; }

        public int SearchHandlerIndex
        {
            get => _SearchHandlerIndex;
            set
            {
                // Out-of-range values fall back to 0, so -1 or 7 selects the name search and
                // CurrentSearchHandler never indexes outside the list.
                _SearchHandlerIndex = value < 0 || value >= SearchHandlers.Count ? 0 : value;
                RaisePropertyChanged(nameof(SearchHandlerIndex));
                // CurrentSearchHandler is derived from the index, so it needs its own
                // notification.
                RaisePropertyChanged(nameof(CurrentSearchHandler));
                // The loaded rows belong to the previous search, so they are dropped.
                Items = null;
            }
        }

        public ISearch CurrentSearchHandler => SearchHandlers[SearchHandlerIndex];

        /// <summary>Die Variationen des gewählten Artikels.</summary>
        public ArtikelVariationenListEditViewModel Variationen
        {
            get => _Variationen;
            // Private; only the SelectedItem setter replaces it.
            private set
            {
                _Variationen = value;
                RaisePropertyChanged(nameof(Variationen));
            }
        }

        /// <summary>
        /// Restricted to four fields: Name, Zusatztext, AlternativName and Artikelkennung. Like
        /// every command below, it is built on first access and then reused.
        /// </summary>
        public ICommand CopyFieldValueCommand => _CopyFieldValueCommand ?? (_CopyFieldValueCommand = new FeldAuffüllenCopyCommand<EditorArtikel>(() => SelectedItem, () => Items, b => FillCommandRunning = b,
            nameof(Artikel.Name), nameof(Artikel.Zusatztext), nameof(Artikel.AlternativName), nameof(Artikel.Artikelkennung)));

        public ICommand FillCommand => _FillCommand ?? (_FillCommand = new FeldAuffüllenCommand<EditorArtikel>(() => SelectedItem, () => Items, b => FillCommandRunning = b));

        public bool FillCommandRunning
        {
            get => _FillCommandRunning;
            set
            {
                _FillCommandRunning = value;
                RaisePropertyChanged(nameof(FillCommandRunning));
            }
        }

        /// <summary>
        /// Besides the shared delegates, it gets a callback that sets Items to null after it works.
        /// </summary>
        public ICommand FillMerkmalCommand => _FillMerkmalCommand ?? (_FillMerkmalCommand = new MerkmalFeldAuffüllenCommand<EditorArtikel, ArtikelMerkmal>(() => SelectedItem, () => Items, () => Items = null, b => FillCommandRunning = b));

        public ICommand HauptgruppeVonWarengruppeCommand => _HauptgruppeVonWarengruppeCommand ?? (_HauptgruppeVonWarengruppeCommand = new HauptgruppeVonWarengruppeAuffüllenCommand(() => Items, () => Items = null, b => FillCommandRunning = b));

        /// <summary>
        /// Unlike the fill commands, it reports through IsLoading and can replace Items directly.
        /// </summary>
        public ICommand MergeIntoCommand => _MergeIntoCommand ?? (_MergeIntoCommand = new MergeArtikelCommand<EditorArtikel>(b => IsLoading = b, i => Items = i, () => Items));

        public ICommand ReplaceCommand => _ReplaceCommand ?? (_ReplaceCommand = new FeldAuffüllenReplaceArtikelName<EditorArtikel>(() => SelectedItem, () => Items, b => FillCommandRunning = b));

        public ICommand ToUpperCommand => _ToUpperCommand ?? (_ToUpperCommand = new FeldToUpperCommand<EditorArtikel>(() => SelectedItem, () => Items, b => FillCommandRunning = b));

        public override EditorArtikel SelectedItem
        {
            get => base.SelectedItem;
            set
            {
                // Set on the base first, then SelectedValue and Variationen are derived from it.
                base.SelectedItem = value;
                // For null, SelectedValue keeps its old value and only Variationen is cleared.
                if (value != null)
                    SelectedValue = value.ID;
                // A new instance is built on every assignment, even when the same article is
                // selected again.
                Variationen = value == null ? null : new ArtikelVariationenListEditViewModel(value);
            }
        }

        protected override IWhereBuilder GetAdditionalWhere()
        {
            // The search part is null when the search text is blank.
            return new AndWhere(base.GetAdditionalWhere(), CurrentSearchHandler.GetWhere());
        }

        /// <summary>
        /// Creates a new article: the user must first pick a supplier; if the dialog returns false
        /// or null, default is returned.
        /// </summary>
        protected override EditorArtikel GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var lad = new LieferantAuswahlDialog();
            if (!lad.ShowDialog().GetValueOrDefault())
                return default;

            var item = new EditorArtikel
            {
                LieferantID = lad.SelectedItem.ID,
                Name = (SearchHandlerIndex == 0 ? CurrentSearchHandler.SelectedValueString : null) ?? string.Empty,
            };
            // Inserts an empty StringSet within the caller's transaction and stores the value
            // ExecuteNonQuery returns as BeschreibungStringID.
            item.BeschreibungStringID = ctpair.ExecuteNonQuery(new StringSet().ToInsertBuilder(false));
            return item;
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            SelectBuilder selectCommand = ArtikelHelper.GetBaseSelectCommand();
            // Adds the user's supplier restriction on the LieferantID column to the shared base
            // select.
            EditorUserHelper.AddSupplierLimit<Artikel>(selectCommand, nameof(Artikel.LieferantID));
            return selectCommand;
        }

        /// <summary>Die Felder werden im Fenster am gewählten Artikel bearbeitet; Ändern speichert sie.</summary>
        protected override bool ModifyItem(EditorArtikel copy)
        {
            // Reports success without a dialog, because the fields are edited directly on the
            // selected article.
            return true;
        }

        private void SearchChanged()
        {
            Items = null;
        }

        /// <summary>Artikel, die eine Variation mit passendem Wert (Filterausdruck) haben.</summary>
        private static IWhereBuilder VariationWhere(string nameofProperty, string filter)
        {
            // Runs a query each time GetWhere is called for the SKU or GTIN search. It selects
            // matching variations, takes their IDArtikel values and removes duplicates. For
            // example, variations of articles 5, 5 and 9 give the ID list 5, 9.
            var ids = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlExecuteMapAll<List<ArtikelVariation>, ArtikelVariation>(new SelectBuilder
            {
                Fields = TableName.FromMappableObject<ArtikelVariation>(),
                From = TableName.FromMappableObject<ArtikelVariation>(),
                Where = FilterHelper.ParseFilterExpression<ArtikelVariation>(nameofProperty, filter, true)
            }).Select(v => v.IDArtikel).Distinct().ToList();

            // The article list is then filtered by Artikel.ID in that ID list.
            return InBuilder<long>.CreateFromMappableObject<Artikel>(nameof(Artikel.ID), ids);
        }
    }
}
