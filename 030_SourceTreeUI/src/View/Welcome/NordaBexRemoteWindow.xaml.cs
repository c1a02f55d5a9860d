/*
 * Shows the view model's SourceUri in the window's browser. After each page load the browser is
 * handed to ExtractIdentity, and a DialogResult change in the view model is copied to the window,
 * which closes the window when it was opened as a dialog.
 */
using System.ComponentModel;
using System.Windows;
using SourceTree.Configuration;
using SourceTree.UI.ViewModel.Welcome;
using SourceTree.Web;

namespace SourceTree.UI.View.Welcome
{
	public partial class NordaBexRemoteWindow : Window
	{
		public NordaBexRemoteWindow(IConfigurationManager configurationManager, IWebManager webManager)
		{
			InitializeComponent();
			WindowViewModel = new NordaBexRemoteWindowViewModel(configurationManager, webManager);
			DataContext = WindowViewModel;
			// Handlers are attached before Navigate so the first load is not missed.
			WindowViewModel.PropertyChanged += OnViewModelPropertyChanged;
			Browser.LoadCompleted += (s, e) => WindowViewModel.ExtractIdentity(Browser);
			Browser.Navigate(WindowViewModel.SourceUri);
		}

		public NordaBexRemoteWindowViewModel WindowViewModel { get; }

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(NordaBexRemoteWindowViewModel.DialogResult))
				DialogResult = WindowViewModel.DialogResult;
		}
	}
}
