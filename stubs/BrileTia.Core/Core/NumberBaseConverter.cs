// Stand-in for de.BrileTia.Core.NumberBaseConverter (the maker's framework, not available):
// writes and reads whole numbers in the base given by the length of its digit lookup.
using System;
using System.Text;

namespace de.BrileTia.Core
{
    public class NumberBaseConverter
    {
        public enum LookupType
        {
            Unknown,
        }

        private readonly bool caseInsensitive;
        private readonly string lookup;

        public NumberBaseConverter(bool caseInsensitive, LookupType lookupType, string lookup)
        {
            this.caseInsensitive = caseInsensitive;
            this.lookup = caseInsensitive ? lookup.ToUpperInvariant() : lookup;
        }

        public string ToString(long value)
        {
            if (value == 0)
            {
                return lookup[0].ToString();
            }
            var negative = value < 0;
            var rest = negative ? -(decimal)value : value;
            var sb = new StringBuilder();
            while (rest > 0)
            {
                sb.Insert(0, lookup[(int)(rest % lookup.Length)]);
                rest = Math.Floor(rest / lookup.Length);
            }
            return negative ? "-" + sb : sb.ToString();
        }

        public bool TryParse(string text, out long result)
        {
            result = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            var negative = text[0] == '-';
            decimal value = 0;
            for (int i = negative ? 1 : 0; i < text.Length; i++)
            {
                var digit = lookup.IndexOf(caseInsensitive ? char.ToUpperInvariant(text[i]) : text[i]);
                if (digit < 0)
                {
                    return false;
                }
                value = value * lookup.Length + digit;
                if (value > long.MaxValue)
                {
                    return false;
                }
            }
            result = negative ? -(long)value : (long)value;
            return true;
        }
    }
}
