/*
 * Supplies the theme that reports the name "Light". Its constructor fills a name-to-Color table
 * once and leaves the brush table empty. Both tables are get-only properties, so the dictionary
 * references stay fixed after construction, but code holding the theme can still change their
 * entries.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    public class BaseTheme : AbstractTheme
    {
        public override string Name => "Light";

        public override Dictionary<string, Color> ThemeColors { get; }
        public override Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        public BaseTheme()
        {
            // The initializer calls Add, so a repeated key throws ArgumentException during
            // construction, and lookups use the default case-sensitive comparer.
            // GradientActiveCaption and GradientInactiveCaption exist only in this table, not in
            // the Dark or Midnight tables.
            ThemeColors = new()
            {
                { "ActiveBorder", ColorFromHex("#B4B4B4") },
                { "ActiveCaption", ColorFromHex("#FFB9D1EA") },
                { "ActiveCaptionText", ColorFromHex("#000000") },
                { "Control", ColorFromHex("#F0F0F0") },
                { "ControlDark", ColorFromHex("#CCCCCC") },
                { "ControlDarkDark", ColorFromHex("#707070") },
                { "ControlLight", ColorFromHex("#F5F5F5") },
                { "ControlLightLight", ColorFromHex("#FFFFFF") },
                { "ControlText", ColorFromHex("#333333") },
                { "GrayText", ColorFromHex("#6D6D6D") },
                { "GradientActiveCaption", ColorFromHex("#FFB9D1EA") },
                { "GradientInactiveCaption", ColorFromHex("#FFD7E4F2") },
                { "Highlight", ColorFromHex("#3399FF") },
                { "HighlightText", ColorFromHex("#FFFFFF") },
                { "InactiveBorder", ColorFromHex("#0078D7") },
                { "InactiveCaption", ColorFromHex("#E5F1FB") },
                { "InactiveCaptionText", ColorFromHex("#000000") },
                { "Menu", ColorFromHex("#F2F2F2") },
                { "MenuBar", ColorFromHex("#F0F0F0") },
                { "MenuHighlight", ColorFromHex("#3399FF") },
                { "MenuText", ColorFromHex("#000000") },
                { "ScrollBar", ColorFromHex("#C8C8C8") },
                { "Window", ColorFromHex("#FFFFFF") },
                { "WindowFrame", ColorFromHex("#646464") },
                { "WindowText", ColorFromHex("#000000") },
                { "ModernComboBox.BackgroundColor", ColorFromHex("#FFFFFFFF") },
                { "ModernComboBox.BorderColor", ColorFromHex("#FF999999") },
                { "ModernComboBox.DropDown.BackgroundColor", ColorFromHex("#FFF2F2F2") }
            };

            // The table is empty, so every brush key that the Dark and Midnight themes define is
            // missing here.
            ThemeBrushes = new()
            {
            };
        }
    }
}
