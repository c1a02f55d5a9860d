/*
 * Names the flow steps: choose, init, and start or finish features, releases, hotfixes.
 */
namespace SourceTree.ViewModel.Flow {
	public enum FlowMode {
		Choose,
		Init,
		StartFeature,
		FinishFeature,
		StartRelease,
		FinishRelease,
		StartHotfix,
		FinishHotfix
	}
}
