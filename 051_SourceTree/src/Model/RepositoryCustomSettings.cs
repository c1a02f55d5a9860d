/*
 * Stores per-repository settings as public fields on a type marked Serializable. The constructor
 * sets the defaults: auto refresh of the repository and its remotes, a sidebar width of 210, two
 * expanded sidebar sections and an empty subtree link list. RemoteProjectLinks is created on first
 * read with change tracking on. ToString gives a one-line summary that reports each collection by
 * its count.
 */
using System;
using System.Collections.Generic;
using SourceTree.Localisation;
using SourceTree.Shared;

namespace SourceTree.Model
{
    /// <summary>
    /// All these things can be overridden per-repo
    /// </summary>
    [Serializable]
    public class RepositoryCustomSettings
    {
        public bool AutoRefresh;
        public bool AutoRefreshRemotes;
        public List<CommitTextLink> CommitTextLinks;
        public string DraftCommitMsg;
        public UInt32 IncomingSavedCount;
        public DateTime LastCheckedRemotes;
        /// <summary>
        /// The field initializer makes Log the default view for every new instance.
        /// </summary>
        public RepoViewMode LastUsedView = RepoViewMode.Log;
        public int LogBranchFilterIndex;
        public UInt32 OutgoingSavedCount;
        private ReactiveUI.Legacy.ReactiveList<RepositoryRemoteProjectLink> _remoteProjectLinks;
        public List<string> SidebarExpandedItems;
        public double SidebarWidth;
        public List<SubtreeLink> SubtreeLinks;
        public bool NeedsLargeFilesPull;

        /// <summary>
        /// CommitTextLinks is left null here, which is why ToString falls back to a count of 0 for
        /// it.
        /// </summary>
        public RepositoryCustomSettings()
        {
            AutoRefresh = true;
            AutoRefreshRemotes = true;
            // The default expanded sections use localized label text, so the stored names follow
            // the current language.
            SidebarExpandedItems = new List<string>{ Labels.SidebarFileStatus, Labels.SidebarBranches };
            SidebarWidth = 210;
            SubtreeLinks = new List<SubtreeLink>();
        }

        public ReactiveUI.Legacy.ReactiveList<RepositoryRemoteProjectLink> RemoteProjectLinks
        {
            // The getter never returns null: assigning null just makes the next read create a new
            // empty list. Change tracking is enabled only on a list created here; an assigned list
            // keeps its own setting.
            get { return _remoteProjectLinks
                       ?? (_remoteProjectLinks = new ReactiveUI.Legacy.ReactiveList<RepositoryRemoteProjectLink> { ChangeTrackingEnabled = true }); }
            set => _remoteProjectLinks = value;
        }

        /// <summary>
        /// Collections are shown as counts, for example "CommitTextLinks:0". Reading
        /// RemoteProjectLinks here creates that list if it is absent, so its count is 0 rather than
        /// missing.
        /// </summary>
        public override string ToString()
        {
            return string.Join("; ", new List<string>
            {
                $"{nameof(AutoRefresh)}:{AutoRefresh}",
                $"{nameof(AutoRefreshRemotes)}:{AutoRefreshRemotes}",
                $"{nameof(CommitTextLinks)}:{CommitTextLinks?.Count ?? 0}",
                $"{nameof(DraftCommitMsg)}:{DraftCommitMsg}",
                $"{nameof(IncomingSavedCount)}:{IncomingSavedCount}",
                $"{nameof(LastCheckedRemotes)}:{LastCheckedRemotes}",
                $"{nameof(LastUsedView)}:{LastUsedView}",
                $"{nameof(LogBranchFilterIndex)}:{LogBranchFilterIndex}",
                $"{nameof(OutgoingSavedCount)}:{OutgoingSavedCount}",
                $"{nameof(RemoteProjectLinks)}:{RemoteProjectLinks?.Count ?? 0}",
                $"{nameof(SidebarExpandedItems)}:{SidebarExpandedItems?.Count ?? 0}",
                $"{nameof(SidebarWidth)}:{SidebarWidth}",
                $"{nameof(SubtreeLinks)}:{SubtreeLinks?.Count ?? 0}"
            });
        }
    }
}
