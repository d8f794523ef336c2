/*
 * Code-behind plus a list view model for the missing GTINs of one enrichment result. The query is
 * limited to that result's ID. An export command writes the Daten of each loaded row as one line
 * to a CSV file the user chooses.
 */
using System;
using de.BrileTia.Core.UI;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    using Objects = de.BrileTia.PIM.Objects;
    using Data = de.BrileTia.Data;
    /// <summary>
    /// Interaktionslogik für AnreicherungenFehlendeGTINsControl.xaml
    /// </summary>
    internal partial class AnreicherungenFehlendeGTINsControl
    {
        #region Konstruktion

        public AnreicherungenFehlendeGTINsControl()
        {
            InitializeComponent();
        }

        #endregion Konstruktion
    }

    public class AnreicherungErgebnisseFailedViewModel : ListViewModel<Objects.Anreicherung.AnreicherungFehlendeGTIN, Int64>
    {
        /// <summary>
        /// Created lazily on the first read of ExportCommand and then reused.
        /// </summary>
        private RelayICommand _ExportCommand;

        public AnreicherungErgebnisseFailedViewModel(Objects.Anreicherung.AnreicherungResult anreicherung)
        {
            this.Anreicherung = anreicherung;
        }

        public Objects.Anreicherung.AnreicherungResult Anreicherung
        {
            get;
        }

        public System.Windows.Input.ICommand ExportCommand
        {
            get
            {
                if (_ExportCommand == null)
                {
                    _ExportCommand = new RelayICommand(p =>
                    {
                        // The command can run only when items exist and no load is in progress.
                        return Items != null && !IsLoading;
                    }, p =>
                    {
                        var dialog = new Microsoft.Win32.SaveFileDialog();
                        dialog.Filter = "CSV|*.CSV";

                        // If the save dialog is cancelled, nothing is written.
                        if (!dialog.ShowDialog().GetValueOrDefault())
                            return;

                        var sFile = dialog.FileName;

                        Metro.Dialogs.ProgressDialog.Show((prog, d) =>
                        {
                            prog.Title = "Export";

                            // FileMode.Create overwrites an existing file. Encoding.UTF8 makes the
                            // writer emit a byte order mark.
                            using (var file = new System.IO.StreamWriter(new System.IO.FileStream(sFile, System.IO.FileMode.Create), System.Text.Encoding.UTF8))
                            {
                                // Max equals the item count and each row increments once. For
                                // example, 250 rows move the progress from 0 to 250.
                                prog.Max = Items.Count;
                                prog.IsIndeterminate = false;
                                foreach (var f in Items)
                                {
                                    prog.Increment();
                                    // Daten is written exactly as stored. No header, separator or
                                    // quoting is added.
                                    file.WriteLine(f.Daten);
                                }
                            }
                        }, true);
                    });
                }

                return _ExportCommand;
            }
        }

        protected override Data.SQL.Builder.SelectBuilder GetSelelectBuilder()
        {
            var sel = base.GetSelelectBuilder();
            // Adds an AND condition AnreicherungID = Anreicherung.ID to the base query. Because of
            // this, Anreicherung must be non-null before loading.
            sel.GetWhereAsAnd().Add(Data.SQL.Builder.FieldValueComparer.FromMappableObject<Objects.Anreicherung.AnreicherungFehlendeGTIN>(nameof(Objects.Anreicherung.AnreicherungFehlendeGTIN.AnreicherungID), Data.SQL.Builder.Operator.Equal, Anreicherung.ID, true));
            return sel;
        }
    }
}
