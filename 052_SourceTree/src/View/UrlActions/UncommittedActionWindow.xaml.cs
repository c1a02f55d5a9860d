/*
 * A window that loads its XAML and offers every UncommittedChangesAction value as a static list of
 * options for binding.
 */
using System;
using SourceTree.Controls;
using SourceTree.ViewModel.UrlActions;

namespace SourceTree.View.UrlActions
{
    public partial class UncommittedActionWindow : STWindow
    {
        public static Array Options => Enum.GetValues(typeof(UncommittedChangesAction));

        public UncommittedActionWindow()
        {
            InitializeComponent();
        }
    }
}
