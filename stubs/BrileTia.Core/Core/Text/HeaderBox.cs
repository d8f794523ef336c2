// Stand-in for de.BrileTia.Core.Text.HeaderBox (the maker's framework, not available): writes a text framed by a border.
using System;
using System.IO;
using System.Linq;

namespace de.BrileTia.Core.Text
{
    public static class HeaderBox
    {
        /// <summary>Writes the lines of text in a box as wide as the longest line, one space inside the border.</summary>
        public static void WriteHeaderBox(TextWriter writer, string text, BorderCharacters border)
        {
            var lines = (text ?? string.Empty).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            var width = lines.Max(l => l.Length) + 2;

            writer.WriteLine(border.TopLeft + new string(border.Line, width) + border.TopRight);
            foreach (var line in lines)
            {
                writer.WriteLine(border.Line + " " + line.PadRight(width - 1) + border.Line);
            }
            writer.WriteLine(border.BottomLeft + new string(border.Line, width) + border.BottomRight);
        }
    }
}
