/*
 * Contract for a repository-bound view that can reapply a saved file selection to new records.
 */
using System.Collections.Generic;

using SourceTree.Model;

namespace SourceTree.ViewModel.ChangeSets {
	public interface IChangeSetViewModel {
		Repository Repository { get; }

		bool RestoreSelection(HashSet<string> savedSelection, IEnumerable<IFileStatusRecord> records);
	}
}
