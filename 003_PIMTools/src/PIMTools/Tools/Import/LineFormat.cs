namespace de.BrileTia.PIM.Tools.Import
{
    /// <summary>
    /// Invalid is the first member, so it is the value of any LineFormat that was never assigned.
    /// </summary>
    public enum LineFormat
    {
        Invalid,
        ImportUI,
        LS_ARTIKEL_DATEN_EXPORT,
        Workertool,
        MerkmalImportUI,
        BeschreibungenImportUi
    }
}
