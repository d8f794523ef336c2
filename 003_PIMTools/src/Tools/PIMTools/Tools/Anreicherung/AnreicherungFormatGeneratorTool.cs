using de.BrileTia.Core;
using de.BrileTia.Core.IO;
using de.BrileTia.PIM.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using static de.BrileTia.Core.Data.Excel;

namespace de.BrileTia.PIM.Tools.AnreicherungFormatGenerator
{
    internal partial class AnreicherungFormatGeneratorTool : ToolBase
    {
        public override string Name => nameof(AnreicherungFormatGenerator);
        public override string ShortInfo => "Generiert eine Formatbeschreibung der Anreicherungen";

        public static void PrintFormat(FileFormatInfos format)
        {
            WriteFormat(format, Console.WriteLine);
        }
        public static void WriteFormat(FileFormatInfos format, Action<string> writeLine)
        {
            WriteFormat(new FileFormatInfos[] { format }, writeLine);
        }
        /// <summary>
        /// Builds one header line of format names, then one line per spreadsheet column, holding
        /// its letter and what each format reads from it.
        /// </summary>
        public static void WriteFormat(IEnumerable<FileFormatInfos> formats, Action<string> writeLine)
        {
            var rows = new List<string>();
            var columns = new List<List<string>>();

            int columnIndex = 0;

            foreach (var format in formats)
            {
                var type = format.GetType();
                var name = GetFormatName(type);

                // Slot columnIndex holds the name of the format with that position; columnIndex
                // counts formats, not spreadsheet columns.
                rows.TrySet(columnIndex, name);

                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Only public int and MMInfo properties describe columns; properties of any
                    // other type are not listed.
                    if (property.PropertyType == typeof(int))
                    {
                        int index = (int)property.GetValue(format);
                        Add(columns, columnIndex, format, index, null, property);
                    }
                    else if (property.PropertyType == typeof(FileFormatInfos.MMInfo))
                    {
                        var mm = (FileFormatInfos.MMInfo)property.GetValue(format);

                        if (mm != null)
                        {
                            // A shared field keeps short and long text in one column, so that
                            // column is labelled with both names.
                            if (!mm.IsSharedField)
                            {
                                Add(columns, columnIndex, format, mm.KurztextColumn, nameof(FileFormatInfos.MMInfo.Kurztext), property);
                                Add(columns, columnIndex, format, mm.LangtextColumn, nameof(FileFormatInfos.MMInfo.Langtext), property);
                            }
                            else
                            {
                                Add(columns, columnIndex, format, mm.KurztextColumn, $"{nameof(FileFormatInfos.MMInfo.Kurztext)} + {nameof(FileFormatInfos.MMInfo.Langtext)}", property);
                            }
                        }
                    }
                }

                columnIndex++;
            }

            for (int columnRowIndex = 0; columnRowIndex < columns.Count; columnRowIndex++)
            {
                // An entry can be null when no format uses that spreadsheet column; it still gets
                // a line showing its letter.
                if (columns[columnRowIndex] == null)
                {
                    columns[columnRowIndex] = new List<string>();
                }
                string column = ExcelColumnFromArrayIndex(columnRowIndex);
                // Putting the letter first moves every format cell one place right.
                columns[columnRowIndex].Insert(0, column);
            }

            // The leading null keeps the format names above their cells, which were moved right by
            // the column letter.
            rows.Insert(0, null);
            columns.Insert(0, rows);

            // With the csv argument, each line is written as semicolon-separated values instead of
            // a drawn table.
            if (CommandLineArgument.ContainsKey("csv"))
            {
                foreach (var line in columns)
                {
                    writeLine(CSVUtility.ToCSVLine(line, ';'));
                }
            }
            else
            {
                writeLine(CreateTableString(columns));
            }
        }

        public override bool Execute(bool isCommandLineStart, string[] args)
        {
            IEnumerable<FileFormatInfos> formats;

            // The format argument is a comma-separated list matched to format names ignoring case.
            // Output follows the order of FileFormatInfos.Infos, unknown names are skipped, and
            // each format is listed at most once.
            if (CommandLineArgument.TryGetValue<string>("format", out string formatNamesStr))
            {
                var result = new List<FileFormatInfos>();
                var formatsNamesToGet = formatNamesStr.Split(new char[] { ',' });
                foreach (var format in FileFormatInfos.Infos)
                {
                    string currentFormatName = format.Name;

                    for (int nameIndex = 0; nameIndex < formatsNamesToGet.Length; nameIndex++)
                    {
                        if (string.Equals(formatsNamesToGet[nameIndex], currentFormatName, StringComparison.OrdinalIgnoreCase))
                        {
                            result.Add(format);
                            break;
                        }
                    }
                }

                formats = result;
            }
            else
            {
                formats = FileFormatInfos.Infos;
            }

            WriteFormat(formats, Console.WriteLine);
            return true;
        }

