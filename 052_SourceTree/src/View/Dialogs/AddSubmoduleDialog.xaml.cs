/*
 * Code-behind for a submodule dialog view that, besides loading its markup, moves keyboard focus
 * to the source text box once the view loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AddSubmoduleDialog.xaml
    /// </summary>
    public partial class AddSubmoduleDialog : UserControl
    {
        public AddSubmoduleDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focusing the source box lets the user start typing the source straight away.
        /// </summary>
        private void AddSubmodule_OnLoaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(SourceTextBox);
        }
    }
}
