using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SourceTree.Configuration;
using SourceTree.Shared;

namespace SourceTree.Utils;

public static class GitHelper {
    private const string GitVersionNumberRegex = @"([0-9]+\.[0-9]+\.[0-9]+)";

    /// <summary>
    /// Keeps suffixes such as ".windows.1", so "git version 2.30.0.windows.1" yields
    /// "2.30.0.windows.1", while GetVersionNumber on the same text yields "2.30.0".
    /// </summary>
    private const string GitVersionStringRegex = @"^git version ([0-9\.a-zA-Z\+]+)";

    public static string GetVersionNumber(string versionString) {
        var matches = Regex.Matches(versionString, GitVersionNumberRegex, RegexOptions.Compiled);
        if (matches.Count > 0 &&
            matches[0].Groups.Count > 1) {
            // The last group is always group 1, since each pattern has exactly one capture group.
            // The trim and trailing-dot strip are defensive, because the three-number pattern
            // cannot end in a dot.
            var value = matches[0].Groups[matches[0].Groups.Count - 1].Value.Trim();
            if (value.EndsWith(".")) {
                return value.Substring(0, value.Length - 1);
            }

            return value;
        }

        return string.Empty;
    }

    public static string GetVersionString(string versionString) {
        var matches = Regex.Matches(versionString, GitVersionStringRegex, RegexOptions.Compiled);
        if (matches.Count > 0 &&
            matches[0].Groups.Count > 1) {
            return matches[0].Groups[matches[0].Groups.Count - 1].Value.Trim();
        }

        return string.Empty;
    }

    public static void SetGitSystemPathFromSelection(IConfigurationManager configurationManager, string fullpath) {
        var path = GetGitHomePath(fullpath);
        // An empty result means the selection was not recognised, and the saved setting is left
        // unchanged.
        if (string.IsNullOrWhiteSpace(path)) {
            return;
        }

        configurationManager.SetSettingValue("GitSystemPath", path);
        configurationManager.SaveSettings();
    }

    public static string GetGitHomePath(string fullpath) {
        var path = string.Empty;
        // A path to git.exe is taken to sit in bin or cmd, so climbing two levels reaches the
        // install root; for example "C:\Git\cmd\git.exe" gives "C:\Git" (and "/usr/bin/git" gives "/usr").
        if (fullpath.EndsWith("git.exe", StringComparison.InvariantCultureIgnoreCase) || (!OperatingSystem.IsWindows() && fullpath.EndsWith("/git"))) {
            path = FileHelper.GetDirectoryName(fullpath);
            path = FileHelper.GetDirectoryName(path);
        } else if (fullpath.EndsWith("bin", StringComparison.InvariantCultureIgnoreCase) ||
                 fullpath.EndsWith("cmd", StringComparison.InvariantCultureIgnoreCase)) {
            path = FileHelper.GetDirectoryName(fullpath);
        } else if (FileHelper.DirectoryExists(fullpath)) {
            // its a folder 
            if (Directory.GetDirectories(fullpath, "bin").Concat(Directory.GetDirectories(fullpath, "cmd")).Any()) {
                path = fullpath;
            }
        }

        return path;
    }

    /// <summary>
    /// Method to get the full path of a file in the git directory.
    /// Example "config" file in .git/config or in the gitdir if specified with `GIT_DIR`.
    /// </summary>
    public static string GetGitDirFilePathForRepo(string path, string file) {
        string gitDir = GetGitDirForRepoPath( path );
        // With no git dir found, this falls back to the conventional ".git" location even if it
        // does not exist.
        if ( gitDir == null )
            return FileHelper.CombinePath( path, ".git", file );

        return FileHelper.CombinePath( gitDir, file );
    }

    /// <summary>
    /// Retrieves path to git dir for the specified sourtree repo path
    /// It will return "path/.git" unless a custom gitdir is specified via:
    ///    * enviroment variable
    ///    * .git file with the content: 'gitdir: path_to_git_folder' (for submodules)
    /// </summary>
    public static string GetGitDirForRepoPath(string path) {
        if ( path == null )
            return null;

        string dotGitFolderPath = FileHelper.CombinePath( path, ".git" );
        if ( FileHelper.DirectoryExists( dotGitFolderPath ) ) {
            return dotGitFolderPath;
        }

        if ( FileHelper.FileExists( dotGitFolderPath ) ) {
            // if its a file, this is helpful to resolve submodules
            // its a file, but is the fullpath an actual gitlink to a submodule?
            try {
                var dotGitfileContents = File.ReadAllText( dotGitFolderPath );

                // Takes everything after "gitdir:" up to the line end, so a path with spaces is
                // kept whole; only the first match is used.
                const string  regexPattern = @"gitdir:[\s]+([^\r\n]+)";
                var gitDirMatches = Regex.Matches( dotGitfileContents, regexPattern, RegexOptions.Multiline | RegexOptions.Compiled );
                if ( gitDirMatches.Count > 0 && gitDirMatches[ 0 ].Groups.Count > 1 ) {
                    string gitDir = gitDirMatches[ 0 ].Groups[ 1 ].Value;
                    // A relative gitdir in a .git file is resolved against the working tree
                    // folder, not the current directory.
                    if ( !FileHelper.IsPathRooted( gitDir ) )
                        return FileHelper.CombinePath( path, gitDir );

                    return gitDir;
                }

                Trace.WriteLine(string.Format("Unable to parse 'gitdir:' clause from {0}", dotGitFolderPath));
                return null;
            } catch ( Exception e ) {
                Trace.WriteLine( string.Format( "Could not read git dir from {0}: {1}", dotGitFolderPath,
                    DebugTools.FullExceptionMessage( e ) ) );
                return null;
            }
        }
        
        // maybe we're fecthing from something in the .git folder directly - try and fetch the git dir
        if (FileHelper.DirectoryExists(FileHelper.CombinePath(path, "refs/heads")))
            return path;

        Trace.WriteLine( string.Format( "Could not obtain git dir, {0} is not a git repo.", path ) );
        return null;
    }

    public static bool IsPathGVFS(string path) {
        try {
            var parent = Directory.GetParent(path);
            if (parent == null) {
                return false;
            }

            // The ".gvfs" marker is looked for in the parent folder, as a sibling of the given
            // path, and the name match is case-sensitive.
            return parent.EnumerateDirectories().FirstOrDefault(p => p.Name == ".gvfs") != null;
        } catch (Exception) {
            return false;
        }
    }
}
