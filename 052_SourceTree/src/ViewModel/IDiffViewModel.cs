/*
 * Declares what a diff view model offers: flags for external diff, reversibility and modification,
 * and a bundle file string. It also has refresh methods for a file list, a single commit, a commit
 * range, a merge commit with its parents, or a stash.
 */
using System.Collections.Generic;
using Atlassian.Utilities;
using Atlassian.Utilities.Attributes;
using SourceTree.Model;
using System.Windows;
using SourceTree.Repositories;
using ReactiveUI;
using System.Reactive;

namespace SourceTree.ViewModel {
    public interface IDiffViewModel {
        bool IsExternalDiffEnabled { get; set; }

        bool IsReversible { get; set; }

        bool IsModifiable { get; set; }

        /// <summary>
        /// Despite its name, this holds a string, not a flag.
        /// </summary>
        string UseBundleFile { get; set; }

        void ExternalDiff();

        void RefreshDiffAlways(List<FileStatusRecord> toList, DiffOptions diffOpts);

        void RefreshDiffForCommit(List<FileStatusRecord> lst, string commit);

        void RefreshDiffForCommitRange(List<FileStatusRecord> lst, string commitFrom, string commitTo);

        void RefreshDiffForMergeCommit(List<FileStatusRecord> lst, string commit, string[] parents);

        void RefreshDiffForStashContent(string name);

        /// <summary>
        /// This overload also takes an IRepoProcess to use for the stash diff.
        /// </summary>
        void RefreshDiffForStashContent(string name, IRepoProcess diffProcess);

        void RefreshDiffIfRequired(List<FileStatusRecord> toList, DiffOptions diffOpts);

        void Refresh();
    }
}
