/*
 * Abstract block that produces a string for an article and an optional landID.
 */
using de.BrileTia.PIM.Objects;

namespace de.BrileTia.PIM.Editor.Beschreibung
{
    abstract class BeschreibungsBlockBase
    {
        public abstract string GetString(Artikel art, long? landID);
    }
}
