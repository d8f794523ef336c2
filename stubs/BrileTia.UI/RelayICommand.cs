// Stand-in for de.BrileTia.Core.UI.RelayICommand, RelayICommand<T> and CommandBase<T> (the maker's framework, not available):
// commands that run delegates; WPF asks CanExecute again whenever its CommandManager suggests it.
using System;
using System.Windows.Input;

namespace de.BrileTia.Core.UI
{
    public abstract class CommandBase<T> : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public abstract bool CanExecute(T parameter);

        public abstract void Execute(T parameter);

        public void RaiseCanExecuteChanged() => CommandManager.InvalidateRequerySuggested();

        /// <summary>The spelling UpdateCanExecute: WPF asks CanExecute again.</summary>
        public void UpdateCanExecute() => RaiseCanExecuteChanged();

        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));

        void ICommand.Execute(object parameter) => Execute(Cast(parameter));

        private static T Cast(object parameter) => parameter is T t ? t : default;
    }

    public class RelayICommand<T> : CommandBase<T>
    {
        private readonly Predicate<T> canExecute;
        private readonly Action<T> execute;

        public RelayICommand(Action<T> execute)
            : this(null, execute)
        {
        }

        public RelayICommand(Predicate<T> canExecute, Action<T> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public override bool CanExecute(T parameter) => canExecute == null || canExecute(parameter);

        public override void Execute(T parameter) => execute(parameter);
    }

    public class RelayICommand : RelayICommand<object>
    {
        public RelayICommand(Action<object> execute)
            : base(execute)
        {
        }

        public RelayICommand(Predicate<object> canExecute, Action<object> execute)
            : base(canExecute, execute)
        {
        }
    }
}
