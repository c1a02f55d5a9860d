using System;
using System.Collections.Generic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Localisation;
using SourceTree.Model;

namespace SourceTree.ViewModel.Preferences
{
	/// <summary>
	/// One row of the accounts list: the account, and whether it is its host's default identity
	/// (the credential saved under the host alone).
	/// </summary>
	public class AccountUI
	{
		public AccountUI(IAccount account, bool isDefaultIdentityForHost)
		{
			Account = account;
			IsDefaultIdentityForHost = isDefaultIdentityForHost;
		}

		public IAccount Account { get; }

		public bool IsDefaultIdentityForHost { get; }

		public IUserCredentials Credentials => Account.Credentials;

		public IHostInstance HostInstance => Account.HostInstance;

		public string Id => Account.Id;

		public string TypeLabel => Account.TypeLabel;

		public string Type => Account is IScmAccount ? Labels.Accounts : Account.TypeLabel;

		public bool IsEditable => Account.IsMutable;

		public bool IsDefaultForType => Account.IsDefaultForType;

		public bool IsDefaultableForType => Account is IScmAccount && !Account.IsDefaultForType;

		public bool IsDefaultableIdentityForHost => !IsDefaultIdentityForHost;

		public IEnumerable<Tuple<string, string>> GetSecretKeys() => Account.GetSecretKeys();
	}
}
