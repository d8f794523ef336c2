using System.Windows;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Legt einen Lieferanten an oder bearbeitet die Kopie, die LieferantListViewModel übergibt; ein vorhandener Lieferant
    /// zeigt seine Dokumente, GLNs, Kontakte, Logos und Serien (LieferantErstellenBearbeitenViewModel).
    /// </summary>
    internal partial class LieferantErstellenBearbeiten : Window
    {
        public LieferantErstellenBearbeiten() : this(new Lieferant()) { }

        public LieferantErstellenBearbeiten(Lieferant lieferant)
        {
            InitializeComponent();
            Lieferant = lieferant;
            DataContext = new LieferantErstellenBearbeitenViewModel(lieferant);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => descriptionBox.Focus();
        }

        public Lieferant Lieferant { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(Lieferant.Description))
            {
                DialogResult = true;
            }
        }
    }
}
