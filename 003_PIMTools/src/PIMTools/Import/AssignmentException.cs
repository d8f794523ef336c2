using System;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class AssingmentException : Exception
    {
        public AssingmentException(string field) : base($"Feld {field} kann nicht gefunden werden! Zuordnung zu Variation nicht möglich!")
        {

        }
    }
}
