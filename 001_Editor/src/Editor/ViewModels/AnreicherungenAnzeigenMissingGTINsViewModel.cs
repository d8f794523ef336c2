/*
 * Lists GTINs that enrichment runs recorded as missing, grouped by GTIN and format and filtered by
 * date range, search text, user and format name, and lets the user export them or import one as a
 * new article variation. Selecting a row builds two child lists: the enrichment results that
 * reported the GTIN, and the distinct stored data rows for it. Picking a data row splits its
 * semicolon-separated text into named fields using the format's header layout. An import runs in
 * order: FillImportItemFromRow parses the row, TryToCompleteImportItem swaps in matching database
 * records, the user edits the item in a window, and Import writes the remainder in one
 * transaction. The filter setters and the date range callback clear Items, so rows loaded under
 * old filters are discarded.
 */
using static de.BrileTia.Core.Data.Excel;
using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Anreicherung;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Editor.Stammdaten;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Main list view model whose rows are GTIN/format groups; the nested views read its
    /// SelectedItem and DateRange, so they depend on this instance staying alive while they load.
    /// </summary>
    class AnreicherungenAnzeigenMissingGTINsViewModel : ListViewModel<AnreicherungenAnzeigenMissingGTINsViewModel.AnreicherungFehlendeGTINGroup, long>
    {

        /// <summary>
        /// Command fields stay null until their property is first read, then the same instance is
        /// returned on every later read.
        /// </summary>
        private RelayICommand _ClearUserFilterCommand;
        /// <summary>
        /// Field breakdown of the data row picked in DataGroups; replaced whenever that selection
        /// changes and null while nothing is picked.
        /// </summary>
        private DataFieldViewModel _DataFields;

        /// <summary>
        /// Distinct data rows for the selected GTIN; a new instance is created on every main-list
        /// selection change.
        /// </summary>
        private DataGroupView _DataGroups;

        /// <summary>
        /// Created on first read of DateRange, not in a constructor.
        /// </summary>
        private EditorDateRange _DateRange;

        private RelayICommand _ExportAllDataCommand;

        private RelayICommand _ExportGTINListCommand;

        /// <summary>
        /// Format name filter; null means all formats, and the full CSV export stays disabled while
        /// it is null.
        /// </summary>
        private string _FilterFormatName;

        private RelayICommand<AnreicherungFehlendeGTINGroup> _ImportCommand;

        private RelayICommand _SelectUserFilterCommand;

        /// <summary>
        /// Enrichment results that reported the selected GTIN; null while no row is selected.
        /// </summary>
        private UsedInAnreicherungView _UsedInAnreicherungen;

        /// <summary>
        /// User filter; null means results from all users are listed.
        /// </summary>
        private User _UserFilter;


        public ICommand ClearUserFilterCommand
        {
            get
            {
                if (_ClearUserFilterCommand == null)
                    _ClearUserFilterCommand = new RelayICommand(p => UserFilter != null, p => UserFilter = null);
                return _ClearUserFilterCommand;
            }
        }

        public DataFieldViewModel DataFields
        {
            get => _DataFields;
            protected set
            {
                _DataFields = value;
                RaisePropertyChanged(nameof(DataFields));
            }
        }

        public DataGroupView DataGroups
        {
            get => _DataGroups;
            protected set
            {
                _DataGroups = value;
                RaisePropertyChanged(nameof(DataGroups));
            }
        }

        public EditorDateRange DateRange
        {
            get
            {
                // The start date is one day before the moment of first access, e.g. opening at
                // 14:00 starts the range at 14:00 on the previous day; the callback passed in
                // clears Items.
                if (_DateRange == null)
                    _DateRange = new EditorDateRange(true, () => Items = null) { StartDate = DateTime.Now.AddDays(-1) };
                return _DateRange;
            }
        }


        public ICommand ExportAllDataCommand
        {
            get
            {
                if (_ExportAllDataCommand == null)
                    _ExportAllDataCommand = new RelayICommand(p => !IsLoading && FilterFormatName != null, p =>
                    {
                        var sfd = new SaveFileDialog() { Filter = "CSV|*.csv" };
                        // Cancelling the save dialog ends the command before any query runs or any
                        // file is created.
                        if (sfd.ShowDialog() != true) return;
                        var fn = sfd.FileName;

                        ProgressDialog.Show(dlg =>
                        {
                            // The query and file writing run inside a progress dialog with
                            // indeterminate progress that the user may cancel.
                            dlg.Title = AppEx.AppFindString("export");
                            dlg.IsIndeterminate = true;
                            dlg.CanCancel = true;

                            // Selects each missing GTIN with its raw data, the format name of its
                            // enrichment result and the username; both joins are left joins, so a
                            // result without a matching user still yields a row, and grouping by
                            // GTIN, username and data collapses repeated identical combinations
                            // into one line.
                            var sb = new SelectBuilder()
                            {
                                Fields = new FieldCollection()
                                {
                                Field.FromMappableObject<AnreicherungFehlendeGTINAllData>(nameof(AnreicherungFehlendeGTINAllData.GTIN), true),
                                Field.FromMappableObject<AnreicherungFehlendeGTINAllData>(nameof(AnreicherungFehlendeGTINAllData.Daten), true),
                                Field.FromMappableObject<AnreicherungResult, AnreicherungFehlendeGTINAllData>(nameof(AnreicherungResult.FormatName), nameof(AnreicherungFehlendeGTINAllData.FormatName)),
                                Field.FromMappableObject<User, AnreicherungFehlendeGTINAllData>(nameof(User.Username), nameof(AnreicherungFehlendeGTINAllData.UserName))
                                },
                                Where = GetAdditionalWhere(),
                                From = new JoinBuilder()
                                {
                                    Left = JoinBuilder.FromMappableRelation<AnreicherungFehlendeGTIN, AnreicherungResult>(Join.Left),
                                    Join = Join.Left,
                                    Right = TableName.FromMappableObject<User>(),
                                    On = FieldComparer.FromMappableRelation<AnreicherungResult, User>()
                                },
                                Group = new GroupByCollection()
                                {
                                GroupBy.FromMappableObject<AnreicherungFehlendeGTINAllData>(nameof(AnreicherungFehlendeGTINAllData.GTIN), true),
                                GroupBy.FromMappableObject<User>(nameof(User.Username), true),
                                GroupBy.FromMappableObject<AnreicherungFehlendeGTINAllData>(nameof(AnreicherungFehlendeGTINAllData.Daten), true)
                                }
                            };

                            // FileMode.Create overwrites an existing file, and UTF8Encoding(true)
                            // makes the writer emit a UTF-8 byte order mark at the start.
                            using (var sw = new StreamWriter(new FileStream(fn, FileMode.Create), new UTF8Encoding(true)))
                            {
                                var ffi = FileFormatInfos.FindByName(FilterFormatName);

                                // The header starts with User and GTIN to match the two values put
                                // in front of each data row below, then adds one header per cell
                                // index from 0 up to IndexOfLastCell minus one, e.g.
                                // IndexOfLastCell 3 adds the headers for indices 0, 1 and 2.
                                var header = new System.Collections.Generic.List<string> { "User", nameof(AnreicherungFehlendeGTIN.GTIN) };
                                for (int i = 0; i < ffi.IndexOfLastCell; i++)
                                {
                                    var theader = ffi.GetCellHeaderByArrayIndex(i);
                                    header.Add(theader);
                                }

                                // forceQuotes quotes every header field, the same way the data
                                // rows are written.
                                CSVUtility.WriteCSVRow(sw, header, forceQuotes: true);

                                // Rows are handed to the callback one by one; it returns true
                                // until the progress dialog is cancelled, so a cancel stops the
                                // export at the next row and leaves a partial file.
                                ConnectionHandler.SqlExecuteMap(sb, (AnreicherungFehlendeGTINAllData item) =>
                                {
                                    // Rows whose stored data is null produce no line in the file.
                                    if (item.Daten != null)
                                    {
                                        // The stored data is split with
                                        // CSVUtility.DefaultSeparator and rewritten with user name
                                        // and GTIN in front, e.g. user u, GTIN 123 and cells a, b
                                        // become the quoted row u, 123, a, b.
                                        var values = CSVUtility.SplitCSV(item.Daten, CSVUtility.DefaultSeparator);
                                        values.InsertRange(0, new[] { item.UserName, item.GTIN.ToString() });
                                        CSVUtility.WriteCSVRow(sw, values, forceQuotes: true);
                                    }
                                    return !dlg.IsCanceled;
                                });
                            }
                        }, true);
                    });
                return _ExportAllDataCommand;
            }
        }

        public ICommand ExportGTINListCommand
        {
            get
            {
                if (_ExportGTINListCommand == null)
                    _ExportGTINListCommand = new RelayICommand(p => !IsLoading, p => CSVExportDialog.Export(Items, ';'));
                return _ExportGTINListCommand;
            }
        }

        public string FilterFormatName
        {
            get => _FilterFormatName;
            set
            {
                _FilterFormatName = value;
                RaisePropertyChanged(nameof(FilterFormatName));
                // Clearing Items after each change discards rows loaded under the old format;
                // GetAdditionalWhere reads this value for the next query.
                Items = null;
            }
        }

        public ICommand ImportCommand
        {
            get
            {
                if (_ImportCommand == null)
                    _ImportCommand = new RelayICommand<AnreicherungFehlendeGTINGroup>(p => p != null, p =>
                    {
                        try
                        {
                            // item and cancel are filled inside the progress dialog callback and
                            // read after Show returns, so the edit window opens only after the
                            // lookups have finished.
                            Anreicherung.ImportItem item = null;
                            var cancel = false;
                            ProgressDialog.Show((pdlg, d) =>
                            {
                                var format = FileFormatInfos.FindByName(p.Format);
                                // An unknown format name cancels the import without a message.
                                if (format == null)
                                {
                                    cancel = true;
                                    return;
                                }
                                // Counts variations that already carry this GTIN; with one or more
                                // the user is asked whether to continue, and any answer other than
                                // Yes cancels.
                                var exists = ConnectionHandler.SqlExecuteScalar<int>(new SelectBuilder()
                                {
                                    Fields = Count.All,
                                    From = TableName.FromMappableObject<ArtikelVariationBase>(),
                                    Where = FieldValueComparer.FromMappableObject<ArtikelVariationBase>(nameof(ArtikelVariationBase.GTIN), DatabaseTypes.Database.Types.Operator.Equals, p.GTIN)
                                });
                                if (exists > 0 && MetroMessageBox.Show(AppEx.AppFindString("gtinXUsedInAtleastOneVariationContinueQuestion", p.GTIN), AppEx.AppFindString("duplicateGTIN"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
                                {
                                    cancel = true;
                                    return;
                                }

                                // The order matters: the row is parsed first, then
                                // TryToCompleteImportItem may replace parsed objects with existing
                                // records found by those parsed values.
                                item = new Anreicherung.ImportItem(p.GTIN, format, p.Daten);
                                FillImportItemFromRow(item, format);
                                TryToCompleteImportItem(item);
                            });

                            if (cancel) return;
                            // The user can review and change the prepared item; closing the window
                            // without a true result returns before anything is written.
                            var imdlg = new AnreicherungenAnzeigenMissingGTINImportItemEditWindow(item);
                            if (imdlg.ShowDialog() != true) return;

                            ProgressDialog.Show((pdlg, d) =>
                            {
                                // All inserts happen inside Import's single transaction call,
                                // shown with a progress dialog.
                                Import(item);
                            });
                            // Shown only after Import returns normally; an exception from the
                            // transaction goes to the catch block instead.
                            MetroMessageBox.Show(AppEx.AppFindString("importFromEnrichmentSuccessMessageWithValues", item.Lieferant, item.Artikel.Name, item.Variation.GTIN, item.Groesse, item.Farbe),
                                AppEx.AppFindString("import"), MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the lookups, dialogs or inserts is shown as an
                            // error message instead of leaving the command.
                            MetroMessageBox.ShowError(ex);
                        }
                    });
                return _ImportCommand;
            }
        }


        public ICommand SelectUserFilterCommand
        {
            get
            {
                if (_SelectUserFilterCommand == null)
                    _SelectUserFilterCommand = new RelayICommand(p =>
                    {
                        var dlg = new UserAuswahlDialog();
                        if (dlg.ShowDialog() == true)
                            UserFilter = dlg.SelectedItem;
                    });
                return _SelectUserFilterCommand;
            }
        }

        public UsedInAnreicherungView UsedInAnreicherungen
        {
            get => _UsedInAnreicherungen;
            protected set
            {
                _UsedInAnreicherungen = value;
                RaisePropertyChanged(nameof(UsedInAnreicherungen));
            }
        }

        public User UserFilter
        {
            get => _UserFilter;
            set
            {
                _UserFilter = value;
                RaisePropertyChanged(nameof(UserFilter));
                // Clearing Items discards rows loaded for the previous user; GetAdditionalWhere
                // adds the user ID condition on the next load.
                Items = null;
            }
        }

        protected override bool AddLimitToSelectBuilder => false;
        /// <summary>
        /// Copies cells of the parsed row into supplier, article, Merkmal and variation objects
        /// using the column indices of the format; a column missing from the row or unconvertible
        /// leaves the type default, mostly null. For LanravelBestand formats a second pass reads
        /// extra columns with the current value as default, so those cells only overwrite when
        /// present and convertible.
        /// </summary>
        private void FillImportItemFromRow(Anreicherung.ImportItem item, FileFormatInfos format)
        {
            // Artikel
            item.Lieferant.ShortCutIM32 = item.TryGetValueFromRow<string>(format.LieferantColumn);
            // The lazy getters of the import item create empty objects on first read, so these
            // assignments work on a freshly built item.
            item.Artikel.BeschreibungString = item.TryGetValueFromRow<string>(format.ArtikelBeschreibungColumn);
            item.Artikel.Zusatztext = item.TryGetValueFromRow<string>(format.ArtikelzusatzColumn);
            // A cell that fails conversion, such as text in the warranty column, yields null
            // rather than an exception because TryGetValueFromRow catches conversion errors.
            item.Artikel.Garantie = item.TryGetValueFromRow<int?>(format.GarantieColumn);
            item.Artikel.Gewicht = item.TryGetValueFromRow<double?>(format.GewichtColumn);
            item.Artikel.GroesseLaptopFach = item.TryGetValueFromRow<string>(format.LaptopfachColumn);
            item.Artikel.Abmessungen = item.TryGetValueFromRow<string>(format.MasseColumn);
            item.Artikel.Name = item.TryGetValueFromRow<string>(format.ProduktnameColumn);
            // Merkmale
            item.TrySetMerkmalFromRow(item.Hauptgruppe, format.MM1HauptgruppeColumn);
            // Each Merkmal gets its short code and non-localized name from the short text and long
            // text columns named by the format's MMInfo.
            item.TrySetMerkmalFromRow(item.Warengruppe, format.MM2WarengruppeColumn);
            item.TrySetMerkmalFromRow(item.Serie, format.MM3SerieColumn);
            item.TrySetMerkmalFromRow(item.Label, format.MM4LabelColumn);
            item.TrySetMerkmalFromRow(item.Material, format.MM5MaterialColumn);
            // Variation
            item.Variation.Lieferantfarbe = item.TryGetValueFromRow<string>(format.LieferantenfarbeColumn);
            // SKU and SKU2 come from separate columns and are both overwritten, so a missing
            // column sets null.
            item.Variation.SKU = item.TryGetValueFromRow<string>(format.SKUColumn);
            item.Variation.SKU2 = item.TryGetValueFromRow<string>(format.SKU2Column);
            item.TrySetMerkmalFromRow(item.Farbe, format.MM6FarbeColumn);
            item.TrySetMerkmalFromRow(item.Groesse, format.MM7GroesseColumn);

            // IM32 
            if (format is FileFormatInfos.LanravelBestand gb)
            {
                item.Lieferant.Description = item.TryGetValueFromRow<string>(gb.IMMarkeColumn, item.Lieferant.Description);

                item.Artikel.Artikelkennung = item.TryGetValueFromRow<string>(gb.IMArtikelkennzeichnungColumn, item.Artikel.Artikelkennung);
                // When the extra name column has a value it replaces the product name read earlier
                // from ProduktnameColumn.
                item.Artikel.Name = item.TryGetValueFromRow<string>(gb.IMArtikelnameColumn, item.Artikel.Name);
                // Passing the current value as default means an unconvertible price cell leaves
                // VKDouble as it was, e.g. an existing 0 stays 0.
                item.Artikel.VKDouble = item.TryGetValueFromRow<double>(gb.IMPreisColumn, item.Artikel.VKDouble);
                item.Artikel.EKDouble = item.TryGetValueFromRow<double>(gb.IMGrundpreisColumn, item.Artikel.EKDouble);

                // Both of these reads target Lieferantfarbe; the IMFarbe read runs second, so when
                // both cells are present its value wins.
                item.Variation.Lieferantfarbe = item.TryGetValueFromRow<string>(gb.IMBLEFarbeColumn, item.Variation.Lieferantfarbe);
                item.Variation.Lieferantfarbe = item.TryGetValueFromRow<string>(gb.IMFarbeColumn, item.Variation.Lieferantfarbe);

                // Warengruppe gets its short code and name from these columns in place of the
                // MMInfo values read above, again only where the cells hold a value.
                item.Warengruppe.ShortCutIM32 = item.TryGetValueFromRow<string>(gb.IMWarengruppeColumn, item.Warengruppe.ShortCutIM32);
                item.Warengruppe.NonLocalizedName = item.TryGetValueFromRow<string>(gb.IMWarengruppenbezeichnungColumn, item.Warengruppe.NonLocalizedName);
                item.Serie.NonLocalizedName = item.TryGetValueFromRow<string>(gb.IMSerieColumn, item.Serie.NonLocalizedName);
                item.Farbe.ShortCutIM32 = item.TryGetValueFromRow<string>(gb.IMFarbeSucheIColumn, item.Farbe.ShortCutIM32);
                item.Groesse.NonLocalizedName = item.TryGetValueFromRow<string>(gb.IMGroesseColumn, item.Groesse.NonLocalizedName);
            }
        }

        /// <summary>
        /// Shorthand for the full overload with no extra condition and no change to the select.
        /// </summary>
        private void FindBasedOnFields<T>(T item, Action<T> setNewItem, params string[] propNames) where T : MappableObject, new()
        {
            FindBasedOnFields(item, setNewItem, null, null, propNames);
        }

        /// <summary>
        /// Builds an equality query from the named properties of item that hold a non-null,
        /// non-blank value and passes the single matching record to setNewItem. Example: a supplier
        /// with ShortCutIM32 X and a blank Description is looked up on ShortCutIM32 alone. With no
        /// usable value nothing is queried, and without a match setNewItem is not called, so item
        /// is kept.
        /// </summary>
        private void FindBasedOnFields<T>(T item, Action<T> setNewItem, IWhereBuilder additionalWhere, Action<SelectBuilder> prepareSelectBuilder, params string[] propNames) where T : MappableObject, new()
        {
            // A null item returns at once, so callers need no check of their own.
            if (item == null) return;

            // Calling without property names throws, since there would be nothing to match on.
            if (propNames == null || propNames.Length == 0)
                throw new ArgumentNullException(nameof(propNames));

            var map = MappableObject.GetMap(typeof(T));
            var awhere = new AndWhere();
            foreach (var propname in propNames)
            {
                // Values are read through the mapping of T, so each name must resolve to a mapped
                // property there.
                var val = map.FindFieldByPropertyName(propname).Property.GetValue(item);
                if (val != null)
                {
                    // Blank strings add no condition, while non-string values such as 0 or false
                    // are still compared.
                    if (!(val is string s) || !string.IsNullOrWhiteSpace(s))
                        awhere.Add(FieldValueComparer.FromMappableObject<T>(propname, DatabaseTypes.Database.Types.Operator.Equals, val));
                }
            }
            // With no conditions the item is left untouched and no query runs.
            if (awhere.Count == 0)
                return;

            // The caller's extra condition, such as a Merkmal type ID, is combined with the value
            // conditions by AND.
            var fwhere = new AndWhere()
            {
                    additionalWhere,
                    awhere
            };
            var sb = PimMappableHelper.GetSelectAll<T>(fwhere);
            // Lets the caller add columns to the select before it is executed.
            prepareSelectBuilder?.Invoke(sb);
            var _item = ConnectionHandler.SqlExecuteMapSingle<T>(sb);
            // On a match the found record replaces the parsed object through the callback,
            // carrying its database ID, so Import treats it as existing and does not insert it
            // again.
            if (_item != null)
                setNewItem(_item);
        }

        /// <summary>
        /// Searches for an existing Merkmal of the type ID configured in settings for the given
        /// MERKMALTYPE, matching on short code and non-localized name; without a configured type ID
        /// the search is skipped and the parsed Merkmal stays new.
        /// </summary>
        private void FindBasedOnMMFields(Merkmal item, Action<Merkmal> setMM, MERKMALTYPE type)
        {
            var zuw = App.CurrentSettings.GetMerkmalZuweisung(type);
            var factoryMMTypeID = zuw?.TypeID;
            if (!factoryMMTypeID.HasValue)
                return;
            var typeWhere = FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), DatabaseTypes.Database.Types.Operator.Equals, factoryMMTypeID.Value);
            FindBasedOnFields(item, setMM, typeWhere, sb =>
            {
                // Adds the string-set columns to the select so the found Merkmal comes back with
                // its NameString filled.
                PimStringHelper.AddPimStringSelect<Merkmal>(sb, nameof(Merkmal.StringSetID), nameof(Merkmal.NameString));
            }, nameof(Merkmal.ShortCutIM32), nameof(Merkmal.NonLocalizedName));
        }


        /// <summary>
        /// Creates a link row of type T through its parameterless constructor, tying the owner's ID
        /// to the Merkmal's ID; both IDs must already be set, which is why Import calls this only
        /// after the owner and its Merkmals have been inserted.
        /// </summary>
        private T GetNewHAsMerkmalItem<T, TItem>(TItem item, MerkmalBase mm) where T : HasMerkmalBase where TItem : IDObject
        {
            var newitem = (T)Activator.CreateInstance(typeof(T));
            newitem.ForeignKey = item.ID;
            newitem.MerkmalID = mm.ID;
            return newitem;
        }
        /// <summary>
        /// Writes the prepared item in one transaction. For a new article it inserts the supplier
        /// if needed, two empty string sets, the article, its five article Merkmals and their link
        /// rows; then a variation is inserted in every case, with its size and color Merkmals and
        /// their links. The value each insert returns is stored as the new ID so later rows can
        /// reference it.
        /// </summary>
        private void Import(Anreicherung.ImportItem item)
        {
            ConnectionHandler.SqlUseTransaction(ctpair =>
            {
                // An article found by TryToCompleteImportItem has a non-zero ID, so supplier,
                // article and article Merkmals are skipped and only a new variation is added.
                if (item.Artikel.ID == 0)
                {
                    if (item.Lieferant.ID == 0)
                    {
                        // A supplier matched in the database keeps its ID and is not inserted
                        // again.
                        item.Lieferant.TrySetAddedInfo(App.User);
                        item.Lieferant.ID = ctpair.ExecuteNonQuery(item.Lieferant.ToInsertBuilder());
                    }

                    item.Artikel.TrySetAddedInfo(App.User);
                    item.Artikel.LieferantID = item.Lieferant.ID;
                    // The article references two string sets, so empty StringSet rows are inserted
                    // first and their returned IDs stored on the article.
                    item.Artikel.BeschreibungStringID = ctpair.ExecuteNonQuery(new StringSet().ToInsertBuilder());
                    item.Artikel.PflegeStringID = ctpair.ExecuteNonQuery(new StringSet().ToInsertBuilder());
                    item.Artikel.ID = ctpair.ExecuteNonQuery(item.Artikel.ToInsertBuilder());

                    // ImportMerkmal skips Merkmals already matched to records, so only new ones
                    // are inserted, and every Merkmal has an ID before the link rows are built.
                    ImportMerkmal(item.Hauptgruppe, ctpair);
                    ImportMerkmal(item.Warengruppe, ctpair);
                    ImportMerkmal(item.Serie, ctpair);
                    ImportMerkmal(item.Label, ctpair);
                    ImportMerkmal(item.Material, ctpair);

                    var amerkmals = new[]
                    {
                    GetNewHAsMerkmalItem<ArtikelMerkmal, Artikel>(item.Artikel, item.Hauptgruppe),
                    GetNewHAsMerkmalItem<ArtikelMerkmal, Artikel>(item.Artikel, item.Warengruppe),
                    GetNewHAsMerkmalItem<ArtikelMerkmal, Artikel>(item.Artikel, item.Serie),
                    GetNewHAsMerkmalItem<ArtikelMerkmal, Artikel>(item.Artikel, item.Label),
                    GetNewHAsMerkmalItem<ArtikelMerkmal, Artikel>(item.Artikel, item.Material)
                };
                    // All five article links are written with a single insert.
                    ctpair.ExecuteNonQuery(amerkmals.ToInsertBuilder(true));

                }

                item.Variation.TrySetAddedInfo(App.User);
                // Set after the article block, so it points to either the found article or the one
                // just inserted.
                item.Variation.IDArtikel = item.Artikel.ID;
                item.Variation.ID = ctpair.ExecuteNonQuery(item.Variation.ToInsertBuilder());

                // Size and color must have IDs before their link rows are created below.
                ImportMerkmal(item.Groesse, ctpair);
                ImportMerkmal(item.Farbe, ctpair);

                ctpair.ExecuteNonQuery(new VariationsMerkmal[]
                {
                GetNewHAsMerkmalItem<VariationsMerkmal, ArtikelVariation>(item.Variation, item.Groesse),
                GetNewHAsMerkmalItem<VariationsMerkmal, ArtikelVariation>(item.Variation, item.Farbe),
                }.ToInsertBuilder(true));
            });
        }

        /// <summary>
        /// Inserts a Merkmal only when its ID is 0, first giving it a new empty string set;
        /// Merkmals that already have an ID return without change.
        /// </summary>
        private void ImportMerkmal(Merkmal mm, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> ctpair)
        {
            if (mm.ID != 0)
                return;
            mm.StringSetID = ctpair.ExecuteNonQuery(new StringSet().ToInsertBuilder());
            mm.TrySetAddedInfo(App.User);
            mm.ID = ctpair.ExecuteNonQuery(mm.ToInsertBuilder());
        }

        /// <summary>
        /// Swaps parsed objects for existing records where they match: the supplier by short code
        /// and description, the article by name alone. If only the article was found, its supplier
        /// is loaded by LieferantID so the two belong together. Article Merkmals are searched only
        /// for a new article, because Import writes them only then, while size and color are
        /// searched in every case because a new variation is always created.
        /// </summary>
        private void TryToCompleteImportItem(Anreicherung.ImportItem item)
        {
            // Sucht nach Lieferant/Artikel/MM wenn neu
            FindBasedOnFields<LieferantBase>(item.Lieferant, o => item.Lieferant = o, nameof(Lieferant.ShortCutIM32), nameof(Lieferant.Description));
            FindBasedOnFields<Artikel>(item.Artikel, o => item.Artikel = o, nameof(Artikel.Name));

            // Applies when the supplier found no match but the article did and references a
            // supplier.
            if (item.Lieferant.ID == 0 && item.Artikel.LieferantID != 0)
                item.Lieferant = MySqlHandler.SqlExecuteMapSingleSelectAll<Lieferant>(FieldValueComparer.FromMappableObject<Lieferant>(nameof(Lieferant.ID), DatabaseTypes.Database.Types.Operator.Equals, item.Artikel.LieferantID));

            // Skip the Assortmentpart when the Artikel is part of the database
            if (item.Artikel.ID == 0)
            {
                FindBasedOnMMFields(item.Warengruppe, o => item.Warengruppe = o, MERKMALTYPE.ARTIKELWARENGRUPPE);
                FindBasedOnMMFields(item.Hauptgruppe, o => item.Hauptgruppe = o, MERKMALTYPE.ARTIKELHAUPTGRUPPE);
                FindBasedOnMMFields(item.Serie, o => item.Serie = o, MERKMALTYPE.ARTIKELSERIE);
                FindBasedOnMMFields(item.Label, o => item.Label = o, MERKMALTYPE.ARTIKELLABEL);
                FindBasedOnMMFields(item.Material, o => item.Material = o, MERKMALTYPE.ARTIKELMATERIAL);
            }
            // Size and color are looked up regardless of the article, since the new variation
            // always links to them.
            FindBasedOnMMFields(item.Groesse, o => item.Groesse = o, MERKMALTYPE.ARTIKELGROESSE);
            FindBasedOnMMFields(item.Farbe, o => item.Farbe = o, MERKMALTYPE.ARTIKELFARBE);
        }

        /// <summary>
        /// Always restricts results by the date range on their date, adds a GTIN match on the
        /// search text as a like comparison or exact equality, the user ID when a user filter is
        /// set, and the format name when one is chosen. The full CSV export uses the same
        /// conditions, so it covers the same rows as the list.
        /// </summary>
        protected override IWhereBuilder GetAdditionalWhere()
        {
            var and = new AndWhere()
            {
                DateRange.GetWhereBuilder<AnreicherungResult>(nameof(AnreicherungResult.Date))
            };
            // Blank or whitespace-only search text adds no condition.
            if (!string.IsNullOrWhiteSpace(SearchText))
                and.Add(new OrWhere()
                {
                    LikeWhereFrontBackWhitespaceBuilder.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), SearchText),
                    FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), DatabaseTypes.Database.Types.Operator.Equals, SearchText)
                });
            if (UserFilter != null)
                and.Add(FieldValueComparer.FromMappableObject<AnreicherungResult>(nameof(AnreicherungResult.UserID), DatabaseTypes.Database.Types.Operator.Equals, UserFilter.ID));
            if (FilterFormatName != null)
                and.Add(FieldValueComparer.FromMappableObject<AnreicherungResult>(nameof(AnreicherungResult.FormatName), DatabaseTypes.Database.Types.Operator.Equals, FilterFormatName));
            return and;
        }

        /// <summary>
        /// Groups missing GTINs by GTIN and format name, counting rows into Count, and left-joins
        /// variations on GTIN so VariationWithGTINExists tells whether any variation already has
        /// it. Ordering puts GTINs without a variation first, then the most frequent, e.g. GTIN A
        /// with 5 rows and no variation comes before GTIN B with 9 rows that has one.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            var sb = new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    Field.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), true),
                    Count.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), MappableObject.GetFieldByPropertyName<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Count))), // Count GTINs and store as "Count" for internal sorting
                    Field.FromMappableObject<EditorAnreicherungResult, AnreicherungFehlendeGTINGroup>(nameof(EditorAnreicherungResult.FormatName), nameof(AnreicherungFehlendeGTINGroup.Format)),
                    new Comparer()
                    {
                        Left = Count.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.ID)),
                        Operator = DatabaseTypes.Database.Types.Operator.GreaterThen,
                        Right = new ValueField(0),
                        Alias = MappableObject.GetFieldByPropertyName<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.VariationWithGTINExists))
                    }
                },
                From = new JoinBuilder()
                {
                    Left = JoinBuilder.FromMappableRelation<AnreicherungFehlendeGTINGroup, AnreicherungResult>(),
                    Join = Join.Left,
                    Right = TableName.FromMappableObject<ArtikelVariationBase>(),
                    On = FieldComparer.FromMappableRelation<AnreicherungFehlendeGTINGroup, ArtikelVariationBase>()
                },
                Group = new GroupByCollection()
                {
                    GroupBy.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), true),
                    GroupBy.FromMappableObject<EditorAnreicherungResult>(nameof(EditorAnreicherungResult.FormatName), true)
                },
                OrderBy = new OrderByCollecion()
                {
                    OrderBy.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.VariationWithGTINExists),  SortDirection.Ascending),
                    OrderBy.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Count),  SortDirection.Descending)
                }
            };
            // With neither a start nor an end date the user must confirm the load, and any answer
            // other than Yes returns null instead of a query.
            if (!DateRange.StartDate.HasValue && !DateRange.EndDate.HasValue)
                if (MetroMessageBox.Show(AppEx.AppFindString("noDateRangeLongLoadingTimeWarning"), AppEx.AppFindString("date"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    return null;

            return sb;
        }

        protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb) => null;

        /// <summary>
        /// Builds both child views for a new row, or clears them when the selection is cleared; the
        /// new DataGroupView is subscribed so picking a data row updates DataFields.
        /// </summary>
        protected override void SelectedItemChanged(AnreicherungFehlendeGTINGroup oldItem, AnreicherungFehlendeGTINGroup newItem)
        {
            if (newItem == null)
            {
                UsedInAnreicherungen = null;
                DataGroups = null;
                DataGroups_SelectedItemChangedEvent(this, null);
            }
            else
            {
                UsedInAnreicherungen = new UsedInAnreicherungView(this);
                DataGroups = new DataGroupView(this);
                DataGroups.SelectedItemChangedEvent += DataGroups_SelectedItemChangedEvent;
                // Clears DataFields until the new group view selects a data row.
                DataGroups_SelectedItemChangedEvent(this, null);
            }
        }

        /// <summary>
        /// Builds a field breakdown for the picked data row, or clears it when the argument is
        /// null.
        /// </summary>
        private void DataGroups_SelectedItemChangedEvent(object sender, AnreicherungFehlendeGTINGroup e)
        {
            if (e == null)
                DataFields = null;
            else
                DataFields = new DataFieldViewModel(e);
        }

        /// <summary>
        /// Mapping target for the full export: a missing-GTIN row together with the format name and
        /// username joined in by the export query.
        /// </summary>
        public class AnreicherungFehlendeGTINAllData : AnreicherungFehlendeGTIN
        {
            private string _FormatName;

            private string _UserName;
            /// <summary>
            /// Format des letzen Anreicheungsdatensatzes
            /// </summary>
            [Mappable]
            public string FormatName
            {
                get => _FormatName;
                set
                {
                    _FormatName = value;
                    RaisePropertyChanged(nameof(FormatName));
                }
            }

            [Mappable]
            public string UserName
            {
                get => _UserName;
                set
                {
                    _UserName = value;
                    RaisePropertyChanged(nameof(UserName));
                }
            }
        }
        /// <summary>
        /// Presents one stored data row as a list of cells, each with its index, the header the
        /// row's format gives for that index, and its text.
        /// </summary>
        public class DataFieldViewModel : SearchableItemsList<FieldValue, string>
        {
            private FileFormatInfos _Format;

            public DataFieldViewModel(AnreicherungFehlendeGTINGroup e) => Data = e;

            public AnreicherungFehlendeGTINGroup Data
            {
                get;
            }

            public FileFormatInfos Format
            {
                get => _Format;
                private set
                {
                    _Format = value;
                    RaisePropertyChanged(nameof(Format));
                }
            }

            protected override ObservableCollection<FieldValue> LoadItems(System.Threading.CancellationToken token, out long totalItemsCount)
            {
                // The format is looked up once and kept for later loads; an unknown name throws
                // InvalidOperationException.
                if (Format == null)
                {
                    Format = FileFormatInfos.FindByName(Data.Format);
                    if (Format == null)
                        throw new InvalidOperationException("Format not found!");
                }

                // Splits on ';' and names each cell by its array index, e.g. the third cell gets
                // index 2 and the format's header for index 2; the total count equals the number
                // of cells.
                var items = CSVUtility.SplitCSV(Data.Daten, ';');
                totalItemsCount = items.Count;
                var rtval = new ObservableCollection<FieldValue>();
                for (var i = 0; i < items.Count; i++)
                {
                    var headername = Format.GetCellHeaderByArrayIndex(i);
                    var val = new FieldValue(i, headername) { Value = items[i] };
                    rtval.Add(val);
                }
                return rtval;
            }

            /// <summary>
            /// Load errors are shown to the user as an error message box.
            /// </summary>
            protected override void OnLoadError(Exception ex) => ex.ShowAsErrorMessageBox();
        }

        /// <summary>
        /// Lists the distinct data rows recorded for the parent's selected GTIN, grouped by format,
        /// data and GTIN, most frequent first.
        /// </summary>
        public class DataGroupView : ListViewModel<AnreicherungFehlendeGTINGroup, string>
        {
            public DataGroupView(AnreicherungenAnzeigenMissingGTINsViewModel parent) => MissinGtinsView = parent;

            public AnreicherungenAnzeigenMissingGTINsViewModel MissinGtinsView
            {
                get;
            }

            /// <summary>
            /// Reads MissinGtinsView.SelectedItem.GTIN, so it needs a selected parent row;
            /// SelectedItemChanged creates this view only for a non-null row.
            /// </summary>
            protected override SelectBuilder GetSelelectBuilder()
            {
                var sb = new SelectBuilder()
                {
                    Fields = new FieldCollection()
                    {
                        Field.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Daten), true),
                        Count.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Daten), MappableObject.GetFieldByPropertyName<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Count))), // Count GTINs and store as "Count" for internal sorting
                        Field.FromMappableObject<EditorAnreicherungResult, AnreicherungFehlendeGTINGroup>(nameof(EditorAnreicherungResult.FormatName), nameof(AnreicherungFehlendeGTINGroup.Format)),
                        Field.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), true)
                    },
                    From = JoinBuilder.FromMappableRelation<EditorAnreicherungResult, AnreicherungFehlendeGTINGroup>(),
                    Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), DatabaseTypes.Database.Types.Operator.Equals, MissinGtinsView.SelectedItem.GTIN),
                    Group = new GroupByCollection()
                    {
                        GroupBy.FromMappableObject<EditorAnreicherungResult>(nameof(EditorAnreicherungResult.FormatName), true),
                        GroupBy.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Daten), true),
                        GroupBy.FromMappableObject<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.GTIN), true)
                    },
                    OrderBy = new OrderBy(MappableObject.GetFieldByPropertyName<AnreicherungFehlendeGTINGroup>(nameof(AnreicherungFehlendeGTINGroup.Count)), SortDirection.Descending),
                };
                // Applies only the parent's date range to the result date; the user, format and
                // search filters are not used here.
                MissinGtinsView.DateRange.AddWhereBuilder<EditorAnreicherungResult>(nameof(EditorAnreicherungResult.Date), sb);
                return sb;
            }

            /// <summary>
            /// After each load the first row, the most frequent given the ordering, is selected by
            /// its Daten value; an empty result selects nothing.
            /// </summary>
            protected override void OnItemsChanged(ObservableCollection<AnreicherungFehlendeGTINGroup> items)
            {
                base.OnItemsChanged(items);
                if (items.Count == 0)
                    return;
                var item = items[0];
                SelectedValue = item.Daten;
            }

            protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb) => null;
        }
        /// <summary>
        /// One cell of a data row: its zero-based array index, header name and text.
        /// </summary>
        public class FieldValue : NotifyBase
        {
            private string _Value;

            public FieldValue(int index, string name)
            {
                Index = index;
                Name = name;
            }
            /// <summary>
            /// Converts the zero-based Index with ExcelColumnFromArrayIndex from the statically
            /// imported Excel class.
            /// </summary>
            public string ExcelColIndex => ExcelColumnFromArrayIndex(Index);
            /// <summary>
            /// ArrayIndex
            /// </summary>
            public int Index
            {
                get;
            }
            public string Name
            {
                get;
            }
            public string Value
            {
                get => _Value;
                set
                {
                    _Value = value;
                    RaisePropertyChanged(nameof(Value));
                }
            }
        }
        /// <summary>
        /// Holds a parsed data row and the objects to be inserted; each object property creates a
        /// default on first read, Merkmals with their configured type ID, so members can be
        /// assigned without null checks.
        /// </summary>
        public class ImportItem : NotifyBase
        {
            private Artikel _Artikel;
            private Merkmal _Farbe;
            private Merkmal _Groesse;

            private Merkmal _Hauptgruppe;

            private Merkmal _Label;

            private LieferantBase _Lieferant;

            private Merkmal _Material;
            private Merkmal _Serie;

            private ArtikelVariation _Variation;

            private Merkmal _Warengruppe;

            /// <summary>
            /// The data text is split on ';' once here, and Row indices are the column numbers
            /// TryGetValueFromRow expects.
            /// </summary>
            public ImportItem(long gTIN, FileFormatInfos format, string daten)
            {
                GTIN = gTIN;
                Format = format;
                Row = CSVUtility.SplitCSV(daten, ';');
            }

            public Artikel Artikel
            {
                // Assigning inside the getter keeps the created default, so later reads return the
                // same instance.
                get => _Artikel = _Artikel ?? new Artikel();
                set
                {
                    _Artikel = value;
                    RaisePropertyChanged(nameof(Artikel));
                }
            }

            public Merkmal Farbe
            {
                get => _Farbe = _Farbe ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELFARBE);
                set
                {
                    _Farbe = value;
                    RaisePropertyChanged(nameof(Farbe));
                }
            }

            public FileFormatInfos Format
            {
                get;
            }

            public Merkmal Groesse
            {
                get => _Groesse = _Groesse ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELGROESSE);
                set
                {
                    _Groesse = value;
                    RaisePropertyChanged(nameof(Groesse));
                }
            }

            public long GTIN
            {
                get;
            }

            public Merkmal Hauptgruppe
            {
                get => _Hauptgruppe = _Hauptgruppe ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELHAUPTGRUPPE);
                set
                {
                    _Hauptgruppe = value;
                    RaisePropertyChanged(nameof(Hauptgruppe));
                }
            }

            public Merkmal Label
            {
                get => _Label = _Label ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELLABEL);
                set
                {
                    _Label = value;
                    RaisePropertyChanged(nameof(Label));
                }
            }

            public LieferantBase Lieferant
            {
                get => _Lieferant = _Lieferant ?? new LieferantBase();
                set
                {
                    _Lieferant = value;
                    RaisePropertyChanged(nameof(Lieferant));
                }
            }

            public Merkmal Material
            {
                get => _Material = _Material ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELMATERIAL);
                set
                {
                    _Material = value;
                    RaisePropertyChanged(nameof(Material));
                }
            }

            public System.Collections.Generic.List<string> Row
            {
                get;
            }

            public Merkmal Serie
            {
                get => _Serie = _Serie ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELSERIE);
                set
                {
                    _Serie = value;
                    RaisePropertyChanged(nameof(Serie));
                }
            }

            public ArtikelVariation Variation
            {
                // The variation carries the item's GTIN both when it is created here and when one
                // is assigned through the setter.
                get => _Variation = _Variation ?? new ArtikelVariation() { GTIN = GTIN };
                set
                {
                    _Variation = value;
                    if (_Variation != null)
                        _Variation.GTIN = GTIN;
                    RaisePropertyChanged(nameof(Variation));
                }
            }

            public Merkmal Warengruppe
            {
                get => _Warengruppe = _Warengruppe ?? GetEmptyMMWithTypeID(MERKMALTYPE.ARTIKELWARENGRUPPE);
                set
                {
                    _Warengruppe = value;
                    RaisePropertyChanged(nameof(Warengruppe));
                }
            }

            /// <summary>
            /// Falls back to default(T), which is null for strings and nullable types.
            /// </summary>
            public T TryGetValueFromRow<T>(int excelCol) => TryGetValueFromRow<T>(excelCol, default);

            /// <summary>
            /// Returns defaultValue when the column is -1, lies beyond the row, or fails conversion
            /// to T; e.g. with Row [x, 12] column 1 as int gives 12, while column 5 gives
            /// defaultValue.
            /// </summary>
            public T TryGetValueFromRow<T>(int excelCol, T defaultValue)
            {
                if (excelCol == -1)
                    return defaultValue;
                if (!Row.TryGet(excelCol, out var val))
                    return defaultValue;

                try
                {
                    return val.ChangeType<T>();
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }

            /// <summary>
            /// Reads the short text and long text column numbers from the format's MMInfo.
            /// </summary>
            public void TrySetMerkmalFromRow(MerkmalBase mm, FileFormatInfos.MMInfo info) => TrySetMerkmalFromRow(mm, info.KurztextColumn, info.LangtextColumn);

            /// <summary>
            /// Both fields are overwritten, so a missing column sets them to null.
            /// </summary>
            public void TrySetMerkmalFromRow(MerkmalBase mm, int ktcol, int ltCol)
            {
                mm.ShortCutIM32 = TryGetValueFromRow<string>(ktcol);
                mm.NonLocalizedName = TryGetValueFromRow<string>(ltCol);
            }

            /// <summary>
            /// A missing type ID in the settings becomes 0 through GetValueOrDefault.
            /// </summary>
            private static Merkmal GetEmptyMMWithTypeID(MERKMALTYPE type) => new Merkmal()
            {
                MerkmalTypeID = App.CurrentSettings.GetMerkmalZuweisung(type).TypeID.GetValueOrDefault()
            };
        }

        /// <summary>
        /// Lists enrichment results, with their usernames, that recorded the parent's selected GTIN
        /// as missing within the parent's date range.
        /// </summary>
        public class UsedInAnreicherungView : ListViewModel<EditorAnreicherungResult, long>
        {
            public UsedInAnreicherungView(AnreicherungenAnzeigenMissingGTINsViewModel parent) => MissinGtinsView = parent;

            public AnreicherungenAnzeigenMissingGTINsViewModel MissinGtinsView
            {

                get;
            }

            /// <summary>
            /// The inner join with the missing-GTIN table keeps only results that have a row for
            /// this GTIN, and the where clause reads the parent's SelectedItem, so a selected row
            /// is required.
            /// </summary>
            protected override SelectBuilder GetSelelectBuilder()
            {
                var sb = new SelectBuilder()
                {
                    Fields = new FieldCollection()
                    {
                        TableName.FromMappableObject<EditorAnreicherungResult>(),
                        Field.FromMappableObject<User, EditorAnreicherungResult>(nameof(User.Username), nameof(EditorAnreicherungResult.UserName))
                    },
                    From = new JoinBuilder()
                    {
                        Left = JoinBuilder.FromMappableRelation<User, EditorAnreicherungResult>(),
                        Join = Join.Inner,
                        Right = TableName.FromMappableObject<AnreicherungFehlendeGTIN>(),
                        On = FieldComparer.FromMappableRelation<AnreicherungFehlendeGTIN, EditorAnreicherungResult>()
                    },
                    Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.GTIN), DatabaseTypes.Database.Types.Operator.Equals, MissinGtinsView.SelectedItem.GTIN)
                };
                MissinGtinsView.DateRange.AddWhereBuilder<EditorAnreicherungResult>(nameof(EditorAnreicherungResult.Date), sb);
                return sb;
            }

            protected override SelectBuilder PrepareCommandForCounting(SelectBuilder sb) => null;
        }

        /// <summary>
        /// Row of the main list: one GTIN for one format, with how often it was recorded and
        /// whether a variation already has it.
        /// </summary>
        public class AnreicherungFehlendeGTINGroup : AnreicherungFehlendeGTIN
        {
            private int _Count;

            private string _Format;

            private bool _VarationWithGTINExists;

            /// <summary>
            /// Filled from the grouped count in the select and used to order rows by frequency.
            /// </summary>
            [Mappable]
            public int Count
            {
                get => _Count;
                set
                {
                    _Count = value;
                    RaisePropertyChanged(nameof(Count));
                }
            }

            /// <summary>
            /// Format name of the enrichment result, mapped from
            /// EditorAnreicherungResult.FormatName by the list and data-group queries.
            /// </summary>
            [Mappable]
            public string Format
            {
                get => _Format;
                set
                {
                    _Format = value;
                    RaisePropertyChanged(nameof(Format));
                }
            }

            /// <summary>
            /// True, on last Anreicherunsgdata the GTIn was found in a variation.
            /// </summary>
            [Mappable]
            public bool VariationWithGTINExists
            {
                get => _VarationWithGTINExists;
                set
                {
                    _VarationWithGTINExists = value;
                    RaisePropertyChanged(nameof(VariationWithGTINExists));
                }
            }
        }
    }
}
