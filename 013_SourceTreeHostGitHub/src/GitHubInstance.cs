/*
 * Represents the one public GitHub instance. It holds no address of its own: BaseUrl and Domain
 * are read from the host, which must implement ISingleInstanceHost. Writes to BaseUrl are only
 * logged and the value is dropped. Credential server settings come from GitHubHost's adapter.
 * Secret keys are derived from the canonical URL.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using SourceTree.Api.Host;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Authentication;
using SourceTree.Logging;
using SourceTree.Model;
using SourceTree.Web;

namespace SourceTree.Host.GitHub
{
	public class GitHubInstance : AbstractHostInstance, IScmHostInstance
	{
		private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(GitHubInstance));

		#region Constructors

		public GitHubInstance()
		{
		}

		public GitHubInstance(IHost host)
			: this(host, Protocol.HTTPS)
		{
		}

		public GitHubInstance(IHost host, Protocol protocol)
		{
			// Host must be non-null, because BaseUrl, Domain and GetHashCode all read it.
			if (host == null) throw new ArgumentNullException("host");
			this.Host = host;
			this.Protocol = protocol;
		}

		#endregion

		#region AbstractHostInstance Implementation

		public sealed override IHost Host { get; set; }

		#endregion

		/// <summary>
		/// A direct cast, so a host that does not implement ISingleInstanceHost throws
		/// InvalidCastException the first time BaseUrl or Domain is read.
		/// </summary>
		private ISingleInstanceHost SingleInstanceHost => (ISingleInstanceHost)Host;
		public IEnumerable<string> SecretKeys => new List<string>();

		public override string BaseUrl
		{
			get => SingleInstanceHost.CanonicalUrl;
			set => Logger.LogDebug("Attempt to set BaseUrl as [{0}] for GitHub instance", value);
		}

		public override string Domain => SingleInstanceHost.CanonicalDomain;


		public override ICredentialsServerConfiguration GetCredentialsServerConfiguration(IAuthenticationScheme authenticationScheme)
		{
			// Returns null for any host that is not a GitHubHost.
			if (Host is GitHubHost host)
			{
				return host.CredentialsAdapter.GetCredentialsServerConfiguration(authenticationScheme, this);
			}
			return null;
		}


		#region IScmHostInstance Implementation

		public IEnumerable<string> Projects { get; set; }

		public Protocol Protocol { get; set; }

		#endregion


		#region ICloneable Implementation

		/// <summary>
		/// The copy shares the same Host and Protocol; Projects is not copied.
		/// </summary>
		public override object Clone()
		{
			return new GitHubInstance(Host, Protocol);
		}

		/// <summary>
		/// Three pairs built from the canonical URL, in this order: the credential-manager key for
		/// the URL alone, the one for user plus URL, and this class's own key for user plus URL.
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
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			return GetHashCode().Equals(obj.GetHashCode());
		}

		public override int GetHashCode()
		{
			// Combines the host's hash, as text, with BaseUrl. Equals compares only these hashes.
			return (Host.GetHashCode() + BaseUrl).GetHashCode();
		}
		#endregion
	}
}
