/*
 * Code-behind for a XAML user control that adds no behaviour beyond loading its markup when
 * constructed.
 */
using System.Windows;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI.Dialogs;
using System.Windows.Controls;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Core.UI;
using System.ComponentModel;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    /// <summary>
    /// Interaction logic for AnreicherungConfigEditControl.xaml
    /// </summary>
    internal partial class AnreicherungConfigEditControl : UserControl
    {
        public AnreicherungConfigEditControl()
        {
            // Builds the elements declared in the XAML, so named elements only exist after this
            // call.
            InitializeComponent();
        }
    }
}
