using System;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// Die Bewertungsbuchstaben von A (am besten) bis G. Jeder Buchstabe steht für ein gleich großes Stück
    /// des Anteils Rating / MaxRating (0..1); die Grenzen sind auf 4 Stellen abgerundet, wie MariaDB den Anteil rechnet.
    /// </summary>
    public static class Rating
    {
        public static readonly string[] Strings = { "A", "B", "C", "D", "E", "F", "G" };

        public static string WorstRating => Strings[Strings.Length - 1];

        /// <summary>Der Index des Buchstaben in <see cref="Strings"/>, null wenn es keiner ist.</summary>
        public static int? FindIndex(string letter)
        {
            var index = Array.FindIndex(Strings, s => string.Equals(s, letter?.Trim(), StringComparison.OrdinalIgnoreCase));
            return index < 0 ? (int?)null : index;
        }

        /// <summary>Die Grenzen des Anteils für einen Buchstaben: min &lt;= Anteil &lt; max; null = offen (A nach oben, G nach unten).</summary>
        public static void LetterToBounds(string letter, out double? minBound, out double? maxBound)
        {
            var index = FindIndex(letter);
            if (!index.HasValue)
            {
                minBound = null;
                maxBound = null;
                return;
            }
            minBound = index.Value == Strings.Length - 1 ? null : Bound(index.Value);
            maxBound = index.Value == 0 ? null : Bound(index.Value - 1);
        }

        /// <summary>Die untere Grenze des Anteils für einen Buchstaben (0 für den schlechtesten), null wenn es keiner ist.</summary>
        public static double? LetterToPercente(string letter)
        {
            var index = FindIndex(letter);
            if (!index.HasValue)
            {
                return null;
            }
            return index.Value == Strings.Length - 1 ? 0 : Bound(index.Value);
        }

        public static string RatingToString(int rating, int maxRating)
        {
            if (maxRating <= 0)
            {
                return WorstRating;
            }
            var percent = (double)rating / maxRating;
            for (int i = 0; i < Strings.Length - 1; i++)
            {
                if (percent >= Bound(i))
                {
                    return Strings[i];
                }
            }
            return WorstRating;
        }

        private static double Bound(int index)
        {
            return Math.Floor((double)(Strings.Length - 1 - index) / Strings.Length * 10000) / 10000;
        }
    }
}
