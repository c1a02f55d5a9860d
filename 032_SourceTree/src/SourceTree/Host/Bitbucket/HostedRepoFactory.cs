/*
 * Converts a Bitbucket API 2.0 repository model into the application's HostedRepo for a given
 * account and grouping. The overload taking list parameters drops null repositories and hands the
 * parameters' account to the overload taking an account, which builds the result. That overload
 * picks the ssh and https clone URLs by link name, and defaults a missing avatar to an empty
 * string and a missing privacy flag to false. The remote name depends on the repository's SCM
 * type.
 */
using System.ComponentModel.Composition;
using BitbucKit.Net.Api.Model.TwoZero;
using Repository = BitbucKit.Net.Api.Model.TwoZero.Repository;
using Microsoft.Extensions.Logging;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Logging;
using SourceTree.Model;
using System.Linq;

namespace SourceTree.Host.Bitbucket
{
    [Export(typeof(IHostedRepoFactory))]
    public class HostedRepoFactory : IHostedRepoFactory
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(HostedRepoFactory));

        public HostedRepo Create(HostingRepoListParams parameters, Repository repo, string grouping)
        {
            // A null repo yields null after a debug log; the account overload has no such guard,
            // so callers of it must pass a non-null repo.
            if (repo == null)
            {
                Logger.LogDebug("Trying to parse null repo");
                return null;
            }

            return Create(parameters.Account, repo, grouping);
        }
        public HostedRepo Create(IAccount account, Repository repo, string grouping)
        {
            var repoHtmlUrl = repo.Links.Html.Href;

            // Takes the first clone link whose name matches "ssh" in any case; with no such link
            // the URL is null.
            var cl = repo.Links.Clone.FirstOrDefault(l => "ssh".Equals(l.Name, System.StringComparison.InvariantCultureIgnoreCase))?.Href;

            var clh = repo.Links.Clone.FirstOrDefault(l => "https".Equals(l.Name, System.StringComparison.InvariantCultureIgnoreCase))?.Href;

            var avatarUrl = repo.Links.Avatar == null ? "" : repo.Links.Avatar.Href;

            // A null IsPrivate counts as public, so false is passed on.
            bool isRepoPrivate = repo.IsPrivate != null && (bool)repo.IsPrivate;

            var ret = new HostedRepo
                 (account,
                  repo.Name,
                  repo.Name,
                  repo.Scm,
                  repo.Scm.Equals("git",System.StringComparison.CurrentCultureIgnoreCase)? "origin": "default",
                  repoHtmlUrl,
                  clh,
                  cl,
                  repo.Owner.Username,
                  "",
                  grouping,
                  repo.Description,
                  isRepoPrivate,
                  repo.FullName,
                  avatarUrl,
                  repo.Language);

            return ret;

        }
    }

    public interface IHostedRepoFactory
    {
        HostedRepo Create(HostingRepoListParams parameters, Repository repo, string grouping);
        HostedRepo Create(IAccount account, Repository repo, string grouping);
    }
}
