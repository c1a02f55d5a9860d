using SourceTree.Utils;

namespace SourceTree.Model
{
    /// <summary>
    /// One line of a hunk: its +, - or space prefix, the line numbers on each side and whether it
    /// is selected.
    /// </summary>
    public class DiffHunkLine : Notifier
    {
        private bool _isSelected;

        public char Prefix { get; set; }

        public string BeforeLineNo { get; set; }

        public string AfterLineNo { get; set; }

        /// <summary>
        /// The text without prefix or line ending.
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// The line as it stood in the diff, with its ending.
        /// </summary>
        public string RawLine { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
