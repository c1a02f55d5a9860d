/*
 * Holds a colour name and a brush for data binding. Each setter stores the value and then raises
 * PropertyChanged on every assignment, even when the new value equals the old one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Utilities
{
    /// <summary>
    /// One editable row of the theme editor: a resource key and its brush.
    /// </summary>
    public class ThemeBrushEditModel : INotifyPropertyChanged
    {
        private string _colorName;
        private SolidColorBrush _brush;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ColorName
        {
            get { return _colorName; }
            set { _colorName = value; OnPropertyChanged(); }
        }

        public SolidColorBrush Brush
        {
            get { return _brush; }
            set { _brush = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the ColorName setter raises
        /// the event for "ColorName" without passing it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
