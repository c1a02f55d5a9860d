using System.Collections.Generic;
using System.Drawing;
using SourceTree.Model;
using SourceTree.ViewModel.Log;

namespace SourceTree.Scheduler
{
    /// <summary>
    /// Lays out the commit graph of log rows given newest first: each commit gets a column and each
    /// row the lines that pass through it. StartCol is a line's column at the row's commit end and
    /// EndCol its column towards the row above; Terminates marks a lane that starts at this commit
    /// (nothing above it) and Originates one that ends here (no parent below).
    /// </summary>
    public static class GraphHelper
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(0x1f, 0x77, 0xb4), Color.FromArgb(0xff, 0x7f, 0x0e), Color.FromArgb(0x2c, 0xa0, 0x2c),
            Color.FromArgb(0xd6, 0x27, 0x28), Color.FromArgb(0x94, 0x67, 0xbd), Color.FromArgb(0x8c, 0x56, 0x4b),
            Color.FromArgb(0xe3, 0x77, 0xc2), Color.FromArgb(0x7f, 0x7f, 0x7f), Color.FromArgb(0xbc, 0xbd, 0x22),
            Color.FromArgb(0x17, 0xbe, 0xcf)
        };

        private static readonly Dictionary<string, Color> BranchColors = new Dictionary<string, Color>();
        private static readonly object Sync = new object();

        public static void ClearBranchColors()
        {
            lock (Sync)
                BranchColors.Clear();
        }

        /// <summary>
        /// The colour kept for a branch name; a new name takes the next colour, or the entry's column
        /// colour when it has no name.
        /// </summary>
        public static Color GetBranchColor(string branch, LogGraphEntry entry)
        {
            if (string.IsNullOrEmpty(branch))
                return ColumnColor(entry?.CommitColumn ?? 0);
            lock (Sync)
            {
                if (!BranchColors.TryGetValue(branch, out var colour))
                {
                    colour = Palette[BranchColors.Count % Palette.Length];
                    BranchColors[branch] = colour;
                }
                return colour;
            }
        }

        public static void AddGraphInfoToLogRows(IEnumerable<LogRow> rows)
        {
            var lanes = new List<string>();
            var laneColours = new List<Color>();
            foreach (var row in rows)
            {
                var entry = new LogGraphEntry();
                int col = lanes.IndexOf(row.CommitSHA);
                bool newHead = col < 0;
                if (newHead)
                {
                    col = lanes.IndexOf(null);
                    if (col < 0)
                    {
                        col = lanes.Count;
                        lanes.Add(null);
                        laneColours.Add(ColumnColor((uint)col));
                    }
                    laneColours[col] = string.IsNullOrEmpty(row.Branch) ? ColumnColor((uint)col) : GetBranchColor(row.Branch, entry);
                }

                entry.CommitColumn = (uint)col;
                entry.CommitColour = laneColours[col];
                var parents = row.Parents ?? new string[0];

                var own = new LogGraphEntryLine((uint)col, entry.CommitColour, row.CommitSHA, newHead) { Originates = parents.Length == 0 };
                entry.LineColumns.Add(own);

                for (int i = 0; i < lanes.Count; i++)
                {
                    if (i == col || lanes[i] == null)
                        continue;
                    if (lanes[i] == row.CommitSHA)
                    {
                        entry.LineColumns.Add(new LogGraphEntryLine((uint)i, laneColours[i], row.CommitSHA, false) { StartCol = (uint)col, Terminates = true });
                        lanes[i] = null;
                    }
                    else
                    {
                        entry.LineColumns.Add(new LogGraphEntryLine((uint)i, laneColours[i], lanes[i], false));
                    }
                }

                lanes[col] = parents.Length > 0 ? parents[0] : null;
                for (int p = 1; p < parents.Length; p++)
                {
                    int target = lanes.IndexOf(parents[p]);
                    if (target < 0)
                    {
                        target = lanes.IndexOf(null);
                        if (target < 0)
                        {
                            target = lanes.Count;
                            lanes.Add(null);
                            laneColours.Add(ColumnColor((uint)target));
                        }
                        lanes[target] = parents[p];
                        laneColours[target] = ColumnColor((uint)target);
                    }
                    entry.LineColumns.Add(new LogGraphEntryLine((uint)target, laneColours[target], parents[p], false) { StartCol = (uint)col, Originates = true });
                }

                row.GraphEntry = entry;
            }
        }

        private static Color ColumnColor(uint column) => Palette[column % Palette.Length];
    }
}
