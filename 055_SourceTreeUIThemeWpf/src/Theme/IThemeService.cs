/*
 * Declares a holder of the current theme that can set or refresh it and raises a change event.
 */
using System;

namespace SourceTree.UI.Theme.Wpf.Theme
{
    public interface IThemeService
    {
        ITheme CurrentTheme { get; }

        event EventHandler CurrentThemeChanged;

        void SetTheme(ITheme newTheme);

        void RefreshTheme();
    }
}
