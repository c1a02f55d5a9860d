/*
 * Base class for the label's sections; it caches each part's size and position until the owning
 * control clears them. Width and Height come together from one Measure call, and Left and Top come
 * together from one Arrange call, all rounded to whole units. The control's layout passes call
 * InvalidateMeasure and InvalidateArrange before reading them. Connect and Disconnect flip a flag
 * and call hooks that derived parts use to add or remove their child element.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.Controls
{
    public abstract class LogLabelPart
    {
        private LogLabelControl _parent;

        /// <summary>
        /// Read by the control's layout to skip measuring and arranging disconnected elements; it
        /// does not stop a part's size from counting in layout.
        /// </summary>
        private bool _isConnected;

        protected LogLabelControl Parent => _parent;

        public bool IsConnected => _isConnected;

        protected abstract Size Measure();
        /// <summary>
        /// Arrange implementations read other parts' sizes and positions and the owner's
        /// ContentHeight. Measure implementations read only sizes, which keeps the lazy getters
        /// from calling each other in a loop.
        /// </summary>
        protected abstract Point Arrange();

        public double Width
        {
            get
            {
                if (!_width.HasValue)
                {
                    Size size = Measure();
                    _width = Math.Round(size.Width);
                    _height = Math.Round(size.Height);
                }
                return _width.Value;
            }
        }

        public double Height
        {
            get
            {
                if (!_height.HasValue)
                {
                    Size size = Measure();
                    _width = Math.Round(size.Width);
                    _height = Math.Round(size.Height);
                }
                return _height.Value;
            }
        }

        public double Top
        {
            get
            {
                if (!_top.HasValue)
                {
                    Point position = Arrange();
                    _left = Math.Round(position.X);
                    _top = Math.Round(position.Y);
                }
                return _top.Value;
            }
        }

        public double Left
        {
            get
            {
                if (!_left.HasValue)
                {
                    Point position = Arrange();
                    _left = Math.Round(position.X);
                    _top = Math.Round(position.Y);
                }
                return _left.Value;
            }
        }

        public Rect Bounds => new Rect(Left, Top, Width, Height);

        public virtual UIElement Element => null;

        /// <summary>
        /// Null means the value has not been computed since the last invalidation.
        /// </summary>
        private double? _width;
        private double? _height;
        private double? _top;
        private double? _left;

        protected LogLabelPart(LogLabelControl parent)
        {
            _parent = parent;
        }

        public virtual void Render(DrawingContext context)
        {
        }

        public void InvalidateMeasure()
        {
            _width = _height = null;
        }

        public void InvalidateArrange()
        {
            _top = _left = null;
        }

        /// <summary>
        /// Connects this part to the control.
        /// This method is idempotent; repeated calls will not cause the part to disconnect and reconnect.
        /// </summary>
        public void Connect()
        {
            if(_isConnected) return;
            _isConnected = true;
            OnConnected();
        }

        /// <summary>
        /// Disconnects this part from the control.
        /// This method is idempotent; repeated calls will not cause the part to disconnect and reconnect.
        /// </summary>
        public void Disconnect()
        {
            if(!_isConnected) return;
            _isConnected = false;
            OnDisconnected();
        }

        protected virtual void OnConnected()
        {
        }

        protected virtual void OnDisconnected()
        {
        }

        protected virtual void OnIsMouseOverChanged()
        {
        }

        /// <summary>
        /// Returns the offset that centres size within availableSize, rounded with .NET's default
        /// to-even rule: (16 - 14) / 2 gives 1, and (16 - 15) / 2 = 0.5 gives 0.
        /// </summary>
        protected static double GetCenteredEdge(double availableSize, double size)
        {
            return Math.Round((availableSize - size) / 2);
        }
    }
}
