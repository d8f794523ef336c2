/*
 * Loads seller data rows grouped by GTIN, filters them and writes chosen values back to PIM.
 * LoadCommand reads the rows of the selected files from the database and keeps GTINs found in at
 * least PresentInAtLeastFiles files. It merges those rows into one VerkauferGTINVariations per
 * GTIN, then fills in the article and variation values already stored in PIM. Items holds the
 * loaded set; FilteredItems is derived from it on first read, and setting Items or any filter
 * resets it to null so the next read rebuilds it. Two Stats objects count over Items and
 * FilteredItems and drop their cached counts when the matching property change is raised.
 * ImportCommand writes the selected most-used file values of the filtered rows to the article,
 * variation and Merkmal tables, one transaction per GTIN, and then runs LoadCommand again.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Tools;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.VerkauferdatenImport.DB;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using static de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// The setters form a chain: PresentInAtLeastFiles clears Items, Items clears FilteredItems,
    /// and each raised property name lets the matching Stats counters drop their cached values.
    /// </summary>
    class VerkauferDatenRowListViewModel : NotifyBase
    {

        /// <summary>
        /// Count computed lazily over one of the view model's collections; Load produces the value
        /// and Clear discards it whenever the watched collection property changes, so a later load
        /// counts the new collection.
        /// </summary>
        public class AsyncLazyCount : AsyncLazyBase<long?>
        {
            /// <summary>
            /// Supplies the collection when the count is loaded, not when the counter is built, so
            /// the counter sees whatever Items or FilteredItems instance is current at that moment.
            /// </summary>
            public delegate IEnumerable<VerkauferGTINVariations> GetItemsFunc();

            private readonly GetItemsFunc getItems;
            /// <summary>
            /// Load counts exactly the items for which this returns true.
            /// </summary>
            private readonly Predicate<VerkauferGTINVariations> countPredicate;

            /// <summary>
            /// Returns true so the cached count may be discarded when the watched collection
            /// changes.
            /// </summary>
            public override bool CanClear { get => true; }

            /// <summary>
            /// Name of the view-model property whose change invalidates the count, as passed by the
            /// constructor of the view model, "Items" or "FilteredItems".
            /// </summary>
            private readonly string itemsPropertyName;

            public AsyncLazyCount(VerkauferDatenRowListViewModel vModel, string itemsPropertyName, GetItemsFunc getItems, Predicate<VerkauferGTINVariations> countPredicate)
            {
                this.itemsPropertyName = itemsPropertyName;
                this.getItems = getItems;
                this.countPredicate = countPredicate;

                // With a null view model no handler is attached, so property changes never clear
                // this count.
                if (vModel != null)
                    vModel.PropertyChanged += VModel_PropertyChanged;
            }

            private void VModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // A null or empty property name stands for a change of every property, so it
                // clears too; changes of other properties leave the cached count alone.
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == this.itemsPropertyName)
                    Clear();
            }

            protected override long? Load()
            {
                // For the filtered statistics this call reads FilteredItems, whose getter builds
                // the filtered list if it is not built yet.
                var items = getItems();

                // Before the first load Items is null, so the count stays null rather than
                // becoming zero.
                if (items == null)
                    return null;

                // Counts by enumerating the whole collection: 10 items of which 4 match the
                // predicate give 4.
                return items.Count(i => this.countPredicate(i));
            }
        }

        /// <summary>
        /// Groups five counters over the same collection, all cleared by the same property name.
        /// </summary>
        public class Stats
        {
            public Stats(VerkauferDatenRowListViewModel vModel, string itemsPropertyName, AsyncLazyCount.GetItemsFunc getItems)
            {
                this.CountAllVariations = new AsyncLazyCount(vModel, itemsPropertyName, getItems, (i) => { return true; });
                this.CountKnownVariations = new AsyncLazyCount(vModel, itemsPropertyName, getItems, (i) => { return i.HasPimData; });
                // HasPimData is a plain bool here, so each item falls into exactly one of known
                // and unknown: with 10 items of which 4 have PIM data, known is 4, unknown is 6
                // and all is 10.
                this.CountUnknownVariations = new AsyncLazyCount(vModel, itemsPropertyName, getItems, (i) => { return i.HasPimData == false; });
                this.CountWithRecommendation = new AsyncLazyCount(vModel, itemsPropertyName, getItems, (i) => { return i.HasRecommendation == true; });
                this.CountWithoutRecommendation = new AsyncLazyCount(vModel, itemsPropertyName, getItems, (i) => { return i.HasRecommendation == false; });
            }

            public AsyncLazyCount CountAllVariations { get; }
            public AsyncLazyCount CountKnownVariations { get; }
            public AsyncLazyCount CountUnknownVariations { get; }
            public AsyncLazyCount CountWithRecommendation { get; }
            public AsyncLazyCount CountWithoutRecommendation { get; }

        }

        /// <summary>
        /// Ties the enabled state of LoadCommand to the file list and creates one Stats per
        /// collection, each watching its own property name.
        /// </summary>
        public VerkauferDatenRowListViewModel(VerkauferDatenFileListEditViewModel verkauferFilesViewModel)
        {
            this.VerkauferFilesViewModel = verkauferFilesViewModel;

            // LoadCommand is enabled only while the file list has items, so its enabled state is
            // re-evaluated whenever the file list reports a change of its loading state.
            this.VerkauferFilesViewModel.IsLoadingChanged += (s, e) =>
            {
                this.LoadCommand.UpdateCanExecute();
            };

            // The lambdas read the property on each load, so later reassignments of Items or
            // FilteredItems are counted without building new Stats.
            this.StatsItems = new Stats(this, "Items", () => { return this.Items; });
            this.StatsFilteredItems = new Stats(this, "FilteredItems", () => { return this.FilteredItems; });
        }

        public VerkauferDatenFileListEditViewModel VerkauferFilesViewModel { get; }

        /// <summary>
        /// Counters over all loaded GTIN groups, cleared when Items changes.
        /// </summary>
        public Stats StatsItems { get; }

        /// <summary>
        /// Counters over the filtered list, cleared when FilteredItems changes.
        /// </summary>
        public Stats StatsFilteredItems { get; }

        /// <summary>
        /// Null until a load completes, and set to null again whenever PresentInAtLeastFiles
        /// changes.
        /// </summary>
        private ObservableCollection<VerkauferGTINVariations> _Items;
        public ObservableCollection<VerkauferGTINVariations> Items
        {
            get => this._Items;
            set
            {
                this._Items = value;
                this.RaisePropertyChanged(nameof(Items));
                // IsNotLoaded is derived from Items and has no setter, so its change has to be
                // raised here.
                this.RaisePropertyChanged(nameof(IsNotLoaded));
                // Discards the old filtered list; because that setter raises FilteredItems, the
                // filtered counters clear and the next read filters the new Items.
                this.FilteredItems = null;
            }
        }

        /// <summary>
        /// Siehe <see cref="VerkauferDatenRowView.xaml"/>
        /// </summary>
        public bool IsNotLoaded => this.Items == null;

        /// <summary>
        /// Cache of the filter result; null means it must be rebuilt from Items on the next read.
        /// </summary>
        private ObservableCollection<VerkauferGTINVariations> _FilteredItems;
        /// <summary>
        /// Siehe <see cref="VerkauferDatenRowView.xaml"/>
        /// </summary>
        public ObservableCollection<VerkauferGTINVariations> FilteredItems
        {
            get
            {
                // Builds only when the cache is empty and data exists; with Items null the getter
                // returns null, so IsFilteredItemsLoaded is false and ImportCommand stays
                // disabled.
                if (this._FilteredItems == null && this.Items != null)
                {
                    var filtered = new ObservableCollection<VerkauferGTINVariations>();

                    foreach (var item in this.Items)
                    {
                        // Each nullable flag is ignored when null; otherwise the item's value must
                        // equal it. For example, FilterOnlyIfGTINIsKnownByPim = false keeps only
                        // GTINs without PIM data. The text filters below can only turn add from
                        // true to false.
                        var add = (this.FilterOnlyIfGTINIsKnownByPim == null || this.FilterOnlyIfGTINIsKnownByPim == item.HasPimData)
                            & (this.FilterOnlyWithRecommendedChanges == null || this.FilterOnlyWithRecommendedChanges == item.HasRecommendation);

                        // Text filters compare against the value currently stored in PIM, not
                        // against the values found in the files, because they go through the
                        // VariationField overload of FilterValue.
                        FilterValue(this.FilterArtikelName, item.ArtikelName, ref add);
                        FilterValue(this.FilterZusatztext, item.Zusatztext, ref add);
                        FilterValue(this.FilterLieferantenfarbe, item.Lieferantenfarbe, ref add);
                        FilterValue(this.FilterMM1KT, item.MM1KT, ref add);
                        FilterValue(this.FilterMM2KT, item.MM2KT, ref add);
                        FilterValue(this.FilterMM3KT, item.MM3KT, ref add);
                        FilterValue(this.FilterMM4KT, item.MM4KT, ref add);
                        FilterValue(this.FilterMM5KT, item.MM5KT, ref add);
                        FilterValue(this.FilterMM6KT, item.MM6KT, ref add);
                        FilterValue(this.FilterMM7KT, item.MM7KT, ref add);
                        FilterValue(this.FilterMM8KT, item.MM8KT, ref add);
                        FilterValue(this.FilterMM9KT, item.MM9KT, ref add);
                        FilterValue(this.FilterMM1LT, item.MM1LT, ref add);
                        FilterValue(this.FilterMM2LT, item.MM2LT, ref add);
                        FilterValue(this.FilterMM3LT, item.MM3LT, ref add);
                        FilterValue(this.FilterMM4LT, item.MM4LT, ref add);
                        FilterValue(this.FilterMM5LT, item.MM5LT, ref add);
                        FilterValue(this.FilterMM6LT, item.MM6LT, ref add);
                        FilterValue(this.FilterMM7LT, item.MM7LT, ref add);
                        FilterValue(this.FilterMM8LT, item.MM8LT, ref add);
                        FilterValue(this.FilterMM9LT, item.MM9LT, ref add);

                        if (add)
                            filtered.Add(item);
                    }

                    // The cache is set before any event is raised, so handlers that read
                    // FilteredItems again get this list instead of starting another build.
                    this._FilteredItems = filtered;
                    this.RaisePropertyChanged(nameof(IsFilteredItemsLoaded));
                    // ImportCommand depends on IsFilteredItemsLoaded, which has just become true.
                    this.ImportCommand.UpdateCanExecute();
                }

                return this._FilteredItems;
            }
            set
            {
                this._FilteredItems = value;
                this.RaisePropertyChanged(nameof(FilteredItems));
                // FilterOnlyWithRecommendedChanges is raised on every reset of the filtered list,
                // so controls bound to it refresh together with the list.
                this.RaisePropertyChanged(nameof(FilterOnlyWithRecommendedChanges));
                this.RaisePropertyChanged(nameof(IsFilteredItemsLoaded));
                this.ImportCommand.UpdateCanExecute();
            }
        }

        /// <summary>
        /// Siehe <see cref="VerkauferDatenRowView.xaml"/>
        /// </summary>
        public bool IsFilteredItemsLoaded
        {
            // Reading FilteredItems here runs the lazy filter, so this is true whenever Items is
            // not null, even if the list has not been shown yet.
            get => this.FilteredItems != null;
        }


        #region PresentInAtLeasts

        /// <summary>
        /// Minimum number of distinct selected files a GTIN must appear in to be loaded; defaults
        /// to 2.
        /// </summary>
        private int _PresentInAtLeastFiles = 2;
        public int PresentInAtLeastFiles
        {
            get
            {
                // Values below 1 are raised to 1 when read, so a bound value of 0 or -3 is used as
                // 1 in the HAVING clause of LoadGroupedFileData.
                if (1 > this._PresentInAtLeastFiles)
                    this._PresentInAtLeastFiles = 1;

                return this._PresentInAtLeastFiles;
            }
            set
            {
                this._PresentInAtLeastFiles = value;
                this.RaisePropertyChanged(nameof(PresentInAtLeastFiles));
                // The loaded data was built with the old threshold, so it is dropped; LoadCommand
                // must run again to fill Items.
                this.Items = null;
            }
        }

        #endregion
        #region ImportCommand

        private RelayICommand _ImportCommand;
        /// <summary>
        /// Created on first access and enabled while the filtered list exists.
        /// </summary>
        public RelayICommand ImportCommand
        {
            get
            {
                if (this._ImportCommand == null)
                    this._ImportCommand = new RelayICommand(p => this.IsFilteredItemsLoaded, _ =>
                    {
                        // Takes the filtered list as it stands at execution time; the import walks
                        // exactly these items even if a filter change replaces FilteredItems while
                        // the dialog runs.
                        var items = this.FilteredItems;

                        // An empty filter result returns before the settings dialog is shown.
                        if (items.IsEmpty())
                            return;

                        var importSettings = new ImportSettingsWindow();

                        // ShowDialog returns a nullable bool; only true starts the import, while
                        // false or null does nothing.
                        if (importSettings.ShowDialog() == true)
                        {
                            ProgressDialog.Show((dlg, d) =>
                            {
                                // Progress counts one step per GTIN; Increment runs before the
                                // item's work, so the value includes the item being processed.
                                dlg.Max = items.Count;
                                dlg.IsIndeterminate = false;
                                dlg.CanCancel = true;

                                foreach (var item in items)
                                {
                                    dlg.Increment();
                                    dlg.Message = $"GTIN: {item.GTIN}";

                                    // Each GTIN gets its own transaction on con, so the rollback
                                    // on cancel below undoes only the current item's writes; items
                                    // finished earlier are not undone.
                                    SqlUseTransaction(con =>
                                    {
                                        // Article-level columns to update; a column is added only
                                        // when ImportMerkmal accepts its field.
                                        var kvps = new KeyValuePairCollection();

                                        ImportStrings<ArtikelBase>(importSettings.ImportArtikelName, kvps, nameof(ArtikelBase.Name), item.ArtikelName);
                                        ImportStrings<ArtikelBase>(importSettings.ImportZusatztext, kvps, nameof(ArtikelBase.Zusatztext), item.Zusatztext);

                                        // Variation-level columns go in a separate list because
                                        // they update a different table under a different ID.
                                        var varKvps = new KeyValuePairCollection();

                                        ImportStrings<ArtikelVariationBase>(importSettings.ImportLieferantfarbe, varKvps, nameof(ArtikelVariationBase.Lieferantfarbe), item.Lieferantenfarbe);

                                        // No UPDATE is sent when no article column was selected or
                                        // the GTIN has no article in PIM.
                                        if (kvps.IsEmpty() == false && item.PimArtikelID != null)
                                        {
                                            var updater = new UpdateBuilder()
                                            {
                                                SetList = kvps,
                                                TableName = TableName.FromMappableObject<ArtikelBase>(),
                                                Where = FieldValueComparer.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.ID), Operator.Equal, item.PimArtikelID)
                                            };

                                            con.ExecuteNonQuery(updater);
                                        }

                                        // Same rule for the variation: nothing is written without
                                        // selected columns and a PIM variation ID.
                                        if (varKvps.IsEmpty() == false && item.PimVariationID != null)
                                        {
                                            var updater = new UpdateBuilder()
                                            {
                                                SetList = varKvps,
                                                TableName = TableName.FromMappableObject<ArtikelVariationBase>(),
                                                Where = FieldValueComparer.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.ID), Operator.Equal, item.PimVariationID)
                                            };

                                            con.ExecuteNonQuery(updater);
                                        }

                                        // Replaces the Merkmal of one configured type on an
                                        // article or variation with the Merkmal whose short code
                                        // is the most-used file value of kt. It returns without
                                        // writing when there is no PIM ID, when the field is not
                                        // to be imported, when the type has no assignment in the
                                        // settings, or when the Merkmal is unknown and may not be
                                        // created. It uses con, so its statements run in the
                                        // current item's transaction.
                                        void ImportMM<THasMerkmal>(bool? mode, long? artOrVariationID, VariationField kt, VariationField lt, MERKMALTYPE type) where THasMerkmal : HasMerkmalBase, new()
                                        {
                                            if (artOrVariationID == null)
                                                return;

                                            {
                                                // Applies the same import gate as the plain string
                                                // columns, to the short-code field kt.
                                                if (ImportMerkmal(mode, kt) == false)
                                                    return;

                                                // The type ID comes from the application settings; a
                                                // Merkmal slot with no assignment is skipped without
                                                // a message.
                                                var typeId = App.CurrentSettings.GetMerkmalZuweisung(type)?.TypeID;

                                                if (typeId == null)
                                                    return;

                                                // Looks up an existing Merkmal by exact type and
                                                // short code.
                                                var merkmal = con.ExecuteMapSingle<MerkmalBase>(new SelectBuilder()
                                                {
                                                    Fields = Field.All,
                                                    From = TableName.FromMappableObject<MerkmalBase>(),
                                                    Where = new AndWhere()
                                                {
                                                    FieldValueComparer.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.MerkmalTypeID), Operator.Equal, typeId), // Type shall match
                                                    FieldValueComparer.FromMappableObject<MerkmalBase>(nameof(MerkmalBase.ShortCutIM32), Operator.Equal, kt.MostUsedInFiles.Value),
                                                 }
                                                });
                                                
                                                if (merkmal == null)
                                                {
                                                    // A new Merkmal takes its name from lt, so it is
                                                    // created only when lt exists, its most-used value
                                                    // is not empty, and the import settings allow
                                                    // creating unknown Merkmale.
                                                    if (lt == null || lt.IsEmptyValue(lt?.MostUsedInFiles?.Value) == true || importSettings.CreateUnknownMerkmale == false)
                                                        return;

                                                    // Short code and name are both the values seen in
                                                    // the most files, taken from kt and lt respectively.
                                                    merkmal = new MerkmalBase()
                                                    {
                                                        ShortCutIM32 = kt.MostUsedInFiles.Value,
                                                        MerkmalTypeID = typeId.Value,
                                                        NonLocalizedName = lt.MostUsedInFiles.Value
                                                    };

                                                    // At creation, the added info and the changed info
                                                    // are both set to the current user.
                                                    merkmal.SetAddedInfo(App.User);
                                                    merkmal.SetChangedInfo(App.User);

                                                    merkmal.ID = con.ExecuteNonQuery(merkmal.ToInsertBuilder()); // Set ID
                                                }

                                                // Finds every existing link of this Merkmal type for
                                                // the object, through a join to the Merkmal table,
                                                // so the old value of this slot can be removed.
                                                var merkmale = con.ExecuteMapAll<THasMerkmal>(new SelectBuilder()
                                                {
                                                    Fields = TableName.FromMappableObject<THasMerkmal>(),
                                                    From = JoinBuilder.FromMappableRelation<THasMerkmal, Merkmal>(Join.Left),
                                                    Where = new AndWhere()
                                                {
                                                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, typeId),
                                                    FieldValueComparer.FromMappableObject<THasMerkmal>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, artOrVariationID)
                                                }
                                                });

                                                // Old links are deleted before the new one is
                                                // inserted, so the object ends up with the new
                                                // Merkmal for this type instead of an additional
                                                // one.
                                                foreach (var itm in merkmale)
                                                {
                                                    con.ExecuteNonQuery(itm.ToDeleteBuilder());
                                                }

                                                var newItem = new THasMerkmal()
                                                {
                                                    ForeignKey = artOrVariationID.Value,
                                                    MerkmalID = merkmal.ID
                                                };

                                                // The insert is told to ignore a duplicate key, so
                                                // it does not fail if the same link is already
                                                // present.
                                                con.ExecuteNonQuery(newItem.ToInsertBuilder(insertIgnoresDuplicateKey: true));
                                            }
                                        }

                                        // Slots 1 to 5 attach to the article and slots 6 to 9 to
                                        // the variation, matching how GetMMField and GetLMField
                                        // read them in LoadPimDataForGroups.
                                        ImportMM<ArtikelMerkmal>(importSettings.ImportMM1, item.PimArtikelID, item.MM1KT, item.MM1LT, MERKMALTYPE.MERKMAL1);
                                        ImportMM<ArtikelMerkmal>(importSettings.ImportMM2, item.PimArtikelID, item.MM2KT, item.MM2LT, MERKMALTYPE.MERKMAL2);
                                        ImportMM<ArtikelMerkmal>(importSettings.ImportMM3, item.PimArtikelID, item.MM3KT, item.MM3LT, MERKMALTYPE.MERKMAL3);
                                        ImportMM<ArtikelMerkmal>(importSettings.ImportMM4, item.PimArtikelID, item.MM4KT, item.MM4LT, MERKMALTYPE.MERKMAL4);
                                        ImportMM<ArtikelMerkmal>(importSettings.ImportMM5, item.PimArtikelID, item.MM5KT, item.MM5LT, MERKMALTYPE.MERKMAL5);
                                        ImportMM<VariationsMerkmal>(importSettings.ImportMM6, item.PimVariationID, item.MM6KT, item.MM6LT, MERKMALTYPE.MERKMAL6);
                                        ImportMM<VariationsMerkmal>(importSettings.ImportMM7, item.PimVariationID, item.MM7KT, item.MM7LT, MERKMALTYPE.MERKMAL7);
                                        ImportMM<VariationsMerkmal>(importSettings.ImportMM8, item.PimVariationID, item.MM8KT, item.MM8LT, MERKMALTYPE.MERKMAL8);
                                        ImportMM<VariationsMerkmal>(importSettings.ImportMM9, item.PimVariationID, item.MM9KT, item.MM9LT, MERKMALTYPE.MERKMAL9);

                                        // A cancel rolls back this item's writes; the loop then
                                        // stops below.
                                        if (dlg.IsCanceled == true)
                                            con.Rollback();
                                    });                               

                                    // Checked again outside the transaction to leave the loop;
                                    // items after the canceled one are never touched.
                                    if (dlg.IsCanceled == true)
                                        break;
                                }

                            }, true);

                            // Reloads the file and PIM data so Items shows the values just
                            // written; this also runs after a cancel.
                            this.LoadCommand.ExecuteIfEnabled();
                        }
                    });

                return this._ImportCommand;
            }
        }


        #endregion
        #region Filter Properties

        /// <summary>
        /// Each text filter is a case-insensitive substring match and is disabled when null or
        /// empty. Setting any of them resets FilteredItems through RaiseFilteredPropertyChanged.
        /// </summary>
        private string _FilterArtikelName;
        public string FilterArtikelName
        {
            get => this._FilterArtikelName;
            set
            {
                this._FilterArtikelName = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterZusatztext;
        public string FilterZusatztext
        {
            get => this._FilterZusatztext;
            set
            {
                this._FilterZusatztext = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterLieferantenfarbe;
        public string FilterLieferantenfarbe
        {
            get => this._FilterLieferantenfarbe;
            set
            {
                this._FilterLieferantenfarbe = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        /// <summary>
        /// The MMxKT filters match the short-code columns that GetMMField loads, and the MMxLT
        /// filters below match the text columns that GetLMField loads.
        /// </summary>
        private string _FilterMM1KT;
        public string FilterMM1KT
        {
            get => this._FilterMM1KT;
            set
            {
                this._FilterMM1KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM2KT;
        public string FilterMM2KT
        {
            get => this._FilterMM2KT;
            set
            {
                this._FilterMM2KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM3KT;
        public string FilterMM3KT
        {
            get => this._FilterMM3KT;
            set
            {
                this._FilterMM3KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM4KT;
        public string FilterMM4KT
        {
            get => this._FilterMM4KT;
            set
            {
                this._FilterMM4KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM5KT;
        public string FilterMM5KT
        {
            get => this._FilterMM5KT;
            set
            {
                this._FilterMM5KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM6KT;
        public string FilterMM6KT
        {
            get => this._FilterMM6KT;
            set
            {
                this._FilterMM6KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM7KT;
        public string FilterMM7KT
        {
            get => this._FilterMM7KT;
            set
            {
                this._FilterMM7KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM8KT;
        public string FilterMM8KT
        {
            get => this._FilterMM8KT;
            set
            {
                this._FilterMM8KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM9KT;
        public string FilterMM9KT
        {
            get => this._FilterMM9KT;
            set
            {
                this._FilterMM9KT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM1LT;
        public string FilterMM1LT
        {
            get => this._FilterMM1LT;
            set
            {
                this._FilterMM1LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM2LT;
        public string FilterMM2LT
        {
            get => this._FilterMM2LT;
            set
            {
                this._FilterMM2LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM3LT;
        public string FilterMM3LT
        {
            get => this._FilterMM3LT;
            set
            {
                this._FilterMM3LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM4LT;
        public string FilterMM4LT
        {
            get => this._FilterMM4LT;
            set
            {
                this._FilterMM4LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM5LT;
        public string FilterMM5LT
        {
            get => this._FilterMM5LT;
            set
            {
                this._FilterMM5LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM6LT;
        public string FilterMM6LT
        {
            get => this._FilterMM6LT;
            set
            {
                this._FilterMM6LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM7LT;
        public string FilterMM7LT
        {
            get => this._FilterMM7LT;
            set
            {
                this._FilterMM7LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM8LT;
        public string FilterMM8LT
        {
            get => this._FilterMM8LT;
            set
            {
                this._FilterMM8LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        private string _FilterMM9LT;
        public string FilterMM9LT
        {
            get => this._FilterMM9LT;
            set
            {
                this._FilterMM9LT = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        /// <summary>
        /// Null ignores the PIM-existence test; true or false keeps only items whose HasPimData
        /// equals it.
        /// </summary>
        private bool? _FilterOnlyIfGTINIsKnownByPim;
        public bool? FilterOnlyIfGTINIsKnownByPim
        {
            get => this._FilterOnlyIfGTINIsKnownByPim;
            set
            {
                this._FilterOnlyIfGTINIsKnownByPim = value;
                this.RaiseFilteredPropertyChanged();
            }
        }

        /// <summary>
        /// Same three-state rule as the GTIN flag, applied to HasRecommendation.
        /// </summary>
        private bool? _FilterOnlyWithRecommendedChanges;
        /// <summary>
        /// Siehe <see cref="VerkauferDatenRowView.xaml"/>.
        /// </summary>
        public bool? FilterOnlyWithRecommendedChanges
        {
            get => this._FilterOnlyWithRecommendedChanges;
            set
            {
                this._FilterOnlyWithRecommendedChanges = value;
                this.RaisePropertyChanged(nameof(FilterOnlyWithRecommendedChanges));
                // Written out in full instead of calling RaiseFilteredPropertyChanged, with the
                // same effect.
                this.FilteredItems = null;
            }
        }

        #endregion
        #region Filter Methods

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each filter setter raises its
        /// own change without naming itself; resetting FilteredItems makes the next read filter
        /// again.
        /// </summary>
        private void RaiseFilteredPropertyChanged([CallerMemberName] string name = "")
        {
            this.RaisePropertyChanged(name);
            this.FilteredItems = null;
        }

        /// <summary>
        /// Filters on the field's current PIM value; a null field is treated as a null value, which
        /// drops the item when the filter text is set.
        /// </summary>
        private static void FilterValue(string filterText, VariationField objField, ref bool add)
            => FilterValue(filterText, objField?.CurrentPimValue, ref add);


        private static void FilterValue(string filterText, string objField, ref bool add)
        {
            // Once an item is excluded, later filters do no work, and an empty filter text never
            // excludes anything.
            if (add == false || string.IsNullOrEmpty(filterText))
                return;

            // An item without a value cannot contain the text, so it is excluded; for example,
            // filter "abc" against a null value.
            if (objField == null)
            {
                add = false;
                return;
            }

            // Case-insensitive substring test: filter "ab" keeps "xABy" and drops "xAy".
            add &= objField.Contains(filterText, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region LoadCommand

        private RelayICommand _LoadCommand;
        /// <summary>
        /// Enabled whenever the file list has items; the work runs in three progress steps:
        /// grouping file rows, reading PIM data and publishing Items.
        /// </summary>
        public RelayICommand LoadCommand
        {
            get
            {
                if (this._LoadCommand == null)
                    this._LoadCommand = new RelayICommand(p => this.VerkauferFilesViewModel.Items != null, _ =>
                    {
                        ProgressDialog.Show((dlg, dispatcher) =>
                        {
                            // The 3 matches the three BeginStep calls below.
                            var step = new VerkauferDatenProgressDialogStepCounter(dlg, 3, "sellerDataImportProgressDialogStepXOfYTitle", "sellerDataImportProgressDialogStepXOfYTitleZ",
                                    "sellerDataImportProgressDialogStepXOfYDescription", "sellerDataImportProgressDialogStepXOfYDescriptionZ");

                            dlg.CanCancel = true; // Loading can be canceled

                            // Only files marked IsSelected take part; they are keyed by file ID so
                            // each loaded row can find its file, and ToDictionary throws if two
                            // entries share an ID.
                            var selectedFiles = this.VerkauferFilesViewModel.Items.Where(i => i.IsSelected).ToDictionary(i => i.ID, i => i);
                            step.BeginStep();

                            var groupedFileRows = this.LoadGroupedFileData(dlg, selectedFiles);

                            // On cancel, or when no group was built, Items keeps its previous
                            // value; the cancel test comes first because LoadGroupedFileData
                            // returns null only after a cancel.
                            if (dlg.IsCanceled == true || groupedFileRows.IsEmpty())
                                return;

                            step.BeginStep();

                            // Writes the PIM values into the same VerkauferGTINVariations objects
                            // in place.
                            this.LoadPimDataForGroups(dlg, groupedFileRows);

                            if (dlg.IsCanceled == true)
                                return;

                            step.BeginStep();

                            dlg.IsIndeterminate = true;
                            dlg.Message = AppEx.AppFindString("displayingData");

                            // The collection is built before switching to the dispatcher, so only
                            // the assignment runs there.
                            var coll = new ObservableCollection<VerkauferGTINVariations>(groupedFileRows.Values);

                            // Setting Items raises property changes that the view binds to, so it
                            // is done through the dispatcher passed to the callback.
                            dispatcher.Invoke(() =>
                            {
                                this.Items = coll;
                            });

                        }, true);
                    });

                return this._LoadCommand;
            }
        }

        /// <summary>
        /// Loads the row data from the verkauferdaten files with the SQLBuilder. This call is a blocking call.
        /// </summary>
        /// <returns>Can return null if loading was canceled.</returns>
        private Dictionary<long, VerkauferGTINVariations> LoadGroupedFileData(ProgressDialog dlg, Dictionary<long, SelectableVerkauferFile> selectedFiles)
        {
            // Load data
            dlg.IsIndeterminate = true;
            dlg.Message = AppEx.AppFindString("groupingFileData");

            // Restricts every query in this method to rows of the selected files.
            var inFilesBuilder = InBuilder<long>.CreateFromMappableObject<VerkauferFileRow>(nameOfMappbleObjectProperty: nameof(VerkauferFileRow.FileID), values: selectedFiles.Values.Select(i => i.ID));
            // Aggregates per GTIN over the selected files: inFiles counts distinct files, total
            // counts rows, and HAVING drops GTINs below the threshold. With threshold 2, a GTIN
            // with two rows in file A and one in file B gives inFiles 2 and total 3 and is kept;
            // one with five rows only in A gives inFiles 1 and is dropped.
            var presentInFilesSubquery = new SubqueryField()
            {
                Alias = "presentInFiles",
                Select = new SelectBuilder()
                {
                    Fields = new FieldCollection()
                    {
                        Field.FromMappableObject<VerkauferFileRow>("GTIN", withTableName: true),
                        new Count("DISTINCT " + MappableObject.GetFieldByPropertyName<VerkauferFileRow>(nameof(VerkauferFileRow.FileID))).Alias("inFiles"),
                        new Count("*").Alias("total")
                    },
                    From = TableName.FromMappableObject<VerkauferFileRow>(),
                    Where = inFilesBuilder,
                    Group = GroupBy.FromMappableObject<VerkauferFileRow>(nameof(VerkauferFileRow.GTIN), withTableName: true),
                    Having = new FieldValueComparer("inFiles", Operator.GreaterOrEqual, this.PresentInAtLeastFiles)
                }
            };

            dlg.Value = 0;
            // The progress maximum is the number of rows the main query returns, the sum of total
            // over the kept GTINs. If no GTIN is kept, SQL SUM yields NULL and the load stops with
            // an exception whose message contains the threshold and the selected-file count.
            dlg.Max = SqlExecuteScalar<long?>(new SelectBuilder()
            {
                Fields = new Sum("total"),
                From = presentInFilesSubquery
            }) ?? throw new Exception(AppEx.AppFindString("noGtinsWithAtLeastXReferencesFoundYFilesSelected", this.PresentInAtLeastFiles, inFilesBuilder.Count));

            // A cancel during counting returns null, which LoadCommand handles through its cancel
            // test.
            if (dlg.IsCanceled == true)
                return null;

            // One entry per GTIN, keyed by GTIN.
            var rows = new Dictionary<long, VerkauferGTINVariations>();

            // Avoid multiple string instances in memory. But the execution time was not changed
            using (var strRefStore = new StringDeduplicator())
            {
                // Rows handled so far; used only for the progress display.
                int loadedRows = 0;

                // Joins the kept GTINs back to their file rows; because of the file filter in
                // WHERE, only rows of selected files reach the callback, one call per row.
                SqlExecuteMap<VerkauferFileRow>(new SelectBuilder()
                {
                    Fields = TableName.FromMappableObject<VerkauferFileRow>(),
                    From = new JoinBuilder()
                    {
                        Left = presentInFilesSubquery,
                        Join = Join.Left,
                        Right = TableName.FromMappableObject<VerkauferFileRow>(),
                        On = new FieldComparer()
                        {
                            Left = $"{presentInFilesSubquery.Alias}.gtin",
                            Operator = Operator.Equal,
                            Right = MappableObject.GetFieldByPropertyName<VerkauferFileRow>(nameof(VerkauferFileRow.GTIN), withTableName: true),
                        }
                    },
                    Where = inFilesBuilder
                },
                    row =>
                    {
                        // Progress is updated only every 100 rows; the first row switches the bar
                        // to determinate. Rows 0, 100 and 200 set Value to 0, 100 and 200.
                        if (loadedRows % 100 == 0)
                        {
                            if (loadedRows == 0)
                                dlg.IsIndeterminate = false;

                            dlg.Value = loadedRows;
                        }

                        // The first row of a GTIN creates its group; later rows from any selected
                        // file add to it.
                        if (rows.TryGetValue(row.GTIN, out var gtinRow) == false)
                        {
                            gtinRow = new VerkauferGTINVariations(row.GTIN);

                            rows.Add(row.GTIN, gtinRow);
                        }

                        // The reference combines the source file and line number of this row.
                        var fileRef = new VerkauferFileLineReference(selectedFiles[row.FileID], row.LineNumber);
                        gtinRow.AddReference(fileRef);
                        // Every field of the row is recorded against the same file-line reference.
                        gtinRow.ArtikelName.AddReference(fileRef, row.ArtikelName, strRefStore);
                        gtinRow.Zusatztext.AddReference(fileRef, row.Zusatztext, strRefStore);
                        gtinRow.Lieferantenfarbe.AddReference(fileRef, row.Lieferantenfarbe, strRefStore);
                        gtinRow.MM1KT.AddReference(fileRef, row.MM1KT, strRefStore);
                        gtinRow.MM2KT.AddReference(fileRef, row.MM2KT, strRefStore);
                        gtinRow.MM3KT.AddReference(fileRef, row.MM3KT, strRefStore);
                        gtinRow.MM4KT.AddReference(fileRef, row.MM4KT, strRefStore);
                        gtinRow.MM5KT.AddReference(fileRef, row.MM5KT, strRefStore);
                        gtinRow.MM6KT.AddReference(fileRef, row.MM6KT, strRefStore);
                        gtinRow.MM7KT.AddReference(fileRef, row.MM7KT, strRefStore);
                        gtinRow.MM8KT.AddReference(fileRef, row.MM8KT, strRefStore);
                        gtinRow.MM9KT.AddReference(fileRef, row.MM9KT, strRefStore);
                        gtinRow.MM1LT.AddReference(fileRef, row.MM1LT, strRefStore);
                        gtinRow.MM2LT.AddReference(fileRef, row.MM2LT, strRefStore);
                        gtinRow.MM3LT.AddReference(fileRef, row.MM3LT, strRefStore);
                        gtinRow.MM4LT.AddReference(fileRef, row.MM4LT, strRefStore);
                        gtinRow.MM5LT.AddReference(fileRef, row.MM5LT, strRefStore);
                        gtinRow.MM6LT.AddReference(fileRef, row.MM6LT, strRefStore);
                        gtinRow.MM7LT.AddReference(fileRef, row.MM7LT, strRefStore);
                        gtinRow.MM8LT.AddReference(fileRef, row.MM8LT, strRefStore);
                        gtinRow.MM9LT.AddReference(fileRef, row.MM9LT, strRefStore);

                        loadedRows++;

                        // Returning false stops the reader once the dialog is canceled; the partly
                        // filled dictionary is still returned, and LoadCommand discards it through
                        // its cancel test.
                        return dlg.IsCanceled == false;

                    });
            }

            // One entry per kept GTIN, each holding references to every matching file line.
            return rows;
        }

        /// <summary>
        /// Loads the DB data for the GTINs in the received dictionary, and sets the artikel data in the dictionary. This is a blocking call.
        /// </summary>
        private void LoadPimDataForGroups(ProgressDialog dlg, Dictionary<long, VerkauferGTINVariations> groupedFileRows)
        {
            dlg.IsIndeterminate = true;
            dlg.Message = AppEx.AppFindString("loadingPimData");

            dlg.Value = 0;
            // Max counts the PIM variations whose GTIN is one of the loaded keys, using the same
            // GTIN filter as the main select below.
            dlg.Max = SqlExecuteScalar<long>(new SelectBuilder()
            {
                Fields = Count.All,
                From = TableName.FromMappableObject<ArtikelVariation>(),
                Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariation>(nameOfMappbleObjectProperty: nameof(ArtikelVariation.GTIN), values: groupedFileRows.Keys)
            });

            if (dlg.IsCanceled == true)
                return;

            // Each column is aliased to the VerkauferGTINVariations property name, and the reader
            // loop fetches the columns by those names.
            var cmd = new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.IDArtikel), nameof(VerkauferGTINVariations.PimArtikelID)),
                    Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID), nameof(VerkauferGTINVariations.PimVariationID)),

                    // Artikel GTIN from ArtikelVariation because Artikel Table may not contain gtin field or still in the ArtikelVariation. But can be mapped using Alias
                    Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.GTIN), nameof(VerkauferGTINVariations.GTIN)),
                    Field.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.Name), nameof(VerkauferGTINVariations.ArtikelName)),
                    Field.FromMappableObject<ArtikelBase>(nameof(ArtikelBase.Zusatztext), nameof(VerkauferGTINVariations.Zusatztext)),
                    Field.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), nameof(VerkauferGTINVariations.Lieferantenfarbe)),

                    GetMMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM1KT), MERKMALTYPE.MERKMAL1),
                    GetMMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM2KT), MERKMALTYPE.MERKMAL2),
                    GetMMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM3KT), MERKMALTYPE.MERKMAL3),
                    GetMMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM4KT), MERKMALTYPE.MERKMAL4),
                    GetMMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM5KT), MERKMALTYPE.MERKMAL5),
                    GetMMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM6KT), MERKMALTYPE.MERKMAL6),
                    GetMMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM7KT), MERKMALTYPE.MERKMAL7),
                    GetMMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM8KT), MERKMALTYPE.MERKMAL8),
                    GetMMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM9KT), MERKMALTYPE.MERKMAL9),

                    GetLMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM1LT), MERKMALTYPE.MERKMAL1),
                    GetLMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM2LT), MERKMALTYPE.MERKMAL2),
                    GetLMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM3LT), MERKMALTYPE.MERKMAL3),
                    GetLMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM4LT), MERKMALTYPE.MERKMAL4),
                    GetLMField<ArtikelBase, ArtikelMerkmal>(nameof(VerkauferGTINVariations.MM5LT), MERKMALTYPE.MERKMAL5),
                    GetLMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM6LT), MERKMALTYPE.MERKMAL6),
                    GetLMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM7LT), MERKMALTYPE.MERKMAL7),
                    GetLMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM8LT), MERKMALTYPE.MERKMAL8),
                    GetLMField<ArtikelVariation, VariationsMerkmal>(nameof(VerkauferGTINVariations.MM9LT), MERKMALTYPE.MERKMAL9),
                },
                From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(Join.Left),
                Where = InBuilder<long>.CreateFromMappableObject<ArtikelVariation>(nameOfMappbleObjectProperty: nameof(ArtikelVariation.GTIN), values: groupedFileRows.Keys)
            };

            var countOfLoadedRows = 0L;

            SqlExecuteReader(cmd, reader =>
            {
                // The bar becomes determinate once the reader is open.
                dlg.IsIndeterminate = false;

                // Read runs before the cancel test, so after a cancel one more row is fetched but
                // not applied.
                while (reader.Read() && dlg.IsCanceled == false) // After each row check if the progress was canceled
                {
                    if (countOfLoadedRows % 100 == 0)
                    {
                        dlg.Value = countOfLoadedRows;
                    }

                    // The WHERE clause limits results to GTINs that are keys of groupedFileRows,
                    // so the lookup below finds an entry.
                    var gtin = reader.GetInt64("GTIN"); // Received data should always contain gtin

                    // When several variations share a GTIN, each row overwrites the values written
                    // by the previous one, and the last row read wins.
                    var groupedRow = groupedFileRows[gtin];
                    countOfLoadedRows++;

                    // The IDs stay null when the column is null; ImportCommand skips article or
                    // variation writes when they are null.
                    groupedRow.PimArtikelID = reader["PimArtikelID"].ChangeType<long?>();
                    groupedRow.PimVariationID = reader["PimVariationID"].ChangeType<long?>();
                    // Only CurrentPimValue is set; the file values gathered in LoadGroupedFileData
                    // are left as they are.
                    groupedRow.ArtikelName.CurrentPimValue = reader["ArtikelName"].ChangeType<string>();
                    groupedRow.Zusatztext.CurrentPimValue = reader["Zusatztext"].ChangeType<string>();
                    groupedRow.Lieferantenfarbe.CurrentPimValue = reader["Lieferantenfarbe"].ChangeType<string>();
                    // When a Merkmal type has no assignment in the settings, the KT and LT columns
                    // hold the placeholder text built by GetMMField or GetLMField instead of a PIM
                    // value.
                    groupedRow.MM1KT.CurrentPimValue = reader["MM1KT"].ChangeType<string>();
                    groupedRow.MM2KT.CurrentPimValue = reader["MM2KT"].ChangeType<string>();
                    groupedRow.MM3KT.CurrentPimValue = reader["MM3KT"].ChangeType<string>();
                    groupedRow.MM4KT.CurrentPimValue = reader["MM4KT"].ChangeType<string>();
                    groupedRow.MM5KT.CurrentPimValue = reader["MM5KT"].ChangeType<string>();
                    groupedRow.MM6KT.CurrentPimValue = reader["MM6KT"].ChangeType<string>();
                    groupedRow.MM7KT.CurrentPimValue = reader["MM7KT"].ChangeType<string>();
                    groupedRow.MM8KT.CurrentPimValue = reader["MM8KT"].ChangeType<string>();
                    groupedRow.MM9KT.CurrentPimValue = reader["MM9KT"].ChangeType<string>();

                    groupedRow.MM1LT.CurrentPimValue = reader["MM1LT"].ChangeType<string>();
                    groupedRow.MM2LT.CurrentPimValue = reader["MM2LT"].ChangeType<string>();
                    groupedRow.MM3LT.CurrentPimValue = reader["MM3LT"].ChangeType<string>();
                    groupedRow.MM4LT.CurrentPimValue = reader["MM4LT"].ChangeType<string>();
                    groupedRow.MM5LT.CurrentPimValue = reader["MM5LT"].ChangeType<string>();
                    groupedRow.MM6LT.CurrentPimValue = reader["MM6LT"].ChangeType<string>();
                    groupedRow.MM7LT.CurrentPimValue = reader["MM7LT"].ChangeType<string>();
                    groupedRow.MM8LT.CurrentPimValue = reader["MM8LT"].ChangeType<string>();
                    groupedRow.MM9LT.CurrentPimValue = reader["MM9LT"].ChangeType<string>();
                }
            });
        }

        #endregion

        #region LoadHelper methods

        /// <summary>
        /// Adds one SET entry for the column with the most-used file value, but only when
        /// ImportMerkmal accepts the field; otherwise target is left unchanged.
        /// </summary>
        private static void ImportStrings<TArtOrVar>(bool? importMode, KeyValuePairCollection target, string nameofMappbleObjectProperty, VariationField value) where TArtOrVar : MappableObject
        {
            if (ImportMerkmal(importMode, value) == false)
                return;

            var val = value.MostUsedInFiles.Value;

            target.Add(KeyValuePair.FromMappableObject<TArtOrVar>(nameofMappbleObjectProperty, val));
        }

        /// <summary>
        /// Decides from the three-state import mode whether a field's most-used file value is
        /// written. False never writes. True writes unless HasRecommendation is false or the
        /// most-used value is empty. Null additionally requires a non-empty current PIM value.
        /// Example: for a field with a recommendation and an empty PIM value, mode null returns
        /// false and mode true returns true.
        /// </summary>
        private static bool ImportMerkmal(bool? importMode, VariationField value)
        {
            // Cancel all cases, where data shall not be imported
            if (importMode == false || (importMode == null && value.CurrentPimValueIsEmpty == true) || value.HasRecommendation == false || value.IsEmptyValue(value.MostUsedInFiles.Value) == true)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the select column for a Merkmal slot's short code as a correlated subquery. It
        /// takes ShortCutIM32 of a Merkmal of the configured type that is linked to the outer
        /// article or variation row through ForeignKey = ID.
        /// </summary>
        private static ISelectField GetMMField<TArtOrVar, THasMerkmal>(string fieldName, MERKMALTYPE type) where TArtOrVar : IDObject where THasMerkmal : HasMerkmalBase
        {
            var typeId = App.CurrentSettings.GetMerkmalZuweisung(type)?.TypeID;

            // With no type assigned, a constant text column under the same alias keeps the column
            // present, so the reader can still fetch it by name.
            if (typeId == null)
                return new RawCommand($"'MM {type} not set!' AS '{fieldName}'");

            // Limit one picks a single Merkmal when several of this type are linked to the same
            // row.
            return new SubqueryField()
            {
                Alias = fieldName,
                Select = new SelectBuilder()
                {
                    Fields = Field.FromMappableObject<Merkmal>(nameof(Merkmal.ShortCutIM32), withTableName: true),
                    From = JoinBuilder.FromMappableRelation<THasMerkmal, Merkmal>(Join.Left),
                    Where = new AndWhere()
                    {
                        FieldComparer.FromMappableObject<THasMerkmal, TArtOrVar>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, nameof(IDObject.ID)),
                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, typeId, paramNameIdentifierIsUnique: true),
                    },
                    Limit = Limit.One
                }
            };
        }

        /// <summary>
        /// This is rather slow because the sub select is correlated! https://stackoverflow.com/a/4488061/431154
        /// </summary>
        private static ISelectField GetLMField<TArtOrVar, THasMerkmal>(string fieldName, MERKMALTYPE type) where TArtOrVar : IDObject where THasMerkmal : HasMerkmalBase
        {
            // Resolves the slot's Merkmal type the same way as GetMMField, with the same
            // placeholder column when none is assigned.
            var typeId = App.CurrentSettings.GetMerkmalZuweisung(type)?.TypeID;

            if (typeId == null)
                return new RawCommand($"'MM {type} not set!' AS '{fieldName}'");

            // Correlated subquery returning the Merkmal's text, either NonLocalizedName or the
            // linked string chosen by the If column. The string table is joined on the Merkmal's
            // string set and restricted to IDLand 1.
            return new SubqueryField()
            {
                Alias = fieldName,
                Select = new SelectBuilder()
                {
                    // Use PIM string if no NonLocalizedName set. http://www.databasedesign-resource.com/sql-select-first-non-null.html
                    Fields = new If()
                    {
                        Condition = IsNull.FromMappableObject<Merkmal>(nameof(Merkmal.NonLocalizedName), true, true),
                        TrueValue = Field.FromMappableObject<Merkmal>(nameof(Merkmal.NonLocalizedName), true),
                        FalseValue = Field.FromMappableObject<PIMString>(nameof(PIMString.Value), true)
                    },
                    From = new JoinBuilder()
                    {
                        Left = JoinBuilder.FromMappableRelation<THasMerkmal, Merkmal>(Join.Left),
                        Join = Join.Right,
                        Right = TableName.FromMappableObject<PIMString>(),
                        On = FieldComparer.FromMappableObject<Merkmal, PIMString>(nameof(Merkmal.StringSetID), Operator.Equal, nameof(PIMString.IDStringSet))
                    },
                    Where = new AndWhere()
                    {
                        FieldComparer.FromMappableObject<THasMerkmal, TArtOrVar>(nameof(HasMerkmalBase.ForeignKey), Operator.Equal, nameof(IDObject.ID)),
                        FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, typeId, paramNameIdentifierIsUnique: true),
                        FieldValueComparer.FromMappableObject<PIMString>(nameof(PIMString.IDLand), Operator.Equal, 1, paramNameIdentifierIsUnique: true) // Get the default language text
                    },
                    Limit = Limit.One
                }
            };
        }

        #endregion


    }
}
