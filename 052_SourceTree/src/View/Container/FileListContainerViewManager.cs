/*
 * Chooses which file-list container view factory builds the view model for a repository's change
 * set, from the factories MEF supplies at construction. Callers pick a FileListContainerUiOption,
 * often looked up by index, and GenerateViewModel resolves it to a factory and hands view model
 * creation to it. Resolution drops a staging factory when the repository's handler reports no
 * staging support, then falls back first to a factory without staging and then to the first
 * factory. Options compare equal by Index alone, so the index is what identifies a choice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using SourceTree.Repositories;
using SourceTree.View.ChangeSets;
using SourceTree.View.FileLists;
using SourceTree.ViewModel.Repositories;
using SourceTree.ViewModel.Container;
using SourceTree.Model;
using SourceTree.ViewModel.ChangeSets;

namespace SourceTree.View.Container {
	[Export ( typeof ( IFileListContainerViewManager ) )]
	public class FileListContainerViewManager : IFileListContainerViewManager {
		[ImportingConstructor]
		public FileListContainerViewManager ( [ImportMany] IEnumerable<IFileListContainerViewFactory> fileListContainerViewFactories, IFileListViewManager fileListViewManager ) {
			FileListContainerViewFactories = fileListContainerViewFactories;
			FileListViewManager = fileListViewManager;
		}

		/// <summary>
		/// Builds a new collection on every read, ordered by Index and then by the option type's
		/// full name, so options that share an index still come out in a fixed order.
		/// </summary>
		public ObservableCollection<FileListContainerUiOption> AvailableViewUiOptions => new ObservableCollection<FileListContainerUiOption> ( FileListContainerViewFactories.OrderBy ( factory => factory.FileListContainerUiOption.Index ).ThenBy ( factory => factory.FileListContainerUiOption.Type.FullName ).Select ( factory => factory.FileListContainerUiOption ) );

		public IFileListContainerViewModel GenerateViewModel ( FileListContainerUiOption fileListContainerUiOption, FileListUiOption fileListUiOption, AbstractChangeSetViewModel parentChangeSetViewModel, Repository repository, IRepositoryTabContainerViewModel repositoryTabContainerViewModel ) {
			var viewFactory = GetFileListViewFactory ( fileListContainerUiOption, repository );
			var viewModel = viewFactory.GenerateViewModel ( parentChangeSetViewModel, repository, repositoryTabContainerViewModel, fileListUiOption );
			return viewModel;
		}

		public IFileListContainerViewFactory GetFileListViewFactory ( FileListContainerUiOption fileListContainerUiOption, Repository repository ) {
			// Matching goes through FileListContainerUiOption.Equals, so any option with the same
			// Index selects the factory, whatever its label or icon.
			var factory = FileListContainerViewFactories.FirstOrDefault ( flo => flo.FileListContainerUiOption.Equals ( fileListContainerUiOption ) );

			// A null Handler counts as unknown support and keeps the staging factory; only a
			// handler that reports no staging removes it.
			if ( factory != null && factory.SupportsStaging && repository.Handler != null && !repository.Handler.SupportsStaging ) {
				factory = null;
			}

			if ( factory != null )
				return factory;
			// Here SupportsStaging is false, so this returns the first factory that does not use
			// staging, or null if every factory does.
			if ( repository.Handler != null && !repository.Handler.SupportsStaging ) {
				return FileListContainerViewFactories.FirstOrDefault ( flo => flo.SupportsStaging.Equals ( repository.Handler.SupportsStaging ) );
			}

			// Reached when nothing matched and staging is allowed or unknown; returns null only
			// when no factories were imported.
			return FileListContainerViewFactories.FirstOrDefault ();
		}

		public IFileListContainerViewFactory GetFileListViewFactory ( int index ) {
			return FileListContainerViewFactories.FirstOrDefault ( flo => flo.FileListContainerUiOption.Index.Equals ( index ) );
		}

		public FileListContainerUiOption GetFileListContainerUiOption ( int index ) {
			// An unknown index falls back to the first imported factory, taken in import order
			// rather than by Index.
			var option = GetFileListViewFactory ( index ) ?? FileListContainerViewFactories.FirstOrDefault ();

			if ( option == null ) {
				throw new Exception ( string.Format ( "Unable to find FileListContainer option for index [{0}]  or any.", index ) );
			}

			return option.FileListContainerUiOption;
		}

		public IEnumerable<IFileListContainerViewFactory> FileListContainerViewFactories { get; }

		public IFileListViewManager FileListViewManager { get; private set; }
	}

	public class FileListContainerUiOption {
		public FileListContainerUiOption ( int index, Type type, string label, string icon ) {
			Index = index;
			Type = type;
			Label = label;
			Icon = icon;
		}

		public int Index { get; private set; }

		public Type Type { get; private set; }

		public string Label { get; private set; }

		public string Icon { get; private set; }

		/// <summary>
		/// Only Index takes part in equality; Type, Label and Icon are ignored.
		/// </summary>
		public override bool Equals ( object obj ) {
			if ( !( obj is FileListContainerUiOption ) ) {
				return false;
			}

			var option = ( FileListContainerUiOption ) obj;

			return Index.Equals ( option.Index );
		}

		public override int GetHashCode () {
			return ToString ().GetHashCode ();
		}

		public override string ToString () {
			return Index.ToString () + Type + Label + Icon;
		}
	}
}
