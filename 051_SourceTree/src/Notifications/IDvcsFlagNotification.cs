/*
 * A flag notification that also carries a DVCS as a string.
 */
using SourceTree.Model.Dvcss;

namespace SourceTree.Notifications;

public interface IDvcsFlagNotification : IFlagNotification
{
	string Dvcs { get; }
}
