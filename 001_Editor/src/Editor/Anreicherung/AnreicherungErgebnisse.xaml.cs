/*
 * Code-behind for a MahApps Metro window. The constructor only loads the XAML-defined layout, and
 * the class keeps no state or logic of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Editor.Objects;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using de.BrileTia.UI.Dialogs;
using MahApps.Metro.Controls;
using Microsoft.Win32;

namespace de.BrileTia.PIM.Editor.Anreicherung
{
    /// <summary>
    /// Interaktionslogik für AnreicherungErgebnisse.xaml
    /// </summary>
    public partial class AnreicherungErgebnisse : MetroWindow
    {
        public AnreicherungErgebnisse()
        {
            InitializeComponent();
        }
    }
}
