/*
 * Shows the Annotation string in a TextBlock placed 10 units after the main text and centred
 * vertically in the label. Connecting creates the TextBlock once, bound to the owner's Annotation,
 * and inserts it into the owner's children. Disconnecting removes it but keeps the instance, so
 * the binding survives a later reconnect. Its size is the TextBlock's DesiredSize, which the
 * owner's MeasureOverride updates before reading.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brush = System.Windows.Media.Brush;

namespace SourceTree.Controls
{
    public class LogLabelTextAnnotationPart : LogLabelPart
    {
        internal TextBlock _textControl;

        /// <summary>
        /// Reads and writes the TextBlock directly, so the part must have been connected at least
        /// once.
        /// </summary>
        public Brush Foreground
        {
            get { return _textControl.Foreground; }
            set { _textControl.Foreground = value; }
        }

        public override UIElement Element => _textControl;

        public LogLabelTextAnnotationPart(LogLabelControl owner)
            : base(owner)
        {
        }

        protected override Size Measure()
        {
            if (_textControl != null)
                return new Size(_textControl.DesiredSize.Width, _textControl.DesiredSize.Height);
            else
                return new Size(0, 0);
        }

        protected override Point Arrange()
        {
            LogLabelTextPart text = Parent.LabelPart;
            const int gap = 10;
            double x = text.Left + text.Width + gap;
            return new Point(x, GetCenteredEdge(Parent.ContentHeight, Height));
        }

        protected override void OnConnected()
        {
            AddTextControl();

            Parent.InsertChildSorted(_textControl);
        }

        protected override void OnDisconnected()
        {
            Parent.Children.Remove(_textControl);
        }

        private void AddTextControl()
        {
            if (_textControl != null)
                return;

            _textControl = new TextBlock();
            _textControl.Foreground = Foreground;
            // Fixed at 11 rather than taken from the owner's FontSize.
            _textControl.FontSize = 11.0;
            _textControl.VerticalAlignment = VerticalAlignment.Center;

            UpdateTextBinding();

            Panel.SetZIndex(_textControl, 0);
        }

        internal virtual void UpdateTextBinding()
        {
            _textControl.SetBinding(TextBlock.TextProperty,
                new Binding { Source = Parent, Path = new PropertyPath(LogLabelControl.AnnotationProperty) });
        }
    }
}
