using de.BrileTia.Core;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Core.Threading;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.Metro.Dialogs.ImportExport.DataSource;
using de.BrileTia.PIM.Objects;
using MySqlConnector;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace de.BrileTia.PIM.Tools.AnreicherungDoppelteEANsFinder
{
    /// <summary>
    /// Reads EANs from a CSV file and lists each GTIN that is held by more than one
    /// ArtikelVariation row, together with that row count.
    /// </summary>
    internal class AnreicherungDoppelteEANsFinderTool : ToolBase
    {
        public override UserRole MinUserRole => UserRole.LAND;
        public override string Name => nameof(AnreicherungDoppelteEANsFinder);
        public override bool RequiresDBConnection => true;
        public override bool RequiresUser => false;
        public override string ShortInfo => "Sucht nach doppelten EANs in einer Anreicherungsdatei.";
        public override UserAccessFlags? UserAccess => null;

        private class EANObject : MappableObject
        {
            [Mappable] public string EAN { get; set; }
        }

        private class InputDialog : CSVImportDialogIMappable<EANObject>
        {
            /// <summary>
            /// Shared with Execute. The key is the parsed EAN and the value is its ArtikelVariation
            /// row count; 0 stands until the count is in. The parallel import writes it, and
            /// Execute reads it only after the dialog has closed.
            /// </summary>
            private readonly ConcurrentDictionary<long, int> dic;

            public InputDialog(ConcurrentDictionary<long, int> dic)
            {
                this.dic = dic;
            }

            protected override bool ParallelImport => true;

            protected override void ImportMappableRow(EANObject obj, TargetFieldCollection targetFields)
            {
                // Rows whose EAN is not a whole number are skipped. Keys are the parsed value, so
                // "0401" and "401" share one key, and only the first row's text is queried.
                if (!long.TryParse(obj.EAN, out long ean)) return;

                // Under the parallel import this claims the EAN, so only the first row with it
                // runs the query. Repeats within the file never raise the count, which counts
                // database rows, not file rows.
                if (!dic.TryAdd(ean, 0)) return;

                // Matches GTIN against the EAN text exactly as it stands in the file.
                int count = ConnectionHandler<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction, MySqlConnectionStringBuilder>
                    .SqlExecuteScalar<int>(new SelectBuilder()
                    {
                        Fields = Count.All,
                        From = TableName.FromMappableObject<ArtikelVariation>(),
                        Where = FieldValueComparer.FromMappableObject<ArtikelVariation>("GTIN", Operator.Equals, obj.EAN)
                    });

                // Only the row that claimed the key reaches this point, so this swaps the
                // placeholder 0 for the count.
                dic.TryUpdate(ean, count, 0);
            }

            protected override void PostImport(IDataSourceReader file, Dispatcher dispatcher, Core.IProgress progress, bool success, TargetFieldCollection targetFields)
            {
                base.PostImport(file, dispatcher, progress, success, targetFields);
                // Runs on the dialog's thread. Execute waits until this window is closed before it
                // shows the results.
                dispatcher.Invoke(new Action(() => MetroMessageBox.Show("Fenster zur Anzeige der Ergebnisse schließen", "Ergebnisse", MessageBoxButton.OK, MessageBoxImage.Information)));
            }
        }

        private class ResultRow
        {
            public ResultRow(long gtin, int count)
            {
                GTIN = gtin;
                Count = count;
            }

            public int Count { get; }

            [QuickViewOrder(1)]
            public long GTIN { get; }
        }

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            var dic = new ConcurrentDictionary<long, int>();

            // Wait blocks until the dialog is closed, so the dictionary is complete before it is
            // read below.
            TaskHelper.ExecuteInSTAThread(() =>
            {
                var inputDialog = new InputDialog(dic);
                inputDialog.Title = "Doppelte EANs aus Datei suchen";
                inputDialog.ShowDialog();
            }).Wait();

            var res = new List<ResultRow>();

            foreach (var item in dic)
            {
                // EANs found 0 or 1 times are not duplicates and are dropped.
                if (item.Value > 1)
                {
                    res.Add(new ResultRow(item.Key, item.Value));
                }
            }

            // This is not waited on, so Execute returns true while the result window may still be
            // open.
            TaskHelper.ExecuteInSTAThread(() => res.ShowInTableResultDialog("GTINs"));
            return true;
        }
    }
}
