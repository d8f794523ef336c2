/*
 * Exception for an import field that cannot be found; its message names the field.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
    internal class AssignmentException : Exception
    {
        public AssignmentException(string field) : base($"Feld {field} kann nicht gefunden werden! Zuordnung zu Variation nicht möglich!")
        {

        }
    }
}
