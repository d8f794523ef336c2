// Stand-in for de.BrileTia.Metro.Dialogs.ProgressDialog (the maker's framework, not available): a small window with a
// message and a progress bar; Show runs the work on a worker thread while the window is shown and closes it afterwards.
// Its properties may be set from the worker thread.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using de.BrileTia.UI;

namespace de.BrileTia.Metro.Dialogs
{
    public class ProgressDialog : Window
    {
        private readonly ProgressBar bar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 1 };
        private readonly Button cancel = new Button { Content = "Abbrechen", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };
        private readonly TextBlock message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly TextBlock description = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8), FontWeight = FontWeights.Bold };
        private string descriptionText;
        private bool canCancel;
        private bool isIndeterminate = true;
        private double max = 1;
        private string messageText;
        private double value;
        private readonly System.Threading.ManualResetEventSlim opened = new System.Threading.ManualResetEventSlim();

        public ProgressDialog()
        {
            ContentRendered += (s, e) => opened.Set();
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow != this && Application.Current.MainWindow.IsLoaded)
            {
                Owner = Application.Current.MainWindow;
            }
            bar.IsIndeterminate = true;
            cancel.Click += (s, e) => IsCanceled = true;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(description);
            panel.Children.Add(message);
            panel.Children.Add(bar);
            panel.Children.Add(cancel);
            Content = panel;
        }

        public bool CanCancel
        {
            get => canCancel;
            set
            {
                canCancel = value;
                OnUI(() => cancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>The exception the work of Show threw (it is shown in a message box), else null.</summary>
        public Exception CaughtException { get; private set; }

        public bool IsCanceled { get; set; }

        public bool IsIndeterminate
        {
            get => isIndeterminate;
            set
            {
                isIndeterminate = value;
                OnUI(() => bar.IsIndeterminate = value);
            }
        }

        public double Max
        {
            get => max;
            set
            {
                max = value;
                OnUI(() => bar.Maximum = value);
            }
        }

        /// <summary>The text above the message (e.g. the current step).</summary>
        public string Description
        {
            get => descriptionText;
            set
            {
                descriptionText = value;
                OnUI(() => description.Text = value);
            }
        }

        public string Message
        {
            get => messageText;
            set
            {
                messageText = value;
                OnUI(() => message.Text = value);
            }
        }

        public new string Title
        {
            get => Dispatcher.CheckAccess() ? base.Title : Dispatcher.Invoke(() => base.Title);
            set => OnUI(() => base.Title = value);
        }

        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                OnUI(() => bar.Value = value);
            }
        }

        /// <summary>Show(work) without further arguments; also the choice for a parameterless <c>delegate { }</c>.</summary>
        public static ProgressDialog Show(Action<ProgressDialog> work) => Show(work, true, null);

        public static ProgressDialog Show(Action<ProgressDialog> work, bool showException = true, Window owner = null)
        {
            return Show((dlg, d) => work(dlg), showException, owner);
        }

        /// <summary>Runs work(dialog, dispatcher of the window) on a worker thread and shows the window (over owner) until it is done.</summary>
        public static ProgressDialog Show(Action<ProgressDialog, Dispatcher> work, bool showException = true, Window owner = null)
        {
            var dlg = new ProgressDialog();
            if (owner != null)
            {
                dlg.Owner = owner;
            }
            var dispatcher = dlg.Dispatcher;
            dlg.Loaded += (s, e) => Task.Run(() =>
            {
                try
                {
                    work(dlg, dispatcher);
                }
                catch (Exception ex)
                {
                    dlg.CaughtException = ex;
                }
                dispatcher.Invoke(dlg.Close);
            });
            dlg.ShowDialog();
            if (dlg.CaughtException != null && showException)
            {
                MetroMessageBox.Show(dlg.CaughtException.ToString(), AppEx.AppFindString("error"));
            }
            return dlg;
        }

        /// <summary>Waits (on a worker thread) until the window is shown.</summary>
        public void WaitForOpenWindow() => opened.Wait();

        public void Increment()
        {
            Value = value + 1;
        }

        private void OnUI(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }
    }
}
