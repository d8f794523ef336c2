/*
 * Holds the options for the seller data import in plain properties. The window is its own
 * DataContext, so the XAML binds straight to these properties, and the caller reads them after OK
 * has set a positive result.
 */
using MahApps.Metro.Controls;
using System.Windows;

namespace de.BrileTia.PIM.Editor.VerkauferdatenImport
{
    /// <summary>
    /// What the seller data import writes into the PIM: true = always, null = only where the PIM value is empty, false = never.
    /// </summary>
    public partial class ImportSettingsWindow : MetroWindow
    {
        public ImportSettingsWindow()
        {
            InitializeComponent();
            DataContext = this;
        }



        /// <summary>
        /// This is a plain bool, so it has no "only where empty" state, and it stays false unless
        /// set.
        /// </summary>
        public bool CreateUnknownMerkmale { get; set; }
        /// <summary>
        /// Every bool? option starts at null, the middle of its three states.
        /// </summary>
        public bool? ImportArtikelName { get; set; } = null;
        public bool? ImportLieferantfarbe { get; set; } = null;
        public bool? ImportMM1 { get; set; } = null;
        public bool? ImportMM2 { get; set; } = null;
        public bool? ImportMM3 { get; set; } = null;
        public bool? ImportMM4 { get; set; } = null;
        public bool? ImportMM5 { get; set; } = null;
        public bool? ImportMM6 { get; set; } = null;
        public bool? ImportMM7 { get; set; } = null;
        public bool? ImportMM8 { get; set; } = null;
        public bool? ImportMM9 { get; set; } = null;
        public bool? ImportZusatztext { get; set; } = null;

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
