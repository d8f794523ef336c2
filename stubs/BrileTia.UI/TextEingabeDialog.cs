// Stand-in for de.BrileTia.Metro.Dialogs.TextEingabeDialog (the maker's framework, not available): asks the user for one text.
using System.Windows;
using System.Windows.Controls;
using de.BrileTia.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public static class TextEingabeDialog
    {
        /// <summary>The text entered; null when cancelled (or empty, unless allowEmtpyString).</summary>
        public static string Show(string message, bool multiline = false, string lastValue = null, bool allowEmtpyString = false)
        {
            var box = new TextBox { Text = lastValue ?? string.Empty, AcceptsReturn = multiline, MinWidth = 300, Margin = new Thickness(0, 6, 0, 6) };
            var ok = new Button { Content = AppEx.AppFindString("ok"), IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 4, 0) };
            var cancel = new Button { Content = AppEx.AppFindString("cancel"), IsCancel = true, MinWidth = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = message });
            panel.Children.Add(box);
            panel.Children.Add(buttons);
            var window = new Window
            {
                Title = message,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsLoaded)
            {
                window.Owner = Application.Current.MainWindow;
            }
            ok.Click += (s, e) => window.DialogResult = true;
            window.Loaded += (s, e) => box.Focus();
            if (window.ShowDialog() != true)
            {
                return null;
            }
            return !allowEmtpyString && string.IsNullOrWhiteSpace(box.Text) ? null : box.Text;
        }
    }
}
