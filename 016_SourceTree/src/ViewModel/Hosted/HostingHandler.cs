/*
 * Drives repository listing against the SCM host resolved from an account, turning the host's
 * paged task results into callback calls. The instance GetRepositories walks the user's pages
 * through a local loop, then the followed list, then each grouping, and lets the callback halt the
 * walk. The static overload fetches a single page, choosing grouping or user listing, and wraps
 * failures in RestApiException. Both overloads resolve the host through GetScmHost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Logging;
using SourceTree.Security;
using SourceTree.Utils;
using SourceTree.Web;


namespace SourceTree.ViewModel.Hosted
{
    /// <summary>
    /// Fetches repository listings from the SCM host behind an account: one page (the static
    /// helpers) or every page (an instance, as the hosted-projects lists use it).
    /// </summary>
    public class HostingHandler
    {
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HostingHandler));

        public HostingHandler(IInteractionsManager interactionsManager, IWebManager webManager, IHostManager hostManager)
        {
            InteractionsManager = interactionsManager;
            WebManager = webManager;
            HostManager = hostManager;
        }

        public IInteractionsManager InteractionsManager { get; }

        public IWebManager WebManager { get; }

        public IHostManager HostManager { get; }

        /// <summary>
        /// Hands every page of the account's repositories to the callback: its own, then those it
        /// follows (IncludeFollowing), then each grouping's (IncludeOrganisations). The callback
        /// returns true to keep going; false, parameters.Cancel or the token stop the listing,
        /// which then returns false.
        /// </summary>
        public async Task<bool> GetRepositories(HostingRepoListParams parameters,
            Func<HostingRepoListParams, HostCallResult<IEnumerable<HostedRepo>>, bool> callback, CancellationToken ctx = default)
        {
            // A non-SCM account yields false without the callback ever being called.
            IScmHost scmHost = GetScmHost(parameters);
            if (scmHost == null)
            {
                return false;
            }

            // Re-evaluated before each page and each later stage, so a Cancel set inside the
            // callback takes effect at the next check.
            bool Go() => !parameters.Cancel && !ctx.IsCancellationRequested;

            async Task<bool> AllPages(HostedUserGrouping grouping)
            {
                // Pages are numbered from 1; the loop only falls through to return false when Go()
                // turns false.
                for (var page = 1; Go(); page++)
                {
                    var result = grouping == null
                        ? await scmHost.ListRepositoriesForUser(parameters, page, null)
                        : await scmHost.ListRepositoriesForGroupings(parameters, grouping, page, null);
                    // Repackages the paginated result as a plain sequence, keeping success,
                    // status, exception and message; a failed call with a null Result passes null
                    // items.
                    var repos = new HostCallResult<IEnumerable<HostedRepo>>(result.Result?.Items, result.Success, result.HttpStatusCode, result.UnderlyingException, result.Message);
                    if (!callback(parameters, repos))
                    {
                        return false;
                    }
                    // A failed page ends this source as finished after the callback has seen it,
                    // so the listing moves on: an error on page 3 of the user's repos still goes
                    // on to the followed repos.
                    if (!result.Success || !result.Result.HasMore)
                    {
                        return true;
                    }
                }
                return false;
            }

            if (!await AllPages(null))
            {
                return false;
            }

            // Followed repos come in one call with no page number; a false from the callback stops
            // the whole listing.
            if (parameters.IncludeFollowing && Go() && !callback(parameters, await scmHost.ListRepositoriesUserFollows(parameters, null)))
            {
                return false;
            }

            if (parameters.IncludeOrganisations && scmHost.AllowOrganizationRepos && Go())
            {
                // Groupings are requested for page 1 only; a null Result gives an empty sequence
                // and the method goes on.
                var groupings = await scmHost.ListGroupingsForUser(parameters, 1);
                foreach (var grouping in groupings.Result?.Items ?? Enumerable.Empty<HostedUserGrouping>())
                {
                    if (!await AllPages(grouping))
                    {
                        return false;
                    }
                }
            }

            // Reports whether cancellation is still clear, so a cancel arriving during the last
            // stage gives false even if every page was delivered.
            return Go();
        }

        /// <summary>
        /// Lists one page from the selected grouping when organisations are included and one is
        /// selected, otherwise from the user's repos, and returns parseResults' verdict with the
        /// host's message.
        /// </summary>
        public static async Task<Tuple<bool, string>> GetRepositories(HostingRepoListParams parameters, 
            Func<HostingRepoListParams, HostCallResult<PaginatedCollection<HostedRepo>>, bool> parseResults, 
            int page, string searchFor, CancellationToken ctx)
        {
            IScmHost scmHost = GetScmHost(parameters);

            Task<HostCallResult<PaginatedCollection<HostedRepo>>> taskToRun;
            if (parameters.IncludeOrganisations && parameters.SelectedGrouping != null)
            {
                taskToRun = scmHost.ListRepositoriesForGroupings(parameters, parameters.SelectedGrouping, page, searchFor);

            }
            else
            {
                taskToRun = scmHost.ListRepositoriesForUser(parameters, page, searchFor);
            }

            bool result = true;
            string message = String.Empty;
            // Exceptions raised while awaiting the host task or inside parseResults are rethrown
            // as RestApiException with the original as the inner exception.
            try {
                var taskResult = await taskToRun;
                result = result && parseResults(parameters, taskResult);
                // The message starts empty, so a non-null result always supplies the host's
                // message.
                if (String.IsNullOrWhiteSpace(message) && taskResult != null) {
                    message = taskResult.Message;
                } else if (taskResult != null) {
                    message = message + Environment.NewLine + taskResult.Message;
                }

            } catch (Exception ex) {
                throw new RestApiException(Labels.ScmHostUnableToListRepositoriesForUser, ex);
            }
            return new Tuple<bool, string>(result, message);
        }

    
        /// <summary>
        /// Logs and returns null when the account's host is not an IScmHost; a null Account or
        /// HostInstance throws instead.
        /// </summary>
        public static IScmHost GetScmHost(HostingRepoListParams parameters)
        {   
            if (!(parameters.Account.HostInstance.Host is IScmHost scmHost)) {
                Logger.LogError("Unable to List Repositories as the host ins not an SCM, [{0}]", parameters.Account.HostInstance.Host.GetType());
                return null;
            }	
            return scmHost;
        }
        
        
    }
}
