/*
 * Code-behind for the custom action editor window. It highlights each keyword from
 * CustomActionsManager that appears in the parameters text box by placing adorners over the
 * matches. It also turns key presses in the shortcut box into a string such as "Ctrl+Shift+K" and
 * stores it on the view model's action. Modifier presses build up in pressedModifiers over several
 * PreviewKeyDown events, and the key-up handler clears the list once no modifier is held.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SourceTree.Controls;
using SourceTree.CustomActions;
using SourceTree.ViewModel;

namespace SourceTree.View.Preferences
{
    /// <summary>
    /// Interaction logic for CustomActionWindow.xaml
    /// </summary>
    public partial class CustomActionWindow : STWindow
    {
        /// <summary>
        /// Modifier names in the order they were pressed, each added at most once. The final key of
        /// a combination is appended after them; the list is emptied only in
        /// ShortcutBox_PreviewKeyUp_1.
        /// </summary>
        private readonly List<string> pressedModifiers = new List<string>();

        public CustomActionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is not a CustomActionWindowViewModel.
        /// </summary>
        private CustomActionWindowViewModel ViewModel => DataContext as CustomActionWindowViewModel;

        private void ActionParameters_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The layer is null until the text box has an adorner decorator above it in the visual
            // tree; in that case no highlighting is done.
            var adornerLayer = AdornerLayer.GetAdornerLayer(ActionParameters);
            if (adornerLayer == null) return;

            // Old highlights are removed first, so that an edit does not leave adorners over
            // ranges that have moved.
            ClearAllAdorners(ActionParameters, adornerLayer);

            foreach (var keyword in CustomActionsManager.CustomActionKeywords)
            {
                // The search runs on the view model's Parameters text, not on the text box's Text
                // property.
                var parameter = ViewModel.Action.Parameters;
                if (!string.IsNullOrEmpty(parameter) && parameter.Contains(keyword.Key))
                {
                    int indexOf = 0;
                    // Matches do not overlap because the search resumes after each one. For
                    // example, a 4-character keyword in a 9-character text gets adorners at 0 and
                    // 5. indexOf then becomes 9, and 9 + 4 > 9 ends the loop.
                    while (indexOf + keyword.Key.Length <= parameter.Length)
                    {
                        indexOf = parameter.IndexOf(keyword.Key, indexOf);
                        if (indexOf == -1)
                        {
                            break;
                        }
                        adornerLayer.Add(new TextKeywordAdorner(ActionParameters, indexOf, keyword.Key.Length));
                        indexOf += keyword.Key.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Removes every adorner the layer holds for the element; GetAdorners returns null when
        /// there are none.
        /// </summary>
        private void ClearAllAdorners(UIElement element, AdornerLayer layer)
        {
            var adorners = layer.GetAdorners(element);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    layer.Remove(adorner);
                }
            }
        }

        private void ShortcutBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, so the text box never inserts typed characters and its
            // text changes only by assignment below.
            e.Handled = true;

            // Backspace is swallowed; the box is emptied through ClearButton_Click instead.
            if (e.Key == Key.Back)
                return;

            if ((e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) && !pressedModifiers.Contains("Ctrl"))
            {
                pressedModifiers.Add("Ctrl");
            }
            else if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && !pressedModifiers.Contains("Shift"))
            {
                pressedModifiers.Add("Shift");
            }
            else if ((e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt) && !pressedModifiers.Contains("Alt"))
            {
                pressedModifiers.Add("Alt");
            }
            else
            {
                // Keys pressed with Alt arrive as Key.System; SystemKey holds the actual key.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;

                string keyString;
                // Display names for punctuation, Delete and Return; other keys fall through to the
                // range checks below.
                var keyDict = new Dictionary<Key, string>
                {
                    { Key.OemPlus, "Plus" },
                    { Key.OemMinus, "Minus" },
                    { Key.OemComma, "," },
                    { Key.OemPeriod, "Period" },
                    { Key.Oem1, "Semicolon" },
                    { Key.Oem2, "Slash" },
                    { Key.Oem3, "Backtick" },
                    { Key.Oem4, "OpenBracket" },
                    { Key.Oem5, "Backslash" },
                    { Key.Oem6, "CloseBracket" },
                    { Key.Oem7, "Quote" },
                    { Key.Delete, "Del" },
                    { Key.Return, "Enter" }
                };

                if (keyDict.ContainsKey(key))
                {
                    keyString = keyDict[key];
                }
                else if (key >= Key.D0 && key <= Key.D9)
                {
                    // Top-row digits become the bare digit, e.g. D7 - D0 = 7 gives "7".
                    keyString = (key - Key.D0).ToString();
                }
                else if (key >= Key.NumPad0 && key <= Key.NumPad9)
                {
                    // Keypad digits get a "Num" prefix, e.g. NumPad3 gives "Num3".
                    keyString = $"Num{key - Key.NumPad0}";
                }
                else if (key >= Key.F1 && key <= Key.F24)
                {
                    keyString = key.ToString();
                }
                else
                {
                    keyString = key.ToString();
                }

                // Modifiers keep their press order, so pressing Shift, then Ctrl, then K gives
                // "Shift+Ctrl+K".
                var combination = new List<string>(pressedModifiers) { keyString };
                var shortcutString = string.Join("+", combination);
                ((TextBox)sender).Text = shortcutString;

                // The text box is updated even when there is no view model; only the stored
                // ShortcutKey depends on it.
                if (DataContext is CustomActionWindowViewModel viewModel)
                {
                    viewModel.Action.ShortcutKey = shortcutString;
                }
            }
        }

        private void ShortcutBox_PreviewKeyUp_1(object sender, KeyEventArgs e)
        {
            // Only when all modifiers are released is the list reset, so releasing one of two held
            // modifiers keeps both in it.
            if (Keyboard.Modifiers == ModifierKeys.None) pressedModifiers.Clear();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside the text box's control template, so its TemplatedParent is
            // the text box to clear.
            if (sender is Button button && button.TemplatedParent is TextBox textBox)
            {
                textBox.Clear();
            }
        }
    }
}
