/*
 * Shows a rating as a single letter on a coloured background. The MaxRating and Rating dependency
 * properties both trigger the same callback. That callback turns the pair into a letter, looks the
 * letter up in a static letter-to-brush table, and writes the brush and letter into the border and
 * textblock from the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using de.BrileTia.Core;

namespace de.BrileTia.PIM.Editor.Controls
{
    /// <summary>
    /// Interaktionslogik für RatingDisplay.xaml
    /// </summary>
    public partial class RatingDisplay : UserControl
    {
        /// <summary>
        /// Both properties default to null and share Rating_Changed, so setting either one
        /// recomputes the display.
        /// </summary>
        public static readonly DependencyProperty MaxRatingProperty = DependencyProperty.Register("MaxRating", typeof(int?), typeof(RatingDisplay), new PropertyMetadata(null, Rating_Changed));

        /// <summary>
        /// Matching is by Name, not by position, so the order here does not affect lookup. Every
        /// letter RatingToString or WorstRating can return must appear here, or the callback
        /// throws.
        /// </summary>
        public static readonly RatingAssignmet[] RatingBrushes = new[]
        {
            new RatingAssignmet("G", 219, 55, 45),
            new RatingAssignmet("F", 237, 101, 39),
            new RatingAssignmet("E", 235, 157, 33),
            new RatingAssignmet("D", 150, 236, 12),
            new RatingAssignmet("C", 157, 186, 58),
            new RatingAssignmet("B", 74, 168, 71),
            new RatingAssignmet("A", 27, 142, 67)
        };
        public static readonly DependencyProperty RatingProperty = DependencyProperty.Register("Rating", typeof(int?), typeof(RatingDisplay), new PropertyMetadata(null, Rating_Changed));

        public RatingDisplay()
        {
            this.InitializeComponent();
        }

        public int? MaxRating
        {
            get { return (int?)GetValue(MaxRatingProperty); }
            set { SetValue(MaxRatingProperty, value); }
        }

        public int? Rating
        {
            get { return (int?)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        private static void Rating_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = ((RatingDisplay)d);

            // Until both values are set, the control shows WorstRating instead of staying blank.
            var letter = _this.Rating.HasValue && _this.MaxRating.HasValue
                ? PIM.Objects.Rating.RatingToString(_this.Rating.Value, _this.MaxRating.Value)
                : PIM.Objects.Rating.WorstRating;

            // The code treats a null result as no entry with that letter.
            var brush = RatingBrushes.FindItem(i => i.Name == letter);
            if (brush != null)
            {
                _this.border.Background = brush.Brush;
                _this.textblock.Text = brush.Name;
            }
            else
            {
                // The callback runs inside SetValue, so this exception reaches whoever set Rating
                // or MaxRating.
                throw new InvalidOperationException($"Rating letter unknown! '{letter}'");
            }
        }

        public class RatingAssignmet
        {
            /// <summary>
            /// The constructors chain from RGB bytes to a Color and then to a SolidColorBrush.
            /// </summary>
            public RatingAssignmet(string name, byte r, byte g, byte b)
                : this(name, Color.FromRgb(r, g, b))
            {
            }

            public RatingAssignmet(string name, Color color)
                : this(name, new SolidColorBrush(color))
            {
            }

            public RatingAssignmet(string name, Brush brush)
            {
                Name = name;
                Brush = brush;
            }

            public Brush Brush { get; }

            public string Name { get; }
        }
    }
}
