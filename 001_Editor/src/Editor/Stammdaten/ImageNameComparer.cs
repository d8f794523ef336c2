using System;
using System.Collections.Generic;
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Ordnet Bilder nach ihrem Namen (ohne Groß-/Kleinschreibung; Bilder ohne Namen zuerst), für das Sortieren der Bilderliste.
    /// </summary>
    public class ImageNameComparer : IComparer<PictureBase>
    {
        public static ImageNameComparer Instance { get; } = new ImageNameComparer();

        public int Compare(PictureBase x, PictureBase y)
        {
            return string.Compare(x?.Name, y?.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
