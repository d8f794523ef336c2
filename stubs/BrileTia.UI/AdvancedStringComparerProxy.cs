// Stand-in for de.BrileTia.UI.AdvancedStringComparerProxy (the maker's framework, not available): a sort key for a text
// that orders numbers in it by value ("Gr. 9" before "Gr. 10") and ignores case; null texts first.
using System;
using System.Text.RegularExpressions;

namespace de.BrileTia.Controls.Shared
{
    public class AdvancedStringComparerProxy : IComparable
    {
        private static readonly Regex Parts = new Regex(@"\d+|\D+");
        private readonly Func<string> getValue;

        public AdvancedStringComparerProxy(Func<string> getValue)
        {
            this.getValue = getValue;
        }

        public string Value => getValue();

        public int CompareTo(object obj)
        {
            var other = (obj as AdvancedStringComparerProxy)?.Value ?? obj as string;
            return Compare(Value, other);
        }

        public override string ToString() => Value;

        public static int Compare(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == null ? (b == null ? 0 : -1) : 1;
            }
            var pa = Parts.Matches(a);
            var pb = Parts.Matches(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
            {
                string x = pa[i].Value, y = pb[i].Value;
                int c = char.IsDigit(x[0]) && char.IsDigit(y[0]) && decimal.TryParse(x, out var dx) && decimal.TryParse(y, out var dy)
                    ? dx.CompareTo(dy)
                    : string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
                if (c != 0)
                {
                    return c;
                }
            }
            return pa.Count.CompareTo(pb.Count);
        }
    }
}
