/*
 * Indexes for the new-tab panels; Clone=3 skips 2, so Add=4, Create=5.
 */
namespace SourceTree.ViewModel.Repositories {
	public enum NewTabPanelIndex {
		Local,
		Remote,
		Clone = 3,
		Add,
		Create
	}
}
