using System.ComponentModel.Composition;
using SourceTree.Accounts;
using SourceTree.Model;

namespace SourceTree.Api.Account.Basic
{
	[Export(typeof(IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>))]
	[Export("basicauth", typeof(IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>))]
	public partial class BasicAuthAuthenticationInteractionsManager : IRemoteHostAuthenticationInteractionsManager<ICredentialsServerConfiguration>
	{
	}
}
