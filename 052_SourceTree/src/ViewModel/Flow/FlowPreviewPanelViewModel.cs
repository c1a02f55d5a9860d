/*
 * Builds a small, made-up commit graph that previews what a git-flow start or finish will do to
 * the branches, for display as log rows. Refresh runs BuildLogRows on a background task and then
 * replaces LogRows with a new collection. BuildLogRows reads the repository's flow prefixes to
 * form the branch name. It then assembles placeholder rows whose Parents point at each other's
 * fake SHAs, and has GraphHelper lay out the graph lines. The DeleteMergedBranch, DoNotTag and
 * Rebase flags shape only the finish previews, and they are read when a refresh runs, so a changed
 * flag shows after the next Refresh.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using SourceTree.Diagnostics;
using SourceTree.Model;
using SourceTree.Repositories;
using SourceTree.Scheduler;
using SourceTree.Utils;
using SourceTree.View.Flow;
using SourceTree.ViewModel.Log;
using SourceTree.ViewModel.Utils;
using GraphHelper = SourceTree.Scheduler.GraphHelper;
using Labels = SourceTree.Localisation.Labels;

namespace SourceTree.ViewModel.Flow
{
    /// <summary>
    /// Lets the view layer turn this view model into a FlowPreviewPanel through the shared
    /// view-model-to-view converter.
    /// </summary>
    [TypeConverter(typeof(ViewModelToViewConverter<FlowPreviewPanelViewModel, FlowPreviewPanel>))]
    public class FlowPreviewPanelViewModel : Notifier
    {
        /// <summary>
        /// Replaced as a whole on each refresh rather than edited in place, so bindings see a
        /// single property change per preview.
        /// </summary>
        private ObservableCollection<LogRow> _logRows;
        public ObservableCollection<LogRow> LogRows
        {
            get => _logRows;
            set => SetProperty(ref _logRows, value);
        }

        /// <summary>
        /// In finish previews, drops the flow branch label from the pre-merge row, or from the tip
        /// row when rebasing.
        /// </summary>
        private bool _deleteMergedBranch;
        public bool DeleteMergedBranch
        {
            get => _deleteMergedBranch;
            set => SetProperty(ref _deleteMergedBranch, value);
        }

        /// <summary>
        /// Only affects release and hotfix finish previews without rebase: when false, the master
        /// row also carries a tag named version-tag prefix plus name.
        /// </summary>
        private bool _doNotTag;
        public bool DoNotTag
        {
            get => _doNotTag;
            set => SetProperty(ref _doNotTag, value);
        }

        /// <summary>
        /// Switches finish previews from merge commits to a single linear chain of rows.
        /// </summary>
        private bool _rebase;
        public bool Rebase
        {
            get => _rebase;
            set => SetProperty(ref _rebase, value);
        }

        private Repository _repo;

        public FlowPreviewPanelViewModel(Repository repo)
        {
            _repo = repo;
        }

        /// <summary>
        /// Starts the asynchronous refresh and returns at once; the rows appear only once the
        /// background build finishes.
        /// </summary>
        public void Refresh(FlowMode mode, string name)
        {
            Refresh(mode, name, null);
        }

        /// <summary>
        /// The rows are built on a thread-pool task and assigned only after the await, so LogRows
        /// is never seen half-filled.
        /// </summary>
        public async Task Refresh(FlowMode mode, string name, string baseName = null)
        {
            var rows = await Task.Factory.StartNew(() => BuildLogRows(mode, name, baseName));
            LogRows = new ObservableCollection<LogRow>(rows);
        }

        /// <summary>
        /// Rows are returned in display order, top row first. Revision and CommitSHA are small fake
        /// ids, and Parents link rows by those ids. A parent id that matches no row in the list
        /// leaves that row's line running off the bottom of the graph.
        /// </summary>
        private IEnumerable<LogRow> BuildLogRows(FlowMode mode, string name, string baseBranch)
        {
            var result = new List<LogRow>(3);
            // The prefix map is indexed below by fixed keys, so it must contain develop, master,
            // feature, release, hotfix and versiontag.
            var props = ((IFlowSupport) _repo.Handler).GetFlowPrefixes(_repo.Path);

            // An empty CommitDetails is the fallback when no base branch is given, so the base
            // row's message then comes from default details.
            var baseDetails = new CommitDetails();
            if (!string.IsNullOrEmpty(baseBranch))
            {
                var baseSha = ((ICommitSupport) _repo.Handler).GetCommitSHA(_repo.Path, baseBranch);
                baseDetails = ((ICommitSupport) _repo.Handler).GetCommitDetails(_repo.Path, baseSha);
            }

            var d = props["develop"];
            var m = props["master"];
            var f = props["feature"];
            var r = props["release"];
            var h = props["hotfix"];
            var i = props["versiontag"];

            // Each mode picks its prefix, e.g. feature prefix "feature/" and name "x" give
            // "feature/x"; any mode outside these six leaves br null.
            string br = null;
            switch (mode)
            {
                case FlowMode.StartFeature:
                case FlowMode.FinishFeature:
                    br = f + name;
                    break;
                case FlowMode.StartRelease:
                case FlowMode.FinishRelease:
                    br = r + name;
                    break;
                case FlowMode.StartHotfix:
                case FlowMode.FinishHotfix:
                    br = h + name;
                    break;
            }

            string desc;
            switch (mode)
            {
                case FlowMode.StartFeature:
                case FlowMode.StartRelease:
                case FlowMode.StartHotfix:
                    // Oldest row, shown only as "..." to suggest earlier history below the base
                    // commit.
                    var dummy = new LogRow
                    {
                        Revision = "0",
                        CommitSHA = "0",
                        CommitSHAShort = "0",
                        Parents = new[] {"9999"},
                        Branch = "",
                        MessageFirstLine = "...",
                    };

                    var baseLabels = new List<LogLabel> {new LogLabel(baseBranch, LabelType.Branch, "0", "0")};
                    var baseRow = new LogRow
                    {
                        Revision = "1",
                        CommitSHA = "1",
                        CommitSHAShort = "1",
                        Parents = new[] {"0"},
                        Branch = baseBranch,
                        Labels = baseLabels.ToArray(),
                        MessageFirstLine = baseDetails.messageFirstLine,
                    };

                    // New branch row sits on top with the base row as its parent, so it is listed
                    // first.
                    var newBranchLabels = new List<LogLabel> {new LogLabel(br, LabelType.Branch, "1", "1")};
                    desc = Labels.FlowCreateNewBranchLogDesc;
                    LogRow newBranchRow = new LogRow
                    {
                        Revision = "2",
                        CommitSHA = "2",
                        CommitSHAShort = "2",
                        Parents = new[] {"1"},
                        Branch = br,
                        Labels = newBranchLabels.ToArray(),
                        MessageFirstLine = desc,
                    };

                    result.Add(newBranchRow);
                    result.Add(baseRow);
                    result.Add(dummy);

                    // Branch colour state is reset before every layout so each preview assigns
                    // colours afresh.
                    GraphHelper.ClearBranchColors();
                    GraphHelper.AddGraphInfoToLogRows(result);

                    // After the automatic layout the new branch commit is moved one column right,
                    // e.g. from column 0 to 1. Its own line is moved to that column and coloured
                    // with its branch colour, so it reads as a side branch rather than a straight
                    // continuation.
                    var newEntry = newBranchRow.GraphEntry;
                    newEntry.CommitColumn++;
                    newEntry.CommitColour = GraphHelper.GetBranchColor(br, newEntry);
                    var pl1 = newEntry.LineColumns[0];
                    pl1.LineColour = newEntry.CommitColour;
                    pl1.StartCol = newEntry.CommitColumn;
                    pl1.EndCol = newEntry.CommitColumn;

                    // A blank line at index 0 keeps the now empty left column in place above the
                    // shifted commit.
                    var blank = new LogGraphEntryLine(0) { IsBlank = true };
                    newEntry.LineColumns.Insert(0, blank);

                    // The base row's first line is ended here, and a new line from the base column
                    // to the new branch column is added, so the graph shows the branch forking off
                    // the base commit.
                    var baseEntry = baseRow.GraphEntry;
                    var pl3 = baseEntry.LineColumns[0];
                    pl3.Terminates = true;

                    var pl4 = new LogGraphEntryLine(newEntry.CommitColumn)
                    {
                        Originates = true,
                        StartCol = baseEntry.CommitColumn,
                        LineColour = newEntry.CommitColour,
                    };

                    baseEntry.LineColumns.Add(pl4);
                    break;

                case FlowMode.FinishFeature:
                case FlowMode.FinishRelease:
                case FlowMode.FinishHotfix:

                    // Finish mode starts from the branch label on the pre-merge commit unless the
                    // branch is to be deleted.
                    var preBaseLabels = new List<LogLabel>();
                    if (!DeleteMergedBranch)
                        preBaseLabels.Add(new LogLabel(br, LabelType.Branch, "0", "0"));

                    // Outer case guarantees one of the three finish modes here, so the default
                    // only keeps desc assigned.
                    switch (mode)
                    {
                        case FlowMode.FinishFeature:
                            desc = Labels.FlowFeatureBranchLogDesc;
                            break;
                        case FlowMode.FinishRelease:
                            desc = Labels.FlowReleaseBranchLogDesc;
                            break;
                        case FlowMode.FinishHotfix:
                            desc = Labels.FlowHotfixBranchLogDesc;
                            break;
                        default:
                            desc = string.Empty;
                            break;
                    }

                    // if we're rebasing the result is linear
                    if (Rebase)
                    {
                        // With rebase the top row carries develop, plus the flow branch label when
                        // it is kept.
                        if (DeleteMergedBranch)
                            preBaseLabels = new List<LogLabel> {new LogLabel(d, LabelType.Branch, "0", "0")};
                        else
                            preBaseLabels = new List<LogLabel>
                                {new LogLabel(br, LabelType.Branch, "0", "0"), new LogLabel(d, LabelType.Branch, "0", "0")};

                        // Chain is top (0) → "..." (2) → latest develop (3), drawn as one straight
                        // line with no merge commit.
                        var dev = new LogRow
                        {
                            Revision = "0",
                            CommitSHA = "0",
                            CommitSHAShort = "0",
                            Parents = new[] {"2"},
                            Branch = string.Empty,
                            Labels = preBaseLabels.ToArray(),
                            MessageFirstLine = desc,
                        };
                        result.Add(dev);

                        var preDeveloped = new LogRow
                        {
                            Revision = "2",
                            CommitSHA = "2",
                            CommitSHAShort = "2",
                            Parents = new[] {"3"},
                            Branch = string.Empty,
                            MessageFirstLine = "...",
                        };
                        result.Add(preDeveloped);

                        desc = Labels.FlowLatestDevelopBranch;
                        var labels = new LogRow
                        {
                            Revision = "3",
                            CommitSHA = "3",
                            CommitSHAShort = "3",
                            Parents = new[] {"99999"},
                            Branch = string.Empty,
                            MessageFirstLine = desc,
                        };
                        result.Add(labels);

                        GraphHelper.ClearBranchColors();
                        GraphHelper.AddGraphInfoToLogRows(result);
                        // Leaves the switch here, so none of the merge rows below are built for a
                        // rebase preview.
                        break;
                    }

                    // Built now but added after the merge rows, so it appears below them as the
                    // merged-in parent.
                    var preBase = new LogRow
                    {
                        Revision = "0",
                        CommitSHA = "0",
                        CommitSHAShort = "0",
                        Parents = new[] {"2"},
                        MessageFirstLine = desc,
                        Labels = preBaseLabels.ToArray(),
                    };

                    var mergedBaseLabels = new List<LogLabel> {new LogLabel(d, LabelType.Branch, "0", "0")};

                    // default cmd line for git flow merges the feature into develop
                    desc = string.Format(Labels.FlowMergeXintoY, br, d);
                    // Two parents make this a merge commit: a line from outside the preview plus
                    // the pre-merge row "0".
                    var mergedBase = new LogRow
                    {
                        Revision = "1",
                        CommitSHA = "1",
                        CommitSHAShort = "1",
                        Parents = new[] {"999999", "0"},
                        Branch = string.Empty,
                        MessageFirstLine = desc,
                        Labels = mergedBaseLabels.ToArray(),
                    };
                    result.Add(mergedBase);


                    // but if we do a release then we also merge this commit with the master branch
                    if (mode == FlowMode.FinishHotfix || mode == FlowMode.FinishRelease)
                    {
                        // Release and hotfix finishes add a second merge row into master, with the
                        // same fake revision "1" and the same pre-merge parent.
                        desc = string.Format(Labels.FlowMergeXintoY, br, m);

                        LogRow master;
                        // With tagging on, the master row gets both the master branch label and a
                        // tag, e.g. prefix "v" and name "1.0" give "v1.0".
                        if (!DoNotTag)
                        {
                            var tag = i + name;
                            mergedBaseLabels = new List<LogLabel>
                                {new LogLabel(m, LabelType.Branch, "0", "0"), new LogLabel(tag, LabelType.Tag, "0", "0")};
                        }
                        else
                        {
                            mergedBaseLabels = new List<LogLabel> {new LogLabel(m, LabelType.Branch, "0", "0")};
                        }

                        master = new LogRow
                        {
                            Revision = "1",
                            CommitSHA = "1",
                            CommitSHAShort = "1",
                            Parents = new[] {"99999", "0"},
                            Branch = string.Empty,
                            MessageFirstLine = desc,
                            Labels = mergedBaseLabels.ToArray(),
                        };
                        result.Add(master);
                    }

                    // Resulting order: develop merge, then the master merge if any, then the
                    // pre-merge commit.
                    result.Add(preBase);
                    if (mode == FlowMode.FinishFeature)
                    {
                        // Only the feature preview adds the "..." row with id "2" that the
                        // pre-merge row lists as its parent.
                        var predev = new LogRow
                        {
                            Revision = "2",
                            CommitSHA = "2",
                            CommitSHAShort = "2",
                            Parents = new[] {"99999"},
                            Branch = string.Empty,
                            MessageFirstLine = "...",
                        };
                        result.Add(predev);
                    }

                    // Lines are laid out for the merge rows with no manual column changes, unlike
                    // the start preview.
                    GraphHelper.ClearBranchColors();
                    GraphHelper.AddGraphInfoToLogRows(result);

                    break;
            }

            return result;
        }
    }
}
