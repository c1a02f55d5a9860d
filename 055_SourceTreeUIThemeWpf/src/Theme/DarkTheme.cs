/*
 * Supplies the theme named "Dark" by filling two lookup tables in its constructor: one maps string
 * keys to Color values, and the other maps keys to ready-made SolidColorBrush objects. Each value
 * comes from a hex string passed to the inherited ColorFromHex, except for the shared
 * Brushes.White and Brushes.Transparent instances. No entry is computed from another. Repeated
 * values, such as #66FFFFFF for several borders, are written out separately, so editing one key
 * never changes another. Code that reads the tables has to cope with keys that this theme and the
 * Light or Midnight themes do not share.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    /// <summary>
    /// Each new instance runs the constructor again and builds its own dictionaries and brush
    /// objects. Two DarkTheme instances therefore share no brush except the static Brushes members,
    /// and changing a brush taken from one instance leaves the other untouched.
    /// </summary>
    public class DarkTheme : AbstractTheme
    {    
        /// <summary>
        /// Returns a constant string. The Light and Midnight themes return different constants, so
        /// the three names are distinct.
        /// </summary>
        public override string Name => "Dark";

        /// <summary>
        /// Set only inside the constructor, so the reference never changes afterwards. The
        /// Dictionary is not read-only, however: entries added or replaced through this property
        /// are seen by every caller holding this instance.
        /// </summary>
        public override Dictionary<string, Color> ThemeColors { get; }
        /// <summary>
        /// The indexer throws KeyNotFoundException for an absent key, while TryGetValue returns
        /// false. For example, "SplitterBrush" is found here but not in the Midnight table, and no
        /// key at all is found in the Light table, which is empty.
        /// </summary>
        public override Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        /// <summary>
        /// Fills ThemeColors before ThemeBrushes. Neither initializer reads the other, so the order
        /// does not affect the result. Any exception from ColorFromHex, or from a duplicate key,
        /// aborts construction.
        /// </summary>
        public DarkTheme()
        {
            // Keys are matched by the default ordinal, case-sensitive string comparer, so
            // "Treeview" and "TreeView" would be different keys. The first group reuses the names
            // of the Windows system colors. It is followed by the ModernComboBox entries and the
            // ChoreCoat, GramsHair and Doctor keys, which also appear in Midnight but not in
            // Light. Strings come in six-digit and eight-digit forms (for example #293244 and
            // #19FFFFFF), so ColorFromHex is relied on to accept both lengths.
            ThemeColors = new()
            {
                { "ActiveBorder", ColorFromHex("#333333") },
                { "ActiveCaption", ColorFromHex("#007ACC") },
                { "ActiveCaptionText", ColorFromHex("#DCDCDC") },
                { "Control", ColorFromHex("#293244") },
                { "ControlDark", ColorFromHex("#13171F") },
                { "ControlDarkDark", ColorFromHex("#13171F") },
                { "ControlLight", ColorFromHex("#293244") },
                { "ControlLightLight", ColorFromHex("#252E3E") },
                { "ControlText", ColorFromHex("#E0E0E0") },
                { "GrayText", ColorFromHex("#999999") },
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
                { "Window", ColorFromHex("#202734") },
                { "WindowFrame", ColorFromHex("#999999") },
                { "WindowText", ColorFromHex("#DCE5F5") },
                { "ModernComboBox.BackgroundColor", ColorFromHex("#0E1624") },
                { "ModernComboBox.BorderColor", ColorFromHex("#66FFFFFF") },
                { "ModernComboBox.DropDown.BackgroundColor", ColorFromHex("#283446") },
                { "ModernComboBox.Item.HoverColor", ColorFromHex("#19FFFFFF") },
                { "ChoreCoat", ColorFromHex("#0747A6") },
                { "GramsHair", ColorFromHex("#3E3E40") },
                { "Doctor", ColorFromHex("#191919") }
            };

            // Brushes created with new SolidColorBrush are not frozen. Unlike Brushes.White and
            // Brushes.Transparent, they belong to the thread running this constructor and stay
            // modifiable, so a change to one is visible wherever that instance is used. The
            // initializer adds entries one by one, so a repeated key throws ArgumentException.
            // CharcoalBrush and SlightlyNotBlackText hold light values here (#F9F9F9 and #CCCCCC).
            // Window in the color table and DialogBackground here are both #202734, but as
            // separate literals. SplitterBrush, the last entry, has no counterpart in the Midnight
            // table.
            ThemeBrushes = new()
            {
                { "ButtonBackgroundBrush", new SolidColorBrush(ColorFromHex("#394455")) },
                { "ButtonBorderBrush", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "ComboBox.Static.Background", new SolidColorBrush(ColorFromHex("#0C1524")) },
                { "ComboBox.Static.Border", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "ComboBox.MouseOver.Background", new SolidColorBrush(ColorFromHex("#3F3F46")) },
                { "ComboBox.MouseOver.Border", new SolidColorBrush(ColorFromHex("#19FFFFFF")) },
                { "ComboBox.Pressed.Background", new SolidColorBrush(ColorFromHex("#007ACC")) },
                { "ComboBox.Pressed.Border", new SolidColorBrush(ColorFromHex("#3399FF")) },
                { "ComboBoxItem.SelectedActive.Background", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "ComboBoxItem.SelectedActive.Border", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "CheckBox.Background", new SolidColorBrush(ColorFromHex("#0C1524")) },
                { "GroupBox.Static.Border", new SolidColorBrush(ColorFromHex("#8193B5")) },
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
                { "ScrollBar.Static.Background", new SolidColorBrush(ColorFromHex("#0E1624")) },
                { "ScrollBar.Static.Border", new SolidColorBrush(ColorFromHex("#1F1F1F")) },
                { "ScrollBar.Static.Glyph", new SolidColorBrush(ColorFromHex("#8193B5")) },
                { "ScrollBar.Static.Thumb", new SolidColorBrush(ColorFromHex("#4C4C4C")) },
                { "ScrollBar.Pressed.Background", new SolidColorBrush(ColorFromHex("#1F1F1F")) },
                { "ScrollBar.Pressed.Border", new SolidColorBrush(ColorFromHex("#1F1F1F")) },
                { "ScrollBar.Pressed.Thumb", new SolidColorBrush(ColorFromHex("#666666")) },
                { "ScrollBar.Pressed.Glyph", new SolidColorBrush(ColorFromHex("#666666")) },
                { "ScrollBar.Disabled.Background", Brushes.Transparent },
                { "ScrollBar.Disabled.Border", Brushes.Transparent },
                { "ScrollBar.Disabled.Glyph", Brushes.Transparent },
                { "ScrollBar.Disabled.Thumb", Brushes.Transparent },
                { "TabControl.Static.Background", new SolidColorBrush(ColorFromHex("#1B2538")) },
                { "TabItem.Static.Background", new SolidColorBrush(ColorFromHex("#101929")) },
                { "TabItem.Static.Border", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "TabItem.MouseOver.Background", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "TabItem.MouseOver.Border", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "TabItem.Selected.Background", new SolidColorBrush(ColorFromHex("#1B2538")) },
                { "TabItem.Selected.Border", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "TextBox.Background", new SolidColorBrush(ColorFromHex("#0C1524")) },
                { "TextBox.Border", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "ListView.Static.Background", new SolidColorBrush(ColorFromHex("#1B212D")) },
                { "ListView.Static.Border", new SolidColorBrush(ColorFromHex("#13171F")) },
                { "Item.Static.Background", Brushes.Transparent },
                { "Item.Static.Border", Brushes.Transparent },
                { "Item.SelectedInactive.Background", new SolidColorBrush(ColorFromHex("#414141")) },
                { "Item.SelectedInactive.Border", new SolidColorBrush(ColorFromHex("#414141")) },
                { "WatermarkTextBox.Background", new SolidColorBrush(ColorFromHex("#0C1524")) },
                { "WatermarkTextBox.BackgroundHover", new SolidColorBrush(ColorFromHex("#99000000")) },
                { "WatermarkTextBox.Border", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "WatermarkTextBox.BorderHover", new SolidColorBrush(ColorFromHex("#FFDDDDDD")) },
                { "WatermarkTextBox.Foreground", new SolidColorBrush(ColorFromHex("#A0B1CC")) },
                { "WatermarkTextBox.ForegroundHover", new SolidColorBrush(ColorFromHex("#66FFFFFF")) },
                { "WatermarkTextBox.ForegroundFocused", new SolidColorBrush(ColorFromHex("#66000000")) },
                { "SlightlyNotBlackText", new SolidColorBrush(ColorFromHex("#CCCCCC")) },
                { "CharcoalBrush", new SolidColorBrush(ColorFromHex("#F9F9F9")) },
                { "SidebarTextBrush", new SolidColorBrush(ColorFromHex("#D8D8D8")) },
                { "NorthEastSnowBrush", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "DialogBackground", new SolidColorBrush(ColorFromHex("#202734")) },
                { "DialogHeaderBackground", new SolidColorBrush(ColorFromHex("#3A455A")) },
                { "DialogHeaderForeground", new SolidColorBrush(ColorFromHex("#F6F6F5")) },
                { "Treeview.Foreground", new SolidColorBrush(ColorFromHex("#929BA8")) },
                { "Treeview.CurrentBranch.Foreground", new SolidColorBrush(ColorFromHex("#FFFFFF")) },
                { "Treeview.Header.Foreground", new SolidColorBrush(ColorFromHex("#ADB6C6")) },
                { "Treeview.Selected.Background", new SolidColorBrush(ColorFromHex("#4C4C4C")) },
                { "Treeview.Chevron.Foreground", new SolidColorBrush(ColorFromHex("#818182"))},
                { "Treeview.Chevron.Expanded.Foreground", new SolidColorBrush(ColorFromHex("#B4B4B4"))},
                { "LogViewCurrentRowBrush", new SolidColorBrush(ColorFromHex("#FFFFFF"))},
                { "DiffHunkHeaderBrush", new SolidColorBrush(ColorFromHex("#ADB6C6"))},
                { "DiffHunkBorderBrush", new SolidColorBrush(ColorFromHex("#293244"))},
                { "SplitterBrush", new SolidColorBrush(ColorFromHex("#293244"))}
            };
        }
    }
}
