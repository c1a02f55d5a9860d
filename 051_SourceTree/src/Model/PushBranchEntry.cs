using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SourceTree.Model
{
	/// <summary>
	/// A local branch to push, the remote branch it goes to, and whether to set it as tracking.
	/// </summary>
	public class PushBranchEntry : INotifyPropertyChanged
	{
		private string _localBranch;
		private string _remoteBranch;
		private bool _push;
		private bool _track;

		public event PropertyChangedEventHandler PropertyChanged;

		public string LocalBranch { get => _localBranch; set => Set(ref _localBranch, value); }
		public string RemoteBranch { get => _remoteBranch; set => Set(ref _remoteBranch, value); }
		public bool Push { get => _push; set => Set(ref _push, value); }
		public bool Track { get => _track; set => Set(ref _track, value); }

		private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
		{
			if (Equals(field, value)) return;
			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
