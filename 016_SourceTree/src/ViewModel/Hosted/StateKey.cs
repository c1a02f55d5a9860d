/*
 * Declares five enum keys, numbered zero to four in declaration order.
 */
namespace SourceTree.ViewModel.Hosted
{
    public enum StateKey
    {
        Stage, LastPage, NextPageStart, Orgs, LastOrgIdx
    }
}
