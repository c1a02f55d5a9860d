/*
 * Base GitLab host instance that tells the credentials store where its secrets live. It reports
 * the GitCredentialManagerHelper category and the REST category. For a username it returns three
 * category/key pairs built from the instance's base URL: one credential manager entry keyed by URL
 * alone, one by username and URL, and one REST entry by username and URL.
 */
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;
using System;
using System.Collections.Generic;

namespace Sourcetree.Host.GitLab
{
    public abstract class AbstractGitLabHostInstance : ScmHostInstance
    {
		protected AbstractGitLabHostInstance() { }

		/// <summary>
		/// Sets Protocol again after the base constructor has run, so the instance keeps the
		/// protocol it was given.
		/// </summary>
		protected AbstractGitLabHostInstance(IHost host, string absoluteUri, Protocol protocol) : base(host, absoluteUri, protocol)
		{
			//This instance can support many protocols.
			Protocol = protocol;
		}

		/// <summary>
		/// Host is a settable auto-property that subclasses read in Clone and
		/// GetCredentialsServerConfiguration.
		/// </summary>
		override public IHost Host { get; set; }

		public override IEnumerable<string> SecretCategories()
		{
			List<string> listOfCategories = new List<string>();
			listOfCategories.Add(GitCredentialManagerHelper.WindowsCredentialManagerCategory);
			listOfCategories.Add(RestCredentialsCategory);
			return listOfCategories;
		}

		public override IEnumerable<Tuple<string, string>> SecretKeysWithCategories(string username)
		{
			List<Tuple<string, string>> listOfKeysAndCategories = new List<Tuple<string, string>>()
			{
				GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(BaseUrl),
				GitCredentialManagerHelper.GenerateCredentialsCategoryAndKey(username, BaseUrl),
				GenerateCredentialsCategoryAndKey(username, BaseUrl)
			};

			return listOfKeysAndCategories;
		}
	}
}
