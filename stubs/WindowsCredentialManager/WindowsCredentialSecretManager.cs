// Stand-in for the Windows credential store (not available here): the "windowscredentialmanager"
// secret manager keeps its credentials, named "category:key" as Windows targets are, in a JSON
// file (SOURCETREE_CREDENTIALS_FILE, else LocalApplicationData/SourceTree/credentials.json).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Newtonsoft.Json;

namespace SourceTree.Security
{
    [Export("windowscredentialmanager", typeof(ISecretManager))]
    public class WindowsCredentialSecretManager : ISecretManager
    {
        private static readonly object Lock = new object();

        private class Credential
        {
            public string Username { get; set; }
            public string Secret { get; set; }
        }

        public static string StorePath =>
            Environment.GetEnvironmentVariable("SOURCETREE_CREDENTIALS_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SourceTree", "credentials.json");

        private static string Target(string category, string key) => string.IsNullOrEmpty(category) ? key : category + ":" + key;

        private static Dictionary<string, Credential> Load()
        {
            var path = StorePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Credential>>(File.ReadAllText(path)) ?? new Dictionary<string, Credential>()
                : new Dictionary<string, Credential>();
        }

        private static void Update(Action<Dictionary<string, Credential>> change)
        {
            lock (Lock)
            {
                var store = Load();
                change(store);
                Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
                File.WriteAllText(StorePath, JsonConvert.SerializeObject(store, Formatting.Indented));
            }
        }

        private static string Plain(SecureString secret) => secret == null ? null : new NetworkCredential(string.Empty, secret).Password;

        public void SaveSecretByCategory(string category, string key, string username, string secret)
        {
            Update(s => s[Target(category, key)] = new Credential { Username = username, Secret = secret });
        }

        public void SaveSecretByCategory(string category, string key, string username, SecureString secret) => SaveSecretByCategory(category, key, username, Plain(secret));

        public void SaveSecretByCategory(string category, string key, string secret) => SaveSecretByCategory(category, key, null, secret);

        public void SaveSecretByCategory(string category, string key, SecureString secret) => SaveSecretByCategory(category, key, null, Plain(secret));

        public void SaveSecret(string key, SecureString secret) => SaveSecretByCategory(null, key, null, Plain(secret));

        public SecureString ReadSecretByCategory(string category, string key)
        {
            lock (Lock)
            {
                return Load().TryGetValue(Target(category, key), out var credential) && credential.Secret != null
                    ? new NetworkCredential(string.Empty, credential.Secret).SecurePassword
                    : null;
            }
        }

        public SecureString ReadSecret(string key) => ReadSecretByCategory(null, key);

        /// <summary>
        /// Like a Windows target filter "category*": target, username and no secret for each match.
        /// </summary>
        public IEnumerable<Tuple<string, string, string>> ReadAllEntriesByCategory(string category)
        {
            lock (Lock)
            {
                return Load().Where(e => e.Key.StartsWith(category ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                    .Select(e => new Tuple<string, string, string>(e.Key, e.Value.Username, null)).ToList();
            }
        }

        public void DeleteSecretByCategory(string category, string key)
        {
            Update(s => s.Remove(Target(category, key)));
        }
    }
}
