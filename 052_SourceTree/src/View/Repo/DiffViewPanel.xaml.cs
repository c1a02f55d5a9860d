/*
 * Code-behind for a diff hunk view. It passes mouse-wheel scrolling from the inner list views up
 * to their parent and stops nested controls from auto-scrolling on focus. It copies a hunk's
 * selected lines to the clipboard on Ctrl+C or through a command binding. The stage/unstage
 * button's preview mouse-down sets a one-shot flag, and the list's LostFocus handler reads it to
 * decide whether the line selection survives that focus loss.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Atlassian.GutenbergTextView;
using SourceTree.Api;
using SourceTree.Model;
using SourceTree.Scheduler;

namespace SourceTree.View.Repo
{
    /// <summary>
    ///     Interaction logic for DiffViewPanel.xaml
    /// </summary>
    public partial class DiffViewPanel : UserControl
    {
        /// <summary>
        /// Consumed and reset by the next LostFocus, so it protects exactly one focus loss after a
        /// stage/unstage press.
        /// </summary>
        private bool _disallowSelectionLoss = false;

        public DiffViewPanel()
        {
            InitializeComponent();
        }

        private void DiffListView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled == false)
            {
                // Handling the original event stops the inner list from scrolling itself, and the
                // copy raised on the parent lets an outer scroller take the wheel.
                e.Handled = true;

                var eventArg =
                    new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);

                eventArg.RoutedEvent = UIElement.MouseWheelEvent;

                eventArg.Source = sender;

                // Parent is the logical parent; when it is not a UIElement the wheel event is
                // dropped entirely.
                var parent = ((Control) sender).Parent as UIElement;
                parent?.RaiseEvent(eventArg);
            }
        }

        private void DiffListView_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (_disallowSelectionLoss)
            {
                _disallowSelectionLoss = false;
                return;
            }

            var listView = sender as ListView;
            if (listView != null)
            {
                // The visual selection and the hunk's AnyLinesSelected flag are cleared together
                // so they stay in step.
                listView.UnselectAll();

                var diffHunk = listView.DataContext as IDiffHunk;
                if (diffHunk != null)
                {
                    diffHunk.AnyLinesSelected = false;
                }
            }
        }

        private void StageUnstageButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview mouse-down fires before the click moves focus, so the flag is already set
            // when the list's LostFocus runs.
            _disallowSelectionLoss = true;
        }

        private void ItemsControl_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled keeps an enclosing scroller from jumping to the newly
            // focused element.
            e.Handled = true;
        }

        private void TextView_KeyDown(object sender, KeyEventArgs e)
        {
            // The equality check means only plain Ctrl counts; Ctrl+Shift+C does not copy.
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                CopyToClipboard(sender as TextView, e);
            }
        }

        private void CopyToClipboard(TextView view, RoutedEventArgs e)
        {
            if (view != null)
            {
                if (view.DataContext is IDiffHunk diffHunk && diffHunk.HunkLines != null)
                {
                    // With lines "a", "b", "c" and only "a" and "c" selected, the clipboard gets
                    // "a" and "c" joined by a newline; with none selected an empty string is set.
                    ClipboardHelper.ClipboardSetTextSafely(string.Join(Environment.NewLine,
                        diffHunk.HunkLines.Where(p => p.IsSelected).Select(a => a.Line)));
                    e.Handled = true;
                }
            }
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Close the dropdown of the combobox by pretending we clicked the currently
            // selected entry and then reset the selected index back to 0 as we don't
            // show the actual selected index in the control anyway
            var comboBox = (ComboBox) sender;
            comboBox.IsDropDownOpen = false;
            comboBox.SelectedIndex  = 0;
        }

        private void ScrollContentPresenter_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender must itself be the TextView; otherwise nothing is copied and the event
            // stays unhandled.
            CopyToClipboard(sender as TextView, e);
        }
    }
}
