/*
 * Maps command instances to a can-execute test and an action, and answers command queries from
 * those maps, reporting through handled whether this sink knows the command. It also gives derived
 * view models SetProperty and OnPropertyChanged helpers built on ReactiveUI's change notification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ReactiveUI;

namespace SourceTree.ViewModel.Utils
{
    /// <summary>
    /// Bindable base that answers routed commands: each registered command has its can-execute test and
    /// its action; commands not registered here are left unhandled.
    /// </summary>
    public class CommandSink : ReactiveObject, ICommandSink
    {
        private readonly Dictionary<ICommand, Predicate<object>> _canExecute = new Dictionary<ICommand, Predicate<object>>();
        private readonly Dictionary<ICommand, Action<object>> _execute = new Dictionary<ICommand, Action<object>>();

        public void RegisterCommand(ICommand command, Predicate<object> canExecute, Action<object> execute)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));
            // Registering a command again replaces its previous entries; a null test means always
            // executable, and a null action does nothing.
            _canExecute[command] = canExecute ?? (p => true);
            _execute[command] = execute ?? (p => { });
        }

        public void UnregisterCommand(ICommand command)
        {
            // Removing a command that was never registered changes nothing.
            _canExecute.Remove(command);
            _execute.Remove(command);
        }

        public virtual bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            handled = command != null && _canExecute.ContainsKey(command);
            // An unknown or null command is reported as unhandled and not executable, without
            // calling any test.
            return handled && _canExecute[command](parameter);
        }

        public virtual void ExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            handled = command != null && _execute.ContainsKey(command);
            // The action runs only for a registered command; handled tells the caller whether
            // anything ran.
            if (handled)
                _execute[command](parameter);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The early equality check lets SetProperty report whether the value changed;
            // RaiseAndSetIfChanged then stores the value and raises the notification under the
            // caller's property name.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            this.RaiseAndSetIfChanged(ref field, value, propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.RaisePropertyChanged(propertyName);
        }
    }
}
