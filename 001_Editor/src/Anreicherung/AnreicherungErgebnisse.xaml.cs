/*
 * Code-behind for the results view; its constructor only builds the component tree defined in the
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Interaction logic for AnreicherungErgebnisse.xaml
    /// </summary>
    public partial class AnreicherungErgebnisse
    {
        public AnreicherungErgebnisse()
        {
            InitializeComponent();
        }
    }
}
