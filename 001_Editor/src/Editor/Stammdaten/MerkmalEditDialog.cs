/*
 * Builds a small modal window in code with two prefilled text boxes, one for the short text and
 * one for the name, plus a result button strip, and reports whether it was confirmed. On cancel
 * the out values repeat the inputs, so callers can use them either way.
 */
using System.Windows;
using System.Windows.Controls;
using de.BrileTia.UI;
using de.BrileTia.UI.Dialogs;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    /// <summary>
    /// Kurztext und Name eines Merkmals (oder eines Lieferanten) eingeben: die vorigen Werte sind vorbelegt.
    /// </summary>
    static class MerkmalEditDialog
    {
        public static bool ShowDialog(string shortText, string name, out string newShortText, out string newName, Window owner)
        {
            var shortTextBox = new TextBox { Text = shortText, Margin = new Thickness(0, 0, 0, 8) };
            var nameBox = new TextBox { Text = name, Margin = new Thickness(0, 0, 0, 8) };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = AppEx.AppFindString("shortText") });
            panel.Children.Add(shortTextBox);
            panel.Children.Add(new TextBlock { Text = AppEx.AppFindString("name") });
            panel.Children.Add(nameBox);
            panel.Children.Add(new DialogResultButtonStrip());

            var window = new Window
            {
                Title = AppEx.AppFindString("productFeature"),
                Content = panel,
                Width = 400,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner
            };

            // ShowDialog returns a nullable bool, so a window closed with false or null counts as
            // not confirmed.
            var ok = window.ShowDialog() == true;
            // An unconfirmed dialog hands back the original values: shortText "A" overtyped as "B"
            // and then cancelled still yields "A".
            newShortText = ok ? shortTextBox.Text : shortText;
            newName = ok ? nameBox.Text : name;
            return ok;
        }
    }
}
