using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace SourceTree.Tests.Programs
{
    public class AskpassProgramTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("askpass").FullName;

        public AskpassProgramTests()
        {
            string askpass = BuiltFolder("045_SourceTreeAskpass");
            foreach (string file in Directory.GetFiles(askpass, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(_dir, Path.GetRelativePath(askpass, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string config = Path.Combine(_dir, "st-askpass-gcmpassthrough.dll.config");
            XDocument settings = XDocument.Load(config);
            foreach (XElement setting in settings.Descendants("setting"))
                setting.Element("value").Value = (string)setting.Attribute("name") == "GcmExePath"
                    ? BuiltFolder("stubs/GitCredentialManager") : "git-credential-manager";
            settings.Save(config);
            File.WriteAllLines(Path.Combine(_dir, "credentials"), new[] {
                "https://alice:alice%40pw@git.example:8443", "https://bob:bob-pw@git.example:8443", "https://carol:carol-pw@hg.example" });
        }

        public void Dispose() => Directory.Delete(_dir, true);

        [Theory]
        [InlineData("Username for 'https://git.example:8443': ", null, "alice")]
        [InlineData("Password for 'https://bob@git.example:8443': ", null, "bob-pw")]
        [InlineData("Password:", "https://carol@hg.example/repo", "carol-pw")]
        [InlineData("Password:", "https://carol:stale@hg.example/repo", "carol-pw")]
        [InlineData("Enter passphrase for key '/home/u/.ssh/id_rsa': ", "https://bob@git.example:8443/repo", "bob-pw")]
        [InlineData("Are you sure you want to continue connecting (yes/no)? ", null, "Unsupported prompt [Are you sure you want to continue connecting (yes/no)? ]")]
        public void AnswersPromptFromCredentialManager(string prompt, string authUrl, string expected)
        {
            Assert.Equal(expected, Run(prompt, authUrl));
        }

        [Fact]
        public void VersionSwitchPrintsVersionLine()
        {
            Assert.Equal("Git Credentials Manager Passthrough Askpass v1.3.0.0", Run("--version", null).TrimEnd());
        }

        private string Run(string argument, string authUrl)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(Path.Combine(_dir, "st-askpass-gcmpassthrough.dll"));
            start.ArgumentList.Add(argument);
            start.Environment.Remove("AUTH_HOSTNAME");
            start.Environment.Remove("AUTH_USERNAME");
            start.Environment["AUTH_URL"] = authUrl;
            start.Environment["GCM_CREDENTIALS_FILE"] = Path.Combine(_dir, "credentials");
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            return output;
        }

        internal static string BuiltFolder(string project)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "SourceTree.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = typeof(AskpassProgramTests).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            return Path.Combine(root, project, "bin", configuration, "net10.0");
        }
    }
}
