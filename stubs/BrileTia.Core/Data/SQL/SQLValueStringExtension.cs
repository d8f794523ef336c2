// Stand-in for de.BrileTia.Data.SQL's value literals (the maker's framework, not available): a value as MariaDB SQL literal text.
using System;
using System.Globalization;
using System.Text;

namespace de.BrileTia.Data.SQL
{
    /// <summary>How a string literal is quoted.</summary>
    public enum StringEscapeOptions
    {
        SingleQuotes,
        DoubleQuotes
    }

    public static class SQLValueStringExtension
    {
        /// <summary>
        /// The value as SQL literal: NULL, numbers (invariant), 1/0, 'yyyy-MM-dd HH:mm:ss.ffffff', X'..' for bytes,
        /// strings in the chosen quotes with backslash, quote and control characters escaped.
        /// </summary>
        public static string ToSQLValueString(this object value, StringEscapeOptions options = StringEscapeOptions.SingleQuotes)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case bool b:
                    return b ? "1" : "0";
                case byte[] bytes:
                    return bytes.Length == 0 ? "''" : "X'" + BitConverter.ToString(bytes).Replace("-", string.Empty) + "'";
                case DateTime d:
                    return Quote(d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", CultureInfo.InvariantCulture), options);
                case TimeSpan t:
                    return Quote(t.ToString("c", CultureInfo.InvariantCulture), options);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case double dbl:
                    return dbl.ToString("R", CultureInfo.InvariantCulture);
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case IConvertible c when IsNumber(value):
                    return c.ToString(CultureInfo.InvariantCulture);
                default:
                    return Quote(Convert.ToString(value, CultureInfo.InvariantCulture), options);
            }
        }

        private static bool IsNumber(object value)
        {
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is decimal;
        }

        private static string Quote(string text, StringEscapeOptions options)
        {
            char quote = options == StringEscapeOptions.DoubleQuotes ? '"' : '\'';
            var sb = new StringBuilder(text.Length + 2).Append(quote);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\0': sb.Append("\\0"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\x1a': sb.Append("\\Z"); break;
                    case '\'': sb.Append(quote == '\'' ? "\\'" : "'"); break;
                    case '"': sb.Append(quote == '"' ? "\\\"" : "\""); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.Append(quote).ToString();
        }
    }
}
