/*
 * Code-behind for the endpoint list edit control, whose constructor only loads the XAML layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    /// <summary>
    /// Interaktionslogik für AnreicherungEndpointEditListControl.xaml
    /// </summary>
    public partial class AnreicherungEndpointEditListControl
    {
        #region Konstruktion

        public AnreicherungEndpointEditListControl()
        {
            InitializeComponent();
        }

        #endregion Konstruktion
    }
}
