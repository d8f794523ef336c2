using System;

namespace de.BrileTia.PIM.Objects.Anreicherung
{
    /// <summary>Auffälligkeiten einer bei der Anreicherung gefundenen Variation.</summary>
    [Flags]
    public enum AnreicherungResultFlags
    {
        None = 0,
        MehrfachGefunden = 1,
        OhneBeschreibung = 2,
        OhneBild = 4,
    }
}
