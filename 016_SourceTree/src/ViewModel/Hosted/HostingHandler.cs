using System;
using System.Collections.Generic;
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
using SourceTree.Utils;


namespace SourceTree.ViewModel.Hosted
{
    /// <summary>
    /// Static helpers that fetch one page of a repository listing from the SCM host behind an
    /// account.
    /// </summary>
    public class HostingHandler
    {
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HostingHandler));

        /// <summary>
        /// Fetches one page and hands it to parseResults, whose return value becomes the success
        /// flag. The message is the host result's message, or empty when the result is null.
        /// </summary>
        public static async Task<Tuple<bool, string>> GetRepositories(HostingRepoListParams parameters, 
            Func<HostingRepoListParams, HostCallResult<PaginatedCollection<HostedRepo>>, bool> parseResults, 
            int page, string searchFor, CancellationToken ctx)
        {
            IScmHost scmHost = GetScmHost(parameters);

            Task<HostCallResult<PaginatedCollection<HostedRepo>>> taskToRun;
            // Both conditions are needed: a selected grouping is ignored while
            // IncludeOrganisations is false.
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
            try {
                // The host call is started before the try, but awaiting it here brings its
                // failures inside the try.
                var taskResult = await taskToRun;
                result = result && parseResults(parameters, taskResult);
                if (String.IsNullOrWhiteSpace(message) && taskResult != null) {
                    message = taskResult.Message;
                } else if (taskResult != null) {
                    message = message + Environment.NewLine + taskResult.Message;
                }

            } catch (Exception ex) {
                // Failures while awaiting or inside parseResults are rethrown as RestApiException
                // with the original as the inner exception.
                throw new RestApiException(Labels.ScmHostUnableToListRepositoriesForUser, ex);
            }
            return new Tuple<bool, string>(result, message);
        }

    
        /// <summary>
        /// Logs and returns null, rather than throwing, when the account's host does not implement
        /// IScmHost.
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
