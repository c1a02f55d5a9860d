/*
 * Holds the state of a font chooser: the system font families to pick from, the chosen family,
 * typeface and size, and two commands that end the dialog. Those commands set DialogResult to
 * false or true. Choosing a family resets the typeface to that family's first one.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using SourceTree.Utils;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    internal class FontPickerWindowViewModel : Notifier
    {
        private bool? _dialogResult;
        private FontFamily _selectedFontFamily;
        private FamilyTypeface _selectedTypeface;
        /// <summary>
        /// Starting size, kept until the view sets another.
        /// </summary>
        private double _selectedFontSize = 11.0;

        public FontPickerWindowViewModel()
        {
            FontFamilies = new ObservableCollection<FontFamily>(Fonts.SystemFontFamilies);
            CancelCommand = new RelayCommand(p => DialogResult = false);
            ConfirmCommand = new RelayCommand(p => DialogResult = true);
        }

        public ICommand CancelCommand { get; }

        public ICommand ConfirmCommand { get; }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }

        public ObservableCollection<FontFamily> FontFamilies { get; }

        public FontFamily SelectedFontFamily
        {
            get { return _selectedFontFamily; }
            set
            {
                // SetProperty reports whether the value changed, so picking the same family again
                // keeps the current typeface; FirstOrDefault yields null for a family without
                // typefaces.
                if (SetProperty(ref _selectedFontFamily, value))
                {
                    SelectedTypeface = SelectedFontFamily.FamilyTypefaces.FirstOrDefault();
                }
            }
        }

        public double SelectedFontSize
        {
            get { return _selectedFontSize; }
            set { SetProperty(ref _selectedFontSize, value); }
        }

        public FamilyTypeface SelectedTypeface
        {
            get { return _selectedTypeface; }
            set { SetProperty(ref _selectedTypeface, value); }
        }
    }
}
