using Newtonsoft.Json;
using SourceTree.Accounts;

namespace SourceTree.Account.OAuth.TwoZero.UI.Wpf {
	/// <summary>
	/// The token endpoint's answer: the access token is the secret, the refresh token renews it.
	/// </summary>
	public class AccessToken : ISecurityToken {
		[JsonProperty("access_token")]
		public string Secret { get; set; }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }
	}
}
