namespace SourceTree.Model
{
    /// <summary>
    /// A sidebar heading: it holds the section's entries and is itself never clicked or given a menu.
    /// </summary>
    public class SidebarRootNode : SidebarNode
    {
        public SidebarRootNode(SidebarNodeType t, string name) : base(t, name)
        {
            IsLeaf = false;
        }
    }
}
