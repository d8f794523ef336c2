using de.BrileTia.Core;
using de.BrileTia.PIM.Objects;
using de.BrileTia.PIM.Objects.Anreicherung;
using System.IO;

namespace de.BrileTia.PIM.Tools.Anreicherung
{
    /// <summary>
    /// Die Einstellungen der Anreicherung. Die einfachen Werte kommen über CommandLineArgument.MapToObject (Name=Wert),
    /// das Format und die Zugänge über <see cref="LoadUnmappableValues"/>.
    /// </summary>
    class Settings
    {
        public const string FormatArgName = "format";

        private FileFormatInfos _Format;

        /// <summary>Das Format der Eingabedatei (format=).</summary>
        public FileFormatInfos Format => _Format;

        public string InputFile { get; set; }

        public bool InputHasHeader { get; set; }

        public bool InputIsEnriched { get; set; }

        /// <summary>Die angereicherte Datei; ohne Angabe "&lt;Eingabe&gt;_angereichert.csv" daneben.</summary>
        public string OutputFile { get; set; }

        public string OutputFormat { get; set; }

        public string ImageNameFormat { get; set; }

        /// <summary>Reihen je Anfrage an den Server, -1 = alle in einer.</summary>
        public long Blocksize { get; set; } = 1000;

        /// <summary>Zeitlimit einer Anfrage in Sekunden.</summary>
        public int Timeout { get; set; } = 600;

        public bool RemoveDuplicateEANs { get; set; }

        public bool RemoveEmptyRows { get; set; }

        public bool RemoveIfNoPicturePresent { get; set; }

        /// <summary>Ordner, in den die Bilder geladen werden; leer = keine laden.</summary>
        public string PictureDirectory { get; set; }

        public bool WaitForRemoteServerTasks { get; set; }

        /// <summary>Anmeldung am PIM-Server (Basic).</summary>
        public string Username { get; set; }

        public string Password { get; set; }

        public bool IsCommandLineStart { get; set; }

        /// <summary>FTP-Zugang, auf den der Server die Bilder lädt (server=, path=, ftpuser=, ftppassword=).</summary>
        public FTPPictureRemoteInfo FTPBilder { get; } = new FTPPictureRemoteInfo();

        public RemoteInfo SSHBilder { get; } = new RemoteInfo(nameof(SSHBilder));

        /// <summary>FTP-Zugang, auf den der Server die angereicherte Datei legt; dann wird keine Ausgabedatei geschrieben.</summary>
        public RemoteInfo RemoteAnereicherung { get; } = new RemoteInfo(nameof(RemoteAnereicherung));

        public RemoteInfo RemoteSSHAnereicherung { get; } = new RemoteInfo(nameof(RemoteSSHAnereicherung));

        public void SetFormat(FileFormatInfos format)
        {
            _Format = format;
        }

        /// <summary>Liest das Format und die Zugänge aus der Kommandozeile.</summary>
        public void LoadUnmappableValues()
        {
            if (CommandLineArgument.TryGetValue(FormatArgName, out string format))
            {
                _Format = FileFormatInfos.FindByName(format);
            }
            CommandLineArgument.MapToObject(FTPBilder);
            FTPBilder.LoadUserParams();
            SSHBilder.LoadFromCommandLine();
            RemoteAnereicherung.LoadFromCommandLine();
            RemoteSSHAnereicherung.LoadFromCommandLine();
        }

        /// <summary>Prüft die Werte und meldet jeden Fehler.</summary>
        public bool Validate()
        {
            bool valid = true;
            if (Format == null)
            {
                CommandLineHelper.PrintError($"Kein bekanntes Format angegeben ({FormatArgName}=).");
                valid = false;
            }
            if (string.IsNullOrWhiteSpace(InputFile) || !File.Exists(InputFile))
            {
                CommandLineHelper.PrintError($"Die Eingabedatei '{InputFile}' wurde nicht gefunden ({nameof(InputFile)}=).");
                valid = false;
            }
            else if (string.IsNullOrWhiteSpace(OutputFile))
            {
                OutputFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(InputFile)), Path.GetFileNameWithoutExtension(InputFile) + "_angereichert.csv");
            }
            if (Blocksize == 0 || Blocksize < -1)
            {
                CommandLineHelper.PrintError($"{nameof(Blocksize)} muss größer 0 oder -1 (alle) sein.");
                valid = false;
            }
            return valid;
        }
    }
}
