// Stand-in for MahApps.Metro.Controls.NumericUpDown: a text box for a number (Value), kept between Minimum and Maximum.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// In MahApps, NumericUpDown is a templated control with up and down buttons that step Value by
    /// Interval; this stub is a bare TextBox with no buttons, so Value changes only by typing or
    /// binding.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, Value_Changed, CoerceValue));

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value))
            {
                Value = value;
            }
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            if (value is double v)
            {
                return v < control.Minimum ? control.Minimum : v > control.Maximum ? control.Maximum : v;
            }
            return value;
        }

        private static void Value_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            var text = ((double?)e.NewValue)?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (control.Text != text)
            {
                control.Text = text;
            }
        }
    }
}
