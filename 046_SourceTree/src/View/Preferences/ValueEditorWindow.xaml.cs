/*
 * Prompts for a single value in either a plain or a secure text box. The caller supplies the
 * title, header and label text, and Cancelled tells which button closed the window. Once loaded,
 * the window's size is scaled by ScaleFactor.
 */
namespace SourceTree.View.Preferences
{
    using System.Windows;
    using SourceTree.Controls;

    /// <summary>
    /// Interaction logic for ValueEditorWindow.xaml
    /// </summary>
    public partial class ValueEditorWindow : STWindow
    {
        /// <summary>
        /// Only the two button handlers set this, so closing by any other route leaves it at its
        /// current value, false by default.
        /// </summary>
        public bool Cancelled
        {
            get;
            set;
        }

        public ValueEditorWindow(string title, string header, string label, bool useSecureTextBox = false)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InitializeComponent();

            // Exactly one of the two boxes is visible, and the same flag later picks which box
            // gets focus.
            if (useSecureTextBox)
            {
                this.SecureValueBox.Visibility = Visibility.Visible;
                this.ValueBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.SecureValueBox.Visibility = Visibility.Collapsed;
                this.ValueBox.Visibility = Visibility.Visible;
            }

            this.Title = title;
            this.HeaderMsg.Text = header;
            this.ValueLabel.Text = label;

            // Focus is requested after InitializeComponent, since the named boxes exist only from
            // then on.
            if (useSecureTextBox)
                this.SecureValueBox.Focus();
            else
                this.ValueBox.Focus();

            this.Loaded += this.ValueEditorWindow_Loaded;
        }

        private void ValueEditorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Both dimensions are scaled. For example, 400 by 200 at a factor of 1.25 becomes 500
            // by 250.
            this.Width = this.ScaleFactor * this.Width;
            this.Height = this.ScaleFactor * this.Height;
        }

        private void LoginClicked(object sender, RoutedEventArgs e)
        {
            // Set before Close, so a caller reading Cancelled after the window closes sees the
            // confirm choice.
            this.Cancelled = false;
            this.Close();
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Set before Close, so the flag is already true when closing completes.
            this.Cancelled = true;
            this.Close();
        }
    }
}
