// Stand-in for Squirrel.Windows, which is not served. It checks a release folder or URL as Squirrel
// does: its RELEASES file holds one line per package, "SHA1 filename size" with an optional
// "# NN%" staging mark, compared with the installed RELEASES under <root>/<app>/packages. Packages
// are downloaded into that packages folder and checked, but none is installed: unpacking, shortcuts
// and restarts are left to Squirrel's own Update.exe where one is installed beside the program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        private static readonly Regex EntryRegex = new Regex(@"^([0-9a-fA-F]{40})\s+(\S+)\s+(\d+)\s*$");
        private static readonly Regex StagingRegex = new Regex(@"#\s+(\d{1,3})%$");
        private static readonly Regex VersionRegex = new Regex(@"-(\d+(?:\.\d+){0,3})(?:-[A-Za-z][0-9A-Za-z-]*)?(-full|-delta)?\.nupkg$", RegexOptions.IgnoreCase);

        private ReleaseEntry(string sha1, string filename, long filesize, float? stagingPercentage)
        {
            var match = VersionRegex.Match(filename);
            if (!match.Success) throw new FormatException("Release filename has no version: " + filename);
            SHA1 = sha1.ToUpperInvariant();
            Filename = filename;
            Filesize = filesize;
            StagingPercentage = stagingPercentage;
            IsDelta = string.Equals(match.Groups[2].Value, "-delta", StringComparison.OrdinalIgnoreCase);
            var version = Version.Parse(match.Groups[1].Value.Contains('.') ? match.Groups[1].Value : match.Groups[1].Value + ".0");
            Version = version;
        }

        public Version Version { get; }

        /// <summary>The share of users (0 to 1) a staged release is offered to; null when not staged.</summary>
        public float? StagingPercentage { get; }

        internal string SHA1 { get; }
        internal string Filename { get; }
        internal long Filesize { get; }
        internal bool IsDelta { get; }

        internal static List<ReleaseEntry> ParseReleaseFile(string content) =>
            (content ?? string.Empty).Split('\n').Select(ParseReleaseEntry).Where(e => e != null).ToList();

        private static ReleaseEntry ParseReleaseEntry(string line)
        {
            line = line.Trim();
            float? staging = null;
            var stagingMatch = StagingRegex.Match(line);
            if (stagingMatch.Success) staging = float.Parse(stagingMatch.Groups[1].Value, CultureInfo.InvariantCulture) / 100.0f;
            var hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash).Trim();
            if (line.Length == 0) return null;
            var m = EntryRegex.Match(line);
            if (!m.Success) throw new FormatException("Invalid release entry: " + line);
            return new ReleaseEntry(m.Groups[1].Value, Uri.UnescapeDataString(m.Groups[2].Value), long.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), staging);
        }

        internal bool IsStagingMatch(Guid userId) =>
            StagingPercentage == null || BitConverter.ToUInt32(userId.ToByteArray(), 12) / (double)uint.MaxValue < StagingPercentage.Value;
    }

    public class UpdateInfo
    {
        internal UpdateInfo(ReleaseEntry current, List<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            CurrentlyInstalledVersion = current;
            ReleasesToApply = releasesToApply;
            PackageDirectory = packageDirectory;
        }

        public ReleaseEntry CurrentlyInstalledVersion { get; }

        /// <summary>The newest release to apply, or the installed one when there is nothing to apply.</summary>
        public ReleaseEntry FutureReleaseEntry => ReleasesToApply.Count > 0 ? ReleasesToApply.OrderBy(r => r.Version).Last() : CurrentlyInstalledVersion;

        public List<ReleaseEntry> ReleasesToApply { get; }

        internal string PackageDirectory { get; }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string _updateUrlOrPath;
        private readonly HttpClient _http = new HttpClient();

        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null)
        {
            if (urlOrPath == null) throw new ArgumentNullException(nameof(urlOrPath));
            _updateUrlOrPath = Uri.TryCreate(urlOrPath, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : urlOrPath;
            // Squirrel installs to <root>\<app>\app-x.y.z, so by default the app's name is the folder above the program's own.
            applicationName ??= new DirectoryInfo(Path.GetDirectoryName(UpdateExePath())).Name;
            rootDirectory ??= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            RootAppDirectory = Path.Combine(rootDirectory, applicationName);
        }

        public string RootAppDirectory { get; }

        private string PackageDirectory => Path.Combine(RootAppDirectory, "packages");

        public async Task<UpdateInfo> CheckForUpdate(bool ignoreDeltaUpdates = false, Action<int> progress = null)
        {
            progress?.Invoke(0);
            var localReleases = Path.Combine(PackageDirectory, "RELEASES");
            var current = File.Exists(localReleases)
                ? ReleaseEntry.ParseReleaseFile(File.ReadAllText(localReleases)).Where(r => !r.IsDelta).OrderBy(r => r.Version).LastOrDefault()
                : null;
            var stagedUserId = GetOrCreateStagedUserId();
            var remote = ReleaseEntry.ParseReleaseFile(await ReadText("RELEASES")).Where(r => r.IsStagingMatch(stagedUserId)).ToList();
            var latestFull = remote.Where(r => !r.IsDelta).OrderBy(r => r.Version).LastOrDefault()
                ?? throw new InvalidOperationException("The release feed holds no full release.");
            var apply = new List<ReleaseEntry>();
            if (current == null) apply.Add(latestFull);
            else if (latestFull.Version > current.Version)
            {
                // Deltas newer than the installed release are taken when together they are smaller than the full package.
                var deltas = remote.Where(r => r.IsDelta && r.Version > current.Version).OrderBy(r => r.Version).ToList();
                if (!ignoreDeltaUpdates && deltas.Count > 0 && deltas.Last().Version == latestFull.Version && deltas.Sum(d => d.Filesize) < latestFull.Filesize)
                    apply.AddRange(deltas);
                else apply.Add(latestFull);
            }
            progress?.Invoke(100);
            return new UpdateInfo(current, apply, PackageDirectory);
        }

        public async Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload, Action<int> progress = null)
        {
            var releases = releasesToDownload.ToList();
            Directory.CreateDirectory(PackageDirectory);
            for (int i = 0; i < releases.Count; i++)
            {
                var target = Path.Combine(PackageDirectory, releases[i].Filename);
                if (!IsValid(target, releases[i]))
                {
                    using (var source = await OpenRead(releases[i].Filename))
                    using (var file = File.Create(target))
                        await source.CopyToAsync(file);
                    if (!IsValid(target, releases[i]))
                    {
                        File.Delete(target);
                        throw new InvalidDataException("Checksum or size of the downloaded package does not match: " + releases[i].Filename);
                    }
                }
                progress?.Invoke((i + 1) * 100 / releases.Count);
            }
        }

        public Task<string> ApplyReleases(UpdateInfo updateInfo, Action<int> progress = null)
        {
            // Nothing is unpacked on this machine: the downloaded packages are only checked, and the folder
            // the release would be installed to is returned.
            foreach (var release in updateInfo.ReleasesToApply)
                if (!IsValid(Path.Combine(PackageDirectory, release.Filename), release))
                    throw new InvalidOperationException("Release has not been downloaded: " + release.Filename);
            progress?.Invoke(100);
            var future = updateInfo.FutureReleaseEntry;
            return Task.FromResult(future == null ? null : Path.Combine(RootAppDirectory, "app-" + future.Version));
        }

        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            var info = await CheckForUpdate(false, p => progress?.Invoke(p / 3));
            await DownloadReleases(info.ReleasesToApply, p => progress?.Invoke(33 + p / 3));
            await ApplyReleases(info, p => progress?.Invoke(66 + p * 34 / 100));
            return info.ReleasesToApply.Count > 0 ? info.FutureReleaseEntry : null;
        }

        public void CreateShortcutForThisExe() => RunUpdateExe("--createShortcut=" + Path.GetFileName(EntryPath()));

        public void RemoveShortcutForThisExe() => RunUpdateExe("--removeShortcut=" + Path.GetFileName(EntryPath()));

        public static void RestartApp(string exeToStart = null, string arguments = null)
        {
            // As Squirrel does: Update.exe starts the newest installed version once this process has exited.
            exeToStart ??= Path.GetFileName(EntryPath());
            var args = "--processStartAndWait \"" + exeToStart + "\"" + (arguments == null ? "" : " -a \"" + arguments + "\"");
            Process.Start(new ProcessStartInfo(UpdateExePath(), args) { UseShellExecute = false });
            Thread.Sleep(500);
            Environment.Exit(0);
        }

        public void Dispose() => _http.Dispose();

        private static string EntryPath() => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;

        private static string UpdateExePath() => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(EntryPath()), "..", "Update.exe"));

        private void RunUpdateExe(string args)
        {
            var updateExe = Path.Combine(RootAppDirectory, "Update.exe");
            if (!File.Exists(updateExe)) return;
            using (var process = Process.Start(new ProcessStartInfo(updateExe, args) { UseShellExecute = false }))
                process?.WaitForExit();
        }

        private Guid GetOrCreateStagedUserId()
        {
            var file = Path.Combine(PackageDirectory, ".betaId");
            if (File.Exists(file) && Guid.TryParse(File.ReadAllText(file), out var id)) return id;
            id = Guid.NewGuid();
            // Kept only where the program is installed; otherwise each check draws anew.
            if (Directory.Exists(PackageDirectory)) File.WriteAllText(file, id.ToString());
            return id;
        }

        private bool IsRemote => Uri.TryCreate(_updateUrlOrPath, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        private async Task<string> ReadText(string name)
        {
            using (var reader = new StreamReader(await OpenRead(name)))
                return await reader.ReadToEndAsync();
        }

        private async Task<Stream> OpenRead(string name)
        {
            if (Uri.TryCreate(name, UriKind.Absolute, out var absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
                return await _http.GetStreamAsync(absolute);
            if (IsRemote)
                return await _http.GetStreamAsync(_updateUrlOrPath.TrimEnd('/') + "/" + Uri.EscapeDataString(name));
            return File.OpenRead(Path.Combine(_updateUrlOrPath, name));
        }

        private static bool IsValid(string path, ReleaseEntry release)
        {
            if (!File.Exists(path) || new FileInfo(path).Length != release.Filesize) return false;
            using (var stream = File.OpenRead(path))
                return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(stream)) == release.SHA1;
        }
    }

    public static class SquirrelAwareApp
    {
        /// <summary>
        /// Runs the hook for the event Update.exe started this process for ("--squirrel-install x.y.z",
        /// "--squirrel-updated", "--squirrel-obsolete", "--squirrel-uninstall") and exits; with any other
        /// command line it returns at once.
        /// </summary>
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppObsoleted = null, Action<Version> onAppUninstall = null, string[] arguments = null)
        {
            var args = arguments ?? Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length < 2) return;
            var hooks = new Dictionary<string, Action<Version>>
            {
                ["--squirrel-install"] = onInitialInstall,
                ["--squirrel-updated"] = onAppUpdate,
                ["--squirrel-obsolete"] = onAppObsoleted,
                ["--squirrel-uninstall"] = onAppUninstall,
            };
            if (!hooks.TryGetValue(args[0], out var hook)) return;
            var version = Version.Parse(Regex.Match(args[1], @"^\d+(\.\d+){1,3}").Value);
            hook?.Invoke(version);
            Environment.Exit(0);
        }
    }
}
