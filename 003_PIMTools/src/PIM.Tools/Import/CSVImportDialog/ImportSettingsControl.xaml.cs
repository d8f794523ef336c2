/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content, and the
 * class holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.PIM.Tools.Import.CSVImportDialog
{
    /// <summary>
    /// Interaktionslogik für ImportSettingsControl.xaml
    /// </summary>
    public partial class ImportSettingsControl : UserControl
    {
        #region Public Constructors

        public ImportSettingsControl()
        {
            InitializeComponent();
        }

        #endregion Public Constructors
    }
}
