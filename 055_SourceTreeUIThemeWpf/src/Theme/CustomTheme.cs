/*
 * Concrete theme whose name, color table and brush table are fixed at construction, though the
 * dictionaries themselves stay editable.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    public class CustomTheme : AbstractTheme
    {
        public override string Name { get; }

        public override Dictionary<string, Color> ThemeColors { get; }

        public override Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        /// <summary>
        /// Keeps the caller's dictionaries by reference, so later edits to them show through this
        /// theme.
        /// </summary>
        public CustomTheme
            (string name, Dictionary<string, Color> themeColors, Dictionary<string, SolidColorBrush> themeBrushes)
        {
            this.Name = name;
            this.ThemeColors = themeColors;
            this.ThemeBrushes = themeBrushes;
        }
    }
}
