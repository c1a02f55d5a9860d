/*
 * Shows a process dialog's state on the main window's taskbar button. Construction sets an
 * indeterminate indicator. Loading takes focus and subscribes to the ProcessDialogViewModel in
 * DataContext, whose changes update the indicator. Unloading unsubscribes and clears it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using SourceTree.Model;
using SourceTree.ViewModel;

namespace SourceTree.View.Dialogs
{
	public partial class ProcessDialog : UserControl
	{
		private ProcessDialogViewModel _viewModel;

		public ProcessDialog()
		{
			InitializeComponent();

			Loaded += ProcessDialog_Loaded;
			Unloaded += ProcessDialog_Unloaded;
			Focusable = true;

			// Requires the main window to already have a TaskbarItemInfo.
			Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = 100.0;
			Application.Current.MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;

		}

		private void ProcessDialog_Unloaded(object sender, RoutedEventArgs e)
		{
			Unloaded -= ProcessDialog_Unloaded;
			this._viewModel.PropertyChanged -= _viewModel_PropertyChanged;

			Application.Current.MainWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
		}

		private void ProcessDialog_Loaded(object sender, RoutedEventArgs e)
		{
			Keyboard.Focus(this);

			Loaded -= ProcessDialog_Loaded;

			// DataContext must be a ProcessDialogViewModel by now, or the next line throws.
			this._viewModel = DataContext as ProcessDialogViewModel;
			this._viewModel.PropertyChanged += _viewModel_PropertyChanged;
		}

		private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ProcessDialogViewModel.Running)
				|| e.PropertyName == nameof(ProcessDialogViewModel.OverallSuccess)
				|| e.PropertyName == nameof(ProcessDialogViewModel.ProgressPercent))
			{
				// Worked example: running with progress shown at ProgressPercent 40 gives Normal
				// at 0.4, because the taskbar expects a value from 0 to 1.
				var state = TaskbarItemProgressState.None;
				if (this._viewModel.Running)
				{
					if(this._viewModel.ShowProgress)
					{
						state = TaskbarItemProgressState.Normal;
						Application.Current.MainWindow.TaskbarItemInfo.ProgressValue = this._viewModel.ProgressPercent / 100d;
					}
					else
					{
						state = TaskbarItemProgressState.Indeterminate;
					}
				}

				// Failure overrides every running state, so Error shows even while work continues.
				if(!this._viewModel.OverallSuccess)
				{
					state = TaskbarItemProgressState.Error;
				}

				Application.Current.MainWindow.TaskbarItemInfo.ProgressState = state;
			}
		}
	}
}
