/*
 * Handles checkbox clicks in file lists: a left-button preview toggles the checkbox, finds the
 * nearest ancestor bound to a file status record, copies the checked state into its Selected flag
 * and, when allowed, runs the checkbox's command with that record.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceTree.Model;
using SourceTree.ViewModel.FileLists;

namespace SourceTree.View.FileLists
{
	public abstract class AbstractCheckboxFileListView : AbstractFileListView
	{
		protected virtual void CheckBox_OnPreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			var checkBox = (CheckBox)sender;
			checkBox.IsChecked = !checkBox.IsChecked;
			DependencyObject d = checkBox;
			while ( d != null )
			{
				// The parent is taken before the test, so the checkbox's own DataContext is never
				// checked; reaching the root yields null and ends the loop with the event
				// unhandled.
				d = VisualTreeHelper.GetParent( d );
				var fileRecord = GetFileRecord( d );
				if ( fileRecord != null )
				{
					fileRecord.Selected = (bool)checkBox.IsChecked;
					e.Handled = true;
					if ( checkBox.Command != null && checkBox.Command.CanExecute( fileRecord ) )
					{
						checkBox.Command.Execute( fileRecord );
						return;
					}
					break;
				}
			}
		}
		
		protected IFileStatusRecord GetFileRecord( DependencyObject dependencyObject )
		{
			if ( !( dependencyObject is FrameworkElement element ) )
			{
				return null;
			}

			return element.DataContext as IFileStatusRecord;
		}

		protected AbstractCheckboxFileListView()
		{}
	}
}
