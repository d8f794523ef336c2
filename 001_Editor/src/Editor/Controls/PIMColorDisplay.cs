/*
 * Border that paints its background from a colour string. Each change to the Color dependency
 * property runs the callback, which converts the string into a brush; a blank or unparsable string
 * leaves no background, while the gray frame and minimum size keep the control visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace de.BrileTia.PIM.Controls
{
    /// <summary>
    /// Zeigt eine Farbe als Fläche (Farbname oder #RRGGBB); unbekannte Farben bleiben leer.
    /// </summary>
    public class ColorDisplay : Border
    {
        /// <summary>
        /// The change callback replaces Background on every new value, so the brush always matches
        /// the current string.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(string), typeof(ColorDisplay),
            new PropertyMetadata(null, (d, e) => ((ColorDisplay)d).Background = ToBrush(e.NewValue as string)));

        public ColorDisplay()
        {
            // The minimum size and frame keep the control visible even without a background.
            MinWidth = 16;
            MinHeight = 16;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
        }

        public string Color
        {
            get => (string)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        private static Brush ToBrush(string color)
        {
            // Null, empty or whitespace-only strings clear the background.
            if (string.IsNullOrWhiteSpace(color)) return null;
            try
            {
                // BrushConverter accepts colour names and hex forms such as "#FF0000"; trimming
                // lets " Red " work as well.
                return new BrushConverter().ConvertFromInvariantString(color.Trim()) as Brush;
            }
            catch (FormatException)
            {
                // Only a FormatException is turned into no colour; any other exception passes on
                // to the caller.
                return null;
            }
        }
    }
}
