/*
 * Code-behind for the font picker window: once loaded, the window multiplies its width and height
 * by its scale factor, and each time the selected font family changes it scrolls that family into
 * view.
 */
using System.Windows;
using System.Windows.Controls;
using SourceTree.Controls;

namespace SourceTree.View
{
    /// <summary>
    /// Interaction logic for FontPickerWindow.xaml
    /// </summary>
    public partial class FontPickerWindow : STWindow
    {
        public FontPickerWindow()
        {
            this.InitializeComponent();
            this.Loaded += FontPickerWindow_Loaded;
        }

        void FontPickerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Adjust font page to deal with UI scale factor
            this.Width *= this.ScaleFactor;
            this.Height *= this.ScaleFactor;
        }

        private void FamilySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and then there is nothing to
            // scroll to.
            if (this.familyListBox.SelectedItem != null)
              this.familyListBox.ScrollIntoView(this.familyListBox.SelectedItem);
        }
    }
}
