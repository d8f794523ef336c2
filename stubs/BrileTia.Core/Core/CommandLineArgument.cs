// Stand-in for de.BrileTia.Core.CommandLineArgument (the maker's framework, not available):
// the key=value words of the process command line (a bare word is a key with an empty value).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace de.BrileTia.Core
{
    public class CommandLineArgumentCollection
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArgumentCollection(IEnumerable<string> words)
        {
            foreach (var word in words)
            {
                var index = word.IndexOf('=');
                var key = index < 0 ? word : word.Substring(0, index);
                if (key.Length > 0)
                {
                    values[key] = index < 0 ? string.Empty : word.Substring(index + 1);
                }
            }
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public bool TryGetValue(string key, out string value) => values.TryGetValue(key, out value);

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default;
            if (!values.TryGetValue(key, out var text))
            {
                return false;
            }
            try
            {
                value = (T)ConvertTo(text, typeof(T));
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
            {
                return false;
            }
        }

        public T ValueAs<T>(string key, T defaultValue = default) => TryGetValue(key, out T value) ? value : defaultValue;

        /// <summary>Sets each public writable property of obj whose name is a key.</summary>
        public T MapToObject<T>(T obj)
        {
            foreach (var p in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
            {
                if (values.TryGetValue(p.Name, out var text))
                {
                    p.SetValue(obj, ConvertTo(text, p.PropertyType));
                }
            }
            return obj;
        }

        private static object ConvertTo(string text, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                return text;
            }
            if (target == typeof(bool) && text.Length == 0)
            {
                return true;
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, text, true);
            }
            return System.Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>Splits a command line into words; double quotes group a word.</summary>
        internal static IEnumerable<string> Split(string raw)
        {
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in raw ?? string.Empty)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any)
                    {
                        yield return word.ToString();
                    }
                    word.Clear();
                    any = false;
                }
                else
                {
                    word.Append(c);
                    any = true;
                }
            }
            if (any)
            {
                yield return word.ToString();
            }
        }
    }

    public static class CommandLineArgument
    {
        private static readonly CommandLineArgumentCollection Current = new CommandLineArgumentCollection(Environment.GetCommandLineArgs().Skip(1));

        public static bool ContainsKey(string key) => Current.ContainsKey(key);
        public static bool TryGetValue(string key, out string value) => Current.TryGetValue(key, out value);
        public static bool TryGetValue(string key, out int value) => Current.TryGetValue<int>(key, out value);
        public static bool TryGetValue<T>(string key, out T value) => Current.TryGetValue(key, out value);
        public static T ValueAs<T>(string key, T defaultValue = default) => Current.ValueAs(key, defaultValue);
        public static T MapToObject<T>() where T : new() => Current.MapToObject(new T());
        public static T MapToObject<T>(T obj) => Current.MapToObject(obj);
        public static CommandLineArgumentCollection ParseRaw(string commandLine) => new CommandLineArgumentCollection(CommandLineArgumentCollection.Split(commandLine));
    }
}
