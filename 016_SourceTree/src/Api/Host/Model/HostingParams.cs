/*
 * Parameter objects that carry an account, a completion callback and error fields through a
 * hosted-repository listing request. HostingOwnerListParams and HostingRepoListParams each pair
 * with a delegate that receives the found repos plus the same params object, so the receiver can
 * read flags and error results back from it. HostingRepoListParamsState holds paging progress
 * across calls, and every cursor in it starts as null.
 */
using System.Collections.Generic;

using SourceTree.Api.Host.Scm.Model;
using SourceTree.Model;

namespace SourceTree.Api.Host.Model
{
	/// <summary>
	/// The callback gets the results together with the very params instance that started the
	/// request.
	/// </summary>
	public delegate void HostingOwnerListCallbackBlock(IEnumerable<HostedRepo> results, HostingOwnerListParams @params);

	public class HostingOwnerListParams : HostingParams
	{
	    public IAccount Account { get; set; }

        public object Context { get; set; }

	    public HostingOwnerListCallbackBlock CallbackBlock { get; set; }
	    
	    
	    public bool ErrorOccurred { get; set; }

	    public string ErrorMessage { get; set; }
	    
	    public HostingOwnerListParams()
		{
		}
		
		/// <summary>
		/// Context, ErrorOccurred and ErrorMessage keep their defaults (null, false, null) here.
		/// </summary>
		public HostingOwnerListParams(IAccount acc, HostingOwnerListCallbackBlock callback)
		{
			Account = acc;
			CallbackBlock = callback;
		}
	}

	public delegate void HostingRepoListCallbackBlock(IEnumerable<HostedRepo> repos, HostingRepoListParams parameters);

	public class HostingRepoListParams : HostingParams
	{
	    public IAccount Account { get; set; }

	    public bool IncludeFollowing { get; set; }

	    public bool IncludeOrganisations { get; set; }

	    public HostedUserGrouping SelectedGrouping { get; set; }

	    public object Context { get; set; }

	    public HostingRepoListCallbackBlock CallbackBlock { get; set; }

        public bool More { get; set; }
        /// <summary>
        /// HostingHandler.GetRepositories checks Cancel before each page and each later stage, so
        /// setting it stops the listing at the next check.
        /// </summary>
        public bool Cancel { get; set; }

	    public bool ErrorOccurred { get; set; }

	    public string ErrorMessage { get; set; }
	    
	    public HostingRepoListParamsState State { get; set; }
	    
	    /// <summary>
	    /// Both inclusion flags default to true, so a request lists followed and organisation repos
	    /// unless the caller clears them; this constructor leaves State null, unlike the two
	    /// account constructors.
	    /// </summary>
	    public HostingRepoListParams() 
	    {
		    this.IncludeFollowing = true;
			this.IncludeOrganisations = true;
	    }

		/// <summary>
		/// Chains to this() so the flag defaults apply, then gives the request a fresh State with
		/// no paging cursors.
		/// </summary>
		public HostingRepoListParams(IAccount acc)
			: this() 
		{
    		this.Account = acc;
    		State = new HostingRepoListParamsState();
		}
		
		public HostingRepoListParams(IAccount acc, HostingRepoListCallbackBlock callback) 
			: this()
		{
    		this.Account = acc;
    		this.CallbackBlock = callback;
    		State = new HostingRepoListParamsState();
		}

	}

	public class HostingRepoListParamsState
	{
		public Stage? Stage { get; set; }
		public List<string> Orgs { get; set; }
		public int? LastOrgIdx { get; set; }
		public int? LastPageNo { get; set; }
		public int? NextPageStart { get; set; }
		public int? PageSize { get; set; }

		public HostingRepoListParamsState()
		{
			this.LastOrgIdx = null;
			// Orgs starts as an empty list rather than null, so callers can add to it straight
			// away.
			this.Orgs = new List<string>();
			this.Stage = null;
			this.LastPageNo = null;
			this.NextPageStart = null;
			this.PageSize = null;
		}
	}
}
