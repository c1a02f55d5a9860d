/*
 * Base for themes that keep their colors and brushes in name-keyed dictionaries supplied by
 * subclasses. It answers color lookups by name, falling back to black, and parses hex color
 * strings for derived types in the same assembly.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    public abstract class AbstractTheme : ITheme
    {
        public abstract string Name { get; }

        public abstract Dictionary<string, Color> ThemeColors { get; }

        public abstract Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        /// <summary>
        /// Uses TryGetValue rather than the indexer, so a name absent from ThemeColors yields
        /// Colors.Black instead of throwing.
        /// </summary>
        public Color GetColor(string colorName)
        {
            Color color;
            if (ThemeColors.TryGetValue(colorName, out color))
            {
                return color;
            }
            else
            {
                return Colors.Black;
            }
        }

        /// <summary>
        /// A leading '#' is optional. Eight hex digits are read as alpha, red, green, blue, so
        /// "#80FF0000" gives red with alpha 128. Six digits are read as red, green, blue with full
        /// opacity. Any other length throws InvalidOperationException, and a non-hex pair makes
        /// Convert.ToByte throw.
        /// </summary>
        internal static Color ColorFromHex(string hex)
        {
            if (hex.StartsWith("#"))
            {
                hex = hex.Substring(1);
            }
            if (hex.Length == 8)
            {

                return Color.FromArgb(
                    Convert.ToByte(hex.Substring(0, 2), 16),
                    Convert.ToByte(hex.Substring(2, 2), 16),
                    Convert.ToByte(hex.Substring(4, 2), 16),
                    Convert.ToByte(hex.Substring(6, 2), 16));
            }
            if (hex.Length == 6)
            {

                return Color.FromRgb(
                    Convert.ToByte(hex.Substring(0, 2), 16),
                    Convert.ToByte(hex.Substring(2, 2), 16),
                    Convert.ToByte(hex.Substring(4, 2), 16));
            }
            throw new InvalidOperationException();
        }
    }
}
