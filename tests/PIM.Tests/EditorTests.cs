using System;
using System.IO;
using System.Linq;
using System.Threading;
using de.BrileTia.Data.SQL.Builder;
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
        private readonly string prefix = "editor-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly User user;

        public EditorTests()
        {
            Database.Connect();
            user = new User { Username = prefix, PasswordSalt = "salz", UserRole = UserRole.Normal, IsActive = true };
            user.Passwort = User.GenerateUserPasswordHash("geheim", user.PasswordSalt);
            user.ID = ConnectionHandler.SqlExecuteNonQuery(user.ToInsertBuilder(false));
        }

        public void Dispose()
        {
            ConnectionHandler.SqlExecuteNonQuery(new DeleteBuilder
            {
                TableName = TableName.FromMappableObject<User>(),
                Where = FieldValueComparer.FromMappableObject<User>(nameof(User.ID), Operator.Equal, user.ID),
            });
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
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            var domain = AppDomain.CreateDomain("editor-start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("dir", dir);
                domain.SetData("user", user.Username);
                domain.DoCallBack(StartAsTheEditorDoes);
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

            var settings = EditorStart.LoadSettings();
            EditorStart.Connect(settings);
            bool hasCredentials = EditorStart.TryGetCredentials(settings, out string username, out string password);
            var login = EditorStart.Login(username, password);
            domain.SetData("result", $"{fileCreated}|{hasCredentials}|{login.Success}|{login.User?.ID}");
        }

        [Fact]
        public void DBInfo_CountsTheArticlesPerRatingLetter()
        {
            var before = new DBInfoControlViewModel().Artikel.Select(Load).ToArray();

            foreach (var (rating, max) in new[] { (10, 10), (9, 9), (0, 10) })
            {
                ConnectionHandler.SqlExecuteNonQuery(new Artikel { Name = prefix, Rating = rating, MaxRating = max }.ToInsertBuilder(false));
            }
            var after = new DBInfoControlViewModel().Artikel.Select(Load).ToArray();

            // Gesamt, then A..G: two rated A, one G
            var added = after.Zip(before, (a, b) => a - b).ToArray();
            Assert.Equal(new int?[] { 3, 2, 0, 0, 0, 0, 0, 1 }, added);
        }

        private static int? Load(DBInfoControlViewModel.ICount count)
        {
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
            Assert.True(File.Exists(Path.Combine(dir, "PIMStructs.h")), run.Output);
        }
    }
}
