/*
 * ICommand that forwards Execute to a required delegate and CanExecute to an optional predicate,
 * treating a missing predicate as always executable. CanExecuteChanged subscribers are handed to
 * CommandManager.RequerySuggested, so WPF asks CanExecute again whenever it re-queries commands.
 */
using System;
using System.Windows.Input;

namespace ClassLibrary
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object>    _execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.canExecute = canExecute;
            // A null action throws at construction.
            _execute        = execute ?? throw new ArgumentNullException("execute");
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }
    }
}
