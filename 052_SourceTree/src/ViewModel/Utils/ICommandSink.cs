/*
 * Lets an object check or run a WPF command, reporting through handled whether it dealt with it.
 */
using System.Windows.Input;

namespace SourceTree.ViewModel.Utils {
	public interface ICommandSink {
		bool CanExecuteCommand(ICommand command, object parameter, out bool handled);
		void ExecuteCommand(ICommand command, object parameter, out bool handled);
	}
}
