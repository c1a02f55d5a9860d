/*
 * Picks a logo template for a host item by its concrete type and looks the template up by key in
 * the main window's resources.
 */
using SourceTree.UI.View.Welcome;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace SourceTree.UI.Selectors
{
    public class HostIconTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                var win = Application.Current.MainWindow;

                switch (item)
                {
                    case SourceTree.Host.Nordabex.NordaBexHost _:
                        return win.FindResource("AtlassianLogoInteractive") as DataTemplate;
                    case SourceTree.Host.Bitbucket.Server.BitbucketServerHost _:
                    case SourceTree.Host.Bitbucket.BitbucketHost _:
                        return win.FindResource("BitbucketLogoInteractive") as DataTemplate;
                }
            }

            // Null items and unlisted host types fall through to null, so no template is chosen. A
            // found resource that is not a DataTemplate also yields null.
            return null;
        }
    }
}
