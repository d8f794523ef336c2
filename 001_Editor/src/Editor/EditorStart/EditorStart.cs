using System;
using System.IO;
using System.Reflection;
using de.BrileTia.Core;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Password;
using UserHelper = de.BrileTia.PIM.Data.UserHelper;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Der Start des Editors unterhalb des Fensters (ohne WPF): Einstellungen laden, die Datenbank verbinden,
    /// den Benutzer anmelden. Die Zugangsdaten nimmt er wie PIMtools.
    /// </summary>
    public static class EditorStart
    {
        public const string PasswordParamName = "password";
        public const string PasswordTypeParamName = "passwordtype";
        public const string UsernameParamName = "user";

        public static DateTime BuildDate => File.GetLastWriteTime(typeof(EditorStart).Assembly.Location);

        public static string BuildString => $"{typeof(EditorStart).Assembly.GetName().Version} {BuildDate:dd.MM.yyyy HH:mm}";

        /// <summary>Lädt die Einstellungen; fehlen sie, werden neue erstellt und gespeichert (wie PIMtools).</summary>
        public static Settings LoadSettings()
        {
            var settings = Settings.LoadSettings();
            if (settings == null)
            {
                settings = new Settings();
                if (!settings.SaveSettings())
                {
                    throw new IOException("Die Einstellungen konnten nicht unter " + Settings.SettingsFile + " erstellt werden.");
                }
            }
            return settings;
        }

        /// <summary>Verbindet den MySqlHandler mit der Datenbank des Endpunkts der Einstellungen.</summary>
        public static MySqlHandler Connect(Settings settings)
        {
            var handler = new MySqlHandler(settings);
            handler.Connect();
            return handler;
        }

        /// <summary>
        /// Die Zugangsdaten wie bei PIMtools: user=/password= (mit passwordtype= verschlüsselt), sonst der Standardbenutzer
        /// der Einstellungen. false, wenn keine vollständigen da sind (dann fragt der Editor).
        /// </summary>
        public static bool TryGetCredentials(Settings settings, out string username, out string password)
        {
            bool hasUser = CommandLineArgument.TryGetValue(UsernameParamName, out username) && !string.IsNullOrWhiteSpace(username);
            bool hasPassword = CommandLineArgument.TryGetValue(PasswordParamName, out password) && !string.IsNullOrEmpty(password);
            if (hasPassword && CommandLineArgument.TryGetValue(PasswordTypeParamName, out PasswordType _))
            {
                password = PasswortTool.Decrypt(password);
            }
            if (hasUser && hasPassword)
            {
                return true;
            }

            username = settings.ToolSettings.DefaultUsername;
            password = settings.ToolSettings.DefaultPasword;
            return !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password);
        }

        /// <summary>Meldet den Benutzer an (jede Rolle darf den Editor öffnen).</summary>
        public static UserHelper.LoginResult Login(string username, string password)
        {
            return UserHelper.Login(username, password, UserRole.Normal, null);
        }
    }
}
