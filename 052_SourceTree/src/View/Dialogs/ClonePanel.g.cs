namespace SourceTree.View.Dialogs {
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    /// <summary>
    /// ClonePanel
    /// </summary>
    public partial class ClonePanel : System.Windows.Controls.UserControl {

        /// <summary>
        /// ClonePanel
        /// </summary>
        public ClonePanel() {
            this.InitializeComponent();
        }

        private void ClonePanel_OnLoaded(object sender, System.Windows.RoutedEventArgs e) {
            Keyboard.Focus(SourceTextBox);
        }
    }
}
