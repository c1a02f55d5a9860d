/*
 * Stores, reads, lists and deletes secrets by passing each call to AuthenticationHelper, with the
 * key as the only identifier it forwards. Plain-string secrets are converted to SecureString
 * first. Username and category arguments are accepted but never passed on, so every category
 * shares one key space.
 */
using System;
using System.Security;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using SourceTree.Shared;
using System.Linq;

namespace SourceTree.Security
{
	/// <summary>
	/// Exported twice so MEF imports can ask for it either as an unnamed ISecretManager or by
	/// ContractName. The attribute literal must stay equal to that constant.
	/// </summary>
	[Export(typeof(ISecretManager))]
	[Export("defaultsecretmanager", typeof(ISecretManager))]
	public class DefaultSecretManager : ISecretManager
	{
		public const string ContractName = "defaultsecretmanager";

		public SecureString ReadSecret(string key)
		{
			return AuthenticationHelper.GetPassword(key);
		}

		public void SaveSecret(string key, SecureString secret)
		{
			AuthenticationHelper.SetPassword(key, secret);
		}

		public void SaveSecret(string key, string username, SecureString secret)
		{
			AuthenticationHelper.SetPassword(key, secret);
		}


		public void DeleteSecret(string key)
		{
			// Deletion is done by storing null as the password for the key.
			AuthenticationHelper.SetPassword(key, null);
		}

		public void SaveSecret(string key, string secret)
		{
			// Routes through the SecureString overload, so both paths reach the same SetPassword
			// call.
			SaveSecret(key, AuthenticationHelper.StringToSecureString(secret));
		}

		public void SaveSecret(string key, string username, string secret)
		{
			SaveSecret(key, AuthenticationHelper.StringToSecureString(secret));
		}

		public IEnumerable<Tuple<string, string, string>> ReadAllEntries()
		{
			// Each tuple holds host and username, and its third item is always null, so listing
			// never returns the secrets themselves.
			return AuthenticationHelper.GetSavedPasswordsAvailable().Select(h => new Tuple<string,string,string>(h.Host, h.Username, null));
		}

		public void SaveSecretByCategory(string category, string key, string username, SecureString secret)
		{
			// The category is ignored, so the same key saved under two categories refers to one
			// stored entry.
			this.SaveSecret(key, username, secret);
		}

		public void SaveSecretByCategory(string category, string key, string username, string secret)
		{
			this.SaveSecret(key, username, secret);
		}

		public void SaveSecretByCategory(string category, string key, SecureString secret)
		{
			this.SaveSecret(key, secret);
		}

		public void SaveSecretByCategory(string category, string key, string secret)
		{
			this.SaveSecret(key, secret);
		}

		public SecureString ReadSecretByCategory(string category, string key)
		{
			return this.ReadSecret(key);
		}

		public IEnumerable<Tuple<string, string, string>> ReadAllEntriesByCategory(string category)
		{
			return this.ReadAllEntries();
		}

		public void DeleteSecretByCategory(string category, string key)
		{
			this.DeleteSecret(key);
		}
	}
}
