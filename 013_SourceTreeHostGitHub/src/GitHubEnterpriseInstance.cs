/*
 * Represents one GitHub Enterprise server as an SCM host instance whose BaseUrl is whatever was
 * given at creation. It names the credential-store keys and categories under which secrets for a
 * user on that server are looked up.
 */
using System;
using System.Collections.Generic;

using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;

namespace SourceTree.Host.GitHub
{
	public class GitHubEnterpriseInstance : ScmHostInstance
	{
		public GitHubEnterpriseInstance()
		{
		}

		/// <summary>
		/// When built from a Uri, the base URL stored is Uri.AbsoluteUri, which is normalised; a
		/// root URL, for example, gains a trailing slash.
		/// </summary>
		public GitHubEnterpriseInstance(IHost host, Uri baseUri, Protocol protocol)
			: base(host, baseUri.AbsoluteUri, protocol)
		{
		}

		public GitHubEnterpriseInstance(IHost host, string baseUri, Protocol protocol)
			: base(host, baseUri, protocol)
		{
		}


		/// <summary>
		/// Returns three category/key pairs, in this order: the credential-manager key for the URL
		/// alone, the credential-manager key for user plus URL, and this class's own key for user
		/// plus URL.
		/// </summary>
		public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
		{
			var retVal = new List<Tuple<string, string>>()
			{
				GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(BaseUrl),
				GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(username, BaseUrl),
				GenerateCredentialsCategoryAndKey(username, BaseUrl)
			};
			return retVal;

		}

		public override IEnumerable<string> SecretCategories()
		{
			var retVal = new List<string>()
			{
				GitCredentialManagerHelper.WindowsCredentialManagerCategory,
				RestCredentialsCategory
			};
			return retVal;
		}
	}
}
