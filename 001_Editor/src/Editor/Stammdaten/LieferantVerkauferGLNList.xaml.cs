/*
 * Code-behind for a WPF user control; the constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Die Ansicht zu LieferantVerkauferGLNList.xaml.</summary>
    internal partial class LieferantVerkauferGLNList : UserControl
    {
        public LieferantVerkauferGLNList()
        {
            InitializeComponent();
        }
    }
}
