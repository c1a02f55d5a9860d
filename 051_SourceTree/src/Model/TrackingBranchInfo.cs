/*
 * Tracking state of a branch: its remote, branch names, and unsigned ahead and behind commit
 * counts.
 */
namespace SourceTree.Model
{
    public struct TrackingBranchInfo
    {
        public string Remote { get; set; }
        public string Branch { get; set; }
        public string RemoteBranchForPull { get; set; }
        public uint Ahead { get; set; }
        public uint Behind { get; set; }
    }
}
