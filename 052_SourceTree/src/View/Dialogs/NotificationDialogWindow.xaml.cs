/*
 * Shows a notification window with a title, a message, optional content and commands, and an icon;
 * its state lives in a NotificationDialogWindowViewModel set as DataContext. Each shorter
 * constructor forwards to the full one, passing null for the arguments it omits, and the
 * three-argument and five-argument forms also pass false for isError. The full constructor colours
 * the header, makes the header draggable, loads the icon and hooks Loaded and Closing. The height
 * follows the content once loaded, and the bitmap kept in _icon is handed back for cleanup on
 * closing.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SourceTree.UI.Theme.Wpf.Controls;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Dialogs;
using Grid = System.Windows.Controls.Grid;

namespace SourceTree.View.Dialogs
{
	/// <summary>
	/// Interaction logic for NotificationDialogWindow.xaml
	/// </summary>
	public partial class NotificationDialogWindow : PerMonitorDpiWindow
	{
		/// <summary>
		/// Unfortunately the legacy dialogs don't implement IDisposable, so we have to clean up manually on dialog close
		/// </summary>
		private Bitmap _icon = null;

        public NotificationDialogWindow(string title, string message, TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.None)
            : this(title, message, null, null, null, icon)
        {
        }

        /// <summary>
        /// For example, (title, message, true) reaches the full constructor with every content,
        /// label and suppression argument null and gives the header the Error brush.
        /// </summary>
        public NotificationDialogWindow(String title, string message, Boolean isError, TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.None)
            : this(title, message, null, null, null, isError, icon)
        {
        }

        public NotificationDialogWindow(String title, string message, object contentControl, RelayCommand contentCommand, string contentCommandLabel, TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.None)
            : this(title, message, contentControl, contentCommand, contentCommandLabel, false, icon)
        {
        }

        public NotificationDialogWindow(String title, string message, object contentControl, RelayCommand contentCommand, string contentCommandLabel, Boolean isError, TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.None)
            : this(title, message, contentControl, contentCommand, contentCommandLabel, null, null, isError, null, icon)
        {
        }

        public NotificationDialogWindow(String title, string message, object contentControl, RelayCommand contentCommand, string contentCommandLabel, string customActionLabel, string customCancelLabel, Boolean isError, RelayCommand suppressionCommand, TaskDialogInterop.VistaTaskDialogIcon icon = TaskDialogInterop.VistaTaskDialogIcon.None)
        {
            InitializeComponent();

            // The view model gets every text and command argument, while the window itself handles
            // isError and icon below.
            DataContext = new NotificationDialogWindowViewModel(title, message, contentControl, contentCommand, contentCommandLabel, customActionLabel, customCancelLabel, suppressionCommand);
            
            if (isError)
            {
                // The 'as' cast yields null if the resource is not a SolidColorBrush, which leaves
                // the header with no background.
                header.Background = Application.Current.Resources["Error"] as SolidColorBrush;
            }
            else
            {
                header.Background = Application.Current.Resources["Accent"] as SolidColorBrush;
            }

            header.MouseLeftButtonDown += HeaderMouseLeftButtonDown;

			SetIcon(icon);

		    Closing += NotificationDialogWindow_Closing;
            Loaded += NotificationDialogWindow_Loaded;
        }

        private void NotificationDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
	        // Height follows the content only after loading, and the width is multiplied by
	        // ScaleFactor, so 400 with a factor of 1.5 becomes 600.
	        SizeToContent = SizeToContent.Height;
            Width = Width * ScaleFactor;
        }

        private void NotificationDialogWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
	        // Only a non-None icon sets _icon, so a window without an icon skips cleanup.
	        if (_icon != null)	DialogIconUtil.CleanupIcon(_icon);
        }

        private void SetIcon(TaskDialogInterop.VistaTaskDialogIcon icon)
        {
	        if (icon == TaskDialogInterop.VistaTaskDialogIcon.None)
	        {
		        // Collapsed rather than hidden, so the empty image takes no layout space.
		        DialogImage.Visibility = Visibility.Collapsed;
	        }
	        else
	        {
		        _icon = DialogIconUtil.GetDialogIcon(icon);
		        DialogImage.Source = ConvertImage(_icon);
			}
        }

        private BitmapSource ConvertImage(Bitmap source)
        {
            return Imaging.CreateBitmapSourceFromHBitmap(source.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        private void HeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Compares the key by name, so only Escape closes the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key.ToString() == "Escape")
			{
				Close();
			}
		}
	}
}
