// Stand-in for MahApps.Metro.IconPacks.PackIconFontAwesome and PackIconFontAwesomeKind: the icon font is not
// available, so the icon is drawn as a Unicode symbol scaled to the control's size.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    /// <summary>
    /// MahApps defines hundreds of kinds here; this stub has only these, and None or any kind that
    /// GetSymbol does not list draws an empty string.
    /// </summary>
    public enum PackIconFontAwesomeKind
    {
        None,
        CodeBranchSolid,
        ExchangeAltSolid,
        KeySolid,
        CopySolid,
        ObjectGroup,
    }

    public class PackIconFontAwesome : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconFontAwesomeKind), typeof(PackIconFontAwesome),
                new FrameworkPropertyMetadata(PackIconFontAwesomeKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconFontAwesomeKind Kind
        {
            get => (PackIconFontAwesomeKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public static string GetSymbol(PackIconFontAwesomeKind kind)
        {
            switch (kind)
            {
                case PackIconFontAwesomeKind.CodeBranchSolid: return "\u2442";
                case PackIconFontAwesomeKind.ExchangeAltSolid: return "\u21C4";
                case PackIconFontAwesomeKind.KeySolid: return "\u26BF";
                case PackIconFontAwesomeKind.CopySolid: return "\u2398";
                case PackIconFontAwesomeKind.ObjectGroup: return "\u2750";
                default: return string.Empty;
            }
        }

        protected override Size MeasureOverride(Size constraint) => new Size(double.IsNaN(Width) ? 16 : Width, double.IsNaN(Height) ? 16 : Height);

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = System.Math.Max(1, System.Math.Min(ActualWidth, ActualHeight));
            var text = new FormattedText(GetSymbol(Kind), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI Symbol"), size, Foreground ?? Brushes.Black, 1.0);
            drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }
}
