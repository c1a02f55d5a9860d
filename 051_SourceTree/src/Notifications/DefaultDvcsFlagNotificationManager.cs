/*
 * Exports the default flag-notification lookup through MEF, both by interface and by a named
 * contract. It receives every imported IDvcsFlagNotification and answers queries by filtering that
 * set.
 */
using SourceTree.Model.Dvcss;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SourceTree.Notifications
{
    [Export(typeof(IDvcsFlagNotificationsManager))]
    [Export("DefaultDvcsFlagNotificationManager", typeof(IDvcsFlagNotificationsManager))]
    public class DefaultDvcsFlagNotificationManager : IDvcsFlagNotificationsManager
    {
        private IEnumerable<IDvcsFlagNotification> _dvcsFlagNotifications;

        [ImportingConstructor]
        public DefaultDvcsFlagNotificationManager([ImportMany] IEnumerable<IDvcsFlagNotification> dvcsFlagNotifications)
        {
            _dvcsFlagNotifications = dvcsFlagNotifications;
        }

        /// <summary>
        /// Returns the first notification whose type is assignable to targetType, so subclasses of
        /// targetType also match, and whose Dvcs equals the DVCS acronym; it returns null when
        /// nothing matches or the import list is null.
        /// </summary>
        public IDvcsFlagNotification GetNotification(Type targetType, IDvcs dvcs)
        {
            return _dvcsFlagNotifications?.FirstOrDefault(n => targetType.IsAssignableFrom(n.GetType()) && n.Dvcs.Equals(dvcs.Acronym));
        }
    }
}
