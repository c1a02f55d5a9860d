/*
 * Panel whose double-click on the existing-repositories list runs the open command of its
 * RemoteUrlActionWindowViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceTree.ViewModel.UrlActions;

namespace SourceTree.View.UrlActions
{
    public partial class UrlActionOpenExistingPanel : UserControl
    {
        public UrlActionOpenExistingPanel()
        {
            InitializeComponent();
        }

        private RemoteUrlActionWindowViewModel ViewModel => DataContext as RemoteUrlActionWindowViewModel;

        private void ExistingReposOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Nothing runs for another DataContext type; subscribing to the returned observable
            // starts the command.
            ViewModel?.OpenCommand.Execute().Subscribe();
        }
    }
}
