/*
 * Code-behind for a window that lists the current theme's brushes and colors as editable entries,
 * writes every edit straight back into that theme and asks the theme service to refresh. The lists
 * are rebuilt from ThemeService.Instance.CurrentTheme when the window loads and whenever the
 * service reports a theme change. Brush entries wrap the theme's own brush objects, while color
 * entries wrap each color in a new brush and write back only its Color. Export and import move the
 * whole theme to and from a JSON file.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Microsoft.Win32;

using Newtonsoft.Json;

using SourceTree.UI.Theme.Wpf.Theme;

namespace SourceTree.UI.Theme.Wpf.Utilities
{
    public partial class ThemeEditorWindow
    {
        /// <summary>
        /// Holds entries for ThemeColors; each brush here is created only to carry a color and is
        /// not part of the theme.
        /// </summary>
        private readonly ObservableCollection<ThemeBrushEditModel> _themeEditShellBrushes =
            new ObservableCollection<ThemeBrushEditModel>();

        /// <summary>
        /// Holds entries for ThemeBrushes, each wrapping the brush object stored in the theme.
        /// </summary>
        private readonly ObservableCollection<ThemeBrushEditModel> _themeEditBrushes =
            new ObservableCollection<ThemeBrushEditModel>();

        public ThemeEditorWindow()
        {
            this.InitializeComponent();

            this.Loaded += this.ThemeEditorWindow_Loaded;

            ThemeService.Instance.CurrentThemeChanged += Instance_CurrentThemeChanged;
        }

        private void Instance_CurrentThemeChanged(object sender, System.EventArgs e)
        {
            this.UpdateThemeBinding();
        }

        private void ThemeEditorWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateThemeBinding();
        }

        private void UpdateThemeBinding()
        {
            // Handlers are detached before the lists are cleared, so discarded entries cannot keep
            // writing into the theme.
            foreach (var brush in _themeEditBrushes)
            {
                brush.PropertyChanged -= ThemeBrushEditModel_PropertyChanged;
            }
            foreach (var brush in _themeEditShellBrushes)
            {
                brush.PropertyChanged -= ThemeColorEditModel_PropertyChanged;
            }

            this._themeEditBrushes.Clear();
            this._themeEditShellBrushes.Clear();

            foreach (var item in ThemeService.Instance.CurrentTheme.ThemeBrushes)
            {
                var brushModel = new ThemeBrushEditModel
                {
                    ColorName = item.Key,
                    Brush = item.Value
                };
                brushModel.PropertyChanged += ThemeBrushEditModel_PropertyChanged;
                _themeEditBrushes.Add(brushModel);
            }

            // ThemeColors entries go to the shell list with a different handler, because their
            // edits must be stored as a Color, not as a brush.
            foreach (var item in ThemeService.Instance.CurrentTheme.ThemeColors)
            {
                var brushModel = new ThemeBrushEditModel
                {
                    ColorName = item.Key,
                    Brush = new System.Windows.Media.SolidColorBrush(item.Value)
                };
                brushModel.PropertyChanged += ThemeColorEditModel_PropertyChanged;
                _themeEditShellBrushes.Add(brushModel);
            }

            // Reassigning ItemsSource points each list at its refilled collection after every
            // rebuild.
            this.ThemeColorList.ItemsSource = this._themeEditBrushes;
            this.ThemeColorShellList.ItemsSource = this._themeEditShellBrushes;

            this.ThemeName.Text = ThemeService.Instance.CurrentTheme.Name;
        }

        private void ThemeBrushEditModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = sender as ThemeBrushEditModel;
            // The indexer adds the key if it is missing and replaces it otherwise. RefreshTheme
            // then runs on every PropertyChanged, whichever property changed.
            ThemeService.Instance.CurrentTheme.ThemeBrushes[model.ColorName] = model.Brush;
            ThemeService.Instance.RefreshTheme();
        }

        private void ThemeColorEditModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = sender as ThemeBrushEditModel;
            // Only the brush's Color is copied back, which keeps ThemeColors holding plain colors.
            ThemeService.Instance.CurrentTheme.ThemeColors[model.ColorName] = model.Brush.Color;
            ThemeService.Instance.RefreshTheme();
        }

        private void ExportTheme_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Filter = "JSON Files(*.json)|*.json|All(*.*)|*"
            };
            // GetValueOrDefault(false) treats a cancelled or closed dialog as no choice, so
            // nothing is written.
            if (dlg.ShowDialog().GetValueOrDefault(false))
            {
                var serializer = new JsonSerializer
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                };

                // Leaving the using blocks disposes both writers, which flushes the indented JSON
                // to the file. Null-valued properties are omitted.
                using (var sw = new StreamWriter(dlg.FileName))
                using (var writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, ThemeService.Instance.CurrentTheme);
                }
            }
        }

        private void ImportTheme_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = "JSON Files(*.json)|*.json|All(*.*)|*";
            if (dlg.ShowDialog().GetValueOrDefault(false))
            {
                var json = File.ReadAllText(dlg.FileName);
                // The file is always read as a CustomTheme, whatever theme type was exported.
                // Json.NET builds it through that class's only constructor, matching parameters to
                // JSON property names.
                var theme = JsonConvert.DeserializeObject<CustomTheme>(json);
                ThemeService.Instance.SetTheme(theme);
            }
        }
    }
}
