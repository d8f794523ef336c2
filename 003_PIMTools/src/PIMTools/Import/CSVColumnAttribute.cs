/*
 * Marks a property with its column index for a given line format; the attribute can be repeated,
 * so one property can map to columns in several formats.
 */
using System;

namespace de.BrileTia.PIM.Tools.Import
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    internal class CSVColumnAttribute : Attribute
    {
        public CSVColumnAttribute(LineFormat format, int index)
        {
            this.Index = index;
            this.Format = format;
        }

        public LineFormat Format { get; }
        public int Index { get; }
    }
}
