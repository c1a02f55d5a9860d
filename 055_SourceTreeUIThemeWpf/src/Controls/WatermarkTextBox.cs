/*
 * Declares a TextBox subclass with no members, so it behaves as a plain TextBox.
 */
using System.Windows.Controls;

namespace SourceTree.UI.Theme.Wpf.Controls
{
    public class WatermarkTextBox : TextBox
    {
    }
}
