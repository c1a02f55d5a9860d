/*
 * A Dragablz tab control with an add button that slides to sit just after the tab headers and
 * raises a bubbling NewTabRequested event when clicked. OnApplyTemplate finds the header items
 * control and the button in the template and hooks their events. Each width change of the headers
 * starts a 0.25 second animation of the button's Canvas.Left. STDragableTabControlAutomationPeer
 * reports its children to automation.
 */
namespace SourceTree.View.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using Dragablz;

    using SourceTree.View.Controls.Automation;

    public class STDragableTabControl : TabablzControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor handle new-tab requests.
        /// </summary>
        public static readonly RoutedEvent NewTabRequestedEvent =
                EventManager.RegisterRoutedEvent(
                        "NewTabRequested",
                        RoutingStrategy.Bubble,
                        typeof(RoutedEventHandler),
                        typeof(STDragableTabControl)
                );

        public event RoutedEventHandler NewTabRequested
        {
            add => this.AddHandler(NewTabRequestedEvent, value);
            remove => this.RemoveHandler(NewTabRequestedEvent, value);
        }

        private Button _addButton;
        private ItemsControl _tabItemsControl;

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new STDragableTabControlAutomationPeer(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply PART_HeaderItemsControl as an ItemsControl and
            // DefaultAddButton as a Button, because the cast results are used without a null
            // check.
            this._tabItemsControl = this.GetTemplateChild("PART_HeaderItemsControl") as ItemsControl;
            this._tabItemsControl.SizeChanged += this.TabItemsControl_SizeChanged;

            this._addButton = this.GetTemplateChild("DefaultAddButton") as Button;
            this._addButton.Click += this._addButton_Click;
        }

        private void TabItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var animation = new DoubleAnimationUsingKeyFrames();

            // Reading the current effective Left means the new animation starts wherever the
            // button is now, even mid-animation.
            double prevAddButtonSpot = Canvas.GetLeft(_addButton);
            animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(prevAddButtonSpot, KeyTime.FromPercent(0.0)));

            // The target is the headers' width plus 8 to offset the tabs' -8 margin. For example,
            // headers 400 wide put the button at 408, reached along an ease-out spline.
            animation.KeyFrames.Add(
                    new SplineDoubleKeyFrame(
                            _tabItemsControl.ActualWidth + 8 /* Tabs have a -8 margin*/,
                            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.25)),
                            new KeySpline(0.1, 0.9, 0.2, 1.0)
                    )
            );

            // The default handoff replaces any animation still running on Canvas.Left, so rapid
            // resizes retarget the button instead of queuing.
            _addButton.BeginAnimation(Canvas.LeftProperty, animation);
        }

        private void _addButton_Click(object sender, RoutedEventArgs e)
        {
            // The click is re-raised as NewTabRequested with this control as the source.
            this.RaiseNewTabRequestedEvent();
        }

        private void RaiseNewTabRequestedEvent()
        {
            var newEventArgs = new RoutedEventArgs(NewTabRequestedEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
