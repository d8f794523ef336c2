using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Die Ansicht zu DBPictureEditList.xaml (die gleichnamige .xaml.cs-Datei enthält das ViewModel).</summary>
    internal partial class DBPictureEditList : UserControl
    {
        public DBPictureEditList()
        {
            InitializeComponent();
        }
    }
}
