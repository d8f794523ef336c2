/*
 * Edits a language (Land) that is bound directly as DataContext, or a new one by default, and
 * returns it through Land; focus goes to the designation box once the window is loaded.
 */
using System.Windows;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Legt eine Sprache (Land) an oder bearbeitet die Kopie, die LandListEditViewModel übergibt.
    /// </summary>
    internal partial class LandErstellenBearbeiten : Window
    {
        public LandErstellenBearbeiten() : this(new Land()) { }

        public LandErstellenBearbeiten(Land land)
        {
            InitializeComponent();
            Land = land;
            DataContext = land;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => bezeichnungBox.Focus();
        }

        public Land Land { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A designation that is empty or only whitespace, for example "  ", leaves the dialog
            // open.
            if (!string.IsNullOrWhiteSpace(Land.Bezeichnung))
            {
                DialogResult = true;
            }
        }
    }
}
