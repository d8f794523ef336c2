// Stand-in for de.BrileTia.UI.Dialogs.DialogResultButtonStrip (the maker's framework, not available): the OK and Cancel
// buttons of a dialog window; OK (enabled by OkIsEnabled) closes it with DialogResult true, Cancel with false.
using System.Windows;
using System.Windows.Controls;

namespace de.BrileTia.UI.Dialogs
{
    public class DialogResultButtonStrip : StackPanel
    {
        private readonly Button ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(4) };
        private readonly Button cancel = new Button { Content = "Abbrechen", IsCancel = true, MinWidth = 80, Margin = new Thickness(4) };

        public DialogResultButtonStrip()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            ok.Click += (s, e) => SetDialogResult(true);
            cancel.Click += (s, e) => SetDialogResult(false);
            Children.Add(ok);
            Children.Add(cancel);
        }

        public bool OkIsEnabled
        {
            get => ok.IsEnabled;
            set => ok.IsEnabled = value;
        }

        private void SetDialogResult(bool result)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.DialogResult = result;
            }
        }
    }
}
