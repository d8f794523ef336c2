using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace de.BrileTia.PIM.Tools.AnreicherungFormatGenerator
{
    internal partial class AnreicherungFormatGeneratorTool
    {
        /// <summary>
        /// Trägt die Bezeichnung des Feldes (mit dem Teil, z.B. "Kurztext", in Klammern) in die Tabellenzeile der Excel-Spalte index
        /// in der Spalte des Formats (columnIndex) ein. Felder ohne Spalte (-1) werden übergangen,
        /// mehrere Felder in derselben Spalte stehen untereinander.
        /// </summary>
        private static void Add(List<List<string>> columns, int columnIndex, FileFormatInfos format, int index, string subName, PropertyInfo property)
        {
            // A field that has no column in this format gets no entry.
            if (index == FileFormatInfos.NoColumn)
            {
                return;
            }

            // Pads with null up to the index; for example, index 5 on an empty list adds six
            // entries, and the skipped rows stay null.
            while (columns.Count <= index)
            {
                columns.Add(null);
            }

            if (columns[index] == null)
            {
                columns[index] = new List<string>();
            }

            var row = columns[index];
            // The row has to reach columnIndex before that cell can be set or appended to.
            while (row.Count <= columnIndex)
            {
                row.Add(null);
            }

            string name = format.GetFieldName(property);
            if (subName != null)
            {
                name += " (" + subName + ")";
            }

            row[columnIndex] = row[columnIndex] == null ? name : row[columnIndex] + Environment.NewLine + name;
        }
    }
}
