// Stand-in for de.BrileTia.Metro.Dialogs.MetroMessageBox (the maker's WPF framework, not available): a plain WPF message box.
using System.Windows;

namespace de.BrileTia.Metro.Dialogs
{
    public static class MetroMessageBox
    {
        /// <summary>An exception as an error box.</summary>
        public static MessageBoxResult ShowError(System.Exception ex)
        {
            return MessageBox.Show(ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>The Metro box's place and window flags have no meaning for the plain box.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, WindowStartupLocation startupLocation, bool topmost, bool showInTaskbar)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>The Metro box with owner, place, window flags and own button texts: the plain box names the own texts in the message.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MetroMessageBoxButton button, Window owner, WindowStartupLocation startupLocation, bool topmost,
            bool showInTaskbar = false, string okText = null, string cancelText = null, string yesText = null, string noText = null)
        {
            var texts = new System.Collections.Generic.List<string>();
            if (yesText != null) texts.Add(MessageBoxResult.Yes + " = " + yesText);
            if (noText != null) texts.Add(MessageBoxResult.No + " = " + noText);
            if (okText != null) texts.Add(MessageBoxResult.OK + " = " + okText);
            if (cancelText != null) texts.Add(MessageBoxResult.Cancel + " = " + cancelText);
            var text = texts.Count == 0 ? messageBoxText : messageBoxText + "\n\n" + string.Join("\n", texts);
            return owner == null ? MessageBox.Show(text, caption, (MessageBoxButton)button) : MessageBox.Show(owner, text, caption, (MessageBoxButton)button);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MetroMessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            return MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, icon);
        }

        /// <summary>The Metro box as a flyout with own yes/no texts (enterIsDefaultYes: Enter answers Yes): the plain box names the own texts in the message.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MetroMessageBoxButton button, MessageBoxImage icon, WindowStartupLocation startupLocation, bool flyoutMode,
            bool enterIsDefaultYes, string buttonNameYes = null, string buttonNameNo = null)
        {
            var texts = new System.Collections.Generic.List<string>();
            if (buttonNameYes != null) texts.Add(MessageBoxResult.Yes + " = " + buttonNameYes);
            if (buttonNameNo != null) texts.Add(MessageBoxResult.No + " = " + buttonNameNo);
            var text = texts.Count == 0 ? messageBoxText : messageBoxText + "\n\n" + string.Join("\n", texts);
            return MessageBox.Show(text, caption, (MessageBoxButton)button, icon, enterIsDefaultYes ? MessageBoxResult.Yes : MessageBoxResult.No);
        }
    }
}
