// Stand-in for de.BrileTia.Metro.ProgressRelayCommand<T> (the maker's framework, not available): a command whose work runs
// in a ProgressDialog (worker thread; the dialog and the window's dispatcher are handed to it).
using System;
using System.Windows.Threading;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;

namespace de.BrileTia.Metro
{
    public class ProgressRelayCommand<T> : CommandBase<T>
    {
        private readonly Predicate<T> canExecute;
        private readonly Action<T, ProgressDialog, Dispatcher> execute;
        private readonly bool isIndeterminate;

        public ProgressRelayCommand(Predicate<T> canExecute, Action<T, ProgressDialog, Dispatcher> execute)
            : this(true, canExecute, execute)
        {
        }

        public ProgressRelayCommand(bool isIndeterminate, Predicate<T> canExecute, Action<T, ProgressDialog, Dispatcher> execute)
        {
            this.isIndeterminate = isIndeterminate;
            this.canExecute = canExecute;
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public override bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        public override void Execute(T parameter)
        {
            ProgressDialog.Show((dlg, d) =>
            {
                dlg.IsIndeterminate = isIndeterminate;
                execute(parameter, dlg, d);
            });
        }
    }
}
