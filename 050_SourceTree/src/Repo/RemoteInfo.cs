using System.Collections.Generic;

namespace SourceTree.Repo
{
    /// <summary>
    /// Mutable struct, so assigning it copies the fields, but the list and dictionaries stay shared
    /// by reference.
    /// </summary>
    public struct RemoteInfo
    {
        public string Name;
        public string FetchUrl; // <-- This is the main URL for the remote
        public string PushUrl; // <-- The PushUrl is the URL that will be used for pushing
        public string HeadBranch;
        /// <summary>
        /// May be null, so check it before enumerating.
        /// </summary>
        public List<string> RemoteBranches;
        public Dictionary<string, string> LocalToRemoteBranchPull;
        public Dictionary<string, string> LocalToRemoteBranchPush;
    }
}
