using de.BrileTia.Core;

namespace de.BrileTia.PIM.Tools
{
    /// <summary>
    /// The constants are the argument names users type on the command line, and each attribute
    /// holds its description. Renaming a value breaks existing command lines and scripts that use
    /// the old name.
    /// </summary>
    public static class CommandLineArgNames
    {
        public static class Database
        {
            [LSName("Legt fest, mit wie vielemn Verbindungen die Datenbank gestartet werden soll. Wenn dieser Wert nicht angegeben ist, wird der aus den Einstellungen vin Pim verwendet.")]
            public const string ConnectionCount = "connections";
        }

        public static class ExportTool
        {
            [LSName("Legt fest, dass die Ausgabe in die Konsole geschrieben wird.")]
            public const string PrintToConsole = "console";
        }

        public static class General
        {
            [LSName("Gibt an, welcher Befehl bzw. welches Tool bin starten der Anwendung ausgeführt werden soll.")]
            public const string StartCommandCommand = "command";
            [LSName("Gibt an, dass PimTools übder den Editor gestartet wurde.")]
            public const string StartedByEditor = "editor";
            [LSName("Gibt an, ob der Trace für PIM-Tools eingeschaltet werden soll.")]
            public const string Trace = "trace";
            [LSName("Gibt an, dass PimTools den Pimserver mit der Adresse http://localhost verwenden soll.")]
            public const string UseLocalServer = "local";
        }

        public static class ImageSortingFixerTool
        {
            [LSName("Durch diesen Parameter werden die Änderungen nicht in die Datenbank geschrieben.")]
            public const string DryRun = "dryrun";
            [LSName("Legt fest, ob alle Bilder ohne namen wirder zurückgesetzt werden sollen. Hierdurch wird der Index auch bei diesen Bildern neu erstellt.")]
            public const string ResetNames = "reset";
        }

        public static class ParallelHelper
        {
            /// <summary>
            /// ForceParallel and ForceSerial are opposite switches.
            /// </summary>
            [LSName("Erzwingt das Parallele ausführen während des Debuggens.")]
            public const string ForceParallel = "parallel";
            [LSName("Erzwingt das Serielle ausführen von aufgaben.")]
            public const string ForceSerial = "serial";
        }
    }
}
