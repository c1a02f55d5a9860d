/*
 * Code-behind for a new repository panel; its constructor only loads the markup and adds no
 * behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateNewRepoPanel.xaml
    /// </summary>
    public partial class CreateNewRepoPanel : UserControl
    {
        public CreateNewRepoPanel()
        {
            InitializeComponent();
        }
    }
}
