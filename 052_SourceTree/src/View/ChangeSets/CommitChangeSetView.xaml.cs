/*
 * Code-behind for the commit details view. It renders the bound CommitChangeSetViewModel's commit
 * details or commit range into a flow document, and filters the file list by the view model's
 * search text. Subscriptions to the view model and to the file-list mode combo box go through
 * WeakEventManager. They are added on Loaded or when a new DataContext arrives, and removed on
 * Unloaded or when the DataContext is replaced; _listenerConfigured keeps them to one set at a
 * time. Typing in the search box is debounced through the view model's dispatcher before the file
 * collection view is refreshed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Repo;
using SourceTree.ViewModel.ChangeSets;

namespace SourceTree.View.ChangeSets
{
    /// <summary>
    /// Interaction logic for CommitChangeSetView.xaml
    /// </summary>
    public partial class CommitChangeSetView : UserControl
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(CommitChangeSetView));

        /// <summary>
        /// True while the handlers from ConfigureEvents are attached to the current view model. It
        /// is checked so that a Loaded event following a DataContext change does not subscribe
        /// twice.
        /// </summary>
        private bool _listenerConfigured = false;
        /// <summary>
        /// Resolved from resources on every DataContext change. If the resource is not found it
        /// stays null, and the refresh in the debounce then does nothing.
        /// </summary>
        private CollectionViewSource _allFilesCollectionViewSource;
        private readonly System.Collections.Generic.HashSet<string> _currentResults = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// The search text recorded by the debounce, compared against the text each queued call
        /// carries.
        /// </summary>
        private string _currentSearchText;
        /// <summary>
        /// Set while a debounce chain is pending, so further keystrokes do not start another chain;
        /// it is cleared when the refresh runs.
        /// </summary>
        private bool _refreshQueued = false;

        public CommitChangeSetView( )
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;

            Loaded += CommitChangeSetView_Loaded;
            Unloaded += CommitChangeSetView_Unloaded;
        }

        private void CommitChangeSetView_Loaded( object sender, RoutedEventArgs e )
        {
            ConfigureEvents();
        }

        private void CommitChangeSetView_Unloaded( object sender, RoutedEventArgs e )
        {
            // The flag is cleared before the null check, so a later Loaded re-subscribes even if
            // no view model is bound now.
            _listenerConfigured = false;
            if ( CommitDetailsVM == null )
                return;
            WeakEventManager<CommitChangeSetViewModel, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler( CommitDetailsVM, "PropertyChanged", CommitDetailsVmOnPropertyChanged );
            WeakEventManager<Controls.FileListComboBox, System.EventArgs>.RemoveHandler( FileListViewModeComboBox, "SelectedFileListChanged", CommitDetailsVM.FileListViewModeChanged );
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
	        _allFilesCollectionViewSource = TryFindResource("FilesCollectionViewSource") as CollectionViewSource;
            var oldVm = e.OldValue as CommitChangeSetViewModel;
            // Handlers are removed from the previous view model only if they were attached;
            // ConfigureEvents then attaches them to the new one.
            if ( _listenerConfigured && oldVm != null )
            {
                WeakEventManager<CommitChangeSetViewModel, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler( oldVm, "PropertyChanged", CommitDetailsVmOnPropertyChanged );
                WeakEventManager<Controls.FileListComboBox, System.EventArgs>.RemoveHandler( FileListViewModeComboBox, "SelectedFileListChanged", oldVm.FileListViewModeChanged );
                _listenerConfigured = false;
            }
            ConfigureEvents();
        }

        private void ConfigureEvents()
        {
            if ( !_listenerConfigured && CommitDetailsVM != null )
            {
                WeakEventManager<CommitChangeSetViewModel, System.ComponentModel.PropertyChangedEventArgs>.AddHandler( CommitDetailsVM, "PropertyChanged", CommitDetailsVmOnPropertyChanged );
                // Mode changes in the combo box are sent straight to the view model's
                // FileListViewModeChanged handler.
                WeakEventManager<Controls.FileListComboBox, System.EventArgs>.AddHandler( FileListViewModeComboBox, "SelectedFileListChanged", CommitDetailsVM.FileListViewModeChanged );
                _listenerConfigured = true;
            }
        }

        private void CommitDetailsVmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null value leaves the previous document showing. Both cases replace the same
                // viewer document, so whichever property changed last is the one displayed.
                case "CommitDetails":
                    if (CommitDetailsVM.CommitDetails != null)
                    {
                        FlowDocScrollViewer.Document = RepoHelper.CommitDetailsToFlowDocument(
                            CommitDetailsVM.CommitDetails,
                            CommitDetailsVM.Repository,
                            CommitDetailsVM.CommitLinkCommand,
                            CommitDetailsVM.Dispatcher, 
                            CommitDetailsVM.WebManager,
                            CommitDetailsVM.ConfigurationManager
                        );
                    }
                    break;

                case "CommitRange":
                    if (CommitDetailsVM.CommitRange != null)
                    {
                        FlowDocScrollViewer.Document = RepoHelper.CommitRangeDetailsToFlowDocument(
                            CommitDetailsVM.CommitRange.Item1,
                            CommitDetailsVM.CommitRange.Item2
                        );
                    }
                    break;
            }
        }

        public CommitChangeSetViewModel CommitDetailsVM => DataContext as CommitChangeSetViewModel;

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Closes the drop-down and puts the selection back on the first item after each pick.
            // The reset raises this handler again, which then changes nothing because index 0 is
            // already selected.
            var cb = (ComboBox)sender;
            cb.IsDropDownOpen = false;
            cb.SelectedIndex = 0;
        }

        /// <summary>
        /// Filter callback for the file collection view. Matching is a case-insensitive,
        /// current-culture substring test on the path; for example, search text "src" accepts
        /// "Src/Main.cs". Without a bound view model the item keeps its default acceptance.
        /// </summary>
        private void FilterFiles(object sender, FilterEventArgs e)
        {
	        if (CommitDetailsVM == null)
	        {
		        return;
	        }

	        var filestatus = e.Item as FileStatusRecord;
            if (string.IsNullOrEmpty(CommitDetailsVM.SearchText))
                // if filter text is empty, Accept all
                e.Accepted = true;
            else
            {
                // Or filter out the ones that don't match passed in search text 
                // this requires that the file paths/names are available in Status
                if (filestatus != null)
                {
                    e.Accepted = filestatus.Filepath.IndexOf(CommitDetailsVM.SearchText, StringComparison.CurrentCultureIgnoreCase) != -1;
                }
                else
                {
                    // if not a FileStatusRecord just Accept by default
                    e.Accepted = true;
                }
            }

            // A file hidden by the filter is also deselected, so it cannot stay selected while out
            // of sight.
            if (!e.Accepted && filestatus != null && filestatus.IsSelected)
                filestatus.IsSelected = false;
        }

        /// <summary>
        /// Second stage of the debounce. If the text a call carries differs from the recorded text,
        /// the view model's current search text is recorded and another check is queued 0.5 s
        /// later. The queued lambda reads _currentSearchText when it runs, so that check finds a
        /// match and refreshes. Example: with "ab" recorded and the user typing "abc", the first
        /// call sees "abc" ≠ "ab", records the current text (say "abcd"), and the refresh follows
        /// half a second later. A call whose text already matches refreshes at once.
        /// </summary>
        private void DelayedSearchInvoke(string textWhenQueued)
        {
	        // This tests the control's own WPF Dispatcher, while the delayed calls go through the
	        // view model's Dispatcher.
	        if (Dispatcher == null)
	        {
		        Logger.LogError("TREE REFACTOR: SourceTreeDispatcher == null");
		        return;
	        }

            if (!string.Equals(textWhenQueued, _currentSearchText))
            {
                if (_currentSearchText == null || !_currentSearchText.Equals(CommitDetailsVM.SearchText))
                {
                    _currentSearchText = CommitDetailsVM.SearchText;
                    _currentResults.Clear();
                }

                CommitDetailsVM.Dispatcher.InvokeDelayedAction(
                    TimeSpan.FromSeconds(0.5), 
                    () => DelayedSearchInvoke(_currentSearchText)
                );
            }
            else
            {
                if (_allFilesCollectionViewSource != null && _allFilesCollectionViewSource.View != null)
                    _allFilesCollectionViewSource.View.Refresh();
                _refreshQueued = false;
            }
        }

        /// <summary>
        /// First stage of the debounce. Only the first change made while nothing is queued
        /// schedules a call, carrying the text as it was then; later changes are picked up from the
        /// view model when that call runs.
        /// </summary>
        private void SearchBoxTextChanged(string currentText)
        {
            if (!_refreshQueued)
            {
                _refreshQueued = true;
                CommitDetailsVM.Dispatcher.InvokeDelayedAction(
                    TimeSpan.FromSeconds(0.5), 
                    () => DelayedSearchInvoke(currentText)
                );
            }
        }
    }
}
