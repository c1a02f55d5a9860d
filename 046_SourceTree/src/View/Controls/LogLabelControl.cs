/*
 * Draws a rounded label with an icon, a main text and an optional annotation text, each laid out
 * by a LogLabelPart that caches its own size and position. The two text parts host TextBlock
 * children in Children, bound to Text and Annotation, while the icon is drawn directly in
 * OnRender. Layout keeps a set order: MeasureOverride clears every part cache, measures the hosted
 * TextBlocks, then reads the part extents; ArrangeOverride clears only positions and places the
 * TextBlocks. OnRender draws the backgrounds beneath the children and disconnects the annotation
 * part when Annotation is empty; setting Annotation again reconnects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceTree.View.Controls
{
    public class LogLabelControl : FrameworkElement
    {
        /// <summary>
        /// Created on first read with this control as visual parent; VisualChildrenCount and
        /// GetVisualChild expose it, so elements added here take part in this control's layout and
        /// rendering.
        /// </summary>
        private UIElementCollection _children;

        /// <summary>
        /// OnRender replaces this brush with a frozen one whenever its colour no longer matches
        /// Background; the one made in the constructor uses whatever Background holds at that
        /// point.
        /// </summary>
        private SolidColorBrush _backgroundBrush;
        private SolidColorBrush _annotationBackgroundBrush;
        private System.Windows.Media.Pen _borderPen;

        // Parts
        private LogLabelImagePart _imagePart;
        private LogLabelTextPart _labelPart;
        private LogLabelTextAnnotationPart _labelAnnotationPart;

        public UIElementCollection Children => _children ?? (_children = new UIElementCollection(this, null));

        /// <summary>
        /// Both TextBlocks get z-index 0, so connecting the label before the annotation puts the
        /// label's TextBlock first in Children; connecting the image part only sets its flag.
        /// </summary>
        public LogLabelControl()
        {
            // Initalize parts
            LabelPart.Connect();
            ImagePart.Connect();
            LabelAnnotationPart.Connect();

            // Initalize style resources
            _backgroundBrush = new SolidColorBrush(Background);
            _annotationBackgroundBrush = new SolidColorBrush(AnnotationBackground);

            _borderPen = new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb(255, 204, 204, 204)), 1);
            _borderPen.Freeze();
            Loaded += LogLabelControl_Loaded;
            Unloaded += LogLabelControl_Unloaded;
        }

        private void LogLabelControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var mainWindow = System.Windows.Application.Current.MainWindow as SourceTree.UI.Theme.Wpf.Controls.PerMonitorDpiWindow;
            if (mainWindow != null)
            {
                mainWindow.DPIChanged -= DpiWindow_DPIChanged;
            }
        }

        private void LogLabelControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removes itself, so only the first Loaded subscribes to DPIChanged, and Unloaded
            // removes that subscription.
            Loaded -= LogLabelControl_Loaded;
            var mainWindow = System.Windows.Application.Current.MainWindow as SourceTree.UI.Theme.Wpf.Controls.PerMonitorDpiWindow;
            if (mainWindow != null)
            {
                mainWindow.DPIChanged += DpiWindow_DPIChanged;
            }
        }

        /// <summary>
        /// We need to explicitly know when the DPI changes when bound to an Image
        /// since WPF isn't notifiying us that the image changed.
        /// </summary>
        void DpiWindow_DPIChanged(double dpi, SourceTree.UI.Theme.Wpf.Controls.PerMonitorDpiWindow sender)
        {
            // GetBindingExpression returns null when Icon is set directly rather than bound, and
            // the call is then skipped.
            GetBindingExpression(IconProperty)?.UpdateTarget();
        }

        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(string), typeof(LogLabelControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public Color Background
        {
            get { return (Color)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Color), typeof(LogLabelControl), new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        public Color AnnotationBackground
        {
            get { return (Color)GetValue(AnnotationBackgroundProperty); }
            set { SetValue(AnnotationBackgroundProperty, value); }
        }
        public static readonly DependencyProperty AnnotationBackgroundProperty =
            DependencyProperty.Register("AnnotationBackground", typeof(Color), typeof(LogLabelControl), new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LogLabelControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string Annotation
        {
            get { return (string)GetValue(AnnotationProperty); }
            set { SetValue(AnnotationProperty, value); }
        }
        public static readonly DependencyProperty AnnotationProperty =
            DependencyProperty.Register("Annotation", typeof(string), typeof(LogLabelControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, Annotation_PropertyChanged));
        /// <summary>
        /// Any non-null value, an empty string included, reconnects a part that OnRender
        /// disconnected; an empty value is disconnected again at the next render. The field is read
        /// directly because the constructor has already created the part through
        /// LabelAnnotationPart.
        /// </summary>
        private static void Annotation_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LogLabelControl labelControl = (LogLabelControl)obj;
            if (e.NewValue != null && !labelControl._labelAnnotationPart.IsConnected)
            {
                labelControl._labelAnnotationPart.Connect();
            }
        }

        public LogLabelImagePart ImagePart => _imagePart ?? (_imagePart = new LogLabelImagePart(this));

        public LogLabelTextPart LabelPart => _labelPart ?? (_labelPart = new LogLabelTextPart(this));

        public LogLabelTextAnnotationPart LabelAnnotationPart => _labelAnnotationPart ?? (_labelAnnotationPart = new LogLabelTextAnnotationPart(this));

        private IEnumerable<LogLabelPart> PartsAffectingSize
        {
            get
            {
                yield return ImagePart;
                yield return LabelPart;
                yield return LabelAnnotationPart;
            }
        }

        /// <summary>
        /// Tallest part, disconnected ones included; the image part always reports 16, so this is
        /// at least 16. Reading it measures any part whose size is not cached.
        /// </summary>
        public double ContentHeight => PartsAffectingSize.Max(part => part.Height);

        protected override int VisualChildrenCount => Children.Count;

        /// <summary>
        /// Inserts before the first child with a strictly greater z-index, so equal z-indexes keep
        /// insertion order: with children at [0, 0, 2], a new child at 1 or at 0 lands at index 2.
        /// Null entries are skipped, and with no greater child it appends.
        /// </summary>
        public void InsertChildSorted(UIElement child)
        {
            var children = Children;
            var childZIndex = Panel.GetZIndex(child);

            for (int i = 0; i < children.Count; i++)
            {
                var c = children[i];
                if (c == null)
                {
                    continue;
                }

                if (Panel.GetZIndex(c) > childZIndex)
                {
                    children.Insert(i, child);
                    return;
                }
            }

            children.Add(child);
        }

        protected override Visual GetVisualChild(int index)
        {
            return Children[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;

            var partsAffectingSize = PartsAffectingSize.ToArray();

            foreach (var part in partsAffectingSize)
            {
                // Clears every cached size and position, then measures the connected TextBlocks so
                // their DesiredSize is current before a text part's Measure reads it.
                part.InvalidateMeasure();
                part.InvalidateArrange();

                if (part.IsConnected)
                {
                    part.Element?.Measure(availableSize);
                }
            }

            // This has to be a separate pass, because reading the image part's Top computes
            // ContentHeight from the label and annotation heights, so every TextBlock must be
            // measured first.
            foreach (var part in partsAffectingSize)
            {
                width = Math.Max(width, part.Left + part.Width);
                height = Math.Max(height, part.Top + part.Height);
            }

            // Example: icon at 0 width 16, label at 21 width 40 and annotation at 71 width 30 give
            // a width of 101, returned as 102.
            return new Size(width + 1, height + 1);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var partsAffectingSize = PartsAffectingSize.ToArray();

            foreach (var part in partsAffectingSize)
            {
                // Only positions are cleared; sizes cached during MeasureOverride stay for Bounds.
                part.InvalidateArrange();
            }

            foreach (var part in partsAffectingSize.Where(p => p.IsConnected))
            {
                part.Element?.Arrange(part.Bounds);
            }

            return finalSize;
        }

        private SolidColorBrush _backgroundGreyBrush = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
        /// <summary>
        /// What is drawn here sits beneath the visual children, so the TextBlocks appear over these
        /// backgrounds.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Colours are compared at each render instead of tracking property changes.
            if (_backgroundBrush.Color != Background)
            {
                _backgroundBrush = new SolidColorBrush(Background);
                _backgroundBrush.Freeze();
            }

            if (_annotationBackgroundBrush.Color != AnnotationBackground)
            {
                _annotationBackgroundBrush = new SolidColorBrush(AnnotationBackground);
                _annotationBackgroundBrush.Freeze();
            }

            drawingContext.DrawRoundedRectangle(_backgroundGreyBrush, _borderPen, new Rect(0.5, 1.5, RenderSize.Width + 4, RenderSize.Height - 3), 2, 2);
            // Coloured fill behind the icon only, ImagePart.Width + 2 = 18 units wide.
            drawingContext.DrawRoundedRectangle(_backgroundBrush, null, new Rect(0.5, 1.5, ImagePart.Width + 2, RenderSize.Height - 3), 2, 2);

            if (!string.IsNullOrEmpty(Annotation))
            {
                // Runs from 3.5 left of the annotation text to the outer frame's right edge: with
                // Left 71 and width 102 it starts at 67.5 with width 39, ending at 106.5 like the
                // frame (0.5 + 102 + 4).
                drawingContext.DrawRoundedRectangle(_annotationBackgroundBrush, _borderPen, new Rect(LabelAnnotationPart.Left - 3.5, 1.5, RenderSize.Width - LabelAnnotationPart.Left + 8, RenderSize.Height - 3), 2, 2);
            }
            else if (LabelAnnotationPart.IsConnected)
            {
                // Takes the annotation TextBlock out of Children; Annotation_PropertyChanged
                // reconnects it for a non-null value.
                LabelAnnotationPart.Disconnect();
            }

            foreach (var part in PartsAffectingSize)
            {
                // Only the image part draws here; the text parts keep the empty base Render
                // because their text comes from the TextBlock children.
                part.Render(drawingContext);
            }
        }
    }
}
