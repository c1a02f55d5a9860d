/*
 * Lays out the main text of LogLabelControl through a TextBlock bound to the owner's Text
 * property, sized from its DesiredSize and placed after the icon. Connecting creates the TextBlock
 * once and inserts it among the owner's children at z-index 0; disconnecting removes it while
 * keeping it for a later connect.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SourceTree.View.Controls
{
    public class LogLabelTextPart : LogLabelPart
    {
        internal TextBlock _textControl;

        public LogLabelTextPart(LogLabelControl owner) : base(owner) { }

        public Brush Foreground
        {
            get { return _textControl.Foreground; }
            set { _textControl.Foreground = value; }
        }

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

        /// <summary>
        /// Example: with the icon connected at Left 0 and Width 16 the text starts at 21, and with
        /// the icon disconnected it starts at 0. Top is always 1 rather than centred.
        /// </summary>
        protected override Point Arrange()
        {
            // handle the case where the image is not displayed at all
            var imagePart = this.Parent.ImagePart;
            var margin = imagePart.Left + imagePart.Width + 5;
            if (!imagePart.IsConnected)
            {
                margin = 0;
            }

            return new Point(margin, 1);
        }

        protected override void OnConnected()
        {
            AddTextControl();

            this.Parent.InsertChildSorted(this._textControl);
        }

        protected override void OnDisconnected()
        {
            this.Parent.Children.Remove(_textControl);
        }

        public override UIElement Element => this._textControl;

        /// <summary>
        /// Returns early when the TextBlock exists, so reconnecting reuses the same control and
        /// binding.
        /// </summary>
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
            // The owning control is the binding source, so the text follows Text without any
            // DataContext.
            var textBinding = new Binding();
            textBinding.Source = this.Parent;
            textBinding.Path = new PropertyPath(LogLabelControl.TextProperty);
            _textControl.SetBinding(TextBlock.TextProperty, textBinding);
        }
    }
}
