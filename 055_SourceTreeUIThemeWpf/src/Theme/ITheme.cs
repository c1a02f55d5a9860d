/*
 * Describes a named theme that exposes its colours and brushes by string key, plus a lookup of one
 * colour by name.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    public interface ITheme
    {
        string Name { get; }

        Dictionary<string, Color> ThemeColors { get; }

        Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        Color GetColor(string colorName);
    }
}
