/*
 * Shows the Text string in a TextBlock placed 5 units after the icon, or at the left edge when the
 * icon part is disconnected, with a fixed top of 1. Connecting creates the TextBlock once, bound
 * to the owner's Text, and adds it to the owner's children. Disconnecting removes it but keeps it
 * for a later reconnect. Its size is the TextBlock's DesiredSize, which the owner measures before
 * it is read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brush = System.Windows.Media.Brush;

namespace SourceTree.Controls
{
    public class LogLabelTextPart : LogLabelPart
    {
        internal TextBlock _textControl;

        public Brush Foreground
        {
            get { return _textControl.Foreground; }
            set { _textControl.Foreground = value; }
        }

        public override UIElement Element => _textControl;

        public LogLabelTextPart(LogLabelControl owner)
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
            LogLabelImagePart image = Parent.ImagePart;
            const int gap = 5;
            double x = image.Left + image.Width + gap;
            // Example: an icon at 0 with width 16 gives x 21, while a disconnected icon gives 0
            // with no gap.
            if (!image.IsConnected)
                x = 0;
            return new Point(x, 1);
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
            // Copied once at creation; later FontSize changes are not forwarded to the TextBlock.
            _textControl.FontSize = Parent.FontSize;
            _textControl.VerticalAlignment = VerticalAlignment.Center;

            UpdateTextBinding();

            Panel.SetZIndex(_textControl, 0);
        }

        internal virtual void UpdateTextBinding()
        {
            _textControl.SetBinding(TextBlock.TextProperty,
                new Binding { Source = Parent, Path = new PropertyPath(LogLabelControl.TextProperty) });
        }
    }
}
