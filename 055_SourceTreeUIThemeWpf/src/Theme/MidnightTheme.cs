/*
 * Supplies the theme named "Midnight", built the same way as the Dark theme: the constructor fills
 * a Color table and a SolidColorBrush table from hex strings passed to the inherited ColorFromHex.
 * Its color table uses exactly the Dark theme's keys, and many values match Dark's, while the
 * control, window and combo-box entries move to greys and #000000. The brush table holds all of
 * the Dark theme's brush keys except SplitterBrush, so lookups of that key behave differently
 * between the two dark variants.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    /// <summary>
    /// Shares no code with DarkTheme beyond the base class. A value changed in one class is not
    /// picked up by the other, because each writes all of its entries literally rather than copying
    /// or overriding the other's tables.
    /// </summary>
    public class MidnightTheme : AbstractTheme
    {
        /// <summary>
        /// Returns the same constant name on every call, distinct from the "Light" and "Dark" names
        /// of the other themes.
        /// </summary>
        public override string Name => "Midnight";

        /// <summary>
        /// A get-only auto-property assigned once in the constructor. The Dictionary it holds still
        /// allows Add, Remove and indexer writes, and such changes persist for the lifetime of this
        /// instance because nothing rebuilds the table.
        /// </summary>
        public override Dictionary<string, Color> ThemeColors { get; }
        /// <summary>
        /// Looking up "SplitterBrush" here throws KeyNotFoundException with the indexer, and
        /// TryGetValue returns false, although the same key succeeds on a DarkTheme. Every other
        /// brush key of the Dark table is present.
        /// </summary>
        public override Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        /// <summary>
        /// Builds both tables eagerly, so every brush object exists as soon as the theme is
        /// constructed, whether or not any of them is ever used.
        /// </summary>
        public MidnightTheme()
        {
            // The ModernComboBox background and drop-down entries are #000000 here, where Dark
            // uses #0E1624 and #283446. ModernComboBox.BorderColor is the six-digit #333333
            // instead of Dark's eight-digit #66FFFFFF. Values shared with Dark, such as ChoreCoat
            // #0747A6 and Highlight #3399FF, are duplicated literals, so keeping both themes in
            // step means editing both files. A duplicate key in this initializer throws
            // ArgumentException from Add at construction time.
            ThemeColors = new()
            {
                { "ActiveBorder", ColorFromHex("#333333") },
                { "ActiveCaption", ColorFromHex("#007ACC") },
                { "ActiveCaptionText", ColorFromHex("#DCDCDC") },
                { "Control", ColorFromHex("#424242") },
                { "ControlDark", ColorFromHex("#1E1E1E") },
                { "ControlDarkDark", ColorFromHex("#424242") },
                { "ControlLight", ColorFromHex("#424242") },
                { "ControlLightLight", ColorFromHex("#2B2B2B") },
                { "ControlText", ColorFromHex("#D2D2D2") },
                { "GrayText", ColorFromHex("#B4B4B4") },
                { "Highlight", ColorFromHex("#3399FF") },
                { "HighlightText", ColorFromHex("#FFFFFF") },
                { "InactiveBorder", ColorFromHex("#858585") },
                { "InactiveCaption", ColorFromHex("#414141") },
                { "InactiveCaptionText", ColorFromHex("#DCDCDC") },
                { "Menu", ColorFromHex("#0E1624") },
                { "MenuBar", ColorFromHex("#171717") },
                { "MenuHighlight", ColorFromHex("#344563") },
                { "MenuText", ColorFromHex("#FFFFFF") },
                { "ScrollBar", ColorFromHex("#333333") },
                { "Window", ColorFromHex("#000000") },
                { "WindowFrame", ColorFromHex("#999999") },
                { "WindowText", ColorFromHex("#DCE5F5") },
                { "ModernComboBox.BackgroundColor", ColorFromHex("#000000") },
                { "ModernComboBox.BorderColor", ColorFromHex("#333333") },
                { "ModernComboBox.DropDown.BackgroundColor", ColorFromHex("#000000") },
                { "ModernComboBox.Item.HoverColor", ColorFromHex("#19FFFFFF") },
                { "ChoreCoat", ColorFromHex("#0747A6") },
                { "GramsHair", ColorFromHex("#3E3E40") },
                { "Doctor", ColorFromHex("#191919") }
            };

            // As in Dark, the new SolidColorBrush objects are unfrozen and tied to the
            // constructing thread, while Brushes.White and Brushes.Transparent are shared static
            // instances. Several backgrounds share #000000: ComboBox.Static, CheckBox,
            // TabItem.Static, TextBox, ListView.Static and WatermarkTextBox. Each still gets its
            // own brush, so changing one leaves the rest as they are. DiffHunkHeaderBrush repeats
            // the #C4C4C4 of Treeview.Header.Foreground as a separate literal. The trailing comma
            // after the last entry is allowed in C# collection initializers and adds nothing.
            ThemeBrushes = new()
            {
                { "ButtonBackgroundBrush", new SolidColorBrush(ColorFromHex("#3C3C3C")) },
                { "ButtonBorderBrush", new SolidColorBrush(ColorFromHex("#535353")) },
                { "ComboBox.Static.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "ComboBox.Static.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "ComboBox.MouseOver.Background", new SolidColorBrush(ColorFromHex("#444444")) },
                { "ComboBox.MouseOver.Border", new SolidColorBrush(ColorFromHex("#19FFFFFF")) },
                { "ComboBox.Pressed.Background", new SolidColorBrush(ColorFromHex("#007ACC")) },
                { "ComboBox.Pressed.Border", new SolidColorBrush(ColorFromHex("#3399FF")) },
                { "ComboBoxItem.SelectedActive.Background", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "ComboBoxItem.SelectedActive.Border", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "CheckBox.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "GroupBox.Static.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "Menu.Static.Background", new SolidColorBrush(ColorFromHex("#2B2B2B")) },
                { "Menu.Static.Border", new SolidColorBrush(ColorFromHex("#767676")) },
                { "Menu.Static.Foreground", Brushes.White },
                { "Menu.Static.Separator", new SolidColorBrush(ColorFromHex("#808080"))},
                { "Menu.Disabled.Background", new SolidColorBrush(ColorFromHex("#2B2B2B")) },
                { "Menu.Disabled.Border", new SolidColorBrush(ColorFromHex("#2B2B2B")) },
                { "Menu.Disabled.Foreground", new SolidColorBrush(ColorFromHex("#6D6D6D")) },
                { "MenuItem.Selected.Background", new SolidColorBrush(ColorFromHex("#414141")) },
                { "MenuItem.Selected.Border", new SolidColorBrush(ColorFromHex("#565656")) },
                { "MenuItem.Highlight.Background", new SolidColorBrush(ColorFromHex("#414141")) },
                { "MenuItem.Highlight.Border", new SolidColorBrush(ColorFromHex("#414141")) },
                { "MenuItem.Highlight.Disabled.Background", new SolidColorBrush(ColorFromHex("#404040")) },
                { "MenuItem.Highlight.Disabled.Border", new SolidColorBrush(ColorFromHex("#404040")) },
                { "ScrollBar.Static.Background", new SolidColorBrush(ColorFromHex("#424242")) },
                { "ScrollBar.Static.Border", new SolidColorBrush(ColorFromHex("#424242")) },
                { "ScrollBar.Static.Glyph", new SolidColorBrush(ColorFromHex("#999999")) },
                { "ScrollBar.Static.Thumb", new SolidColorBrush(ColorFromHex("#686868")) },
                { "ScrollBar.Pressed.Background", new SolidColorBrush(ColorFromHex("#1F1F1F")) },
                { "ScrollBar.Pressed.Border", new SolidColorBrush(ColorFromHex("#1F1F1F")) },
                { "ScrollBar.Pressed.Thumb", new SolidColorBrush(ColorFromHex("#666666")) },
                { "ScrollBar.Pressed.Glyph", new SolidColorBrush(ColorFromHex("#666666")) },
                { "ScrollBar.Disabled.Background", Brushes.Transparent },
                { "ScrollBar.Disabled.Border", Brushes.Transparent },
                { "ScrollBar.Disabled.Glyph", Brushes.Transparent },
                { "ScrollBar.Disabled.Thumb", Brushes.Transparent },
                { "TabControl.Static.Background", new SolidColorBrush(ColorFromHex("#282828")) },
                { "TabItem.Static.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "TabItem.Static.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "TabItem.MouseOver.Background", new SolidColorBrush(ColorFromHex("#595959")) },
                { "TabItem.MouseOver.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "TabItem.Selected.Background", new SolidColorBrush(ColorFromHex("#282828")) },
                { "TabItem.Selected.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "TextBox.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "TextBox.Border", new SolidColorBrush(ColorFromHex("#535353")) },
                { "ListView.Static.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "ListView.Static.Border", new SolidColorBrush(ColorFromHex("#3E3E3E")) },
                { "Item.Static.Background", Brushes.Transparent },
                { "Item.Static.Border", Brushes.Transparent },
                { "Item.SelectedInactive.Background", new SolidColorBrush(ColorFromHex("#414141")) },
                { "Item.SelectedInactive.Border", new SolidColorBrush(ColorFromHex("#414141")) },
                { "WatermarkTextBox.Background", new SolidColorBrush(ColorFromHex("#000000")) },
                { "WatermarkTextBox.BackgroundHover", new SolidColorBrush(ColorFromHex("#99000000")) },
                { "WatermarkTextBox.Border", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "WatermarkTextBox.BorderHover", new SolidColorBrush(ColorFromHex("#FFDDDDDD")) },
                { "WatermarkTextBox.Foreground", new SolidColorBrush(ColorFromHex("#A0B1CC")) },
                { "WatermarkTextBox.ForegroundHover", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "WatermarkTextBox.ForegroundFocused", new SolidColorBrush(ColorFromHex("#66000000")) },
                { "SlightlyNotBlackText", new SolidColorBrush(ColorFromHex("#CCCCCC")) },
                { "CharcoalBrush", new SolidColorBrush(ColorFromHex("#F9F9F9")) },
                { "SidebarTextBrush", new SolidColorBrush(ColorFromHex("#D8D8D8")) },
                { "NorthEastSnowBrush", new SolidColorBrush(ColorFromHex("#595959")) },
                { "DialogBackground", new SolidColorBrush(ColorFromHex("#333333")) },
                { "DialogHeaderBackground", new SolidColorBrush(ColorFromHex("#595959")) },
                { "DialogHeaderForeground", new SolidColorBrush(ColorFromHex("#F6F6F5")) },
                { "Treeview.Foreground", new SolidColorBrush(ColorFromHex("#A5A5A5")) },
                { "Treeview.CurrentBranch.Foreground", new SolidColorBrush(ColorFromHex("#FFFFFF")) },
                { "Treeview.Header.Foreground", new SolidColorBrush(ColorFromHex("#C4C4C4")) },
                { "Treeview.Selected.Background", new SolidColorBrush(ColorFromHex("#4C4C4C")) },
                { "Treeview.Chevron.Foreground", new SolidColorBrush(ColorFromHex("#818182"))},
                { "Treeview.Chevron.Expanded.Foreground", new SolidColorBrush(ColorFromHex("#B4B4B4"))},
                { "LogViewCurrentRowBrush", new SolidColorBrush(ColorFromHex("#FFFFFF"))},
                { "DiffHunkHeaderBrush", new SolidColorBrush(ColorFromHex("#C4C4C4")) },
                { "DiffHunkBorderBrush", new SolidColorBrush(ColorFromHex("#424242")) },
            };
        }
    }
}
