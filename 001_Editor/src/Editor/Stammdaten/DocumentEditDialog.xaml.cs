/*
 * Edits a document's designation and document type through a DocumentEditViewModel wrapped around
 * the passed Document, and callers read the result through ViewModel after the dialog closes.
 */
using System.Windows;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Bearbeitet Bezeichnung und Dokumentart eines Dokuments (die Kopie, die LieferantDocumentListEditViewModel übergibt).
    /// </summary>
    internal partial class DocumentEditDialog : Window
    {
        public DocumentEditDialog(Document document)
        {
            InitializeComponent();
            ViewModel = new DocumentEditViewModel(document);
            DataContext = ViewModel;
            // WPF rejects an Owner that has not been shown yet, so the main window becomes the
            // owner only once it is loaded.
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => bezeichnungBox.Focus();
        }

        public DocumentEditViewModel ViewModel { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.OkIsEnabled)
            {
                DialogResult = true;
            }
        }
    }
}
