namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>
    /// Der Stand einer Aufgabe, die der PIM-Server im Hintergrund ausführt (z.B. der Bilderupload einer Anreicherung),
    /// wie ihn <c>api/v1/ServerTaskStates?ids=</c> liefert.
    /// </summary>
    public class ServerTaskState
    {
        /// <summary>Die ID der Aufgabe (Antwortkopf <c>PIM-Servertasks</c> der Anreicherung).</summary>
        public long TaskID { get; set; }

        /// <summary>Die Art der Aufgabe.</summary>
        public string Type { get; set; }

        /// <summary>Das Ergebnis, null solange die Aufgabe läuft.</summary>
        public TaskResult? Result { get; set; }

        /// <summary>Der Fortschritt bzw. die Meldung der Aufgabe.</summary>
        public string ProgressInfo { get; set; }
    }
}
