/*
 * Code-behind for a Metro-styled window that builds its XAML content on construction and closes
 * itself when its close click handler runs.
 */
using de.BrileTia.PIM.Editor.Controls;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.Controls;
using System.Windows;


namespace de.BrileTia.PIM.Editor.Beschreibung
{
    public partial class Beschreibungsgenerator: MahApps.Metro.Controls.MetroWindow
    {
        public Beschreibungsgenerator()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
