/*
 * Builds diff view models for a repository as a composition-exported factory. The importing
 * constructor receives eight shared services, checks each for null and keeps them in get-only
 * properties. Each GenerateViewModel call then passes those same services, plus the per-call
 * repository, flags and tab container, into a newly created DiffViewModel.
 */
using System;
using System.ComponentModel.Composition;

using SourceTree.Configuration;
using SourceTree.Diagnostics;
using SourceTree.Dvcss;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.View.Process;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Repositories;


namespace SourceTree.View.Diff
{
	/// <summary>
	/// Registered under the interface type, so importers of IDiffViewFactory are given this class.
	/// </summary>
	[Export(typeof(IDiffViewFactory))]
	public class DiffViewFactory : IDiffViewFactory
	{

		/// <summary>
		/// Each property is get-only and set once in the constructor, so its value never changes
		/// after construction.
		/// </summary>
		public IRepositoryManager RepositoryManager
		{
			get;
		}

		public IRepositoryMonitorManager RepositoryMonitorManager
		{
			get;
		}

		public IDispatcher Dispatcher
		{
			get;
		}

		public IProcessDialogViewManager ProcessDialogViewManager
		{
			get;
		}

		public IFailureHandler FailureHandler
		{
			get;
		}

		public INotificationsManager NotificationsManager
		{
			get;
		}

		public IConfigurationManager ConfigurationManager
		{
			get;
		}

		public IDvcsManager DvcsManager
		{
			get;
		}

		/// <summary>
		/// The composition container uses this constructor and supplies every parameter from its
		/// exports.
		/// </summary>
		[ImportingConstructor]
		public DiffViewFactory (IDispatcher dispatcher,
		                        IRepositoryManager repositoryManager,
		                        IRepositoryMonitorManager repositoryMonitorManager,
		                        IProcessDialogViewManager processDialogViewManager,
		                        IFailureHandler failureHandler,
		                        INotificationsManager notificationsManager,
		                        IConfigurationManager configurationManager,
		                        IDvcsManager dvcsManager)
		{
			Require.ArgumentNotNull(() => dispatcher);
			Dispatcher = dispatcher;

			Require.ArgumentNotNull(() => repositoryManager);
			RepositoryManager = repositoryManager;

			Require.ArgumentNotNull(() => repositoryMonitorManager);
			RepositoryMonitorManager = repositoryMonitorManager;

			Require.ArgumentNotNull(() => processDialogViewManager);
			ProcessDialogViewManager = processDialogViewManager;

			Require.ArgumentNotNull(() => failureHandler);
			FailureHandler = failureHandler;

			Require.ArgumentNotNull(() => notificationsManager);
			NotificationsManager = notificationsManager;

			Require.ArgumentNotNull(() => dvcsManager);
			DvcsManager = dvcsManager;

			// Unlike the other seven, this argument is checked with a throw expression, so a null
			// here raises ArgumentNullException carrying the parameter name.
			ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
		}

		/// <summary>
		/// The repository, flags and tab container are passed through unchecked, and every call
		/// returns a new instance.
		/// </summary>
		public IDiffViewModel GenerateViewModel (Repository repository, bool modifiable, bool reversible, IRepositoryTabContainerViewModel repositoryTabContainerViewModel)
		{
			return new DiffViewModel(repository, modifiable, reversible, repositoryTabContainerViewModel, Dispatcher, RepositoryManager, RepositoryMonitorManager, ProcessDialogViewManager, FailureHandler, NotificationsManager, ConfigurationManager, DvcsManager);
		}
	}
}
