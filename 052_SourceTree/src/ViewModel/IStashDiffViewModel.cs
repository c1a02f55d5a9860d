/*
 * Contract for refreshing a diff view with given file records from a named stash.
 */
using System.Collections.Generic;

using SourceTree.Model;
using SourceTree.Repositories;

namespace SourceTree.ViewModel {
	public interface IStashDiffViewModel {
		void RefreshDiffForStash(string stashName, List<FileStatusRecord> FilesToDiff);
	}
}
