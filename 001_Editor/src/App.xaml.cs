/*
 * Starts the editor: OnStartup shows a splash screen, loads the settings, connects the database
 * through EditorStart and logs the user in, then creates the main window. An exception during
 * startup, or a cancelled login, shuts the application down with exit code 1. The static
 * properties hold the settings, the logged-in user and the supplier access limit for the rest of
 * the program, so they stay null until startup has got that far. EditSettings works on a clone and
 * replaces CurrentSettings only when the dialog ends with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using de.BrileTia.Core;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.UI;
using de.BrileTia.UI.SaveWindowState;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Der Editor: lädt die Einstellungen, verbindet die Datenbank, meldet den Benutzer an und zeigt das Hauptfenster.
    /// </summary>
    public partial class App : Application
    {
        #region Public Properties

        /// <summary>
        /// Reads CurrentSettings without a null check, so it must not be used before OnStartup has
        /// loaded the settings.
        /// </summary>
        public static bool AppUsesDefaultDatabaseAndWebSerber => CurrentSettings.ServerEndpointName == PimServerConnectionpoints.BuildConfigBasedDefaultName;

        public static DateTime BuildDate => EditorStart.BuildDate;

        public static string BuildString => EditorStart.BuildString;

        public static Settings CurrentSettings { get; private set; }

        public static EditorFeatures Features { get; } = new EditorFeatures();

        public static User User { get; private set; }

        /// <summary>
        /// Set only by a successful Login, together with User.
        /// </summary>
        public static HashSet<long> UserSupplierAccessLimit { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Öffnet die Einstellungen. Mit OK werden sie übernommen und gespeichert; reconnect: bei geändertem Endpunkt
        /// oder Verbindungsanzahl wird die Datenbank neu verbunden.
        /// </summary>
        public static bool EditSettings(bool reconnect)
        {
            // A clone is edited so that cancelling the dialog leaves the settings in use
            // untouched.
            var copy = CurrentSettings.Clone();
            var window = new SettingsEditorWindow(new SettingsEditorViewModel(copy));
            // During startup there is no loaded main window yet, so the dialog then opens without
            // an owner.
            if (Current?.MainWindow != null && Current.MainWindow.IsLoaded)
            {
                window.Owner = Current.MainWindow;
            }
            if (window.ShowDialog() != true)
            {
                return false;
            }

            // Must be computed before the next line, because after the assignment copy and
            // CurrentSettings are the same object and the comparison would always be false.
            bool connectionChanged = copy.ServerEndpointName != CurrentSettings.ServerEndpointName || copy.DBConnectionCount != CurrentSettings.DBConnectionCount;
            CurrentSettings = copy;
            // A failed save only shows a message; the new settings stay in use for this session.
            if (!CurrentSettings.SaveSettings())
            {
                MetroMessageBox.Show(AppEx.AppFindString("settingsNotSaved", Settings.SettingsFile), AppEx.AppFindString("error"));
            }
            // Reconnects only when the caller asks for it and the endpoint or the connection count
            // changed; a connection error is shown, and the method still returns true because the
            // settings were accepted.
            if (reconnect && connectionChanged)
            {
                try
                {
                    EditorStart.Connect(CurrentSettings);
                }
                catch (Exception ex)
                {
                    MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"));
                }
            }
            return true;
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Points the window-state storage at the settings directory before any window is
            // created.
            SaveWindowStates.ForceDirectory = Settings.SettingsDir;
            SplashScreen.ShowSplashScreen();
            try
            {
                SplashScreen.SetText(AppEx.AppFindString("loadingSettings"));
                CurrentSettings = EditorStart.LoadSettings();
                SplashScreen.SetText(AppEx.AppFindString("connectingDatabase", CurrentSettings.ConnectionPoint.MySQLSettings.Database));
                EditorStart.Connect(CurrentSettings);
                SplashScreen.SetText(AppEx.AppFindString("login"));
                // false means the user cancelled the login dialog.
                if (!Login())
                {
                    Shutdown(1);
                    return;
                }
            }
            catch (Exception ex)
            {
                // The splash screen is closed before the error box is shown.
                SplashScreen.CloseSplashScreen();
                MetroMessageBox.Show(ex.ToDetailedString(), AppEx.AppFindString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(1);
                return;
            }

            SplashScreen.CloseSplashScreen();
            var main = new MainWindow();
            MainWindow = main;
            // From here on, closing the main window ends the application.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>Anmeldung mit den Zugangsdaten aus Befehlszeile oder Einstellungen, sonst (oder wenn sie falsch sind) mit dem Anmeldefenster.</summary>
        private static bool Login()
        {
            // The first pass uses credentials from the command line or the settings; only when
            // they are missing or rejected does the loop show the dialog.
            bool haveCredentials = EditorStart.TryGetCredentials(CurrentSettings, out string username, out string password);
            string message = null;
            while (true)
            {
                if (!haveCredentials)
                {
                    SplashScreen.CloseSplashScreen();
                    // The dialog is prefilled with the last username and shows the failure message
                    // of the previous attempt, or nothing on the first pass.
                    var dlg = new LoginDialog(username, message);
                    if (dlg.ShowDialog() != true)
                    {
                        return false;
                    }
                    username = dlg.Username;
                    password = dlg.Password;
                }

                // The result is tested directly as a condition to decide success.
                var result = EditorStart.Login(username, password);
                if (result)
                {
                    User = result.User;
                    UserSupplierAccessLimit = result.UserSupplierAccessLimit;
                    return true;
                }
                // Example: a wrong password stored in the settings fails, its FailMessage goes
                // into the next dialog, and the next pass asks the user instead of reusing the
                // stored credentials.
                message = result.FailMessage;
                haveCredentials = false;
            }
        }

        #endregion Private Methods

        #region Public Classes

        /// <summary>Die Funktionen, die in den Einstellungen eingeschaltet werden.</summary>
        public class EditorFeatures
        {
            /// <summary>
            /// Yields false while no settings are loaded, because of the null-conditional access.
            /// </summary>
            public bool SeriesFeatures => CurrentSettings?.GeneralSettings.EanableSeriasFeature == true;
        }

        #endregion Public Classes
    }
}
