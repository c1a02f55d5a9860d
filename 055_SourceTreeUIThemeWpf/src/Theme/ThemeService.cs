/*
 * Applies a theme by turning its color and brush tables into application-wide WPF resources.
 * SetTheme stores the theme, and RefreshTheme removes the previously merged dictionaries and
 * merges two new ones. One dictionary is keyed by the theme's string names; the other overrides
 * WPF's SystemColors brush keys. Private WPF caches are then invalidated through reflection, and
 * only after all of that does CurrentThemeChanged fire. A static cache of frozen brushes, keyed by
 * color, lets shell keys that share a color share one brush instance.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme {
    /// <summary>
    /// Exported to MEF as IThemeService. The first instance constructed also becomes the static
    /// Instance that ThemeBrush subscribes through.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IThemeService))]
    public class ThemeService : IThemeService {
        /// <summary>
        /// Assigned only by the first constructor call and never replaced, so later instances do
        /// not become Instance.
        /// </summary>
        public static IThemeService Instance { get; private set; }
        
        public ITheme CurrentTheme { get; private set; }

        public event EventHandler CurrentThemeChanged;

        // One frozen brush instance per color, shared by the entire app
        private static readonly ConcurrentDictionary<Color, SolidColorBrush> _brushCache = new ConcurrentDictionary<Color, SolidColorBrush>();

        /// <summary>
        /// Both dictionaries are remembered so that the next RefreshTheme can remove exactly the
        /// ones it merged earlier.
        /// </summary>
        private ResourceDictionary _shellThemeDictionary;

        private ResourceDictionary _currentThemeDictionary;

        // We'll want to reset our system resources after the global resources are updated
        // Alas, SourceTree doesn't compile with `InternalsVisibleTo` so we use good ol' reflection. This
        // might make breaking changes later with WPF, though it hasn't changed since WPF 4 so I think it's
        // unlikely.
        private readonly MethodInfo SystemColors_InvalidateColors;
        private readonly MethodInfo SystemResources_OnThemeChanged;
        private readonly MethodInfo SystemResources_InvalidateResources;

        /// <summary>
        /// Static and assigned only by the first instance's constructor. It creates each brush
        /// frozen, which lets a single instance be shared across the app.
        /// </summary>
        private static Func<Color, SolidColorBrush> _brushFactory;

        public ThemeService() {
            if (Instance == null) {
                Instance = this;

                // set the class' static factory reference for brush creation
                _brushFactory = (color) => {
                    var brush = new SolidColorBrush(color);
                    brush.Freeze();
                    return brush;
                };
            }

            // Each reflective lookup may come back null. UpdateSystemResources skips any null
            // lookup instead of invoking it.
            SystemColors_InvalidateColors = typeof(SystemColors).GetMethod("InvalidateCache", BindingFlags.NonPublic | BindingFlags.Static);

            var presentationFoundationAssembly = Assembly.GetAssembly(typeof(Window));
            if (presentationFoundationAssembly != null) {
                var sysresType = presentationFoundationAssembly.GetType("System.Windows.SystemResources");
                if (sysresType != null) {
                    SystemResources_OnThemeChanged = sysresType.GetMethod("OnThemeChanged", BindingFlags.NonPublic | BindingFlags.Static);
                    SystemResources_InvalidateResources = sysresType.GetMethod("InvalidateResources", BindingFlags.NonPublic | BindingFlags.Static);
                }
            }
        }

        /// <summary>
        /// RefreshTheme runs before the event, so handlers such as ThemeBrush's see the new
        /// CurrentTheme with its resources already merged.
        /// </summary>
        public void SetTheme(ITheme newTheme) {
            this.CurrentTheme = newTheme;

            RefreshTheme();

            // fire events
            this.CurrentThemeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Requires CurrentTheme and Application.Current to be set. Calling it directly rebuilds
        /// the resources from the same theme without raising CurrentThemeChanged.
        /// </summary>
        public void RefreshTheme() {
            // Cleared first so the cache holds only brushes for the theme being applied.
            _brushCache.Clear();

            // clean up old resource dictionaries that are lying around
            if (this._currentThemeDictionary != null) {
                Application.Current.Resources.MergedDictionaries.Remove(this._currentThemeDictionary);
            }

            if (this._shellThemeDictionary != null) {
                Application.Current.Resources.MergedDictionaries.Remove(this._shellThemeDictionary);
            }

            // A fresh dictionary is built each time because Add throws on a key it already holds.
            // A key present in both ThemeColors and ThemeBrushes also throws here.
            _currentThemeDictionary = new ResourceDictionary();

            // Add colors to the resource dictionary
            foreach (var entry in CurrentTheme.ThemeColors) {
                _currentThemeDictionary.Add(entry.Key, entry.Value); 
            }

            // Add brushes next
            foreach (var entry in CurrentTheme.ThemeBrushes) {
                // Make sure brush is in our cache
                _brushCache.GetOrAdd(entry.Value.Color, _brushFactory);
                // The cache receives a frozen brush for this color, while the resource entry is
                // the theme's own brush instance.
                _currentThemeDictionary.Add(entry.Key, entry.Value);
            }

            // Generate the shell theme resource dictionary for the system color keys
            _shellThemeDictionary = GenerateShellColorsDictionary();

            // The shell dictionary is merged first and the theme dictionary second. WPF searches
            // merged dictionaries from last to first, so the theme's entries would win on a shared
            // key.
            Application.Current.Resources.MergedDictionaries.Add(_shellThemeDictionary);
            Application.Current.Resources.MergedDictionaries.Add(_currentThemeDictionary);

            UpdateSystemResources();
        }

        private void UpdateSystemResources() {
            if (this.SystemColors_InvalidateColors != null) {
                this.SystemColors_InvalidateColors.Invoke(null, null);
            }
            if (this.SystemResources_OnThemeChanged != null) {
                this.SystemResources_OnThemeChanged.Invoke(null, null);
            }
            if (this.SystemResources_InvalidateResources != null) {
                this.SystemResources_InvalidateResources.Invoke(null, new object[] { false });
            }
        }

        /// <summary>
        /// Maps each of WPF's 25 SystemColors brush keys to a cached frozen brush for the matching
        /// named theme color. Colors that repeat share one instance: with HighContrastTheme,
        /// Control, ControlLight, ControlLightLight and Window all resolve to
        /// SystemColors.WindowColor, so all four keys get the same brush.
        /// </summary>
        private ResourceDictionary GenerateShellColorsDictionary() {
            return new ResourceDictionary {
                { SystemColors.ActiveBorderBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ActiveBorder"), _brushFactory)},
                { SystemColors.ActiveCaptionBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ActiveCaption"), _brushFactory)},
                { SystemColors.ActiveCaptionTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ActiveCaptionText"), _brushFactory)},

                { SystemColors.ControlBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("Control"), _brushFactory)},
                { SystemColors.ControlDarkBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ControlDark"), _brushFactory)},
                { SystemColors.ControlDarkDarkBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ControlDarkDark"), _brushFactory)},
                { SystemColors.ControlLightBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ControlLight"), _brushFactory)},
                { SystemColors.ControlLightLightBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ControlLightLight"), _brushFactory)},
                { SystemColors.ControlTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ControlText"), _brushFactory)},

                { SystemColors.GrayTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("GrayText"), _brushFactory)},

                { SystemColors.GradientActiveCaptionBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("GradientActiveCaption"), _brushFactory)},
                { SystemColors.GradientInactiveCaptionBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("GradientInactiveCaption"), _brushFactory)},

                { SystemColors.HighlightBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("Highlight"), _brushFactory)},
                { SystemColors.HighlightTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("HighlightText"), _brushFactory)},

                { SystemColors.InactiveBorderBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("InactiveBorder"), _brushFactory)},
                { SystemColors.InactiveCaptionBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("InactiveCaption"), _brushFactory)},
                { SystemColors.InactiveCaptionTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("InactiveCaptionText"), _brushFactory)},

                { SystemColors.MenuBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("Menu"), _brushFactory)},
                { SystemColors.MenuBarBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("MenuBar"), _brushFactory)},
                { SystemColors.MenuHighlightBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("MenuHighlight"), _brushFactory)},
                { SystemColors.MenuTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("MenuText"), _brushFactory)},

                { SystemColors.ScrollBarBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("ScrollBar"), _brushFactory)},

                { SystemColors.WindowBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("Window"), _brushFactory)},
                { SystemColors.WindowFrameBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("WindowFrame"), _brushFactory)},
                { SystemColors.WindowTextBrushKey, _brushCache.GetOrAdd(this.CurrentTheme.GetColor("WindowText"), _brushFactory)}
            };
        }
    }
}
