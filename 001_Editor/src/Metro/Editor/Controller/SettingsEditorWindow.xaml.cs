using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Das Einstellungsfenster (öffnet App.EditSettings) über <see cref="SettingsEditorViewModel"/>; es ändert die Kopie der Einstellungen,
    /// die das ViewModel hält, App übernimmt sie bei OK.
    /// </summary>
    internal partial class SettingsEditorWindow : Window
    {
        public SettingsEditorWindow(SettingsEditorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            ViewModel = viewModel;
            defaultPasswordBox.Password = viewModel.Settings.ToolSettings.DefaultPasword ?? string.Empty;
        }

        public SettingsEditorViewModel ViewModel { get; }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Settings.ToolSettings.DefaultPasword = defaultPasswordBox.Password;
            DialogResult = true;
        }
    }
}
