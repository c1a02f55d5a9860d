/*
 * Models bookmark tree nodes: a shared base raises two events for listeners, a folder node holds
 * children and keeps its child and expansion flags in step with its collection, and a leaf node
 * stands for one repository. Both node kinds raise BookmarkUpdated after base editing finishes, so
 * a rename reaches listeners. The repository node keeps Path and RepoType for XML serialization
 * and ignores the attached Repository and its open flag. It also re-subscribes to each newly
 * assigned Repository, so that repository's IconPath changes show up as IconUrl changes.
 */
using ReactiveUI;
using SourceTree.Bookmarks;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reactive.Linq;
using System.Xml.Serialization;

namespace SourceTree.Model
{
    public abstract class AbstractBookmarkNode : TreeViewNode, IBookmark
    {
        #region Events
        public event EventHandler<EventArgs> BookmarkUpdated;
        public event EventHandler<EventArgs> RefreshStatusRequested;

        /// <summary>
        /// The handler is copied to a local before the null check, so a listener that unsubscribes
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        public void RaiseBookmarkUpdatedEvent()
        {
            EventHandler<EventArgs> handler = BookmarkUpdated;
            if (handler != null)
            {
                EventArgs args = new EventArgs();
                handler(this, args);
            }
        }

        /// <summary>
        /// Uses the same local-copy pattern and is called from BookmarkNode.RefreshStatus.
        /// </summary>
        public void RaiseRefreshStatusRequestedEvent()
        {
            EventHandler<EventArgs> handler = RefreshStatusRequested;
            if (handler != null)
            {
                EventArgs args = new EventArgs();
                handler(this, args);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// string.Format calls ToString on Parent and writes an empty string when Parent is null; a
        /// bookmark parent adds its own text, so the output nests up the tree.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Name: {0}; Level: {1}; IsLeaf:{2}; Parent: {3}", Name, Level, IsLeaf, Parent);
        }

        #endregion
    }

    public class BookmarkFolderNode : AbstractBookmarkNode
    {
        #region Constructors
        public BookmarkFolderNode()
        {
            this._isLeaf = false;
            // On every change to Children, the folder collapses if it is now empty, then notifies
            // HasChildren, IsLeaf and IsExpanded so bound views refresh.
            Observable
                .FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => this.Children.CollectionChanged += h,
                h => this.Children.CollectionChanged -= h)
                .Subscribe(x =>
                {
                    if (!HasChildren)
                    {
                        IsExpanded = false;
                    }

                    OnPropertyChanged("HasChildren");
                    OnPropertyChanged("IsLeaf");
                    OnPropertyChanged("IsExpanded");
                });
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// The base runs first so editing is complete before listeners handle the rename.
        /// </summary>
        protected override void FinishEditing()
        {
            base.FinishEditing();

            // trigger folder rename updates
            RaiseBookmarkUpdatedEvent();
        }
        #endregion


        #region Helpers

        /// <summary>
        /// The child is detached from its old parent first so it is never listed under two folders;
        /// for example, a child of folder A passed to B.AddChild is removed from A, its Parent is
        /// set to B, and it is appended to B.Children.
        /// </summary>
        public void AddChild(TreeViewNode child)
        {
            if (child.Parent != null)
            {
                child.Parent.Children.Remove(child);
            }
            child.Parent = this;
            this.Children.Add(child);
        }
        #endregion
    }

    /// <summary>
    /// <see cref="BookmarkNode"/> represents repository.
    /// </summary>
    public class BookmarkNode : AbstractBookmarkNode
    {
        private string _path;
        private Repository _repo;
        private RepoType _repoType;
        private bool _isRepoOpen;

        public BookmarkNode()
        {
            _isLeaf = true;
        }

        /// <summary>
        /// IconUrl is computed from Repo, so it has no change notification of its own; this relays
        /// IconPath changes under the IconUrl name.
        /// </summary>
        private void Repo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(Repository.IconPath))
            {
                this.RaisePropertyChanged(nameof(IconUrl));
            }
        }

        public string Path
        {
            get { return this._path; }
            set
            {
                this.RaiseAndSetIfChanged(ref _path, value);
            }
        }

        public RepoType RepoType
        {
            get { return this._repoType; }
            set
            {
                this.RaiseAndSetIfChanged(ref _repoType, value);
            }
        }

        /// <summary>
        /// This is null while no Repository is attached.
        /// </summary>
        public string IconUrl => Repo?.IconPath;

        [XmlIgnore]
        public Repository Repo
        {
            get { return this._repo; }
            // The handler is removed from the old repository before the swap and added to the new
            // one after, so only the current repository's icon changes reach this node; assigning
            // the same repository leaves exactly one subscription.
            set
            {
                if (Repo != null)
                {
                    Repo.PropertyChanged -= Repo_PropertyChanged;
                }
                this.RaiseAndSetIfChanged(ref _repo, value);
                if (Repo != null)
                {
                    Repo.PropertyChanged += Repo_PropertyChanged;
                }
            }
        }

        [XmlIgnore]
        public bool IsRepoOpen
        {
            get { return this._isRepoOpen; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isRepoOpen, value);
            }
        }

        /// <summary>
        /// Nodes are equal when Name, RepoType, Repo (via Repo.Equals) and Path all match, with
        /// null matching null; two nodes with the same Name and RepoType, no Repo and the same Path
        /// are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            BookmarkNode toCompare = obj as BookmarkNode;
            if (toCompare == null) return false;
            return string.Equals(toCompare.Name, Name)
                   && (toCompare.Repo == null && Repo == null || toCompare.Repo != null && Repo != null && toCompare.Repo.Equals(Repo))
                   && (toCompare.RepoType == RepoType)
                   && ((toCompare.Path == null && Path == null) || (toCompare.Path != null && Path != null && toCompare.Path.Equals(Path)));
        }

        protected override void FinishEditing()
        {
            base.FinishEditing();

            // trigger repo rename updates
            RaiseBookmarkUpdatedEvent();
        }

        /// <summary>
        /// This only raises RefreshStatusRequested; the subscribed handlers do the refresh.
        /// </summary>
        public void RefreshStatus()
        {
            RaiseRefreshStatusRequestedEvent();
        }

    }
}
