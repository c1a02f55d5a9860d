/*
 * Exports a GitHub credentials adapter that MEF can resolve either unnamed or by the contract name
 * GitHubCredentialsAdapter, which GitHubHost imports. Secret storage and configuration come
 * through the importing constructor and go to the shared base class. The only thing it adds is the
 * set of sign-in schemes it offers: OAuth 2.0 bearer and personal access token.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using Microsoft.Extensions.Logging;

using Octokit;

using SourceTree.Accounts;
using SourceTree.Api.Account.OAuth.TwoZero;
using SourceTree.Configuration;
using SourceTree.Logging;
using SourceTree.Security;
using SourceTree.Web;

using Sourcetree.Api.Account.Pat;

namespace SourceTree.Host.GitHub
{
	[Export(typeof(ICredentialsAdapter<Credentials>))]
	[Export("GitHubCredentialsAdapter", typeof(ICredentialsAdapter<Credentials>))]
	public class GitHubCredentialsAdapter : AbstractGitHubCredentialsAdapter
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitHubCredentialsAdapter));

		#region Private Fields

		/// <summary>
		/// One static list shared by every adapter instance, holding the two schemes in this order:
		/// OAuth 2.0 bearer first, then personal access token.
		/// </summary>
		private static readonly IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemesCollection = new List<IAuthenticationScheme>()
		{
			new OAuthTwoZeroBearerAuthenticationScheme(),
			new PersonalAccessTokenAuthenticationScheme()
		};

		#endregion


		#region Constructors

		[ImportingConstructor]
		public GitHubCredentialsAdapter(
			[Import("windowscredentialmanager", typeof(ISecretManager))] ISecretManager secretManager,
			IConfigurationManager configurationManager)
			: base(secretManager, configurationManager)
		{
		}

		#endregion


		#region IFullCredentialsAdapter Implementation

		public override IEnumerable<IAuthenticationScheme> SupportedAuthorizationSchemes => SupportedAuthorizationSchemesCollection;
		#endregion
	}
}
