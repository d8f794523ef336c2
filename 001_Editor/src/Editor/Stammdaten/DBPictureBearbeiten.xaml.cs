/*
 * Dialog that edits one picture and binds directly to it. The other pictures are passed in only so
 * that OK can refuse a name that a different picture already uses; in that case an error message
 * appears and the dialog stays open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Bearbeitet Name, Index und Hauptbild-Kennzeichen eines Bildes (die Kopie, die DBPictureEditListViewModel übergibt);
    /// die übrigen Bilder der Liste sind zum Vergleich der Namen da.
    /// </summary>
    internal partial class DBPictureBearbeiten : Window
    {
        public DBPictureBearbeiten(PictureBase picture, IEnumerable<PictureBase> allPictures)
        {
            InitializeComponent();
            Picture = picture;
            AllPictures = allPictures;
            // The picture itself is the binding source, so the fields in the window edit this
            // object.
            DataContext = picture;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => nameBox.Focus();
        }

        public IEnumerable<PictureBase> AllPictures { get; }

        public PictureBase Picture { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Pictures with the same ID count as this picture and are skipped. Names are compared
            // exactly and case-sensitively, so "Front" and "front" do not clash, but two null
            // names do.
            if (AllPictures != null && AllPictures.Any(p => p.ID != Picture.ID && p.Name == Picture.Name))
            {
                MetroMessageBox.Show(AppEx.AppFindString("nameAlreadyUsed"), AppEx.AppFindString("error"));
                return;
            }
            DialogResult = true;
        }
    }
}
