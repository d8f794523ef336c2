// Stand-in for MahApps.Metro.Controls.Flyout: a panel on one side of the window, shown while IsOpen,
// with a close button; raises ClosingFinished when it closes.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsOpenChanged));

        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Position), typeof(Flyout),
                new PropertyMetadata(Position.Left, PositionChanged));

        public static readonly RoutedEvent ClosingFinishedEvent =
            EventManager.RegisterRoutedEvent(nameof(ClosingFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            HorizontalAlignment = HorizontalAlignment.Left;
            Visibility = Visibility.Collapsed;
        }

        public event RoutedEventHandler ClosingFinished
        {
            add => AddHandler(ClosingFinishedEvent, value);
            remove => RemoveHandler(ClosingFinishedEvent, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is Button close)
            {
                close.Click += (s, e) => IsOpen = false;
            }
        }

        private static void IsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            // With animations on, MahApps slides the flyout out and raises ClosingFinished only
            // when the closing animation ends; this stub just toggles Visibility and raises
            // ClosingFinished in the same call.
            flyout.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
            if (!(bool)e.NewValue)
            {
                flyout.RaiseEvent(new RoutedEventArgs(ClosingFinishedEvent, flyout));
            }
        }

        private static void PositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            switch ((Position)e.NewValue)
            {
                case Position.Right:
                    flyout.HorizontalAlignment = HorizontalAlignment.Right;
                    flyout.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case Position.Top:
                    flyout.HorizontalAlignment = HorizontalAlignment.Stretch;
                    flyout.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case Position.Bottom:
                    flyout.HorizontalAlignment = HorizontalAlignment.Stretch;
                    flyout.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    flyout.HorizontalAlignment = HorizontalAlignment.Left;
                    flyout.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
            }
        }
    }
}
