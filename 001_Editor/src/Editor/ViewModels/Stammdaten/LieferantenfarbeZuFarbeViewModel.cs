/*
 * Reassigns the variation feature of every article variation that belongs to one supplier and
 * carries a given supplier colour text. The user picks the supplier and the target feature through
 * dialogs and types the colour, and the execute command is enabled only while all three are set.
 * When run, a background task opens one transaction. It first deletes the existing feature links
 * of the configured variation-feature type on the matching variations, then inserts one link from
 * each matching variation to the target feature. IsLoading brackets the work, and any error is
 * shown in a message box on the UI thread.
 */
using de.BrileTia.Core.UI;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class LieferantenfarbeZuFarbeViewModel : NotifyBase
    {
        #region Fields

        /// <summary>
        /// Commands are created on first access and then reused.
        /// </summary>
        RelayICommand _ExecuteCommand;
        bool _IsLoading;
        string _Lieferantenfarbe;
        Merkmal _ZielMerkmal;
        Lieferant _SelectedLieferant;
        RelayICommand _SelectLieferantCommand;
        RelayICommand _SelectZielMerkmalCommand;

        #endregion //Fields

        #region Properties

        public ICommand ExecuteCommand {
            get {
                if (_ExecuteCommand == null) {
                    // The colour must contain at least one non-whitespace character; an empty or
                    // blank text keeps the command disabled.
                    _ExecuteCommand = new RelayICommand(p => {
                        return SelectedLieferant != null
                            && !string.IsNullOrWhiteSpace(Lieferantenfarbe)
                            && ZielMerkmal != null;
                    }, p => {
                        // Read on the calling thread before the task starts; its TypeID limits
                        // which existing links the delete step removes.
                        MerkmalZuweisung zuweisung = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.VARIATIONSMERKMALE);

                        // The database work runs off the UI thread. The selected supplier, colour
                        // and feature are read inside the task, when the queries are built.
                        Task.Run(() => {
                            IsLoading = true;

                            try {
                                // The inner finally resets IsLoading before the outer catch shows
                                // an error, so the busy state also ends on failure.
                                try {
                                    // Delete and insert share one transaction callback, so both
                                    // steps use the same transaction.
                                    ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>.SqlUseTransaction((ctpair) => {
                                        #region Delete

                                        // The query joins the feature links to their variations,
                                        // features and articles. It returns only the
                                        // VariationsMerkmal columns, filtered by configured
                                        // feature type, exact colour text and supplier ID.
                                        SelectBuilder deleteSelect = new SelectBuilder() {
                                            Fields = TableName.FromMappableObject<VariationsMerkmal>(),

                                            From = new JoinBuilder() {
                                                Left = new JoinBuilder() {
                                                    Left = JoinBuilder.FromMappableRelation<VariationsMerkmal, ArtikelVariation>(),
                                                    Right = TableName.FromMappableObject<Merkmal>(),
                                                    On = FieldComparer.FromMappableRelation<Merkmal, VariationsMerkmal>()
                                                },
                                                Right = TableName.FromMappableObject<Artikel>(),
                                                On = FieldComparer.FromMappableRelation<Artikel, ArtikelVariation>()
                                            },
                                            Where = new AndWhere() {
                                                FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equals, zuweisung.TypeID),
                                                FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equals, Lieferantenfarbe),
                                                FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, SelectedLieferant.ID)
                                            }
                                        };

                                        // All matching links are loaded into a list first, and
                                        // each one is then deleted through its own delete builder.
                                        foreach (VariationsMerkmal delete in ctpair.ExecuteMapAll<List<VariationsMerkmal>, VariationsMerkmal>(deleteSelect)) {
                                            ctpair.ExecuteNonQuery(delete.ToDeleteBuilder());
                                        }

                                        #endregion //Delete

                                        #region Insert

                                        // The query uses the same colour and supplier filters but
                                        // no feature-type filter, so every matching variation
                                        // receives the new link, even one that had no link before.
                                        // Example: supplier 42 has colour "rot" on three
                                        // variations, and two of them carry a link of the
                                        // configured type. The delete removes those two links, and
                                        // the insert adds three links to the target feature.
                                        SelectBuilder insertSelect = new SelectBuilder() {
                                            Fields = TableName.FromMappableObject<ArtikelVariation>(),
                                            From = JoinBuilder.FromMappableRelation<Artikel, ArtikelVariation>(),
                                            Where = new AndWhere() {
                                                FieldValueComparer.FromMappableObject<ArtikelVariation>(nameof(ArtikelVariation.Lieferantfarbe), Operator.Equals, Lieferantenfarbe),
                                                FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.LieferantID), Operator.Equals, SelectedLieferant.ID)
                                            }
                                        };

                                        foreach (ArtikelVariation artvar in ctpair.ExecuteMapAll<List<ArtikelVariation>, ArtikelVariation>(insertSelect)) {
                                            // The new link points at the target feature and uses
                                            // the variation's ID as ForeignKey.
                                            VariationsMerkmal vm = new VariationsMerkmal() {
                                                MerkmalID = ZielMerkmal.ID,
                                                ForeignKey = artvar.ID
                                            };
                                            ctpair.ExecuteNonQuery(vm.ToInsertBuilder());
                                        }

                                        #endregion //Insert
                                    }, IsolationLevel.Unspecified, true);
                                }
                                finally {
                                    IsLoading = false;
                                }
                            }
                            catch (Exception ex) {
                                // The task runs on a pool thread, so the message box is marshalled
                                // to the UI thread; it shows the full exception text.
                                Application.Current.Dispatcher.Invoke(() => {
                                    MetroMessageBox.Show(ex.ToString(), AppEx.AppFindString("error"));
                                });
                            }
                        });
                    });
                }
                return _ExecuteCommand;
            }
        }

        /// <summary>
        /// Also set from the background task, so change notifications can come from a non-UI
        /// thread.
        /// </summary>
        public bool IsLoading {
            get {
                return _IsLoading;
            }
            set {
                _IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public string Lieferantenfarbe {
            get {
                return _Lieferantenfarbe;
            }
            set {
                _Lieferantenfarbe = value;
                RaisePropertyChanged(nameof(Lieferantenfarbe));
            }
        }

        public Lieferant SelectedLieferant {
            get {
                return _SelectedLieferant;
            }
            set {
                _SelectedLieferant = value;
                RaisePropertyChanged(nameof(SelectedLieferant));
            }
        }

        public ICommand SelectLieferantCommand {
            get {
                if (_SelectLieferantCommand == null) {
                    _SelectLieferantCommand = new RelayICommand(p => {
                        LieferantAuswahlDialog dlg = new LieferantAuswahlDialog();
                        // ShowDialog returns a nullable bool; only true takes the selection, and a
                        // cancel keeps the previous supplier.
                        if (dlg.ShowDialog() == true) {
                            SelectedLieferant = dlg.SelectedItem;
                        }
                    });
                }
                return _SelectLieferantCommand;
            }
        }

        public ICommand SelectZielMerkmalCommand {
            get {
                if (_SelectZielMerkmalCommand == null) {
                    _SelectZielMerkmalCommand = new RelayICommand(p => {
                        // The dialog gets the same variation-feature TypeID that the delete step
                        // filters on.
                        MerkmalAuswahlDialog dlg = new MerkmalAuswahlDialog(App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.VARIATIONSMERKMALE).TypeID);
                        if (dlg.ShowDialog() == true) {
                            ZielMerkmal = dlg.SelectedItem;
                        }
                    });
                }
                return _SelectZielMerkmalCommand;
            }
        }

        public Merkmal ZielMerkmal {
            get {
                return _ZielMerkmal;
            }
            set {
                _ZielMerkmal = value;
                RaisePropertyChanged(nameof(ZielMerkmal));
            }
        }

        #endregion //Properties
    }
}
