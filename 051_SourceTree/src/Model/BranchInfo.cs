/*
 * Holds data about one branch: its display name, commit, whether it is current, label type and
 * optional tracking info.
 */
using System;

namespace SourceTree.Model
{
    public class BranchInfo
    {
        public String FriendlyName { get; set; }

        public String Commit { get; set; }

        public Boolean IsCurrent { get; set; }

        public LabelType LabelType { get; set; }

        public TrackingBranchInfo? TrackingBranchInfo { get; set; }
    }
}
