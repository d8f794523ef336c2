using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Infoman.DBA;
using de.BrileTia.PIM.Data;
using de.BrileTia.PIM.Editor;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Tools.Password;
using Xunit;
using ConnectionHandler = de.BrileTia.Data.ConnectionHandler<MySqlConnector.MySqlConnection, MySqlConnector.MySqlCommand, MySqlConnector.MySqlDataReader, MySqlConnector.MySqlTransaction, MySqlConnector.MySqlConnectionStringBuilder>;

namespace de.BrileTia.PIM.Tests
{
    /// <summary>The Editor below its windows (WPF does not run here): its start, the DB-info figures and the PIMtools menu's command line.</summary>
    public class EditorTests : IDisposable
    {
        /// <summary>
        /// "editor-" plus 12 hex digits, and a new user per test, both removed in Dispose.
        /// </summary>
        private readonly string prefix = "editor-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly User user;

        static EditorTests()
        {
            // App derives from a WPF class: its type loads with the runner's WPF type names, nothing of WPF runs
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("PresentationFramework,") ? System.Reflection.Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PimToolsRunner.exe")) : null;
        }

        public EditorTests()
        {
            user = Database.AddUser(prefix);
        }

        public void Dispose()
        {
            Database.DeleteUser(user);
            // Removes the articles the DBInfo test inserts under the prefix.
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<Artikel>(),
                Where = FieldValueComparer.FromMappableObject<Artikel>(nameof(Artikel.Name), Operator.Like, prefix + "%"),
            });
        }

        [Fact]
        public void Start_CreatesMissingSettings_AndLogsInWithTheirDefaultUser()
        {
            // Settings.SettingsFile is fixed when its type loads: a domain of its own, its data folder in a new temp folder
            var dir = PimToolsRun.NewFolder();
            var oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Set before the domain is created, so its Settings type sees the temp folder.
            // Restored in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            // A new domain loads Settings again, so its static SettingsFile is computed afresh.
            var domain = AppDomain.CreateDomain("editor-start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Values cross between the domains as data. The callback is static and captures
                // nothing.
                domain.SetData("dir", dir);
                domain.SetData("user", user.Username);
                domain.DoCallBack(StartAsTheEditorDoes);
                // Expected: the file was created, credentials were found, the login succeeded, and
                // it was this user's ID.
                Assert.Equal($"True|True|True|{user.ID}", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            }
        }

        private static void StartAsTheEditorDoes()
        {
            var domain = AppDomain.CurrentDomain;
            // Guards against writing a real settings file when the environment variable was not
            // seen.
            if (!Settings.SettingsFile.StartsWith((string)domain.GetData("dir")))
            {
                throw new InvalidOperationException("settings file not in the test folder: " + Settings.SettingsFile);
            }

            var created = EditorStart.LoadSettings();
            bool fileCreated = File.Exists(Settings.SettingsFile);
            created.ServerEndpointName = PimServerConnectionpoints.LocalServerAndDBName;
            created.ToolSettings.DefaultUsername = (string)domain.GetData("user");
            created.ToolSettings.DefaultPasword = "geheim";
            created.SaveSettings();

            // Loaded again from disk, so the login uses what SaveSettings wrote.
            var settings = EditorStart.LoadSettings();
            EditorStart.Connect(settings);
            bool hasCredentials = EditorStart.TryGetCredentials(settings, out string username, out string password);
            var login = EditorStart.Login(username, password);
            domain.SetData("result", $"{fileCreated}|{hasCredentials}|{login.Success}|{login.User?.ID}");
        }

        [Fact]
        public void DBInfo_CountsTheArticlesPerRatingLetter()
        {
            // The database is shared, so only the difference from these counts is checked.
            var before = new DBInfoControlViewModel().Artikel.Select(Load).ToArray();

            foreach (var (rating, max) in new[] { (10, 10), (9, 9), (0, 10) })
            {
                ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = prefix, Rating = rating, MaxRating = max }.ToInsertBuilder(false));
            }
            var after = new DBInfoControlViewModel().Artikel.Select(Load).ToArray();

            // Gesamt, then A..G: two rated A, one G
            var added = after.Zip(before, (a, b) => a - b).ToArray();
            // Index 0 is the total of 3; 10/10 and 9/9 count as A (2), and 0/10 as G (1).
            Assert.Equal(new int?[] { 3, 2, 0, 0, 0, 0, 0, 1 }, added);
        }

        [Fact]
        public void DBInfo_CountsTheMerkmalePerSettingsType_AndTheSettingsCloneAfterThem()
        {
            var settings = new Settings { ServerEndpointName = PimServerConnectionpoints.LocalServerAndDBName };
            // CurrentSettings is static, so the target is null.
            typeof(App).GetProperty(nameof(App.CurrentSettings)).SetValue(null, settings);
            int? HauptgruppeCount() => Load(new DBInfoControlViewModel().Merkmale.Single(m => m.Type == MERKMALTYPE.HAUPTGRUPPE));
            var before = HauptgruppeCount();

            var merkmal = new Merkmal { MerkmalTypeID = MerkmalTypeMap.Hauptgruppe, ShortCutIM32 = prefix };
            merkmal.ID = ConnectionHandler.SqlExecuteNonQuery(merkmal.ToInsertBuilder(false));
            try
            {
                Assert.Equal(before + 1, HauptgruppeCount());
                // Each supported Merkmal type gets a loaded count.
                Assert.Equal(Settings.SupportedMMTypes.Length, new DBInfoControlViewModel().Merkmale.Count(m => Load(m) != null));
                var clone = App.CurrentSettings.Clone();
                Assert.Equal(settings.MerkmalZuweisungen.Select(z => z.TypeID), clone.MerkmalZuweisungen.Select(z => z.TypeID));
            }
            finally
            {
                ConnectionHandler.SqlExecuteNonQuery(merkmal.ToDeleteBuilder());
            }
        }

        [Fact]
        public void SettingsWindow_LooksUpAMissingMerkmalTypeOrDefaultLandOnce()
        {
            var settings = new Settings { ServerEndpointName = PimServerConnectionpoints.LocalServerAndDBName };
            // long.MaxValue stands for an ID no row is expected to have, so both lookups miss.
            settings.GeneralSettings.DefaultLandID = long.MaxValue;
            var editor = new SettingsEditorViewModel(settings);
            var missing = new SettingsEditorViewModel.MerkmalResolverHelper(new MerkmalZuweisung { Type = MERKMALTYPE.SERIE, TypeID = long.MaxValue });

            // A miss may raise its change only once; a lookup that fired again on each read would
            // count up to the cap.
            Assert.Equal(1, Changes(editor, nameof(editor.SelectedDefaultLand), () => editor.SelectedDefaultLand));
            Assert.Equal(1, Changes(missing, nameof(missing.SelectedMerkmalType), () => missing.SelectedMerkmalType));
        }

        /// <summary>Reads a property that looks itself up as a binding does, again on each change, and counts its changes.</summary>
        private static int Changes(INotifyPropertyChanged viewModel, string property, Func<object> read)
        {
            var changes = 0;
            viewModel.PropertyChanged += (s, e) =>
            {
                // Capped at 100, so a property that keeps changing still ends the loop.
                if (e.PropertyName == property && Interlocked.Increment(ref changes) < 100)
                    read();
            };
            read();
            // Waits up to 5 s for the first change, then 500 ms more for any further one.
            for (int i = 0; i < 100 && changes == 0; i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(500);
            return changes;
        }

        private static int? Load(DBInfoControlViewModel.ICount count)
        {
            // Reading Count starts its load; the loop then waits up to 10 s.
            _ = count.Count;
            for (int i = 0; i < 200 && count.IsLoading; i++)
            {
                Thread.Sleep(50);
            }
            Assert.False(count.IsLoading, "count not loaded");
            return count.Count;
        }

        [Fact]
        public void PimToolsMenu_CommandLineLogsInAtPimTools()
        {
            var login = EditorStart.Login(user.Username, "geheim");
            Assert.True(login.Success, login.FailMessage);
            var dir = PimToolsRun.NewFolder();

            // the words MainWindow.LaunchPimTools joins for a menu item (App.User after the login), plus the tool's out=
            var run = PimToolsRun.Run("user=" + login.User.Username, "password=" + PasswortTool.Encrypt(login.User.Passwort),
                "passwordtype=" + PasswordType.PIM, "editor=BANANE!!", "command=CObjectGenerator", "out=" + dir);

            Assert.True(run.ExitCode == 0, run.Output);
            Assert.Contains("Gestartet von PIM-Editor", run.Output);
            var structs = File.ReadAllText(Path.Combine(dir, "PIMStructs.h"));
            // Carriage returns are removed, so the file matches with either line ending.
            Assert.Contains("struct tagPIM_GLN\n\t{\n\t\t__int64 id;\n\t\t__int64 glnnummer;\n\t\tchar labelName[256];", structs.Replace("\r", ""));
            Assert.Contains("\t\tLPPIM_ARTIKELVARIATION_LIST variations;", structs);
            Assert.Contains("PIM_URL_GENERATOR_COUNTRIES(char* buffer, int bufferLength);", File.ReadAllText(Path.Combine(dir, "URLGenerator.h")));

            // a tool whose name has a space: its quoted value arrives as one word
            var password = PimToolsRun.RunWithInput("geheim\n\n", "editor=BANANE!!", "command=Passwort verschlüsseler");
            Assert.True(password.ExitCode == 0, password.Output);
            // 10 is the length of "Passwort: ", so this takes the rest of that line.
            var secret = password.Output.Substring(password.Output.IndexOf("Passwort: ") + 10).Split('\r', '\n')[0];
            Assert.Equal("geheim", PasswortTool.Decrypt(secret));
        }
    }
}
