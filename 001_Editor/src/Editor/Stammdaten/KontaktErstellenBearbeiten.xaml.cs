/*
 * Edits a supplier contact that is bound directly as DataContext, or a new one by default, and
 * returns it through Kontakt; the category box offers every Kontaktkategorie value.
 */
using System;
using System.Windows;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Legt einen Lieferantenkontakt an oder bearbeitet die Kopie, die LieferantenkontaktListEditViewModel übergibt.
    /// </summary>
    internal partial class KontaktErstellenBearbeiten : Window
    {
        public KontaktErstellenBearbeiten() : this(new Lieferantenkontakt()) { }

        public KontaktErstellenBearbeiten(Lieferantenkontakt kontakt)
        {
            InitializeComponent();
            Kontakt = kontakt;
            kategorieBox.ItemsSource = Enum.GetValues(typeof(Kontaktkategorie));
            DataContext = kontakt;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        public Lieferantenkontakt Kontakt { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // No field is checked here, so OK always closes with a positive result, even for a
            // contact left empty.
            DialogResult = true;
        }
    }
}
