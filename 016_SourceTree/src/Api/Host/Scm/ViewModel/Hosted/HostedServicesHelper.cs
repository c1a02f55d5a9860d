/*
 * Checks a hosting account before it is accepted, showing a notification dialog and returning
 * false at the first rule it breaks. A Bitbucket.Server account must have an absolute base URL,
 * and Bitbucket or GitHub accounts must not use an email address as the username.
 */
using SourceTree.Notifications;
using System;

namespace SourceTree.Api.Host.Scm.ViewModel.Hosted
{
    public class HostedServicesHelper
    {
        public static bool ValidateHostingAccount(SourceTree.Model.IAccount acc, INotificationsManager notificationsManager)
        {
            // Host ids are compared ignoring case, so an id of "bitbucket.server" also takes this
            // branch.
            if (acc.HostInstance.Host.Id.Equals("Bitbucket.Server", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!Uri.TryCreate(acc.HostInstance.BaseUrl, UriKind.Absolute, out Uri url))
                {
                    notificationsManager.ShowNotificationDialog(SourceTree.Localisation.Messages.HostAccountBadURLTitle, SourceTree.Localisation.Messages.HostAccountBadURLMsg);
                    return false;
                }
                acc.HostInstance.BaseUrl = url.AbsoluteUri;
            }

            if (acc.HostInstance.Host.Id.Equals("Bitbucket", StringComparison.InvariantCultureIgnoreCase)
                || acc.HostInstance.Host.Id.Equals("GitHub", StringComparison.InvariantCultureIgnoreCase))
            {
                // Any '@' anywhere in the username is treated as an email address.
                if (acc.Credentials.Username.Contains("@"))
                {
                    notificationsManager.ShowNotificationDialog(SourceTree.Localisation.Messages.HostAccountBadUsernameTitle, SourceTree.Localisation.Messages.HostAccountUsernameNotEmailMsg);
                    return false;
                }
            }

            return true;
        }
    }
}
