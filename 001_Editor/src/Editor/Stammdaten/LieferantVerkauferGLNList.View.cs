using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>Die Ansicht zu LieferantVerkauferGLNList.xaml (die gleichnamige .xaml.cs-Datei enthält das ViewModel).</summary>
    internal partial class LieferantVerkauferGLNList : UserControl
    {
        public LieferantVerkauferGLNList()
        {
            InitializeComponent();
        }
    }
}
