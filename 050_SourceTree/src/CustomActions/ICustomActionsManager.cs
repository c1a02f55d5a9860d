using System.Collections.Generic;

namespace SourceTree.CustomActions
{
    /// <summary>
    /// The user's custom actions, as 046's CustomActionsManager loads them from its file.
    /// </summary>
    public interface ICustomActionsManager
    {
        List<CustomAction> CustomActions { get; }

        void SaveCustomActions(List<CustomAction> list, string folder = null);
    }
}
