/*
 * Dialog for creating or editing a Merkmal. It wraps the Merkmal in a view model set as
 * DataContext and hands the optional executor to it, so string edits can run inside the caller's
 * transaction. The dialog closes with a true result only when OK is clicked with a non-blank
 * ShortCutIM32.
 */
using System.Windows;
using de.BrileTia.Data;
using de.BrileTia.PIM.Objects;
using MySqlConnector;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Bearbeitet ein Merkmal (Kürzel, Codes; die Namen über StringListEditDialog), mit ctpair in der laufenden Transaktion.
    /// </summary>
    internal partial class MerkmalErstellenBearbeiten : Window
    {
        public MerkmalErstellenBearbeiten(Merkmal merkmal) : this(null, merkmal) { }

        public MerkmalErstellenBearbeiten(ITransactionCommandExecutor<MySqlConnection, MySqlCommand, MySqlDataReader, MySqlTransaction> ctpair, Merkmal merkmal)
        {
            InitializeComponent();
            ViewModel = new MerkmalErstellenBearbeitenViewModel(merkmal) { ConnectionTransactionPair = ctpair };
            DataContext = ViewModel;
            // Owner is set only when a main window exists and is already loaded.
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => shortCutBox.Focus();
        }

        public MerkmalErstellenBearbeitenViewModel ViewModel { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A blank shortcut leaves the dialog open with no result set.
            if (!string.IsNullOrWhiteSpace(ViewModel.Merkmal.ShortCutIM32))
            {
                DialogResult = true;
            }
        }
    }
}
