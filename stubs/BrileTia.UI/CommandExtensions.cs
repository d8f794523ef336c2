// Stand-in for the ICommand extension ExecuteIfEnabled of de.BrileTia.Core.UI (the maker's framework, not available):
// runs a command with a parameter when it can execute with it.
using System.Windows.Input;

namespace de.BrileTia.Core.UI
{
    public static class CommandExtensions
    {
        public static bool ExecuteIfEnabled(this ICommand command, object parameter = null)
        {
            if (command == null || !command.CanExecute(parameter))
            {
                return false;
            }
            command.Execute(parameter);
            return true;
        }
    }
}
