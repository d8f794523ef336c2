using System.Collections.Specialized;
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>
    /// Zugang zu einem FTP-Ordner mit Bildern: Server, Pfad und Anmeldung.
    /// Kommandozeile: server=, path= (über CommandLineArgument.MapToObject), ftpuser=, ftppassword= (<see cref="LoadUserParams"/>).
    /// </summary>
    public class FTPPictureRemoteInfo
    {
        public const string UserArgName = "ftpuser";
        public const string PasswordArgName = "ftppassword";

        public string Server { get; set; }

        public string Path { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>ftp://Server/Path/</summary>
        public string Uri => "ftp://" + Server + "/" + (Path ?? string.Empty).Trim('/') + "/";

        /// <summary>Liest die FTP-Anmeldung aus der Kommandozeile (ftpuser=, ftppassword=); user=/password= sind die PIM-Anmeldung.</summary>
        public void LoadUserParams()
        {
            User = CommandLineArgument.TryGetValue(UserArgName, out string user) ? user : null;
            Password = CommandLineArgument.TryGetValue(PasswordArgName, out string password) ? password : null;
        }

        /// <summary>Fügt die Angaben als Formularfelder hinzu (Namen wie die Eigenschaften).</summary>
        public void AddToNameValueCollection(NameValueCollection values)
        {
            values.Add(nameof(Server), Server);
            values.Add(nameof(Path), Path);
            values.Add(nameof(User), User);
            values.Add(nameof(Password), Password);
        }
    }
}
