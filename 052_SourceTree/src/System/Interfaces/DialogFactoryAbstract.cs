using System.Linq;
using System.Windows;

namespace System.Interfaces
{
    /// <summary>
    /// A special dialogFactory - that is used to implement the same behaviour with
    /// creating a ViewModel and a View and binding them together
    /// </summary>
    public abstract class DialogFactoryAbstract : IDialogFactory
    {
        /// <summary>
        /// Creation of a ViewModel
        /// </summary>
        protected abstract object CreateViewModel();

        /// <summary>
        /// Creation of corresponding to VM View
        /// </summary>
        protected abstract Window CreateView();

        /// <summary>
        /// Template method for quick Dialog creation
        /// </summary>
        public void ShowDialog()
        {
            var view = CreateView();

            // The view model is created after the view and set as its DataContext before showing.
            view.DataContext = CreateViewModel();
            
            // SingleOrDefault yields null when no window is active, so the dialog opens without an
            // owner; if more than one window reports IsActive it throws InvalidOperationException.
            view.Owner = System.Windows.Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive);
            // Blocks until the dialog closes.
            view.ShowDialog();
        }

        /// <summary>
        /// Shows a window built by the caller as a dialog over the active window and returns its
        /// result.
        /// </summary>
        public static bool? ShowDialog(Window view)
        {
            view.Owner ??= System.Windows.Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive && x != view);
            return view.ShowDialog();
        }
    }
}
