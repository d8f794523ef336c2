/*
 * The main window warns when the application is not using its default database and web server. It
 * also fills a menu that starts the external PIMtools.exe, which lies next to the running
 * executable, passing the user's credentials and options as key="value" arguments. A database info
 * flyout opens on startup when the settings ask for it, or on click, and its view model is cleared
 * when the flyout closes.
 */
namespace de.BrileTia.PIM.Editor
{
    using de.BrileTia.Metro.Dialogs;
    using de.BrileTia.PIM.Tools;
    using de.BrileTia.PIM.Tools.Import;

    using MahApps.Metro.Controls;
    using MahApps.Metro.IconPacks;
    using MySqlConnector;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using de.BrileTia.Core;
    using de.BrileTia.Core.Text;
    using de.BrileTia.PIM.Editor.RaumVerwaltung;
    using de.BrileTia.PIM.Tools.Password;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using de.BrileTia.Core.UI;
    using de.BrileTia.UI;
    using System.IO;

    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
            // The warning is refreshed here and again after the settings are edited, since either
            // may change the database in use.
            this.UpdateWarningWrongServerAndDatabase();
            this.Title = $"{this.Title} ({App.BuildString})";
            this.LoadPimTools();
        }

        /// <summary>
        ///     Reset the ViewModel whenever the flyout closes to avoid
        ///     a short rendering issue or showing the last loaded ViewModel.
        /// </summary>
        private void DBInfoFlyout_ClosingFinished(object sender, RoutedEventArgs e)
        {
            this.vModel.DBInfoViewModel = null;
        }

        private void EditSettings_Click(object sender, RoutedEventArgs e)
        {
            App.EditSettings(true);
            this.UpdateWarningWrongServerAndDatabase();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Starts the import tool with an extra format parameter taken from
            // LineFormat.ImportUI.
            LaunchPimTools(new ImportTool().Name, new KeyValuePair<string, object>("format", LineFormat.ImportUI.ToString()));
        }

        /// <summary>
        /// Each pair becomes key="value", joined by spaces, for example user="name" command="Tool".
        /// Extra keys must differ from the built-in ones, because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        private void LaunchPimTools(string toolName, params KeyValuePair<string, object>[] additionalParams)
        {
            // The password is passed through PasswortTool.Encrypt before it goes on the command
            // line.
            var parameters = new Dictionary<string, object>
                {
                    { "user", App.User.Username },
                    { "password", PasswortTool.Encrypt(App.User.Passwort) },
                    { "passwordtype", PasswordType.PIM },
                    { "editor", "BANANE!!" },
                };

            // if wanted the toolname may be null to single start the pimtools.exe
            if (toolName != null)
            {
                parameters.Add("command", toolName);
            }

            // The trace argument is added only when tracing is enabled in the tool settings.
            if (App.CurrentSettings.ToolSettings.EnableTrace)
            {
                parameters.Add("trace", "Magic");
            }

            if (additionalParams != null)
            {
                foreach (var additionalParam in additionalParams)
                {
                    parameters.Add(additionalParam.Key, additionalParam.Value);
                }
            }

            var sb = new System.Text.StringBuilder();
            parameters.Join(() => sb.Append(" "), o => sb.Append($"{o.Key}=\"{o.Value}\""));
            try
            {
                // Failures such as a missing executable are caught and shown in a message box
                // instead of ending the application.
                var path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "PIMtools.exe");
                Process.Start(path, sb.ToString());
            }
            catch (Exception exc)
            {
                MetroMessageBox.Show(exc.ToDetailedString(), AppEx.AppFindString("error"));
            }
        }

        private void LoadPimTools()
        {
            // One command serves every menu entry; the first entry has no parameter, so the tool
            // name is null and PIMtools starts without a command.
            ICommand command = new RelayICommand<ITool>(p => LaunchPimTools(p?.Name));
            var launchItem = new MenuItem { Header = "Starten ohne Befehl", Command = command };
            this.pimToolsParentMenuItem.Items.Add(launchItem);
            this.pimToolsParentMenuItem.Items.Add(new Separator());
            var tools = PimTools.GetTools();
            foreach (var tool in tools)
            {             
                var menuItem = new MenuItem
                {
                    Header = tool.Name,
                    ToolTip = tool.Info,
                    Command = command,
                    CommandParameter = tool,
                };
                this.pimToolsParentMenuItem.Items.Add(menuItem);
            }
        }


        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.CurrentSettings.GeneralSettings.ShowDBInfoOnStartup)
            {
                this.dbinfoflyout.IsOpen = true;
            }
        }

        private void ShowDBInfos_Click(object sender, RoutedEventArgs e)
        {
            this.dbinfoflyout.IsOpen = true;
        }

        private void UpdateWarningWrongServerAndDatabase()
        {
            // The warning is visible only when the application does not use the default database
            // and web server.
            this.warningWrongServerAndDatabase.Visibility = App.AppUsesDefaultDatabaseAndWebSerber ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
