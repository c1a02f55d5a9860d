/*
 * A WPF window that lists hosted repositories and lets the user filter, sort and clone them. On
 * load it installs IsMatchFound as the filter on the default view of the list's items, and it
 * refreshes that view whenever the view model's search command fires, so the search box text is
 * read again for each item. Clicking a column header maps the column's position to a property name
 * in GridSortKeys and replaces the sort on the "RepositoriesView" resource. The header also gets
 * an arrow template, and the window remembers the last header and direction so the next click can
 * toggle. Double-clicking a selected repo runs the view model's clone command when that command
 * can execute.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Scheduler;
using SourceTree.ViewModel.Hosted;

namespace SourceTree.View.Hosted
{
    /// <summary>
    /// Interaction logic for HostedProjectsWindow.xaml
    /// </summary>
    public partial class HostedProjectsWindow : Window
    {
        public IDispatcher SourceTreeDispatcher { get; private set; }

        GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;


        /// <summary>
        /// Indexed by column position in the grid view, so the order must follow the columns as
        /// laid out; clicks on columns beyond the end of this array are ignored.
        /// </summary>
        private string[] GridSortKeys = new[] { "ScmId", "Name", "Description", "IsPrivate", "HostTypeName", "Owner" };

        public HostedProjectsWindow(IDispatcher dispatcher)
        {
            Require.ArgumentNotNull(() => dispatcher);

            
            SourceTreeDispatcher = dispatcher;
            InitializeComponent();

            Loaded += HostedProjectsWindow_Loaded;
        }

        void HostedProjectsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter goes on the default view of the bound source, which is shared, so every
            // list using that default view sees the same filtering.
            var repoView = System.Windows.Data.CollectionViewSource.GetDefaultView(ProjectsListView.ItemsSource) as System.Windows.Data.ListCollectionView;
            repoView.Filter = IsMatchFound;

            // Each time the command executes, the view re-evaluates IsMatchFound for every item
            // against the current search text.
            ViewModel.FilterSearchCommand.Subscribe(_ => repoView.Refresh());
        }

        /// <summary>
        /// Accepts a repo if the search text occurs, ignoring case, in its name, description,
        /// owner, project, slug or account host id, checked in that order; a null field counts as
        /// no match, and items that are not a HostedRepo are always rejected. Example: "core"
        /// matches a repo whose Description is "Core library" even if its Name is null. With an
        /// empty search box, any repo with a non-null Name passes, because IndexOf with an empty
        /// string returns 0.
        /// </summary>
        private bool IsMatchFound(object d)
        {
            HostedRepo hostedRepo = d as HostedRepo;
            if (hostedRepo != null)
            {
                if (hostedRepo.Name == null || hostedRepo.Name.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    if (hostedRepo.Description == null || hostedRepo.Description.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) == -1)
                    {
                        if (hostedRepo.Owner == null || hostedRepo.Owner.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) == -1)
                        { 
                            if (hostedRepo.Project == null || hostedRepo.Project.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) == -1)
                            {
                                if (hostedRepo.Slug == null || hostedRepo.Slug.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) == -1)
                                {
                                    // Reached only when every earlier field has failed, so this
                                    // test alone decides the result.
                                    return hostedRepo.Account != null && hostedRepo.Account.HostInstance.Host.Id.IndexOf(SearchBox.Text, StringComparison.CurrentCultureIgnoreCase) != -1;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        private void CloseNonModalOnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            ListSortDirection direction;

            GridView view = ProjectsListView.View as GridView;
            // The Padding role marks the filler header to the right of the last column; clicks on
            // it do nothing.
            if (headerClicked != null && view != null && headerClicked.Column != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // A newly clicked header starts ascending, and clicking the same header again
                // flips the previous direction.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }
                
                var columnIndex = view.Columns.IndexOf(headerClicked.Column);
                if (columnIndex >= 0 && columnIndex < GridSortKeys.Length)
                {
                    var sortString = GridSortKeys[columnIndex];
                    Sort(sortString, direction);
                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }
                    
                    // Remove arrow from previously sorted header
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }
                    // The remembered header and direction change only when a sort was applied, so
                    // clicks on unmapped columns leave the toggle state as it was.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            CollectionViewSource cvs = TryFindResource("RepositoriesView") as CollectionViewSource;

            if (cvs != null)
            {
                // Clearing first keeps a single sort key, so each click replaces the ordering
                // instead of adding to it.
                cvs.SortDescriptions.Clear();
                SortDescription sd = new SortDescription(sortBy, direction);
                cvs.SortDescriptions.Add(sd);
            }
        }

        private HostedProjectsWindowViewModel ViewModel
        {
            get { return DataContext as HostedProjectsWindowViewModel; }
        }

        private void GridView_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HostedRepo hostedRepo = ProjectsListView.SelectedItem as HostedRepo;
            // The command is cast to ICommand so CanExecute can be asked with the selected repo,
            // while Execute() is called with no argument. It returns an observable that is
            // subscribed here with no handlers.
            if (null != hostedRepo && null != ViewModel && ((System.Windows.Input.ICommand)ViewModel.CloneCommand).CanExecute(hostedRepo))
            {
                ViewModel.CloneCommand.Execute().Subscribe();
            }
        }
    }
}
