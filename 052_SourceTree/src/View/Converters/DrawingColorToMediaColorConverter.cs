/*
 * Converts between System.Drawing.Color and WPF's System.Windows.Media.Color by copying the alpha,
 * red, green and blue channels unchanged. Each direction casts the incoming value. If the cast
 * throws, it logs the error with the value and returns white in the target color type, so the
 * binding still gets a color.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;

namespace SourceTree.View.Converters
{
    public class DrawingColorToMediaColorConverter : IValueConverter
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(DrawingColorToMediaColorConverter));

        /// <summary>
        /// The fallback for both directions; Convert copies its four channels into a Media color.
        /// </summary>
        Color white = Color.White;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {                
                // An unboxing cast: null or any other type throws and jumps to the catch.
                var drawingColor = (System.Drawing.Color)value;
                return System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to cast [{0}] to System.Drawing.Color, defaulting to white", value);
                return System.Windows.Media.Color.FromArgb(white.A, white.R, white.G, white.B);
            }            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {                
                var mediaColor = (System.Windows.Media.Color) value;
                // Example: a Media color with A=255, R=0, G=128, B=255 becomes a Drawing color
                // with the same four values.
                return Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to cast [{0}] to System.Windows.Media.Color, defaulting to white", value);
                return white;
            }        
        }
    }
}
