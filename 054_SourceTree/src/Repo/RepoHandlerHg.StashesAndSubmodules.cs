/*
 * Builds the Mercurial side of a repository handler: command-line processes for rename, shelve and
 * unshelve, graft or transplant, backout, archive and flow commands, plus direct edits of
 * repository files for subrepositories (.hgsub), ignore files and the flow config. Most methods
 * start an argument list with GetDefaultExeArgs(path, command), append flags, and pass it with
 * ExePath and CustomEnvironment to RepoProcessFactory.CreateRepoProcess, leaving the caller to run
 * the process; DeleteStash and ListStashes run theirs at once. A name that fails the IsLegalName
 * check gives a process from CreateInvalidProcess instead of an hg command. The ignore methods
 * keep the app setting HgGlobalIgnoreFile and hg's own global ignore config in step. The
 * subrepository status checks start one task per subrepository and hand Git ones to GitHandler
 * when AllowGitSubrepositories is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Utils;
using Microsoft.Extensions.Logging;

namespace SourceTree.Repo
{
    public partial class RepoHandlerHg : RepoHandlerBase,
                                 IRepoHandler,
                                 ICoreSupport,
                                 IInitSupport,
                                 IFetchSupport,
                                 ICommitSupport,
                                 IPullSupport,
                                 IPushSupport,
                                 ICloneSupport,
                                 IMergeSupport,
                                 ILogSupport,
                                 ITagSupport,
                                 IStashSupport,
                                 IBranchSupport,
                                 IDiffSupport,
                                 IStatusSupport,
                                 IUpdateSupport,
                                 IGraftSupport,
                                 IFileInteractionSupport,
                                 IArchiveSupport,
                                 ISearchSupport,
                                 IStripSupport,
                                 IMoveSupport,
                                 ICherryPickSupport,
                                 ILargeFileSupport,
                                 ISubmoduleSupport,
                                 IFlowSupport,
                                 IConfigurationSupport,
                                 IExtensionSupport,
                                 IPatchSupport,
                                 ISubtreeSupport,
                                 IRebaseSupport,
                                 ISvnSupport,
                                 IExternalDiffSupport,
                                 ITerminalSupport,
                                 IIgnoreSupport
    {
        #region RepoHandler Implementation

        // Turns one line of hg log output into a LogRow, or into null for a progress line or a
        // malformed line. Fields are split on U+001E, the ASCII record separator. Field 0 is the
        // revision number, 1 the short hash, 2 the full hash, 3 the parents, 4 the date, 5 the
        // author (also used as committer), 6 the branch and 7 the first message line; field 8 is
        // not read here. Labels are looked up in labelsDict by the revision string.
        public LogRow ParseLogLine(string line,
                                   Dictionary<string, List<LogLabel>> labelsDict)
        {
            // skip the searching/comparing lines and the no changes line
            if (line.StartsWith("searching for changes") ||
                line.StartsWith("comparing with") ||
                line.StartsWith("no changes found"))
            {
                // A null result means no row is produced for this line.
                return null;
            }

            // Splitting on a control character rather than on spaces or colons keeps spaces and
            // punctuation inside the message and author fields intact.
            string[] fields = line.Split('\u001E');

            // Any count other than nine is written to the trace with the raw line and its fields,
            // and the line is dropped.
            if (fields.Length != 9)
            {
                Trace.Write(string.Format("A problem occurred in hg ParseLogLine: number of fields {0}, line was '{1}', fields are: \n{2}",
                                          fields.Length, line, string.Join("\n", fields)));
                return null;
            }

            string revision = fields[0];

            // strip off the local branch name from the parents list
            // the hg log format option {parents} adds this on change 
            // sets that merge from another local branch
            string[] parents = fields[3].Trim().Split(' ');
            // change sets made using hg import don't list the change-set id
            // of a parent, this means the parents field will be empty so we need
            // to fill this ourselves if that's the case
            if (parents.Length == 0 || string.IsNullOrEmpty(parents[0]))
            {
                // Split on an empty string gives one empty element, so an empty parents field
                // always lands here. For revision "42" the parent becomes "41". Revision 0 or text
                // that does not parse leaves the single empty entry in place.
                int rev = 0;
                int.TryParse(revision, out rev);
                if (rev > 0)
                    parents = new string[] { (rev - 1).ToString() };
            }

            // find index of merge string
            for (int i = 0; i < parents.Length; i++)
            {
                // Keeps only the text before the first colon, so an entry such as "41:1a2b3c"
                // becomes "41"; entries without a colon pass through unchanged.
                int index = parents[i].IndexOf(':');

                if (index != -1)
                    parents[i] = parents[i].Substring(0, index);
            }

            // l stays null when labelsDict is null or has no entry for this revision, and the row
            // then gets an empty label array.
            List<LogLabel> l = null;
            if (labelsDict != null)
                labelsDict.TryGetValue(revision, out l);

            DateTime dt;
            // A date that fails to parse leaves dt at DateTime.MinValue, the default set by
            // TryParse, instead of throwing.
            DateTime.TryParse(fields[4], out dt);
            // Every row produced here is enabled, and Committer repeats the author field because
            // only one person field is read.
            return new LogRow
            {
                Revision = revision,
                CommitSHA = fields[2],
                CommitSHAShort = fields[1],
                Parents = parents,
                Date = dt,
                Author = fields[5],
                Committer = fields[5],
                Branch = fields[6],
                MessageFirstLine = fields[7],
                Labels = (l != null ? l.ToArray() : new LogLabel[] { }),
                IsEnabled = true
            };
        }

        #endregion


        #region IMoveSupport Impl

        // Returns a one-element list holding an hg rename with hg's force flag; both filenames go
        // through SanitizeFilePath before being placed on the command line.
        public IEnumerable<IRepoProcess> GetMoveTasks(string path,
                                                      string oldFilename, string newFilename)
        {
            var args = GetDefaultExeArgs(path, "rename");
            args.Add("-f");
            args.Add(SanitizeFilePath(oldFilename));
            args.Add(SanitizeFilePath(newFilename));
            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(ExePath,
                                                                        path, args,
                                                                        CustomEnvironment,
                                                                        "GetMoveTasks");
            return new List<IRepoProcess>() { process };
        }

        #endregion


        #region IStashSupport Impl
        // Checks the description first and then the name, and returns an invalid process for the
        // first one that fails, so no hg command is built in that case. Both checks allow slashes.
        // Empty values skip their check.
        public IRepoProcess GetCreateStashProcess(string path,
                                                  string name, string description,
                                                  StashCreateOptions opts,
                                                  List<string> selectedFiles = null)
        {
            // Stash names can't contain slashes which report as invalid ref name, account for that
            if (!string.IsNullOrEmpty(description) && !DvcsHelper.IsLegalName(description, LegalRefNameOptions.AllowSlashes))
            {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "shelve description"));
            }
            if (!string.IsNullOrEmpty(name) && !DvcsHelper.IsLegalName(name, LegalRefNameOptions.AllowSlashes))
            {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "shelve name"));
            }

            var args = GetDefaultExeArgs(path, "shelve");
            // With IncludeUntracked set, --addremove makes hg shelve add unknown files and drop
            // missing ones, so untracked files are shelved too.
            if ((opts & StashCreateOptions.IncludeUntracked) > 0)
                args.Add("--addremove");
            if (!String.IsNullOrEmpty(description))
            {
                args.Add("-m");
                args.Add(description);
            }
            // The shelve name goes last, after the optional message.
            args.Add("-n");
            args.Add(name);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetCreateStashProcess");
        }

        // Runs hg shelve --delete at once rather than returning a process. When hg fails and its
        // error output contains "not found", it deletes a leftover <name>.patch file from
        // .hg\shelved, and it ignores whether that deletion succeeds.
        public void DeleteStash(string path, string name)
        {
            // The shelved directory path is built before the command runs because the cleanup
            // below needs it.
            string shelvedDir = FileHelper.CombinePath(path, ".hg\\shelved");
            var args = GetDefaultExeArgs(path, "shelve");
            args.Add("--delete");
            string shelveName = ParseShelveName(name);
            args.Add(shelveName);
            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(ExePath,
                                                                        path, args,
                                                                        CustomEnvironment,
                                                                        "DeleteStash");
            // Run blocks until hg exits, and its result decides whether the patch-file cleanup is
            // attempted.
            bool success = process.Run();
            if (!success)
            {
                string errOut = process.ErrorOutput;
                if (errOut.Contains("not found"))
                {
                    // there seems to be a bug where .patch extension is not removed as expected when the shelve is
                    // removed. This attempts to work around that bug.  It doesn't appear to affect the unshelve.
                    string withExt = String.Format("{0}.patch", shelveName);
                    // The leftover file name is the parsed shelve name plus ".patch", joined to
                    // the shelved directory.
                    string patchFile = FileHelper.CombinePath(shelvedDir, withExt);
                    FileHelper.DeleteFile(patchFile); // if it fails we don't care
                }
            }
        }

        // Builds hg unshelve for the parsed name; --keep is added only when deleteAfter is false,
        // so the shelve survives being applied.
        public IRepoProcess GetApplyStashProcess(string path, string name,
                                                 bool deleteAfter, StashApplyOptions opts)
        {
            var args = GetDefaultExeArgs(path, "unshelve");
            if (!deleteAfter)
                args.Add("--keep");
            string shelveName = ParseShelveName(name);
            args.Add(shelveName);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args,
                                                        CustomEnvironment,
                                                        "GetApplyStashProcess");
        }

        // Runs hg shelve --list at once and turns each output line longer than three characters
        // into a Stash whose Name is the whole line. Delete, apply and diff pass such a name
        // through ParseShelveName before giving it to hg. A failed command gives an empty list
        // rather than an error.
        public IEnumerable<Stash> ListStashes(string path)
        {
            var args = GetDefaultExeArgs(path, "shelve");
            args.Add("--list");
            IRepoProcess process = RepoProcessFactory.CreateRepoProcess(ExePath, path, args,
                                                                        CustomEnvironment,
                                                                        "ListStashes");
            process.Run();
            var stashes = new List<Stash>();
            if (process.Success)
            {
                string[] stLines = process.Output.ToArrayOfLines();
                foreach (string line in stLines)
                {
                    // Blank lines and lines of three characters or fewer are skipped.
                    if (line.Length > 3)
                    {
                        Stash stash = default(Stash);
                        stash.Name = line;
                        stashes.Add(stash);
                    }
                }
            }
            return stashes;
        }

        // Passing --list and --patch together with one shelve name makes hg print that shelve's
        // diff, which the returned process produces as its output.
        public IRepoProcess GetStashDiffProcess(string path, string name)
        {
            var args = GetDefaultExeArgs(path, "shelve");
            args.Add("--list");
            args.Add("--patch");
            string shelveName = ParseShelveName(name);
            args.Add(shelveName);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args,
                                                        CustomEnvironment,
                                                        "GetStashDiffProcess");
        }
        #endregion

        #region IIgnoreSupport Impl
        // Global file: C:\Users\user1\.hgignore_global
        // [ui]
        // ignore = C:\Users\user1\.hgignore_global

        public void AddGlobalIgnore(string filenameOrPattern)
        {
            // Wraps the single pattern in a list so both entry points share AddGlobalIgnores.
            AddGlobalIgnores(new List<string> { filenameOrPattern });
        }

        public void AddIgnore(string path, string filenameOrPattern)
        {
            // Wraps the single pattern in a list so both entry points share AddIgnores.
            AddIgnores(path, new List<string> { filenameOrPattern });
        }

        // Writes to the file named by the app setting, not the one hg's config reports;
        // UpdateGlobalIgnoreFile and ConfigureDefaultGlobalIgnore keep the two in step.
        public void AddGlobalIgnores(IEnumerable<string> filenamesOrPatterns)
        {
            string globalIgnoreFile = ConfigurationManager.GetSettingValue("HgGlobalIgnoreFile", string.Empty);
            globalIgnoreFile = SourceTree.Utils.PathHelper.StandardisePath(globalIgnoreFile);
            AddIgnoresToFile(filenamesOrPatterns, globalIgnoreFile);
        }

        public void AddIgnores(string path, IEnumerable<string> filenamesOrPatterns)
        {
            // The repository's ignore file is IgnoreFilename at the root of path.
            string ignoreFile = FileHelper.CombinePath(path, IgnoreFilename);
            AddIgnoresToFile(filenamesOrPatterns, ignoreFile);
        }

        public string GetGlobalIgnoreFile()
        {
            // Reads the ui ignore entry from hg's global config, in the shape of the example
            // above.
            return GetGlobalConfig(ConfigIgnoreKey, ConfigUiSection);
        }

        public void UpdateGlobalIgnoreFile()
        {
            // Writes the app setting into hg's config only when the two differ. string.Equals is
            // ordinal here, so paths that differ only in case count as different and cause a
            // write.
            if (!string.Equals(GetGlobalIgnoreFile(), 
                               ConfigurationManager.GetSettingValue("HgGlobalIgnoreFile", string.Empty)))
            {
                SetGlobalIgnoreFile(ConfigurationManager.GetSettingValue("HgGlobalIgnoreFile", string.Empty));
            }
        }

        // Treats hg's config as the source here: a non-empty path from hg that differs from the
        // app setting is copied into the setting, even when the file is missing. Returns true only
        // when the path is non-empty and the file exists.
        public bool IsGlobalIgnoreConfigured()
        {
            string path = GetGlobalIgnoreFile();
            // Make sure app settings have a valid stored file
            if (!string.IsNullOrEmpty(path) &&
                !string.Equals(path,
                               ConfigurationManager.GetSettingValue("HgGlobalIgnoreFile", string.Empty)))
                ConfigurationManager.SetSettingValue("HgGlobalIgnoreFile", path);

            return !string.IsNullOrEmpty(path) && FileHelper.FileExists(path);
        }

        // Handle special case at application start, there is no config interface requiring people to
        // press a button to set up the global ignore, so we need to automatically ensure that we have one
        public void ConfigureDefaultGlobalIgnore()
        {
            // Picks the global ignore path in this order: the app setting if its file exists, then
            // hg's configured path if its file exists, then hgignore_global.txt in the user's
            // Personal folder. The setting is always rewritten with the result. hg's config is
            // updated only when the result differs from the original setting. For example, an
            // empty setting with hg pointing at an existing file adopts that file and still calls
            // SetGlobalIgnoreFile, because oldpath was empty.
            string path = ConfigurationManager.GetSettingValue("HgGlobalIgnoreFile", string.Empty);
            string oldpath = path;
            // Check environment if not set in app
            if (String.IsNullOrEmpty(path) || !FileHelper.FileExists(path))
            {
                // Reached when the app setting is empty or names a file that does not exist.
                path = GetGlobalIgnoreFile();
            }

            // if empty or invalid path, use own default
            if (string.IsNullOrEmpty(path) || !FileHelper.FileExists(path))
                path = FileHelper.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "hgignore_global.txt");
            // Update app settings
            ConfigurationManager.SetSettingValue("HgGlobalIgnoreFile", path);
            // Also make sure hg knows
            if (string.IsNullOrEmpty(oldpath) || !string.Equals(oldpath, path))
            {
                // Makes hg's ui ignore entry point at the same file the app setting now names.
                SetGlobalIgnoreFile(path);
            }

            // always write global file if it doesn't exist, since we're setting it
            if (!FileHelper.FileExists(path))
            {
                // The starting content comes from hgignore_global_default.txt in the app's extras
                // directory.
                string defaultIgnorePath = FileHelper.CombinePath(ConfigurationManager.ExtrasDirectory,
                                                                  "hgignore_global_default.txt");
                try
                {
                    // Copy errors are swallowed, so startup goes on even when no global ignore
                    // file can be created; IsGlobalIgnoreConfigured then reports false.
                    System.IO.File.Copy(defaultIgnorePath, path, true);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region ICherryPickSupport Impl

        // Builds one process for the given commit. With the setting HgUseGraft, which defaults to
        // true, it uses hg graft with ui.merge set to internal:merge, so conflicts are left in the
        // files with markers instead of opening an external merge tool. Otherwise it uses hg
        // transplant with no extra flags.
        public IRepoProcess GetCherryPickProcess(string path, string commit,
                                                 bool commitImmediately,
                                                 bool includeCommitIdMsg,
                                                 int mergeParentIndex)
        {
            List<string> args = null;
            // We can use graft for this, and it's newer & preferred
            if (ConfigurationManager.GetSettingValue("HgUseGraft", true))
            {
                args = GetDefaultExeArgs(path, "graft");
                args.Add("--config");
                args.Add("ui.merge=internal:merge");
            }
            else
            {
                args = GetDefaultExeArgs(path, "transplant");
            }
            args.Add(commit);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetCherryPickProcess");
        }

        #endregion ICherryPickSupport Impl

        #region IBackoutSupport impl
        // Builds hg backout --merge for the commit, with a fixed English message naming the
        // commit, such as "Backout changeset 41" for commit "41".
        public IRepoProcess GetReverseCommitProcess(string path, string commit)
        {
            var args = GetDefaultExeArgs(path, "backout");
            args.Add("--merge");
            args.Add("-m");
            // below is default message, better than requiring to have everyone translate it in .po
            args.Add(string.Format("Backout changeset {0}", commit));
            args.Add(commit);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetReverseCommitProcess");
        }

        #endregion IBackoutspport impl

        #region ISubmoduleSupport Impl

        // Writes the .hgsub entry at once, before any returned process runs. It then returns, in
        // order, an add of .hgsub if that file is new and a clone into localPath if no checkout
        // marker is there yet. Git and Subversion sources get the [git] or [svn] prefix that hg's
        // subrepository syntax uses. If a Git clone cannot be delegated, only an error is logged
        // and the .hgsub entry stays.
        public IEnumerable<IRepoProcess> GetAddSubmoduleProcesses(string path,
                                                                  string localPath,
                                                                  string source,
                                                                  RepoType subType,
                                                                  string branch,
                                                                  bool recurse)
        {
            string submodulesFile = FileHelper.CombinePath(path, ".hgsub");
            // Captured before the ConfigFile is created and saved, because saving creates the file
            // and the check below would then never fire.
            bool originalNotExists = !FileHelper.FileExists(submodulesFile);
            ConfigFile hgsub = new ConfigFile(submodulesFile, false, false);
            string source2;
            string subDir = FileHelper.CombinePath(path, localPath);
            // dest is the metadata entry (.git, .svn or .hg) whose presence inside subDir means a
            // checkout already exists.
            string dest;
            switch (subType)
            {
                case RepoType.Git:
                    source2 = $"[git]{source}";
                    dest = FileHelper.CombinePath(subDir, ".git");
                    break;
                case RepoType.Subversion:
                    source2 = $"[svn]{source}";
                    dest = FileHelper.CombinePath(subDir, ".svn");
                    break;
                default:
                    source2 = source;
                    dest = FileHelper.CombinePath(subDir, ".hg");
                    break;
            }
            // The key is localPath as given and the value is the possibly prefixed source, so a
            // Git subrepository at "lib" is stored as lib = [git] followed by the source.
            hgsub.SetConfigValue(localPath, source2);
            hgsub.Save();

            List<IRepoProcess> ret = new List<IRepoProcess>();

            // If the .hgsub file didn't exist before, need to add it
            if (originalNotExists)
            {
                // The new .hgsub file is not tracked yet, so the processes from AddProcesses for
                // it come before the clone in the returned list.
                ret.AddRange(AddProcesses(path, new List<string>() { ".hgsub" }));
            }

            // Finally, we need to clone the repository
            dest = PathHelper.StandardisePath(dest);
            // A plain file with the marker name also counts as an existing checkout, and then no
            // clone is queued.
            if (!FileHelper.DirectoryExists(dest) && !FileHelper.FileExists(dest))
            {
                // The target folder is created now, while the clone itself runs later when the
                // caller runs the returned process.
                Directory.CreateDirectory(subDir);

                switch (subType)
                {
                    // Mercurial and every type other than Git are cloned with this handler's own
                    // clone, with the working copy checked out and the branch set only when one is
                    // given.
                    case RepoType.Mercurial:
                    default:
                        var hgopts = new HgCloneOptions
                                     {
                                         GetWorkingCopy = true
                                     };

                        if (!String.IsNullOrEmpty(branch))
                            hgopts.Branch = branch;

                        ret.Add(GetCloneProcess(source, subDir, hgopts));
                        break;

                    case RepoType.Git:
                        if (this.GitHandler != null && this.AllowGitSubrepositories)
                        {
                            // The clone options come from the Git handler so its own defaults
                            // apply; the recurse flag is passed through there.
                            var gitopts = ((ICloneSupport)this.GitHandler).GetCloneOptions(true,
                                null, null, null, 0, false, recurse);
                            gitopts.GetWorkingCopy = true;
                            // Only support one branch right now
                            if (!String.IsNullOrEmpty(branch))
                                gitopts.Branch = branch;
                            ret.Add(((ICloneSupport)this.GitHandler).GetCloneProcess(source, subDir, gitopts));
                        }
                        else if (!this.AllowGitSubrepositories)
                        {
                            // With Git subrepositories disallowed, no clone is queued, but the
                            // .hgsub entry written above stays in place.
                            Logger.LogError($"Unable to clone Git {source}, AllowGitSubrepositories is false");
                        }
                        else
                        {
                            Logger.LogError($"Unable to complete Git action, GitHandler is null");
                        }

                        break;
                }
            }
            return ret;
        }

        // Removal only drops the .hgsub entry through DeinitSubmodule; the subrepository's files
        // on disk are left alone.
        public void RemoveSubmodule(string path,
                                    string subpath,
                                    bool force)
        {
            DeinitSubmodule(path, subpath, force);
        }

        // Returns false when the repository has no .hgsub file. Otherwise it removes the entry for
        // the trimmed subPath, saves the file and returns true, whether or not that key was
        // present.
        public bool DeinitSubmodule(string path,
                                    string subPath,
                                    bool force)
        {
            string submodulesFile = FileHelper.CombinePath(path, ".hgsub");
            if (!FileHelper.FileExists(submodulesFile))
                return false;

            ConfigFile hgsub = new ConfigFile(submodulesFile, false, false);
            hgsub.RemoveConfigValueForKey(subPath.Trim());
            hgsub.Save();

            return true;
        }

        // Does nothing when .hgsub is missing; otherwise it overwrites the source for localPath
        // using the same [git] or [svn] prefix rule as adding a subrepository.
        public void ChangeSubmoduleSource(string path,
                                          string localPath,
                                          string src,
                                          RepoType subtype)
        {
            string submodulesFile = FileHelper.CombinePath(path, ".hgsub");
            if (!FileHelper.FileExists(submodulesFile))
                return;

            ConfigFile hgsub = new ConfigFile(submodulesFile, false, false);
            string source2 = src;
            if (subtype == RepoType.Git)
                source2 = $"[git]{src}";
            else if (subtype == RepoType.Subversion)
                source2 = $"[svn]{src}";
            hgsub.SetConfigValue(localPath, source2);
            hgsub.Save();
        }

        // Checks every subrepository from ListSubmodules on its own task. Each task returns its
        // record when the working copy is not clean and null otherwise. After all tasks finish,
        // the non-null records are collected in the original order. If a task throws, the await
        // rethrows and no list is returned.
        public async Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUncommittedChanges(string path)
        {
            var submods = ListSubmodules(path);
            var subprocs = new List<Task<SubmoduleRecord>>(submods.Count());
            foreach (var s in submods)
            {
                var sub = s;
                subprocs.Add(Task<SubmoduleRecord>.Factory.StartNew(() =>
                {
                    string dir = FileHelper.CombinePath(path, sub.localPath);
                    // Starts as clean, so a Git subrepository that cannot be checked is left out
                    // of the result rather than reported as changed.
                    bool isClean = true;
                    switch (sub.repoType)
                    {
                        case RepoType.Git:
                            if (this.GitHandler != null && this.AllowGitSubrepositories)
                            {
                                // Git subrepositories use the Git handler's Summary on the
                                // subrepository folder; the rest use this handler's own Summary.
                                var status = ((IStatusSupport)this.GitHandler).Summary(dir);
                                isClean = status.isClean;
                            }
                            else if (!this.AllowGitSubrepositories)
                            {
                                Logger.LogError($"Unable to list Git {dir}, AllowGitSubrepositories is false");
                            }
                            else
                            {
                                Logger.LogError($"Unable to complete Git action, GitHandler is null");
                            }

                            break;
                        case RepoType.Mercurial:
                        default:
                            {
                                var status = Summary(dir);
                                isClean = status.isClean;
                                break;
                            }
                    }
                    return isClean ? null : sub;
                }));
            }

            // Reading Result below does not block, because every task has already completed here.
            await Task.WhenAll(subprocs);

            List<SubmoduleRecord> ret = new List<SubmoduleRecord>();
            foreach (var subproc in subprocs)
            {
                if (subproc.Result != null)
                    ret.Add(subproc.Result);
            }

            return ret;
        }

        // Same fan-out as the uncommitted check, using Task.Run. Each subrepository counts
        // outgoing changes against its sourceOriginal, and only those with a count above zero are
        // returned. An unchecked Git subrepository counts as zero and is left out.
        public async Task<IEnumerable<SubmoduleRecord>> ListSubmodulesWithUnpushedChanges(string path)
        {
            var submods = ListSubmodules(path);
            var subprocs = new List<Task<SubmoduleRecord>>(submods.Count());
            foreach (var s in submods)
            {
                var sub = s;
                subprocs.Add(Task.Run(() =>
                {
                    string dir = FileHelper.CombinePath(path, sub.localPath);
                    int outgoingCount = 0;
                    switch (sub.repoType)
                    {
                        case RepoType.Git:
                            if (this.GitHandler != null && this.AllowGitSubrepositories)
                            {
                                outgoingCount = ((IStatusSupport)this.GitHandler).GetOutgoingChangesCount(dir, sub.sourceOriginal);
                            }
                            else if (!this.AllowGitSubrepositories)
                            {
                                Logger.LogError($"Unable to get outgoing changes for Git {dir}, AllowGitSubrepositories is false");
                            }
                            else
                            {
                                Logger.LogError($"Unable to complete Git action, GitHandler is null");
                            }
                            break;
                        case RepoType.Mercurial:
                        default:
                            {
                                outgoingCount = GetOutgoingChangesCount(dir, sub.sourceOriginal);
                                break;
                            }
                    }
                    // A count of zero, or a negative count if one is returned, excludes the
                    // subrepository.
                    return outgoingCount > 0 ? sub : null;
                }));
            }
            // A fault in any task is rethrown here, so the method yields either a full result or
            // an exception.
            await Task.WhenAll(subprocs);

            List<SubmoduleRecord> ret = new List<SubmoduleRecord>();
            foreach (var subproc in subprocs)
            {
                if (subproc.Result != null)
                    ret.Add(subproc.Result);
            }

            return ret;
        }

        // True only when .hgsub exists and has at least one byte; an empty file counts as having
        // no subrepositories.
        public bool HasSubmodules(string path)
        {
            string submodulesFile = FileHelper.CombinePath(path, ".hgsub");
            return FileHelper.FileExists(submodulesFile) &&
                new System.IO.FileInfo(submodulesFile).Length > 0;
        }
        #endregion ISubmoduleSupport Impl

        #region IFlowSupport Impl
        // Flow counts as enabled when either .hgflow or .flow exists at the repository root.
        public bool IsFlowEnabled(string path)
        {
            return FileHelper.FileExists(FileHelper.CombinePath(path, ".hgflow")) ||
                   FileHelper.FileExists(FileHelper.CombinePath(path, ".flow"));
        }

        // Reads the branch names and prefixes stored under branchname in the flow config file. A
        // missing value becomes an empty string, and versiontag is always empty.
        // GetFlowInitProcess checks these values before running flow init.
        public Dictionary<string, string> GetFlowPrefixes(string path)
        {
            ConfigFile hgrc = new ConfigFile(GetHgFlowConfigFile(path), true, false);
            string devBranch = hgrc.GetConfigValueForKey("develop", "branchname");
            string prodBranch = hgrc.GetConfigValueForKey("master", "branchname");
            string featPrefix = hgrc.GetConfigValueForKey("feature", "branchname");
            string releasePrefix = hgrc.GetConfigValueForKey("release", "branchname");
            string hotfixPrefix = hgrc.GetConfigValueForKey("hotfix", "branchname");
            // Only these are stored, no versiontag
            return new Dictionary<string, string>
                   {
                       {"master", prodBranch ?? string.Empty},
                       {"develop", devBranch ?? string.Empty},
                       {"feature", featPrefix ?? string.Empty},
                       {"release", releasePrefix ?? string.Empty},
                       {"hotfix", hotfixPrefix ?? string.Empty},
                       {"versiontag", string.Empty},
                   };
        }


        // Only writes the flow config file and runs no hg command. Each given value is stored
        // under branchname; support is always set to "support/", and versionTagPrefix is not
        // stored, so GetFlowPrefixes reports it as empty.
        public void FlowConfigure(string path,
                                  string productionBranch, string developBranch,
                                  string featurePrefix, string releasePrefix, string hotfixPrefix,
                                  string versionTagPrefix)
        {
            ConfigFile hgrc = new ConfigFile(GetHgFlowConfigFile(path), true, false);
            hgrc.SetConfigValue("master", productionBranch, "branchname");
            hgrc.SetConfigValue("develop", developBranch, "branchname");
            hgrc.SetConfigValue("master", productionBranch, "branchname");
            hgrc.SetConfigValue("feature", featurePrefix, "branchname");
            hgrc.SetConfigValue("release", releasePrefix, "branchname");
            hgrc.SetConfigValue("hotfix", hotfixPrefix, "branchname");
            hgrc.SetConfigValue("support", "support/", "branchname");
            hgrc.Save();
        }

        // Deletes the file that GetHgFlowConfigFile names for this repository.
        public void RemoveFlowConfiguration(string path)
        {
            FileHelper.DeleteFile(GetHgFlowConfigFile(path));
        }

        #endregion IFlowSupport Impl

        #region IArchiveSupport impl

        // Adds -p for a folder prefix and -r for a revision only when they are given; the
        // destination file always goes last. hg archive picks the archive type from the
        // destination's extension.
        public IRepoProcess GetArchiveProcess(string path, string archiveFile,
                                              string folderPrefix = null,
                                              string commit = null)
        {
            var args = GetDefaultExeArgs(path, "archive");
            if (!string.IsNullOrEmpty(folderPrefix))
            {
                args.Add("-p");
                args.Add(folderPrefix);
            }
            if (!string.IsNullOrEmpty(commit))
            {
                args.Add("-r");
                args.Add(commit);
            }
            args.Add(archiveFile);
            return RepoProcessFactory.CreateRepoProcess(ExePath, path, args,
                                                        CustomEnvironment, "GetArchiveProcess");
        }

        #endregion

        #region IFlowSupport impl

        // Checks each stored prefix before building hg flow -y -f init, and returns an invalid
        // process naming the first prefix that fails. Empty prefixes are not checked.
        public IRepoProcess GetFlowInitProcess(string path)
        {
            // need to manually check prefixes since they may be git branch names and can't use legalness
            // but they can't be blank
            Dictionary<string, string> prefixes = GetFlowPrefixes(path);
            foreach (var kvp in prefixes)
            {
                // The trailing-slash option lets a prefix such as "feature/" pass.
                if (!String.IsNullOrEmpty(kvp.Value) && !DvcsHelper.IsLegalName(kvp.Value, LegalRefNameOptions.AllowTrailingSlash))
                {
                    return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "flow prefix for " + kvp.Key));
                }
            }

            var args = GetDefaultExeArgs(path, "flow");
            args.Add("-y");
            // -f is flag meaning record any custom prefixes into the flow config file
            args.Add("-f");
            args.Add("init");
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetFlowInitProcess");
        }

        // Validates the name with IsLegalName's default options, then builds hg flow -y feature
        // start with that name, adding -r with the base only when a base is given.
        public IRepoProcess GetFlowFeatureStartProcess(string path, string name,
                                                       string @base)
        {
            if (!DvcsHelper.IsLegalName(name))
            {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"));
            }

            var args = GetDefaultExeArgs(path, "flow");
            args.Add("-y");
            args.Add("feature");
            args.Add("start");
            args.Add(name);
            if (!string.IsNullOrEmpty(@base))
            {
                args.Add("-r");
                args.Add(@base);
            }
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetFlowFeatureStartProcess");
        }

        // Returns a one-element list holding either an invalid process or hg flow -y feature
        // finish. The name is checked but not passed, so hg finishes the feature that is currently
        // active.
        public IEnumerable<IRepoProcess> GetFlowFeatureFinishProcesses(string path,
                                                                       string name,
                                                                       FlowFeatureFinishOptions opts)
        {
            if (!DvcsHelper.IsLegalName(name))
            {
                return new List<IRepoProcess>
                       {
                           RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"))
                       };
            }

            var args = GetDefaultExeArgs(path, "flow");
            args.Add("-y");
            args.Add("feature");
            args.Add("finish");
            // Omit name, by default takes current
            return new List<IRepoProcess>
                   {
                       RepoProcessFactory.CreateRepoProcess(ExePath, path, args, CustomEnvironment,
                                                            "GetFlowFeatureFinishProcesses")
                   };
        }

        // Same shape as starting a feature, but with the release subcommand.
        public IRepoProcess GetFlowReleaseStartProcess(string path, string name,
                                                       string @base)
        {
            if (!DvcsHelper.IsLegalName(name))
            {
                return RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"));
            }
            var args = GetDefaultExeArgs(path, "flow");
            args.Add("-y");
            args.Add("release");
            args.Add("start");
            args.Add(name);
            if (!string.IsNullOrEmpty(@base))
            {
                args.Add("-r");
                args.Add(@base);
            }
            return RepoProcessFactory.CreateRepoProcess(ExePath, path,
                                                        args, CustomEnvironment,
                                                        "GetFlowReleaseStartProcess");
        }

        // Returns the release finish process, built with the release name, followed by a push when
        // the options ask for one; the caller runs them in list order.
        public IEnumerable<IRepoProcess> GetFlowReleaseFinishProcesses(string path,
                                                                       string name, string msg,
                                                                       FlowFinishOptions opts)
        {
            if (!DvcsHelper.IsLegalName(name))
            {
                return new List<IRepoProcess>
                       {
                           RepoProcessFactory.CreateInvalidProcess(string.Format(Messages.InvalidRefNameMsg, "name"))
                       };
            }

            var args = GetDefaultExeArgs(path, "flow");
            args.Add("-y");
            args.Add("release");
            args.Add("finish");
            args.Add(name);

            // Capacity two fits the finish process plus the optional push.
            List<IRepoProcess> ret = new List<IRepoProcess>(2);
            ret.Add(RepoProcessFactory.CreateRepoProcess(ExePath, path, args,
                                                         CustomEnvironment,
                                                         "GetFlowReleaseFinishProcesses"));
            // PushAfter is tested as a bit flag, so other flags set in opts do not affect it.
            if ((opts & FlowFinishOptions.PushAfter) > 0)
            {
                // The push goes to the repository's default push remote, with the two remaining
                // arguments passed as null.
                ret.Add(GetPushProcess(path, GetDefaultPushRemote(path),
                                       null, null));
            }
            return ret;
        }

        #endregion
    }
}
