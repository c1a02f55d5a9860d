/*
 * Shows a repository's name, path and icon straight from the wrapped Repository. Further details
 * are loaded asynchronously when InitAsync is awaited, and SizeOnDisk is refreshed afterwards.
 */
using ReactiveUI;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.ViewModel.Utils;
using System.Threading.Tasks;

namespace SourceTree.ViewModel.Dialogs
{
	public class RepositoryDetailsViewModel : ReactiveObject, IInitAsync
	{
		RepoDetails                   _repoDetails;
		Repository                    _repo;

		public RepositoryDetailsViewModel(Repository repo)
		{
			_repo = repo;
		}

		public string Name       => _repo.Name;
		public string Path       => _repo.Path;
		public string IconPath   => _repo.IconPath;

		public RepoDetails RepoDetails
		{
			get => _repoDetails;
			private set => this.RaiseAndSetIfChanged(ref _repoDetails, value);
		}

		public string SizeOnDisk
		{
			get
			{
				// Shows a dash until InitAsync has loaded the details.
				if(RepoDetails == null)
					return "-";
				// Picks the unit from the MiB value: for 2 MiB, sizeKiB is 2048 and bytes is
				// 2097152, giving "2.00 MiB (2,097,152 bytes)". Sizes under 1 KiB show bytes only.
				var sizeKiB = RepoDetails.SizeOnDiskMiB * 1024;
				var bytes = sizeKiB * 1024;
				if(sizeKiB < 1)
					return $"{bytes:n0} bytes";
				if(RepoDetails.SizeOnDiskMiB < 1)
					return $"{RepoDetails.SizeOnDiskMiB * 1024:0.00} KiB ({bytes:n0} bytes)";
				return $"{RepoDetails.SizeOnDiskMiB:0.00} MiB ({bytes:n0} bytes)";
			}
		}

		public async Task InitAsync()
		{
			// The repository's handler must implement IStatusSupport, because this explicit cast
			// throws otherwise.
			var repoDetails = await ((IStatusSupport)_repo.Handler).GetRepoDetailsAsync(_repo.Path);
			RepoDetails = repoDetails;
			// SizeOnDisk is computed from RepoDetails rather than stored, so it needs its own
			// change notification.
			this.RaisePropertyChanged(nameof(SizeOnDisk));
		}
	}
}
