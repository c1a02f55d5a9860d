/*
 * A XAML-settable brush holder whose Brush property switches between LightBrush and DarkBrush
 * whenever ThemeService raises CurrentThemeChanged. It uses DarkBrush only when the new theme's
 * name is exactly "Dark".
 */
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Theme {
    public class ThemeBrush : DependencyObject {
        public static readonly DependencyProperty BrushProperty = DependencyProperty.Register(
            "Brush", typeof(Brush), typeof(ThemeBrush), new UIPropertyMetadata(null));

        public Brush Brush {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public static readonly DependencyProperty DarkBrushProperty = DependencyProperty.Register(
            "DarkBrush", typeof(Brush), typeof(ThemeBrush), new UIPropertyMetadata(null));

        public Brush DarkBrush {
            get { return (Brush)GetValue(DarkBrushProperty); }
            set { SetValue(DarkBrushProperty, value); }
        }

        public static readonly DependencyProperty LightBrushProperty = DependencyProperty.Register(
            "LightBrush", typeof(Brush), typeof(ThemeBrush), new UIPropertyMetadata(null, OnLightBrushChanged));

        /// <summary>
        /// Brush follows LightBrush only while the two still match. The constructor runs before
        /// XAML sets anything, so Brush and LightBrush both start null. Setting LightBrush then
        /// finds Brush equal to the old null value and copies the new brush across. Once a dark
        /// theme has swapped Brush, later LightBrush changes are not copied.
        /// </summary>
        private static void OnLightBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var themeBrush = (ThemeBrush)d;
            if (ReferenceEquals(themeBrush.Brush, e.OldValue)) {
                themeBrush.Brush = (Brush)e.NewValue;
            }
        }

        public Brush LightBrush {
            get { return (Brush)GetValue(LightBrushProperty); }
            set { SetValue(LightBrushProperty, value); }
        }

        public ThemeBrush() {
            this.Brush = this.LightBrush;

            ThemeService.Instance.CurrentThemeChanged += (s, e) => {
                if (ThemeService.Instance.CurrentTheme.Name == "Dark") {
                    this.Brush = this.DarkBrush;
                    return;
                }

                this.Brush = this.LightBrush;
            };
        }
    }
}
