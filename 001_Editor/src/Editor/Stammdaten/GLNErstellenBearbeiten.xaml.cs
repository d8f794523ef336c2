/*
 * Edits a GLN that is bound directly as DataContext, or a new one when none is passed, and hands
 * it back through the GLN property; focus starts in the GLN box.
 */
using System.Windows;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Legt eine GLN an oder bearbeitet die Kopie, die LieferantVerkauferGLNListEditViewModel übergibt.
    /// </summary>
    internal partial class GLNErstellenBearbeiten : Window
    {
        public GLNErstellenBearbeiten() : this(new GLN()) { }

        public GLNErstellenBearbeiten(GLN gln)
        {
            InitializeComponent();
            GLN = gln;
            DataContext = gln;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            Loaded += (s, e) => glnBox.Focus();
        }

        public GLN GLN { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // With an ID of zero or less the click does nothing and the dialog stays open.
            if (GLN.ID > 0)
            {
                DialogResult = true;
            }
        }
    }
}
