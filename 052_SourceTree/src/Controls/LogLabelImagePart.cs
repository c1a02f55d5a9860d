/*
 * Supplies a fixed 16x16 icon slot at the left of the label, centred vertically within the owner's
 * content height, and draws the image itself rather than hosting a child element. Each render
 * converts the owner's Icon string into an image again; an empty string or a failed conversion
 * disconnects the part.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.Controls
{
    public class LogLabelImagePart : LogLabelPart
    {
        public const int IconWidth = 16;
        public const int IconHeight = 16;

        private ImageSource _icon;

        public LogLabelImagePart(LogLabelControl owner)
            : base(owner)
        {
        }

        protected override Size Measure()
        {
            return new Size(IconWidth, IconHeight);
        }

        protected override Point Arrange()
        {
            return new Point(0, GetCenteredEdge(Parent.ContentHeight, Height));
        }

        public override void Render(DrawingContext context)
        {
            EnsureIconsUpdated();

            // The image is offset 2 right and 1 down from the arranged position, truncated to
            // whole units.
            var destRect = new Rect(
                (int) (Left + 2),
                (int) Top + 1,
                IconWidth,
                IconHeight);
            context.DrawImage(_icon, destRect);
        }

        private void EnsureIconsUpdated()
        {
            try
            {
                if (!String.IsNullOrEmpty(Parent.Icon))
                    _icon = new ImageSourceConverter().ConvertFromString(Parent.Icon) as ImageSource;
                else
                    Disconnect();
            }
            catch (Exception)
            {
                // invalid image URL -- just hide it
                Disconnect();
            }
        }
    }
}