        private static string CreateTableString(List<List<string>> table)
        {
            PrepareCellsAndMeasure(table, out var preparedCells, out var columnWidths, out var rowHeights);

            // Only a starting capacity: 32 characters per column and two text lines per row, e.g.
            // 3 columns and 10 rows give 1920.
            var tableString = new StringBuilder(columnWidths.Count * 32 * (rowHeights.Count * 2));
            WriteRowSeperator(tableString, columnWidths);

            for (int rowIndex = 0; rowIndex < rowHeights.Count; rowIndex++)
            {
                var row = preparedCells[rowIndex];

                // A row takes as many text lines as its tallest cell; shorter cells are padded
                // with blanks.
                for (int cellInRowIndex = 0; cellInRowIndex < rowHeights[rowIndex]; cellInRowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < columnWidths.Count; columnIndex++)
                    {
                        // Column widths are at least as long as every line in that column, so the
                        // fill never goes below zero; width 5 with "ab" gives "ab" plus 3 blanks.
                        int remainingFill = columnWidths[columnIndex];

                        if (columnIndex == 0)
                        {
                            tableString.Append("| ");
                        }

                        if (row.TryGet(columnIndex, out var column) && column != null && column.TryGet(cellInRowIndex, out var cell) && cell != null)
                        {
                            tableString.Append(cell);
                            remainingFill -= cell.Length;
                        }

                        tableString.Append(' ', remainingFill);

                        if (columnIndex < (columnWidths.Count - 1))
                        {
                            tableString.Append(" | ");
                        }
                        else
                        {
                            tableString.Append(" |");
                        }
                    }
                    tableString.AppendLine();
                }
                WriteRowSeperator(tableString, columnWidths);
            }

            return tableString.ToString();
        }

        private static string GetFormatName(Type type)
        {
            var result = new List<string>();
            // Walks from the given type up to FileFormatInfos, one line per level, and also stops
            // at null. Two levels give "A", a line break, then " -> B".
            while (type != default(Type) && type != typeof(FileFormatInfos).BaseType)
            {
                string name = FileFormatInfos.GetName(type);
                if (result.Count > 0)
                {
                    name = " -> " + name;
                }
                result.Add(name);
                type = type.BaseType;
            }

            return string.Join(Environment.NewLine, result);
        }

        private static void PrepareCellsAndMeasure(List<List<string>> table, out List<List<string[]>> preparedCells, out List<int> columnWidths, out List<int> rowHeights)
        {
            preparedCells = new List<List<string[]>>();
            columnWidths = new List<int>();
            rowHeights = new List<int>();

            for (int rowIndex = 0; rowIndex < table.Count; rowIndex++)
            {
                List<string> row = table[rowIndex];

                // Null rows get neither cells nor a height, so preparedCells and rowHeights stay
                // aligned with each other.
                if (row != null)
                {
                    var preparedRow = new List<string[]>();
                    preparedCells.Add(preparedRow);

                    int maxLineCount = 1;

                    for (int columnIndex = 0; columnIndex < row.Count; columnIndex++)
                    {
                        int width;
                        if (!columnWidths.TryGet(columnIndex, out width))
                        {
                            // A column starts with width 1, so even an empty column keeps a
                            // one-character slot.
                            width = 1;
                        }

                        row.TryGet(columnIndex, out var cell);

                        string[] cellLines = null;

                        if (cell != null)
                        {
                            // "\r\n" comes before "\n" and "\r", so a CRLF counts as one break and
                            // does not add an empty line.
                            cellLines = cell.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

                            if (cellLines.Length > maxLineCount)
                            {
                                maxLineCount = cellLines.Length;
                            }

                            for (int i = 0; i < cellLines.Length; i++)
                            {
                                if (cellLines[i].Length > width)
                                {
                                    width = cellLines[i].Length;
                                }
                            }
                        }

                        preparedRow.TrySet(columnIndex, cellLines);
                        columnWidths.TrySet(columnIndex, width);
                    }

                    rowHeights.Add(maxLineCount);
                }
            }
        }

        /// <summary>
        /// The borders match the data rows: widths 3 and 2 give "|-----|----|" above "| abc | de
        /// |".
        /// </summary>
        private static void WriteRowSeperator(StringBuilder sb, List<int> columnWidths)
        {
            sb.Append("|-");
            for (int index = 0; index < columnWidths.Count; index++)
            {
                sb.Append('-', columnWidths[index]);
                if (index < (columnWidths.Count - 1))
                {
                    sb.Append("-|-");
                }
            }
            sb.AppendLine("-|");
        }
    }
}
