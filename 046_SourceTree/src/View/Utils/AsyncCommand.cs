/*
 * ICommand that runs an async delegate and reports itself unavailable while a run is in progress,
 * so controls bound to it disable until the task finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SourceTree.View.Utils
{
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;
        private bool isExecuting;

        /// <summary>
        /// Without a predicate the command is available whenever it is not running.
        /// </summary>
        public AsyncCommand(Func<Task> execute) : this(execute, () => true) { }

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return !isExecuting && canExecute();
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Async void to fit ICommand; isExecuting is reset in the finally block even when the task
        /// throws, and the exception still propagates.
        /// </summary>
        public async void Execute(object parameter)
        {
            isExecuting = true;
            OnCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                isExecuting = false;
                OnCanExecuteChanged();
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }
}
