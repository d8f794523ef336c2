using de.BrileTia.Core;
using System.Collections.Specialized;

namespace de.BrileTia.PIM.Tools.Anreicherung
{
    /// <summary>
    /// Ein entfernter Zugang der Anreicherung (FTP/SSH): Server, Pfad und Anmeldung.
    /// Kommandozeile und Formularfelder tragen den Namen der Einstellung davor, z.B. RemoteAnereicherungServer=.
    /// </summary>
    class RemoteInfo
    {
        public RemoteInfo(string prefix)
        {
            Prefix = prefix;
        }

        public string Prefix { get; }

        public string Server { get; set; }

        public string Path { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>Wird genutzt, wenn ein Server angegeben ist.</summary>
        public bool IsUsed => !string.IsNullOrWhiteSpace(Server);

        /// <summary>Liest die Angaben aus der Kommandozeile (Prefix + Name).</summary>
        public void LoadFromCommandLine()
        {
            if (CommandLineArgument.TryGetValue(Prefix + nameof(Server), out string server)) Server = server;
            if (CommandLineArgument.TryGetValue(Prefix + nameof(Path), out string path)) Path = path;
            if (CommandLineArgument.TryGetValue(Prefix + nameof(User), out string user)) User = user;
            if (CommandLineArgument.TryGetValue(Prefix + nameof(Password), out string password)) Password = password;
        }

        /// <summary>Fügt die Angaben als Formularfelder hinzu, wenn der Zugang genutzt wird.</summary>
        public void AddToNameValueCollection(NameValueCollection values)
        {
            if (!IsUsed)
            {
                return;
            }
            values.Add(Prefix + nameof(Server), Server);
            values.Add(Prefix + nameof(Path), Path);
            values.Add(Prefix + nameof(User), User);
            values.Add(Prefix + nameof(Password), Password);
        }
    }
}
