using System.Windows;

namespace SourceTree.View.Utils
{
    /// <summary>
    /// Lets a window's view model close it: bind DialogCloser.DialogResult to the view model's result,
    /// and the window closes with it once it is set.
    /// </summary>
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached(
            "DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(null, DialogResultChanged));

        public static bool? GetDialogResult(Window window) => (bool?)window.GetValue(DialogResultProperty);

        public static void SetDialogResult(Window window, bool? value) => window.SetValue(DialogResultProperty, value);

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Window window) || e.NewValue == null)
                return;
            try
            {
                window.DialogResult = (bool?)e.NewValue;
                return;
            }
            catch (System.InvalidOperationException)
            {
            }
            window.Close();
        }
    }
}
