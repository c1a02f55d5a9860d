/*
 * Holds one page of hosted repositories along with the paging values used to request later pages.
 */
using System.Collections.Generic;

namespace SourceTree.Api.Host.Scm.Model.Remote
{
    public interface IRepositories
    {
        bool IsLastPage { get; set; }

        int PageSize { get; set; }

        /// <summary>
        /// Nullable, so a missing start position can be told apart from zero.
        /// </summary>
        int? NextPageStart { get; set; }

        List<HostedRepo> HostedRepos { get; set; }

        int PageLength { get; set; }

        string NextLink { get; set; }

        int? CurrentPage { get; set; }
    }
}
