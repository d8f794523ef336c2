/*
 * For every selected article, this finds the article's feature of the Warengruppe assignment type
 * and links the article to the Hauptgruppe-type feature whose ShortCutIM32 is derived from it.
 * Execute checks the settings and asks the user first, then runs the work on a worker task inside
 * one SQL transaction. In that transaction, GetWarengtuppenArtikelMap groups the articles by their
 * Warengruppe feature, DeleteOldHauptgruppen removes each matched group's current Hauptgruppe
 * links, and all new links are inserted in one batch at the end. clearItemsAction runs only after
 * the transaction callback returns without throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using static de.BrileTia.UI.AppEx;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    internal class HauptgruppeVonWarengruppeAuffüllenCommand : FeldAuffüllenCommandBase<EditorArtikel, int?>
    {
        #region Fields

        /// <summary>
        /// Called from the worker task, not the UI thread, and only after the transaction callback
        /// has completed without an exception.
        /// </summary>
        private readonly Action clearItemsAction;

        #endregion Fields

        #region Constructors

        public HauptgruppeVonWarengruppeAuffüllenCommand(Func<IEnumerable<EditorArtikel>> getItemsList, Action clearItemsAction, Action<bool> setIsRunning) : base(null, getItemsList, setIsRunning)
        {
            this.clearItemsAction = clearItemsAction;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Always true; the checks that decide whether anything happens are in Execute, which
        /// returns silently when they fail.
        /// </summary>
        public override bool CanExecute(int? parameter)
        {
            return true;
        }

        public override void Execute(int? parameter)
        {
            var wgz = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.WARENGRUPPE);
            var hgz = App.CurrentSettings.GetMerkmalZuweisung(MERKMALTYPE.HAUPTGRUPPE);
            var artikel = GetItemsList();
            // Returns before any prompt when no article is given or either assignment or its
            // TypeID is missing, because both TypeIDs are used as filter values in the queries
            // below.
            if (IEnumerableExtension.IsEmpty(artikel) || wgz == null || wgz.TypeID == null || hgz == null || hgz.TypeID == null)
            {
                return;
            }
            // Only an explicit Yes continues; any other result cancels before the worker task is
            // started.
            if (MetroMessageBox.Show(AppFindString("warningnFillSelection"), AppFindString("fill"),
                MetroMessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            Task.Run(new Action(() => 
            {
                IsRunning = true;
                try
                {
                    // The reads, deletes and the final insert all share the transaction executor
                    // ctpair; an exception from any of them skips clearItemsAction and goes to the
                    // catch below.
                    ConnectionHandler.SqlUseTransaction((ctpair) =>
                    {
                        var warengruppenArtikelMap = GetWarengtuppenArtikelMap(wgz, artikel, ctpair);


                        var newHauptgruppenArtikelMerkmales = new List<ArtikelMerkmal>(); 
                        foreach (var warengruppeArtikelPair in  warengruppenArtikelMap)
                        {
                            // The key's ShortCutIM32 after SafeSubstring(1), or null when the key
                            // has none, is the value matched against ShortCutIM32 of features with
                            // type hgz.TypeID.
                            var shortcutIM32 = warengruppeArtikelPair.Key.ShortCutIM32?.SafeSubstring(1);

                            var hauptgruppeMerkmal = ctpair.ExecuteMapSingle<Merkmal>(new SelectBuilder()
                            {
                                Fields = TableName.FromMappableObject<Merkmal>(),
                                From = TableName.FromMappableObject<Merkmal>(),
                                Where = new AndWhere()
                                {
                                    FieldValueComparer.FromMappableObject<Merkmal>("ShortCutIM32", Operator.Equal, shortcutIM32, true),
                                    FieldValueComparer.FromMappableObject<Merkmal>("MerkmalTypeID", Operator.Equal, hgz.TypeID, true)
                                }
                            });
                            // When no matching Hauptgruppe feature exists, the articles of this
                            // group keep their current Hauptgruppe links.
                            if(hauptgruppeMerkmal != null)
                            {
                                // Deletes run per group inside the loop, while the inserts are
                                // collected and wait until every group has been processed.
                                DeleteOldHauptgruppen(hgz, warengruppeArtikelPair.Value, ctpair);//delte because of unique constraint

                                foreach(var editorArtikel in warengruppeArtikelPair.Value)
                                {
                                    newHauptgruppenArtikelMerkmales.Add(new ArtikelMerkmal() { MerkmalID = hauptgruppeMerkmal.ID, ForeignKey = editorArtikel.ID });
                                }
                            }
                        }

                        // Skips the insert when no group found a matching Hauptgruppe feature.
                        if (newHauptgruppenArtikelMerkmales.Count != 0)
                        {
                            ctpair.ExecuteNonQuery(newHauptgruppenArtikelMerkmales.ToInsertIgnoreBuilder(true));
                        }
                    }); 
                    clearItemsAction.Invoke();
                }
                catch (Exception exc)
                {
                    // The message box is shown through the dispatcher so it runs on the UI thread;
                    // Invoke blocks the worker until the box is closed.
                    Application.Current.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                    {
                        return MetroMessageBox.Show(exc.ToString(), AppFindString("error"), MetroMessageBoxButton.OK);
                    }));
                }
                // Reached both after success and after a caught exception, so IsRunning is reset
                // in either case.
                IsRunning = false;
            }));
        }

        /// <summary>
        /// Works in two steps. It first selects the ArtikelMerkmal rows, joined to Merkmal, whose
        /// ForeignKey is one of the given article IDs and whose feature has type hgz.TypeID. It
        /// then deletes exactly those rows by their key pairs in a single DELETE on ArtikelMerkmal.
        /// Example: articles 5 and 7 linked to features 20 and 21 give (ForeignKey=5 AND
        /// MerkmalID=20) OR (ForeignKey=7 AND MerkmalID=21).
        /// </summary>
        private void DeleteOldHauptgruppen(MerkmalZuweisung hgz, IEnumerable<EditorArtikel> artikels, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> executor)
        {
            var orWhere = new OrWhere();
            var select = new SelectBuilder() {
                Fields = TableName.FromMappableObject<ArtikelMerkmal>(),
                From = JoinBuilder.FromMappableRelation<ArtikelMerkmal, Merkmal>(),
                Where = new AndWhere()
                {
                    InBuilder<long>.CreateFromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.ForeignKey), artikels.Select(a => a.ID)),
                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, hgz.TypeID, true)
                }
            };
            executor.ExecuteMap<ArtikelMerkmal>(select, am =>
            {
                orWhere.Add(new AndWhere()
                {
                    FieldValueComparer.FromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.ForeignKey), Operator.Equal, am.ForeignKey, true),
                    FieldValueComparer.FromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.MerkmalID), Operator.Equal, am.MerkmalID, true)
                });
                return true;
            });

            // No DELETE is issued when the select found no rows.
            if (orWhere.Count == 0)
            {
                return;
            }
            executor.ExecuteNonQuery(new DeleteBuilder() { TableName = TableName.FromMappableObject<ArtikelMerkmal>(), Where = orWhere });
        }

        /// <summary>
        /// Builds the map with one query that joins Merkmal to ArtikelMerkmal and returns the
        /// feature columns plus the linked article ID as ArtikelID, one row per link of a
        /// Warengruppe-type feature. The keys are the mapped row objects, so whether two rows for
        /// the same feature share a list depends on how Merkmal defines equality.
        /// </summary>
        private Dictionary<Merkmal, List<EditorArtikel>> GetWarengtuppenArtikelMap(MerkmalZuweisung wgz, IEnumerable<EditorArtikel> artikel, ITransactionCommandExecutor<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction> executor)
        {
            var ret = new Dictionary<Merkmal, List<EditorArtikel>>();

            var select = new SelectBuilder()
            {
                Fields = new FieldCollection()
                {
                    TableName.FromMappableObject<Merkmal>(),
                    Field.FromMappableObject<ArtikelMerkmal, WarengruppenArtikelMapMerkmal>("ForeignKey", nameof(WarengruppenArtikelMapMerkmal.ArtikelID))
                },
                From = JoinBuilder.FromMappableRelation<Merkmal, ArtikelMerkmal>(),
                Where = new AndWhere()
                {
                    InBuilder<long>.CreateFromMappableObject<ArtikelMerkmal>(nameof(ArtikelMerkmal.ForeignKey), artikel.Select(a => a.ID)),
                    FieldValueComparer.FromMappableObject<Merkmal>(nameof(Merkmal.MerkmalTypeID), Operator.Equal, wgz.TypeID, true)
                }
            };
            executor.ExecuteMap<WarengruppenArtikelMapMerkmal>(select, (merkmal) =>
            {
                if (!ret.TryGetValue(merkmal, out var list))
                {
                    list = new List<EditorArtikel>();
                    ret.Add(merkmal, list);
                }
                // Each row's ArtikelID is matched against the whole article sequence; for example,
                // a row with ArtikelID 7 adds the EditorArtikel whose ID is 7.
                foreach(var ist in artikel)
                {
                    if(merkmal.ArtikelID == ist.ID)
                    {
                        list.Add(ist);
                    }
                }
                return true;
            });

            return ret;
        }
        #endregion

        /// <summary>
        /// Merkmal row extended with the join's ForeignKey column, aliased as ArtikelID and only
        /// read from the database.
        /// </summary>
        private sealed class WarengruppenArtikelMapMerkmal : Merkmal
        {
            [Mappable(Direction = MapDirection.FromDatabase)]
            public long ArtikelID { get; set; }
        }

        private sealed class WarengruppeHauptgruppeMapMerkmal : Merkmal
        {
            [Mappable(Direction = MapDirection.FromDatabase)]
            public long WGMerkmalID { get; set; }
        }
    }
}
