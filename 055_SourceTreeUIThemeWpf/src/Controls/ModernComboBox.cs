/*
 * Keeps a combo box's drop-down scrolled so the selected item sits near the middle of a nine-row
 * window, shifts the popup vertically by that row's position, and sizes the popup to the box's
 * width. OnApplyTemplate finds the popup and scroll viewer parts and hooks two events. Both the
 * drop-down opening and the item containers finishing generation call CenterSelectedItem, because
 * a row's position can only be measured once its container exists.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SourceTree.UI.Theme.Wpf.Controls {
    [TemplatePart(Name = "DropDownScrollViewer", Type = typeof(ScrollViewer))]
    public class ModernComboBox : ComboBox {
        private Popup _internalPopup;
        private ScrollViewer _scrollViewer;

        private readonly int _itemHeight = 32;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this._internalPopup = this.GetTemplateChild("PART_Popup") as Popup;
            this._scrollViewer = this.GetTemplateChild("DropDownScrollViewer") as ScrollViewer;

            DropDownOpened += ModernComboBox_DropDownOpened;
            this.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        private void ModernComboBox_DropDownOpened(object sender, EventArgs e) {
            if (this.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) {
                this.CenterSelectedItem();
            }

            this._internalPopup.Width = this.ActualWidth;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e) {
            if (this.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) {
                this.CenterSelectedItem();
            }
        }


        private void CenterSelectedItem() {
            if (this.SelectedIndex > -1) {
                // The number of rows visible in the drop down.
                int numVisibleDropdownItems = 9;

                // Calculate the number of pixels where the scrollviewer needs to scroll
                int ndxOfTopVisibleRow = System.Math.Max(-32, this.SelectedIndex - numVisibleDropdownItems / 2);
                int offsetFromTop = this._itemHeight * ndxOfTopVisibleRow;

                // Layout is updated first so that the scroll and the later TranslatePoint work
                // from current sizes.
                this._scrollViewer.UpdateLayout();
                this._scrollViewer.ScrollToVerticalOffset(offsetFromTop);

                var selectedContainer = this.ItemContainerGenerator.ContainerFromIndex(this.SelectedIndex) as UIElement;
                if (selectedContainer != null) {
                    var selectedContainerPositionRelativeToScrollViewer = selectedContainer.TranslatePoint(new Point(0, 0), this._scrollViewer);
                    // Moves the popup up by the selected row's distance from the scroll viewer's
                    // top plus one row height; for example, a Y of 128 gives -160.
                    this._internalPopup.VerticalOffset = -(selectedContainerPositionRelativeToScrollViewer.Y + this._itemHeight);
                }
            }
        }
    }
}
