// Stand-in for the ShowAsErrorMessageBox extension of de.BrileTia.UI (the maker's framework, not available): an exception as an error box.
using System;
using System.Windows;

namespace de.BrileTia.UI
{
    public static class ExceptionMessageBoxExtension
    {
        public static MessageBoxResult ShowAsErrorMessageBox(this Exception ex)
        {
            return ShowAsErrorMessageBox(ex, de.BrileTia.Metro.Dialogs.MetroMessageBoxButton.OK);
        }

        public static MessageBoxResult ShowAsErrorMessageBox(this Exception ex, de.BrileTia.Metro.Dialogs.MetroMessageBoxButton button)
        {
            return MessageBox.Show(ex.ToString(), AppEx.AppFindString("error"), (MessageBoxButton)button, MessageBoxImage.Error);
        }
    }
}
