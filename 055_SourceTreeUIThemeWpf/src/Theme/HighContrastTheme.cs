/*
 * Defines the high-contrast theme as two lookup tables that ThemeService copies into application
 * resources: named colors and named brushes. Most entries take their value from the operating
 * system's current SystemColors palette. A few use fixed hex values passed to ColorFromHex, so
 * those entries do not follow the user's palette. Both tables are filled once in the constructor
 * and exposed as get-only properties, so the values reflect the system palette at the moment the
 * theme object is built and are not read again later.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme {
    /// <summary>
    /// ColorFromHex is inherited rather than declared here. ThemeService reads Name, ThemeColors
    /// and ThemeBrushes, and it looks up single colors through GetColor.
    /// </summary>
    public class HighContrastTheme : AbstractTheme {

        /// <summary>
        /// ThemeBrush compares the current theme's name only with "Dark", so under this theme every
        /// ThemeBrush uses its LightBrush.
        /// </summary>
        public override string Name => "High Contrast";

        /// <summary>
        /// The first 25 keys are exactly the names that ThemeService.GenerateShellColorsDictionary
        /// requests through GetColor to replace WPF's SystemColors brush keys, so renaming one
        /// breaks that pairing. The ModernComboBox entries are added only as plain color resources
        /// under their string keys.
        /// </summary>
        public override Dictionary<string, Color> ThemeColors { get; }

        /// <summary>
        /// Keys here become string resource keys. RefreshTheme adds colors and brushes to one
        /// ResourceDictionary with Add, so a key must not appear in both tables. Each table's
        /// collection initializer also throws on a repeated key.
        /// </summary>
        public override Dictionary<string, SolidColorBrush> ThemeBrushes { get; }

        /// <summary>
        /// Reading SystemColors here takes a snapshot. For example, Control, ControlLight,
        /// ControlLightLight and Window all receive SystemColors.WindowColor, so they stay equal to
        /// one another. They do not change if the user switches system colors, unless a new
        /// HighContrastTheme is constructed.
        /// </summary>
        public HighContrastTheme() {
            // Several keys collapse onto the same system color. GrayText takes WindowTextColor, so
            // disabled text is drawn in the same color as normal window text. Menu, MenuBar,
            // MenuText, WindowFrame and the two gradient captions are fixed hex values.
            ThemeColors = new Dictionary<string, Color> {
                { "ActiveBorder", SystemColors.ActiveBorderColor },
                { "ActiveCaption", SystemColors.ActiveCaptionColor },
                { "ActiveCaptionText", SystemColors.ActiveCaptionTextColor },
                { "Control", SystemColors.WindowColor },
                { "ControlDark", SystemColors.WindowFrameColor },
                { "ControlDarkDark", SystemColors.ControlDarkDarkColor },
                { "ControlLight", SystemColors.WindowColor },
                { "ControlLightLight", SystemColors.WindowColor },
                { "ControlText", SystemColors.WindowTextColor },
                { "GrayText", SystemColors.WindowTextColor },
                { "GradientActiveCaption", ColorFromHex("#800080") },
                { "GradientInactiveCaption", ColorFromHex("#008000") },
                { "Highlight", SystemColors.HighlightColor },
                { "HighlightText", SystemColors.HighlightTextColor},
                { "InactiveBorder", SystemColors.InactiveBorderColor },
                { "InactiveCaption", SystemColors.InactiveCaptionColor },
                { "InactiveCaptionText", SystemColors.InactiveCaptionColor },
                { "Menu", ColorFromHex("#000000") },
                { "MenuBar", ColorFromHex("#000000") },
                { "MenuHighlight", ColorFromHex("#800080") },
                { "MenuText", ColorFromHex("#FFFFFF") },
                { "ScrollBar", SystemColors.ScrollBarColor },
                { "Window", SystemColors.WindowColor },
                { "WindowFrame", ColorFromHex("#FFFFFF") },
                { "WindowText", SystemColors.WindowTextColor },

                { "ModernComboBox.BackgroundColor", ColorFromHex("#000000") },

                { "ModernComboBox.BorderColor", ColorFromHex("#FFFFFF") },
                { "ModernComboBox.DropDown.BackgroundColor", ColorFromHex("#000000") },
                { "ModernComboBox.Item.HoverColor", SystemColors.MenuHighlightColor },

            };

            // Every entry except the four ScrollBar.Disabled and two Item.Static ones builds its
            // own SolidColorBrush, so two keys with the same color still hold separate, unfrozen
            // instances. ThemeService puts these same instances into resources and uses each
            // brush's Color only to seed its frozen cache. Brushes.Transparent is WPF's shared
            // frozen brush. The button brushes, the Item.SelectedInactive pair, two Treeview
            // foregrounds, CharcoalBrush and DiffHunkHeaderBrush use fixed hex values rather than
            // system colors.
            ThemeBrushes = new Dictionary<string, SolidColorBrush> {
                { "ButtonBackgroundBrush", new SolidColorBrush(ColorFromHex("#000000"))},
                { "ButtonBorderBrush", new SolidColorBrush(ColorFromHex("#FFFFFF"))},

                { "ComboBox.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "ComboBox.Static.Border", new SolidColorBrush(SystemColors.ControlDarkColor) },
                { "ComboBox.MouseOver.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "ComboBox.MouseOver.Border", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "ComboBox.Pressed.Background", new SolidColorBrush(SystemColors.ControlDarkDarkColor) },
                { "ComboBox.Pressed.Border", new SolidColorBrush(SystemColors.ControlDarkDarkColor) },
                { "ComboBoxItem.SelectedActive.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "ComboBoxItem.SelectedActive.Border", new SolidColorBrush(SystemColors.MenuHighlightColor) },

                { "Menu.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "Menu.Static.Border", new SolidColorBrush(SystemColors.ControlLightColor) },
                { "Menu.Static.Foreground", new SolidColorBrush(SystemColors.MenuTextColor) },
                { "Menu.Static.Separator", new SolidColorBrush(SystemColors.MenuTextColor) },
                { "MenuItem.Selected.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "MenuItem.Selected.Border", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "MenuItem.Highlight.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "MenuItem.Highlight.Border", new SolidColorBrush(SystemColors.MenuHighlightColor) },

                { "ScrollBar.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "ScrollBar.Static.Border", new SolidColorBrush(SystemColors.ActiveBorderColor) },
                { "ScrollBar.Static.Glyph", new SolidColorBrush(SystemColors.WindowTextColor) },
                { "ScrollBar.Static.Thumb", new SolidColorBrush(SystemColors.WindowTextColor) },
                { "ScrollBar.Pressed.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "ScrollBar.Pressed.Border", new SolidColorBrush(SystemColors.ActiveBorderColor) },
                { "ScrollBar.Pressed.Thumb", new SolidColorBrush(SystemColors.ActiveBorderColor) },
                { "ScrollBar.Pressed.Glyph", new SolidColorBrush(SystemColors.ActiveBorderColor) },
                { "ScrollBar.Disabled.Background", Brushes.Transparent} ,
                { "ScrollBar.Disabled.Border", Brushes.Transparent },
                { "ScrollBar.Disabled.Glyph", Brushes.Transparent },
                { "ScrollBar.Disabled.Thumb", Brushes.Transparent },

                { "TabControl.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "TabItem.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "TabItem.Static.Border", new SolidColorBrush(SystemColors.ControlLightLightColor) },
                { "TabItem.MouseOver.Background", new SolidColorBrush(SystemColors.ControlDarkColor) },
                { "TabItem.MouseOver.Border", new SolidColorBrush(SystemColors.ControlDarkColor) },
                { "TabItem.Selected.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "TabItem.Selected.Border", new SolidColorBrush(SystemColors.HighlightColor) },

                { "TextBox.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "TextBox.Border", new SolidColorBrush(SystemColors.ControlLightColor) },

                { "ListView.Static.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "ListView.Static.Border", new SolidColorBrush(SystemColors.ControlLightColor) },

                { "Item.Static.Background", Brushes.Transparent },
                { "Item.Static.Border", Brushes.Transparent },
                { "Item.MouseOver.Background", new SolidColorBrush(SystemColors.ControlColor) },
                { "Item.MouseOver.Border", new SolidColorBrush(SystemColors.ActiveBorderColor) },
                { "Item.SelectedActive.Background", new SolidColorBrush(SystemColors.MenuHighlightColor) },
                { "Item.SelectedActive.Border", new SolidColorBrush(SystemColors.HighlightColor) },
                { "Item.SelectedInactive.Background", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "Item.SelectedInactive.Border", new SolidColorBrush(ColorFromHex("#0747A6")) },
                { "Item.Selected.Foreground", new SolidColorBrush(SystemColors.HighlightTextColor) },

                {"WatermarkTextBox.Background", new SolidColorBrush(SystemColors.ControlColor) },
                {"WatermarkTextBox.BackgroundHover", new SolidColorBrush(SystemColors.HighlightColor) },
                {"WatermarkTextBox.Border", new SolidColorBrush(SystemColors.ControlLightColor) },
                {"WatermarkTextBox.BorderHover", new SolidColorBrush(SystemColors.ControlLightLightColor) },
                {"WatermarkTextBox.Foreground", new SolidColorBrush(SystemColors.ControlTextColor) },
                {"WatermarkTextBox.ForegroundHover", new SolidColorBrush(SystemColors.HighlightTextColor) },
                {"WatermarkTextBox.ForegroundFocused", new SolidColorBrush(SystemColors.HighlightTextColor) },

                { "Treeview.Foreground", new SolidColorBrush( ColorFromHex("#FFFFFF")) },
                { "Treeview.CurrentBranch.Foreground", new SolidColorBrush( ColorFromHex("#FFFFFF")) },
                { "Treeview.Selected.Background", new SolidColorBrush( SystemColors.HighlightColor) },
                { "Treeview.Chevron.Foreground", new SolidColorBrush(SystemColors.ControlTextColor) },

                { "CharcoalBrush", new SolidColorBrush(ColorFromHex("#FFFFFF")) },
                { "SidebarTextBrush", new SolidColorBrush(SystemColors.WindowTextColor) },
                { "Treeview.Header.Foreground", new SolidColorBrush(SystemColors.WindowTextColor) },
                { "SlightlyNotBlackText", new SolidColorBrush(SystemColors.WindowTextColor) },
                { "DialogBackground", new SolidColorBrush(SystemColors.WindowColor) },
                { "DiffHunkHeaderBrush", new SolidColorBrush(ColorFromHex("#FFFFFF")) }
            };
        }
    }
}
