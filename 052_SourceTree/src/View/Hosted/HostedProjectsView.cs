/*
 * Focuses the search box on load and reports to the view model whether the project list is
 * scrolled near its end. The view model is captured each time the DataContext changes, and it is
 * asked to auto-select an account if needed. On load, the first ScrollViewer inside the projects
 * list is found. Its scroll events are then turned into a true or false value for IsAtBottom,
 * which is set only while a view model is present.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SourceTree.ViewModel.Hosted;

namespace SourceTree.View.Hosted
{
    /// <summary>
    /// Interaction logic for HostedProjectsView.xaml
    /// </summary>
    public partial class HostedProjectsView : UserControl
    {
        /// <summary>
        /// Holds the scroll-event subscription that is created when the view loads.
        /// </summary>
        IDisposable _scrollObs;
        HostedProjectsViewModel _viewModel;

        public HostedProjectsView()
        {
            InitializeComponent();
            Loaded += HostedProjectsView_Loaded;
            DataContextChanged += HostedProjectsView_DataContextChanged;
        }

        void HostedProjectsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as cast yields null for any other DataContext type, so scroll updates are
            // skipped until a matching view model is set.
            _viewModel = DataContext as HostedProjectsViewModel;
            _viewModel?.AutoSelectAccountIfNeeded();
        }

        void HostedProjectsView_Loaded(object sender, RoutedEventArgs e)
        {
            // When this view is loaded, the search box will receive keyboard focus.                                    
            var fs = FocusManager.GetFocusScope(SearchBox);
            FocusManager.SetFocusedElement(fs, SearchBox);

            var scrollViewer = GetScrollViewer(ProjectsListView);

            // Events that change the viewport height come from resizing, so they are ignored. With
            // ScrollableHeight 1000, an offset of 950 exceeds 900 and gives true, while 850 gives
            // false.
            _scrollObs = Observable
                .FromEventPattern<ScrollChangedEventHandler, ScrollChangedEventArgs>(h => scrollViewer.ScrollChanged += h,
                    h => scrollViewer.ScrollChanged -= h)
                .Where(evt => evt.EventArgs.ViewportHeightChange == 0) // NO Resizing
                .Select(evt =>
                    evt.EventArgs.VerticalOffset > scrollViewer.ScrollableHeight * 0.9)
                .Subscribe(isAtBottom =>
                    {
                        if (_viewModel != null)
                        {
                            _viewModel.IsAtBottom = isAtBottom;
                        }
                    }
                );
        }

        /// <summary>
        /// Searches the visual tree depth-first, checking the object itself first. It returns the
        /// first ScrollViewer found, or null if there is none.
        /// </summary>
        ScrollViewer GetScrollViewer(DependencyObject o)
        {
            if (o is ScrollViewer)
            {
                return o as ScrollViewer;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
