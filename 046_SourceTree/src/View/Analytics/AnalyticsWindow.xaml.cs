/*
 * WPF dialog window whose close attempt without a result runs the view model's OK command, staying
 * open unless that command sets DialogResult.
 */
using System.ComponentModel;
using System.Windows;
using SourceTree.ViewModel.Analytics;

namespace SourceTree.View.Analytics
{
	public partial class AnalyticsWindow : Window
	{
		public AnalyticsWindow()
		{
			InitializeComponent();
		}

		private AnalyticsWindowViewModel ViewModel => DataContext as AnalyticsWindowViewModel;

		private void AnalyticsWindow_OnClosing(object sender, CancelEventArgs e)
		{
			if (DialogResult != null)
			{
				return;
			}

			// If DataContext is not this view model, nothing runs, DialogResult stays null and the
			// close is cancelled.
			ViewModel?.OkCommand.Execute(null);

			if (DialogResult == null)
			{
				e.Cancel = true;
			}
		}
	}
}
