/*
 * Lists the AnreicherungFehlendeGTIN rows that belong to one AnreicherungResult and lets the user
 * write them to a CSV file. The base list view model loads rows through the builder returned by
 * GetSelelectBuilder, which this class narrows to the given result's ID. The export command then
 * reads the loaded Items. The command is built on first access and can run only while Items is
 * non-null and no load is in progress.
 */
using System.Windows.Input;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.Objects;
using de.BrileTia.Core;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core.UI;
using de.BrileTia.Core.Objects;
using de.BrileTia.Core.Logging;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.Metro.Dialogs.ImportExport;
using de.BrileTia.UI.Dialogs;
using de.BrileTia.UI.Dialogs.ImportExport;
using de.BrileTia.Data.SQL.Controller;
using de.BrileTia.Core.Resource;
using System.Windows;
using de.BrileTia.PIM.Objects;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using System.Text;
using de.BrileTia.PIM.Objects.Anreicherung;

namespace de.BrileTia.PIM.Editor
{
    public class AnreicherungErgebnisseFailedViewModel : ListViewModel<AnreicherungFehlendeGTIN, long>
    {
        public AnreicherungErgebnisseFailedViewModel(AnreicherungResult anreicherung)
        {
            Anreicherung = anreicherung;
        }

        public AnreicherungResult Anreicherung { get; }

        RelayICommand _ExportCommand;
        public ICommand ExportCommand
        {
            get
            {
                // The command is created once and cached, so every read of ExportCommand returns
                // the same instance to the binding.
                if (_ExportCommand == null)
                    _ExportCommand = new RelayICommand(p => Items != null && !IsLoading, p =>
                        {
                            var sfd = new SaveFileDialog();
                            sfd.Filter = "CSV|*.CSV";
                            // Cancelling or closing the dialog returns without creating a file.
                            if (sfd.ShowDialog() != true) return;
                            var file = sfd.FileName;

                            ProgressDialog.Show((prog, d) =>
                            {
                                prog.Title = "Export";
                                // FileMode.Create overwrites any existing file, and
                                // UTF8Encoding(true) writes a byte order mark first. Each item's
                                // Daten is written unchanged as one line, with no header, quoting
                                // or escaping added.
                                using (var sw = new StreamWriter(new FileStream(file, FileMode.Create), new UTF8Encoding(true)))
                                {
                                    // The progress range is the item count, and it advances once
                                    // per written line; for 250 items, Max is 250 and there are
                                    // 250 increments.
                                    prog.Max = Items.Count;
                                    prog.IsIndeterminate = false;
                                    foreach (var g in Items)
                                    {
                                        prog.Increment();
                                        sw.WriteLine(g.Daten);
                                    }
                                }
                            });
                        });

                return _ExportCommand;
            }
        }

        protected override SelectBuilder GetSelelectBuilder()
        {
            var result = base.GetSelelectBuilder();
            // This adds an AND term to the inherited WHERE clause, so only rows whose
            // AnreicherungID equals the result's ID are loaded.
            result.GetWhereAsAnd().Add(FieldValueComparer.FromMappableObject<AnreicherungFehlendeGTIN>("AnreicherungID", Operator.Equal, Anreicherung.ID));
            return result;
        }
    }
}
