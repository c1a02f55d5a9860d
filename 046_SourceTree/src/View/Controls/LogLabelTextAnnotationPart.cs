/*
 * Lays out the annotation text of LogLabelControl through a TextBlock bound to the owner's
 * Annotation property. Its size is the TextBlock's DesiredSize, and it sits 10 units right of the
 * end of the label text, centred vertically in ContentHeight. Connecting creates the TextBlock
 * once and inserts it into the owner's children; disconnecting removes it but keeps it for reuse.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SourceTree.View.Controls
{
    public class LogLabelTextAnnotationPart : LogLabelPart
    {
        internal TextBlock _textControl;

        public LogLabelTextAnnotationPart(LogLabelControl owner) : base(owner) { }

        /// <summary>
        /// Needs the part to have been connected at least once, since OnConnected creates the
        /// TextBlock.
        /// </summary>
        public Brush Foreground
        {
            get { return _textControl.Foreground; }
            set { _textControl.Foreground = value; }
        }

        /// <summary>
        /// Gives zero until the TextBlock exists; LogLabelControl.MeasureOverride measures the
        /// TextBlock before this runs, so DesiredSize is current.
        /// </summary>
        protected override Size Measure()
        {
            if (_textControl != null)
            {
                return new Size(_textControl.DesiredSize.Width, _textControl.DesiredSize.Height);
            }
            else
            {
                return new Size(0, 0);
            }
        }

        protected override Point Arrange()
        {
            var textPart = this.Parent.LabelPart;

            // +10 is the magic number for margins
            return new Point(textPart.Left + textPart.Width + 10, LogLabelPart.GetCenteredEdge(this.Parent.ContentHeight, this.Height));
        }

        protected override void OnConnected()
        {
            AddTextControl();

            // Z-index 0 is set in AddTextControl, so the TextBlock goes after the other z-index 0
            // children.
            this.Parent.InsertChildSorted(this._textControl);
        }

        protected override void OnDisconnected()
        {
            this.Parent.Children.Remove(_textControl);
        }

        public override UIElement Element => this._textControl;

        private void AddTextControl()
        {
            if (_textControl != null)
            {
                return;
            }

            this._textControl = new TextBlock();
            this._textControl.Foreground = Brushes.Black;
            this._textControl.FontSize = 11;
            this._textControl.VerticalAlignment = VerticalAlignment.Center;
            UpdateTextBinding();
            Panel.SetZIndex(this._textControl, 0);
        }

        internal virtual void UpdateTextBinding()
        {
            // The owning control is the binding source, so the text follows Annotation without any
            // DataContext.
            var textBinding = new Binding();
            textBinding.Source = this.Parent;
            textBinding.Path = new PropertyPath(LogLabelControl.AnnotationProperty);
            _textControl.SetBinding(TextBlock.TextProperty, textBinding);
        }
    }
}
