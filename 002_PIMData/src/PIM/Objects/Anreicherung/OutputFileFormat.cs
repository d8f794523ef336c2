namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Das Format der angereicherten Ausgabedatei (outputFormat= der Anreicherung V1).</summary>
    public enum OutputFileFormat
    {
        CSV = 0,
    }
}
