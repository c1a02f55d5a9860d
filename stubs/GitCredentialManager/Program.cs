// Stand-in for git-credential-manager, which can't be had here: answers Git's credential protocol `get`
// (key=value lines on standard input up to a blank line) from a file of URLs in git-credential-store form,
// https://user:password@host[:port] one a line, named by GCM_CREDENTIALS_FILE (default ~/.git-credentials).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GitCredentialManager
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || args[0] != "get")
            {
                Console.Error.WriteLine("usage: git-credential-manager get");
                return 1;
            }
            var query = new Dictionary<string, string>();
            string line;
            while (!string.IsNullOrEmpty(line = Console.In.ReadLine()))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    query[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            string file = Environment.GetEnvironmentVariable("GCM_CREDENTIALS_FILE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".git-credentials");
            foreach (string entry in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                if (!Uri.TryCreate(entry.Trim(), UriKind.Absolute, out Uri uri) || !uri.UserInfo.Contains(':'))
                    continue;
                string[] user = uri.UserInfo.Split(':', 2);
                var found = new Dictionary<string, string> { ["protocol"] = uri.Scheme, ["host"] = uri.Authority, ["username"] = Uri.UnescapeDataString(user[0]) };
                if (found.Any(f => query.TryGetValue(f.Key, out string asked)
                    && !string.Equals(asked, f.Value, f.Key == "username" ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)))
                    continue;
                found["password"] = Uri.UnescapeDataString(user[1]);
                foreach (var f in found)
                    Console.Out.Write(f.Key + "=" + f.Value + "\n");
                return 0;
            }
            Console.Error.WriteLine("fatal: no credentials for " + string.Join(" ", query.Select(q => q.Key + "=" + q.Value)));
            return 1;
        }
    }
}
