using System.Windows;
using System.Windows.Controls;
using de.BrileTia.PIM.Editor.AuswahlDialoge;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Data.Edit.SelectionData;
using de.BrileTia.PIM.Data.Edit.Columns;
using de.BrileTia.PIM.Objects.Columns;
using de.BrileTia.PIM.Objects.Visitors.Implementation.Editor;
using de.BrileTia.PIM.Objects.EditorObjects;
using de.BrileTia.PIM.Objects.Columns.ColumnsDefaultImpl;
using de.BrileTia.PIM.Objects.Columns.ColumnRelation;

namespace de.BrileTia.PIM.Editor.Anreicherung.AnreicherungenConfig
{
    /// <summary>
    /// Interaktionslogik für AnreicherungConfigEditControl.xaml
    /// </summary>
    partial class AnreicherungConfigEditControl : UserControl
    {
        /// <summary>
        /// Takes no arguments, which lets XAML markup create the control; construction only sets up
        /// the visual layout.
        /// </summary>
        public AnreicherungConfigEditControl()
        {
            // Loads the control's XAML layout and connects its named elements, so it must run
            // before any of those elements are used.
            InitializeComponent();
        }

    }
}
