/*
 * Enums for URL-triggered actions: handling uncommitted changes and choosing checkout, clone or
 * open.
 */
namespace SourceTree.ViewModel.UrlActions {
	public enum UncommittedChangesAction {
		Nothing,
		Stash,
		Clean
	}

	public enum RemoteUrlActionMode {
		CheckoutExisting,
		CloneNew,
		OpenExisting
	}
}
