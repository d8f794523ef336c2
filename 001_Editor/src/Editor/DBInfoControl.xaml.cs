/*
 * Defines a WPF user control whose code-behind only loads its XAML-declared layout and adds no
 * logic.
 */
using System.Runtime.CompilerServices;
using System.ComponentModel;
using MySqlConnector;
using LSDOTNETCORE;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Interaktionslogik für DBInfoControl.xaml
    /// </summary>
    public partial class DBInfoControl : UserControl
    {

        public DBInfoControl()
        {
            // This must run first, because elements named in the XAML stay null until it does.
            InitializeComponent();
        }
    }
}
