/*
 * Draws a narrow overview strip for two TextViews shown side by side. Two gray bars at x 12 and x
 * 40 stand for the left and right files, scaled to their real line counts. Removed and Added marks
 * are laid over the bars, and a rounded lasso outlines the part of each file that is currently
 * visible. OnRender runs UpdateFileSizes first, which stores the bar tops and heights that the
 * mouse handlers later use to turn a click into a line. Wheel, click and drag all set both views'
 * ViewportTop to the same value, so the two files always scroll together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public class SideBySideDiffViewer : FrameworkElement
    {
        private double EffectiveHeight
        {
            // The 20 px subtracted here leaves the 10 px top and bottom margins used as starting
            // offsets in UpdateFileSizes.
            get { return this.ActualHeight - 20.0; }
        }

        /// <summary>
        /// Set on the first mouse move; that first move forces one extra redraw.
        /// </summary>
        private bool _loadedHack;
        public static readonly DependencyProperty LeftTextViewProperty =
            DependencyProperty.Register(
                "LeftTextView",
                typeof(TextView),
                typeof(SideBySideDiffViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public TextView LeftTextView
        {
            get { return (TextView)GetValue(LeftTextViewProperty); }
            set
            {
                // This hooks the wheel only when the property is set from code, because bindings
                // and XAML go through SetValue and skip this setter. The Loaded handler hooks both
                // views as well.
                if (value != null)
                {
                    value.PreviewMouseWheel += SideBySideDiffViewer_MouseWheel;
                }
                SetValue(LeftTextViewProperty, value);
                this.InvalidateVisual();
            }
        }

        public static readonly DependencyProperty RightTextViewProperty =
            DependencyProperty.Register(
                "RightTextView",
                typeof(TextView),
                typeof(SideBySideDiffViewer),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    OnRightTextChanged));

        public TextView RightTextView
        {
            get { return (TextView)GetValue(RightTextViewProperty); }
            set
            {
                if (value != null)
                {
                    value.PreviewMouseWheel += SideBySideDiffViewer_MouseWheel;
                }
                SetValue(RightTextViewProperty, value);
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Each Removed or Added entry in this list is drawn as a mark on the strip; any other
        /// modification kind is ignored, and a null list draws no marks.
        /// </summary>
        public static readonly DependencyProperty DiffChangesProperty =
            DependencyProperty.Register(
                "DiffChanges",
                typeof(IList<IDiffLine>),
                typeof(SideBySideDiffViewer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public IList<IDiffLine> DiffChanges
        {
            get { return (IList<IDiffLine>)GetValue(DiffChangesProperty); }
            set { SetValue(DiffChangesProperty, value); }
        }

        private static void OnRightTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (SideBySideDiffViewer)d;
            // Only the right view gets the delayed redraw on Loaded.
            if (e.NewValue is TextView textView)
            {
                textView.Loaded += view.TextView_Loaded;
            }
        }

        private readonly Pen _lassoPen;

        public SideBySideDiffViewer()
        {
            this._lassoPen = new Pen(new SolidColorBrush(Color.FromArgb(255, 107, 107, 107)), 2);
            this.MouseDown += SideBySideDiffViewer_MouseDown;
            this.MouseMove += SideBySideDiffViewer_MouseMove;
            this.MouseUp += SideBySideDiffViewer_MouseUp;
            this.MouseWheel += SideBySideDiffViewer_MouseWheel;

            this._addedBrush = new SolidColorBrush(Color.FromArgb(255, 221, 255, 221));
            this._removedBrush = new SolidColorBrush(Color.FromArgb(255, 254, 232, 233));
            this._fileSizeBrush = new SolidColorBrush(Color.FromArgb(255, 204, 204, 204));
            this._addedBrush.Freeze();
            this._removedBrush.Freeze();
            this._fileSizeBrush.Freeze();

            this.Loaded += SideBySideDiffViewer_Loaded;
        }

        private void SideBySideDiffViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Both views must be assigned before Loaded fires, or this line throws. Handling
            // PreviewMouseWheel lets the strip scroll the two views before either view handles the
            // wheel itself.
            LeftTextView.PreviewMouseWheel += SideBySideDiffViewer_MouseWheel;
            RightTextView.PreviewMouseWheel += SideBySideDiffViewer_MouseWheel;
        }

        public void TextView_Loaded(object sender, RoutedEventArgs e)
        {
            // The redraw runs on the UI thread through the Dispatcher 200 ms after the view loads,
            // because InvalidateVisual cannot be called from the thread-pool task.
            Task.Run(async () =>
            {
                await Task.Delay(200);
                Dispatcher.Invoke(() =>
                {
                    this.InvalidateVisual();
                });
            });
        }

        private bool _mouseDown;
        private bool _startedOnLeftSideScroll;
        private double _leftFileTop;
        private double _rightFileTop;

        private void SideBySideDiffViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            this._startedOnLeftSideScroll = true;
            // Half the wheel delta is used as a pixel offset, so a standard 120-unit notch moves
            // both views by 60 px; a positive delta scrolls up.
            LeftTextView.ViewportTop -= (int)(e.Delta * 0.5f);
            RightTextView.ViewportTop -= (int)(e.Delta * 0.5f);

            // Viewports are clamped at 0 so scrolling cannot go above the first line. There is no
            // lower clamp here.
            LeftTextView.ViewportTop = Math.Max(0, LeftTextView.ViewportTop);
            RightTextView.ViewportTop = Math.Max(0, RightTextView.ViewportTop);
            // Marking the event handled stops the views from also scrolling themselves by their
            // own amount.
            e.Handled = true;
            this.InvalidateVisual();
        }

        private void SideBySideDiffViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);
            // A press on the left half of the strip maps the pointer against the left bar, and a
            // press on the right half maps it against the right bar. The choice holds for the
            // whole drag.
            this._startedOnLeftSideScroll = p.X < ActualWidth / 2.0;
            UpdateOutline(p);
            // Capturing the mouse keeps the move events coming while dragging outside the strip,
            // until MouseUp releases it.
            Mouse.Capture(this);
            _mouseDown = true;
            e.Handled = true;
        }

        private void SideBySideDiffViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this._loadedHack)
            {
                _loadedHack = true;
                this.InvalidateVisual();
            }
            if (_mouseDown)
            {
                UpdateOutline(e.GetPosition(this));
                e.Handled = true;
            }
        }

        private void SideBySideDiffViewer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            this._mouseDown = false;
            e.Handled = true;
        }

        private void UpdateOutline(Point p)
        {
            TextView targetView = null;
            double ratio = 0;
            int targetLine = 0;
            if (this._startedOnLeftSideScroll)
            {
                targetView = LeftTextView;
                ratio = Math.Min(Math.Max(0, p.Y - this._leftFileTop), this._leftFileHeight) / this._leftFileHeight;
                targetLine = Math.Min(Math.Max(0, (int)(ratio * LeftTextView.Text.Count())), LeftTextView.Text.Count() - 1);
            }
            else
            {
                targetView = RightTextView;
                ratio = Math.Min(Math.Max(0, p.Y - this._rightFileTop), this._rightFileHeight) / this._rightFileHeight;
                targetLine = Math.Min(Math.Max(0, (int)(ratio * RightTextView.Text.Count())), RightTextView.Text.Count() - 1);
            }
            // The target line is placed one third of the strip's own height below the viewport
            // top, clamped at 0. Both views then get that same top, measured in the chosen view.
            var viewTargetY = (int)(targetView.GetYPositionFromLine(targetLine) - ActualHeight / 3.0);
            viewTargetY = Math.Max(0, viewTargetY);
            LeftTextView.ViewportTop = viewTargetY;
            RightTextView.ViewportTop = viewTargetY;
            this.InvalidateVisual();
        }

        private readonly SolidColorBrush _addedBrush;
        private readonly SolidColorBrush _removedBrush;
        private readonly SolidColorBrush _fileSizeBrush;
        private double _leftFileHeight;
        private double _rightFileHeight;

        private void UpdateFileSizes()
        {
            // Only items with a Source count, so placeholder rows that pad one side of a diff are
            // left out.
            var leftCount = LeftTextView.Text.Where(p => p.Source != null).Count();
            var rightCount = RightTextView.Text.Where(p => p.Source != null).Count();
            var total = Math.Max(leftCount, rightCount);

            double offsetStart = 10;
            double offsetEnd = 10;
            // The longer file fills EffectiveHeight and the shorter one is centered against it.
            // For example, with EffectiveHeight 400, left 300 and right 200, the total is 300. The
            // right offset becomes 10 + (100/300)·400/2 ≈ 76.67 and the right height ≈ 266.67,
            // while the left bar runs from 10 with height 400.
            if (leftCount != rightCount)
            {
                if (leftCount == total)
                {
                    offsetEnd += ((double)(leftCount - rightCount) / total) * this.EffectiveHeight / 2;
                }
                else
                {
                    offsetStart += ((double)(rightCount - leftCount) / total) * this.EffectiveHeight / 2;
                }
            }
            var leftHeight = ((double)leftCount / total) * this.EffectiveHeight;
            var rightHeight = ((double)rightCount / total) * this.EffectiveHeight;
            // Tops are floored and bottoms ceiled to whole pixels. In the example, the right bar
            // becomes top 76 and height ceil(343.33) − 76 = 268.
            this._leftFileTop = Math.Floor(offsetStart);
            this._rightFileTop = Math.Floor(offsetEnd);
            this._leftFileHeight = Math.Ceiling(offsetStart + leftHeight) - _leftFileTop;
            this._rightFileHeight = Math.Ceiling(offsetEnd + rightHeight) - _rightFileTop;
        }

        private void DrawOutlineChanges(DrawingContext drawingContext)
        {
            var nbLinesLeft = LeftTextView.Text.Where(p => p.Source != null).Count()
                ;
            var nbLinesRight = RightTextView.Text.Where(p => p.Source != null).Count();
            var total = Math.Max(nbLinesLeft, nbLinesRight);
            // Each mark is one file line's share of the height, truncated to whole pixels, plus 1
            // px. For example, 400 px over 800 lines gives 0 + 1, so even a single line stays
            // visible.
            var leftModLineHeight = (int)(this.EffectiveHeight / nbLinesLeft);
            var rightModLineHeight = (int)(this.EffectiveHeight / nbLinesRight);
            foreach (var l in this.DiffChanges ?? Enumerable.Empty<IDiffLine>())
            {
                var modSize = (int)(((double)l.Line / total) * this.EffectiveHeight);
                if (l.Modification == DiffModification.Removed)
                {
                    // Removed lines are marked on the left bar, and Added lines on the right bar.
                    drawingContext.DrawRectangle(this._removedBrush,
                        null,
                        new Rect(12,
                                 modSize + (int)_leftFileTop,
                                 16,
                                 leftModLineHeight + 1));
                }
                else if (l.Modification == DiffModification.Added)
                {
                    drawingContext.DrawRectangle(this._addedBrush,
                        null,
                        new Rect(
                            40,
                            modSize + (int)_rightFileTop,
                            16,
                            rightModLineHeight + 1));
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn until both views and their Text collections exist.
            if (LeftTextView == null
                || RightTextView == null
                || LeftTextView.Text == null
                || RightTextView.Text == null)
            {
                return;
            }

            this.UpdateFileSizes();

            var nbLinesLeft = LeftTextView.Text.Where(p => p.Source != null).Count();
            var nbLinesRight = RightTextView.Text.Where(p => p.Source != null).Count();
            var total = Math.Max(nbLinesLeft, nbLinesRight);

            // Draw file size bars
            drawingContext.DrawRectangle(
                this._fileSizeBrush, null, new Rect(12, this._leftFileTop, 16, this._leftFileHeight));
            drawingContext.DrawRectangle(
                this._fileSizeBrush, null, new Rect(40, this._rightFileTop, 16, this._rightFileHeight));

            // The visible line range is converted to strip coordinates on the same scale as the
            // bars, floored and ceiled, and clamped to the bar. For example, a top line of 30 out
            // of 300 at 400 px gives 40 + 10 = 50.
            double leftVisibleStart = Math.Max(Math.Floor(((double)LeftTextView.VisibleTopLine / total) * this.EffectiveHeight + _leftFileTop), _leftFileTop);
            double leftVisibleEnd = Math.Min(Math.Ceiling(((double)LeftTextView.VisibleBottomLine / total) * this.EffectiveHeight + _leftFileTop), _leftFileTop + this._leftFileHeight);
            double rightVisibleStart = Math.Max(Math.Floor(((double)RightTextView.VisibleTopLine / total) * this.EffectiveHeight + _rightFileTop), _rightFileTop);
            double rightVisibleEnd = Math.Min(Math.Ceiling(((double)RightTextView.VisibleBottomLine / total) * this.EffectiveHeight + _rightFileTop), _rightFileTop + this._rightFileHeight);

            var lasso = DrawFileViewLasso(leftVisibleStart, leftVisibleEnd - leftVisibleStart, rightVisibleStart, rightVisibleEnd - rightVisibleStart);

            // Drawing order puts the bars first, then the change marks, then the lasso on top of
            // both.
            DrawOutlineChanges(drawingContext);
            drawingContext.DrawGeometry(null, this._lassoPen, lasso);
        }

        /// <summary>
        /// Builds one closed outline: a rounded box around the left visible window (x 8 to 32),
        /// slanted connectors from x 32 to 36, and a rounded box around the right window (x 36 to
        /// 60).
        /// </summary>
        private static Geometry DrawFileViewLasso(double leftTop, double leftHeight, double rightTop, double rightHeight)
        {
            var g = new StreamGeometry();

            // The corner radius is at most 4 px and at most half the window height, so a 6 px
            // window gets radius 3 and its top and bottom corners meet without crossing.
            double maxLeftRadius = Math.Min(4, leftHeight * 0.5);
            double maxRightRadius = Math.Min(4, rightHeight * 0.5);

            var leftBottom = leftTop + leftHeight;
            var rightBottom = rightTop + rightHeight;

            using (StreamGeometryContext sgc = g.Open())
            {
                // Top start
                sgc.BeginFigure(new Point(32, leftTop), true, true);

                // Top connecting line
                sgc.LineTo(new Point(36, rightTop), true, true);
                sgc.LineTo(new Point(56, rightTop), true, true);
                sgc.QuadraticBezierTo(new Point(60, rightTop), new Point(60, rightTop + maxRightRadius), true, true);

                // Right side down
                sgc.LineTo(new Point(60, rightBottom - maxRightRadius), true, true);
                sgc.QuadraticBezierTo(new Point(60, rightBottom), new Point(56, rightBottom), true, true);

                // Bottom connecting line
                sgc.LineTo(new Point(36, rightBottom), true, true);
                sgc.LineTo(new Point(32, leftBottom), true, true);

                sgc.LineTo(new Point(12, leftBottom), true, true);
                sgc.QuadraticBezierTo(new Point(8, leftBottom), new Point(8, leftBottom - maxLeftRadius), true, true);

                // Left side up
                sgc.LineTo(new Point(8, leftTop + maxLeftRadius), true, true);
                // The figure is closed, so the left window's top edge is the automatic line from
                // here back to the start at x 32.
                sgc.QuadraticBezierTo(new Point(8, leftTop), new Point(12, leftTop), true, true);
            }
            // Freezing the geometry makes it read-only before DrawGeometry uses it.
            g.Freeze();
            return g;
        }
    }
}
