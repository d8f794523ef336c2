/*
 * Login window prefilled with a username and an optional failure message. It sets DialogResult
 * only when both fields are filled in; the caller reads Username and Password after ShowDialog
 * returns true.
 */
using System.Windows;

namespace de.BrileTia.PIM.Editor
{
    /// <summary>
    /// Fragt Benutzername und Passwort ab, wenn weder die Befehlszeile noch die Einstellungen sie liefern.
    /// </summary>
    public partial class LoginDialog : Window
    {
        public LoginDialog(string username, string message)
        {
            InitializeComponent();
            // A null username becomes an empty box.
            usernameBox.Text = username ?? string.Empty;
            // The message line stays hidden unless there is text to show.
            if (!string.IsNullOrEmpty(message))
            {
                messageText.Text = message;
                messageText.Visibility = Visibility.Visible;
            }
            Loaded += (s, e) =>
            {
                // With a prefilled username the focus goes straight to the password.
                if (string.IsNullOrEmpty(usernameBox.Text))
                {
                    usernameBox.Focus();
                }
                else
                {
                    passwordBox.Focus();
                }
            };
        }

        public string Password => passwordBox.Password;

        public string Username => usernameBox.Text;

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            // A blank username or an empty password leaves the dialog open, without any message.
            if (!string.IsNullOrWhiteSpace(Username) && !string.IsNullOrEmpty(Password))
            {
                DialogResult = true;
            }
        }
    }
}
