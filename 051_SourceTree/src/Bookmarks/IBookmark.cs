using System;

namespace SourceTree.Bookmarks
{
	/// <summary>
	/// Bookmark nodes expose both the events and methods that raise them, so other objects can
	/// trigger these notifications without owning the events.
	/// </summary>
	public interface IBookmark
	{
		#region Events

		/// <summary>
		/// Event for when the bookmark is updated.
		/// </summary>
		event EventHandler<EventArgs> BookmarkUpdated;

		/// <summary>
		/// Event for when the bookmark's status is requested.
		/// </summary>
		event EventHandler<EventArgs> RefreshStatusRequested;

		#endregion

		#region Methods

		/// <summary>
		/// Invoked by things wishing to raise the bookmark updated event.
		/// </summary>
		void RaiseBookmarkUpdatedEvent();

		/// <summary>
		/// Invoked by things wishing to raise the request bookmark status event.
		/// </summary>
		void RaiseRefreshStatusRequestedEvent();

		#endregion
	}
}
