using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using SourceTree.Accounts;
using SourceTree.Model;

namespace SourceTree.Api.Account.Basic
{
	[Export(typeof(IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>))]
	[Export("basicauth", typeof(IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>))]
	public partial class BasicAuthAuthenticationInteractionsManager : IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>
	{
		/// <summary>
		/// Basic authentication has no token exchange, so both members throw for any input.
		/// </summary>
		public Task<ISecurityToken> GetSecret(ICredentialsServerConfiguration bitbucketOAuthConfiguration, CancellationToken token)
		{
			throw new NotSupportedException();
		}

		public Task<ISecurityToken> RefreshSecret(string refreshSecret, ICredentialsServerConfiguration credentialsServerConfiguration)
		{
			throw new NotSupportedException();
		}
	}
}
