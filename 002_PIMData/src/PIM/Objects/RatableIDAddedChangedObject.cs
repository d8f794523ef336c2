/*
 * Keeps a completeness score as Rating out of MaxRating. RefreshRatings resets both counters to
 * zero, lets an overriding GenerateRating call Rate once per rated field, and stores the totals,
 * which Rating.RatingToString can turn into a letter.
 */
using de.BrileTia.Core.Mapper;

namespace de.BrileTia.PIM.Objects
{
    public abstract class RatableIDAddedChangedObject : IDAddedChangedObject
    {
        private int? _Rating;
        private int? _MaxRating;

        [Mappable]
        public int? Rating
        {
            get { return _Rating; }
            set
            {
                _Rating = value;
                RaisePropertyChanged(nameof(Rating));
            }
        }

        [Mappable]
        public int? MaxRating
        {
            get { return _MaxRating; }
            set
            {
                _MaxRating = value;
                RaisePropertyChanged(nameof(MaxRating));
            }
        }

        /// <summary>Rechnet Rating/MaxRating aus den gefüllten Feldern neu aus.</summary>
        public void RefreshRatings()
        {
            // Because both counters start at zero, the base GenerateRating, which rates nothing,
            // yields 0 of 0, and RatingToString shows that as the worst letter.
            int rating = 0;
            int maxRating = 0;
            GenerateRating(ref rating, ref maxRating);
            Rating = rating;
            MaxRating = maxRating;
        }

        /// <summary>Zählt je bewertetem Feld maxRating hoch und rating, wenn das Feld gefüllt ist.</summary>
        protected virtual void GenerateRating(ref int rating, ref int maxRating)
        {
        }

        protected static void Rate(bool filled, ref int rating, ref int maxRating)
        {
            // MaxRating rises for every rated field and Rating only for filled ones, so counting
            // through Rate keeps Rating at most MaxRating. For example, three rated fields with
            // two filled give 2 of 3.
            maxRating++;
            if (filled)
            {
                rating++;
            }
        }
    }
}
