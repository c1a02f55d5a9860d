/*
 * Wraps a delegate as an ICommand: Execute calls it, and CanExecute calls the optional predicate
 * or answers true when there is none, while change notices come from
 * CommandManager.RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace SourceTree.View.Utils
{
    /// <summary>
    /// An ICommand over an action and an optional can-execute test; WPF re-queries it when the
    /// CommandManager suggests.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are passed straight to CommandManager, which holds them by weak reference,
            // so a subscriber must keep its own handler alive.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
