namespace de.BrileTia.PIM.Editor
{
    /// <summary>Eine Kachel des Hauptfensters, die ein Fenster öffnet (EditorUserHelper nennt den Typ).</summary>
    public class OpenWindowTile
    {
    }

    /// <summary>Ein Menüeintrag, der ein Fenster öffnet (EditorUserHelper nennt den Typ).</summary>
    public class OpenWindowMenuItem
    {
    }
}
