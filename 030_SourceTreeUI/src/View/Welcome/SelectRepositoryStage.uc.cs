/*
 * Code-behind for the repository list. It filters the bound repositories by the search box text
 * and, once, stretches the second grid column to fill the list. The filter is attached to the
 * default collection view on the first text change, and each later change re-runs it.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.UI.Theme.Wpf.Controls;

namespace SourceTree.UI.View.Welcome
{
    /// <summary>
    /// Interaction logic for SelectRepositoryStagePanel.xaml
    /// </summary>
    public partial class SelectRepositoryStagePanel : UserControl
    {
        private CollectionView _collectionView;
        /// <summary>
        /// One-shot flag: the column width is computed on the first collection change only, so
        /// later additions keep that size.
        /// </summary>
        private bool _widthSet;

        public SelectRepositoryStagePanel()
        {
            InitializeComponent();
            _widthSet = false;
            ((INotifyCollectionChanged)RepoList.Items).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
			if (_widthSet)
			    return;
		    // HACK here as I cannot work out how to make the column take up full Width.
		    // NB, manually setting width.
		    var gv = (GridView)RepoList.View;
		    // Example: ActualWidth 600, first column 200 and scroll bar 17 give 600 - 200 - 17 -
		    // 40 = 343 for the second column.
		    gv.Columns[1].Width = RepoList.ActualWidth - gv.Columns[0].Width - SystemParameters.VerticalScrollBarWidth - 40;
            _widthSet = true;
        }

        /// <summary>
        /// A blank or whitespace-only term, or a null item, keeps the item visible. Otherwise the
        /// item must contain the term in SummaryName, ignoring case.
        /// </summary>
        public bool DataFilter(object item)
        {
            if (string.IsNullOrEmpty(SearchBox.SearchTerm.Trim()))
                return true;
            if (item == null)
                return true;
            var hrp = item as HostedRepo;
            return hrp.SummaryName.IndexOf(SearchBox.SearchTerm, System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void SearchBox_OnTextChanged(object sender, RoutedEventArgs e)
        {
            if (_collectionView == null)
            {
                // ItemsSource must already be set by the first keystroke, because the view is
                // taken from it here.
                _collectionView = (CollectionView)CollectionViewSource.GetDefaultView(RepoList.ItemsSource);
                _collectionView.Filter += DataFilter;
            }

            _collectionView.Refresh();
        }
    }
}
