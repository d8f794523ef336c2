namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Das Ergebnis einer abgeschlossenen Aufgabe des PIM-Servers (<see cref="ServerTaskState.Result"/>).</summary>
    public enum TaskResult
    {
        Success,
        Updated,
        Warning,
        Ignored,
        Error
    }
}
