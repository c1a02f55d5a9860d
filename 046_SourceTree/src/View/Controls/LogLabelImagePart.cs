/*
 * Supplies the icon slot of LogLabelControl: a fixed 16 by 16 size at the left edge, centred
 * vertically in the owner's ContentHeight, with the Icon string converted to an image at each
 * render; an empty Icon disconnects the part.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.View.Controls
{
    public class LogLabelImagePart : LogLabelPart
    {
        public const int IconWidth = 16;
        public const int IconHeight = 16;

        private ImageSource _icon;

        public LogLabelImagePart(LogLabelControl owner) : base(owner) { }

        protected override Size Measure()
        {
            return new Size(LogLabelImagePart.IconWidth, LogLabelImagePart.IconHeight);
        }

        protected override Point Arrange()
        {
            return new Point(0, LogLabelPart.GetCenteredEdge(Parent.ContentHeight, Height));
        }

        public override void Render(DrawingContext context)
        {
            EnsureIconsUpdated();
            // Example: Left 0 and Top 0 draw at (2, 1); the int casts keep the image on whole
            // units.
            var r = new Rect((int)(Left + 2), (int)(Top + 1), LogLabelImagePart.IconWidth, LogLabelImagePart.IconHeight);
            context.DrawImage(_icon, r);
        }

        private void EnsureIconsUpdated()
        {
            if (!String.IsNullOrEmpty(Parent.Icon))
            {
                var converter = new ImageSourceConverter();
                _icon = converter.ConvertFromString(Parent.Icon) as ImageSource;
            }
            else
            {
                Disconnect();
            }
        }
    }
}
