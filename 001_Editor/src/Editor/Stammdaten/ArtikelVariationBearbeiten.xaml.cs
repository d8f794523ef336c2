/*
 * Dialog for one article variation: it builds an ArtikelVariationBearbeitenViewModel around the
 * given variation, binds to it and shows the article's name and additional text as a heading.
 * After ShowDialog the caller reads the edits through ViewModel.
 */
using System.Windows;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Bearbeitet die Kopie einer Artikelvariation, die ArtikelVariationenListEditViewModel übergibt (ViewModel ArtikelVariationBearbeitenViewModel).
    /// </summary>
    internal partial class ArtikelVariationBearbeiten : Window
    {
        public ArtikelVariationBearbeiten(EditorArtikelVariation variation, Artikel artikel)
        {
            InitializeComponent();
            ViewModel = new ArtikelVariationBearbeitenViewModel(variation);
            DataContext = ViewModel;
            // With a null article both parts are null, so the heading is just a single space.
            artikelText.Text = artikel?.Name + " " + artikel?.Zusatztext;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        /// <summary>
        /// Exposed so that the caller can read the edited values after the dialog closes.
        /// </summary>
        public ArtikelVariationBearbeitenViewModel ViewModel { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // No validation here; OK always closes the dialog with true.
            DialogResult = true;
        }
    }
}
