/*
 * Looks up the DVCS flag notification for a target type and DVCS.
 */
using SourceTree.Model.Dvcss;

using System;

namespace SourceTree.Notifications;

public interface IDvcsFlagNotificationsManager
{
	IDvcsFlagNotification GetNotification(Type targetType, IDvcs dvcs);
}
