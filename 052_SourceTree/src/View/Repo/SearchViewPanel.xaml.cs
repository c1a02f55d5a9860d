/*
 * Code-behind for the search panel; it passes list selection changes and double-clicks to the
 * SearchViewModel in DataContext.
 */
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.ViewModel;

namespace SourceTree.View.Repo
{
    /// <summary>
    ///     Interaction logic for SearchViewPanel.xaml
    /// </summary>
    public partial class SearchViewPanel : UserControl
    {
        public SearchViewPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is null whenever DataContext is not a SearchViewModel, so both handlers do nothing
        /// in that case.
        /// </summary>
        private SearchViewModel ViewModel => DataContext as SearchViewModel;

        /// <summary>
        /// The handler is async void so it can await the view model's selection update.
        /// </summary>
        private async void ListViewWithAutoScroll_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null) await ViewModel.SelectionChanged();
        }

        private void LogList_OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel?.ViewInFullLog();
        }
    }
}
