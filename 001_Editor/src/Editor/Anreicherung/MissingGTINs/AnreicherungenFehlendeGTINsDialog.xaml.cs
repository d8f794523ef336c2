/*
 * Code-behind for the missing-GTINs MetroWindow dialog, which just loads its XAML layout.
 */
using MahApps.Metro.Controls;

namespace de.BrileTia.PIM.Editor.Anreicherung.MissingGTINs
{
    internal partial class AnreicherungenFehlendeGTINsDialog : MetroWindow
    {
        public AnreicherungenFehlendeGTINsDialog()
        {
            InitializeComponent();
        }
    }
}
