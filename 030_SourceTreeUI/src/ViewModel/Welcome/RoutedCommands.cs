/*
 * Declares the welcome wizard's WPF routed commands as static readonly singletons, so command
 * bindings and the controls that invoke them match on the same instance. Each is constructed
 * without a name or input gestures.
 */
using System.Windows.Input;

namespace SourceTree.UI.ViewModel.Welcome
{
	public static class RoutedCommands
	{
		public static readonly RoutedCommand NextCommand = new RoutedCommand();
		public static readonly RoutedCommand PreviousCommand = new RoutedCommand();
		public static readonly RoutedCommand SkipCommand = new RoutedCommand();
		public static readonly RoutedCommand CancelCommand = new RoutedCommand();

		public static readonly RoutedCommand LogCommand = new RoutedCommand();
		public static readonly RoutedCommand CloseCommand = new RoutedCommand();

		public static readonly RoutedCommand DestinationCommand = new RoutedCommand();

		public static readonly RoutedCommand RegisterNordaBexCommand = new RoutedCommand();
	}
}
