/*
 * Code-behind for a WPF user control whose only logic is loading its XAML layout on construction.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Die Ansicht zu DBPictureEditList.xaml.</summary>
    internal partial class DBPictureEditList : UserControl
    {
        public DBPictureEditList()
        {
            InitializeComponent();
        }
    }
}
