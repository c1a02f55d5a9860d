/*
 * Shows a sequence of TextItem lines as FormattedLine objects on a Canvas inside a ScrollViewer.
 * The ScrollViewer scrolls horizontally, and vertical scrolling moves the content layer up by
 * ViewportTop. Setting Text or calling SetTextContent rebuilds the lines, clears the selection,
 * sizes the control or its vertical scroll bar, and asks for a layout. Layout requests go through
 * a throttled Rx subject to the dispatcher, where each line gets the visible area and the visible
 * range is recomputed. Mouse clicks and Shift+arrow keys select lines around an anchor, and each
 * selection is copied into SelectedLines and into each item's Source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using Atlassian.GutenbergTextView.Automation;

namespace Atlassian.GutenbergTextView
{
	/// <summary>
	/// TextView is used to run through a list of text and display it on a canvas.
	/// </summary>
	public class TextView : ContentControl
	{
		#region Dependency Properties

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
			"Text", typeof(IEnumerable<TextItem>), typeof(TextView), 
			new FrameworkPropertyMetadata(null, OnTextPropertyChanged)
		);

		private static void OnTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			// A null Text becomes an empty sequence, so SetTextContent always gets something it
			// can enumerate, and every change to Text also clears the selection.
			var textView = source as TextView;
			var newValue = e.NewValue as IEnumerable<TextItem>;
			textView.SetTextContent(newValue ?? Enumerable.Empty<TextItem>());
		}

		public IEnumerable<TextItem> Text
		{
			get { return (IEnumerable<TextItem>)GetValue(TextProperty); }
			set
			{
				SetValue(TextProperty, value);
			}
		}

		public static readonly DependencyProperty TextBackgroundProperty = DependencyProperty.Register(
			"TextBackground", typeof(SolidColorBrush), typeof(TextView),
			new FrameworkPropertyMetadata(null, TextBackgroundPropertyChanged)
		);

		private static void TextBackgroundPropertyChanged(DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var textView = source as TextView;
			var newValue = e.NewValue as SolidColorBrush;
			// Forwards to SetTextBackground, which paints the outer ScrollViewer, not the
			// individual lines.
			textView.SetTextBackground(newValue);
		}

		public SolidColorBrush TextBackground
		{
			get { return (SolidColorBrush)GetValue(TextBackgroundProperty); }
			set
			{
				SetValue(TextBackgroundProperty, value);
			}
		}

		public static readonly DependencyProperty SelectedValuePathProperty = DependencyProperty.Register(
			"SelectedValuePath", typeof(string), typeof(TextView),
			new FrameworkPropertyMetadata(string.Empty, OnSelectedValuePathChanged)
		);

		private static void OnSelectedValuePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Writes the new value back through the CLR property; SetLineDataSelected reads it to
			// find the property to set on each item's Source.
			var source = (TextView)d;
			source.SelectedValuePath = (string)e.NewValue;
		}

		public string SelectedValuePath
		{
			get { return (string)GetValue(SelectedValuePathProperty); }
			set
			{
				SetValue(SelectedValuePathProperty, value);
			}
		}

		/// <summary>
		/// Set by HandleLineSelection from the count of selected lines, and set to false by
		/// SetTextContent.
		/// </summary>
		public static readonly DependencyProperty HasSelectedProperty = DependencyProperty.Register(
			"HasSelected", typeof(bool), typeof(TextView),
			new FrameworkPropertyMetadata(false, OnHasSelectedChanged)
		);

		private static void OnHasSelectedChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var textView = source as TextView;
			textView.HasSelected = (bool)e.NewValue;
		}

		public bool HasSelected
		{
			get { return (bool)GetValue(HasSelectedProperty); }
			set
			{
				SetValue(HasSelectedProperty, value);
			}
		}

		/// <summary>
		/// Holds the Source objects of the selected lines, in the order they were added; the
		/// constructor gives each instance its own collection instead of the metadata default.
		/// </summary>
		public static readonly DependencyProperty SelectedLinesProperty = DependencyProperty.Register(
			"SelectedLines", typeof(ObservableCollection<Object>), typeof(TextView),
			new FrameworkPropertyMetadata(new ObservableCollection<Object>())
		);

		public ObservableCollection<Object> SelectedLines
		{
			get { return (ObservableCollection<Object>)GetValue(SelectedLinesProperty); }
			set
			{
				SetValue(SelectedLinesProperty, value);
			}
		}

		/// <summary>
		/// Vertical offset in content pixels; it binds two-way by default, so a bound value can
		/// both follow and drive scrolling.
		/// </summary>
		public static readonly DependencyProperty ViewportTopProperty = DependencyProperty.Register(
			"ViewportTop", typeof(int), typeof(TextView),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
		);

		/// <summary>
		/// Gets or sets the vertical scroll offset.
		/// </summary>
		public int ViewportTop
		{
			get { return (int)GetValue(ViewportTopProperty); }
			set
			{
				SetValue(ViewportTopProperty, value);
				// Layout is queued directly here rather than through the throttled subject, so a
				// scroll redraws on the next dispatcher pass.
				QueueLayout();
				ViewportTopChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public static readonly DependencyProperty EnableCodeHighlightingProperty = DependencyProperty.Register(
			"EnableCodeHighlighting", typeof(bool), typeof(TextView),
			new FrameworkPropertyMetadata(false));

		public bool EnableCodeHighlighting
		{
			get { return (bool)GetValue(EnableCodeHighlightingProperty); }
			set
			{
				SetValue(EnableCodeHighlightingProperty, value);
			}
		}

		public static readonly DependencyProperty CodeHighlightLanguageProperty = DependencyProperty.Register(
			"CodeHighlightLanguage", typeof(string), typeof(TextView),
			new FrameworkPropertyMetadata(string.Empty));

		public string CodeHighlightLanguage
		{
			get { return (string)GetValue(CodeHighlightLanguageProperty); }
			set
			{
				SetValue(CodeHighlightLanguageProperty, value);
			}
		}

		public static readonly DependencyProperty CodeHighlightThemeProperty = DependencyProperty.Register(
			"CodeHighlightTheme", typeof(string), typeof(TextView),
			new FrameworkPropertyMetadata(string.Empty));

		public string CodeHighlightTheme
		{
			get { return (string)GetValue(CodeHighlightThemeProperty); }
			set
			{
				SetValue(CodeHighlightThemeProperty, value);
			}
		}

		/// <summary>
		/// When true, which is the default, SetTextContent sizes Height and the canvas width from
		/// the content; when false, it sets up the custom vertical scroll bar instead.
		/// </summary>
		public static readonly DependencyProperty FitToContentProperty = DependencyProperty.Register(
			"FitToContent", typeof(bool), typeof(TextView),
			new FrameworkPropertyMetadata(true));

		public bool FitToContent
		{
			get { return (bool)GetValue(FitToContentProperty); }
			set
			{
				SetValue(FitToContentProperty, value);
			}
		}

		/// <summary>
		/// ShowWhitespaceChars and WhitespaceChar have no change callbacks; they are read only when
		/// SetTextContent builds LineRenderOptions, so changes show on the next content set.
		/// </summary>
		public static readonly DependencyProperty ShowWhitespaceCharsProperty = DependencyProperty.Register(
			"ShowWhitespaceChars", typeof(bool), typeof(TextView),
			new FrameworkPropertyMetadata(false));

		public bool ShowWhitespaceChars
		{
			get { return (bool)GetValue(ShowWhitespaceCharsProperty); }
			set
			{
				SetValue(ShowWhitespaceCharsProperty, value);
			}
		}

		public static readonly DependencyProperty WhitespaceCharProperty = DependencyProperty.Register(
			"WhitespaceChar", typeof(char), typeof(TextView),
			new FrameworkPropertyMetadata('·'));

		public char WhitespaceChar
		{
			get { return (char)GetValue(WhitespaceCharProperty); }
			set
			{
				SetValue(WhitespaceCharProperty, value);
			}
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Sets the text to display on the control.
		/// </summary>
		/// <param name="content">List of text lines to count and measure width</param>
		public void SetTextContent(IEnumerable<string> content)
		{
			var fullContent = new List<TextItem>();
			foreach(var line in content)
			{
				// Plain strings get a transparent background and a null Source, so every such line
				// has IsValidLine false, stays out of VisibleTopLine and VisibleBottomLine, and
				// updates no data object when selected.
				fullContent.Add(new TextItem(line, Brushes.Transparent, null));
			}
			SetTextContent(fullContent);
		}

		/// <summary>
		/// Sets the text to display on the control.
		/// </summary>
		/// <param name="content">List of text lines to count and measure width</param>
		public void SetTextContent(IEnumerable<TextItem> content)
		{
			// The selection is cleared before the lines are replaced, so selection flags and
			// Source values are reset on the old items. The content is enumerated here, again by
			// Count() below and by ElementAt during selection, so it must give the same items in
			// the same order each time.
			ResetSelectedLines();
			HasSelected = false;
			_textItems = content;
			_formattedLines.Clear();

			var maxWidth = 0d;
			// Starts at FontSize and grows to the tallest bounding box; it sets the scroll step
			// and the total height when FitToContent is false.
			var lineHeight = FontSize;
			var renderOptions = new LineRenderOptions(FontFamily.GetTypefaces().First(), FontSize, ShowWhitespaceChars, 
				WhitespaceChar);
			// Line numbers passed to TextLine start at 1, while indexes into _formattedLines start
			// at 0.
			var index = 1;
			foreach(TextItem line in content)
			{
				//create a new text line from each line of text
				var formattedLine = new FormattedLine(new TextLine(line.Text,
					Foreground as SolidColorBrush, index, renderOptions) { Background = line.Background });
				formattedLine.IsValidLine = line.Source != null;
				lineHeight = Math.Max(lineHeight, formattedLine.BoundingBox.Height);
				_formattedLines.Add(formattedLine);
				
				//Guess each glyph should be about 60% of height
				if (!string.IsNullOrEmpty(line.Text))
					maxWidth = Math.Max(line.Text.Length * (FontSize * 0.6), maxWidth);
				index++;
			}

			if (_formattedLines.Any())
			{
				//Resize control based on amount of text portion of this.Height and _outerContainer.Width if FitToContent
				if (FitToContent)
				{
					// Two extra lines of height are added: 10 lines whose first box is 16 high
					// give (10 + 2) * 16 = 192.
					Height = (content.Count() + 2) * _formattedLines.First().BoundingBox.Height;
					_outerContainer.Width = maxWidth;
				}
				else
				{
					_vertScrollBar.SmallChange = lineHeight;
					_vertScrollBar.LargeChange = lineHeight * 5;
					_desiredTotalHeight = (content.Count() + 2) * lineHeight;
				}
			}
			// Goes through the throttled subject, so several quick content changes end in one
			// layout pass.
			_queueLayoutSubject.OnNext(System.Reactive.Unit.Default);
			this.TextChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Sets the background of the outer scroll viewer.
		/// </summary>
		/// <param name="brush">New background brush of default size for the control.</param>
		public void SetTextBackground(SolidColorBrush brush)
		{
			_outerScrollViewer.Background = brush;
		}

		/// <summary>
		/// Event fired off when the text view content changes - In order to let controls on outside know.
		/// </summary>
		public event EventHandler TextChanged;
		public event EventHandler ViewportTopChanged;

		#endregion

		#region Privates

		internal TextContentLayer _contentLayer;
		private Canvas _outerContainer;
		private ScrollViewer _outerScrollViewer;
		private System.Windows.Controls.Primitives.ScrollBar _vertScrollBar;

		/// <summary>
		/// Set only when FitToContent is false; UpdateScrollbar uses it to set the scroll bar's
		/// range.
		/// </summary>
		private double _desiredTotalHeight;
		/// <summary>
		/// The fixed end for Shift-click ranges and the moving point for Shift+arrow selection;
		/// when it is null, no range can be extended.
		/// </summary>
		private FormattedLine _selectedAnchor;
		private List<FormattedLine> _formattedLines = new List<FormattedLine>();
		private IEnumerable<TextItem> _textItems = Enumerable.Empty<TextItem>();
		/// <summary>
		/// Tracks the FormattedLines whose IsSelected is true, next to SelectedLines, which holds
		/// their Source objects.
		/// </summary>
		private List<FormattedLine> _selectedLines = new List<FormattedLine>();

		/// <summary>
		/// Both stay at -1 when no valid line is visible; UpdateVisibleLines recomputes them after
		/// each layout.
		/// </summary>
		private int _firstVisibleLineIndex = -1;
		private int _lastVisibleLineIndex = -1;

		private System.Reactive.Subjects.Subject<System.Reactive.Unit> _queueLayoutSubject = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();

		/// <summary>
		/// The last arrow key used for Shift selection. A click resets it to Key.None, which tells
		/// the key handler whether the selection came from the mouse and whether the direction
		/// reversed.
		/// </summary>
		private Key _lastKeySelectMove = Key.None;

		internal List<FormattedLine> FormattedLines => _formattedLines;

		internal IEnumerable<RenderedLineVisual> RenderedLines()
		{
			// The upper bound is exclusive, and when both indexes are -1 the loop yields nothing.
			for (var i = VisibleTopLine; i < VisibleBottomLine; ++i)
			{
				if (FormattedLines[i] != null && FormattedLines[i].Visual != null)
				{
					yield return FormattedLines[i].Visual;
				}
			}
		}

		public int VisibleTopLine { get { return _firstVisibleLineIndex; } }
		public int VisibleBottomLine { get { return _lastVisibleLineIndex; } }

		private bool _showVertScrollbar;
		public bool ShowVertScrollbar
		{
			get { return _showVertScrollbar; }
			set { _showVertScrollbar = value; }
		}

		#endregion

		#region Constructor

		public TextView()
		{
			SelectedLines = new ObservableCollection<Object>();
			_contentLayer = new TextContentLayer(this);
			_outerContainer = new Canvas
			{
				HorizontalAlignment = HorizontalAlignment.Left,
				VerticalAlignment = VerticalAlignment.Stretch,
				Background = Brushes.Transparent
			};
			// The ScrollViewer's own vertical bar is hidden, because ViewportTop and
			// _vertScrollBar handle vertical scrolling.
			_outerScrollViewer = new ScrollViewer
			{
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				Background = new SolidColorBrush(Colors.White)
			};
			_vertScrollBar = new System.Windows.Controls.Primitives.ScrollBar
			{
				Orientation = Orientation.Vertical,
				Visibility = Visibility.Hidden
			};
			// Dragging the bar copies its Value into ViewportTop, which queues a redraw.
			_vertScrollBar.Scroll += (s, e) => { UpdateScrollOffset(); };

			_outerContainer.Children.Add(_contentLayer);
			_outerContainer.Children.Add(_vertScrollBar);

			_outerScrollViewer.Content = _outerContainer;
			AddChild(_outerScrollViewer);

			// Throttle at 1000 / 15 = 66 ms (integer division) emits only after requests stop for
			// that long, so a burst of resizes ends in one layout. Throttle signals from a timer
			// thread; QueueLayout posts the work back to the dispatcher.
			_queueLayoutSubject
				.Throttle(TimeSpan.FromMilliseconds(1000 / 15))
				.Subscribe(x => QueueLayout());
			SizeChanged += (s, e) => { _queueLayoutSubject.OnNext(System.Reactive.Unit.Default); };
			// An initial request; QueueLayout's action returns early while the control is not
			// visible.
			_queueLayoutSubject.OnNext(System.Reactive.Unit.Default);

			// Being focusable, with Focus() on mouse up, lets the key handler receive Ctrl+C and
			// Shift+arrow keys.
			Focusable = true;
			PreviewMouseDown += TextView_PreviewMouseDown;
			PreviewMouseUp += TextView_PreviewMouseUp;
			PreviewMouseWheel += TextView_PreviewMouseWheel;
			PreviewKeyDown += TextView_PreviewKeyDown;
			IsVisibleChanged += TextView_IsVisibleChanged;

		}

		private void TextView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// QueueLayout does nothing while the control is hidden, so each visibility change asks
			// for a new layout.
			_queueLayoutSubject.OnNext(System.Reactive.Unit.Default);
		}

		private void TextView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_formattedLines.Count == 0)
				return;
			// Copies the selected lines sorted by vertical position, not by selection order, each
			// followed by a newline.
			if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
			{
				var builder = new System.Text.StringBuilder();
				foreach (var line in _selectedLines.OrderBy(p => p.BoundingBox.Top))
				{
					builder.AppendLine(line.Content);
				}
				ClipboardSetTextSafely(builder.ToString());
			}
			else if (e.Key == Key.Up || e.Key == Key.Down)
			{
				if (Keyboard.Modifiers == ModifierKeys.Shift)
				{
					// A multi-line selection made with the mouse is cleared first. This also
					// clears the anchor, so the key press selects nothing and is not marked
					// handled.
					if (_lastKeySelectMove == Key.None && _selectedLines.Count > 1)
					{
						ResetSelectedLines();
					}

					if (_selectedAnchor != null)
					{

						var selectedIndex = Math.Max(0, _formattedLines.IndexOf(_selectedAnchor));

						if (selectedIndex >= 0 && selectedIndex < _formattedLines.Count)
						{
							FormattedLine item = null;
							if (e.Key == Key.Down && _lastKeySelectMove == Key.Up
								|| e.Key == Key.Up && _lastKeySelectMove == Key.Down)
							{
								item = _formattedLines[selectedIndex];

							}
							else
							{
								if (e.Key == Key.Down)
									selectedIndex += 1;
								else if (e.Key == Key.Up)
									selectedIndex -= 1;

								if (selectedIndex < _formattedLines.Count && selectedIndex >= 0)
								{
									item = _formattedLines[selectedIndex];
								}
							}

							// At either end of the list, item stays null, so the selection is
							// unchanged but the key is still recorded and handled.
							if (item != null)
								SetSelectedLineIndexAndAnchor(selectedIndex);
							_lastKeySelectMove = e.Key;
						}
						e.Handled = true;
					}
				}
			}
		}

		/// <summary>
		/// This will set the clipboard as noted by MSDN we should:
		/// When SetText() throws an exception, 
		/// try calling the SetText() method up to 10 times, sleeping 10 milliseconds between calls.If it fails on the 10th try, let the exception through.
		/// </summary>
		/// <param name="text">text to set to clipboard</param>
		private void ClipboardSetTextSafely(string text)
		{
			// Each failed attempt is followed by a 10 ms sleep on the calling thread, and a
			// success breaks out before sleeping. Exceptions are caught on all ten attempts, so
			// after ten failures the method returns without throwing.
			for (int i = 0; i < 10; i++)
			{
				try
				{
					Clipboard.SetText(text);
					break;
				}
				catch (Exception)
				{
				}
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Selects as a click with these modifiers would; selected must be a valid index, because
		/// HandleLineSelection indexes _formattedLines directly.
		/// </summary>
		public void ForceSelectLine(int selected, ModifierKeys modifier)
		{
			HandleLineSelection(selected, modifier);
		}

		/// <summary>
		/// Grabs the text offset that was clicked on.
		/// </summary>
		private void TextView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.Source == _vertScrollBar)
				return;
			var mousePos = e.GetPosition(this);
			// Mouse Y is in view coordinates; adding ViewportTop turns it into the content
			// coordinates that the line bounding boxes use.
			var selected = FindLineIndexContainingYPos(mousePos.Y + ViewportTop);
			// A result of -1 (no lines, or a point past the last line) ignores the click.
			if (selected > -1)
			{
				HandleLineSelection(selected, Keyboard.Modifiers);
				_lastKeySelectMove = Key.None;
			}
		}

		private void TextView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Delta is positive when the wheel rolls away from the user, so subtracting it moves
			// toward the top. The ScrollBar keeps Value between Minimum and Maximum before
			// UpdateScrollOffset copies it.
			_vertScrollBar.Value -= e.Delta;
			UpdateScrollOffset();
		}

		private void HandleLineSelection(int selected, ModifierKeys modifierKeys)
		{

			// Ctrl toggles one line and leaves the others alone; the anchor moves only when that
			// line becomes selected.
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
				SetSelectedRange(selected);
			}
			else
			{
				// With no modifier, a click on an unselected line leaves only that line selected
				// and anchored. A click on a selected line clears the whole selection, even if
				// other lines were selected, and drops the anchor.
				var wasSelected = _formattedLines[selected].IsSelected;
				ResetSelectedLines();
				SetSelectedLineIndex(selected, !wasSelected);
				if (wasSelected)
				{
					_selectedAnchor = null;
				}
				else
				{
					_selectedAnchor = _formattedLines[selected];
				}
			}
			HasSelected = _selectedLines.Count != 0;
		}

		private void SetSelectedRange(int selectedIdx)
		{
			// Without an anchor, a Shift-click does nothing.
			if (_selectedAnchor == null)
			{
				return;
			}

			// Lines are cleared one at a time rather than through ResetSelectedLines, so the
			// anchor survives.
			for (var i = 0; i < _formattedLines.Count; ++i)
			{
				SetSelectedLineIndex(i, false);
			}

			var anchorIdx = _formattedLines.IndexOf(_selectedAnchor);

			var min = Math.Min(anchorIdx, selectedIdx);
			var max = Math.Max(anchorIdx, selectedIdx);

			for (var i = min; i <= max; ++i)
			{
				SetSelectedLineIndex(i, true);
			}
		}

		/// <summary>
		/// Gives this control the keyboard focus.
		/// </summary>
		void TextView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			Focus();
		}

		/// <summary>
		/// This is handles the scroll bar updating.
		/// </summary>
		private void UpdateScrollOffset()
		{
			// Truncates the double scroll value to whole pixels.
			ViewportTop = (int)_vertScrollBar.Value;
		}

		private void ResetSelectedLines()
		{
			foreach (var line in _selectedLines)
			{
				line.IsSelected = false;
			}

			// Each selected item's Source is told false through SelectedValuePath before the
			// anchor and both lists are cleared.
			foreach (var data in SelectedLines)
			{
				SetLineDataSelected(data, false);
			}

			_selectedAnchor = null;
			_selectedLines.Clear();
			SelectedLines.Clear();
		}

		private void SetSelectedLineIndex(int lineIdx, bool selected)
		{
			// Out-of-range indexes are ignored, and nothing happens when the state already
			// matches, so neither list gets duplicates.
			if (lineIdx >= _formattedLines.Count || lineIdx < 0)
				return;
			if (_formattedLines[lineIdx].IsSelected != selected)
			{
				_formattedLines[lineIdx].IsSelected = selected;
				// _textItems holds the items _formattedLines was built from, in the same order, so
				// each line maps to the item at its own index.
				SetLineDataSelected(_textItems.ElementAt(lineIdx).Source, selected);
				if (selected)
				{
					_selectedLines.Add(_formattedLines[lineIdx]);
					SelectedLines.Add(_textItems.ElementAt(lineIdx).Source);
				}
				else
				{
					_selectedLines.Remove(_formattedLines[lineIdx]);
					SelectedLines.Remove(_textItems.ElementAt(lineIdx).Source);
				}
			}
		}

		private void SetSelectedLineIndexAndAnchor(int index)
		{
			var item = _formattedLines[index];
			// Toggles rather than sets, so moving onto a selected line deselects it; the anchor
			// follows either way.
			SetSelectedLineIndex(index, !item.IsSelected);
			_selectedAnchor = item;
		}

		private void SetLineDataSelected(object dataBindingSource, bool isSelected)
		{
			if (dataBindingSource != null && !string.IsNullOrEmpty(SelectedValuePath))
			{
				// Uses reflection to find the property named by SelectedValuePath on the Source.
				// Convert.ChangeType turns the bool into that property's type, so a string
				// property gets "True". Nothing is set when there is no Source, the path is empty,
				// or no such property exists.
				var prop = dataBindingSource.GetType().GetProperty(SelectedValuePath);
				if (prop != null)
					prop.SetValue(dataBindingSource, Convert.ChangeType(isSelected, prop.PropertyType), null);
			}
		}

		/// <summary>
		/// Revalidates the rendered set of lines against the current dimensions of the view.
		/// </summary>
		private void QueueLayout()
		{
			System.Action action = () =>
			{
				if (!this.IsVisible)
					return;
				//Capture values that can change at unexpected times (i.e. tab changes while we render)
				var width = Math.Max(this.ActualWidth, _outerContainer.ActualWidth);
				var height = this.ActualHeight;
				UpdateVisibleArea(width, height);
				UpdateScrollbar();
			};
			// DataBind priority runs the pass on the UI thread ahead of rendering, even when the
			// throttle's timer calls this method.
			this.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
		}

		private void UpdateScrollbar()
		{
			if (ShowVertScrollbar)
			{
				// Pins the bar to the right edge of the control.
				Canvas.SetLeft(_vertScrollBar, this.ActualWidth - _vertScrollBar.ActualWidth);
				_vertScrollBar.Height = this.ActualHeight;
				// Maximum is the total height minus the visible height: (100 + 2) * 16 = 1632 with
				// a 400-pixel view gives 1232, the largest ViewportTop the bar can reach.
				_vertScrollBar.Maximum = _desiredTotalHeight - this.ActualHeight;
				_vertScrollBar.ViewportSize = this.ActualHeight;
			}
			_vertScrollBar.Visibility = ShowVertScrollbar ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Calculates the effective width and height of the viewport and tells each
		/// line to update its visual representation with the given width and height.
		/// </summary>
		/// <param name="effectiveViewportWidth">The effective width of the viewport.</param>
		/// <param name="effectiveViewportHeight">The effective height of the viewport.</param>
		private void UpdateVisibleArea(double effectiveViewportWidth, double effectiveViewportHeight)
		{
			// The area is in content coordinates, starting ViewportTop pixels down, and the
			// content layer moves up by the same amount so those lines appear at the top of the
			// view.
			var area = new Rect(0, ViewportTop, effectiveViewportWidth, effectiveViewportHeight);
			Canvas.SetTop(_contentLayer, -ViewportTop);
			foreach (FormattedLine line in _formattedLines)
			{
				line.SetVisibleArea(area);
			}
			_contentLayer.SetTextLines(_formattedLines);
			// Runs after every line has received the area, because it reads each line's Visible
			// flag.
			UpdateVisibleLines();
		}

		public double GetYPositionFromLine(int line)
		{
			if (_formattedLines.Count == 0)
				return 0;
			// Clamped: an index past the end returns the last line's top, and zero or less returns
			// 0.
			if (line > _formattedLines.Count - 1)
				return _formattedLines.Last().BoundingBox.Top;
			else if (line <= 0)
				return 0;
			return _formattedLines[line].BoundingBox.Top;
		}

		private int FindLineIndexContainingYPos(double y)
		{
			if (_formattedLines.Count == 0)
			{
				return -1;
			}
			else if (y < ViewportTop)
			{
				return 0;
			}
			else if (y >= _formattedLines[_formattedLines.Count - 1].BoundingBox.Bottom)
			{
				return -1;
			}

			// Upper-bound binary search: lo ends on the first index whose top is greater than y.
			// With tops 0, 16 and 32, y = 20 returns 2, while a y inside the last line leaves lo
			// at Count and returns -1.
			int lo = 0;
			int hi = _formattedLines.Count;
			while (lo < hi)
			{
				int m = (lo + hi) / 2;
				if (y < _formattedLines[m].BoundingBox.Top)
				{
					hi = m;
				}
				else
				{
					lo = m + 1;
				}
			}
			if (lo == _formattedLines.Count)
			{
				return -1;
			}
			return lo;
		}

		private void UpdateVisibleLines()
		{
			_firstVisibleLineIndex = -1;
			_lastVisibleLineIndex = -1;
			for (var i = 0; i < _formattedLines.Count; ++i)
			{
				// Only lines with a Source count, so the result spans the outermost visible lines
				// that have data, and lines between them may still be invalid.
				if (_formattedLines[i].IsValidLine && _formattedLines[i].Visible)
				{
					if (_firstVisibleLineIndex == -1)
					{
						_firstVisibleLineIndex = i;
					}
					_lastVisibleLineIndex = i;
				}
			}
		}

		#endregion

		#region Peers Support

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// Exposes the control to UI Automation clients through TextViewAutomationPeer.
			return new TextViewAutomationPeer(this);
		}

		#endregion
	}

}
