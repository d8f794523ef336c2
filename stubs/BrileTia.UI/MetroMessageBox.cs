// Stand-in for de.BrileTia.Metro.Dialogs.MetroMessageBox (the maker's WPF framework, not available): a plain WPF message box.
using System.Windows;

namespace de.BrileTia.Metro.Dialogs
{
    public static class MetroMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
