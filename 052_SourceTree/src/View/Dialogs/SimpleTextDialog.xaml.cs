/*
 * Gives the text field focus with its whole text selected when it loads, and selects everything
 * again whenever it regains focus, so typing replaces the contents.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleTextDialog.xaml
    /// </summary>
    public partial class SimpleTextDialog : UserControl
    {
        public SimpleTextDialog()
        {
            InitializeComponent();
        }

        private void TextField_OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextField.SelectAll();
        }

        private void TextField_OnLoaded(object sender, RoutedEventArgs e)
        {
            TextField.Focus();
            TextField.SelectAll();
        }
    }
}
