/*
 * Draws a small rounded label made of an icon, a text and an optional annotation, and hosts its
 * own child elements. Three part objects compute cached sizes and positions. The text parts add
 * TextBlock children through InsertChildSorted, while the icon is drawn directly. MeasureOverride
 * resets the parts and measures their elements before reading sizes, ArrangeOverride places
 * elements at the parts' bounds, and OnRender paints the boxes and then each part. Brushes follow
 * the current theme and are rebuilt on theme changes, with subscriptions managed across Loaded and
 * Unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SourceTree.UI.Theme.Wpf.Controls;

namespace SourceTree.Controls
{
    public class LogLabelControl : FrameworkElement
    {
        private UIElementCollection _children;
        /// <summary>
        /// These frozen brushes and the pen are rebuilt by UpdateBrushes; _backgroundBrush is also
        /// rebuilt in OnRender when Background no longer matches its colour.
        /// </summary>
        private SolidColorBrush _backgroundGreyBrush;
        private SolidColorBrush _backgroundBrush;
        private SolidColorBrush _annotationBackgroundBrush;
        private Pen _borderPen;
        /// <summary>
        /// Each part is created on first access through the properties below. The constructor
        /// touches all three, which Annotation_PropertyChanged relies on when it reads
        /// _labelAnnotationPart directly.
        /// </summary>
        private LogLabelImagePart _imagePart;
        private LogLabelTextPart _labelPart;
        private LogLabelTextAnnotationPart _labelAnnotationPart;

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
            "Icon", typeof(string), typeof(LogLabelControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background", typeof(Color), typeof(LogLabelControl),
            new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(LogLabelControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// An empty value hides the annotation: OnRender disconnects its part, and the change
        /// callback reconnects it for any non-null value.
        /// </summary>
        public static readonly DependencyProperty AnnotationProperty = DependencyProperty.Register(
            "Annotation", typeof(string), typeof(LogLabelControl),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, Annotation_PropertyChanged));

        /// <summary>
        /// Copied into the main TextBlock only when that TextBlock is created; the annotation
        /// TextBlock uses a fixed 11.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
            "FontSize", typeof(int), typeof(LogLabelControl),
            new FrameworkPropertyMetadata(11, FrameworkPropertyMetadataOptions.AffectsRender));

        public UIElementCollection Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new UIElementCollection(this, null);
                }

                return _children;
            }
        }

        /// <summary>
        /// The image that should appear at the left of the control
        /// </summary>
        public string Icon
        {
            get { return (string)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The colour of the background
        /// </summary>
        public Color Background
        {
            get { return (Color)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        /// <summary>
        /// The text to be displayed after the icon
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The annotation to be displayed after the text
        /// </summary>
        public string Annotation
        {
            get { return (string)GetValue(AnnotationProperty); }
            set { SetValue(AnnotationProperty, value); }
        }

        /// <summary>
        /// Any non-null value, including an empty string, connects the annotation part so its
        /// TextBlock is back in Children; an empty value is then disconnected again by the next
        /// OnRender.
        /// </summary>
        private static void Annotation_PropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var control = (LogLabelControl)obj;
            if (e.NewValue != null)
            {
                if (!control._labelAnnotationPart.IsConnected)
                {
                    control._labelAnnotationPart.Connect();
                }
            }
        }

        /// <summary>
        /// The size of all text on the label.
        /// </summary>
        public int FontSize
        {
            get { return (int)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        /// <summary>
        /// The section of the control that displays the icon image
        /// </summary>
        public LogLabelImagePart ImagePart
        {
            get { return _imagePart ?? (_imagePart = new LogLabelImagePart(this)); }
        }

        /// <summary>
        /// The section of the control that displays the label text
        /// </summary>
        public LogLabelTextPart LabelPart
        {
            get { return _labelPart ?? (_labelPart = new LogLabelTextPart(this)); }
        }

        /// <summary>
        /// The section of the control that displays the annotation text
        /// </summary>
        public LogLabelTextAnnotationPart LabelAnnotationPart
        {
            get { return _labelAnnotationPart ?? (_labelAnnotationPart = new LogLabelTextAnnotationPart(this)); }
        }

        /// <summary>
        /// The order is fixed as image, text, annotation, which is also the draw order. Each layout
        /// pass loops over it twice so every part is reset before any part reads another's
        /// position.
        /// </summary>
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
        /// Returns the calculated height of the content displayed in this control.
        /// </summary>
        public double ContentHeight => PartsAffectingSize.Max(part => part.Height);

        protected override int VisualChildrenCount => Children.Count;

        private Color _backgroundLightColor = Color.FromArgb(0xFF, 0xF5, 0xF5, 0xF5);
        private Color _backgroundDarkColor = Color.FromArgb(0xFF, 0x36, 0x36, 0x36);

        private Color _textLightColor = Color.FromArgb(0xFF, 0x05, 0x05, 0x05);
        private Color _textDarkColor = Color.FromArgb(0xFF, 0xF5, 0xF5, 0xF5);

        private Color _annotationLightColor = Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
        private Color _annotationDarkColor = Color.FromArgb(0xFF, 0x46, 0x46, 0x46);

        private Color _borderLightColor = Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC);
        private Color _borderDarkColor = Color.FromArgb(0xFF, 0x16, 0x1B, 0x24);

        /// <summary>
        /// The parts are connected before UpdateBrushes runs because setting a text part's
        /// Foreground writes to its TextBlock, which exists only after Connect.
        /// </summary>
        public LogLabelControl()
        {
            LabelPart.Connect();
            ImagePart.Connect();
            LabelAnnotationPart.Connect();

            // This subscribes to a process-wide singleton. The Unloaded handler removes it,
            // otherwise the service keeps the control alive, and Loaded adds it back.
            SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance.CurrentThemeChanged += UpdateBrushes;

            // The theme handler is already attached above, so the first Loaded removes and re-adds
            // it, leaving one subscription.
            Loaded += LogLabelControl_Loaded;
            Unloaded += LogLabelControl_Unloaded;

            UpdateBrushes(null, EventArgs.Empty);
        }


        private void UpdateBrushes(object sender, EventArgs args)
        {
            // Any theme not named exactly "Dark" gets the light colours. Both text parts share one
            // foreground brush.
            if (SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance.CurrentTheme.Name == "Dark")
            {
                _backgroundGreyBrush = new SolidColorBrush(_backgroundDarkColor);
                _backgroundGreyBrush.Freeze();
                _backgroundBrush = new SolidColorBrush(Background);
                _backgroundBrush.Freeze();
                _annotationBackgroundBrush = new SolidColorBrush(_annotationDarkColor);
                _annotationBackgroundBrush.Freeze();
                _borderPen = new Pen(new SolidColorBrush(_borderDarkColor), 1.0);
                _borderPen.Freeze();
                LabelPart.Foreground = new SolidColorBrush(_textDarkColor);
                LabelAnnotationPart.Foreground = LabelPart.Foreground;
            }
            else
            {
                _backgroundGreyBrush = new SolidColorBrush(_backgroundLightColor);
                _backgroundGreyBrush.Freeze();
                _backgroundBrush = new SolidColorBrush(Background);
                _backgroundBrush.Freeze();
                _annotationBackgroundBrush = new SolidColorBrush(_annotationLightColor);
                _annotationBackgroundBrush.Freeze();
                _borderPen = new Pen(new SolidColorBrush(_borderLightColor), 1.0);
                _borderPen.Freeze();
                LabelPart.Foreground = new SolidColorBrush(_textLightColor);
                LabelAnnotationPart.Foreground = LabelPart.Foreground;
            }
        }

        /// <summary>
        /// Detaches both subscriptions and re-arms Loaded so the next load attaches them again. The
        /// DPI event is touched only when the main window is a PerMonitorDpiWindow.
        /// </summary>
        private void LogLabelControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current.MainWindow is PerMonitorDpiWindow dpiWindow)
                dpiWindow.DPIChanged -= DpiWindow_DPIChanged;
            SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance.CurrentThemeChanged -= UpdateBrushes;
            Loaded += LogLabelControl_Loaded;
        }

        /// <summary>
        /// The handler removes itself so the DPI subscription is added once per load; Unloaded adds
        /// it back, with the theme subscription, for the next load.
        /// </summary>
        private void LogLabelControl_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= LogLabelControl_Loaded;
            SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance.CurrentThemeChanged -= UpdateBrushes;
            SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance.CurrentThemeChanged += UpdateBrushes;

            if (Application.Current.MainWindow is PerMonitorDpiWindow dpiWindow)
                dpiWindow.DPIChanged += DpiWindow_DPIChanged;
        }

        /// <summary>
        /// Re-reads Icon from its binding source so a DPI-dependent binding can supply a new image
        /// string. When Icon is not bound, the expression is null and nothing happens.
        /// </summary>
        private void DpiWindow_DPIChanged(double dpi, PerMonitorDpiWindow sender)
        {
            var expression = GetBindingExpression(IconProperty);
            expression?.UpdateTarget();
        }

        /// <summary>
        /// Keeps Children ordered by ZIndex. A child is inserted before the first child with a
        /// strictly greater value, so equal values keep insertion order, and it is appended
        /// otherwise. Example: with ZIndexes 0, 0, 2, a new child with 0 or 1 goes to index 2.
        /// GetVisualChild follows this order, so later children draw on top.
        /// </summary>
        public void InsertChildSorted(UIElement child)
        {
            UIElementCollection children = this.Children;
            int childOrder = Panel.GetZIndex(child);

            for(int i=0; i<children.Count; i++)
            {
                UIElement c = children[i];
                if(c != null && Panel.GetZIndex(c) > childOrder)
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

        /// <summary>
        /// The first loop clears every part's cached size and position and measures connected
        /// elements so their DesiredSize is current. Only then can the second loop read positions,
        /// since the annotation's Left depends on the text's Width and vertical centring depends on
        /// ContentHeight over all parts.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;

            foreach (LogLabelPart part in PartsAffectingSize)
            {
                part.InvalidateMeasure();
                part.InvalidateArrange();

                if (part.IsConnected)
                    part.Element?.Measure(availableSize);
            }

            foreach (LogLabelPart part in PartsAffectingSize)
            {
                width = Math.Max(width, part.Left + part.Width);
                height = Math.Max(height, part.Top + part.Height);
            }

            // Adds 4 to the width and 1 to the height. Example: an icon 16x16 at 0, text 40x14 at
            // (21, 1) and an annotation 30x14 at (71, 1) give width 101 and height 16, so the
            // result is 105x17.
            return new Size(width + 4, height + 1);
        }

        /// <summary>
        /// Only positions are reset; sizes cached during measure are kept. The image part has no
        /// Element, so the null check skips it and it is drawn in OnRender instead. The whole
        /// finalSize is claimed whatever the content size.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            foreach (LogLabelPart part in PartsAffectingSize)
                part.InvalidateArrange();

            foreach (LogLabelPart part in PartsAffectingSize.Where(p => p.IsConnected))
                part.Element?.Arrange(part.Bounds);

            return finalSize;
        }

        /// <summary>
        /// When Annotation is null or empty, the annotation part is disconnected here, which
        /// removes its TextBlock until Annotation_PropertyChanged reconnects it.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Background's AffectsRender flag brings a colour change here; the brush is rebuilt
            // only when its colour differs.
            if (_backgroundBrush.Color != Background)
            {
                _backgroundBrush = new SolidColorBrush(Background);
                _backgroundBrush.Freeze();
            }

            drawingContext.DrawRoundedRectangle(
                _backgroundGreyBrush,
                _borderPen,
                new Rect(0.5, 1.5,
                    RenderSize.Width - 2,
                    RenderSize.Height - 3),
                2, 2);

            // Box behind the icon in the Background colour, ImagePart.Width + 2 wide, which is 18
            // for the fixed 16-wide icon. It is drawn over the outer box without a border.
            drawingContext.DrawRoundedRectangle(
                _backgroundBrush,
                null,
                new Rect(0.5, 1.5,
                    ImagePart.Width + 2,
                    RenderSize.Height - 3),
                2, 2);

            // show a background on the annotation only if it has one
            if (!string.IsNullOrEmpty(Annotation))
            {
                
                // Starts 3.5 left of the annotation text; with Left 71 and render width 105 this
                // gives x 67.5 and width 42.
                drawingContext.DrawRoundedRectangle(
                    _annotationBackgroundBrush,
                    _borderPen,
                    new Rect(LabelAnnotationPart.Left - 3.5, 1.5,
                        RenderSize.Width - LabelAnnotationPart.Left + 8,
                        RenderSize.Height - 3),
                    2, 2);
            }
            else if (LabelAnnotationPart.IsConnected)
                LabelAnnotationPart.Disconnect();

            // Only the image part draws here. The text parts keep the empty base Render because
            // their TextBlocks are visual children drawn by WPF.
            foreach (LogLabelPart part in PartsAffectingSize)
                part.Render(drawingContext);
        }
    }
}
