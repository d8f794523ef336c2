// Stand-in for MahApps.Metro.Controls.MetroWindow: a plain window that shows its window commands above
// its content and lays its flyouts over the content.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));

        public static readonly DependencyProperty RightWindowCommandsProperty =
            DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

        public FlyoutsControl Flyouts
        {
            get => (FlyoutsControl)GetValue(FlyoutsProperty);
            set => SetValue(FlyoutsProperty, value);
        }

        public WindowCommands RightWindowCommands
        {
            get => (WindowCommands)GetValue(RightWindowCommandsProperty);
            set => SetValue(RightWindowCommandsProperty, value);
        }

        /// <summary>Once the XAML is read: window commands on a bar at the top, the content below, the flyouts over it.</summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (RightWindowCommands == null && Flyouts == null)
            {
                return;
            }

            var content = Content;
            Content = null;

            var bar = new DockPanel { LastChildFill = false };
            if (RightWindowCommands != null)
            {
                DockPanel.SetDock(RightWindowCommands, Dock.Right);
                bar.Children.Add(RightWindowCommands);
            }

            var dock = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            dock.Children.Add(bar);
            dock.Children.Add(content as UIElement ?? new ContentPresenter { Content = content });

            var grid = new Grid();
            grid.Children.Add(dock);
            if (Flyouts != null)
            {
                grid.Children.Add(Flyouts);
            }
            Content = grid;
        }
    }
}
