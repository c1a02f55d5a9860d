using System.Linq;
using SourceTree.Model;

namespace SourceTree.UI.ViewModel.Welcome
{
	internal static class RepositoryExtensions
	{
		/// <summary>
		/// Links each remote of the repository that has no project link yet by its URL, then saves the links.
		/// </summary>
		public static void AutodetectRemoteProjectLinks(this Repository repo)
		{
			foreach (var remote in repo.Handler.GetRemoteRepositories(repo.Path).Where(r => repo.GetRemoteProjectLinkForRemote(r.Key) == null))
			{
				repo.RemoteProjectLinks.Add(new RepositoryRemoteProjectLink { RemoteName = remote.Key, CloneUrl = remote.Value });
			}
			repo.SaveConfig();
		}
	}
}
