/*
 * Runs a bulk action behind a progress dialog and reports how many database commands were created
 * while it ran. The execute command attaches a counter to the shared MySqlHandler command-creation
 * event and runs the action inside the dialog. It then detaches the counter, shows the count if
 * the dialog caught no exception, and shows any message the action set through its ref parameter.
 */
using de.BrileTia.Core;
using de.BrileTia.Core.UI;
using de.BrileTia.Metro.Dialogs;
using de.BrileTia.UI;
using System;
using System.Windows;
using System.Windows.Input;

namespace de.BrileTia.PIM.Editor.Stammdaten
{
    class BulkWindowViewModel : NotifyBase
    {
        public BulkWindowViewModel(BulkActionBase action)
        {
            Action = action;
        }

        public BulkActionBase Action { get; }

        private RelayICommand _ExecuteCommand;
        public ICommand ExecuteCommand => _ExecuteCommand ?? (_ExecuteCommand = new RelayICommand(
            p =>
            {
                int commandsExecuted = 0;
                string message = null;

                // Increments atomically so the count stays correct if command creation is raised
                // from more than one thread.
                void CountCommand(object s, EventArgs e) => System.Threading.Interlocked.Increment(ref commandsExecuted);

                Data.MySqlHandler.Current.CommandCreation += CountCommand;

                var dialog = ProgressDialog.Show(pd =>
                {
                    pd.IsIndeterminate = true;
                    pd.Title = Action.Title;

                    Action.Action(pd.Dispatcher, ref message, pd);
                });

                // Detached once Show returns, so commands created later elsewhere are not counted
                // by this closure.
                Data.MySqlHandler.Current.CommandCreation -= CountCommand;

                // Makes WPF re-evaluate CanExecute on all commands, since the action may have
                // changed data they depend on.
                CommandManager.InvalidateRequerySuggested();

                if(dialog.CaughtException == null) MetroMessageBox.Show(
                    AppEx.AppFindString("xCommandsWhereExecuted", commandsExecuted),
                    AppEx.AppFindString("done"),
                    MetroMessageBoxButton.OK,
                    icon: MessageBoxImage.Information);

                // This is independent of the success box, so both boxes can appear one after the
                // other.
                if(message != null) MetroMessageBox.Show(
                    message,
                    AppEx.AppFindString("error"),
                    MetroMessageBoxButton.OK,
                    icon: MessageBoxImage.Information);
            }));
    }
}
