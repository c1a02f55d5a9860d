/*
 * After the window loads, it awaits InitAsync on its DataContext if that implements IInitAsync.
 * Any other DataContext is left alone.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.Controls;
using SourceTree.ViewModel.Utils;

namespace SourceTree.View.Dialogs
{
	public partial class RepoDetailsWindow : STWindow
	{
		public RepoDetailsWindow()
		{
			InitializeComponent();

			Loaded += RepoDetailsWindow_Loaded;
		}

		private async void RepoDetailsWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (DataContext is IInitAsync viewModel)
			{
				await viewModel.InitAsync();
			}
		}
	}
}
