/*
 * Dialog that collects the replace, insert and position values as raw text. OK is accepted only
 * when the position box holds an integer, and InsetAt turns that text into a position that is
 * never negative.
 */
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Die Werte zum Ersetzen und Einfügen, die FeldAuffüllenReplaceBase auf ein Feld anwendet.
    /// </summary>
    internal partial class ReplaceArtikelNameEnterValuesWindow : Window
    {
        public ReplaceArtikelNameEnterValuesWindow()
        {
            InitializeComponent();
            // Owned by the main window only when one is already loaded.
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => replaceBox.Focus();
        }

        public string Replace => replaceBox.Text;
        public string Replacewith => replaceWithBox.Text;
        public string InsertFront => insertFrontBox.Text;
        public string InsertBack => insertBackBox.Text;
        public string Insert => insertBox.Text;
        /// <summary>
        /// Example: "3" gives 3, while "0", "-2" or "abc" give 0.
        /// </summary>
        public int InsetAt => int.TryParse(insertAtBox.Text, out int position) && position > 0 ? position : 0;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty or non-numeric position blocks OK and puts the focus back in that box; 0
            // and negative numbers pass, and InsetAt then reads them as 0.
            if (!int.TryParse(insertAtBox.Text, out _))
            {
                insertAtBox.Focus();
                return;
            }
            DialogResult = true;
        }
    }
}
