/*
 * Shows the missing-GTIN records of one result as a list and exports them to CSV. The constructor
 * stores the result, and GetSelelectBuilder filters the rows by that result's ID. ExportCommand
 * walks the loaded Items and writes each one's Daten as a line of a user-chosen file, under a
 * progress dialog. The command is created on first access and reused afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Input;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.UI.Services;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using Microsoft.Win32;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    public class AnreicherungErgebnisseMissingGTINsViewModel : ListViewModel<EditorAnreicherungFehlendeGTIN, long>
    {
        RelayICommand _ExportCommand;

        public AnreicherungErgebnisseMissingGTINsViewModel(PIM.Objects.Anreicherung.AnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }

        public PIM.Objects.Anreicherung.AnreicherungResult Anreicherung { get; }

        public ICommand ExportCommand
        {
            get
            {
                if(_ExportCommand == null)
                {
                    // Enabled only once Items exists and no load is running, since the export
                    // iterates Items directly.
                    _ExportCommand = new RelayICommand(
                        p => ((Items != null) && !IsLoading),
                        p =>
                        {
                            var dlg = new SaveFileDialog();
                            dlg.Filter = "CSV|*.CSV";
                            var res = dlg.ShowDialog();
                            // A cancelled or closed dialog yields false or null, and both end the
                            // command before any file is touched.
                            if (!res.GetValueOrDefault())
                                return;
                            string file = dlg.FileName;

                            ProgressDialog.Show((prog, d) =>
                            {
                                prog.Title = "Export";

                                // FileMode.Create overwrites an existing file, UTF8Encoding(true)
                                // emits a byte-order mark, and disposing the writer also closes
                                // the stream.
                                using (StreamWriter sw = new StreamWriter(new FileStream(file, FileMode.Create), new UTF8Encoding(true)))
                                {
                                    prog.Max = Items.Count;
                                    prog.IsIndeterminate = false;
                                    foreach (var item in Items)
                                    {
                                        prog.Increment();
                                        // Daten is written verbatim, with no header or quoting, so
                                        // each item contributes exactly one line; three items give
                                        // a three-line file.
                                        sw.WriteLine(item.Daten);
                                    }
                                }
                            }, true, null);
                        });
                }
                return _ExportCommand;
            }
        }


        /// <summary>
        /// Selects all columns of AnreicherungFehlendeGTIN plus the Daten column of
        /// AnreicherungFehlendeGTINDaten, aliased as Daten, over their mapped relation. Only rows
        /// whose AnreicherungID equals Anreicherung.ID are kept.
        /// </summary>
        protected override SelectBuilder GetSelelectBuilder()
        {
            return new SelectBuilder
            {
                Fields = new FieldCollection
                {
                    TableName.FromMappableObject<AnreicherungFehlendeGTIN>(),
                    Field.FromMappableObject<AnreicherungFehlendeGTINDaten, EditorAnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTINDaten.Daten), "Daten"),
                },
                From = JoinBuilder.FromMappableRelation<AnreicherungFehlendeGTIN, AnreicherungFehlendeGTINDaten>(),
                Where = FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>(nameof(AnreicherungFehlendeGTIN.AnreicherungID), Operator.Equal, Anreicherung.ID, true)
            };
        }



    }
}
