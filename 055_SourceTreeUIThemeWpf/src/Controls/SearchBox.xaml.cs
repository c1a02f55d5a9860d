/*
 * Backs a search text box with two dependency properties, one for a watermark string and one for
 * the current search term. The text-changed handler copies the sending TextBox's text into
 * SearchTerm and then raises SearchTermChanged. The clear-button handler empties the TextBox found
 * among the button's visual parents.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceTree.UI.Theme.Wpf.Utilities;

namespace SourceTree.UI.Theme.Wpf.Controls
{
    public partial class SearchBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(SearchBox));
        public static readonly DependencyProperty SearchTermProperty = DependencyProperty.Register("SearchTerm", typeof(string), typeof(SearchBox));

        public SearchBox()
        {
            InitializeComponent();
        }

        private void searchBoxClearButtonClicked(object sender, RoutedEventArgs e)
        {
            // Only a Button sender is handled, and its TextBox ancestor has its text set to empty.
            if (sender is Button)
            {
                SourceTreeVisualTreeHelper.GetVisualParent<TextBox>(sender).Text = String.Empty;
            }
        }

        public String Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public String SearchTerm
        {
            get { return (String)GetValue(SearchTermProperty); }
            set { SetValue(SearchTermProperty, value); }
        }

        public event RoutedEventHandler SearchTermChanged;
        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            if (textbox != null)
            {
                // SearchTerm follows the text only when the sender is a TextBox. SearchTermChanged
                // is raised either way, passing on the original sender and TextChangedEventArgs
                // rather than this control.
                SearchTerm = textbox.Text;
            }

            if (SearchTermChanged != null) SearchTermChanged(sender, e);
        }
    }
}
