/*
 * Keeps two per-user credential stores: default usernames keyed by host, and passwords keyed by
 * "user@host" and encrypted with Windows DPAPI. Each store is a text file of alternating key and
 * value lines in a folder, which defaults to the application data folder. Each store is cached in
 * a static dictionary that is reloaded when the cache is null or the file's last write time is
 * newer than the one recorded. Every read or write of a store happens under that store's own lock,
 * and every write is saved to disk at once. Host and username are taken from URLs first with
 * System.Uri, then with regular expressions for scp-style and other inputs Uri cannot parse, and
 * finally from the saved default user for the host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SourceTree.Model;
using SourceTree.Utils;

namespace SourceTree.Shared
{
    /// <summary>
    /// A plain host and username pair, returned by the two listing methods below.
    /// </summary>
    [Obsolete("Former SourceTreeShared class")]
    public class HostUsernameDetails
    {
        public string Host { get; set; }
        public string Username { get; set; }
    }

    [Obsolete("Former SourceTreeShared class")]
    public static class AuthenticationHelper
    {
        /// <summary>
        /// File names that are combined with the given folder, or with the application data folder
        /// when the folder is null.
        /// </summary>
        private const string PasswordFile = "passwd";
        private const string UserHostFile = "userhosts";

        /// <summary>
        /// Separate locks let password operations and default-user operations proceed without
        /// blocking each other. C# lock is re-entrant on one thread, so the nested Load and Save
        /// calls that take the same lock again do not deadlock.
        /// </summary>
        private static readonly object _passwordLock = new object();
        private static readonly object _defaultUserLock = new object();

        /// <summary> Additional entropy used when protecting saved passwords for the current user </summary>
        private static readonly byte[] _passwordSalt = Encoding.Unicode.GetBytes("We love salting passwords");

        /// <summary> Encrypted saved passwords keyed on username and hostname </summary>
        private static Dictionary<string, string> _encryptedPasswords;

        /// <summary> Default usernames for hostnames, so you don't have to type the same ones each time </summary>
        private static Dictionary<string, string> _defaultUsernames;

        /// <summary>
        /// The last write time of each file as recorded when this process last loaded or saved it.
        /// A file time later than this marks the cache as stale.
        /// </summary>
        private static DateTime _passwordFileTimestamp;
        private static DateTime _defaultUserFileTimestamp;

        public static string GetHostnameFromUri(string uri)
        {
            string host = null;
            try
            {
                var parsedUri = new Uri(uri, UriKind.Absolute);
                host = parsedUri.Host;
                if (!string.IsNullOrEmpty(host))
                {
                    if (!parsedUri.IsDefaultPort)
                        host = string.Format("{0}:{1}", host, parsedUri.Port);
                }
            }
            catch (Exception)
            {
                host = null;
            }

            if (string.IsNullOrEmpty(host))
            {
                // Try parsing without the parser, for things like file://blah
                host = ParseHostFromUrl(uri);
            }

            return host;
        }

        /// <summary>
        /// Find the username encoded in a URL. Passes through to host lookup if none found.
        /// </summary>
        public static string GetUsernameFromUri(string uri)
        {
            string user = null;
            try
            {
                var parsedUri = new Uri(uri, UriKind.Absolute);
                user = parsedUri.UserInfo.Split(':')[0];
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(user))
            {
                // Attempt to parse it ourselves. Why? Because we have messy input like ssh://git@blah.com:user/repo;path=blah which doesn't parse
                var scheme = uri;
                if (scheme.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    scheme = scheme.Substring(8);
                else if (scheme.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                    scheme = scheme.Substring(7);
                else if (scheme.StartsWith("ssh://", StringComparison.InvariantCultureIgnoreCase))
                    scheme = scheme.Substring(6);

                var matches = Regex.Matches(scheme, @"^(\S+?)(:\S+)?@.*$");
                if (matches.Count > 0)
                {
                    if (matches[0].Groups.Count < 2)
                        return null;

                    user = matches[0].Groups[1].Value;
                }
            }

            // As a last resort, uses the saved default user for the host. This includes the
            // port-less retry in GetUsernameFromHost.
            if (string.IsNullOrEmpty(user))
            {
                // Get from default host
                var host = GetHostnameFromUri(uri);

                user = GetUsernameFromHost(host);
            }

            return user;
        }

        public static string GetUsernameFromHost(string host)
        {
            return GetUsernameFromHost(null, host);
        }

        public static string GetUsernameFromHost(string folder, string host)
        {
            if (!string.IsNullOrEmpty(host))
            {
                // Lookups lowercase the host, so matching is case-insensitive.
                var user = GetDefaultUser(folder, host);

                // See if there's an entry without a specified port
                if (user == null)
                {
                    Debug.WriteLine("Trying without host");
                    // If a host with a port such as "example.com:8443" has no saved entry, the
                    // lookup is retried with "example.com".
                    var matches = Regex.Matches(host, @"^([^:]+):\d+$");
                    if (matches.Count > 0)
                    {
                        if (matches[0].Groups.Count > 1)
                        {
                            var guessedHost = matches[0].Groups[1].Value;
                            Debug.WriteLine(string.Format("Trying with host {0}", guessedHost));
                            user = GetDefaultUser(folder, guessedHost);
                        }
                    }
                }

                return user;
            }
            else
                return null;

        }

        /// <summary>
        /// Fill in as many details about an authentication requirement from a URI as possible, from saved details
        /// </summary>
        /// <param name="urlString">URI going to a git resource, this may contain the username so we can find a password for it</param>
        public static AuthenticationDetails GetAuthenticationDetailsForUri(string urlString)
        {
            // A fresh object is returned for empty input, with Success left at its initial value.
            AuthenticationDetails credentials = new AuthenticationDetails();
            if (string.IsNullOrEmpty(urlString))
                return credentials;

            credentials.User = GetUsernameFromUri(urlString);
            if (!string.IsNullOrEmpty(credentials.User))
                credentials.Password = GetPasswordForUserAndUri(credentials.User, urlString);

            // Allow blank password, if not null
            if (!string.IsNullOrEmpty(credentials.User) && credentials.Password != null)
                credentials.Success = true;

            return credentials;

        }

        public static SecureString GetPasswordForUserAndUri(string user, string urlString)
        {
            // The host includes a non-default port, so it matches keys saved through
            // SavePasswordForUrl for the same URL.
            string url = GetHostnameFromUri(urlString);
            if (!string.IsNullOrEmpty(url))
            {
                return GetPasswordForHost(url, user);
            }
            else
                return null;
        }

        public static void SaveDefaultUserForHost(string host, string user)
        {
            SaveDefaultUserForHost(null, host, user);
        }

        public static void SaveDefaultUserForHost(string folder, string host, string user)
        {
            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(user))
            {
                SetDefaultUser(folder, host, user);
            }
        }

        public static void DeleteDefaultUserForHost(string host)
        {
            DeleteDefaultUserForHost(null, host);
        }

        public static void DeleteDefaultUserForHost(string folder, string host)
        {
            lock (_defaultUserLock)
            {
                if (IsDefaultUsersListOutOfDate(folder))
                    LoadDefaultUsers(folder);

                // Keys are stored lowercased, so the host is lowercased to match. Removing a
                // missing key does nothing, but the file is still rewritten.
                var key = host.ToLower();
                _defaultUsernames.Remove(key);
                SaveDefaultUsers(folder);
            }
        }

        /// <summary>
        /// Note, returns simply the host key, not including the username (that's for GetUsernameFromHost)
        /// </summary>
        private static string ParseHostFromUrl(string url)
        {
            // Parse with RegEx alone
            // 0 = URL
            // 3 = Host
            // 5 = Port
            // 6 = Path
            // 12 = Fragment
            var matches = Regex.Matches(url, @"^((http[s]?|ftp|ssh):\/)?\/?([^:\/\s]+)(:([^\/]*))?((\/\w+)*\/)([\w\-\.]+[^#?\s]+)(\?([^#]*))?(#(.*))?$");
            string host = null;
            if (matches.Count > 0)
            {
                if (matches[0].Groups.Count < 4)
                    return null;

                host = matches[0].Groups[3].Value;
            }

            // Applies only when the input does not start with a known scheme. In that case an
            // @-style match replaces any host found above.
            if (!Regex.IsMatch(url, @"^(http[s]?|ftp|ssh):"))
            {
                // 0 = URL
                // 1 = name@
                // 2 = git.foo.com
                // 3 = :
                // 4 =  /  (optional)
                // 5 = bob/loblaw.git
                matches = Regex.Matches(url, @"^([^@]+)@([^:\/\s]+)(:([\/])?)(.*)$");
                if (matches.Count > 0)
                {
                    if (matches[0].Groups.Count < 3)
                        return null;

                    // Only the host name, no host key
                    host = matches[0].Groups[2].Value;
                }

                // Reached only when neither earlier pattern produced a host. For
                // git.foo.com:gpu.git the first pattern fails because it needs a slash after the
                // colon part, and the @-pattern needs an @, so this gives "git.foo.com".
                if (host == null)
                {
                    // Second chance for really simple implied host match
                    // Caters for things like git.foo.com:gpu.git
                    // 1 = git.foo.com
                    // 3 = / (optional)
                    // 4 = gpu.git
                    matches = Regex.Matches(url, @"^([^:\/\s]+)(:([\/])?)(.*)$");
                    if (matches.Count > 0)
                    {
                        if (matches[0].Groups.Count < 2)
                            return null;

                        host = matches[0].Groups[1].Value;
                    }
                }
            }

            return host;
        }

        public static void SavePasswordForUrl(string url, string user, SecureString password)
        {
            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(user))
            {
                var host = GetHostnameFromUri(url);
                if (!string.IsNullOrEmpty(host))
                    SavePasswordForHost(host, user, password);
            }
        }

        public static void SavePasswordForHost(string host, string user, SecureString password)
        {
            SavePasswordForHost(null, host, user, password);
        }

        public static void SavePasswordForHost(string folder, string host, string user, SecureString password)
        {
            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(user))
            {
                SetPasswordForHost(folder, host, user, password);
            }
        }

        public static void DeletePasswordForUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                var host = GetHostnameFromUri(url);
                // GetUsernameFromUri already falls back to the host's default user, so the second
                // lookup below repeats that fallback.
                var user = GetUsernameFromUri(url);
                if (string.IsNullOrEmpty(user))
                {
                    user = GetUsernameFromHost(host);
                }
                if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(user))
                {
                    DeletePasswordForHost(host, user);
                }
            }
        }


        public static void DeletePasswordForHost(string host, string user)
        {
            DeletePasswordForHost(null, host, user);
        }

        public static void DeletePasswordForHost(string folder, string host, string user)
        {
            if (!string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(user))
            {
                // A null password makes SetPassword remove the entry instead of storing it.
                SetPasswordForHost(folder, host, user, null);
            }
        }

        public static SecureString StringToSecureString(string input)
        {
            return input.ToSecureString();
        }

        public static string SecureStringToString(SecureString input)
        {
            return input.ToUnsecureString();
        }

        /// <summary>
        /// The password is turned into UTF-16 bytes and protected with DPAPI in CurrentUser scope,
        /// with _passwordSalt as extra entropy. Only the same Windows user with the same entropy
        /// can decrypt it. Base64 keeps the result on one line of the store file.
        /// </summary>
        public static string EncryptString(SecureString input)
        {
            byte[] encryptedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(input.ToUnsecureString()),
                _passwordSalt,
                 DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Any failure, such as bad Base64, a different user or a changed entropy value, gives an
        /// empty SecureString rather than null. Callers therefore see an existing entry with an
        /// empty password, which GetAuthenticationDetailsForUri counts as success.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData),
                _passwordSalt,
                DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData).ToSecureString();
            }
            catch
            {
                return new SecureString();
            }
        }

        /// <summary>
        /// Writes key and value on alternating lines. The data goes to a temporary file first and
        /// is copied over the target only after every line is written, so a failed write leaves the
        /// old file intact. Errors are traced and not rethrown.
        /// </summary>
        private static void SaveKeyValueStore(Dictionary<string, string> dict, string file)
        {
            // Use temp file so as to not corrupt
            using (var temp = new TempFile())
            {
                var saved = false;

                try
                {
                    using (var sw = new StreamWriter(File.Create(temp.FilePath)))
                    {
                        foreach (var item in dict)
                        {
                            sw.WriteLine(item.Key);
                            sw.WriteLine(item.Value);
                        }
                        saved = true;
                    }
                    // now move
                    if (saved)
                        File.Copy(temp.FilePath, file, true);

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to save key/value store '{0}: {1}", file, DebugTools.FullExceptionMessage(ex)));
                }

            }

        }
        /// <summary>
        /// A missing file gives an empty dictionary. Lines are read in pairs, so with an odd line
        /// count the last key maps to null, and a repeated key keeps its last value.
        /// </summary>
        private static Dictionary<string, string> LoadKeyValueStore(string file)
        {
            var dict = new Dictionary<string, string>();
            if (!FileHelper.FileExists(file))
                return dict;

            using (var sr = new StreamReader(File.OpenRead(file)))
            {
                while (!sr.EndOfStream)
                {
                    var k = sr.ReadLine();
                    var v = sr.ReadLine();
                    if (k != null) dict[k] = v;
                }
            }

            return dict;

        }

        /// <summary>
        /// The file's new write time is recorded right after saving, so this process's own write
        /// does not later mark the cache as stale.
        /// </summary>
        private static void SavePasswords(string folder)
        {
            lock (_passwordLock)
            {
                if (_encryptedPasswords == null)
                    return;

                var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, PasswordFile);

                try
                {
                    SaveKeyValueStore(_encryptedPasswords, file);
                    _passwordFileTimestamp = File.GetLastWriteTime(file);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to save passwords: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// A missing file does not make the cache stale: whatever is in memory is kept until
        /// something is saved.
        /// </summary>
        private static bool IsPasswordListOutOfDate(string folder)
        {
            if (_encryptedPasswords == null)
                return true;

            var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, PasswordFile);
            if (FileHelper.FileExists(file))
            {
                var lastMod = File.GetLastWriteTime(file);
                if (lastMod > _passwordFileTimestamp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// If loading fails, the error is only traced and the previous cache, possibly null, stays
        /// in place.
        /// </summary>
        public static void LoadPasswords(string folder)
        {
            lock (_passwordLock)
            {
                var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, PasswordFile);

                try
                {
                    _encryptedPasswords = LoadKeyValueStore(file);
                    _passwordFileTimestamp = File.GetLastWriteTime(file);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to load passwords: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Gets a password for a combined host / username key
        /// </summary>
        public static SecureString GetPassword(string key)
        {
            return GetPassword(null, key);
        }

        /// <summary>
        /// The key is lowercased here and in SetPassword, so lookups are case-insensitive.
        /// </summary>
        public static SecureString GetPassword(string folder, string key)
        {
            lock (_passwordLock)
            {
                if (IsPasswordListOutOfDate(folder))
                    LoadPasswords(folder);

                string encryptedPwd = null;
                var k = key.ToLower();

                if (_encryptedPasswords.TryGetValue(k, out encryptedPwd))
                    return DecryptString(encryptedPwd);
                else
                    return null;
            }

        }

        public static void SetPassword(string key, SecureString pwd)
        {
            SetPassword(null, key, pwd);
        }

        /// <summary>
        /// Reloads first so entries saved by another process are merged rather than overwritten.
        /// Then the whole store is written back at once.
        /// </summary>
        public static void SetPassword(string folder, string key, SecureString pwd)
        {
            lock (_passwordLock)
            {
                if (IsPasswordListOutOfDate(folder))
                    LoadPasswords(folder);

                var k = key.ToLower();
                if (pwd == null)
                    _encryptedPasswords.Remove(k);
                else
                    _encryptedPasswords[k] = EncryptString(pwd);

                SavePasswords(folder);
            }
        }

        public static string MakeHostUserPasswordKey(string host, string user)
        {
            if (!string.IsNullOrEmpty(user))
                return string.Format("{0}@{1}", user, host);
            else
                return host;
        }
        private static void GetUserAndHostFromPasswordKey(string key, out string host, out string user)
        {
            var i = key.IndexOf('@');
            if (i == -1)
            {
                user = null;
                host = key;
            }
            else
            {
                if (i > 0)
                    user = key.Substring(0, i);
                else
                    user = null;

                if (i + 1 < key.Length)
                    host = key.Substring(i + 1);
                else
                    host = null;
            }
        }

        private static void SetPasswordForHost(string folder, string host, string user, SecureString pwd)
        {
            var key = MakeHostUserPasswordKey(host, user);
            SetPassword(folder, key, pwd);
        }

        /// <summary>
        /// Gets a password for a specific host / username combo
        /// </summary>
        public static SecureString GetPasswordForHost(string host, string user)
        {
            return GetPasswordForHost(null, host, user);
        }

        public static SecureString GetPasswordForHost(string folder, string host, string user)
        {
            var key = MakeHostUserPasswordKey(host, user);
            return GetPassword(folder, key);
        }

        public static IEnumerable<HostUsernameDetails> GetSavedPasswordsAvailable()
        {
            return GetSavedPasswordsAvailable(null);
        }

        /// <summary>
        /// Only the keys are split into host and user; no password is decrypted. The list is built
        /// under the lock, so callers can enumerate it after the lock is released.
        /// </summary>
        public static IEnumerable<HostUsernameDetails> GetSavedPasswordsAvailable(string folder)
        {
            lock (_passwordLock)
            {
                if (IsPasswordListOutOfDate(folder))
                    LoadPasswords(folder);

                var results = new List<HostUsernameDetails>();
                if (_encryptedPasswords != null)
                {
                    foreach (var item in _encryptedPasswords)
                    {
                        string host;
                        string user;
                        GetUserAndHostFromPasswordKey(item.Key, out host, out user);
                        var d = new HostUsernameDetails() { Host = host, Username = user };
                        results.Add(d);
                    }
                }

                return results;
            }
        }

        public static IEnumerable<HostUsernameDetails> GetDefaultUserList()
        {
            return GetDefaultUserList(null);
        }

        /// <summary>
        /// Hosts come back lowercased as stored, and usernames come back exactly as they were
        /// saved.
        /// </summary>
        public static IEnumerable<HostUsernameDetails> GetDefaultUserList(string folder)
        {
            lock (_defaultUserLock)
            {
                if (IsDefaultUsersListOutOfDate(folder))
                    LoadDefaultUsers(folder);

                var results = new List<HostUsernameDetails>();
                if (_defaultUsernames != null)
                {
                    foreach (var item in _defaultUsernames)
                    {
                        var host = item.Key;
                        var user = item.Value;
                        var d = new HostUsernameDetails() { Host = host, Username = user };
                        results.Add(d);
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Uses the same staleness rule as the password store, applied to the user-host file and
        /// its own timestamp.
        /// </summary>
        private static bool IsDefaultUsersListOutOfDate(string folder)
        {
            if (_defaultUsernames == null)
                return true;

            var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, UserHostFile);
            if (FileHelper.FileExists(file))
            {
                var lastMod = File.GetLastWriteTime(file);
                if (lastMod > _defaultUserFileTimestamp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records the new write time right after saving, for the same reason as SavePasswords.
        /// </summary>
        private static void SaveDefaultUsers(string folder)
        {
            lock (_defaultUserLock)
            {
                if (_defaultUsernames == null)
                    return;

                var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, UserHostFile);

                try
                {
                    SaveKeyValueStore(_defaultUsernames, file);
                    _defaultUserFileTimestamp = File.GetLastWriteTime(file);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to save default usernames: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// On failure the previous cache is kept and the error is only traced.
        /// </summary>
        private static void LoadDefaultUsers(string folder)
        {
            lock (_defaultUserLock)
            {
                var file = Path.Combine(folder ?? UserDataHelper.ApplicationDataFolder, UserHostFile);

                try
                {
                    _defaultUsernames = LoadKeyValueStore(file);
                    _defaultUserFileTimestamp = File.GetLastWriteTime(file);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Failed to load default users: {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Gets the default user for a host
        /// </summary>
        private static string GetDefaultUser(string folder, string key)
        {
            lock (_defaultUserLock)
            {
                if (IsDefaultUsersListOutOfDate(folder))
                    LoadDefaultUsers(folder);

                string defUser = null;
                var k = key.ToLower();

                if (_defaultUsernames.TryGetValue(k, out defUser))
                    return defUser;
                else
                    return null;
            }

        }

        private static void SetDefaultUser(string folder, string key, string user)
        {
            lock (_defaultUserLock)
            {
                if (IsDefaultUsersListOutOfDate(folder))
                    LoadDefaultUsers(folder);

                var k = key.ToLower();
                // Only the host key is lowercased; the username keeps its case.
                _defaultUsernames[k] = user;
                SaveDefaultUsers(folder);
            }
        }

        /// <summary>
        /// Only the in-memory caches are dropped; the files on disk stay. The next access sees a
        /// null cache and reloads from disk.
        /// </summary>
        public static void ClearAllSavedSettings()
        {
            lock (_defaultUserLock)
            {
                _defaultUsernames = null;
            }
            lock (_passwordLock)
            {
                _encryptedPasswords = null;
            }
        }

    }
}
