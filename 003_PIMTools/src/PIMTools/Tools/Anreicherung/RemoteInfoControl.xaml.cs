/*
 * Code-behind of a WPF user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Tools.Anreicherung
{
    /// <summary>
    /// Interaktionslogik für RemoteInfoControl.xaml
    /// </summary>
    public partial class RemoteInfoControl : UserControl
    {
        public RemoteInfoControl()
        {
            InitializeComponent();
        }
    }
}
