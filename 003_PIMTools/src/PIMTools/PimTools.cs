/*
 * Console entry point for the PIM tools. It runs start-up checks, finds every concrete ITool in
 * this assembly by reflection, and runs either the tool named by the "command" argument or one
 * picked from a numbered menu. PrepareAndExecuteTool prepares each run in a fixed order: mark the
 * tool current, load settings once, connect the database if needed, log in if needed, then
 * execute. The static CurrentSettings, CurrentUser and supplier limit it fills are read by helpers
 * such as ToolHelper, and UpdateConsoleTitle reflects tool, progress, user and database in the
 * window title.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Windows;
using de.BrileTia.Core;
using de.BrileTia.Data;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Objects;
using UserHelper = de.BrileTia.PIM.Data.UserHelper;
using de.BrileTia.Registrierung;
using Newtonsoft.Json;

namespace de.BrileTia.PIM.Tools
{
    public static class PimTools
    {
        /// <summary>
        /// Set by PrepareAndExecuteTool before any preparation step, so the title names the tool
        /// even if settings or login fail later.
        /// </summary>
        public static ITool CurrentTool { get; private set; }
        internal static Settings CurrentSettings { get; private set; }
        internal static User CurrentUser { get; private set; }
        /// <summary>
        /// Supplier IDs the logged-in user is limited to, taken from the login result and passed on
        /// by ToolHelper.AddSupplierLimit.
        /// </summary>
        internal static HashSet<long> CurrentUserSupplierAccessLimit { get; private set; }
        /// <summary>The current database handler, under the names some tools use.</summary>
        public abstract class CurrentConnection : de.BrileTia.Data.MySqlConnector.MySqlHandler { private CurrentConnection() : base(false) { } }
        /// <summary>
        /// Same handler type as CurrentConnection under another name; being abstract with a private
        /// constructor, neither type is ever instantiated.
        /// </summary>
        public abstract class CurrentDBConnection : de.BrileTia.Data.MySqlConnector.MySqlHandler { private CurrentDBConnection() : base(false) { } }


        /// <summary>
        /// Returns 0 when the run succeeds and 1 otherwise. The "trace" argument echoes Trace
        /// output to the console, and the certificate callback accepts a server certificate only
        /// when there are no SSL policy errors. With a debugger attached the window waits for Enter
        /// so the output stays readable.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if(CommandLineArgument.ContainsKey("trace"))
                Trace.Listeners.Add(new ConsoleTraceListener());
            ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            de.BrileTia.UI.SaveWindowState.SaveWindowStates.ForceDirectory = Settings.SettingsDir;
            UpdateConsoleTitle();
            bool success = BoolMain(args);
            if (Debugger.IsAttached)
            {
                Console.WriteLine();
                Console.WriteLine("Enter zum beenden...");
                Console.ReadLine();
            }
            return success ? 0 : 1;
        }

        static bool BoolMain(string[] args)
        {
            {
                // The CObjectGenerator command skips InitChecks entirely. Any other or missing
                // command runs them as a non-external check, so the editor-build warning is
                // included.
                if(!CommandLineArgument.TryGetValue("command", out string cmd) || cmd != "CObjectGenerator")
                {
                    if (!InitChecks(false))
                        return false;
                }
                else
                {
                    Console.WriteLine("Tool CObjectGenerator wird aufgerufen. Überspringe INIT-Checks!");
                }
            }
            // The list carries the exit tool at index 0, so numeric command arguments and menu
            // numbers refer to the same positions.
            var tools = GetTools(true);
            bool isCommandLine = false;
            try
            {
                var commandRes = ExecuteCommandLineTool(args, tools, out isCommandLine);
                // A null result means no "command" argument was given, which falls through to the
                // interactive menu; a cancelled menu returns false.
                if (commandRes != null) return commandRes.Value;

                var t = SelectTool(tools);
                if (t != null)
                    return PrepareAndExecuteTool(t, false, args);
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Any exception from selecting or running a tool ends up here. It prints the full
                // details, then the plain messages, and for web errors the HTTP status, a hint
                // whether it is a 4xx client or 5xx server problem, and the response body.
                CommandLineHelper.WriteSeperator("Fehler");
                Console.WriteLine(ex.ToDetailedString());

                CommandLineHelper.WriteSeperator("Was tuen");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Bitte lesen Sie sich die folgende Fehlermeldung durch! Hier wird angezeigt, welcher Fehler aufgetreten ist.");
                Console.ResetColor();
                Console.WriteLine(ex.GetAllMessages());

                if(ex is WebException wex)
                {
                    if (wex.Response is HttpWebResponse hres)
                    {
                        Console.WriteLine();
                        Console.WriteLine("Response Code: " + hres.StatusCode.ToString() + " " + hres.StatusDescription);
                        if((int)hres.StatusCode >= 400 && (int)hres.StatusCode < 500)
                        {
                            Console.WriteLine("Info: Client-Fehler. Das Problem tritt bei Ihnen auf.");
                        }
                        if ((int)hres.StatusCode >= 500)
                        {
                            Console.WriteLine("Info: Server-Fehler. Bitte schicken Sie mir eine Mail mit dem Fehler. support@pim-vendor.example");
                        }
                        using (var reader = new StreamReader(hres.GetResponseStream()))
                        {
                            Console.WriteLine(reader.ReadToEnd());
                        }
                    }
                    CommandLineHelper.WriteSeperator("Web-Fehler beheben");
                    Console.WriteLine("Bei diesem Fehler handelt es sich um einen Web-Fehler. Diese Fehler treten auf, wenn es ein Problem mit dem Webserver gibt.");
                    Console.WriteLine(" - Bitte stellen Sie sicher, dass Sie eine Verbindung zu unserem Server herstellen können.");
                    // Endpoint details are printed only when settings were loaded before the
                    // failure.
                    if(CurrentSettings?.ConnectionPoint is PimServerConnectionpoints cp)
                    {
                        Console.WriteLine($"     - Endpunkt  : {cp.Name}");
                        Console.WriteLine($"     - PIM-Server: {cp.PimServerAddress}");
                        Console.WriteLine($"     - Datenbank : {cp.MySQLSettings.Database}");
                    }
                    Console.WriteLine(" - Bitte stellen Sie sicher, dass Sie eine Verbindung zu unserem Server herstellen können.");
                    Console.WriteLine(" - Haben Sie versuche eine Datei hoch zu laden? Ist diese vielleicht zu groß?");
                }

                // Waits for Enter in the interactive menu and in editor-started runs so the error
                // stays visible; a plain command-line run returns false at once.
                if (!isCommandLine || CommandLineArgument.ContainsKey("editor"))
                    Console.ReadLine();
                return false;
            }
        }

        /// <summary>
        /// Entry for external callers: passes true so only the beta warning applies, not the
        /// editor-build warning.
        /// </summary>
        public static bool InitChecks()
        {
            return InitChecks(true);
        }

        static bool InitChecks(bool isExternalCheck)
        {
            {
                if (!ShowAlert("Die Aktuelle Version von PIM ist ein Beta-Release! Diese sollte nicht in einer Produktionsumgebung verwendet werden!", PimToolsVersion.IsBetaVersion))
                    return false;
            }
            if (!isExternalCheck)
            {
                if (!ShowAlert("Die verwendete Version von PIM Tools wurde für den Editor erstellt! Diese sollte nicht für externe Script verwendet werden!\r\nBitte verwenden Sie das Packet PIM TOOLS. Dieses können Sie über den Updater beziehen.", PimToolsVersion.IsForEditor))
                    return false;
            }
            return true;

            // Writes the message in red to the console in every case, but asks with a dialog only
            // when showMessage is true. It returns false only when that dialog is answered with
            // something other than OK.
            bool ShowAlert(string message, bool showMessage)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine();
                Console.WriteLine(message);
                Console.WriteLine();
                Console.ResetColor();

                if (showMessage)
                    return MetroMessageBox.Show(message, "PIM-Tools", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;
                return true;
            }
        }
        /// <summary>
        /// Builds "IMReg:&lt;device ID&gt;,&lt;location&gt;" from the registration form. It returns
        /// null when there is no form, the device ID is missing or 0, or the location is blank.
        /// </summary>
        public static string GetRegistrationDeviceDataString(bool printData = false)
        {
            var data = de.BrileTia.Registrierung.Metro.Registrierung.GetRegForm("INFOMAN Managementsystem");
            if (data == null || data.DeviceID == null || data.DeviceID == 0 || string.IsNullOrWhiteSpace(data.Standort)) return null;
            string imReg = $"IMReg:{data.DeviceID},{data.Standort}";
            if (printData)
            {
                Console.Write("INFOMAN Registrierung: ");
                Console.WriteLine(imReg);
            }
            return imReg;
        }
        /// <summary>
        /// Set replaces any values already stored under key; the collection is left untouched when
        /// no registration string exists.
        /// </summary>
        public static bool TryAddRegistrationDeviceDataString(NameValueCollection target, string key, bool printData = false)
        {
            var imReg = GetRegistrationDeviceDataString(printData);
            if (imReg == null) return false;
            target.Set(key, imReg);
            return true;
        }
        
        /// <summary>
        /// Joins the parts with " | ", e.g. "ToolName (42%) | User: abc | Datenbank: db (4
        /// Verbindungen)". The user and database parts appear only once a login and a valid handler
        /// exist. Also called from PimConsoleProgress.OnDraw on each redraw.
        /// </summary>
        internal static void UpdateConsoleTitle()
        {
            List<string> infoParts = new List<string>();

            StringBuilder sb = new StringBuilder();
            if(CurrentTool == null)
            {
                sb.Append("PIMTools");
            }
            else
            {
                if (CurrentTool.IsObsolete)
                    sb.Append("[VERALTET] ");
                sb.Append(CurrentTool.Name);
            }
            if(PimConsoleProgress.CurrentProgress != null)
            {
                sb.Append($" ({PimConsoleProgress.CurrentProgress?.CurrentPercentage}%)");
            }
            infoParts.Add(sb.ToString());
            if (CurrentUser != null)
            {
                infoParts.Add("User: " + CurrentUser.Username);
            }
            if (MySqlHandler.CurrentIsValid && MySqlHandler.Current is MySqlHandler mh)
            {
                infoParts.Add($"Datenbank: {mh.DBSettings.Database} ({mh.ConnectionCount} Verbindungen)");
            }
            Console.Title = string.Join(" | ", infoParts);
        }

        /// <summary>
        /// The "connections" argument overwrites DBConnectionCount in the settings before the
        /// handler is created from those settings.
        /// </summary>
        static void ConnectMySqlHandler()
        {
            CommandLineHelper.WriteSeperator("MySql DB");

            if (CommandLineArgument.TryGetValue("connections", out int con))
            {
                Console.WriteLine("Anzahl der Verbindungen überschrieben auf " + con);
                CurrentSettings.DBConnectionCount = con;
            }
            Console.Write("verbinden... ");
            // The cursor column after "verbinden... " is stored so each progress callback rewrites
            // "[i/n]" in place. With redirected output the cursor can't be moved, so no progress
            // is shown.
            int start;
            if (Console.IsOutputRedirected)
                start = -1;
            else
                start = Console.CursorLeft;
            MySqlHandler mysql;
            try
            {
                mysql = new MySqlHandler(CurrentSettings);
                mysql.Connect((i, c) =>
                {
                    if (Console.IsOutputRedirected) return;
                    Console.CursorLeft = start;
                    Console.Write($"[{i + 1}/{CurrentSettings.DBConnectionCount}]");
                });
            }
            finally
            {
                // Runs even when connecting throws, so the following output starts on a fresh
                // line.
                Console.WriteLine();
            }
            Console.WriteLine("MySQL mit " + mysql.ConnectionCount + " verbindungen verbunden.");
            
            UpdateConsoleTitle();
        }


        /// <summary>
        /// Counts how many of the default username and password settings are non-blank. Two returns
        /// true; one returns false, keeping the found value and setting the other to null; none
        /// returns null. Example: only a username set gives false, so UserLogin prompts just for
        /// the password.
        /// </summary>
        static bool? GetSettingsDefaultUserAndPassword(out string username, out string password)
        {
            int correctCount = 0;
            if (TryGetSetting(CurrentSettings.ToolSettings.DefaultUsername, out username)) correctCount++;
            if (TryGetSetting(CurrentSettings.ToolSettings.DefaultPasword, out password)) correctCount++;

            if (correctCount == 1) return false;
            else if (correctCount == 2) return true;

            username = null;
            password = null;
            return null;
        }

        /// <summary>
        /// Does nothing when a user is already logged in. Credentials come from command-line
        /// parameters first, then from the settings, and whatever is still blank is prompted for. A
        /// failed login resets all three values, so the next round asks for both again, repeating
        /// until a login succeeds.
        /// </summary>
        static bool UserLogin(ITool tool)
        {
            if (CurrentUser != null) return true;
            CommandLineHelper.WriteSeperator("Login");

            bool? loggedIn = CommandLineHelper.TryGetUserParams(out string username, out string password);
            if(loggedIn != true)
            {
                loggedIn = GetSettingsDefaultUserAndPassword(out username, out password);
                Console.WriteLine();
                if(loggedIn == true)
                {
                    Console.WriteLine("Username und Passwort in den Einstellungen gefunden.");
                }
                else
                {
                    Console.WriteLine("Username oder Passwort nicht in den Einstellungen gefunden! Diese können bei bedarf im Editor hinterlegt werden. (Editor.exe -> Hauptfenster -> Einstellungen -> PimTools");
                }
            }

            while (true)
            {
                if (loggedIn != true)
                {
                    if (string.IsNullOrWhiteSpace(username))
                    {
                        username = EnterString("Usernamen", s => !string.IsNullOrWhiteSpace(s));
                    }
                    if (string.IsNullOrWhiteSpace(password))
                    {
                        password = EnterSecretString("Passwort", s => !string.IsNullOrWhiteSpace(s));
                    }
                }
                // A successful result stores the user and supplier limit that later tools and
                // ToolHelper rely on.
                var res = UserHelper.Login(username, password, tool.MinUserRole, tool.UserAccess);
                if (res)
                {
                    CurrentUser = res.User;
                    CurrentUserSupplierAccessLimit = res.UserSupplierAccessLimit;
                    UpdateConsoleTitle();
                    return true;
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(res.FailMessage);
                    Console.ResetColor();
                    Console.WriteLine();
                    loggedIn = null;
                    username = null;
                    password = null;
                }
            }
        }

        /// <summary>
        /// After the entry is read, the cursor moves up one row and the prompt line is rewritten
        /// with asterisks, padded to the window width so the typed text is overwritten. Repeats
        /// until validate accepts the input.
        /// </summary>
        internal static string EnterSecretString(string name, Predicate<string> validate)
        {
            CommandLineHelper.ThowIfOutputIsRedirecred();
            string res;
            do
            {
                Console.Write(name + " eingeben: ");
                res = Console.ReadLine();
                Console.CursorTop--;
                Console.WriteLine((name + " eingeben: ***").PadRight(Console.WindowWidth));
            } while (!validate(res));
            return res;
        }

        /// <summary>
        /// Prompts repeatedly until validate accepts the entered line.
        /// </summary>
        internal static string EnterString(string name, Predicate<string> validate)
        {
            CommandLineHelper.ThowIfOutputIsRedirecred();
            string res;
            do
            {
                Console.Write(name + " eingeben: ");
                res = Console.ReadLine();
            } while (!validate(res));
            return res;
        }

        /// <summary>
        /// Blank or whitespace settings count as missing and yield null.
        /// </summary>
        internal static bool TryGetSetting(string setting, out string val)
        {
            if(string.IsNullOrWhiteSpace(setting))
            {
                val = null;
                return false;
            }
            {
                val = setting;
                return true;
            }
        }

        /// <summary>
        /// Redirected output can't move the cursor, so the indent is written as spaces there
        /// instead.
        /// </summary>
        static void WriteIndents(int level)
        {
            if (Console.IsOutputRedirected)
            {
                StringBuilder sb = new StringBuilder(level);
                sb.Append(' ', level);
                Console.Write(sb);
            }
            else
            {
                Console.CursorLeft += level;
            }
        }

        /// <summary>
        /// Lists the tools with their index, access needs and short info, then reads a number.
        /// Index labels are padded to the digit count of the tool count plus 2, e.g. 12 tools give
        /// width 4. A negative number or Escape returns null; an index past the list clears the row
        /// and asks again.
        /// </summary>
        static ITool SelectTool(List<ITool> tools)
        {
            CommandLineHelper.ThowIfOutputIsRedirecred();
            CommandLineHelper.WriteSeperator("Tool");
            var maxIndex = tools.Count;
            int indents = maxIndex.ToString().Length + 2;
            
            for (int i = 0; i < tools.Count; i++)
            {
                var tool = tools[i];
                Console.Write($"{i}: ".PadRight(indents, ' '));
                Console.WriteLine(tool.Name);
                WriteIndents(indents);
                Console.ForegroundColor = ConsoleColor.DarkGray;
                Console.WriteLine($"DB Zugriff: {tool.RequiersDBAccess().ToYesOrNo()}; Login: {tool.RequiresLogin().ToYesOrNo()}; Erforderliche Rolle: {tool.MinUserRole}");
                Console.ResetColor();
                
                if (tool.ShortInfo is string info)
                {
                    ConsoleHelper.WriteIndented(indents - 1, info);
                }
                Console.WriteLine();
            }

            while (true)
            {
                var res = CommandLineHelper.EnterNumber("Tool", null, null);
                if (res.Number != null)
                {
                    if (res.Number < 0)
                        return null;
                    else if (res.Number < maxIndex)
                        return tools[res.Number.Value];
                }
                if (res.Key == ConsoleKey.Escape) return null;
                Console.CursorTop--;
                ConsoleHelper.ClearCurrentRow();
            }
        }

        private static bool WriteToolInfo(ITool tool, bool leadingLineBreak = true, bool trailingLineBreak = true)
        {
            var toolInfo = tool.Info;
            if (toolInfo == null)
                return false;
            if (leadingLineBreak)
                Console.WriteLine();
            Console.WriteLine(toolInfo);
            if (trailingLineBreak)
                Console.WriteLine();
            return true;
        }

        public static List<ITool> GetTools()
        {
            return GetTools(false);
        }

        /// <summary>
        /// Finds every non-abstract type in this assembly that implements ITool, creates one
        /// instance of each, and sorts them by Name. The exit tool is skipped during the scan and,
        /// when requested, inserted at index 0 ahead of the sorted list.
        /// </summary>
        private static List<ITool> GetTools(bool includeExitTool)
        {
            List<ITool> tools = new List<ITool>();
            foreach (var t in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (typeof(ITool).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    if (t == typeof(BeendenTool)) continue;
                    tools.Add(t.CreateInstance<ITool>());
                }
            }
            tools = new List<ITool>(tools.OrderBy(i => i.Name));
            if (includeExitTool)
                tools.Insert(0, new BeendenTool());
            return tools;
        }

        private static bool? ExecuteCommandLineTool(string[] args, List<ITool> tools, out bool isCommandLineTool)
        {
            if (!CommandLineArgument.TryGetValue("command", out string name))
            {
                isCommandLineTool = false;
                return null;
            }
            isCommandLineTool = true;
            // The command is matched first as an index into the list, e.g. "0" picks the exit
            // tool. Otherwise it is compared in upper case against tool names, so name matching
            // ignores case.
            name = name.ToUpper();
            if(!(int.TryParse(name, out int toolIndex) && tools.TryGet(toolIndex, out ITool tool)))
                tool = tools.FindItem(t => t.Name.ToUpper() == name);
            if (tool == null)
            {
                Console.WriteLine("Tool nicht gefunden!");
                return false;
            }

            {
                // Tools see isCommandLineStart as true only for plain command-line runs;
                // editor-started runs pass false like the interactive menu.
                bool fromEditor = CommandLineArgument.ContainsKey("editor");
                if (fromEditor)
                    Console.WriteLine("Gestartet von PIM-Editor");
                return PrepareAndExecuteTool(tool, !fromEditor, args);
            }                        
        }

        /// <summary>
        /// Order matters: the database is connected before the login, and settings are loaded only
        /// the first time. Returns false if settings can't be set up or the login step fails, and
        /// otherwise the tool's own result.
        /// </summary>
        static bool PrepareAndExecuteTool(ITool tool, bool isCommandLineStart, string[] args)
        {
            CurrentTool = tool;
            UpdateConsoleTitle();
            if (CurrentSettings == null && !LoadSettings())
                return false;
            if (tool.RequiersDBAccess())
                ConnectMySqlHandler();
            if (tool.RequiresLogin() && !UserLogin(tool))
                return false;

            CommandLineHelper.WriteSeperator(tool.Name);
            WriteToolInfo(tool);

            if (tool.IsObsolete)
            {
                CommandLineHelper.WriteSeperator("VERALTET");
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine("Dieses Tool ist veraltet und sollte nicht mehr verwendet werden!");
                // The replacement is named only when ReplacedBy is an ITool type that can be
                // created without parameters.
                if(tool.ReplacedBy != null && typeof(ITool).IsAssignableFrom(tool.ReplacedBy) && tool.ReplacedBy.CanBeConstructedWithoutParameters())
                {
                    var rtool = tool.ReplacedBy.CreateInstance<ITool>();
                    Console.WriteLine("Das Tool wurde durch '" + rtool.Name + "' ersetzt!");
                    WriteToolInfo(rtool);
                }
                Console.ResetColor();
            }

            return tool.Execute(isCommandLineStart, args);
        }

        /// <summary>
        /// When no settings can be loaded, default settings are created and saved, and a failed
        /// save aborts with false. The "local" argument switches the endpoint name before the
        /// database name is printed.
        /// </summary>
        static bool LoadSettings()
        {
            CommandLineHelper.WriteSeperator("Einstellungen");

            var settings = Settings.LoadSettings();
            if (settings == null)
            {
                settings = new Settings();
                Console.WriteLine("Einstellungen nicht geladen! Neue datei wird erstellt.");
                if (!settings.SaveSettings())
                {
                    Console.WriteLine("Fehler beim erstellen der Datei!");
                    return false;
                }
                Console.WriteLine("Einstellungen unter " + Settings.SettingsFile + " erstellt.");
            }
            else
            {
                Console.WriteLine("Einstellungen von " + Settings.SettingsFile + " geladen");
            }
            CurrentSettings = settings;
            Console.ForegroundColor = ConsoleColor.Red;
            if (CommandLineArgument.ContainsKey("local"))
            {
                CurrentSettings.ServerEndpointName = "Entwicklung Lokaler Webserver";
            }
            Console.WriteLine("Datenbank: " + CurrentSettings.ConnectionPoint.MySQLSettings.Database);
            Console.ResetColor();
            return true;
        }

        public static void WaitForPimServerToBeUp()
        {
            CommandLineHelper.WriteSeperator("Verbindung prüfen...");
            var pserver = new Uri(CurrentSettings.ConnectionPoint.PimServerAddress);
            int port;
            if(pserver.IsDefaultPort)
            {
                if (string.Equals(pserver.Scheme, "HTTPS", StringComparison.OrdinalIgnoreCase))
                    port = 443;
                else if (string.Equals(pserver.Scheme, "HTTP", StringComparison.OrdinalIgnoreCase))
                    port = 80;
                else throw new InvalidOperationException();
            }
            else
            {
                port = pserver.Port;
            }
            var timeout = TimeSpan.FromSeconds(5);
            if (string.Equals(pserver.Host, "LOCALHOST", StringComparison.OrdinalIgnoreCase))
                timeout = TimeSpan.FromMilliseconds(500);
            while (true)
            {
                try
                {
                    using (TcpClient tc = new TcpClient())
                    {
                        tc.ReceiveTimeout = (int)timeout.TotalMilliseconds;
                        tc.SendTimeout = tc.ReceiveTimeout;
                        tc.Connect(pserver.Host, port);
                    }
                    Console.WriteLine("Ok");
                    break;
                }catch(Exception)
                {
                    Console.WriteLine("Failed to connect!");
                }
            }
        }

        /// <summary>
        /// Listed first in the menu; it runs nothing and returns true, so choosing it ends the
        /// program with exit code 0.
        /// </summary>
        private class BeendenTool : ToolBase
        {
            public override string Name => "Beenden";

            public override bool Execute(bool isCommandLineStart, string[] args)
            {
                return true;
            }
        }
    }
}
