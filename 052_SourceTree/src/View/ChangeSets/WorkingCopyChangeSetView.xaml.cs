/*
 * Code-behind for the working-copy view. It forwards the file-list mode combo box's
 * SelectedFileListChanged event to the bound WorkingCopyChangeSetViewModel through
 * WeakEventManager. The handler is attached on Loaded and when a new DataContext arrives, and
 * detached on Unloaded or when the DataContext is replaced.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.ViewModel.ChangeSets;

namespace SourceTree.View.ChangeSets
{
	/// <summary>
	/// Interaction logic for WorkingCopyChangeSetView.xaml
	/// </summary>
	public partial class WorkingCopyChangeSetView : UserControl
	{
		public WorkingCopyChangeSetView( ) 
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
			Unloaded += WorkingCopyChangeSetView_Unloaded;
			Loaded += WorkingCopyChangeSetView_Loaded;
		}

		/// <summary>
		/// Each subscription is removed before it is added, so repeated Loaded events leave exactly
		/// one of each, and a handler already attached for the same view model is not doubled.
		/// </summary>
		private void WorkingCopyChangeSetView_Loaded( object sender, RoutedEventArgs e )
		{
			DataContextChanged -= OnDataContextChanged;
			DataContextChanged += OnDataContextChanged;
			Unloaded -= WorkingCopyChangeSetView_Unloaded;
			Unloaded += WorkingCopyChangeSetView_Unloaded;
			DetachEventHandlers();
			AttachEventHandlers();
		}

		/// <summary>
		/// Removes its own subscriptions too; when the control is loaded again, the Loaded handler
		/// restores them and re-attaches the file-list handler.
		/// </summary>
		private void WorkingCopyChangeSetView_Unloaded( object sender, RoutedEventArgs e )
		{
			DataContextChanged -= OnDataContextChanged;
			Unloaded -= WorkingCopyChangeSetView_Unloaded;
			DetachEventHandlers();
		}

		/// <summary>
		/// Only the old view model's handler is removed here; the new one is attached without being
		/// detached first.
		/// </summary>
		private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			if ( e.OldValue is WorkingCopyChangeSetViewModel oldVm )
				WeakEventManager<Controls.FileListComboBox, System.EventArgs>.RemoveHandler( FileListViewModeComboBox, "SelectedFileListChanged", oldVm.FileListViewModeChanged );
			AttachEventHandlers();
		}

		public WorkingCopyChangeSetViewModel FileStatusRootViewModel => DataContext as WorkingCopyChangeSetViewModel;

		private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Same menu-style reset as the commit view: the drop-down is closed and the selection
			// returns to the first item.
			if (FilterDropDown != null && FilterDropDown.IsDropDownOpen)
				FilterDropDown.IsDropDownOpen = false;
			((ComboBox) sender).SelectedIndex = 0;
		}

		private void DetachEventHandlers()
		{
			// With no bound view model there is nothing to detach. The same guard in
			// AttachEventHandlers makes both calls do nothing until a DataContext is set.
			if ( FileStatusRootViewModel == null )
				return;
			WeakEventManager<Controls.FileListComboBox, System.EventArgs>.RemoveHandler( FileListViewModeComboBox, "SelectedFileListChanged", FileStatusRootViewModel.FileListViewModeChanged );
		}

		private void AttachEventHandlers()
		{
			if ( FileStatusRootViewModel == null )
				return;
			WeakEventManager<Controls.FileListComboBox, System.EventArgs>.AddHandler( FileListViewModeComboBox, "SelectedFileListChanged", FileStatusRootViewModel.FileListViewModeChanged );
		}
	}
}
