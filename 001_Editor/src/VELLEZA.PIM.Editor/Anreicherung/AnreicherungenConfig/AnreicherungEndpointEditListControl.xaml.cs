/*
 * WPF code-behind for a user control whose layout comes entirely from its XAML markup and adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Anreicherung.AnreicherungenConfig
{
    /// <summary>
    /// Interaction logic for AnreicherungEndpointEditListControl.xaml
    /// </summary>
    public partial class AnreicherungEndpointEditListControl : UserControl
    {
        public AnreicherungEndpointEditListControl()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
