/*
 * Code-behind for the sidebar that hosts BookmarksPanel. It turns the view model's IsPinned into
 * OnPinned or OnUnpinned events and moves focus into and out of the panel's search box as the
 * sidebar is shown and hidden. The PropertyChanged subscription exists only while the sidebar is
 * visible, so pin changes made while it is hidden raise no event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.Model;
using SourceTree.ViewModel.Bookmarks;
using System.Threading.Tasks;

namespace SourceTree.View.Bookmarks
{
    public partial class BookmarksSidebar : UserControl 
    { 
        public BookmarksPanelViewModel ViewModel => DataContext as BookmarksPanelViewModel;
        
        public event EventHandler<EventArgs> OnPinned; 
        public event EventHandler<EventArgs> OnUnpinned; 
        public BookmarksSidebar()
        {
            InitializeComponent();
            DataContextChanged += BookmarksSidebar_DataContextChanged;
            IsVisibleChanged += BookmarksSidebar_IsVisibleChanged;
        }

        void BookmarksSidebar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel == null) return;
            UpdatePinnedState();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BookmarksPanelViewModel.IsPinned) )
            {
                UpdatePinnedState();
            }
        }

        /// <summary>
        /// Both events are raised with a null sender, so listeners can rely only on which event
        /// fired.
        /// </summary>
        void UpdatePinnedState()
        {
            if (ViewModel.IsPinned)
            {
                OnPinned?.Invoke(null, EventArgs.Empty);
            }
            else
            {
                OnUnpinned?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// On hide, unsubscribes from the view model, clears the search and returns focus to the
        /// main window. On show, it subscribes, waits 200 ms, and then focuses the search box
        /// through the Dispatcher.
        /// </summary>
        async void BookmarksSidebar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                if (ViewModel != null) ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                BookmarksPanel.ClearSearchFocus();
                Keyboard.Focus(Application.Current.MainWindow);
            }else
            {
                if (ViewModel != null) ViewModel.PropertyChanged += ViewModel_PropertyChanged;
                await Task.Delay(200);
                Dispatcher.Invoke(BookmarksPanel.FocusSearch);    
            }
            
        }

        /// <summary>
        /// Closes the sidebar unless it is pinned; without a view model it does nothing.
        /// </summary>
        public  void HideSidebarOnLostFocus()
        {
            if (ViewModel == null) return;
            if (ViewModel.IsPinned) return;
            
            ViewModel.IsOpen = false;
        }

        
    }
}
