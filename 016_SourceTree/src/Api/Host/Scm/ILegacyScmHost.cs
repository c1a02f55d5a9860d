/*
 * Callback-style contract for a repository host: listing repositories for a user, for a grouping
 * or the ones the user follows, listing groupings, creating a repository and checking login. Each
 * call returns at once and reports through actions; list successes pass repos, a bool and the same
 * params, and failures pass the params, an int and a message.
 */
using System;
using System.Collections.Generic;

using SourceTree.Model;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Api.Host.Model;

namespace SourceTree.Api.Host.Scm
{
	public interface ILegacyScmHost
	{
        /// <summary>
        /// The grouping is a plain string here, whereas IScmHost takes a HostedUserGrouping object.
        /// </summary>
        void ListRepositoriesForGroupingsAsync(HostingRepoListParams parameters, String grouping, Action<IEnumerable<HostedRepo>, bool, HostingRepoListParams> outerSuccessAction, Action<HostingRepoListParams, int, string> outerFailureAction, int? pageToRequest);

		void ListRepositoriesForUserAsync(HostingRepoListParams parameters, Action<IEnumerable<HostedRepo>, bool, HostingRepoListParams > outerSuccessAction, Action<HostingRepoListParams, int, string> outerFailureAction, int? pageToRequest);

		void ListGroupingsForUserAsync(HostingRepoListParams parameters, Action<HostingRepoListParams> outerSuccessAction, Action<HostingRepoListParams, int, string> outerFailureAction);

		void ListRepositoriesUserFollowsAsync(HostingRepoListParams parameters, Action<IEnumerable<HostedRepo>, bool, HostingRepoListParams> outerSuccessAction, Action<HostingRepoListParams, int, string> outerFailureAction);
		
        void CreateRepositoryAsync(IAccount selectedAccount, string name, string selectedOwner, string description, string homePage, bool isPrivate, RepoType selectedRepoType, Action<bool, string> createRepoCompleted);

        /// <summary>
        /// Check that the host accepts the auth credentials in the account
        /// </summary>
        /// <param name="account"></param>
        void CheckLoginAsync(IAccount account, Action<bool /* success */, string /* message if present*/> checkPasswordCompleted);


	}
}
