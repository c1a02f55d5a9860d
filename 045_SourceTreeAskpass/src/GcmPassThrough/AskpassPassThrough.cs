/*
 * Answers one credential prompt, taken from the second command-line argument, by asking an
 * external credential helper process for a username or password. Run classifies the prompt, and
 * ParsePrompt fills a QueryParameters from the prompt text, the AUTH_HOSTNAME, AUTH_USERNAME and
 * AUTH_URL environment variables, and the --host=, --username= and --url= arguments. GetUsername
 * or GetPassword then set command "get" and protocol "https" and pass the parameters to an
 * IExeRunner. GcmRunner starts the helper, writes key=value lines to its standard input and
 * returns all of its standard output. The caller searches that output for a username= or password=
 * line, and a failure at any stage yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using slf4net;

namespace SourceTree.Askpass.GcmPassThrough
{
    public class AskpassPassThrough
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof (AskpassPassThrough));

        /// <summary>
        /// Matches prompts that end in "Password:" in any letter case with optional whitespace
        /// around it, e.g. "Password: ".
        /// </summary>
        private static readonly Regex HgPasswordPromptRegex = new Regex(@"\s*Password:\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex HgUsernamePromptRegex = new Regex(@"\s*Username:\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex AskCredentialRegex = new Regex(@"\s*(\S+)\s+for\s+'([^']+)':\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Key passphrase prompts such as "Enter passphrase for key '/home/u/.ssh/id_rsa': " count
        /// as password prompts.
        /// </summary>
        private static readonly Regex AskPassphraseRegex = new Regex(@"\s*Enter\s+passphrase\s+for\s+key\s+'([^']+)':\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Because '.' does not cross '\n', Multiline keeps the match on one line, and group 1 is
        /// the rest of the first line holding "password=" in any case, e.g. "password=s3cret" gives
        /// "s3cret".
        /// </summary>
        private static readonly Regex PasswordResultRegex = new Regex(@".*password=(.*).*",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private static readonly Regex UsernameResultRegex = new Regex(@".*username=(.*).*",
            RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Set once by the constructor and not null afterwards; every helper lookup goes through
        /// it.
        /// </summary>
        private readonly IExeRunner _runner;

        public AskpassPassThrough(IExeRunner runner)
        {
            if (runner == null)
            {
                throw new ArgumentNullException("runner");
            }
            _runner = runner;
        }

        /// <summary>
        /// The password test runs before the username test, and both accept an empty prompt, so a
        /// missing prompt is handled as a password request. For an unrecognised prompt the returned
        /// message itself becomes the program's output.
        /// </summary>
        public string Run()
        {
            string prompt = GetPrompt(Environment.GetCommandLineArgs());
            // Parsing happens before classification, so the environment and argument lookups run
            // for every prompt, unsupported ones included.
            QueryParameters parameters = this.ParsePrompt(prompt);

            if (IsPasswordPrompt(prompt))
            {
                Logger.Debug("Call GetPassword: [{0}]", prompt);
                return GetPassword(parameters);
            }
            
            if (IsUsernamePrompt(prompt))
            {
                Logger.Debug("Call GetUsername: [{0}]", prompt);
                return GetUsername(parameters);
            }

            string result = string.Format("Unsupported prompt [{0}]", prompt);
            Logger.Debug(result);
            
            return result;
        }

        /// <summary>
        /// Element 0 of Environment.GetCommandLineArgs is the program itself, so index 1 is the
        /// first real argument; with fewer than two elements the empty string is returned, which
        /// later counts as a password prompt.
        /// </summary>
        public string GetPrompt(string[] argumentsArray)
        {
            if (argumentsArray == null || argumentsArray.Count() < 2)
            {
                return string.Empty;
            }
            return argumentsArray[1];
        }

        /// <summary>
        /// A username already found by ParsePrompt is returned without starting the helper.
        /// Otherwise the helper is asked, and null results when it fails or its output has no
        /// username= line.
        /// </summary>
        public string GetUsername(QueryParameters parameters)
        {
            if (!string.IsNullOrWhiteSpace(parameters.Username))
            {
                return parameters.Username;
            }
            
            parameters.Command = "get";
            parameters.Protocol = "https";

            string result = this.PassThrough(parameters);
            if (result == null)
            {
                return null;
            }

            Match match = UsernameResultRegex.Match(result);
            if (match.Success)
            {
                string username = match.Groups[1].Value;
                
                Logger.Debug("Result: username [{0}]", username);
                return username;
            }

            Logger.Debug("Unable to find username");
            
            return null;
        }
        
        /// <summary>
        /// Starts the helper on every call, even when the username is known; that username is
        /// passed along in the parameters. Null results when the helper fails or prints no
        /// password= line.
        /// </summary>
        public string GetPassword(QueryParameters parameters)
        {
            parameters.Command = "get";
            parameters.Protocol = "https";

            string result = this.PassThrough(parameters);
            if (result == null)
            {
                return null;
            }

            Match match = PasswordResultRegex.Match(result);
            if (match.Success)
            {
                string password = match.Groups[1].Value;
                
                Logger.Debug("Result: pwd found");
                return password;
            }

            Logger.Debug("Unable to find password");
            return null;
        }

        private string PassThrough(QueryParameters parameters)
        {
            return _runner.Run(parameters);
        }
        
        /// <summary>
        /// Accepts an empty or whitespace prompt, a bare "Password:" prompt, a "Password for
        /// '...':" prompt and a key passphrase prompt.
        /// </summary>
        public bool IsPasswordPrompt(string prompt)
        {
            if (string.IsNullOrWhiteSpace(prompt))
            {
                return true;
            }

            if (HgPasswordPromptRegex.Match(prompt).Success)
            {
                return true;
            }

            Match match = AskCredentialRegex.Match(prompt);
            // A "Username for '...':" prompt also matches AskCredentialRegex and is turned away by
            // this kind check.
            if (match.Success
                && "password".Equals(match.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            if (AskPassphraseRegex.Match(prompt).Success)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// An empty prompt never gets here through Run, because IsPasswordPrompt already accepted
        /// it.
        /// </summary>
        public bool IsUsernamePrompt(string prompt)
        {
            if (string.IsNullOrWhiteSpace(prompt))
            {
                return true;
            }

            if (HgUsernamePromptRegex.Match(prompt).Success)
            {
                return true;
            }

            Match match = AskCredentialRegex.Match(prompt);
            if (match.Success
                && "username".Equals(match.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }


        public QueryParameters ParsePrompt(string prompt)
        {
            dynamic credentialRequest = new QueryParameters();

            string host = GetHost(prompt);
            credentialRequest.Host = host;

            string username = GetUsername(prompt, host);
            credentialRequest.Username = username;

            credentialRequest.Url = GetUrl(prompt, host, username);
            credentialRequest.Protocol = "https";

            return credentialRequest;
        }
        
        /// <summary>
        /// Tries the prompt, then host and username, then a --url= argument, moving on whenever a
        /// step gives null or whitespace.
        /// </summary>
        private string GetUrl(string prompt, string host, string username)
        {
            string url = GetUrlFromPrompt(prompt);
            if (string.IsNullOrWhiteSpace(url))
            { 
                url = GetUrlFromHostAndUsername(host, username);
            }
            if (string.IsNullOrWhiteSpace(url))
            {
                url = GetUrlFromEnvironment();
            }
            
            return url;
        }

        private string GetUrlFromPrompt(string prompt)
        {
            return null;
        }

        private string GetUrlFromHostAndUsername(string host, string username)
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(host))
            {
                return string.Format("https://{0}@{1}", username, host);
            }
            if (!string.IsNullOrWhiteSpace(host))
            {
                return string.Format("https://{0}", host);
            }
            return null;
        }

        private string GetUrlFromEnvironment()
        {
            const string urlKey = "--url=";
            // The first argument starting with "--url=" wins, and everything after the key is
            // returned, which may be empty.
            var urlArg = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith(urlKey));
            if (urlArg != null)
            {
                return urlArg.Substring(urlKey.Length);
            }

            return null;
        }

        /// <summary>
        /// The host can come from AUTH_HOSTNAME or --host= in "user@host" form, which is why the
        /// host is searched for a user before the environment is.
        /// </summary>
        private string GetUsername(string prompt, string host)
        {
            string username = GetUsernameFromPrompt(prompt);
            if (string.IsNullOrWhiteSpace(username))
            {
                username = GetUsernameFromHost(host);
            }
            if (string.IsNullOrWhiteSpace(username))
            {
                username = GetUsernameFromEnvironment();
            }

            return username;
        }
        
        private string GetHost(string prompt)
        {
            string host = GetHostFromPrompt(prompt);

            if (string.IsNullOrWhiteSpace(host))
            {
                host = GetHostFromEnvironment();
            }

            return host;
        }

        /// <summary>
        /// Precedence is AUTH_HOSTNAME, then host and non-default port taken from AUTH_URL, then
        /// the first --host= argument.
        /// </summary>
        private string GetHostFromEnvironment()
        {
            const string authHostnameKey = "AUTH_HOSTNAME";
            var authHostname = Environment.GetEnvironmentVariable(authHostnameKey);
            if (!string.IsNullOrWhiteSpace(authHostname))
            {
                return authHostname;
            }

            const string authUrlKey = "AUTH_URL";
            var authUrl = Environment.GetEnvironmentVariable(authUrlKey);
            if (!string.IsNullOrWhiteSpace(authUrl))
            {
                authHostname = GetHostnameFromUri(authUrl);
                if (!string.IsNullOrWhiteSpace(authHostname))
                {
                    return authHostname;
                }
            }
            
            const string hostKey = "--host=";
            var hostArg = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith(hostKey));
            if (hostArg != null)
            {
                return hostArg.Substring(hostKey.Length);
            }

            return null;
        }

        /// <summary>
        /// Precedence is AUTH_USERNAME, then the user part of AUTH_URL, then the first --username=
        /// argument.
        /// </summary>
        private string GetUsernameFromEnvironment()
        {
            const string authUsernameKey = "AUTH_USERNAME";
            var authUsername = Environment.GetEnvironmentVariable(authUsernameKey);
            if (!string.IsNullOrWhiteSpace(authUsername))
            {
                return authUsername;
            }

            const string authUrlKey = "AUTH_URL";
            var authUrl = Environment.GetEnvironmentVariable(authUrlKey);
            if (!string.IsNullOrWhiteSpace(authUrl))
            {
                authUsername = GetUsernameFromUri(authUrl);
                if (!string.IsNullOrWhiteSpace(authUsername))
                {
                    return authUsername;
                }
            }

            const string usernameKey = "--username=";
            var usernameArg = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith(usernameKey));
            if (usernameArg != null)
            {
                return usernameArg.Substring(usernameKey.Length);
            }

            return null;
        }
        
        private static string GetUsernameFromPrompt(string prompt)
        {
            MatchCollection matches = Regex.Matches(prompt, @"([^@/']+)@[^']+'(?:s password)?:", RegexOptions.Compiled);
            if (matches.Count > 0 && matches[0].Groups.Count >= 2)
            {
                return matches[0].Groups[1].Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the user of a "user@host" value, e.g. "bob@git.example:8443" gives "bob". A host
        /// without a user gives null.
        /// </summary>
        public static string GetUsernameFromHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            // Needs exactly one '@': "a@b@c" and "git.example" both give null.
            MatchCollection matches = Regex.Matches(host, @"^([^@]+)@[^@]+$");
            if (matches.Count > 0 && matches[0].Groups.Count > 1)
            {
                return matches[0].Groups[1].Value;
            }
            return null;
        }

        private static string GetHostFromPrompt(string prompt)
        {
            MatchCollection matches = Regex.Matches(prompt, @"(?:Password|Username) for '(?:[^':]+://)?(?:[^@']+@)?([^'/]+)");
            if (matches.Count > 0 && matches[0].Groups.Count >= 2)
            {
                return matches[0].Groups[1].Value;
            }

            matches = Regex.Matches(prompt, @"[^@]+@([^']+)'s password:");
            if (matches.Count > 0 && matches[0].Groups.Count >= 2)
            {
                return matches[0].Groups[1].Value;
            }
            
            return null;
        }

        public static string GetUsernameFromUri(string uri)
        {
            string userInfo = null;
            try
            {
                // Try to parse URL
                userInfo = (new Uri(uri, UriKind.Absolute)).UserInfo.Split(':')[0];
            }
            catch (Exception _)
            {
                // Sadly does not like certain URIs
            }

            if (string.IsNullOrEmpty(userInfo))
            {
                string modifiedUrl = uri;
                if (modifiedUrl.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedUrl = modifiedUrl.Substring(8);
                }
                else if (modifiedUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedUrl = modifiedUrl.Substring(7);
                }
                else if (modifiedUrl.StartsWith("ssh://", StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiedUrl = modifiedUrl.Substring(6);
                }

                // The lazy group 1 stops at the first ':' or '@', which keeps an inline password
                // in group 2 out of the result.
                MatchCollection matches = Regex.Matches(modifiedUrl, @"^(\S+?)(:\S+)?@.*$");
                if (matches.Count > 0 && matches[0].Groups.Count >= 2)
                {
                    userInfo = matches[0].Groups[1].Value;
                }
            }

            return userInfo;
        }

        public static string GetHostnameFromUri(string uri)
        {
			string hostname;
            try
            {
                Uri parsedUri = new Uri(uri, UriKind.Absolute);
				hostname = parsedUri.Host;
                if (!string.IsNullOrEmpty(hostname) && !parsedUri.IsDefaultPort)
                {
                    hostname = string.Format("{0}:{1}", hostname, parsedUri.Port);
                }
            }
            catch (Exception _)
            {
                hostname = null;
                // Sadly does not like certain URIs
            }

            if (string.IsNullOrEmpty(hostname))
            {
                hostname = ParseHostFromUrl(uri);
            }
			
			return hostname;
        }

        private static string ParseHostFromUrl(string url)
        {
            // prefixed, e.g. https://user@git.example/project/repo
            MatchCollection matches = Regex.Matches(url, @"^((http[s]?|ftp|ssh):\/)?\/?([^:\/\s]+)(:([^\/]*))?((\/\w+)*\/)([\w\-\.]+[^#?\s]+)(\?([^#]*))?(#(.*))?$");
            string host = null;
            if (matches.Count > 0 && matches[0].Groups.Count >= 4)
            {
                // Group 3 is the run after the optional scheme up to the first ':', '/' or
                // whitespace.
                host = matches[0].Groups[3].Value;
            }

            // possibly ssh with userinfo but without protocol prefix, e.g. user@git.example:project/repo
            if (!Regex.IsMatch(url, @"^(http[s]?|ftp|ssh):"))
            {
                matches = Regex.Matches(url, @"^([^@]+)@([^:\/\s]+)(:([\/])?)(.*)$");
                if (matches.Count > 0 && matches[0].Groups.Count >= 3)
                {
                    host = matches[0].Groups[2].Value;
                }

                // possibly no userinfo and no protocol prefix, e.g. git.example:project/repo
                if (host == null) 
                {
                    matches = Regex.Matches(url, @"^([^:\/\s]+)(:([\/])?)(.*)$");
                    if (matches.Count > 0 && matches[0].Groups.Count >= 2)
                    {
                        host = matches[0].Groups[1].Value;
                    }
                }
            }

            return host;
        }
    }

    /// <summary>
    /// Returns the helper's raw output, or null on failure; AskpassPassThrough depends only on this
    /// interface.
    /// </summary>
    public interface IExeRunner
    {
        string Run(QueryParameters parameters);
    }

    public class GcmRunner : IExeRunner
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(GcmRunner));

        /// <summary>
        /// Passes Command as the only argument, writes the non-blank host, username and protocol as
        /// key=value lines, then blank lines to end the input. Any exception after start is logged
        /// and gives null, and the process is closed either way.
        /// </summary>
        public string Run(QueryParameters parameters)
        {
            Logger.Debug("PassThrough: [{0}]", parameters);
            
            var processStartInfo = new System.Diagnostics.ProcessStartInfo(GetGcmExePath());
            processStartInfo.Arguments = parameters.Command;
            processStartInfo.UseShellExecute = false;

            var process = new System.Diagnostics.Process { StartInfo = processStartInfo };
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;

            try
            {
                process.Start();
                WriteValue(process.StandardInput, "host", parameters.Host);
                WriteValue(process.StandardInput, "username", parameters.Username);
                WriteValue(process.StandardInput, "protocol", parameters.Protocol);
                // A blank line ends the key=value block in the credential helper input format.
                process.StandardInput.WriteLine();
                process.StandardInput.WriteLine();
                process.StandardInput.WriteLine();

                var builder = new StringBuilder();
                // Output is read at least once, then until the process has exited.
                do
                {
                    // ReadToEnd blocks until the helper closes its output; the loop reads again
                    // while the process has not yet reported exit.
                    builder.Append(process.StandardOutput.ReadToEnd());
                }
                while (!process.HasExited);
                
                string result = builder.ToString();
                Logger.Debug("Result: [{0} characters]", result.Length);
                
                return result;
            }
            catch (Exception exc)
            {
                Logger.Error(exc, "Unable to complete request");
            }
            finally
            {
                process.Close();
            }

            return null;
        }

        /// <summary>
        /// Example: an empty GcmExeName setting, install directory "C:\App" and GcmExePath "gcm"
        /// give "C:\App\gcm\git-credential-manager.exe"; a rooted GcmExePath replaces the install
        /// directory in Path.Combine.
        /// </summary>
        private static string GetGcmExePath()
        {
            var exeNameOverride = Properties.Settings.Default.GcmExeName;
            Logger.Debug(string.Format("exeNameOverride = [{0}]", exeNameOverride));
            
            var exeName = string.IsNullOrWhiteSpace(exeNameOverride)
                ? "git-credential-manager.exe"
                : exeNameOverride;
            
            Logger.Debug(string.Format("exeName = [{0}]", exeName));

            var pathOverride = Properties.Settings.Default.GcmExePath;
            Logger.Debug(string.Format("pathoverride = [{0}]", pathOverride));
            
            var installDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Logger.Debug(string.Format("installDir = [{0}]", installDir));

            var gcmPath = Path.Combine(installDir, pathOverride);
            Logger.Debug(string.Format("gcmPath = [{0}]", gcmPath));
            
            return Path.Combine(gcmPath, exeName);
        }
        
        private static void WriteValue(StreamWriter input, string key, string value)
        {
            // Blank values are left out, so the helper gets no empty attributes.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            input.Write(key);
            input.Write('=');
            input.WriteLine(value);

            Logger.Debug("Write: [{0}={1}]", key, value);
        }
    }
    
    /// <summary>
    /// Filled by ParsePrompt; Command and Protocol are set again before each helper run, and Url is
    /// not written to the helper by GcmRunner.
    /// </summary>
    public class QueryParameters
    {
        public string Host { get; set; }
        public string Username { get; set; }
        public string Url { get; set; }
        public string Command { get; set; }
        public string Protocol { get; set; }
    }
}
