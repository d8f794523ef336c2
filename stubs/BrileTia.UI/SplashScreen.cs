// Stand-in for de.BrileTia.Metro.Dialogs.SplashScreen (the maker's framework, not available): a small borderless window
// with the program's name and what the start is doing.
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.Metro.Dialogs
{
    public class SplashScreen
    {
        private static SplashScreen _Instance;
        private readonly TextBlock infoText = new TextBlock { Margin = new Thickness(0, 12, 0, 0) };
        private readonly TextBlock mainText = new TextBlock { FontSize = 32 };
        private readonly TextBlock secondaryText = new TextBlock { FontSize = 18 };
        private Window window;

        public static SplashScreen Instance => _Instance ?? (_Instance = new SplashScreen());

        public string InfoText
        {
            get => infoText.Text;
            set => infoText.Text = value;
        }

        public bool IsOpen => window != null;

        public string MainText
        {
            get => mainText.Text;
            set => mainText.Text = value;
        }

        public string SecondaryText
        {
            get => secondaryText.Text;
            set => secondaryText.Text = value;
        }

        public void Close()
        {
            window?.Close();
            window = null;
        }

        public void Show()
        {
            if (window != null)
            {
                return;
            }
            var panel = new StackPanel { Margin = new Thickness(24) };
            panel.Children.Add(mainText);
            panel.Children.Add(secondaryText);
            panel.Children.Add(infoText);
            window = new Window
            {
                Content = panel,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 320,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
            };
            window.Show();
        }
    }
}
