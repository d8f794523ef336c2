// Stand-in for de.BrileTia.Core.IO.CSVUtility (the maker's framework, not available): reads and writes CSV lines (RFC 4180 quoting).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace de.BrileTia.Core.IO
{
    public static partial class CSVUtility
    {
        /// <summary>
        /// Reads the next CSV record (a quoted field may hold separators, doubled quotes and line breaks).
        /// Null at the end of the reader.
        /// </summary>
        public static List<string> ReadNextCSVLine(this TextReader reader, char separator)
        {
            if (reader.Peek() < 0)
            {
                return null;
            }

            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                char ch = (char)c;
                if (quoted)
                {
                    if (ch != '"')
                    {
                        field.Append(ch);
                    }
                    else if (reader.Peek() == '"')
                    {
                        reader.Read();
                        field.Append('"');
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                }
                else if (ch == separator)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && reader.Peek() == '\n')
                    {
                        reader.Read();
                    }
                    break;
                }
                else
                {
                    field.Append(ch);
                }
            }
            fields.Add(field.ToString());
            return fields;
        }

        /// <summary>One CSV line of the values (without line break); values holding the separator, quotes or line breaks are quoted.</summary>
        public static string ToCSVLine(this IEnumerable<string> values, char separator)
        {
            var sb = new StringBuilder();
            bool first = true;
            foreach (var value in values)
            {
                if (!first)
                {
                    sb.Append(separator);
                }
                first = false;

                var text = value ?? string.Empty;
                if (text.IndexOf(separator) >= 0 || text.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
                {
                    sb.Append('"').Append(text.Replace("\"", "\"\"")).Append('"');
                }
                else
                {
                    sb.Append(text);
                }
            }
            return sb.ToString();
        }
    }
}
