/*
 * Lists, filters and edits the variations of one article, and writes the changes to MySQL.
 * GetSelelectBuilder and GetAdditionalWhere turn the filter properties into the query. Every
 * filter setter, and the work after a bulk change, sets Items to null. The insert, update, delete
 * and modify overrides add extra database work around the base list editor: picture cleanup,
 * touching the article and its supplier, and copying to other articles of a series.
 * Element_PropertyChanged saves a few properties in the background as soon as they change. The
 * bulk commands share FillCommandRunning and report errors through the WPF dispatcher because they
 * run on pool threads.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    internal class ArtikelVariationenListEditViewModel : ListEditViewModel<EditorArtikelVariation, long>
    {
        /// <summary>
        /// Only changes to these seven properties trigger the background save in
        /// Element_PropertyChanged. A change to any other property of a listed variation is ignored
        /// by that handler.
        /// </summary>
        private readonly string[] SaveOnPropertyChanged = new string[] { nameof(EditorArtikelVariation.GTIN), nameof(EditorArtikelVariation.SKU), nameof(EditorArtikelVariation.SKU2), nameof(EditorArtikelVariation.Variationstext1), nameof(EditorArtikelVariation.Variationstext2), nameof(EditorArtikelVariation.Lieferantfarbe), nameof(EditorArtikelVariation.Variationskennung) };
        private FeldAuffüllenCopyCommand<ArtikelVariation> _CopyFieldValueCommand;
        private EditorDateRange _DateRangeAngelegt;
        private EditorDateRange _DateRangeAuslaufdatum;
        private EditorDateRange _DateRangeGeaendert;
        private string _FarbeFilter;
        private FeldAuffüllenCommand<EditorArtikelVariation> _FillCommand;
        private bool _FillCommandRunning;
        private MerkmalFeldAuffüllenCommand<EditorArtikelVariation, VariationsMerkmal> _FillMerkmalCommand;
        private string _GroesseFilter;
        private string _GTINFilter;
        private string _LieferantfarbeFilter;
        private MergeArtikelVariationCommand<EditorArtikelVariation> _MergeIntoCommand;
        private string _RatingFilter;
        private FeldAuffüllenReplaceArtikelName<EditorArtikelVariation> _ReplaceCommand;
        private string _SKU2Filter;
        private string _SKUFilter;
        private RelayICommand<EditorArtikelVariation> _SpecialFillCommandLieferantenFarbeFarbeCommand;
        private string _VariationskennungFilter;
        private RelayICommand _VariationSpecialSKU2FillCommand;
        private RelayICommand _VariationSpecialSKUFillCommand;
        private string _Variationstext1Filter;
        private string _Variationstext2Filter;

        /// <summary>
        /// The article given here fixes the scope of the whole view model. It limits the select to
        /// its variations, becomes IDArtikel of new items, feeds the SKU helpers and is updated in
        /// the same transaction as each variation update.
        /// </summary>
        public ArtikelVariationenListEditViewModel(EditorArtikel art)
        {
            Artikel = art;
        }

        public EditorArtikel Artikel { get; }

        public ICommand CopyFieldValueCommand
        {
            get
            {
                // Created on first access. The delegates read SelectedItem and Items when the
                // command runs, not when it is built, so they always see the current list. Copying
                // is limited to SKU, SKU2, Variationstext1 and Variationstext2.
                return _CopyFieldValueCommand ?? (_CopyFieldValueCommand = new FeldAuffüllenCopyCommand<ArtikelVariation>(() => SelectedItem,
                                                                                                                          () => Items,
                                                                                                                          (b) => FillCommandRunning = b,
                                                                                                                          nameof(EditorArtikelVariation.SKU), nameof(EditorArtikelVariation.SKU2), nameof(EditorArtikelVariation.Variationstext1), nameof(EditorArtikelVariation.Variationstext2)));
            }
        }

        public EditorDateRange DateRangeAngelegt
        {
            get
            {
                // The date range is created on first use. Its callback sets Items to null, like
                // the text filter setters do when their value changes. GetSelelectBuilder reads
                // all three ranges through these getters, so they always exist when the query is
                // built.
                return _DateRangeAngelegt ?? (_DateRangeAngelegt = new EditorDateRange(true, () => Items = null));
            }
        }

        public EditorDateRange DateRangeAuslaufdatum
        {
            get
            {
                return _DateRangeAuslaufdatum ?? (_DateRangeAuslaufdatum = new EditorDateRange(true, () => Items = null));
            }
        }

        public EditorDateRange DateRangeGeaendert
        {
            get
            {
                return _DateRangeGeaendert ?? (_DateRangeGeaendert = new EditorDateRange(true, () => Items = null));
            }
        }

        public string FarbeFilter
        {
            get
            {
                return _FarbeFilter;
            }

            // Same pattern in every filter setter: store the value, notify the binding, then set
            // Items to null. FarbeFilter and GroesseFilter are used in GetSelelectBuilder as
            // Merkmal filters. RatingFilter goes to the rating helper, and the text filters go to
            // GetAdditionalWhere.
            set
            {
                _FarbeFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public ICommand FillCommand
        {
            get
            {
                // Gets the selection and the list through delegates, and reports its running state
                // through FillCommandRunning.
                return _FillCommand ?? (_FillCommand = new FeldAuffüllenCommand<EditorArtikelVariation>(
                    () => SelectedItem,
                    () => Items, (b) => FillCommandRunning = b));
            }
        }

        /// <summary>
        /// Set by every fill, copy and replace command, and by the special colour and SKU fills.
        /// Those last two write it from a pool thread when they finish.
        /// </summary>
        public bool FillCommandRunning
        {
            get
            {
                return _FillCommandRunning;
            }

            set
            {
                _FillCommandRunning = value;
                RaisePropertyChanged();
            }
        }

        public ICommand FillMerkmalCommand
        {
            get
            {
                // Unlike FillCommand, it also gets a callback that sets Items to null, for use
                // after Merkmal rows have been changed.
                return _FillMerkmalCommand ??
                       (_FillMerkmalCommand = new MerkmalFeldAuffüllenCommand<EditorArtikelVariation, VariationsMerkmal>(() => SelectedItem, () => Items, () => Items = null, (b) => FillCommandRunning = b));
            }
        }
        public string GroesseFilter
        {
            get
            {
                return _GroesseFilter;
            }

            set
            {
                _GroesseFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }
        public string GTINFilter
        {
            get
            {
                return _GTINFilter;
            }

            set
            {
                _GTINFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public string LieferantfarbeFilter
        {
            get
            {
                return _LieferantfarbeFilter;
            }

            set
            {
                _LieferantfarbeFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public ICommand MergeIntoCommand
        {
            get
            {
                // The merge command gets setters for IsLoading and Items plus a getter for Items.
                // It can therefore show loading and replace the list itself, instead of sharing
                // FillCommandRunning.
                return _MergeIntoCommand ?? (_MergeIntoCommand = new MergeArtikelVariationCommand<EditorArtikelVariation>(
                    (b) => IsLoading = b,
                    (i) => Items = i,
                    () => Items
                ));
            }
        }

        public string RatingFilter
        {
            get
            {
                return _RatingFilter;
            }

            set
            {
                _RatingFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public ICommand ReplaceCommand
        {
            get
            {
                // Built with the same three delegates as FillCommand.
                return _ReplaceCommand ?? (_ReplaceCommand = new FeldAuffüllenReplaceArtikelName<EditorArtikelVariation>(() => SelectedItem,
                                                                                                                         () => Items,
                                                                                                                         (b) => FillCommandRunning = b));
            }
        }
        public string SKU2Filter
        {
            get
            {
                return _SKU2Filter;
            }

            set
            {
                _SKU2Filter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }
        public string SKUFilter
        {
            get
            {
                return _SKUFilter;
            }

            set
            {
                _SKUFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public ICommand SpecialFillCommandLieferantenFarbeFarbeCommand
        {
            get
            {
                // The command can run only for a variation that has both a supplier colour text
                // and a Farbe. The Action then sets that Farbe on every matching variation.
                return _SpecialFillCommandLieferantenFarbeFarbeCommand ??
                       (_SpecialFillCommandLieferantenFarbeFarbeCommand = new RelayICommand<EditorArtikelVariation>(new Predicate<EditorArtikelVariation>(
                                                                     (p) => p != null && p.Lieferantfarbe != null && p.Farbe != null),
                                                                     new Action<EditorArtikelVariation>((p) =>
                                       {
                                           // The COLOR assignment supplies the Merkmal type ID. It
                                           // keeps the delete below to colour Merkmale only, so
                                           // other Merkmale of the same variations stay untouched.
                                           var zuweisung = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.COLOR);
                                           // Answering No restricts the change to the variations
                                           // of the current article. Yes applies it to every
                                           // article of the same supplier. The dialog is shown on
                                           // the calling UI thread before any background work
                                           // starts.
                                           var executeOnSelection = MetroMessageBox.Show(AppEx.AppFindString("replaceAllColorsOnCurrentSupplierQuestion"), AppEx.AppFindString("color"), MetroMessageBoxButton.YesNo) == MessageBoxResult.No;
                                           FillCommandRunning = true;

                                           // The database work runs on a pool thread, so the UI
                                           // stays responsive while FillCommandRunning is true.
                                           Task.Run(() =>
                                        {
                                            try
                                            {
                                                try
                                                {
                                                    // Deletes and inserts share one transaction, so a
                                                    // failure part way leaves either the old or the new
                                                    // colour links. The exception then reaches the outer
                                                    // catch.
                                                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction((ctpair) =>
                                    {
                                        // Looks up the supplier of the variation's article,
                                        // because the match is "same supplier colour from the same
                                        // supplier".
                                        var supplierId = ctpair.ExecuteScalar<long>(new SelectBuilder()
                                        {
                                            Fields = Field.FromMappableObject<Artikel>(nameof(ArtikelBase.LieferantID), true),
                                            From = TableName.FromMappableObject<Artikel>(),
                                            Where = FieldValueComparer.FromMappableObject<Artikel>(nameof(IDObject.ID), Operator.Equal, p.IDArtikel)
                                        });

                                        // Finds the colour links to delete: VariationsMerkmal rows
                                        // of variations with the same Lieferantfarbe, whose
                                        // Merkmal has the colour type and whose article belongs to
                                        // the supplier. The Artikel join makes LieferantID usable
                                        // in the Where.
                                        var selectColorQuery = new SelectBuilder()
                                        {
                                            Fields = TableName.FromMappableObject<VariationsMerkmal>(),
                                            From = new JoinBuilder()
                                            {
                                                Left = new JoinBuilder()
                                                {
                                                    Left = JoinBuilder.FromMappableRelation<VariationsMerkmal, ArtikelVariation>(),
                                                    Join = Join.Left,
                                                    Right = TableName.FromMappableObject<Merkmal>(),
                                                    On = FieldComparer.FromMappableRelation<Merkmal, VariationsMerkmal>()
                                                },
                                                Join = Join.Left,
                                                Right = TableName.FromMappableObject<Artikel>(),
                                                On = FieldComparer.FromMappableRelation<Artikel, ArtikelVariation>()
                                            },
                                            Where = new AndWhere(FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, zuweisung.TypeID),
                                                                                         FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equal, p.Lieferantfarbe),
                                                                                         FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equal, supplierId))
                                        };

                                        // Adds the article ID condition, so only variations of p's
                                        // article are affected.
                                        if (executeOnSelection)
                                        {
                                            selectColorQuery.Where = new AndWhere(selectColorQuery.Where,
                                                                                  FieldValueComparer.FromMappableObject<Artikel>(nameof(IDObject.ID), Operator.Equal, p.IDArtikel));
                                        }

                                        // Each found link is removed with its own delete. The
                                        // deleted rows are exactly those the select returned.
                                        foreach (var rem in ctpair.ExecuteMapAll<List<VariationsMerkmal>, VariationsMerkmal>(selectColorQuery))
                                        {
                                            ctpair.ExecuteNonQuery(rem.ToDeleteBuilder());
                                        }

                                        // Selects the same set of variations again without the
                                        // colour join. Variations that had no colour link yet also
                                        // receive one below.
                                        var selectVariationQuery = new SelectBuilder()
                                        {
                                            Fields = TableName.FromMappableObject<ArtikelVariation>(),
                                            From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                                            Where = new AndWhere(FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equal, p.Lieferantfarbe),
                                                                                      FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equal, supplierId))
                                        };

                                        if (executeOnSelection)
                                        {
                                            selectVariationQuery.Where = new AndWhere(selectVariationQuery.Where,
                                                                                      FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.ID), Operator.Equal, p.IDArtikel));
                                        }

                                        // Example: if the supplier's articles hold 5 variations
                                        // with this supplier colour, their colour links are
                                        // deleted above and 5 new links, all to p.Farbe, are
                                        // inserted here.
                                        foreach (var variation in ctpair.ExecuteMapAll<List<ArtikelVariation>, ArtikelVariation>(selectVariationQuery))
                                        {
                                            var neueFarbe = new VariationsMerkmal
                                            {
                                                MerkmalID = p.Farbe.ID,
                                                ForeignKey = variation.ID
                                            };
                                            ctpair.ExecuteNonQuery(neueFarbe.ToInsertBuilder(true));
                                        }
                                    }, IsolationLevel.Unspecified, true);

                                                    // Reached only after the transaction returns without
                                                    // an exception. It sets Items to null, so the list
                                                    // no longer holds the rows as they were before the
                                                    // change.
                                                    Items = null;
                                                }
                                                finally
                                                {
                                                    // The finally block clears the busy flag even when
                                                    // the transaction throws. The outer catch then shows
                                                    // the error through the dispatcher, because this
                                                    // code is on a pool thread.
                                                    FillCommandRunning = false;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK));
                                            }
                                        });
                                       })));
            }
        }
        public string VariationskennungFilter
        {
            get
            {
                return _VariationskennungFilter;
            }

            set
            {
                _VariationskennungFilter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }
        public ICommand VariationSpecialSKU2FillCommand
        {
            get
            {
                // Both SKU fill commands share SpecialFillSku and differ only in the target
                // property and the helper that computes the value from the variation and the
                // current article.
                return _VariationSpecialSKU2FillCommand ?? (_VariationSpecialSKU2FillCommand = new RelayICommand((o) => SpecialFillSku(nameof(ArtikelVariation.SKU2), (ArtikelVariation item) => SKUHelper.GetSKU2(item, Artikel))));
            }
        }

        public ICommand VariationSpecialSKUFillCommand
        {
            get
            {
                return _VariationSpecialSKUFillCommand ?? (_VariationSpecialSKUFillCommand = new RelayICommand((o) => SpecialFillSku(nameof(ArtikelVariation.SKU), (ArtikelVariation item) => SKUHelper.GetSKU(item, Artikel))));
            }
        }
        public string Variationstext1Filter
        {
            get
            {
                return _Variationstext1Filter;
            }

            set
            {
                _Variationstext1Filter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        public string Variationstext2Filter
        {
            get
            {
                return _Variationstext2Filter;
            }

            set
            {
                _Variationstext2Filter = value;
                RaisePropertyChanged();
                Items = null;
            }
        }

        /// <summary>
        /// Every element the base adds to the list gets the background save handler. Without it,
        /// edits in the grid would not be written.
        /// </summary>
        public override bool ItemPreAdd(EditorArtikelVariation element, ObservableCollection<EditorArtikelVariation> list)
        {
            element.PropertyChanged += Element_PropertyChanged;
            return base.ItemPreAdd(element, list);
        }

        /// <summary>
        /// Picture rows that reference the variation are deleted first, in the same transaction as
        /// the base delete of the variation itself.
        /// </summary>
        protected override void DeleteItem(EditorArtikelVariation selectedItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            ctpair.ExecuteNonQuery(new DeleteBuilder()
            {
                TableName = TableName.FromMappableObject<VariationPicture>(),
                Where = FieldValueComparer.FromMappableObject<VariationPicture>(nameof(VariationPicture.ForeignKey), Operator.Equal, selectedItem.ID)
            });

            base.DeleteItem(selectedItem, ctpair);
        }

        /// <summary>
        /// Extends the base condition with one LIKE condition per text filter. Each helper call
        /// receives the column of the named property and the current filter value, and writes into
        /// the shared AndWhere.
        /// </summary>
        protected override IWhereBuilder GetAdditionalWhere()
        {
            var where = new AndWhere(base.GetAdditionalWhere());

            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.GTIN), GTINFilter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.SKU), SKUFilter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.SKU2), SKU2Filter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.Variationstext1), Variationstext1Filter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.Variationstext2), Variationstext2Filter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.Lieferantfarbe), LieferantfarbeFilter);
            FilterHelper.AddLikeWhereFrontBackWhitespaceBuilder<ArtikelVariation>(where, nameof(EditorArtikelVariation.Variationskennung), VariationskennungFilter);

            return where;
        }

        /// <summary>
        /// The new variation is bound to the current article and stamped with the current time and
        /// user. It gets the save handler directly, the same one ItemPreAdd attaches to loaded
        /// elements.
        /// </summary>
        protected override EditorArtikelVariation GetNewAddItem(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            var item = new EditorArtikelVariation
            {
                IDArtikel = Artikel.ID,
            };

            item.AddedAt = DateTime.Now;
            item.AddedBy = App.User.ID;

            item.PropertyChanged += Element_PropertyChanged;

            return item;
        }

        /// <summary>
        /// Selects all variation columns plus a correlated COUNT of VariationsMerkmal rows whose
        /// ForeignKey is the variation ID. The count is aliased to the column of AnzahlMerkmale, so
        /// mapping fills that property. Rows are limited to the current article and sorted by SKU,
        /// then SKU2, then supplier colour.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            var select = new SelectBuilder
            {
                Fields = new FieldCollection()
                {
                    TableName.FromMappableObject<ArtikelVariation>(),
                    new SubqueryField()
                    {
                        Select = new SelectBuilder()
                        {
                            Fields = Count.All,
                            From = TableName.FromMappableObject<VariationsMerkmal>(),
                            Where = FieldComparer.FromMappableObject<ArtikelVariation, VariationsMerkmal>(nameof(IDObject.ID), Operator.Equal, nameof(HasMerkmalBase.ForeignKey))
                        },
                        Alias = MappableObject.GetFieldByPropertyName<ArtikelVariation>(nameof(ArtikelVariation.AnzahlMerkmale))
                    }
                },
                From = TableName.FromMappableObject<ArtikelVariation>(),
                Where = FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.IDArtikel), Operator.Equal, Artikel.ID),
                OrderBy = new OrderByCollecion()
                {
                    OrderBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU), SortDirection.Ascending),
                    OrderBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.SKU2), SortDirection.Ascending),
                    OrderBy.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), SortDirection.Ascending)
                }
            };

            // GroesseFilter matches Merkmale of the VARIATIONSMERKMAL assignment and FarbeFilter
            // matches those of the COLOR assignment. Both are added straight to this select rather
            // than to GetAdditionalWhere.
            MerkmalFilterHelper.AddMerkmalFilter<VariationsMerkmal, ArtikelVariation>(select, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.VARIATIONSMERKMAL), GroesseFilter);
            MerkmalFilterHelper.AddMerkmalFilter<VariationsMerkmal, ArtikelVariation>(select, App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.COLOR), FarbeFilter);

            // Each range adds its condition on its own column: added, changed and Auslaufdatum.
            DateRangeAngelegt.AddWhereBuilder<ArtikelVariation>(nameof(IAddedChangedObject.AddedAt), select);
            DateRangeGeaendert.AddWhereBuilder<ArtikelVariation>(nameof(IAddedChangedObject.ChangedAt), select);
            DateRangeAuslaufdatum.AddWhereBuilder<ArtikelVariation>(nameof(ArtikelVariation.Auslaufdatum), select);

            RatableIDAddedChangedObjectHelper.AddRatingFilter<ArtikelVariation>(select, RatingFilter);

            return select;
        }

        /// <summary>
        /// After the base insert, the new variation can be copied to every other article that
        /// shares the article's Merkmal3. This is how the series feature is applied on insert.
        /// </summary>
        protected override void InsertItem(EditorArtikelVariation newItem, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            base.InsertItem(newItem, ctpair);

            // Without a non-empty Merkmal3, or with series features off, the insert ends after the
            // base step.
            if (Artikel.Merkmal3 == null || Artikel.Merkmal3.IsEmpty || App.Features.SeriesFeatures == false)
                return;

            // Selects the IDs of all other articles that have the Merkmal3. The NotEquals
            // condition keeps the current article out, so the new variation is not inserted twice
            // there.
            var list = ctpair.ExecuteMapAll<List<Artikel>, Artikel>(MerkmalFilterHelper.AddHasMerkmalFilter<ArtikelMerkmal, Artikel>(new SelectBuilder()
            {
                Fields = Field.FromMappableObject<Artikel>("ID", true),
                From = TableName.FromMappableObject<Artikel>(),
                Where = FieldValueComparer.FromMappableObject<Artikel>("ID", Operator.NotEquals, Artikel.ID),
            }, Artikel.Merkmal3.ID));

            // The question is asked only when at least one other article exists. It is shown
            // directly, not through the dispatcher.
            if (list.Count == 0 || MetroMessageBox.Show(AppEx.AppFindString("createVariationXOnEverySeriesYQuestion"), AppEx.AppFindString("variation"), MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            var insertList = new List<ArtikelVariation>();

            foreach (var item in list)
            {
                // Each copy takes all properties of the new variation and changes only IDArtikel.
                // With 3 series articles, 3 copies go to the database in one ExecuteNonQuery call
                // at the end.
                var artVariation = newItem.CloneProperties<EditorArtikelVariation>();

                artVariation.IDArtikel = item.ID;
                insertList.Add(artVariation);
            }

            ctpair.ExecuteNonQuery(insertList.ToInsertBuilder(false));
        }

        /// <summary>
        /// Opens the edit dialog on the copy. A dialog result of false, or null when the window is
        /// closed, makes GetValueOrDefault return false, and the method reports no change.
        /// </summary>
        protected override bool ModifyItem(EditorArtikelVariation copy)
        {
            var m = new ArtikelVariationBearbeiten(copy, Artikel);
            if (!m.ShowDialog().GetValueOrDefault())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both sub view models are set to null after every edit, whether it succeeded or not.
        /// </summary>
        protected override void PostUpdate(EditorArtikelVariation item, bool editSuccessfull)
        {
            item.MerkmaleViewModel = null;
            item.PictureViewModel = null;
        }

        protected override void UpdateItem(EditorArtikelVariation original, EditorArtikelVariation copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair)
        {
            // The dialog path always asks for series propagation. The background save reaches this
            // same override too, so both paths pass true.
            UpdateItem(original, copy, ctpair, true);
        }

        protected override void UpdateOldItemAfterUpdate(EditorArtikelVariation old, EditorArtikelVariation copy)
        {
            // The handler is detached while the base copies values into the old item. Otherwise
            // each copied property in SaveOnPropertyChanged would start another background save of
            // the same data. It is attached again afterwards.
            old.PropertyChanged -= Element_PropertyChanged;
            base.UpdateOldItemAfterUpdate(old, copy);
            old.PropertyChanged += Element_PropertyChanged;
        }

        private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The pattern variable is named var here. Senders that are not variations are ignored.
            if (!(sender is EditorArtikelVariation var))
                return;

            if (SaveOnPropertyChanged.Contains(e.PropertyName))
            {
                Task.Run(() =>
                {
                    try
                    {
                        // The clone keeps the current values, and the changed field is then set to
                        // its type default. The old item therefore differs from the live one in
                        // that field, and the update sees it as changed. Example: after editing
                        // Variationstext1, the clone's Variationstext1 is null while the live item
                        // holds the new text.
                        var old = var.CloneProperties<EditorArtikelVariation>();
                        var field = MappableObject.GetMap(old.GetType()).FindFieldByPropertyName(e.PropertyName, false);

                        old.Map(new Dictionary<string, object>()
                        {
                            { field.Name, TypeExtension.GetDefaultValue(field.Property.PropertyType) }
                        });

                        // Ratings and changed info are set on the live item only after cloning.
                        // The clone keeps the previous values, so these fields also appear among
                        // the differences.
                        var.RefreshRatings();
                        var.SetChangedInfo(App.User);

                        // Each property change is saved in its own transaction on a pool thread,
                        // through the private UpdateItem overload path.
                        ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction((ctpair) =>
                        {
                            UpdateItem(old, var, ctpair);
                        }, IsolationLevel.Unspecified, true);
                    }
                    catch (Exception ex)
                    {
                        // Errors are shown through the dispatcher because this code is not on the
                        // UI thread.
                        Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK));
                    }
                });
            }
        }

        /// <summary>
        /// The three-button question offers: fill only empty fields, fill all, or cancel. Yes is
        /// passed to the helper as true and the other non-cancel answer as false.
        /// </summary>
        private void SpecialFillSku(string nameofProperty, Func<ArtikelVariation, string> getSKUValue)
        {
            var overrideQuestionResult = MetroMessageBox.Show(AppEx.AppFindString("setIfFieldIsEmptyOrAllQuestion"), AppEx.AppFindString("error"), MetroMessageBoxButton.JustYesNoCancel,
                                                              null, WindowStartupLocation.CenterOwner, true, false, null, null, AppEx.AppFindString("justEmpty"), AppEx.AppFindString("all"));

            if (overrideQuestionResult == MessageBoxResult.Cancel)
            {
                return;
            }

            // The flag is set on the UI thread before the task starts, and is cleared at the end
            // of the task after success or failure.
            FillCommandRunning = true;

            Task.Run(() =>
            {
                try
                {
                    SKUHelper.SpecialFillSku(Items, nameofProperty, overrideQuestionResult == MessageBoxResult.Yes, getSKUValue);
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"), MetroMessageBoxButton.OK,
                             null, WindowStartupLocation.CenterOwner, true, false, null, null, null, null));
                    // Items is set to null only after an error, once the message box has been
                    // dispatched.
                    Items = null;
                }

                FillCommandRunning = false;
            });
        }

        /// <summary>
        /// Every variation update also stamps and rewrites the owning article, and sets the
        /// supplier's LastProductUpdate to now. All of this happens in the caller's transaction.
        /// </summary>
        private void UpdateItem(EditorArtikelVariation oldItem, EditorArtikelVariation copy, ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, bool updateSeriesItems)
        {
            base.UpdateItem(oldItem, copy, ctpair);

            Artikel.SetChangedInfo(App.User);
            Artikel.RefreshRatings();
            ctpair.ExecuteNonQuery(Artikel.ToUpdateBuilder(false));
            ctpair.ExecuteNonQuery(new UpdateBuilder()
            {
                SetList = KeyValuePair.FromMappableObject<Lieferant>(nameof(Lieferant.LastProductUpdate), DateTime.Now, true),
                TableName = TableName.FromMappableObject<Lieferant>(),
                Where = FieldValueComparer.FromMappableObject<Lieferant>(nameof(IDObject.ID), Operator.Equal, Artikel.LieferantID)
            });

            // Without propagation requested, or with series features off, nothing more happens.
            if (!updateSeriesItems || App.Features.SeriesFeatures == false)
                return;

            var changes = oldItem.GetChanged(copy);

            // GTIN, SKU and SKU2 are removed from the changes, so these identifiers are never
            // copied to the related series variations.
            foreach (var notSavedProp in new[] { nameof(ArtikelVariation.GTIN), nameof(ArtikelVariation.SKU), nameof(ArtikelVariation.SKU2) })
            {
                var field = MappableObject.GetFieldByPropertyName<EditorArtikelVariation>(notSavedProp);

                if (changes.ContainsKey(field))
                {
                    changes.Remove(field);
                }
            }

            // auch nicht change tracking bei series items
            var nonChangeFields = new[] { nameof(ArtikelVariation.ChangedAt), nameof(ArtikelVariation.ChangedBy), nameof(ArtikelVariation.Rating), nameof(ArtikelVariation.MaxRating) };
            // The property names are replaced in place by their field names, because the keys of
            // changes are field names and are compared with these below.
            for (int i = 0; i < nonChangeFields.Length; i++)
            {
                nonChangeFields[i] = MappableObject.GetFieldByPropertyName<EditorArtikelVariation>(nonChangeFields[i]);
            }

            // Bookkeeping fields do not count as a change. They are only counted here, not
            // removed, so they are still copied by Map below. Example: a background save of SKU
            // leaves only ChangedAt, ChangedBy and ratings once SKU is removed. The count is 0 and
            // no question appears, while a Variationstext1 edit counts 1.
            var actualChanges = 0;

            foreach (var c in changes)
            {
                if (!nonChangeFields.Contains(c.Key))
                    actualChanges++;
            }

            if (actualChanges == 0)
                return;

            var seriesItems = oldItem.GetRelatedSeriesItems<ArtikelVariation>(ctpair);

            // The question goes through the dispatcher because this method also runs on pool
            // threads from Element_PropertyChanged. With no related series items, nothing is
            // asked.
            if (seriesItems.Count == 0 || Application.Current.Dispatcher.Invoke(() => MetroMessageBox.Show(AppEx.AppFindString("changeXVariationsOfSeriesYQuestion"), AppEx.AppFindString("variations"), MetroMessageBoxButton.YesNo)) != MessageBoxResult.Yes)
                return;

            // Every remaining change, bookkeeping fields included, is mapped onto each series
            // variation, which is then updated in the same transaction.
            foreach (var av in seriesItems)
            {
                av.Map(changes);
                ctpair.ExecuteNonQuery(av.ToUpdateBuilder(false));
            }
        }
    }
}
