using System.Windows.Input;
using SourceTree.Analytics;
using SourceTree.Utils;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel.Analytics
{
    /// <summary>
    /// Asks whether usage data may be sent; OK hands the choice to the analytics service and closes the window.
    /// </summary>
    public class AnalyticsWindowViewModel : Notifier
    {
        private bool? _dialogResult;
        private bool _isEnabled = true;

        public AnalyticsWindowViewModel(IAnalyticsService analyticsService)
        {
            OkCommand = new RelayCommand(p =>
            {
                analyticsService?.SetEnabled(IsEnabled);
                DialogResult = true;
            });
        }

        public ICommand OkCommand { get; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }
    }
}
