/*
 * A WPF control that shows a sequence of text items as stacked lines and lets the user select,
 * scroll and copy them. Setting Text, directly or through a binding, rebuilds the FormattedLine
 * list in SetTextContent, clears the selection and queues a deferred layout pass. That pass gives
 * each line the visible rectangle, hands the list to the content layer and sizes the custom
 * vertical scroll bar. Mouse clicks with or without Ctrl or Shift, and Shift+Up/Down, change the
 * selection. The selection lives in each line's IsSelected flag, in _selectedLines and
 * _selectedLineData, and in _selectedAnchor, which is the origin for range selection. Each
 * selection change is also written by reflection to the item's Source through the property named
 * by SelectedValuePath, and Ctrl+C copies the selected lines in on-screen order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ReactiveUI;

namespace Atlassian.GutenbergTextView
{
    public class TextView : ContentControl
    {
        /// <summary>
        /// Placed on the canvas and shifted up by ViewportTop to scroll the lines vertically.
        /// </summary>
        private TextContentLayer _contentLayer;
        private Canvas _outerContainer;
        private ScrollViewer _outerScrollViewer;
        private System.Windows.Controls.Primitives.ScrollBar _vertScrollBar;
        /// <summary>
        /// Content height used for the scroll bar Maximum; it is set only when FitToContent is
        /// false, as (line count + 2) times the tallest line.
        /// </summary>
        private double _desiredTotalHeight;
        /// <summary>
        /// Origin for Shift range selection and the step point for Shift+arrow; while it is null,
        /// range selection does nothing.
        /// </summary>
        private FormattedLine _selectedAnchor;

        /// <summary>
        /// Every new value, including one from a binding or SetCurrentValue, goes through
        /// OnTextPropertyChanged and rebuilds all lines.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TextProperty =
            System.Windows.DependencyProperty.Register(nameof(Text),
                typeof(IEnumerable<TextItem>),
                typeof(TextView),
                new System.Windows.FrameworkPropertyMetadata(null, OnTextPropertyChanged));

        public static readonly System.Windows.DependencyProperty TextBackgroundProperty =
            System.Windows.DependencyProperty.Register(nameof(TextBackground),
                typeof(SolidColorBrush),
                typeof(TextView),
                new System.Windows.FrameworkPropertyMetadata(null, TextBackgroundPropertyChanged));

        public static readonly System.Windows.DependencyProperty SelectedValuePathProperty =
            System.Windows.DependencyProperty.Register(nameof(SelectedValuePath),
                typeof(string),
                typeof(TextView),
                new System.Windows.FrameworkPropertyMetadata(string.Empty, OnSelectedValuePathChanged));

        public static readonly System.Windows.DependencyProperty HasSelectedProperty =
            System.Windows.DependencyProperty.Register(nameof(HasSelected),
                typeof(bool),
                typeof(TextView),
                new System.Windows.FrameworkPropertyMetadata(false, OnHasSelectedChanged));

        /// <summary>
        /// Pixel offset of the viewport's top into the content. WPF bindings write through SetValue
        /// and bypass the CLR setter below, so the relayout and ViewportTopChanged there run only
        /// when code assigns ViewportTop, as UpdateScrollOffset does.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewportTopProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewportTop),
            typeof(int),
            typeof(TextView),
            new System.Windows.FrameworkPropertyMetadata(0,
                System.Windows.FrameworkPropertyMetadataOptions.AffectsRender
                | System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event EventHandler TextChanged;

        public event EventHandler ViewportTopChanged;

        /// <summary>
        /// One entry per text item, in the same order as Text; SetSelectedLineIndex relies on index
        /// i here matching Text.ElementAt(i).
        /// </summary>
        private List<FormattedLine> _formattedLines = new List<FormattedLine>();
        /// <summary>
        /// Kept in step with the IsSelected flags, and _selectedLineData holds the matching Source
        /// objects; both change only on real transitions, so neither holds duplicates.
        /// </summary>
        private List<FormattedLine> _selectedLines = new List<FormattedLine>();
        private List<object> _selectedLineData = new List<object>();

        private static void OnTextPropertyChanged(
            System.Windows.DependencyObject source,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var gutenView = source as TextView;
            var val = (IEnumerable<TextItem>)e.NewValue;
            // A null Text is treated as an empty sequence, so clearing Text empties the view and
            // drops the selection.
            gutenView.SetTextContent(val ?? Enumerable.Empty<TextItem>());
        }

        public IEnumerable<TextItem> Text
        {
            get{ return (IEnumerable<TextItem>)GetValue(TextProperty); }
            set{ SetValue(TextProperty, value); }
        }

        public SolidColorBrush TextBackground
        {
            get { return (SolidColorBrush)GetValue(TextBackgroundProperty); }
            set { SetValue(TextBackgroundProperty, value); }
        }

        private static void TextBackgroundPropertyChanged(
            System.Windows.DependencyObject source,
            System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var gutenView = source as TextView;
            var val = (SolidColorBrush)e.NewValue;
            gutenView.SetTextBackground(val);
        }

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        private static void OnSelectedValuePathChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((TextView)d).SelectedValuePath = (string)e.NewValue;
        }

        private static void OnHasSelectedChanged(System.Windows.DependencyObject source, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var gutenView = source as TextView;
            gutenView.HasSelected = (bool)e.NewValue;
        }

        public bool HasSelected
        {
            get { return (bool)GetValue(HasSelectedProperty); }
            set { SetValue(HasSelectedProperty, value); }
        }

        public int ViewportTop
        {
            get { return (int)GetValue(ViewportTopProperty); }
            set
            {
                // The value is stored first so that the queued layout, which runs later, and the
                // event handlers both read the new offset.
                SetValue(ViewportTopProperty, value);
                QueueLayout();
                ViewportTopChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool _fitToContent;

        /// <summary>
        /// Read only inside SetTextContent, so a change takes effect when content is next set; when
        /// true, the control's Height grows to fit every line instead of scrolling.
        /// </summary>
        public bool FitToContent
        {
            get { return _fitToContent; }
            set
            {
                _fitToContent = value;
            }
        }

        public TextView()
        {
            // The visual tree is a ScrollViewer, which scrolls horizontally only, holding a Canvas
            // with the content layer and a separate vertical ScrollBar that drives ViewportTop.
            _contentLayer = new TextContentLayer(this);

            _outerContainer = new Canvas
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Background = Brushes.Transparent
            };

            _outerScrollViewer = new ScrollViewer
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                Background = new SolidColorBrush(Colors.White),
            };

            _vertScrollBar = new System.Windows.Controls.Primitives.ScrollBar
            {
                Orientation = System.Windows.Controls.Orientation.Vertical,
                Visibility = System.Windows.Visibility.Visible
            };

            // Dragging or clicking the bar copies its Value into ViewportTop, which triggers a
            // relayout.
            _vertScrollBar.Scroll += (s, e) => UpdateScrollOffset();

            _outerContainer.Children.Add(_contentLayer);
            _outerContainer.Children.Add(_vertScrollBar);

            _outerScrollViewer.Content = _outerContainer;

            AddChild(_outerScrollViewer);

            SizeChanged += (s, e) => QueueLayout();

            QueueLayout();


            // The control must be focusable to receive PreviewKeyDown, and the mouse-up handler
            // gives it focus so Ctrl+C and the arrow keys reach it.
            Focusable = true;
            this.PreviewMouseDown += TextView_PreviewMouseDown;
            this.PreviewMouseUp += TextView_PreviewMouseUp;
            this.PreviewMouseWheel += TextView_PreviewMouseWheel;
            this.MouseLeave += TextView_MouseLeave;

            this.PreviewKeyDown += TextView_PreviewKeyDown;
        }

        private void TextView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With no lines there is nothing to copy or step through, so every key is ignored.
            if (_formattedLines.Count == 0)
            {
                return;
            }
            if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
            {
                StringBuilder sb = new StringBuilder();
                // Ordering by BoundingBox.Top gives document order no matter in which order lines
                // were selected; each line ends with a newline.
                foreach (var selection in _selectedLines.OrderBy(p => p.BoundingBox.Top))
                {
                    sb.AppendLine(selection.Content);
                }

                ClipboardSetTextSafely(sb.ToString());
            }
            else if (e.Key == Key.Up || e.Key == Key.Down)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // A Shift+arrow that follows a mouse action (_lastKeySelectMove is None) while
                    // several lines are selected clears the selection. That also nulls the anchor,
                    // so the rest of this key press is skipped.
                    if (_lastKeySelectMove == Key.None && _selectedLines.Count > 1)
                    {
                        ResetSelectedLines();
                    }
                    if (_selectedAnchor != null)
                    {
                        var currIdx = Math.Max(0, _formattedLines.IndexOf(_selectedAnchor));
                        if (currIdx >= 0 && currIdx < _formattedLines.Count)
                        {
                            FormattedLine lineToToggle = null;

                            if (e.Key == Key.Down && _lastKeySelectMove == Key.Up
                                || e.Key == Key.Up && _lastKeySelectMove == Key.Down)
                            {
                                lineToToggle = _formattedLines[currIdx];
                            }
                            else
                            {
                                if (e.Key == Key.Down)
                                {
                                    ++currIdx;
                                }
                                else if (e.Key == Key.Up)
                                {
                                    --currIdx;
                                }

                                // Stepping past the first or last line leaves lineToToggle null,
                                // so nothing changes at the edges.
                                if (currIdx < _formattedLines.Count && currIdx >= 0)
                                {
                                    lineToToggle = _formattedLines[currIdx];
                                }
                            }

                            if (lineToToggle != null)
                            {
                                // Toggles the line at currIdx and moves the anchor to it whatever
                                // its new state, so the next step continues from there.
                                SetSelectedLineIndexAndAnchor(currIdx, !lineToToggle.IsSelected);
                            }
                            _lastKeySelectMove = e.Key;
                        }
                        // The key is marked handled only when an anchor exists; otherwise arrow
                        // keys pass through to the scroll viewer.
                        e.Handled = true;
                    }
                }
            }
        }

        void ClipboardSetTextSafely(string text)
        {
            //Some software hogs the clipboard, so setting the text is retried a few times
            const int TRIES = 10;
            // Up to ten attempts, 10 ms apart; every exception is swallowed, so after all attempts
            // fail the copy silently does nothing.
            for (var idx = 0; idx < TRIES; ++idx)
            {
                try
                {
                    System.Windows.Clipboard.SetText(text);
                    break;
                }
                catch (Exception)
                {
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// selected is a zero-based index into the lines; it runs the same click logic as the mouse
        /// but leaves _lastKeySelectMove as it was.
        /// </summary>
        public void ForceSelectLine(int selected, ModifierKeys modifier)
        {
            HandleLineSelection(selected, modifier);
        }

        private void TextView_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void TextView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the vertical scroll bar scroll but never change the selection.
            if (e.Source == _vertScrollBar)
            {
                return;
            }
            var pos = e.GetPosition(this);
            // The mouse Y is in control coordinates; adding ViewportTop converts it to the content
            // coordinates that BoundingBox uses.
            var lineIndex = FindLineIndexContainingYPos(pos.Y + ViewportTop);
            if (lineIndex > -1)
            {
                HandleLineSelection(lineIndex, Keyboard.Modifiers);
                // Clearing the remembered direction makes the next Shift+arrow start fresh rather
                // than treat its key as a reversal.
                _lastKeySelectMove = Key.None;
            }
        }

        private void TextView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is positive when the wheel turns away from the user, so subtracting scrolls
            // up. For example, Value 0 and Delta -120 give Value 120 and then ViewportTop 120; the
            // ScrollBar clamps Value to its range.
            _vertScrollBar.Value -= e.Delta;
            UpdateScrollOffset();
        }

        private void HandleLineSelection(int selected, ModifierKeys modifierKeys)
        {
            // Ctrl toggles one line and keeps the others; the line becomes the anchor only when it
            // ends up selected.
            if ((modifierKeys & ModifierKeys.Control) != 0)
            {
                SetSelectedLineIndex(selected, !_formattedLines[selected].IsSelected);
                if (_formattedLines[selected].IsSelected)
                {
                    _selectedAnchor = _formattedLines[selected];
                }
            }
            else if ((modifierKeys & ModifierKeys.Shift) != 0)
            {
                // Shift selects from the anchor through the clicked line inclusive and keeps the
                // anchor where it is.
                SetSelectedRange(selected);
            }
            else
            {
                // A plain click on a line that is already selected clears everything, even within
                // a multi-line selection, and leaves nothing selected; a click on any other line
                // makes it the only selection and the anchor.
                var alreadySelected = _formattedLines[selected].IsSelected;
                ResetSelectedLines();
                SetSelectedLineIndex(selected, !alreadySelected);
                if (!alreadySelected)
                {
                    _selectedAnchor = _formattedLines[selected];
                }
                else
                {
                    _selectedAnchor = null;
                }
            }
            HasSelected = _selectedLines.Count == 0 ? false : true;
        }

        /// <summary>
        /// Reset the current selection and start building a selection list from the line at selectedIdx to _selectedAnchor
        /// </summary>
        /// <param name="selectedIdx"></param>
        private void SetSelectedRange(int selectedIdx)
        {
            if (_selectedAnchor == null)
            {
                return;
            }
            // Lines are deselected one by one instead of through ResetSelectedLines so that
            // _selectedAnchor survives for the range.
            for (var lineIdx = 0; lineIdx < _formattedLines.Count; ++lineIdx)
            {
                SetSelectedLineIndex(lineIdx, false);
            }
            int startLineIdx = _formattedLines.IndexOf(_selectedAnchor), firstLineIdx, lastLineIdx;
            firstLineIdx = Math.Min(startLineIdx, selectedIdx);
            lastLineIdx = Math.Max(startLineIdx, selectedIdx);
            for (var idx = firstLineIdx; idx <= lastLineIdx; ++idx)
            {
                SetSelectedLineIndex(idx, true);
            }
        }

        private void TextView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        private void UpdateScrollOffset()
        {
            ViewportTop = (int)_vertScrollBar.Value;
        }

        private void ResetSelectedLines()
        {
            // Flags and Source properties are cleared before the lists are emptied, because the
            // lists are what tell which ones to clear.
            foreach (var line in _selectedLines)
            {
                line.IsSelected = false;
            }
            foreach (var data in _selectedLineData)
            {
                SetLineDataSelected(data, false);
            }

            _selectedAnchor = null;
            _selectedLines.Clear();
            _selectedLineData.Clear();
        }

        private void SetSelectedLineIndex(int lineIdx, bool selected)
        {
            if (lineIdx >= _formattedLines.Count || lineIdx < 0)
            {
                return;
            }
            // Acting only on a real change keeps the lists free of duplicates and writes to the
            // Source only on transitions.
            if(_formattedLines[lineIdx].IsSelected != selected)
            {
                _formattedLines[lineIdx].IsSelected = selected;

                // ElementAt enumerates Text from the start unless it is an IList, so each
                // selection change walks the sequence up to lineIdx.
                SetLineDataSelected(Text.ElementAt(lineIdx).Source, selected);

                if (selected)
                {
                    _selectedLines.Add(_formattedLines[lineIdx]);
                    _selectedLineData.Add(Text.ElementAt(lineIdx).Source);
                }
                else
                {
                    _selectedLines.Remove(_formattedLines[lineIdx]);
                    _selectedLineData.Remove(Text.ElementAt(lineIdx).Source);
                }
            }
        }

        private void SetSelectedLineIndexAndAnchor(int index, bool selected)
        {
            var formatLine = _formattedLines[index];
            SetSelectedLineIndex(index, !formatLine.IsSelected);
            _selectedAnchor = formatLine;
        }

        /// <summary>
        /// SelectedValuePath must name a public property on every non-null Source whose type
        /// Convert.ChangeType can produce from a bool; GetProperty returns null when no such
        /// property exists. Items with a null Source, such as those from the string overload of
        /// SetTextContent, are skipped.
        /// </summary>
        private void SetLineDataSelected(object dataBindingSource, bool isSelected)
        {
            //Tell the source about its selection state
            if (dataBindingSource != null && !string.IsNullOrEmpty(SelectedValuePath))
            {
                var propInfo = dataBindingSource.GetType().GetProperty(SelectedValuePath);
                propInfo.SetValue(dataBindingSource, Convert.ChangeType(
                            isSelected,
                            propInfo.PropertyType),
                            null);
            }
        }

        public void SetTextBackground(SolidColorBrush brush)
        {
            _outerScrollViewer.Background = brush;
        }

        private void QueueLayout()
        {
            // Each call queues one separate pass at DataBind priority, so it runs after the
            // current work and sees up-to-date ActualWidth and ActualHeight. A pass made while the
            // control is hidden does nothing until the next call.
            Action layout = () =>
            {
                if (!IsVisible)
                {
                    return;
                }

                // The width is the larger of the control and the canvas, so a canvas widened by
                // FitToContent to fit its content is fully covered.
                UpdateVisibleArea(Math.Max(ActualWidth, _outerContainer.ActualWidth), ActualHeight);
                UpdateScrollbar();
            };

            Dispatcher.BeginInvoke(layout, System.Windows.Threading.DispatcherPriority.DataBind);
        }

        private void UpdateScrollbar()
        {
            // ShowVertScrollbar starts false, so the bar stays hidden unless it is turned on. With
            // 100 lines of height 16 the total is (100 + 2) × 16 = 1632, and a 400-pixel-high
            // control gives Maximum 1232.
            if (ShowVertScrollbar)
            {
                Canvas.SetLeft(_vertScrollBar, ActualWidth - _vertScrollBar.ActualWidth);
                _vertScrollBar.Height = ActualHeight;
                _vertScrollBar.Maximum = _desiredTotalHeight - ActualHeight;
                _vertScrollBar.ViewportSize = ActualHeight;
            }
            _vertScrollBar.Visibility = ShowVertScrollbar ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }

        public void SetTextContent(IEnumerable<TextItem> content)
        {
            // Old line indexes mean nothing for the new content, so the selection and the anchor
            // are cleared before the lines are rebuilt.
            ResetSelectedLines();
            HasSelected = false;
            _formattedLines.Clear();
            double specifiedLargestWidth = 0;
            double lineHeight = FontSize;

            // TextLine numbers start at 1, while positions in _formattedLines start at 0.
            int line = 1;
            foreach (var item in content)
            {
                var formattedLine = new FormattedLine(new TextLine(
                    item.Text,
                    FontFamily.GetTypefaces().First(),
                    FontSize,
                    line))
                {
                    Foreground = this.Foreground as SolidColorBrush,
                    Background = item.Background
                };
                // Lines whose item has no Source are invalid; VisibleTopLine and VisibleBottomLine
                // leave them out of their count.
                formattedLine.IsValidLine = item.Source != null;
                // The line height is at least FontSize and grows to the tallest line; it drives
                // the scroll steps and the total height.
                lineHeight = Math.Max(lineHeight, formattedLine.BoundingBox.Height);
                _formattedLines.Add(formattedLine);
                if(!string.IsNullOrEmpty(item.Text))
                {
                    // Width is estimated at 0.6 × FontSize per character, so 80 characters at size
                    // 12 give 576.
                    specifiedLargestWidth = Math.Max(item.Text.Length * (FontSize * 0.6), specifiedLargestWidth);
                }
                ++line;
            }
            if (_formattedLines.Any())
            {
                if (FitToContent)
                {
                    // The two extra lines of height act as a margin; the scroll bar settings and
                    // _desiredTotalHeight are left unchanged in this mode.
                    Height = (content.Count() + 2) * _formattedLines.First().BoundingBox.Height;
                    _outerContainer.Width = specifiedLargestWidth;
                }
                else
                {
                    // One arrow click scrolls one line and one page click scrolls five lines.
                    _vertScrollBar.SmallChange = lineHeight;
                    _vertScrollBar.LargeChange = lineHeight * 5d;
                    _desiredTotalHeight = (content.Count() + 2) * lineHeight;
                }
            }
            // TextChanged fires at once, before the queued layout has run, so handlers see the new
            // lines but not yet their visibility.
            QueueLayout();
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Wraps each string as a transparent item with a null Source, so all resulting lines are
        /// invalid and their selection is never written to a source.
        /// </summary>
        public void SetTextContent(IEnumerable<string> content)
        {
            var items = new List<TextItem>();
            foreach(var item in content)
            {
                items.Add(new TextItem(item, Brushes.Transparent, null));
            }
            // SetCurrentValue keeps any binding on Text and still raises OnTextPropertyChanged,
            // which calls the TextItem overload.
            SetCurrentValue(TextProperty, items);
        }

        private void UpdateVisibleArea(double effectiveViewportWidth, double effectiveViewportHeight)
        {
            // The rectangle is in content coordinates, starting ViewportTop pixels down.
            var visibleArea = new System.Windows.Rect(0, ViewportTop, effectiveViewportWidth, effectiveViewportHeight);
            
            // A negative Top moves the content layer up so that the line at ViewportTop appears at
            // the top of the control.
            Canvas.SetTop(_contentLayer, -ViewportTop);

            foreach (var line in _formattedLines)
            {
                line.SetVisibleArea(visibleArea);
            }

            _contentLayer.SetTextLines(_formattedLines);
        }

        /// <summary>
        /// line is a zero-based index; values past the end return the last line's Top and values of
        /// zero or less return 0.
        /// </summary>
        public double GetYPositionFromLine(int line)
        {
            if (_formattedLines.Count == 0)
            {
                return 0;
            }
            if (line > _formattedLines.Count - 1)
            {
                return _formattedLines.Last().BoundingBox.Top;
            }
            else if (line <= 0)
            {
                return 0;
            }
            return _formattedLines[line].BoundingBox.Top;
        }

        //This implements a binary search so it finds the index of the closest formatted line, not necessarily the one that contains this point
        private int FindLineIndexContainingYPos(double y)
        {
            int left = 0;
            int right = _formattedLines.Count;
            if (_formattedLines.Count == 0)
            {
                return -1;
            }
            // Since callers add ViewportTop to a control-relative Y, this case occurs only for a
            // negative mouse Y.
            if (y < ViewportTop)
            {
                return 0;
            }
            else if (y >= _formattedLines[_formattedLines.Count - 1].BoundingBox.Bottom)
            {
                return _formattedLines.Count - 1;
            }
            while (left < right)
            {
                int middle = (left + right) / 2;
                var formattedLine = _formattedLines[middle];
                if (y < formattedLine.BoundingBox.Top)
                {
                    right = middle;
                }
                else
                {
                    left = middle + 1;
                }
            }
            if(left == _formattedLines.Count)
            {
                return -1;
            }
            return left;
        }

        private int GetFirstVisibleLine()
        {
            // The index counts only valid lines (those with a Source), not positions in
            // _formattedLines; it is 0 when no valid line is visible.
            var res = _formattedLines.Where(p => p.IsValidLine).ToList().FindIndex(p => p.Visible);
            return res < 0 ? 0 : res;
        }

        private int GetLastVisibleLine()
        {
            var res = _formattedLines.Where(p => p.IsValidLine).ToList().FindLastIndex(p => p.Visible);
            return res < 0 ? 0 : res;
        }

        /// <summary>
        /// Recomputed from the lines' Visible flags on every read, so it reflects the most recent
        /// layout pass.
        /// </summary>
        public int VisibleTopLine
        {
            get
            {
                return GetFirstVisibleLine();
            }
        }

        public int VisibleBottomLine
        {
            get
            {
                return GetLastVisibleLine();
            }
        }

        /// <summary>
        /// Returns the live list itself; changes made through it bypass the selection bookkeeping.
        /// </summary>
        internal List<FormattedLine> FormattedLines
        {
            get { return _formattedLines; }
        }

        bool _showVertScrollbar;

        /// <summary>
        /// Read only in UpdateScrollbar, so a change shows on the next layout pass.
        /// </summary>
        public bool ShowVertScrollbar
        {
            get { return _showVertScrollbar; }
            set
            {
                _showVertScrollbar = value;
            }
        }

        /// <summary>
        /// Key.None after a mouse selection, otherwise the direction of the last Shift+arrow, which
        /// is used to detect a reversal.
        /// </summary>
        Key _lastKeySelectMove;
    }
}
