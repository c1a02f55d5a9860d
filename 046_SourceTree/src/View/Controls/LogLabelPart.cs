/*
 * Base for the pieces of LogLabelControl: each part caches a rounded size from Measure and a
 * rounded position from Arrange until the owner clears them with InvalidateMeasure or
 * InvalidateArrange. One part's Arrange may read another part's size or position, so the caches
 * fill on demand in whatever order they are read. Connect and Disconnect toggle a flag and run the
 * subclass hooks once per change of state.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.View.Controls
{
    public abstract class LogLabelPart
    {
        // Configuration members
        private LogLabelControl _parent;

        // State members
        private bool _isConnected = false;

        // Layout memoization members
        // If any of the measure inputs are changed, these need to be reset via InvalidateMeasure
        private double? _width;
        private double? _height;

        // If any of the arrange inputs are changed, these need to be reset via InvalidateArrange
        private double? _top;
        private double? _left;

        public bool IsConnected => _isConnected;

        /// <summary>
        /// Width and Height fill together from one Measure call, so reading either caches both.
        /// </summary>
        public double Width
        {
            get
            {
                if (!_width.HasValue)
                {
                    var size = Measure();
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
                    var size = Measure();
                    _width = Math.Round(size.Width);
                    _height = Math.Round(size.Height);
                }
                return _height.Value;
            }
        }

        /// <summary>
        /// Top and Left fill together from one Arrange call, which may fill other parts' caches
        /// when it reads them.
        /// </summary>
        public double Top
        {
            get
            {
                if (!_top.HasValue)
                {
                    var point = Arrange();
                    _left = Math.Round(point.X);
                    _top = Math.Round(point.Y);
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
                    var point = Arrange();
                    _left = Math.Round(point.X);
                    _top = Math.Round(point.Y);
                }
                return _left.Value;
            }
        }

        /// <summary>
        /// Reading Bounds can run both Arrange and Measure when the caches are empty.
        /// </summary>
        public Rect Bounds => new Rect(Left, Top, Width, Height);

        public virtual UIElement Element => null;

        protected LogLabelPart(LogLabelControl parent)
        {
            _parent = parent;
        }

        protected LogLabelControl Parent => _parent;

        protected abstract System.Windows.Size Measure();

        protected abstract System.Windows.Point Arrange();

        public virtual void Render(System.Windows.Media.DrawingContext context) { }

        public void InvalidateMeasure()
        {
            _height = _width = null;
        }

        public void InvalidateArrange()
        {
            _left = _top = null;
        }

        /// <summary>
        /// Repeated calls do nothing until Disconnect, so OnConnected runs once per connection.
        /// </summary>
        public void Connect()
        {
            if (_isConnected)
            {
                return;
            }

            _isConnected = true;
            OnConnected();
        }

        public void Disconnect()
        {
            if (!_isConnected)
            {
                return;
            }
            
            _isConnected = false;
            OnDisconnected();
        }

        protected virtual void OnConnected() { }

        protected virtual void OnDisconnected() { }

        protected virtual void OnIsMouseOverChanged() { }

        /// <summary>
        /// Offset that centres size within availableSize, rounded with Math.Round's default to-even
        /// rule: (20 - 15) / 2 = 2.5 gives 2, and (16 - 13) / 2 = 1.5 also gives 2. A size larger
        /// than availableSize gives a negative offset.
        /// </summary>
        protected static double GetCenteredEdge(double availableSize, double size)
        {
            return Math.Round((availableSize - size) / 2);
        }
    }
}
