/*
 * Shows a busy indicator and moves it into the "Active" visual state, with transitions, once its
 * template has been applied.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace SourceTree.Controls
{
    public partial class BusyIndicator : UserControl
    {
        [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        public BusyIndicator()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This runs on every template application, so a rebuilt template re-enters the state.
            VisualStateManager.GoToState(this, "Active", true);
        }
    }
}
